<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.UrlMaster.UI.Controls.SaveMessage" %>
<div id="saveMessage" runat="server" visible="false" class="saveMessage">
  <asp:Image ID="imgSaveMessage" runat="server" Visible="false" /> <asp:Label ID="lblSaveMessage" runat="server" Visible="false" />
</div>
