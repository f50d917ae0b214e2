/*
 * Runs a DNN module screen that lists a portal's pages, lets the user edit each page's custom URLs
 * and redirects, and edits portal-wide friendly URL settings in several panels. OnInit wires the
 * event handlers and ensures a ScriptManager exists. Page_Load then either pushes the settings to
 * the panels on the first request, or on a postback reads the panels and the grid of the
 * previously shown page back into memory. Edited pages live in a per-portal dictionary obtained
 * from UrlMasterController.GetTabs and are updated through StashTab; SaveTabs writes them out. The
 * hidden field hdnTabId, the ViewState value LastSelTabId and two ViewState maps link each
 * postback to the page and redirect row it concerns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;

using DotNetNuke;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using System.Text;

using DotNetNuke.Framework;
using System.Web;
using System.Web.UI.WebControls;
using branoRo.DNN.Modules.UrlMaster.Entities;
using System.ComponentModel;
using branoRo.DNN.Modules.Licensing;

namespace branoRo.DNN.Modules.UrlMaster.UI.Controls
{
    public class PageList : PortalModuleBase
    {
       protected  string _trueText = null;
       protected  string _falseText = null;
       /// <summary>
       /// Copied from the settings in TabToScreen; GetAlias uses it to pick the culture-specific
       /// alias, and the skin rows also read it.
       /// </summary>
       protected ChosenPortalAliasCol _chosenAliases = null;
       protected  string _currentFriendlyUrlType = null;
       /// <summary>
       /// Filled, together with _urlMasterCurrent and _currentFriendlyUrlType, as out values of
       /// UIController.GetSettings at the start of every Page_Load.
       /// </summary>
       protected  bool _urlMasterInstalled = false;
       protected  bool _urlMasterCurrent = false;
       /// <summary>
       /// Reloaded on every request in Page_Load, so event handlers, which run later, see it with
       /// the postback values already applied.
       /// </summary>
       protected  FriendlyUrlSettings _settings = null;
       /// <summary>
       /// All portal aliases for the current portal, loaded on every request and passed to
       /// PageToScreen and PageFromScreen.
       /// </summary>
       protected  ArrayList _aliases = null;
       /// <summary>
       /// The portal's own skin, passed with _skins to the skin binder for each alias row.
       /// </summary>
       protected  string _siteSkin = null;
       /// <summary>
       /// Skin choices as text/value pairs; Page_Load inserts a "default" entry at index 0, so it
       /// is always first in the list.
       /// </summary>
       protected  List<KeyValuePair<string, string>> _skins;

        #region WebControls

        protected System.Web.UI.WebControls.HyperLink hlPageList;
        protected System.Web.UI.WebControls.Label lblPageListTabHdr;
        protected System.Web.UI.WebControls.HyperLink hlPortalSettings;
        protected System.Web.UI.WebControls.Label lblPortalSettingsTabHdr;
        protected System.Web.UI.WebControls.HyperLink hlErrors404s;
        protected System.Web.UI.WebControls.Label lblErrors404sHdr;
        protected System.Web.UI.WebControls.Panel urlMaster_PortalSettings;
        protected System.Web.UI.WebControls.Repeater rptPortalAliases;
        protected System.Web.UI.WebControls.Panel urlMaster_Errors404s;
        protected System.Web.UI.WebControls.Panel urlMaster_RegexSettings;
        protected System.Web.UI.WebControls.Panel urlMaster_PageList;
        protected System.Web.UI.WebControls.Panel urlMaster_AdvancedSettings;
        protected System.Web.UI.WebControls.Panel urlMaster_ModuleProviders;
        protected System.Web.UI.WebControls.Repeater rptProviders;
        protected System.Web.UI.WebControls.Panel urlMaster_TestUrls;
        protected System.Web.UI.WebControls.Label lblOverview;

        protected TabSingleSelect ctlTabs;
        protected System.Web.UI.WebControls.Label lblTabName;
        protected System.Web.UI.WebControls.HiddenField hdnTabId;
        protected System.Web.UI.WebControls.Label lblIsHidden;
        protected System.Web.UI.WebControls.Label lblPostProcessFriendlyUrl;

        protected DotNetNuke.UI.UserControls.LabelControl lblPostProcessFriendlyUrlLabel;
        protected System.Web.UI.WebControls.Label lblUseBaseFriendlyUrl;
        protected System.Web.UI.WebControls.RadioButtonList optProfileType;

        protected System.Web.UI.WebControls.CheckBox chkShowDeleted;
        protected System.Web.UI.WebControls.HyperLink hlPageUrl;
        protected System.Web.UI.WebControls.RadioButtonList optGenerateFriendlyUrl;
        protected System.Web.UI.WebControls.RadioButtonList optPostProcessFriendlyUrl;
        protected System.Web.UI.WebControls.RadioButtonList optAllowRedirect;
        protected System.Web.UI.HtmlControls.HtmlGenericControl spHideLink;
        protected System.Web.UI.HtmlControls.HtmlGenericControl spShowLink;
        protected System.Web.UI.WebControls.Repeater rptTabAliasSkin;
        protected System.Web.UI.WebControls.Repeater rptFriendlyURLs;
        protected System.Web.UI.WebControls.Button btnAddNew;
        protected System.Web.UI.WebControls.Button btnCheck;
        protected System.Web.UI.WebControls.Button btnDelete;
        protected System.Web.UI.WebControls.Button btnSaveRedirects;
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.WebControls.Button btnDiscard;
        protected System.Web.UI.WebControls.Button btnRebuild;
        protected SaveMessage ctlSaveMessage;
        protected System.Web.UI.UpdatePanel updPageUrls;

        protected System.Web.UI.WebControls.Label lblMessages;
        protected System.Web.UI.HtmlControls.HtmlGenericControl pageExtDialog;
        protected System.Web.UI.WebControls.Label lblPageExtensionWarning;
        protected System.Web.UI.HtmlControls.HtmlGenericControl defaultRedirectDialog;
        protected System.Web.UI.WebControls.Label lblDefaultRedirectWarning;
        protected System.Web.UI.WebControls.Repeater rptFriendlyUrlExample;
        protected System.Web.UI.WebControls.HyperLink hlRedirectUrl;
        protected System.Web.UI.WebControls.Button btnSeeExample;
        protected System.Web.UI.WebControls.Button btnTestRewrite;
        protected System.Web.UI.UpdatePanel updPanelTestUrls;

        protected System.Web.UI.WebControls.HyperLink hlSite404Log;
        protected System.Web.UI.WebControls.HyperLink hlFriendlyUrlSettings;
        #endregion

       /// <summary>
       /// The page last shown by TabToScreen; the row binders read it for permanent-redirect and
       /// parent-alias decisions.
       /// </summary>
       protected TabInfoEx _tab;
       /// <summary>
       /// Data source for each editable row's alias dropdown, refreshed in TabToScreen.
       /// </summary>
       protected ArrayList _httpAliasList;
       protected ModuleFriendlyUrlProviderCol _providers = null;
       /// <summary>
       /// DNN version parts filled in OnInit; only _major is read, and it picks the update panel
       /// mode and the extra CSS injected below version 6.
       /// </summary>
       protected int _major = 0;
       protected int _minor = 0;
       protected int _revision = 0;
       protected int _build = 0;

        #region overrides
        /// <summary>
        /// Wires handlers, makes sure a ScriptManager exists before the UpdatePanels need it, and
        /// sets the panel update mode from the DNN version.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                // Handlers must be attached here, before Load fires, or Page_Load and the button
                // events would never run.
                InitializeComponent();
                ScriptManager man = ScriptManager.GetCurrent(this.Page);
                // Inserted at index 0 of the form so it comes before any UpdatePanel in the
                // control tree.
                if (man == null)
                {
                    man = new ScriptManager();
                    this.Page.Form.Controls.AddAt(0, man);
                }
                ScriptManager m = ScriptManager.GetCurrent(this.Page);
                if (m != null)
                {
                    UIController.SafeDNNVersion(out _major, out _minor, out _revision, out _build);
                    // Below DNN 6 the panels refresh on every async postback; from 6 on, only when
                    // one of their own triggers fires.
                    if (_major < 6)
                    {
                        updPageUrls.UpdateMode = UpdatePanelUpdateMode.Always;
                        updPanelTestUrls.UpdateMode = UpdatePanelUpdateMode.Always;
                    }
                    else
                    {
                        updPageUrls.UpdateMode = UpdatePanelUpdateMode.Conditional;
                        updPanelTestUrls.UpdateMode = UpdatePanelUpdateMode.Conditional;
                    }
                }
                // The base call runs only if the setup above succeeded; an exception jumps past it
                // to the handlers below.
                base.OnInit(e);
            }
            catch (FileNotFoundException fnfe)
            {
                // A missing assembly while setting up the ScriptManager is wrapped with a message
                // about checking the application pool and the System.Web.Extensions version.
                Exceptions.ProcessModuleLoadException(this, new Exception("Error with ASP.NET Script Manager. " + fnfe.Message + ".  Please check the configured version of the Application Pool and ensure it matches the configured version of the web.config file.  Also check to see that an incorrect version of System.Web.Extensions.dll does not exist in your website bin directory", fnfe));
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Casts the hosting page to the DNN default page type; this throws InvalidCastException if
        /// the control sits on another page type.
        /// </summary>
        public CDefault BasePage
        {
            get
            {
                return (CDefault)this.Page;
            }
        }
        #endregion

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

            rptFriendlyURLs.ItemDataBound += new RepeaterItemEventHandler(rptFriendlyURLs_ItemDataBound);
            rptTabAliasSkin.ItemDataBound += new RepeaterItemEventHandler(rptTabAliasSkin_ItemDataBound);

            btnAddNew.Click += new EventHandler(btnAddNew_Click);
            btnDelete.Click += new EventHandler(btnDelete_Click);
            btnSave.Click += new EventHandler(btnSave_Click);
            btnRebuild.Click += new EventHandler(btnRebuild_Click);
            btnCheck.Click += new EventHandler(btnCheck_Click);
            btnDiscard.Click += new EventHandler(btnDiscard_Click);
            btnSaveRedirects.Click += new EventHandler(btnSaveRedirects_Click);
            chkShowDeleted.CheckedChanged += new EventHandler(chkShowDeleted_OnCheckedChanged);

            rptPortalAliases.ItemDataBound += new System.Web.UI.WebControls.RepeaterItemEventHandler(rptPortalAliases_ItemDataBound);

            btnSeeExample.Click += new System.EventHandler(btnSeeExample_Click);
            btnTestRewrite.Click += new EventHandler(btnTestRewrite_Click);

            this.optGenerateFriendlyUrl.SelectedIndexChanged += new EventHandler(optGenerateFriendlyUrl_SelectedIndexChanged);
            this.optAllowRedirect.SelectedIndexChanged += new EventHandler(optAllowRedirect_SelectedIndexChanged);
            this.optPostProcessFriendlyUrl.SelectedIndexChanged += new EventHandler(optPostProcessFriendlyUrl_SelectedIndexChanged);
            rptFriendlyUrlExample.ItemDataBound += new RepeaterItemEventHandler(rptFriendlyUrlExample_ItemDataBound);
            rptProviders.ItemDataBound += new RepeaterItemEventHandler(rptProviders_ItemDataBound);

            ctlTabs.OnSelectedIndexChanged += new TabSingleSelect.OnTabSelected(ctlTabs_OnSelectedIndexChanged);
        }

        #endregion

        //implements event handlers

        protected void Page_Load(System.Object sender, EventArgs e)
        {
            try
            {
                // The settings come back together with the installed/current flags and the current
                // friendly URL type through out parameters.
                _settings = UIController.GetSettings(this.Session, PortalId, out _urlMasterInstalled, out _urlMasterCurrent, out _currentFriendlyUrlType, true);
                // Relies on _major, which OnInit already set from the DNN version.
                InjectJavascript();

                UIController.PortalUrlsTabLabelsToScreen(this, this);
                this.ctlTabs.SelectFirstRecord();

                // Module providers are loaded on each request; the postback branch reads their
                // screen values and stashes them in the session.
                _providers = UIController.GetModuleProvidersForUI(this.PortalId, this.Session, false);

                //get any user aliases
                PortalAliasController c = new PortalAliasController();
                _aliases = c.GetPortalAliasArrayByPortalID(PortalId);

                this._siteSkin = UIController.GetPortalSkin(PortalSettings);
                this._skins = UIController.GetSkins(this.PortalSettings, "Skins", true, true);
                string s = UIController.GetResourceString(LocalResourceFile, "DefaultSkin.Text", "[Uses Default Skin]");
                // The localized "[Uses Default Skin]" entry with value "default" goes first so it
                // heads every skin dropdown.
                _skins.Insert(0, new KeyValuePair<string, string>(s, "default"));

                // Runs on every request, so the save button's state always follows the current
                // user and settings.
                SetControlsForPermissions(this.UserInfo, _settings);

                // First request: captions, the page list and each settings panel are filled from
                // the loaded settings.
                if (Page.IsPostBack == false)
                {
                    ProcessPageCaptions();
                    TabsToScreen(this.PortalId);
                    UIController.SimpleOptionsToScreen(this, this.urlMaster_PortalSettings, _settings, true);
                    UIController.UserProfileActionToScreen(this, this.urlMaster_PortalSettings, false, _settings);
                    UIController.Error404OptionsToScreen(this, this.urlMaster_Errors404s, _settings, false);
                    UIController.AdvancedSettingsToScreen(this, this.urlMaster_AdvancedSettings, _settings, false, true);
                    UIController.ModuleProvidersToScreen(this, this.urlMaster_ModuleProviders, this._settings, _providers);
                    UIController.RegexSettingsToScreen(this, this.urlMaster_RegexSettings, _settings, true);
                    UIController.TestFriendlyUrlsToScreen(this, this.urlMaster_TestUrls, this.ctlTestPages_OnTabSelected, _settings);
                }
                else
                {
                    //load the postback values
                    ScreenToTab();
                    // Each panel is read back into _settings first; several are then redrawn below
                    // in postback mode from the updated values.
                    UIController.UserProfileActionFromScreen(this, this.urlMaster_PortalSettings);
                    UIController.SimpleOptionsFromScreen(this, this.urlMaster_PortalSettings, _settings);
                    UIController.Error404OptionsFromScreen(this, this.urlMaster_Errors404s, _settings);
                    UIController.RegexSettingsFromScreen(this, this.urlMaster_RegexSettings, _settings);
                    UIController.AdvancedSettingsFromScreen(this, this.urlMaster_AdvancedSettings, _settings);
                    UIController.ModuleProvidersFromScreen(this, this.urlMaster_ModuleProviders, this._settings, _providers);
                    UIController.StashModuleProviders(_providers, this.PortalId, this.Session);
                    UIController.TestFriendlyUrlsToScreenPostback(this, urlMaster_TestUrls);

                    UIController.AdvancedSettingsToScreen(this, this.urlMaster_AdvancedSettings, _settings, true, true);
                    UIController.UserProfileActionToScreen(this, this.urlMaster_PortalSettings, true, _settings);
                    UIController.Error404OptionsToScreen(this, this.urlMaster_Errors404s, _settings, true);
                    UIController.ModuleProvidersToScreen(this, this.urlMaster_ModuleProviders, this._settings, _providers);

                    // The page list is rebuilt on postback so its rows exist again for the event
                    // handlers that run after Page_Load.
                    this.ctlTabs.ReshowTabsForPostback(this.ModulePath, this.LocalResourceFile);
                }

                // The dirty check comes after ProcessPageCaptions, which replaces
                // lblMessages.Text, so the note is appended after any not-implemented message.
                if (_settings.IsDirty == true)
                {
                    string settingsChangedNote = UIController.GetResourceString(LocalResourceFile, "SettingsChanged.Text", "Note: Changes in settings means that the site will be restarted when you click 'Apply Changes'");
                    // The label keeps its text through postbacks, so the note is added once.
                    if (!lblMessages.Text.Contains(settingsChangedNote))
                    {
                        lblMessages.Text += "<div class='settingsChange'>" + settingsChangedNote + "</div>";
                    }
                }

                // Records the page now shown; on the next postback ScreenToTab uses this id to
                // know which page the posted grid belongs to. An empty or non-numeric field leaves
                // the stored id unchanged.
                int tabId = -1;
                if (int.TryParse(this.hdnTabId.Value, out tabId))
                {
                    this.LastSelTabId =  tabId;
                }

            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }


        /// <summary>
        /// Hides control not available to the logged in user
        /// </summary>
        /// <param name="userInfo">DNN User Information</param>
        /// <param name="settings">Friendly Url settings</param>
        private void SetControlsForPermissions(UserInfo userInfo, FriendlyUrlSettings settings)
        {

            // Apply Changes is enabled only for superusers, or for anyone when the settings grant
            // portal admins full permissions.
            if (settings.PortalAdminsFullPermissions == false && userInfo.IsSuperUser == false)
            {
                btnSave.Enabled = false;
            }
            else
            {
                btnSave.Enabled = true;
            }
        }



        /// <summary>
        /// Below DNN 6 the tab CSS and the jQuery UI theme are added by hand; jQuery itself is
        /// always requested.
        /// </summary>
        private void InjectJavascript()
        {
            if (_major < 6)
            {
                UIController.InjectCssReference(this.Page, "ui-tabs", this.ModulePath + "ui-tabs.css");
            }
            UIController.InjectjQueryLibary(this.Page, true, false);
            if (_major < 6)
            {
                UIController.InjectCssReference(this.Page, "jqueryUiTheme", "http://ajax.googleapis.com/ajax/libs/jqueryui/1.8/themes/base/jquery-ui.css");
            }
            // With a ScriptManager the page script is registered with it and set to load before
            // the UI markup; without one it is injected as a plain script reference.
            ScriptManager m = ScriptManager.GetCurrent(this.Page);
            if (m == null)
            {
                UIController.InjectJsLibrary(this.Page, "portalUrlsJs", this.ModulePath + "js/portalUrls.js", true, true);
            }
            else
            {
                m.LoadScriptsBeforeUI = true;
                ScriptReference s = new ScriptReference();
                s.Path = this.ModulePath + "js/portalUrls.js";
                m.Scripts.Add(s);
            }

        }

        #region event handlers
        /// <summary>
        /// Loads the chosen page from the cache, or loads and caches it, and shows it; a null page
        /// leaves the screen as it was.
        /// </summary>
        protected void ctlTabs_OnSelectedIndexChanged(object sender, TabSelectEventArgs e)
        {
            try
            {
                TabInfoEx selTab = this.GetSelectedTab(e.SelectedTabId);
                if (selTab != null)
                {
                    TabToScreen(selTab);
                }

            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }



        /// <summary>
        /// The three option lists share one path: their handlers all call TriggerFriendlyUrlUpdate,
        /// which rebuilds the selected page's standard URLs and redraws it.
        /// </summary>
        protected void optGenerateFriendlyUrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                TriggerFriendlyUrlUpdate();

            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        protected void optPostProcessFriendlyUrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                TriggerFriendlyUrlUpdate();

            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        protected void optAllowRedirect_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                TriggerFriendlyUrlUpdate();
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }


        /// <summary>
        /// Called once per repeater row, including header and footer; TabRedirectToScreen sorts out
        /// the row types.
        /// </summary>
        protected void rptFriendlyURLs_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            this.TabRedirectToScreen(e.Item);
        }

        void rptTabAliasSkin_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            TabAliasSkinToScreen(e.Item);
        }

        /// <summary>
        /// Each portal alias row is drawn by UIController using the current settings.
        /// </summary>
        protected void rptPortalAliases_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            UIController.PortalAliasToScreen(this, urlMaster_PortalSettings, e.Item, _settings);
        }


        /// <summary>
        /// Adds a new 301 redirect row to the selected page, held in the cache until a save.
        /// </summary>
        protected void btnAddNew_Click(System.Object sender, EventArgs e)
        {
            try
            {
                this.AddNewTabRedirect(this.PortalId);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Checked rows are only flagged for deletion here; the current page's redirects are then
        /// rechecked with no specific redirect key and redrawn.
        /// </summary>
        protected void btnDelete_Click(System.Object sender, EventArgs e)
        {
            try
            {
                this.DeleteTabRedirect();


                // This takes the page from hdnTabId, while DeleteTabRedirect takes it from
                // ctlTabs.TabId.
                TabInfoEx tab = GetCurrentTab();
                UrlMasterController.RecheckRedirectsForTab(tab, null, _settings);
                TabToScreen(tab);

            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        protected void btnRebuild_Click(System.Object sender, EventArgs e)
        {
            try
            {
                // Passes -1 as the portal id, unlike SaveTabs, which rebuilds for the current
                // portal only.
                UrlMasterController.RebuildCustomUrlDict("User Clicked Portal Urls Rebuild Button", -1);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Saves the cached pages and the pending profile action but not the portal settings, then
        /// redraws the current page if there is one.
        /// </summary>
        protected void btnSaveRedirects_Click(System.Object sender, EventArgs e)
        {
            try
            {
                SaveTabs(this.PortalId);
                ctlSaveMessage.ShowSaveMessage(this.ModulePath, this.LocalResourceFile, "SaveRedirectsMessage.Text", 10);
                TabInfoEx tab = this.GetCurrentTab();
                if (tab != null)
                {
                    this.TabToScreen(tab);
                }
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Saves pages first, then settings, then redraws every panel in first-request mode so the
        /// screen shows the stored values.
        /// </summary>
        protected void btnSave_Click(System.Object sender, EventArgs e)
        {
            try
            {
                SaveTabs(this.PortalId);
                SaveSettings();
                ctlSaveMessage.ShowSaveMessage(this.ModulePath, this.LocalResourceFile, "SaveMessage.Text", 10);
                // The done image is optional; a null result adds nothing to the save message.
                System.Web.UI.WebControls.Image doneImage = UIController.GetImageDoneControl(this.PortalId, this.Request.Url, _settings);
                if (doneImage != null)
                {
                    ctlSaveMessage.Controls.Add(doneImage);
                }
                TabInfoEx tab = this.GetCurrentTab();
                if (tab != null)
                {
                    this.TabToScreen(tab);
                }
                UIController.SimpleOptionsToScreen(this, this.urlMaster_PortalSettings, _settings, true);
                UIController.UserProfileActionToScreen(this, this.urlMaster_PortalSettings, false, _settings);
                UIController.Error404OptionsToScreen(this, this.urlMaster_Errors404s, _settings, false);
                UIController.AdvancedSettingsToScreen(this, this.urlMaster_AdvancedSettings, _settings, false, true);
                UIController.RegexSettingsToScreen(this, this.urlMaster_RegexSettings, _settings, true);
                UIController.TestFriendlyUrlsToScreen(this, this.urlMaster_TestUrls, this.ctlTestPages_OnTabSelected, _settings);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Redrawing the current page recomputes each editable row's encoded URL label.
        /// </summary>
        protected void btnCheck_Click(System.Object sender, EventArgs e)
        {
            try
            {
                TabInfoEx tab = this.GetCurrentTab();
                this.TabToScreen(tab);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Turns the sender's UniqueID into the redirect key recorded during row binding; an
        /// unknown sender gives a null key, and the recheck then gets no specific row.
        /// </summary>
        protected void lstCultureCode_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Dictionary<string, string> owners = _cultureListOwners;
                string tabUrlKey = null;
                string uniqueId = ((System.Web.UI.Control)sender).UniqueID;
                if (owners.ContainsKey(uniqueId))
                {
                    tabUrlKey = owners[uniqueId];
                }
                TabInfoEx tab = GetCurrentTab();
                UrlMasterController.RecheckRedirectsForTab(tab, tabUrlKey, _settings);
                this.TabToScreen(tab);

            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Unlike the culture handler, this first copies the posted grid into the page with
        /// PageFromScreen, so the new status takes part in the recheck.
        /// </summary>
        protected void lstAction_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Dictionary<string, string> owners = _statusOwners;
                string tabUrlKey = null;
                string uniqueId = ((System.Web.UI.Control)sender).UniqueID;
                if (owners.ContainsKey(uniqueId))
                {
                    tabUrlKey = owners[uniqueId];
                }
                TabInfoEx tab = GetCurrentTab();
                UIController.PageFromScreen(this, this.urlMaster_PageList, _settings, ref tab, _aliases);
                UrlMasterController.RecheckRedirectsForTab(tab, tabUrlKey, _settings);
                this.TabToScreen(tab);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Flushing the cache drops all unsaved page edits and the pending profile action, so
        /// GetCurrentTab then reloads the page from the store.
        /// </summary>
        protected void btnDiscard_Click(System.Object sender, EventArgs e)
        {
            try
            {
                UrlMasterController.FlushTabs(this.PortalId);
                UrlMasterController.FlushUserProfileActions();
                this.TabsToScreen(this.PortalId);
                TabInfoEx tab = this.GetCurrentTab();
                UrlMasterController.RecheckRedirectsForTab(tab, null, _settings);
                this.TabToScreen(tab);
                
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }


        /// <summary>
        /// Rebuilds the page list with or without deleted pages according to the checkbox.
        /// </summary>
        protected void chkShowDeleted_OnCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                this.TabsToScreen(this.PortalId);
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Adds the test Url in the test area to the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void rptFriendlyUrlExample_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            UIController.TestFriendlyUrlToScreen(e.Item);
        }

        /// <summary>
        /// Each provider row gets the resource file and this module's page and module ids for its
        /// links.
        /// </summary>
        void rptProviders_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            UIController.ProviderToScreen(e.Item, this.LocalResourceFile, this.TabId, this.ModuleId);
        }

        #endregion


        #region regex tests
        /// <summary>
        /// Both the example button and a page choice in the test area run the same friendly URL
        /// generation test.
        /// </summary>
        protected void btnSeeExample_Click(object sender, EventArgs e)
        {
            UIController.TestFriendlyUrlGeneration(this, urlMaster_TestUrls, _settings);
        }

        protected void btnTestRewrite_Click(object sender, EventArgs e)
        {
            // The live Request is passed so the rewrite test can use its details.
            UIController.TestUrlRewriting(this, urlMaster_TestUrls, _settings, Request);
        }

        protected void ctlTestPages_OnTabSelected(object sender, TabSelectEventArgs e)
        {
            UIController.TestFriendlyUrlGeneration(this, urlMaster_TestUrls, _settings);
        }

        #endregion

        #region methods
        /// <summary>
        /// Called only on the first request; each text comes from the resource file, with the
        /// English fallback shown when the key is missing.
        /// </summary>
        protected void ProcessPageCaptions()
        {
            lblOverview.Text = UIController.GetResourceString(LocalResourceFile, "lblOverview.Text", "This page allows you to specify Urls for each page in the website");

            //license checking
            string hostId = (string)(DotNetNuke.Common.Globals.HostSettings["hostGUID"]);
            LicenceData ld = new LicenceData(hostId, "branoRo.UrlMaster", "branoRo Url Master", this.Request.Url, Server.MapPath(this.ModulePath), UIController.GetForumUrl());

            btnAddNew.Text = UIController.GetResourceString(LocalResourceFile, "btnAddNew.Text", "Add New");
            btnSave.Text = UIController.GetResourceString(LocalResourceFile, "btnSave.Text", "Apply Changes");
            btnSaveRedirects.Text = UIController.GetResourceString(LocalResourceFile, "btnSaveRedirects.Text", "Save Redirects Only");
            btnDiscard.Text = UIController.GetResourceString(LocalResourceFile, "btnDiscard.Text", "Discard Changes");
            btnCheck.Text = UIController.GetResourceString(LocalResourceFile, "btnCheck.Text", "Check Encoding");
            btnDelete.Text = UIController.GetResourceString(LocalResourceFile, "btnDelete.Text", "Delete Selected");
            chkShowDeleted.Text = UIController.GetResourceString(LocalResourceFile, "chkShowDeleted.Text", "Show Deleted Pages?");

            spHideLink.InnerHtml = UIController.GetResourceString(LocalResourceFile, "ShowLink.Text", "Hide Detail");
            spShowLink.InnerHtml = UIController.GetResourceString(LocalResourceFile, "HideLink.Text", "More Detail");

            btnRebuild.Text = UIController.GetResourceString(LocalResourceFile, "btnRebuild.Text", "Rebuild Page Index");
            btnRebuild.ToolTip = UIController.GetResourceString(LocalResourceFile, "btnRebuild.Help", "Flushes and Rebuilds the cached Page Index");

            lblPageExtensionWarning.Text = UIController.GetResourceString(LocalResourceFile, "PageExtensionWarning.Text", "You must set up wildcard extension mapping for IIS6 and IIS7 Classic mode");
            pageExtDialog.Attributes.Add("title", UIController.GetResourceString(LocalResourceFile, "PageExtensionWarning.Title", "Important Information about Page Extensions"));

            lblDefaultRedirectWarning.Text = UIController.GetResourceString(LocalResourceFile, "DefaultRedirectWarning.Text", "Unless you have switched on Wildcard mapping in IIS5, IIS6 and IIS7 Classic mode, checking this will cause a terminal loop.  If you have IIS7 in Integrated Pipeline, you need to have also checked 'Never use page extension' as well.");
            defaultRedirectDialog.Attributes.Add("title", UIController.GetResourceString(LocalResourceFile, "DefaultRedirectWarning.Title", "Important Information about default.aspx redirects"));

            // Uses = rather than +=, so this message replaces any earlier text; the
            // settings-changed note from Page_Load is appended after it.
            if (_settings.UrlMasterIsProvider == false)
            {
                lblMessages.Text = UIController.GetResourceString(LocalResourceFile, "NotImplemented.Text", "Note : Changes will not affect site Urls until the 'Apply Changes' button in the 'Friendly Url Settings' page is clicked.");
                lblMessages.CssClass = "notImplemented";
            }

            //url master site urls settings
            if (_settings.Log404s == true)
            {
                hlSite404Log.Text = UIController.GetResourceString(LocalResourceFile, "Site404Log.Text", "View site 404 Log");
                hlSite404Log.NavigateUrl = this.EditUrl("Site404Log");
            }
            else
            {
                hlSite404Log.Visible = false;
            }

            // Superusers get a link to the host page named "Friendly Url Settings" (portal -1); if
            // no such page exists, the link is shown with no target.
            if (this.UserInfo.IsSuperUser == true)
            {
                hlFriendlyUrlSettings.Text = UIController.GetResourceString(LocalResourceFile, "FriendlyUrlSettings.Text", "Friendly Url Settings");
                TabController tc = new TabController();
                TabInfo t = tc.GetTabByName("Friendly Url Settings", -1);
                if (t != null)
                {
                    hlFriendlyUrlSettings.NavigateUrl = Globals.NavigateURL(t.TabID);
                }
            }
            else
            {
                hlFriendlyUrlSettings.Visible = false;
            }
            // Each profile type option is labelled from the resource key "<value>.Text", with its
            // own value as the fallback.
            foreach (ListItem li in optProfileType.Items)
            {
                li.Text = UIController.GetResourceString(LocalResourceFile, li.Value + ".Text", li.Value);
            }

        }



        /// <summary>
        /// The cached per-portal dictionary of pages keyed by page id; edits made on this screen
        /// are kept here until saved or flushed.
        /// </summary>
        private Dictionary<int, TabInfoEx> GetTabs()
        {
            return UrlMasterController.GetTabs(this.PortalId);
        }

        /// <param name="locked">Out - are the features locked down (only editable by host).</param>
        private ArrayList GetPortals(out bool locked)
        {
            // Superusers get every portal and locked = false; everyone else gets only the current
            // portal and locked stays true.
            PortalController portalController = new PortalController();
            locked = true;
            ArrayList portals = null;
            if (this.UserInfo.IsSuperUser)
            {
                portals = portalController.GetPortals();
                locked = false;
            }
            else
            {
                portals = new ArrayList();
                PortalInfo pinfo = portalController.GetPortal(this.PortalId);
                portals.Add(pinfo);
            }
            return portals;
        }

        private void StashTab(TabInfoEx tab, int portalId)
        {
            // Replaces the entry when the id is already cached, otherwise adds it, then stores the
            // whole dictionary again for the portal.
            Dictionary<int, TabInfoEx> t = GetTabs();
            if (t.ContainsKey(tab.TabID))
            {
                t[tab.TabID] = tab;
            }
            else
            {
                t.Add(tab.TabID, tab);
            }
            UrlMasterController.StashTabs(t, portalId);
        }

        private void SaveTabs(int portalId)
        {
            // Writes out every cached page, then flushes the cache so the next GetTabs reloads
            // saved data, and rebuilds this portal's URL index.
            Dictionary<int, TabInfoEx> t = this.GetTabs();
            UrlMasterController.Save(t);
            UrlMasterController.FlushTabs(portalId);
            UrlMasterController.RebuildCustomUrlDict("New Page Urls Saved", portalId);
            // A pending user profile action is saved only when one exists.
            UserProfileAction userAction = UrlMasterController.GetUserProfileAction(this.PortalId);
            if (userAction != null)
            {
                UrlMasterController.Save(userAction);
            }

        }

        private void SaveSettings()
        {
            // Saves the portal settings and the module providers in one call.
            ConfigurationController cc = new ConfigurationController();
            cc.SaveSettings(this._settings, this._providers);
        }

        private TabInfoEx GetCurrentTab()
        {
            // An empty or non-numeric hidden field gives null; "42", for example, resolves through
            // GetTab to page 42 of this portal.
            string tabid = this.hdnTabId.Value;
            TabInfoEx tab = null;
            int itabid = -1;
            if (int.TryParse(tabid, out itabid))
            {
                tab = this.GetTab(this.PortalId, itabid);
            }
            return tab;
        }

        private TabInfoEx GetPreviousTab()
        {
            // LastSelTabId is -1 until Page_Load has recorded a page, so the first postback
            // without a selection yields null.
            int tabid = this.LastSelTabId;
            TabInfoEx tab = null;
            if (tabid > -1)
            {
                tab = this.GetTab(this.PortalId, tabid);
            }
            return tab;
        }

        /// <summary>
        /// Try to find in cache, otherwise load the tab and stash it
        /// </summary>
        /// <param name="portalId">Portal Id</param>
        /// <param name="tabId">Tab Id</param>
        /// <returns>
        /// TabInfoEx Object
        /// </returns>
        private TabInfoEx GetTab(int portalId, int tabId)
        {
            // On a cache miss the page is loaded with the current settings and stashed, so later
            // requests keep working on the same edited copy.
            Dictionary<int, TabInfoEx> t = UrlMasterController.GetTabs(portalId);
            TabInfoEx tab = null;
            if (t.ContainsKey(tabId))
            {
                tab = t[tabId];
            }
            else
            {
                PortalSettings ps = Globals.GetPortalSettings();
                FriendlyUrlSettings settings = UrlMasterController.GetCurrentSettings(false, true, this.PortalId);
                tab = UrlMasterController.GetTab(tabId, true, ps, settings);
                this.StashTab(tab, this.PortalId);
            }

            return tab;
        }

        /// <summary>
        /// Refreshes the list of pages
        /// </summary>
        private void TabsToScreen(int portalId)
        {
            // Add New and Check stay disabled until a page is shown: TabToScreen enables Add New,
            // and binding an editable row enables Check.
            int tabId = -1;
            this.btnAddNew.Enabled = false;
            this.btnCheck.Enabled = false;
            // The list is paged by the PageListSize setting and follows the show-deleted checkbox;
            // the first record is then selected.
            this.ctlTabs.TabsToScreen(this.PortalId, this.ModulePath, this.LocalResourceFile, tabId, _settings.PageListSize, false, false, chkShowDeleted.Checked, true, 1, true);
            this.ctlTabs.SelectFirstRecord();
        }


        private void TabToScreen(TabInfoEx tab)
        {
            // These fields are read by TabRedirectToScreen, TabAliasSkinToScreen and GetAlias, so
            // they are set before PageToScreen draws the page.
            this._chosenAliases = _settings.ChosenPortalAliases;
            _httpAliasList = UIController.GetCustomAliasList(PortalId, null);
            _tab = tab;
            UIController.PageToScreen(this, this.urlMaster_PageList, _settings, tab, _aliases, _chosenAliases);
            this.btnAddNew.Enabled = true;

        }

        private void ScreenToTab()
        {
            // Only a page recorded on an earlier request can receive the posted grid values; with
            // none, nothing is read.
            TabInfoEx tab = GetPreviousTab();
            if (tab != null)
            {
                UIController.PageFromScreen(this, this.urlMaster_PageList, _settings, ref tab, _aliases);
                this.StashTab(tab, this.PortalId);
            }
        }

        private void TriggerFriendlyUrlUpdate()
        {
            // Takes the page from the page list control, rebuilds its standard URLs from the
            // current settings, stashes it and redraws it.
            TabInfoEx tab = this.GetSelectedTab(); 
            if (tab != null)
            {
                PortalSettings ps = Globals.GetPortalSettings();
                UrlMasterController.RebuildStandardUrls(tab, ps, _settings);
                this.StashTab(tab, this.PortalId);
                TabToScreen(tab);
            }
        }


        internal int LastSelTabId
        {
            get
            {
                // Stored as a string; a missing or unparseable value gives -1.
                int tabId = -1;
                string tabIdString = (string)ViewState["lastSelTabId"];
                if (int.TryParse(tabIdString, out tabId))
                {
                    return tabId;
                }
                return -1;
            }
            set
            {
                ViewState["lastSelTabId"] = value.ToString();
            }
        }

        private TabInfoEx GetSelectedTab()
        {
            int tabId = -1;
            // Any negative selection is passed on as -1 and still goes through GetTab.
            int selTabId = ctlTabs.TabId;
            if (selTabId > -1)
            {
                tabId = selTabId;
            }
            return GetSelectedTab(tabId);
        }

        private TabInfoEx GetSelectedTab(int selectedTabId)
        {
            TabInfoEx selTab = null;
            // Goes through the same cache-or-load path as every other lookup, so a loaded page is
            // stashed as a side effect.
            selTab = GetTab(this.PortalId, selectedTabId);
            return selTab;
        }


        /// <summary>
        /// Fills one row of the redirect repeater. Fixed rows are read-only links; editable rows
        /// get alias, usage, status and culture controls. The check button is disabled by the
        /// header row and turned back on by the first editable row, so it stays disabled when
        /// every row is fixed or the list is empty.
        /// </summary>
        private void TabRedirectToScreen(RepeaterItem item)
        {
            // The header row turns Check off; the first editable row turns it back on.
            if (item.ItemType == ListItemType.Header)
            {
                btnCheck.Enabled = false;
            }
            Label lblFriendlyUrl = (Label)item.FindControl("lblFriendlyUrl");
            TextBox txtFriendlyUrl = (TextBox)item.FindControl("txtFriendlyUrl");
            DropDownList lstAction = (DropDownList)item.FindControl("lstAction");
            DropDownList lstCultureCode = (DropDownList)item.FindControl("lstCultureCode");
            HiddenField hdnKey = (HiddenField)item.FindControl("hdnKey");
            Label lblEncoded = (Label)item.FindControl("lblEncoded");
            Label lblAlias = (Label)item.FindControl("lblAlias");
            System.Web.UI.Control lblEncodedCaption = item.FindControl("lblEncodedCaption");
            CheckBox chkSelect = (CheckBox)item.FindControl("chkSelect");
            DropDownList ddlAlias = (DropDownList)item.FindControl("ddlAlias");
            Label lblScheme = (Label)item.FindControl("lblScheme");
            System.Web.UI.WebControls.Image imgShowHide = (System.Web.UI.WebControls.Image)item.FindControl("imgShowHide");
            RadioButtonList optCustomPortalAliasUsage = (RadioButtonList)item.FindControl("optCustomPortalAliasUsage");
            DotNetNuke.UI.UserControls.LabelControl lblCustomAliasOption = (DotNetNuke.UI.UserControls.LabelControl)item.FindControl("lblCustomAliasOption");
            // When the page forces permanent redirects, every row offers only the 301 status.
            bool forceRedirects = false;
            if (_tab != null)
            {
                forceRedirects = _tab.PermanentRedirect;
            }
            // Header and footer rows have no data item or no lists, so they stop here.
            if (lblFriendlyUrl != null && item.DataItem != null && lstAction != null && lstCultureCode != null)
            {
                TabRedirectInfo tabRedirect = (TabRedirectInfo)item.DataItem;

                //for showing/hiding
                hdnKey.Value = tabRedirect.Key;

                //switching action dropdown to "owner" when changed (if not already added)
                Dictionary<string, string> actionOwners = this._statusOwners;
                // Each status and culture list's UniqueID is mapped once to its redirect key, so
                // their change handlers can tell which row fired; the maps are assigned back
                // because the getters return an unsaved new dictionary when ViewState has none.
                Dictionary<string, string> cultureListOwners = this._cultureListOwners;
                if (actionOwners.ContainsKey(lstAction.UniqueID) == false)
                {
                    actionOwners.Add(lstAction.UniqueID, tabRedirect.Key);
                    this._statusOwners = actionOwners;
                }
                if (cultureListOwners.ContainsKey(lstCultureCode.UniqueID) == false)
                {
                    cultureListOwners.Add(lstCultureCode.UniqueID, tabRedirect.Key);
                    this._cultureListOwners = cultureListOwners;
                }

                //populate generated & redirecturl fields
                if (tabRedirect.FixedUrl == true)
                {
                    string url = tabRedirect.Url;
                    if (url.StartsWith(Request.Url.Scheme) == false)
                    {
                        //hack to prevent big if then stuff in datalist
                        string specificAlias;
                        string standardAlias;
                        bool fromParentAlias;
                        GetAlias(tabRedirect, _tab, out specificAlias, out standardAlias, out fromParentAlias);
                        url = standardAlias + url;
                    }
                   
                    lblFriendlyUrl.Text = url;
                    // Fixed rows are read-only links, so the edit box, encoded label, selector,
                    // alias picker, scheme and toggle image are hidden.
                    txtFriendlyUrl.Visible = false;
                    lblEncoded.Visible = false;
                    chkSelect.Visible = false;
                    ddlAlias.Visible = false;
                    lblScheme.Visible = false;
                    imgShowHide.Visible = false;
                }
                else
                {
                    // Editable rows show a blank 16x16 image where fixed rows show nothing.
                    imgShowHide.ImageUrl = this.ModulePath + "images/16x16empty.gif";
                    if (btnCheck.Enabled == false)
                    {
                        btnCheck.Enabled = true;
                    }
                    lblCustomAliasOption.Visible = true;
                    string specificAlias;//alias required for parent and specific items
                    string standardAlias;
                    bool fromParentAlias;
                    // Both aliases come back with scheme and trailing slash; specificAlias is
                    // empty when no alias was found.
                    GetAlias(tabRedirect, _tab, out specificAlias, out standardAlias, out fromParentAlias);

                    // Lists the custom aliases by id and shows the one stored on the redirect.
                    ddlAlias.DataSource = _httpAliasList;
                    ddlAlias.DataValueField = "PortalAliasId";
                    ddlAlias.DataTextField = "HttpAlias";
                    ddlAlias.DataBind();
                    ddlAlias.SelectedValue = tabRedirect.PortalAliasId.ToString();
                    lblScheme.Text = Request.Url.Scheme + "://";

                    optCustomPortalAliasUsage.Visible = true;

                    // Child pages get the "Same as Parent page" option, and "Default" only when no
                    // parent alias applies.
                    if (_tab != null && _tab.Level > 0)
                    {
                        if (fromParentAlias == false)
                        {
                            optCustomPortalAliasUsage.Items.Add(new ListItem("Default", "0"));
                        }
                        optCustomPortalAliasUsage.Items.Add(new ListItem("Only this page", "2"));
                        optCustomPortalAliasUsage.Items.Add(new ListItem("Page and Child pages", "1"));
                        optCustomPortalAliasUsage.Items.Add(new ListItem("Same as Parent page", "3"));
                        // A child row left at Default while the parent supplies an alias is shown
                        // as inheriting from the parent.
                        if (fromParentAlias == true && tabRedirect.PortalAliasUsage == PortalAliasUsageTypes.Default)
                        {
                            optCustomPortalAliasUsage.SelectedValue = ((int)PortalAliasUsageTypes.InheritedFromParent).ToString();
                        }
                        else
                        {
                            optCustomPortalAliasUsage.SelectedValue = ((int)tabRedirect.PortalAliasUsage).ToString();
                        }
                    }
                    else
                    {
                        optCustomPortalAliasUsage.Items.Add(new ListItem("Default", "0"));
                        optCustomPortalAliasUsage.Items.Add(new ListItem("Only this page", "2"));
                        optCustomPortalAliasUsage.Items.Add(new ListItem("Page and Child pages", "1"));
                        int usage = (int)tabRedirect.PortalAliasUsage;
                        // On top-level pages InheritedFromParent has no matching option here, so
                        // it is shown as Default to keep SelectedValue inside the list and avoid
                        // an exception on binding.
                        if (usage == (int)PortalAliasUsageTypes.InheritedFromParent)
                        {
                            usage = (int)PortalAliasUsageTypes.Default;
                        }
                        optCustomPortalAliasUsage.SelectedValue = usage.ToString();
                    }
                    // The switch uses the stored usage, not the value shown above: Default and
                    // inherited rows show a fixed alias label, while the two child-page options
                    // show the scheme and alias dropdown.
                    switch (tabRedirect.PortalAliasUsage)
                    {
                        case PortalAliasUsageTypes.Default:
                            {
                                lblScheme.Style.Add("display", "none");
                                ddlAlias.Style.Add("display", "none");
                                // For Default the standard alias also becomes the prefix for the
                                // encoded URL label below.
                                specificAlias = standardAlias;
                                lblAlias.Text = standardAlias;
                            }
                            break;
                        case PortalAliasUsageTypes.InheritedFromParent:
                            {
                                lblScheme.Style.Add("display", "none");
                                ddlAlias.Style.Add("display", "none");
                                lblAlias.Text = specificAlias;
                            }
                            break;
                        case PortalAliasUsageTypes.ChildPagesInherit:
                        case PortalAliasUsageTypes.ChildPagesDoNotInherit:
                            {
                                lblAlias.Style.Add("display", "none");
                                lblAlias.Text = standardAlias;
                            }
                            break;
                    }
                    txtFriendlyUrl.Text = tabRedirect.Url;
                    lblFriendlyUrl.Visible = false;

                    //used to serialise back and give visual feedback when an encoded Url is changed
                    if (tabRedirect.Url != null)
                    {
                        // URL-encodes the path but keeps slashes; "a/b" is unchanged and shows
                        // nothing, while "my page" becomes "my+page" and is shown with its alias
                        // prefix.
                        string enc = HttpUtility.UrlEncode(tabRedirect.Url);
                        enc = enc.Replace("%2f", "/");
                        if (enc != tabRedirect.Url)
                        {
                            lblEncoded.Text = specificAlias + enc;
                            lblEncoded.Visible = true;
                            lblEncodedCaption.Visible = true;
                        }
                    }

                }

                // The culture list is bound for every data row, fixed or not.
                UIController.BindCultureCodeList(lstCultureCode, tabRedirect.CultureCode);
                System.Web.UI.HtmlControls.HtmlTableCell actionCol = (System.Web.UI.HtmlControls.HtmlTableCell)item.FindControl("actionCol");
                // With forced redirects the list holds only 301, so that single item is selected
                // without setting SelectedValue.
                if (forceRedirects == true)
                {
                    lstAction.Items.Add(new ListItem("301 - Perm Redirect", "301"));
                    if (actionCol != null)
                    {
                        actionCol.Attributes["class"] = "actionCol301";
                    }
                }
                else
                {
                    // Otherwise the stored status is selected, and the action cell's CSS class
                    // follows it, for example "actionCol302".
                    lstAction.Items.Add(new ListItem("200 - OK", "200"));
                    lstAction.Items.Add(new ListItem("302 - Redirect", "302"));
                    lstAction.Items.Add(new ListItem("301 - Perm Redirect", "301"));
                    lstAction.SelectedValue = tabRedirect.HttpStatus;
                    if (actionCol != null)
                    {
                        actionCol.Attributes["class"] = "actionCol" + tabRedirect.HttpStatus;
                    }
                }

                // Fixed rows keep their status and culture lists visible but disabled.
                if (tabRedirect.FixedUrl == true)
                {
                    lstAction.Enabled = false;
                    lstCultureCode.Enabled = false;
                }
            }
        }

        private void TabAliasSkinToScreen(RepeaterItem item)
        {
            // The header gets localized captions; data rows are bound with the shown page, the
            // skin list, the site skin and the chosen aliases; the footer gets nothing.
            switch (item.ItemType)
            {
                case ListItemType.Header:
                    {
                        UIController.BindTabAliasSkinHeader(item, this.LocalResourceFile);
                    }
                    break;
                case ListItemType.Item:
                case ListItemType.AlternatingItem:
                    {
                        UIController.BindTabAliasSkin(item, this._tab, this._skins, this._siteSkin, this._chosenAliases);
                    }
                    break;
                case ListItemType.Footer:
                    break;
            }
        }

        private void GetAlias(TabRedirectInfo tabRedirect, TabInfoEx tab, out string specificAlias, out string standardAlias, out bool fromParentAlias)
        {
            // standardAlias starts as the request's portal alias; specificAlias starts empty and
            // stays empty unless a matching alias is found.
            standardAlias = this.PortalAlias.HTTPAlias;
            fromParentAlias = false;
            specificAlias = "";
            if (tabRedirect.PortalAliasUsage != PortalAliasUsageTypes.Default)
            {
                PortalAliasController pac = new PortalAliasController();
                if (tabRedirect.PortalAliasUsage == PortalAliasUsageTypes.InheritedFromParent)
                {
                    // The parent lookup works from the _tab field and needs a child page with a
                    // positive parent id; otherwise no alias is inherited.
                    if (_tab != null && _tab.Level > 0 && _tab.ParentId > 0)
                    {
                        TabInfoEx parentTab = GetTab(_tab.PortalID, _tab.ParentId);
                        int parentPortalAliasId = 0;
                        // Among the parent's rows marked for child inheritance, the first with
                        // status 200 wins at once; without one, the last matching row's alias is
                        // kept.
                        foreach (TabRedirectInfo tr in parentTab.TabRedirects)
                        {
                            if (tr.PortalAliasUsage == PortalAliasUsageTypes.ChildPagesInherit)
                            {
                                if (tr.HttpStatus == "200")
                                {
                                    //just take it
                                    parentPortalAliasId = tr.PortalAliasId;
                                    break;
                                }
                                else
                                {
                                    //if it has a portal alias id then use it - even if we can't 200 redirect
                                    parentPortalAliasId = tr.PortalAliasId;
                                }
                            }
                        }
                        // An id of 0 means no parent row supplied an alias, so fromParentAlias
                        // stays false.
                        if (parentPortalAliasId > 0)
                        {
                            fromParentAlias = true;
                            PortalAliasInfo parentAlias = pac.GetPortalAliasByPortalAliasID(parentPortalAliasId);
                            if (parentAlias != null)
                            {
                                specificAlias = parentAlias.HTTPAlias;
                            }
                        }
                    }
                }
                else
                {
                    // Page-only and page-with-children rows use the alias stored on the redirect
                    // itself.
                    PortalAliasInfo aliasInfo = pac.GetPortalAliasByPortalAliasID(tabRedirect.PortalAliasId);
                    if (aliasInfo != null)
                    {
                        specificAlias = aliasInfo.HTTPAlias;
                    }
                }
            }
            else if (this._chosenAliases != null)
            {
                // For Default rows, a chosen alias for the row's culture, when one exists,
                // replaces the request's alias as the standard alias.
                ChosenPortalAlias chosenAlias = this._chosenAliases.GetByPortalIdAndSettings(this.PortalId, tabRedirect.CultureCode, this._settings);
                if (chosenAlias != null)
                {
                    standardAlias = chosenAlias.HttpAlias;
                }
            }
            standardAlias = Request.Url.Scheme + "://" + standardAlias + "/";
            if (specificAlias != "")
            {
                specificAlias = Request.Url.Scheme + "://" + specificAlias + "/";
            }
        }


        private void AddNewTabRedirect(int portalId)
        {
            // The new row points at the page itself with status 301 and takes the next free
            // sequence number, then the page is stashed and redrawn.
            TabInfoEx tab = GetSelectedTab();
            if (tab != null)
            {
                TabRedirectInfo tabRedirect = new TabRedirectInfo(tab.TabRedirects);
                tabRedirect.TabId = tab.TabID;
                tabRedirect.RedirectTabId = tab.TabID;
                tabRedirect.HttpStatus = "301";
                tabRedirect.SeqNum = tab.TabRedirects.GetNextAvailableSeqNum(true);
                tab.TabRedirects.Add(tabRedirect);
                this.StashTab(tab, portalId);
                this.TabToScreen(tab);
            }
        }
        private void DeleteTabRedirect()
        {
            //sel tab
            TabInfoEx tab = this.GetSelectedTab();
            if (tab != null)
            {
                // Each repeater row is matched to its redirect through the key in hdnKey; only
                // checked rows with a known key are flagged.
                foreach (RepeaterItem ri in rptFriendlyURLs.Items)
                {
                    CheckBox chkExport = (CheckBox)ri.FindControl("chkSelect");
                    HiddenField hdnKey = (HiddenField)ri.FindControl("hdnKey");

                    if (tab.TabRedirects.Contains(hdnKey.Value) && chkExport.Checked == true)
                    {
                        tab.TabRedirects[hdnKey.Value].MarkedDelete = true;
                    }

                }
            }
        }

        #endregion

       /// <summary>
       /// Maps each status dropdown's UniqueID to the redirect key of its row, kept in ViewState
       /// across postbacks; when missing, the getter returns a new dictionary without storing it.
       /// </summary>
       private Dictionary<string, string> _statusOwners
        {
            get
            {

                Dictionary<string, string> owners = (Dictionary<string, string>)ViewState["lstStatusOwners"];
                if (owners == null)
                {
                    owners = new Dictionary<string, string>();
                }
                return owners;
            }
            set
            {
                ViewState["lstStatusOwners"] = value;
            }
        }

        /// <summary>
        /// Same scheme as _statusOwners for the culture dropdowns, under a separate ViewState key.
        /// </summary>
        private Dictionary<string, string> _cultureListOwners
        {
            get
            {

                Dictionary<string, string> owners = (Dictionary<string, string>)ViewState["cultureListOwners"];
                if (owners == null)
                {
                    owners = new Dictionary<string, string>();
                }
                return owners;
            }
            set
            {
                ViewState["cultureListOwners"] = value;
            }
        }
    }

}
