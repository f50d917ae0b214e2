<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.Licensing.UI.Controls.LicenceDetails" %>
<div class="licenceDetails">
  <p><asp:Label ID="lblStatus" runat="server" /></p>
  <table>
    <tr id="trCustomerName" runat="server"><td>Customer</td><td><asp:Label ID="lblCustomerName" runat="server" /></td></tr>
    <tr id="trContactEmail" runat="server"><td>Email</td><td><asp:Label ID="lblContactEmail" runat="server" /></td></tr>
    <tr id="trProductName" runat="server"><td>Product</td><td><asp:Label ID="lblProductName" runat="server" /></td></tr>
    <tr id="trProductVersion" runat="server"><td>Version</td><td><asp:Label ID="lblProductVersion" runat="server" /></td></tr>
    <tr id="trIsExpired" runat="server"><td>Expired</td><td><asp:Label ID="lblIsExpired" runat="server" /></td></tr>
    <tr id="trIsTrial" runat="server"><td>Trial</td><td><asp:Label ID="lblIsTrial" runat="server" /></td></tr>
    <tr id="trExpiryDate" runat="server"><td>Expiry</td><td><asp:Label ID="lblExpiryDate" runat="server" /></td></tr>
    <tr id="trLicenceType" runat="server"><td>Licence type</td><td><asp:Label ID="lblLicenceType" runat="server" /></td></tr>
    <tr id="trRecommended" runat="server"><td colspan="2"><asp:Label ID="lblRecommendations" runat="server" /></td></tr>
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
  <table>
    <tr><th><asp:Label ID="lblLicenceNameHdr" runat="server" /></th><th><asp:Label ID="lblLicenceDetailHdr" runat="server" /></th></tr>
    <asp:Repeater ID="rptLicenceTypes" runat="server">
      <ItemTemplate>
        <tr id="trLicence" runat="server"><td><asp:Image ID="imgLicensed" runat="server" /><asp:Image ID="imgRecommended" runat="server" /><asp:Label ID="lblLicenceName" runat="server" /></td>
          <td><asp:Label ID="lblLicenceDetail" runat="server" /> <asp:HyperLink ID="hlPurchaseLink" runat="server" /> <asp:HyperLink ID="hlTrialLink" runat="server" /></td></tr>
      </ItemTemplate>
    </asp:Repeater>
  </table>
  <asp:FileUpload ID="uplLicenseFile" runat="server" Visible="false" />
  <div id="licenceLink" runat="server"><asp:HyperLink ID="hlUpload" runat="server" /> <asp:HyperLink ID="hlFaqLink" runat="server" /></div>
  <asp:HyperLink ID="hlReturn" runat="server" />
</div>
