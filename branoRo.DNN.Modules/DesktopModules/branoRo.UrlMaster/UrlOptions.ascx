<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.UrlMaster.UI.Controls.UrlOptions" %>
<%@ Register TagPrefix="um" TagName="PropertySource" Src="PropertySource.ascx" %>
<%@ Register TagPrefix="um" TagName="SaveMessage" Src="SaveMessage.ascx" %>
<%@ Register TagPrefix="um" Namespace="branoRo.DNN.Modules.UrlMaster.UI.Controls" Assembly="branoRo.DNN.Modules.UrlMaster" %>
<div class="urlOptions">
  <p><asp:Label ID="lblOverview" runat="server" /></p>
  <p><asp:Label ID="lblCurrentProvider" runat="server" /></p>
  <p><asp:Label ID="lblCompression" runat="server" /></p>
  <div id="licenceOptions" runat="server">
    <asp:Label ID="lblLicenceDetail" runat="server" />
    <asp:HyperLink ID="hlinkLicenceDetails" runat="server" /> | <asp:HyperLink ID="hlinkLicenceUpload" runat="server" /> | <asp:HyperLink ID="hlinkUninstall" runat="server" /> | <asp:HyperLink ID="hlPortalUrls" runat="server" />
  </div>
  <div id="pageExtDialog" runat="server" style="display:none"><asp:Label ID="lblPageExtensionWarning" runat="server" /></div>
  <div id="defaultRedirectDialog" runat="server" style="display:none"><asp:Label ID="lblDefaultRedirectWarning" runat="server" /></div>

  <h3><asp:Label ID="lblFriendlyUrlSettingsTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_FriendlyUrlSettings" runat="server">
    <asp:CheckBox ID="chkReplaceSpaces" runat="server" Text="Replace spaces with" /> <asp:TextBox ID="txtReplaceSpaceWith" runat="server" Columns="3" /><br />
    Replace characters (from,to;...) <asp:TextBox ID="txtReplaceCharWithChar" runat="server" /><br />
    <asp:RadioButtonList ID="optPageExtensionUsage" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="Always" Text="Always use page extension" />
      <asp:ListItem Value="PageOnly" Text="Use page extension only for pages" />
      <asp:ListItem Value="Never" Text="Never use page extension" />
    </asp:RadioButtonList>
    <um:PropertySource ID="ctlPageExtensionUsage" runat="server" />
    Page extension <asp:TextBox ID="txtPageExtension" runat="server" Columns="8" /><br />
    <asp:CheckBox ID="chkRedirectUnfriendly" runat="server" Text="Redirect unfriendly urls" /> <um:PropertySource ID="ctlRedirectUnfriendly" runat="server" />
  </asp:Panel>

  <h3><asp:Label ID="lblAdvancedSettingsTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_AdvancedSettings" runat="server">
    <asp:RadioButtonList ID="optDeletedTabHandling" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="Do404Error" />
      <asp:ListItem Value="Do301RedirectToPortalHome" />
    </asp:RadioButtonList>
    <um:PropertySource ID="ctlDeletedTabHandling" runat="server" /><br />
    Space encoding
    <asp:RadioButtonList ID="optSpaceEncoding" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="%20" Text="%20" />
      <asp:ListItem Value="+" Text="+" />
    </asp:RadioButtonList>
    <um:PropertySource ID="ctlSpaceEncoding" runat="server" /><br />
    <asp:RadioButtonList ID="optForwardExternalUrls" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="NoForward" />
      <asp:ListItem Value="Redirect301" />
      <asp:ListItem Value="Redirect302" />
    </asp:RadioButtonList>
    <um:PropertySource ID="ctlForwardExternalUrls" runat="server" /><br />
    Page list size <asp:TextBox ID="txtPageListSize" runat="server" Columns="4" />
    <asp:CheckBox ID="chkPortalAdminsFullPermissions" runat="server" Text="Portal administrators may change all options" /><br />
    <asp:CheckBox ID="chkForceLowerCase" runat="server" Text="Force lower case" /> <um:PropertySource ID="ctlForceLowerCase" runat="server" /><br />
    <asp:CheckBox ID="chkRedirectWrongCase" runat="server" Text="Redirect wrong case" /> <um:PropertySource ID="ctlRedirectWrongCase" runat="server" /><br />
    <asp:CheckBox ID="chkAutoAsciiConvert" runat="server" Text="Convert accented characters" /> <um:PropertySource ID="ctlAutoAsciiConvert" runat="server" /><br />
    <asp:CheckBox ID="chkForDupUrls" runat="server" Text="Check for duplicate urls" /> <um:PropertySource ID="ctlCheckForDupUrls" runat="server" /><br />
    <asp:CheckBox ID="chkRedirectDefaultPage" runat="server" Text="Redirect default.aspx" /> <um:PropertySource ID="ctlRedirectDefaultPage" runat="server" /><br />
    <asp:CheckBox ID="chkClientSslRedirect" runat="server" Text="Client SSL redirect" /> <um:PropertySource ID="ctlClientSslRedirect" runat="server" /><br />
    <asp:CheckBox ID="chkRebaseClientUrl" runat="server" Text="Rebase client path" /> <um:PropertySource ID="ctlRebaseClientUrl" runat="server" /><br />
    <asp:CheckBox ID="chkForcePortalDefaultLanguage" runat="server" Text="Force portal default language" /> <um:PropertySource ID="ctlForcePortalDefaultLanguage" runat="server" /><br />
    <asp:CheckBox ID="chkFriendlyAdminHostUrls" runat="server" Text="Friendly admin and host urls" /> <um:PropertySource ID="ctlFriendlyAdminHostUrls" runat="server" />
  </asp:Panel>

  <h3><asp:Label ID="lblRegexSettingsTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_RegexSettings" runat="server">
    Ignore <asp:TextBox ID="txtIgnoreRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlIgnoreRegex" runat="server" /><br />
    Do not rewrite <asp:TextBox ID="txtDoNotRewriteRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlDoNotRewriteRegex" runat="server" /><br />
    Use site urls <asp:TextBox ID="txtUseSiteUrlsRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlUseSiteUrlsRegex" runat="server" /><br />
    Do not redirect <asp:TextBox ID="txtDoNotRedirectRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlDoNotRedirectRegex" runat="server" /><br />
    Do not redirect secure <asp:TextBox ID="txtDoNotRedirectSecureRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlDoNotRedirectSecureRegex" runat="server" /><br />
    Force lower case <asp:TextBox ID="txtForceLowerCaseRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlForceLowerCaseRegex" runat="server" /><br />
    No friendly url <asp:TextBox ID="txtNoFriendlyUrlRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlNoFriendlyUrlRegex" runat="server" /><br />
    Do not include in path <asp:TextBox ID="txtDoNotIncludeInPathRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlDoNotIncludeInPathRegex" runat="server" /><br />
    Trigger dictionary rebuild <asp:TextBox ID="txtTriggerDictionaryRebuildRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlTriggerDictionaryRebuildRegex" runat="server" /><br />
    Mobile browsers <asp:TextBox ID="txtMobileBrowsersRegex" runat="server" Columns="60" /> <um:PropertySource ID="ctlMobileBrowsersRegex" runat="server" />
  </asp:Panel>

  <h3><asp:Label ID="lblPerformanceSettingsTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_PerformanceSettings" runat="server">
    <asp:CheckBox ID="chkAllowDebugCode" runat="server" Text="Allow debug code" /> <um:PropertySource ID="ctlAllowDebugCode" runat="server" /><br />
    Cache time <asp:TextBox ID="txtCacheTime" runat="server" Columns="5" /> <asp:DropDownList ID="ddlTimeUnits" runat="server" /><br />
    Cache messages
    <asp:RadioButtonList ID="optCacheMessages" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="On" />
      <asp:ListItem Value="Off" />
    </asp:RadioButtonList>
    <asp:CheckBox ID="chkPersistRestart" runat="server" Text="Keep cache over restarts" />
    <asp:CheckBox ID="chkUseCacheDependency" runat="server" Text="Use cache dependency" />
  </asp:Panel>

  <h3><asp:Label ID="lblTestUrlsTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_TestUrls" runat="server">
    <asp:UpdatePanel ID="updPanelTestUrls" runat="server">
      <ContentTemplate>
        <um:TabSingleSelect ID="ctlTestPages" runat="server" />
        Query string <asp:TextBox ID="txtExampleQueryString" runat="server" /> Page name <asp:TextBox ID="txtExamplePageName" runat="server" />
        <asp:Button ID="btnSeeExample" runat="server" />
        <asp:Label ID="lblFriendlyUrlExample" runat="server" />
        <asp:Repeater ID="rptFriendlyUrlExample" runat="server">
          <ItemTemplate>
            <div class="friendlyUrlExample"><asp:Label ID="lblFriendlyUrlExample" runat="server" /> <a id="copyLink" runat="server" href="#"></a><asp:Label ID="lblMessages" runat="server" /></div>
          </ItemTemplate>
        </asp:Repeater>
        <br />Url to test <asp:TextBox ID="txtTestRewrite" runat="server" Columns="80" />
        <asp:Button ID="btnTestRewrite" runat="server" />
        <table class="rewriteResults">
          <tr><td>Rewrite</td><td><asp:Label ID="lblRewriteResults" runat="server" /></td></tr>
          <tr><td>Page</td><td><asp:Label ID="lblTabNameResults" runat="server" /></td></tr>
          <tr><td>Culture</td><td><asp:Label ID="lblLanguageCultureResults" runat="server" /></td></tr>
          <tr><td>Result</td><td><asp:Label ID="lblRedirectResults" runat="server" /></td></tr>
          <tr><td>Redirect</td><td><asp:Label ID="lblRedirectUrl" runat="server" /> <a id="copyLink" runat="server" href="#" visible="false"></a></td></tr>
          <tr><td>Messages</td><td><asp:Label ID="lblRewriteMessage" runat="server" /></td></tr>
        </table>
      </ContentTemplate>
    </asp:UpdatePanel>
  </asp:Panel>

  <div class="buttons">
    <asp:Button ID="btnApply" runat="server" OnClick="btnApply_Click" />
    <asp:Button ID="btnRevert" runat="server" OnClick="btnRevert_Click" />
    <asp:Button ID="btnRebuild" runat="server" OnClick="btnRebuild_Click" />
  </div>
  <um:SaveMessage ID="ctlSaveMessage" runat="server" />
  <p><asp:Label ID="lblVersion" runat="server" /></p>
</div>
