<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.PropertyAgent.ModuleFriendlyUrlProvider.UI.Settings" %>
<div class="propertyAgentProviderSettings">
  <h4><asp:Label ID="lblHeader" runat="server" /></h4>
  <table>
    <tr><td>Url path</td><td><asp:TextBox ID="txtUrlPath" runat="server" /></td></tr>
    <tr><td>Redirect old urls</td><td><asp:CheckBox ID="chkRedirectUrls" runat="server" /></td></tr>
    <tr><td>Starting property id</td><td><asp:TextBox ID="txtStartingPropertyId" runat="server" /></td></tr>
    <tr><td>Page without page path</td><td><asp:DropDownList ID="ddlNoDnnPagePathTab" runat="server" /></td></tr>
    <tr><td>Custom fields in urls (tabId:fieldId,fieldId;...)</td><td><asp:TextBox ID="txtCustomFieldIds" runat="server" /></td></tr>
    <tr><td>Property type style (tabId:PropertyTypeName|PropertyTypeHierarchy;...)</td><td><asp:TextBox ID="txtPropertyTypeStyle" runat="server" /></td></tr>
    <tr><td>Property type source (tabId:PropertyTypeName|PropertyTypeDescription;...)</td><td><asp:TextBox ID="txtPropertyTypeSource" runat="server" /></td></tr>
  </table>
</div>
