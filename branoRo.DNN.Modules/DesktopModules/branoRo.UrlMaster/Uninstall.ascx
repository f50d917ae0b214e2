<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.UrlMaster.UI.Controls.Uninstall" %>
<div class="uninstall">
  <p><asp:Label ID="lblUninstallInstructions" runat="server" /></p>
  <p><asp:Label ID="lblStatus" runat="server" /></p>
  <table>
    <tr><td><asp:Button ID="btnRemoveConfiguration" runat="server" /></td></tr>
    <tr><td><div id="removedMsg" runat="server" visible="false"><asp:Image ID="imgRemoved" runat="server" /> <asp:Label ID="lblRemoved" runat="server" /></div></td></tr>
    <tr id="trStepTwo" runat="server"><td>
      <asp:Label ID="lblFeedback" runat="server" /><br />
      <asp:TextBox ID="txtFeedback" runat="server" TextMode="MultiLine" Rows="5" Columns="60" />
      <asp:RequiredFieldValidator ID="errFeedback" runat="server" ControlToValidate="txtFeedback" ErrorMessage="*" />
      <br /><asp:Label ID="lblEmail" runat="server" /> <asp:TextBox ID="txtEmail" runat="server" />
      <br /><asp:Button ID="btnSendFeedback" runat="server" /> <asp:Button ID="btnNoThanks" runat="server" CausesValidation="false" />
    </td></tr>
    <tr id="trStepThree" runat="server"><td>
      <asp:Label ID="lblFeedbackResult" runat="server" /><br />
      <asp:HyperLink ID="hlModuleDefinition" runat="server" />
    </td></tr>
  </table>
</div>
