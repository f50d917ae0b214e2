<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.Licensing.UI.Controls.LicenceUpload" %>
<div class="licenceUpload">
  <p><asp:Label ID="lblStatus" runat="server" /></p>
  <asp:FileUpload ID="uplLicenseFile" runat="server" /> <asp:Button ID="btnUpload" runat="server" Text="Upload" />
  <table>
    <tr id="trCustomerName" runat="server"><td>Customer</td><td><asp:Label ID="lblCustomerName" runat="server" /></td></tr>
    <tr id="trContactEmail" runat="server"><td>Email</td><td><asp:Label ID="lblContactEmail" runat="server" /></td></tr>
    <tr id="trProductName" runat="server"><td>Product</td><td><asp:Label ID="lblProductName" runat="server" /></td></tr>
    <tr id="trProductVersion" runat="server"><td>Version</td><td><asp:Label ID="lblProductVersion" runat="server" /></td></tr>
    <tr id="trIsExpired" runat="server"><td>Expired</td><td><asp:Label ID="lblIsExpired" runat="server" /></td></tr>
    <tr id="trIsTrial" runat="server"><td>Trial</td><td><asp:Label ID="lblIsTrial" runat="server" /></td></tr>
    <tr id="trExpiryDate" runat="server"><td>Expiry</td><td><asp:Label ID="lblExpiryDate" runat="server" /></td></tr>
    <tr id="trLicenceType" runat="server"><td>Licence type</td><td><asp:Label ID="lblLicenceType" runat="server" /></td></tr>
  </table>
  <asp:Repeater ID="rptPortals" runat="server">
    <ItemTemplate>
      <div class="portal"><asp:Label ID="lblPortalName" runat="server" />
        <asp:Repeater ID="rptPortalLicenses" runat="server">
          <ItemTemplate><div><asp:Label ID="lblPortalAlias" runat="server" /> <asp:Image ID="imgLicensed" runat="server" /> <asp:Label ID="lblLicensed" runat="server" /></div></ItemTemplate>
        </asp:Repeater>
      </div>
    </ItemTemplate>
  </asp:Repeater>
  <div id="licenceLink" runat="server"><asp:HyperLink ID="hlLicensingLink" runat="server" /> <asp:HyperLink ID="hlDetails" runat="server" /></div>
  <asp:HyperLink ID="hlReturn" runat="server" />
</div>
