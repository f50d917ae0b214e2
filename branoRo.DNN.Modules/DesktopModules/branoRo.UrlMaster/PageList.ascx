<%@ Control Language="C#" AutoEventWireup="false" Inherits="branoRo.DNN.Modules.UrlMaster.UI.Controls.PageList" %>
<%@ Register TagPrefix="um" TagName="PropertySource" Src="PropertySource.ascx" %>
<%@ Register TagPrefix="um" TagName="SaveMessage" Src="SaveMessage.ascx" %>
<%@ Register TagPrefix="um" Namespace="branoRo.DNN.Modules.UrlMaster.UI.Controls" Assembly="branoRo.DNN.Modules.UrlMaster" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<div class="pageList">
  <p><asp:Label ID="lblOverview" runat="server" /></p>
  <div><asp:Label ID="lblMessages" runat="server" /></div>
  <div id="pageExtDialog" runat="server" style="display:none"><asp:Label ID="lblPageExtensionWarning" runat="server" /></div>
  <div id="defaultRedirectDialog" runat="server" style="display:none"><asp:Label ID="lblDefaultRedirectWarning" runat="server" /></div>
  <asp:HyperLink ID="hlPageList" runat="server" /> <asp:HyperLink ID="hlPortalSettings" runat="server" /> <asp:HyperLink ID="hlErrors404s" runat="server" />
  <asp:HyperLink ID="hlSite404Log" runat="server" /> <asp:HyperLink ID="hlFriendlyUrlSettings" runat="server" />

  <h3><asp:Label ID="lblPageListTabHdr" runat="server" /></h3>
  <asp:UpdatePanel ID="updPageUrls" runat="server"><ContentTemplate>
  <asp:Panel ID="urlMaster_PageList" runat="server">
    <um:TabSingleSelect ID="ctlTabs" runat="server" />
    <asp:CheckBox ID="chkShowDeleted" runat="server" AutoPostBack="true" />
    <h4><asp:Label ID="lblTabName" runat="server" /></h4>
    <asp:HiddenField ID="hdnTabId" runat="server" />
    <asp:Label ID="lblIsHidden" runat="server" /> <asp:Label ID="lblIsDeleted" runat="server" />
    <div>Current url: <asp:HyperLink ID="hlPageUrl" runat="server" /> <asp:HyperLink ID="hlRedirectUrl" runat="server" /> <span id="permanentRedirect" runat="server"></span></div>
    Generate friendly url
    <asp:RadioButtonList ID="optGenerateFriendlyUrl" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
      <asp:ListItem Value="True" Text="Yes" /><asp:ListItem Value="False" Text="No" />
    </asp:RadioButtonList>
    <asp:Label ID="lblUseBaseFriendlyUrl" runat="server" />
    <dnn:LabelControl ID="lblPostProcessFriendlyUrlLabel" runat="server" />
    <asp:RadioButtonList ID="optPostProcessFriendlyUrl" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
      <asp:ListItem Value="True" Text="Yes" /><asp:ListItem Value="False" Text="No" />
    </asp:RadioButtonList>
    <asp:Label ID="lblPostProcessFriendlyUrl" runat="server" />
    Allow redirects
    <asp:RadioButtonList ID="optAllowRedirect" runat="server" RepeatDirection="Horizontal" AutoPostBack="true">
      <asp:ListItem Value="True" Text="Yes" /><asp:ListItem Value="False" Text="No" />
    </asp:RadioButtonList>
    <span id="spHideLink" runat="server"></span> <span id="spShowLink" runat="server"></span>
    <dnn:LabelControl ID="lblTabAliasSkin" runat="server" />
    <asp:Repeater ID="rptTabAliasSkin" runat="server">
      <HeaderTemplate><table class="tabAliasSkin"><tr><th><asp:Label ID="lblTabAliasHdr" runat="server" /></th><th><asp:Label ID="lblAliasBrowserTypeHdr" runat="server" /></th><th><asp:Label ID="lblTabAliasSkinHdr" runat="server" /></th></tr></HeaderTemplate>
      <ItemTemplate><tr><td><asp:Label ID="lblTabAlias" runat="server" /><asp:HiddenField ID="hdnPortalAliasId" runat="server" /></td><td><asp:Label ID="lblAliasBrowserType" runat="server" /></td><td><asp:DropDownList ID="ddlTabAliasSkin" runat="server" /></td></tr></ItemTemplate>
      <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:Repeater ID="rptFriendlyURLs" runat="server">
      <HeaderTemplate><table class="friendlyUrls"></HeaderTemplate>
      <ItemTemplate>
        <tr>
          <td><asp:CheckBox ID="chkSelect" runat="server" /><asp:HiddenField ID="hdnKey" runat="server" /><asp:Image ID="imgShowHide" runat="server" /></td>
          <td><asp:Label ID="lblScheme" runat="server" /><asp:DropDownList ID="ddlAlias" runat="server" /><asp:Label ID="lblAlias" runat="server" />
            <asp:Label ID="lblFriendlyUrl" runat="server" /><asp:TextBox ID="txtFriendlyUrl" runat="server" Columns="50" />
            <asp:Label ID="lblEncodedCaption" runat="server" Visible="false" Text="Encoded: " /><asp:Label ID="lblEncoded" runat="server" Visible="false" /></td>
          <td><dnn:LabelControl ID="lblCustomAliasOption" runat="server" Visible="false" /><asp:RadioButtonList ID="optCustomPortalAliasUsage" runat="server" Visible="false" RepeatDirection="Horizontal" /></td>
          <td id="actionCol" runat="server"><asp:DropDownList ID="lstAction" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstAction_OnSelectedIndexChanged" /></td>
          <td><asp:DropDownList ID="lstCultureCode" runat="server" AutoPostBack="true" OnSelectedIndexChanged="lstCultureCode_OnSelectedIndexChanged" /></td>
        </tr>
      </ItemTemplate>
      <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:Button ID="btnAddNew" runat="server" /> <asp:Button ID="btnDelete" runat="server" /> <asp:Button ID="btnCheck" runat="server" />
  </asp:Panel>
  </ContentTemplate></asp:UpdatePanel>

  <h3><asp:Label ID="lblPortalSettingsTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_PortalSettings" runat="server">
    <asp:CheckBox ID="chkReplaceSpaces" runat="server" Text="Replace spaces with" /> <asp:TextBox ID="txtReplaceSpaceWith" runat="server" Columns="3" /><br />
    Replace characters (from,to;...) <asp:TextBox ID="txtReplaceCharWithChar" runat="server" /><br />
    <asp:RadioButtonList ID="optPageExtensionUsage" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="Always" Text="Always use page extension" />
      <asp:ListItem Value="PageOnly" Text="Use page extension only for pages" />
      <asp:ListItem Value="Never" Text="Never use page extension" />
    </asp:RadioButtonList>
    <um:PropertySource ID="ctlPageExtensionUsage" runat="server" />
    Page extension <asp:TextBox ID="txtPageExtension" runat="server" Columns="8" /><br />
    <asp:CheckBox ID="chkRedirectUnfriendly" runat="server" Text="Redirect unfriendly urls" /> <um:PropertySource ID="ctlRedirectUnfriendly" runat="server" /><br />
    <asp:RadioButtonList ID="optPortalAliasUsage" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="Any" Text="Any alias" />
      <asp:ListItem Value="One" Text="One alias" />
      <asp:ListItem Value="Culture" Text="Alias per language" />
    </asp:RadioButtonList>
    <asp:HiddenField ID="hdnSelectedAlias" runat="server" />
    <asp:Repeater ID="rptPortalAliases" runat="server">
      <HeaderTemplate><table class="portalAliases"><tr><th><asp:Label ID="lblAliasHdr" runat="server" /></th><th><asp:Label ID="lblAliasCheckHdr" runat="server" /></th><th><asp:Label ID="lblAliasOptHdr" runat="server" /></th><th><asp:Label ID="lblCultureCodeHdr" runat="server" /></th><th><asp:Label ID="lblBrowserTypeHdr" runat="server" /></th><th><asp:Label ID="lblSkin" runat="server" /></th></tr></HeaderTemplate>
      <ItemTemplate><tr><td><asp:Label ID="lblAlias" runat="server" /></td><td><asp:CheckBox ID="chkUseAlias" runat="server" /></td><td><asp:RadioButton ID="optUseAlias" runat="server" GroupName="primaryAlias" /></td><td><asp:DropDownList ID="ddlCultureCode" runat="server" /></td><td><asp:DropDownList ID="ddlBrowserType" runat="server" /></td><td><asp:DropDownList ID="ddlSkins" runat="server" /></td></tr></ItemTemplate>
      <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <h4>User profile urls</h4>
    <asp:RadioButtonList ID="optUserProfileAction" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="NoTabs" /><asp:ListItem Value="ThisTab" /><asp:ListItem Value="AllTabs" />
    </asp:RadioButtonList>
    <um:TabSingleSelect ID="ctlUserProfileTab" runat="server" />
    Parameter name <asp:TextBox ID="txtUserProfileParameterName" runat="server" />
    <asp:RequiredFieldValidator ID="errUserProfileParameterName" runat="server" ControlToValidate="txtUserProfileParameterName" Enabled="false" ErrorMessage="*" />
    <asp:RequiredFieldValidator ID="errUserProfileParameterName2" runat="server" ControlToValidate="txtUserProfileParameterName" Enabled="false" ErrorMessage="*" />
    Other parameters <asp:TextBox ID="txtUserProfileOtherParameter" runat="server" />
    <asp:CheckBox ID="chkUserProfileRedirect" runat="server" Text="Redirect" />
    <asp:RadioButtonList ID="optProfileType" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="Username" /><asp:ListItem Value="DisplayName" />
    </asp:RadioButtonList>
  </asp:Panel>

  <h3><asp:Label ID="lblErrors404sHdr" runat="server" /><asp:Label ID="lblErrors404sTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_Errors404s" runat="server">
    <asp:RadioButtonList ID="optDeletedTabHandling" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="Do404Error" /><asp:ListItem Value="Do301RedirectToPortalHome" />
    </asp:RadioButtonList>
    <asp:CheckBox ID="chkLog404s" runat="server" Text="Log 404 requests" /> Maximum log size <asp:TextBox ID="txtMax404LogSize" runat="server" Columns="6" /><br />
    <asp:RadioButtonList ID="opt404Handling" runat="server" />
    <um:TabSingleSelect ID="ctl404Tab" runat="server" />
    404 url <asp:TextBox ID="txt404Url" runat="server" /> 404 regex <asp:TextBox ID="txt404Regex" runat="server" /><br />
    <asp:RadioButtonList ID="opt500Handling" runat="server" />
    <um:TabSingleSelect ID="ctl500Tab" runat="server" />
    500 url <asp:TextBox ID="txt500Url" runat="server" />
  </asp:Panel>

  <h3><asp:Label ID="lblAdvancedSettingsTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_AdvancedSettings" runat="server">
    <um:PropertySource ID="ctlDeletedTabHandling" runat="server" />
    Space encoding
    <asp:RadioButtonList ID="optSpaceEncoding" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="%20" Text="%20" /><asp:ListItem Value="+" Text="+" />
    </asp:RadioButtonList>
    <um:PropertySource ID="ctlSpaceEncoding" runat="server" /><br />
    <asp:RadioButtonList ID="optForwardExternalUrls" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="NoForward" /><asp:ListItem Value="Redirect301" /><asp:ListItem Value="Redirect302" />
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

  <h3><asp:Label ID="lblModuleProvidersTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_ModuleProviders" runat="server">
    <asp:Label ID="lblProviderMessages" runat="server" />
    <dnn:LabelControl ID="lblProviderTabs" runat="server" />
    <um:TabSingleSelect ID="ctlProviderTabs" runat="server" />
    <asp:HiddenField ID="hdnNoTabSel" runat="server" /><input type="hidden" id="hdnPageDetails" />
    <asp:Repeater ID="rptProviders" runat="server">
      <HeaderTemplate><table class="providers"></HeaderTemplate>
      <ItemTemplate><tr>
        <td><asp:CheckBox ID="chkUseProvider" runat="server" /><asp:HiddenField ID="hdnName" runat="server" /><asp:Label ID="lblFriendlyName" runat="server" /></td>
        <td><asp:HyperLink ID="hlProviderSettings" runat="server" /></td>
        <td><asp:Image ID="imgGetTab" runat="server" /><span id="allTabs" runat="server"></span><ul id="tabList" runat="server"></ul><asp:HiddenField ID="hdnTabs" runat="server" /></td>
      </tr></ItemTemplate>
      <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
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

  <h3><asp:Label ID="lblTestUrlsTabHdr" runat="server" /></h3>
  <asp:Panel ID="urlMaster_TestUrls" runat="server">
    <asp:UpdatePanel ID="updPanelTestUrls" runat="server"><ContentTemplate>
      <um:TabSingleSelect ID="ctlTestPages" runat="server" />
      Query string <asp:TextBox ID="txtExampleQueryString" runat="server" /> Page name <asp:TextBox ID="txtExamplePageName" runat="server" />
      <asp:Button ID="btnSeeExample" runat="server" />
      <asp:Repeater ID="rptFriendlyUrlExample" runat="server">
        <ItemTemplate><div class="friendlyUrlExample"><asp:Label ID="lblFriendlyUrlExample" runat="server" /> <a id="copyLink" runat="server" href="#"></a><asp:Label ID="lblMessages" runat="server" /></div></ItemTemplate>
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
    </ContentTemplate></asp:UpdatePanel>
  </asp:Panel>

  <div class="buttons">
    <asp:Button ID="btnSave" runat="server" /> <asp:Button ID="btnSaveRedirects" runat="server" /> <asp:Button ID="btnDiscard" runat="server" /> <asp:Button ID="btnRebuild" runat="server" />
  </div>
  <um:SaveMessage ID="ctlSaveMessage" runat="server" />
</div>
