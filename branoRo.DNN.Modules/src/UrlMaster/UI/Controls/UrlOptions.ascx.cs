/*
 * Settings page for the site's friendly-URL provider. Each load injects scripts and captions, then
 * takes a FriendlyUrlSettings object from the session or, failing that, builds one from the
 * "friendlyUrl" provider configuration and caches it back in the session. A first request pushes
 * those settings into the panels through UIController. A postback reads the panels back into the
 * same object before any button handler runs, so Apply, Revert and the test buttons act on the
 * edited values. Apply saves this module's rewrite-module and provider types, while Revert saves
 * the standard DotNetNuke types and reloads.
 */
using System;
using System.ComponentModel;
using System.Security.Policy;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Linq;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Exceptions;

using branoRo.DNN.Modules.UrlMaster.Entities;

namespace branoRo.DNN.Modules.UrlMaster.UI.Controls
{
    /// <summary>
    /// The order of the page lifecycle matters here: OnInit wires the events, Page_Load fills
    /// _settings and the other fields, and only then do the click handlers run, each relying on
    /// those fields already being set.
    /// </summary>
    public class UrlOptions : PortalModuleBase
    {
        /// <summary>
        /// Settings being edited; the same object is stored in the session under
        /// "friendlyUrlSettings" by StashSettings and shared by every method below.
        /// </summary>
        private FriendlyUrlSettings _settings;
        /// <summary>
        /// True when GetSettings decides the configured default provider is this module's provider;
        /// it chooses the caption on a first load.
        /// </summary>
        private bool _urlMasterCurrent;
        /// <summary>
        /// Set only when GetSettings finds a provider entry whose type is this module's provider
        /// type.
        /// </summary>
        protected bool _urlMasterInstalled;
        protected Label lblOverview;
        protected Label lblCurrentProvider;
        protected Button btnSeeExample;
        protected Label lblFriendlyUrlExample;
        protected HtmlGenericControl pageExtDialog;
        protected Label lblPageExtensionWarning;
        protected HtmlGenericControl defaultRedirectDialog;
        protected Label lblDefaultRedirectWarning;
        protected Button btnTestRewrite;
        protected Label lblCompression;
        protected Button btnApply;
        protected Button btnRevert;
        protected Button btnRebuild;
        protected SaveMessage ctlSaveMessage;
        protected HyperLink hlPortalUrls;
        protected HyperLink hlinkLicenceUpload;
        protected HyperLink hlinkLicenceDetails;
        protected HtmlGenericControl licenceOptions;
        protected Label lblLicenceDetail;
        protected Label lblVersion;
        protected HyperLink hlinkUninstall;
        protected Repeater rptFriendlyUrlExample;
        protected Panel urlMaster_FriendlyUrlSettings;
        protected Panel urlMaster_AdvancedSettings;
        protected Panel urlMaster_RegexSettings;
        protected Panel urlMaster_PerformanceSettings;
        protected Panel urlMaster_TestUrls;
        protected UpdatePanel updPanelTestUrls;
        /// <summary>
        /// DNN version parts, filled in OnInit, used to choose how the test panel's UpdatePanel
        /// refreshes.
        /// </summary>
        protected int _major;
        protected int _minor;
        protected int _revision;
        protected int _build;
        #region Event Handlers


        /// <summary>
        /// An UpdatePanel cannot work without a ScriptManager, so one is created and inserted as
        /// the form's first control when the page has none. This happens before base.OnInit.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();

            //check for empty script manager and add one if necessary
            ScriptManager oScriptManager = ScriptManager.GetCurrent(Page);
            if (oScriptManager == null)
            {
                oScriptManager = new ScriptManager();
                this.Page.Form.Controls.AddAt(0, oScriptManager);
            }

            //set up further
            ScriptManager oScriptManager2 = ScriptManager.GetCurrent(Page);
            // The ScriptManager is looked up again so the version-dependent setup runs on
            // whichever manager is now registered. For major versions below 6 the test panel
            // refreshes on every async postback (Always); from 6 on, it refreshes only when it is
            // triggered (Conditional).
            if (oScriptManager2 != null)
            {
                UIController.SafeDNNVersion(out _major, out _minor, out _revision, out _build);
                //only works for version prior to 6
                if(_major < 6)
                    updPanelTestUrls.UpdateMode = UpdatePanelUpdateMode.Always;
                //version 6 or higher works
                else
                    updPanelTestUrls.UpdateMode = UpdatePanelUpdateMode.Conditional;
            }

            base.OnInit(e);

        }

        #endregion Event Handlers

        #region Web Form Designer generated code
        /// <summary>
        /// Wires page Load, the two test buttons and the repeater's item binding to their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            btnSeeExample.Click += new EventHandler(btnSeeExample_Click);
            btnTestRewrite.Click += new EventHandler(btnTestRewrite_Click);
            rptFriendlyUrlExample.ItemDataBound += new RepeaterItemEventHandler(rptFriendlyUrlExample_ItemDataBound);
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Scripts and captions are set on every request. GetSettings must run before either screen
        /// transfer, because both of them work on _settings.
        /// </summary>
        protected void Page_Load(Object sender, EventArgs e)
        {
            try
            {
                InjectJavascript();
                ProcessPageCaptions();

                GetSettings();    //reads provider config for current values

                // A first request shows the stored settings. A postback reads the edited values
                // into _settings here, during Load, which comes before the button click events, so
                // the handlers see the user's input.
                if (!IsPostBack)
                {
                    SettingsToScreen(_urlMasterCurrent);
                }
                else
                {
                    SettingsFromScreen();
                }
            }
            catch (Exception exc)
            {
                // Errors are passed to DNN's module exception handling, so the module shows the
                // failure instead of the whole page failing.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Generates example friendly URLs in the test panel, using the settings resolved for the
        /// current portal.
        /// </summary>
        protected void btnSeeExample_Click(Object sender, EventArgs e)
        {
            FriendlyUrlSettings oSettings = GetPortalSpecificSettings();
            UIController.TestFriendlyUrlGeneration(this, urlMaster_TestUrls, oSettings);
        }
        /// <summary>
        /// Runs a rewrite test against the current request, using the settings for the current
        /// portal.
        /// </summary>
        protected void btnTestRewrite_Click(Object sender, EventArgs e)
        {
            FriendlyUrlSettings oSettings = GetPortalSpecificSettings();
            UIController.TestUrlRewriting(this, urlMaster_TestUrls, oSettings, Request);
        }
        protected void btnApply_Click(Object sender, EventArgs e)
        {
            ApplyChanges();
        }
        protected void btnRevert_Click(Object sender, EventArgs e)
        {
            // Update the provider section in web.config

            RevertChanges(false);
        }

        protected void btnRebuild_Click(Object sender, EventArgs e)
        {
            RebuildDictionary();
        }



        /// <summary>
        /// Each repeater row is formatted by UIController from the row's bound data item.
        /// </summary>
        protected void rptFriendlyUrlExample_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            UIController.TestFriendlyUrlToScreen(e.Item);

        }

        /// <summary>
        /// Callback passed to the test-page selector in SettingsToScreen. Choosing a page
        /// regenerates the example URLs with the current portal's settings.
        /// </summary>
        protected void ctlTestPages_OnTabSelected(object sender, TabSelectEventArgs e)
        {

            FriendlyUrlSettings oSettings = GetPortalSpecificSettings();
            UIController.TestFriendlyUrlGeneration(this, urlMaster_TestUrls, oSettings);

        }

        /// <summary>
        /// Wraps the shared _settings in a FriendlyUrlSettingsCol (with the flag set to true) and
        /// picks the entry for this module's PortalId.
        /// </summary>
        protected FriendlyUrlSettings GetPortalSpecificSettings()
        {
            FriendlyUrlSettingsCol oSettingCol = new FriendlyUrlSettingsCol(_settings, true);
            int iPortalId = this.PortalId;
            FriendlyUrlSettings oSettings = oSettingCol.GetFriendlyUrlSettings(iPortalId);

            return oSettings;
        }

        #endregion

        #region web methods

        //====================================================================================
        protected void GetSettings()
        {
            // The cached copy from the session wins. The provider configuration is only searched
            // when nothing is cached, for example on a first visit or after FlushSettings.
            _settings = (FriendlyUrlSettings)Session["friendlyUrlSettings"];
            ProviderConfiguration providerConfig = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");

            if (_settings == null)
            {
                if (providerConfig != null && providerConfig.Providers != null)
                {
                    bool bIsDefault;
                    // The search stops at the first provider whose type string matches this
                    // module's provider type exactly. That match builds and caches the settings.
                    foreach (Provider oProvider in providerConfig.Providers.Values)
                    {
                        if (oProvider.Type == "branoRo.DNN.Modules.UrlMaster.DNNFriendlyUrlProvider, branoRo.UrlMaster.FriendlyUrlProvider")
                        {
                            _urlMasterInstalled = true;
                            // The module counts as default only when the configured default
                            // provider name is exactly "branoRo.UrlMaster".
                            bIsDefault = "branoRo.UrlMaster" == providerConfig.DefaultProvider;
                            _settings = new FriendlyUrlSettings(oProvider, bIsDefault);
                            StashSettings();
                            break;

                        }

                    }
                }
                else
                {
                    // With no "friendlyUrl" section or no providers listed, the page cannot
                    // continue; the exception reaches Page_Load's handler.
                    throw new NullReferenceException("No Provider Configuration could be found.  Expected: either DNNFriendlyUrl or branoRo.UrlMaster in the 'friendlyUrl' provider configuration section");
                }
            }

            // Decides whether this module is the active provider. _urlMasterCurrent starts false
            // and is raised only in the cases below.
            if (_settings != null)
            {
                //check to see if the settings are associated with Url Master
                _urlMasterCurrent = false;
                if (providerConfig != null && providerConfig.Providers != null)
                {
                    string sDefaultProviderName = providerConfig.DefaultProvider;
                    string sStandardTypeName = "branoRo.DNN.Modules.UrlMaster.DNNFriendlyUrlProvider, branoRo.UrlMaster.FriendlyUrlProvider";
                    string sUrlMasterProviderName = "branoRo.UrlMaster";
                    // When the default provider name is this module's name, the answer comes from
                    // the settings' own UrlMasterIsProvider flag and provider type.
                    if (sDefaultProviderName == sUrlMasterProviderName)
                    {
                        _urlMasterCurrent = _settings.UrlMasterIsProvider;
                        _currentFriendlyUrlType = _settings.FriendlyUrlProviderType;
                    }
                    else if (providerConfig.Providers.ContainsKey(sDefaultProviderName))
                    {
                        Provider oProvider = (Provider) providerConfig.Providers[sDefaultProviderName];
                        // Another provider name can still point to this module's type. The type is
                        // compared case-insensitively, so a differently cased type string still
                        // counts as current.
                        if(String.Compare(oProvider.Type, sStandardTypeName, true) == 0)
                        {
                            _urlMasterCurrent = true; //done to make sure that at least the tabs show after a revert :-)
                            _currentFriendlyUrlType = oProvider.Type;
                        }
                        else
                        {
                            _urlMasterCurrent = false;
                            _currentFriendlyUrlType = oProvider.Type;
                        } 
                    }
                    else
                    {
                        // The default provider name has no matching entry in the provider list, so
                        // the caption will show "Not Set".
                        _currentFriendlyUrlType = "Not Set";
                    }
                }
            }
            else
            {
                _urlMasterCurrent = false; //done to make sure that at least the tabs show after a revert :-)
            }

            if (_urlMasterCurrent == false)
            {
                // Example: the default is the standard DNN provider and the session is empty. The
                // loop finds no matching type, so _settings is still null, and default settings
                // are built from the default provider entry with isDefault false and then cached.
                if (_settings == null && providerConfig != null && providerConfig.Providers != null)
                {
                    //settings are null, so we just get some default settings!
                    Provider oProvider = (Provider)providerConfig.Providers[providerConfig.DefaultProvider];
                    _settings = new FriendlyUrlSettings(oProvider, false);
                    _currentFriendlyUrlType = oProvider.Type;
                    StashSettings();
                }
            }
        }
        //====================================================================================
        protected void StashSettings()
        {
            Session["friendlyUrlSettings"] = _settings;
        }
        /// <summary>
        /// Removing the session entry makes the next GetSettings rebuild from the provider
        /// configuration.
        /// </summary>
        protected void FlushSettings()
        {
            Session.Remove("friendlyUrlSettings");
        }
        /// <summary>
        /// Below DNN 6, the tabs stylesheet and a hosted jQuery UI theme are added around the
        /// jQuery library. From 6 on, only the library is injected.
        /// </summary>
        private void InjectJavascript()
        {
            int iMajor, iMinor, iRelease, iBuild;
            UIController.SafeDNNVersion(out iMajor, out iMinor, out iRelease, out iBuild);
            if (iMajor < 6)
            {
                UIController.InjectCssReference(Page, "ui-tabs", ModulePath + "ui-tabs.css");
            }
            UIController.InjectjQueryLibary(Page, true, false);
            if (iMajor < 6)
            {
                UIController.InjectCssReference(Page, "jqueryUiTheme", "http://ajax.googleapis.com/ajax/libs/jqueryui/1.8/themes/base/jquery-ui.css");
            }

            // Without a ScriptManager, the friendlyUrls.js file is included directly. With one, it
            // is registered as a ScriptReference, and LoadScriptsBeforeUI makes the script load
            // before the page's controls render.
            ScriptManager oCurrentScriptManager = ScriptManager.GetCurrent(Page);
            if (oCurrentScriptManager == null)
            {
                UIController.InjectJsLibrary(Page, "portalUrlsJs", ModulePath + "js/friendlyUrls.js", true, true);
            }
            else
            {
                oCurrentScriptManager.LoadScriptsBeforeUI = true;
                ScriptReference scriptResource = new ScriptReference();
                scriptResource.Path = ModulePath + "js/friendlyUrls.js";
                oCurrentScriptManager.Scripts.Add(scriptResource);

            }
        }

        /// <summary>
        /// Every caption comes from the local resource file. The literal passed with each key is
        /// the fallback text when the key is missing.
        /// </summary>
        protected void ProcessPageCaptions()
        {
            lblOverview.Text = UIController.GetResourceString(LocalResourceFile, "Overview.Text", (string)"Configuration settings for the Friendly Url Provider and Url Rewriting");

            UIController.FriendlyUrlsSettingsTabLabelsToScreen(this, this);


            hlPortalUrls.Text = UIController.GetResourceString(LocalResourceFile, "PortalUrls.Text", "Portal Urls Page");
            hlPortalUrls.NavigateUrl = UIController.GetPortalUrlsPageUrl(PortalId);

            lblPageExtensionWarning.Text = UIController.GetResourceString(LocalResourceFile, "PageExtensionWarning.Text", (string)"You must set up wildcard extension mapping for IIS6 and IIS7 Classic mode");
            pageExtDialog.Attributes.Add("title", UIController.GetResourceString(LocalResourceFile, "PageExtensionWarning.Title", (string)"Important Information about Page Extensions"));


            lblDefaultRedirectWarning.Text = UIController.GetResourceString(LocalResourceFile, "DefaultRedirectWarning.Text", (string)"Unless you have switched on Wildcard mapping in IIS5, IIS6 and IIS7 Classic mode, checking this will cause a terminal loop.  If you have IIS7 in Integrated Pipeline, you need to have also checked 'Never use page extension' as well.");
            defaultRedirectDialog.Attributes.Add("title", UIController.GetResourceString(LocalResourceFile, "DefaultRedirectWarning.Title", (string)"Important Information about default.aspx redirects"));

            btnApply.Text = UIController.GetResourceString(LocalResourceFile, "btnApply.Text", (string)"Apply changes");
            btnApply.ToolTip = UIController.GetResourceString(LocalResourceFile, "btnApply.Help", (string)"Save changes and set Friendly Url Provider to the Url Master");

            btnRevert.Text = UIController.GetResourceString(LocalResourceFile, "btnRevert.Text", (string)"Revert to Standard Provider");
            btnRevert.ToolTip = UIController.GetResourceString(LocalResourceFile, "btnRevert.Help", (string)"Sets the Friendly Url Provider for the DotNetNuke installation to the Standard DNN provider");

            btnRebuild.Text = UIController.GetResourceString(LocalResourceFile, "btnRebuild.Text", (string)"Rebuild Page Index");
            btnRebuild.ToolTip = UIController.GetResourceString(LocalResourceFile, "btnRebuild.Help", (string)"Flushes and Rebuilds the cached Page Index");



            //About view
            string strLicenceUpload = EditUrl("Licence");
            string strLicenceDetails = EditUrl("LicenceDetails");
            string strLicenceText = UIController.GetLicenceOverview(LocalResourceFile, Request.Url, strLicenceDetails);
            // An empty licence overview leaves the label's existing text unchanged.
            if (strLicenceText != "")
            {
                lblLicenceDetail.Text = strLicenceText;
            }
            hlinkLicenceUpload.NavigateUrl = strLicenceUpload;
            hlinkLicenceUpload.Text = UIController.GetResourceString(LocalResourceFile, "UploadLicence.Text", (string)"Upload new Licence File");
            hlinkLicenceDetails.Text = UIController.GetResourceString(LocalResourceFile, "LicenceDetails.Text", (string)"View Licence Details");
            hlinkLicenceDetails.NavigateUrl = strLicenceDetails;

            hlinkUninstall.Text = UIController.GetResourceString(LocalResourceFile, "Uninstall.Text", "Uninstall Module");
            hlinkUninstall.NavigateUrl = EditUrl("Uninstall");
            


        }
        //====================================================================================
        protected void SettingsToScreen(bool urlMasterCurrent)
        {
            if (!Page.ClientScript.IsClientScriptIncludeRegistered("showMessage"))
            {
                Page.ClientScript.RegisterClientScriptInclude("showMessage", ModulePath + "js/showMessage.js");
            }

            if (_settings != null)
            {
                UIController.SimpleOptionsToScreen(this, urlMaster_FriendlyUrlSettings, _settings, false);
                UIController.AdvancedSettingsToScreen(this, urlMaster_AdvancedSettings, _settings, false, false);
                UIController.RegexSettingsToScreen(this, urlMaster_RegexSettings, _settings, false);
                UIController.PerformanceSettingsToScreen(this, urlMaster_PerformanceSettings, _settings, false);
                //pass the settings in, so that we can deal with the file existence checker
                TabSingleSelect.OnTabSelected oTabSelectHandler = new TabSingleSelect.OnTabSelected(ctlTestPages_OnTabSelected);
                UIController.TestFriendlyUrlsToScreen(this, urlMaster_TestUrls, oTabSelectHandler, _settings);
                // The key becomes "CurrentProvider.True" or "CurrentProvider.False". The resulting
                // text is used as a format string, with the provider description as its argument.
                string strModuleUrl = UIController.GetResourceString(LocalResourceFile, "CurrentProvider." + urlMasterCurrent.ToString(), (string)"The Url Master is set as your Friendly Url Provider");
                string strFriendlyType;
                // The standard DNN type and this module's provider name map to friendly resource
                // text. Any other value is shown as it is, for example a third-party type string
                // or "Not Set".
                switch(_currentFriendlyUrlType)
                {
                    case "DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules":
                        strFriendlyType = UIController.GetResourceString(LocalResourceFile, "DNNProvider.Text", (string)"Standard DotNetNuke Friendly Url Provider");
                        break;
                    case "branoRo.UrlMaster":
                        strFriendlyType = UIController.GetResourceString(LocalResourceFile, "UrlMasterProvider.Text", (string)"Url Master Module");
                        break;
                    default:
                        strFriendlyType = _currentFriendlyUrlType;
                        break;
                }
                lblCurrentProvider.Text = String.Format(strModuleUrl, strFriendlyType);
                
                CompressionMessageToScreen();

            }
            else
            {
                // With no settings, the panels are left unfilled and only the "not the provider"
                // caption is shown.
                lblCurrentProvider.Text =  UIController.GetResourceString(LocalResourceFile, "CurrentProvider.False", (string)"The Url Master is not set as your Friendly Url Provider");

            }

            //about
            lblVersion.Text = "branoRo Url Master Version : " + UIController.GetProductVersion();
        }

        /// <summary>
        /// Chooses a message from the HttpCompression host setting, the licence check and the
        /// filter check. A missing setting (null) is not equal to "0", so it takes the "enabled"
        /// branch.
        /// </summary>
        private void CompressionMessageToScreen()
        {
            string str = "";
            string strCompression = (string)DotNetNuke.Common.Globals.HostSettings["HttpCompression"];
            bool bLicenced = UrlMasterController.IsLicenced(Request.Url);
            bool bIsHttp = UrlMasterController.IsUsingHttpFilter(_settings);
            // Both branches give the same text for an unlicensed site or for settings that use the
            // HTTP filter. They differ only when neither applies: "on and OK" versus "off but
            // could be enabled".
            if (strCompression != "0")
            {
                if (!bLicenced)
                {
                    str = UIController.GetResourceString(LocalResourceFile, "CompressionOffLicence.Text", (string)"Because this site is running with a demo licence, the Http Compression will be disabled");
                }
                else if (bIsHttp)
                {
                    str = UIController.GetResourceString(LocalResourceFile, "CompressionOffSettings.Text", (string)"Current Url Master options prevent you from using Http Compression on this site");
                }
                else
                {
                    str = UIController.GetResourceString(LocalResourceFile, "CompressionOnOk.Text", (string)"Http Compression is enabled for your site.");
                }
            }
            else
            {
                if (!bLicenced)
                {
                    str = UIController.GetResourceString(LocalResourceFile, "CompressionOffLicence.Text", (string)"Because this site is running with a demo licence, the Http Compression will be disabled");
                }
                else if (bIsHttp)
                {
                    str = UIController.GetResourceString(LocalResourceFile, "CompressionOffSettings.Text", (string)"Current Url Master options prevent you from using Http Compression on this site");
                }
                else
                {
                    str = UIController.GetResourceString(LocalResourceFile, "CompressionOffOk.Text", (string)"Http Compression is not enabled for your site, but can be enabled with the current Url Master settings");
                }
            }
            lblCompression.Text = str;
        }




        /// <summary>
        /// Copies every panel's values into _settings, with UrlFormat forced to "HumanFriendly"
        /// first. The advanced and performance panels are then re-rendered with the flag set to
        /// true, so their controls are formatted to match the values just read.
        /// </summary>
        protected void SettingsFromScreen()
        {
            if (_settings != null)
            {
                _settings.UrlFormat = "HumanFriendly";
                UIController.SimpleOptionsFromScreen(this, urlMaster_FriendlyUrlSettings, _settings);
                UIController.AdvancedSettingsFromScreen(this, urlMaster_AdvancedSettings, _settings);
                UIController.RegexSettingsFromScreen(this, urlMaster_RegexSettings, _settings);
                UIController.PerformanceSettingsFromScreen(this, urlMaster_PerformanceSettings, _settings);

                //send down to format the controls based on this.
                UIController.AdvancedSettingsToScreen(this, urlMaster_AdvancedSettings, _settings, true, false);
                UIController.PerformanceSettingsToScreen(this, urlMaster_PerformanceSettings, _settings, true);
                UIController.TestFriendlyUrlsToScreenPostback(this, urlMaster_TestUrls);
            }
        }






        //====================================================================================
        protected void ShowMessage(HtmlGenericControl control, Label label, Image image, HtmlButton button, string resourceName,  string defaultMessage, int showSeconds)
        {
            control.Visible = true;
            string modulePath = ModulePath;
            // Adds a trailing slash so the image path joins correctly whether ModulePath ends with
            // "/" or not.
            if (!(modulePath.EndsWith("/"))) { modulePath = modulePath + "/"; }
            image.ImageUrl = ResolveUrl(modulePath + "images/warning.gif"); //do this so that the mini url matching works
            image.Attributes.Add("onload", "showMessage('" + control.ClientID + "'," + showSeconds.ToString() + ")");
            image.Visible = true;
            label.Text = UIController.GetResourceString(LocalResourceFile, resourceName + ".Message", defaultMessage);
            button.InnerText = UIController.GetResourceString(LocalResourceFile, resourceName + ".Button", (string)"OK");
            button.Attributes.Add("onclick", "clearMessage('" + control.ClientID + "'); return false;");
            label.Visible = true;
        }
        protected void HideMessage(HtmlGenericControl control)
        {
            control.Visible = false;
        }

        //====================================================================================
        private void ApplyChanges()
        {
            try
            {
                // Reads the screen again, so the saved object reflects the latest input even
                // though Page_Load has already done this on the postback.
                SettingsFromScreen();

                bool bCompressionReset = false;
                // When the new settings cannot work with HTTP compression, the host setting is set
                // to "0" before saving, and the page then shows a message saying compression was
                // turned off.
                if (!UrlMasterController.WillAllowCompression(Request.Url, _settings))
                {
                    DotNetNuke.Entities.Host.HostSettingsController oHost = new DotNetNuke.Entities.Host.HostSettingsController();
                    oHost.UpdateHostSetting("HttpCompression", "0");
                    bCompressionReset = true;
                }

                ConfigurationController controller = new ConfigurationController();
                // The final false is passed as the same parameter that RevertChanges names
                // removeFromWebConfig.
                controller.SaveChanges(_settings, "branoRo.DNN.Modules.UrlMaster.UrlRewriteModule, branoRo.UrlMaster.FriendlyUrlProvider", "branoRo.DNN.Modules.UrlMaster.DNNFriendlyUrlProvider, branoRo.UrlMaster.FriendlyUrlProvider", false);
                // Cached tabs are flushed so that pages pick up the new settings.
                UrlMasterController.FlushTabs();

                // After saving, the page is redrawn as if this module were the current provider.
                SettingsToScreen(true);
                ctlSaveMessage.ShowSaveMessage(ModulePath, LocalResourceFile, "SaveMessage.Text", 10);
                // The completion image is added under the save message only when UIController
                // returns one.
                Image oImg = UIController.GetImageDoneControl(-1, Request.Url, _settings);
                if (oImg != null)
                {
                    ctlSaveMessage.Controls.Add(oImg);
                }

                if (bCompressionReset)
                {
                    lblCompression.Visible = true;
                    lblCompression.Text = UIController.GetResourceString(LocalResourceFile, "CompressionOff.Text", (string)"Http Compression was disabled due to incompatiblity with the current settings");
                }
                else
                {
                    lblCompression.Visible = false;
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        //====================================================================================
        private void RevertChanges(bool removeFromWebConfig)
        {
            try
            {
                SettingsFromScreen();


                ConfigurationController controller = new ConfigurationController();
                controller.SaveChanges(_settings, "DotNetNuke.HttpModules.UrlRewriteModule, DotNetNuke.HttpModules", "DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules", removeFromWebConfig);
                // The session copy is dropped, so GetSettings rebuilds _settings from the provider
                // configuration instead of reusing the edited object.
                FlushSettings();
                GetSettings(); //so we have set the _settings object to null (as we need a new one)

                // The caption type is set directly to the standard provider, whatever GetSettings
                // read back, so the page reports the reverted state.
                _currentFriendlyUrlType = "DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules";

                SettingsToScreen(false);
                ctlSaveMessage.ShowSaveMessage(ModulePath, LocalResourceFile, "RevertMessage.Text", 10);


            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        /// <summary>
        /// Rebuilds the cached page index, passing a fixed reason text and -1.
        /// </summary>
        private void RebuildDictionary()
        {
            UrlMasterController.RebuildCustomUrlDict("User Clicked Rebuild Button", -1);
        }
        #endregion

        /// <summary>
        /// Provider type text shown in the caption. It is set by GetSettings and RevertChanges,
        /// read by SettingsToScreen, and stays empty if neither sets it.
        /// </summary>
        private string _currentFriendlyUrlType = "";
    }
}
