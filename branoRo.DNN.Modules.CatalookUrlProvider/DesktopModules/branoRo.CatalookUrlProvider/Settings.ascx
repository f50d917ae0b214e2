<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.CatalookUrlProvider.UI.Settings" %>
<div class="catalookProviderSettings">
  <h4><asp:Label ID="lblHeader" runat="server" /></h4>
  <asp:Label ID="lblSettings" runat="server" />
  <table>
    <tr><td>Starting product id</td><td><asp:TextBox ID="txtStartingProductId" runat="server" /></td></tr>
    <tr><td>Page without page path</td><td><asp:DropDownList ID="ddlNoDnnPagePathTab" runat="server" /></td></tr>
    <tr><td>Product url from</td><td><asp:DropDownList ID="ddlProductUrlSource" runat="server" /></td></tr>
    <tr><td>Category url from</td><td><asp:DropDownList ID="ddlCategoryUrlSource" runat="server" /></td></tr>
    <tr><td>Advanced category url from</td><td><asp:DropDownList ID="ddlAdvCatUrlSource" runat="server" /></td></tr>
    <tr><td>Hide list parameter</td><td><asp:CheckBox ID="chkHideListParm" runat="server" /> <asp:DropDownList ID="ddlListParmToHide" runat="server" /></td></tr>
    <tr><td>Hide category in product urls</td><td><asp:CheckBox ID="chkHideCategoryForProducts" runat="server" /></td></tr>
    <tr><td>Product id in url</td><td><asp:CheckBox ID="chkProductIdInUrl" runat="server" /></td></tr>
  </table>
</div>
