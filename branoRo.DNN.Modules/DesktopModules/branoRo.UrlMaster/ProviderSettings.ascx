<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.UrlMaster.UI.ProviderSettings" %>
<div class="providerSettings">
  <asp:Panel ID="pnlSettings" runat="server" />
  <asp:Button ID="btnSave" runat="server" Text="Save" /> <asp:Button ID="btnCancel" runat="server" Text="Cancel" /> <asp:Button ID="btnReturn" runat="server" Text="Return" />
</div>
