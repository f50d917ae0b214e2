<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.BlogFriendlyUrlProvider.UI.Settings" %>
<div class="blogProviderSettings">
  <h4><asp:Label ID="lblHeader" runat="server" /></h4>
  <table>
    <tr><td>Blog title in urls</td><td><asp:DropDownList ID="ddlBlogTitle" runat="server" /></td></tr>
    <tr><td>Entry url style</td><td><asp:DropDownList ID="ddlBlogPostStyle" runat="server" /></td></tr>
    <tr><td>Entry path</td><td><asp:TextBox ID="txtPostPath" runat="server" /></td></tr>
    <tr><td>Category path</td><td><asp:TextBox ID="txtCatPath" runat="server" /></td></tr>
    <tr><td>Tag path</td><td><asp:TextBox ID="txtTagPath" runat="server" /></td></tr>
    <tr><td>Date path</td><td><asp:TextBox ID="txtDatePath" runat="server" /></td></tr>
    <tr><td>Starting entry id</td><td><asp:TextBox ID="txtStartingEntryId" runat="server" /></td></tr>
    <tr><td>Page without page path</td><td><asp:DropDownList ID="ddlNoDnnPagePathTab" runat="server" /></td></tr>
    <tr><td>404 for missing entries</td><td><asp:CheckBox ID="chkReturn404ForMissingEntries" runat="server" /></td></tr>
    <tr id="trReplaceChars" runat="server"><td>Characters to replace</td><td><asp:TextBox ID="txtReplaceChars" runat="server" /></td></tr>
    <tr id="trReplaceDoubleSpaces" runat="server"><td>Merge doubled replacements</td><td><asp:CheckBox ID="chkReplaceDoubleSpaces" runat="server" /></td></tr>
  </table>
</div>
