<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.UrlMaster.UI.Controls.Site404Logs" %>
<div class="site404Logs">
  <asp:Label ID="lblFromDate" runat="server" /> <asp:TextBox ID="txtFromDate" runat="server" /> <asp:HyperLink ID="cmdCalendarFrom" runat="server" />
  <asp:Label ID="lblToDate" runat="server" /> <asp:TextBox ID="txtToDate" runat="server" /> <asp:HyperLink ID="cmdCalendarTo" runat="server" />
  <asp:Button ID="btnRefresh" runat="server" />
  <div><asp:Label ID="lblMessages" runat="server" /></div>
  <asp:Repeater ID="rptSiteLogs" runat="server">
    <HeaderTemplate><table class="site404Log"></HeaderTemplate>
    <ItemTemplate>
      <tr>
        <td><asp:Label ID="lblRequestDateTime" runat="server" /></td>
        <td><asp:Label ID="lblUrl" runat="server" /><asp:Label ID="lblOriginalUrl" runat="server" /></td>
        <td><asp:Label ID="lblHttpAlias" runat="server" /><asp:Label ID="lblTabName" runat="server" /></td>
      </tr>
      <tr>
        <td><asp:Label ID="lblSecondRowHeader" runat="server" /></td>
        <td><asp:Label ID="lblHostAddress" runat="server" /> <asp:Label ID="lblHostName" runat="server" /><br /><asp:Label ID="lblUserAgent" runat="server" /></td>
        <td><asp:Label ID="lblReferer" runat="server" /></td>
      </tr>
    </ItemTemplate>
    <FooterTemplate></table><asp:Label ID="lblPaging" runat="server" /></FooterTemplate>
  </asp:Repeater>
  <asp:HyperLink ID="hlReturn" runat="server" />
</div>
