/*
 * Shows the licence status of this module for the whole DotNetNuke installation, building
 * everything on the first request in LicenceToScreen. That method reads the licence through
 * LicenseController and shows the overall status. It then gathers the aliases chosen in the URL
 * settings (host level plus per-portal overrides) and checks each portal alias on its own. Each
 * alias result becomes a pipe-delimited string stored per portal in _portalAliases. Binding
 * rptPortals then binds a nested repeater per portal, and PortalLicenceToScreen splits those
 * strings into labels and an image. When any alias needs a licence or the licence is a timed
 * trial, rptLicenceTypes is bound and BindLicenceType uses _isTrial and _recommendedLicnece, which
 * must be set before that bind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.UI.Entities;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System.Collections;
using branoRo.DNN.Modules.UrlMaster.Entities;


using System.IO;
using branoRo.DNN.Modules.UrlMaster;

namespace branoRo.DNN.Modules.Licensing.UI.Controls
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The _Details PortalModuleBase is used to display Licence Details for a Portal.
    /// </summary>
    /// -----------------------------------------------------------------------------
    public partial class LicenceDetails : PortalModuleBase
    {
        /// <summary>
        /// Status label plus pairs of table row and label for each licence detail; LicenceToScreen
        /// hides a whole row through its trXxx control rather than just blanking the label.
        /// </summary>
        protected Label lblStatus;
        protected HtmlTableRow trCustomerName;
        protected Label lblCustomerName;
        protected HtmlTableRow trContactEmail;
        protected Label lblContactEmail;
        protected HtmlTableRow trProductName;
        protected Label lblProductName;
        protected HtmlTableRow trProductVersion;
        protected Label lblProductVersion;
        protected HtmlTableRow trIsExpired;
        protected Label lblIsExpired;
        protected HtmlTableRow trIsTrial;
        protected Label lblIsTrial;
        protected HtmlTableRow trExpiryDate;
        protected Label lblExpiryDate;
        protected HtmlTableRow trLicenceType;
        protected Label lblLicenceType;

        protected System.Web.UI.WebControls.FileUpload uplLicenseFile;
        protected Repeater rptLicenceTypes;
        /// <summary>
        /// Localized name of the licence recommended for the chosen domain, set just before
        /// rptLicenceTypes is bound; BindLicenceType highlights the row whose localized name equals
        /// it.
        /// </summary>
        protected string _recommendedLicnece;
        protected HtmlTableRow trRecommended;
        protected Label lblRecommendations;
        protected Label lblLicenceNameHdr;
        protected Label lblLicenceDetailHdr;
        protected HyperLink hlReturn;
        protected HtmlGenericControl licenceLink;
        protected System.Web.UI.WebControls.HyperLink hlFaqLink;
        protected HyperLink hlUpload;
        protected Repeater rptPortals;
        /// <summary>
        /// Portal ID mapped to one status string per alias, in the form "alias|text|image|extra";
        /// filled in LicenceToScreen and read by PortalToScreen while rptPortals binds.
        /// </summary>
        protected Dictionary<int, List<string>> _portalAliases;
        /// <summary>
        /// Localized words loaded at the start of LicenceToScreen, before any of them is placed
        /// into labels.
        /// </summary>
        protected string _true;
        protected string _false;
        protected string _days;
        protected string _day;
        /// <summary>
        /// True when the licence file is a timed trial; set before rptLicenceTypes binds so
        /// BindLicenceType can switch the trial link text.
        /// </summary>
        private bool _isTrial;


        #region Event Handlers

        [System.Diagnostics.DebuggerStepThrough]
        override protected void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit so the Load handler and both repeater
            // handlers are in place before those events can fire.
            InitializeComponent();
            base.OnInit(e);
        }

        ///<summary>
        ///Initialize Component for the event Handlers
        ///</summary>
        private void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
            this.rptLicenceTypes.ItemDataBound += new RepeaterItemEventHandler(rptLicenceTypes_ItemDataBound);
            this.rptPortals.ItemDataBound += new RepeaterItemEventHandler(rptPortals_ItemDataBound);
        }

        /// <summary>
        /// Runs once per licence type entry while rptLicenceTypes binds, including header and
        /// footer items, which BindLicenceType filters out.
        /// </summary>
        private void rptLicenceTypes_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            //
            //Bind to data
            //
            BindLicenceType(e);
        }

        /// <summary>
        /// Runs once per portal while rptPortals binds and fills that portal's nested alias
        /// repeater.
        /// </summary>
        void rptPortals_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            PortalToScreen(e.Item); 
        }

        /// <summary>
        /// Not wired in InitializeComponent; PortalToScreen attaches it to each nested
        /// rptPortalLicenses repeater before binding it.
        /// </summary>
        protected void rptPortalLicenses_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            PortalLicenceToScreen(e.Item); 
        }
        
        /// <summary>
        /// Page_Load runs when the control is loaded
        /// </summary>
        protected void Page_Load(System.Object sender, EventArgs e)
        {
            try
            {
                // The details are built only on the first request; a postback does not rebuild
                // them.
                if (!IsPostBack)
                {
                    //
                    //Load the details
                    //
                    LicenceToScreen(null);
                }
            }
            catch (Exception exc) //Module failed to load
            {
                // Hands the failure to the DotNetNuke exception service so the module shows a load
                // error instead of breaking the page.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        #endregion

        /// <summary>
        /// Check If Domain is licensed
        /// </summary>
        /// <param name="domain">Tthe http url</param> 
        /// <param name="hostGuid">Host Guid is the unique ID for the installation</param> 
        /// <param name="productName">The name of the product</param> 
        /// <param name="friendlyName">The friendly name of the product</param> 
        /// <param name="modulePath">the local path to the licence check directory</param> 
        /// <param name="url">Url for errors</param> 
        /// <param name="message">The licence return string</param> 
        /// <param name="trackingUrl">Return a url for Enterprise tracking</param> 
        ///<returns>bool</returns>
        private LicenseController.LicenceStatusEnum CheckIfDomainLicensed(string hostGuid, string domain, string productName, string friendlyName, string modulePath, out string url, out string message, out string trackingUrl, out string debugData, out bool isTimedTrial)
        {
            string http = "http://";
            domain = domain.ToLower();
            if (!domain.StartsWith(http))
            {
                domain = http + domain;
            }
            Uri uri1 =  new Uri(domain);
            LicenceData licenceData = new LicenceData(hostGuid, productName, friendlyName, uri1, modulePath, "");
            // Debug is switched on for the check, and the DebugData collected on this licence data
            // is handed back to the caller, which places it in the alias status string.
            licenceData.DoDebug = true;
            LicenseController.LicenceStatusEnum licenceStatus = LicenseController.IsLicensed(licenceData, out url, out message, out trackingUrl);
            // A second lookup on the same licence data supplies the timed-trial flag, which
            // decides the wording and image for a Licensed result.
            LicenceInfo licenceInfo = LicenseController.GetLicenceInfo(licenceData);
            isTimedTrial = licenceInfo.IsTimedTrial;
            debugData = licenceData.DebugData;
            return licenceStatus;
        }

        /// <summary>
        /// Binds the nested alias repeater for one portal from _portalAliases and labels it with
        /// the portal name and ID.
        /// </summary>
        private void PortalToScreen(RepeaterItem item)
        {

            //
            //Custom Databinding
            //
            Repeater innerRepeater = (Repeater)item.FindControl("rptPortalLicenses");
            PortalInfo _itemData = (PortalInfo)item.DataItem;
            // Nothing is bound when the repeater, the data item or the alias map is missing; the
            // inner handler is attached before DataBind so every alias row passes through
            // PortalLicenceToScreen.
            if (_itemData != null && innerRepeater != null && _portalAliases != null)
            {
                innerRepeater.ItemDataBound += rptPortalLicenses_ItemDataBound;
                int portalId = _itemData.PortalID;
                // A portal with no aliases in the map keeps an empty nested repeater and no name
                // label text.
                if (_portalAliases.ContainsKey(portalId))
                {
                    List<string> domains = _portalAliases[portalId];
                    innerRepeater.DataSource = domains;
                    innerRepeater.DataBind();
                    Label lblPortalName = (Label)item.FindControl("lblPortalName");
                    if (lblPortalName != null)
                    {
                        // Example: a portal named "Main" with ID 0 shows "Main (Portal:0)".
                        lblPortalName.Text = _itemData.PortalName + " (Portal:" + _itemData.PortalID + ")";
                    }

                }
            }
        }
        private void PortalLicenceToScreen(RepeaterItem item)
        {
            //
            //Custom Databinding
            //
            string _strData = (string) item.DataItem;
            if (_strData != null)
	        {
                Label lblPortalAlias = (Label)item.FindControl("lblPortalAlias");
                Label lblLicensed = (Label)item.FindControl("lblLicensed");
                Image imgLicensed = (Image)item.FindControl("imgLicensed");
                if (lblPortalAlias != null && lblLicenceType != null)
                {
                    // GetUpperBound(0) is the last index, so each test ">= n" means the string has
                    // at least n+1 parts.
                    string[] _labels = _strData.Split('|');
                    if (_labels.GetUpperBound(0) >= 0)
                    {
                        lblPortalAlias.Text = "http://" + _labels[0];
                    }
                    if (_labels.GetUpperBound(0) >= 1)
                    {
                        lblLicensed.Text = _labels[1];
                    }
                    // With fewer than three parts there is no image name, so the image is hidden.
                    if (_labels.GetUpperBound(0) >= 2)
                    {
                        imgLicensed.ImageUrl = ModulePath + "/images/" + _labels[2];
                    }
                    else
                    {
                        imgLicensed.Visible = false;
                    }
                    if (_labels.GetUpperBound(0) >= 3)
                    {
                        // The fourth part (debug text, the redirect note or an exception message)
                        // goes on a new line under the status text.
                        lblLicensed.Text = lblLicensed.Text + "<br>" + _labels[3];
                    }
                }
            }
        }

        /// <summary>
        /// Builds the entire screen. errorText is null when called from Page_Load and is set here
        /// when no licence file exists; if set, it replaces the status and hides the detail rows at
        /// the end, after everything else has been bound.
        /// </summary>
        private void LicenceToScreen(string errorText)
        {
            //
            //Show Screen details
            //
            try
            { 
                hlReturn.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL();
                hlReturn.Text = UIController.GetResourceString(LocalResourceFile, "ReturnToModule.Text", "Return to Module");


                hlUpload.NavigateUrl = EditUrl("Licence");
                hlUpload.Text = UIController.GetResourceString(LocalResourceFile, "UploadKeyFile.Text", "Upload licence Keyfile");

                hlFaqLink.Text = UIController.GetResourceString(LocalResourceFile, "FaqLink.Text", "Need more information on licensing?  See the Product FAQ for more details.");
                hlFaqLink.NavigateUrl = UIController.GetResourceString(LocalResourceFile, "FaqLink.Url", "http://www.productsite.example/Products/Url_Master_DNN_SEO_Urls/details/FAQs?utm_campaign=licensing&utm_medium=website&utm_source=licence+details+page+faq+link");
                hlFaqLink.Target = "_new";


                // Loaded before the portal and licence type binds so the row handlers and expiry
                // text can use them.
                _true = GetResourceString("True.Text", "True");
                _false = GetResourceString("False.Text", "False");
                _days = GetResourceString("Days.Text", "Days");
                _day = GetResourceString("Day.Text", "Day");
                string _remaining = GetResourceString("Remaining.Text", "Remaining");

                string moduleName;
                string friendlyName;
                bool isTimedTrial = false;
                //
                //Module path for the host
                //
                string modulePhysicalPath = Server.MapPath(this.ModulePath);
                LicenceData ld = null;
                GetModuleNames(out moduleName, out friendlyName);
                string url;
                string message;
                string trackingUrl;
                // The host GUID from the DotNetNuke host settings identifies this installation for
                // host licences.
                string hostGuid = (string)DotNetNuke.Common.Globals.HostSettings["GUID"];
                ld = new LicenceData(hostGuid, moduleName, friendlyName, Request.Url, modulePhysicalPath, "");

                // A missing file does not stop processing; the portal table and recommendations
                // are still built, and the error text overrides the status at the end.
                if (!System.IO.File.Exists(ld.LicenceFilePath))
                {
                    errorText = GetResourceString("NoLicenceFile.Text", "No Licence file was found for the product");
                }

                LicenseController.LicenceStatusEnum licensed = LicenseController.IsLicensed(ld, out url, out message, out trackingUrl);
                //
                //Show the general licence status
                //
                lblStatus.Text = UIController.GetResourceString(LocalResourceFile, licensed.ToString() + ".Text", licensed.ToString());
                // For an enterprise licence an image pointing at the tracking URL is written into
                // the page, so the browser requests that URL when the page renders.
                if (licensed == LicenseController.LicenceStatusEnum.EnterpriseLicence)
                { 
                    //
                    //Count the external usage of the product
                    //
                    trackingUrl = LicenseController.GetTrackingUrl(ld.ProductName, trackingUrl, HttpContext.Current.Request.Url, ld);
                    string _s = "<div><img src='" + trackingUrl + "'/></div>";
                    licenceLink.InnerHtml = _s;
                }

                //
                //Portal Aliases
                //
                Dictionary<int, List<string>> _inUseaLiases = new Dictionary<int, List<string>>();
                FriendlyUrlSettings _settings = UrlMasterController.GetCurrentSettings(false,true,-1);
                ChosenPortalAliasCol _hostDomains = _settings.ChosenPortalAliases;
                if (_hostDomains != null)
                {
                    foreach(ChosenPortalAlias _c in _hostDomains)
                    {

                        // Duplicates are skipped with a case-sensitive Contains; the write-back
                        // below stores the same list instance again.
                        if (!_inUseaLiases.ContainsKey(_c.PortalId))
                        {
                            _inUseaLiases.Add(_c.PortalId, new List<string>());
                        }
                        List<string> _domains = _inUseaLiases[_c.PortalId];
                        if (!_domains.Contains(_c.HttpAlias))
                        {
                            _domains.Add(_c.HttpAlias);
                            _inUseaLiases[_c.PortalId] = _domains;
                        }
                    }
                }


                // Each portal is loaded so its own settings can add chosen aliases to the map;
                // this same list is later bound to rptPortals.
                PortalController _pc = new PortalController();
                ArrayList _portals = _pc.GetPortals();
                {
                    //
                    //Over-ride host settings
                    //
                    foreach (PortalInfo _p in _portals)
                    {
                        //
                        //get settings for this portal
                        //
                        FriendlyUrlSettings _settingsOverride = UrlMasterController.GetCurrentSettings(false, true, _p.PortalID);
                        //
                        //if this portal is using over-ride settings
                        //
                        if (_settingsOverride.SettingsOwner != "Base")
                        {
                            ChosenPortalAliasCol _overrideDomains = _settingsOverride.ChosenPortalAliases;
                            if (_overrideDomains != null)
                            {
                                foreach (ChosenPortalAlias _c in _overrideDomains)
                                {
                                    if (!_inUseaLiases.ContainsKey(_c.PortalId))
                                    {
                                        _inUseaLiases.Add(_c.PortalId, new List<string>());
                                    }
                                    List<string> _domains = _inUseaLiases[_c.PortalId];
                                    if (!_domains.Contains(_c.HttpAlias))
                                    {
                                        _domains.Add(_c.HttpAlias);
                                        _inUseaLiases[_c.PortalId] = _domains;
                                    }
                                }
                            }
                        }
                    }
                }

                PortalAliasController _pac = new PortalAliasController();
                {
                    // Every portal alias in the installation is checked separately and its status
                    // string is filed under its portal ID.
                    PortalAliasCollection _aliases = _pac.GetPortalAliases();
                    _portalAliases = new Dictionary<int, List<string>>();
                    bool requiredData = false;
                    foreach (string _a in _aliases.Keys)
                    {
                        List<string> _portalAliasData = null;
                        PortalAliasInfo _p = _aliases[_a];
                        int _portalId = _p.PortalID;
                        // Aliases are grouped by portal, creating the list the first time a portal
                        // ID is seen.
                        if (_portalAliases.ContainsKey(_portalId))
                        {
                            _portalAliasData = _portalAliases[_portalId];
                        }
                        else
                        {
                            _portalAliasData = new List<string>();
                            _portalAliases.Add(_portalId, _portalAliasData);
                        }
                        string debugdata = "";
                        try
                        {
                            // The url, message and tracking outputs are overwritten by every
                            // check, so after the loop they hold the values from the last alias
                            // checked.
                            LicenseController.LicenceStatusEnum _l = CheckIfDomainLicensed(hostGuid, _p.HTTPAlias, moduleName, friendlyName, modulePhysicalPath, out url, out message, out trackingUrl, out debugdata, out isTimedTrial);
                            string _status = _p.HTTPAlias + "|";
                            // Status strings take the form "alias|text|image|extra". A timed trial
                            // yields only three parts, with the debug text placed in front of the
                            // status text.
                            switch (_l)
                            {
                                case LicenseController.LicenceStatusEnum.Licensed:
                                    if (isTimedTrial)
                                    {
                                        _status = _status + debugdata + "Licensed during Trial Period" + "|" + "trial.gif";
                                    }
                                    else
                                    {
                                        _status = _status + "Licenced"  + "|" + "lic.gif" + "|" + debugdata;
                                    }
                                    break;
                                case LicenseController.LicenceStatusEnum.EnterpriseLicence:
                                    _status = _status + "Licenced - Enterprise" + "|" + "lic.gif" + "|" + debugdata;
                                    break;
                                // Any other status (not licensed, expired, wrong product and so
                                // on) marks that a licence is needed so recommendations are shown.
                                default:

                                    requiredData = true;

                                    //
                                    // Does this domain point to another domain?
                                    //
                                    bool isTrial = false;
                                    // If the portal has chosen aliases and this alias is not among
                                    // them (case-insensitive), it is treated as a domain that
                                    // redirects to a chosen one. The local isTrial flag marks that
                                    // case; when it stays false the alias is shown as unlicensed
                                    // with the debug text as its status.
                                    if (_inUseaLiases != null && _inUseaLiases.ContainsKey(_portalId))
                                    {
                                        List<string> _domains = _inUseaLiases[_portalId];
                                        bool isDuplicateDomain = false;
                                        foreach (string _domain in _domains)
                                        {
                                            if (string.Compare(_domain, _p.HTTPAlias, true) == 0)
                                            {
                                                isDuplicateDomain = true;
                                                break;
                                            }
                                        }
                                        if (!isDuplicateDomain)
                                        {
                                            isTrial = true;
                                            _status = _status + "Redirected Domain" + "|" + "redirect.gif" + "|" + "Licence Not Required";
                                        }
                                    }
                                    // This also applies when the portal has no chosen aliases at
                                    // all, since the redirect test is then skipped.
                                    if (!isTrial)
                                    {
                                        _status = _status + debugdata + "|" + "unlic.gif";
                                    }
                                    break;
                            }
                            _portalAliasData.Add(_status);
                        }
                        catch (Exception exc)
                        {
                            // A failure on one alias is recorded as a "Licence Error" row with a
                            // warning image and the exception message, and the loop goes on with
                            // the next alias.
                            string _status = _p.HTTPAlias + "|" + "Licence Error" + "|" + "warning.gif" + "|" + exc.Message;
                            _portalAliasData.Add(_status);
                        }
                    }
                    // Bound only after every alias is processed, because PortalToScreen reads
                    // _portalAliases during this bind.
                    rptPortals.DataSource = _portals;
                    rptPortals.DataBind();

                    // Reset before reading the licence info so that only a timed trial found below
                    // sets it.
                    _isTrial = false;
                    LicenceInfo li = LicenseController.GetLicenceInfo(ld);
                    if (li != null)
                    {
                        trContactEmail.Visible = true;
                        trCustomerName.Visible = true;
                        trProductVersion.Visible = true;
                        trProductName.Visible = true;
                        //
                        //Contact Details
                        //
                        lblContactEmail.Text = li.ContactEmail;
                        lblCustomerName.Text = li.CustomerName;
                        //
                        //Product
                        //
                        lblProductName.Text = li.ProductName;
                        // "(Product OK)" is appended for every status except WrongProduct; the
                        // version check below works the same way with WrongProductVersion.
                        if (licensed != LicenseController.LicenceStatusEnum.WrongProduct)
                        {
                            lblProductName.Text = lblProductName.Text + " (Product OK)";
                        }
                        lblProductVersion.Text = li.ProductVersion;
                        if (licensed != LicenseController.LicenceStatusEnum.WrongProductVersion)
                        {
                            lblProductVersion.Text = lblProductVersion.Text + " (Product Version OK)";
                        }
                        //
                        //Licence Type
                        //
                        if (li.IsTimedTrial)
                        {
                            // For a timed trial the expiry date row is always shown, and the
                            // expired row is shown only once the trial has ended.
                            if (li.IsExpired)
                            {
                                trIsExpired.Visible = true;
                                lblIsExpired.Text = _true;
                            }
                            else
                            {
                                trIsExpired.Visible = false;
                            }
                            trExpiryDate.Visible = true;
                            string _endText = "";
                            if (!li.IsExpired)
                            {
                                // TimeSpan.Days counts whole days only, so an expiry 3.6 days
                                // ahead gives 3, shown as "( 3 Days Remaining )".
                                int _numdDays = (li.ExpiryDate - DateTime.Now).Days;
                                if (_numdDays == 1)
                                {
                                    _endText = "1" + " " + _day + _remaining;
                                }
                                else
                                {
                                    _endText = " ( " + _numdDays + " " + _days + " " + _remaining + " )";
                                }
                            }
                            lblExpiryDate.Text = li.ExpiryDate.ToShortDateString() + _endText;
                            // Marks the trial so recommendations appear and BindLicenceType offers
                            // the keyfile link instead of the trial link.
                            _isTrial = true; //Display trial recommendation
                        }
                        else
                        {
                            trExpiryDate.Visible = false;
                            trIsExpired.Visible = false;
                        }
                        if (li.IsTrial)
                        {
                            trIsTrial.Visible = true;
                            lblIsTrial.Text = _true;
                        }
                        else
                        {
                            trIsTrial.Visible = false;
                        }
                        // A licence holding any host GUID is shown as a Host licence, otherwise as
                        // a Domain licence.
                        if (li.HostGuid != "")
                        {
                            lblLicenceType.Text = "Host";
                        }
                        else
                        {
                            lblLicenceType.Text = "Domain";
                        }
                    }
                    // Recommendations appear when at least one alias needs a licence or the
                    // licence is a timed trial.
                    if (requiredData || _isTrial)
                    {
                        trRecommended.Visible = true;

                        // url holds the value from the last licence check made: the final alias
                        // check, or the overall check when no alias was checked.
                        string chosenDomain = url; 
                        string licencename;
                        string licencedesc;
                        string http;
                        int domains;

                        UIController.GetChosenDomainLicenceLink(chosenDomain, LocalResourceFile, out licencename, out licencedesc, out http, out domains);

                        //
                        //Bind Recommendations Data
                        //
                        string recommendedText = UIController.GetResourceString(LocalResourceFile, "LicenceRecommendations.Text", "Based on this installation, the recommended licence for this DotNetNuke&reg; installation is listed below.  This will cover the {0} unique domain[s] in this installation");
                        _recommendedLicnece = licencename;
                        //
                        //Get a list of the Licence Types
                        //
                        lblLicenceNameHdr.Text = UIController.GetResourceString(LocalResourceFile, "LicenceName.Header", "Name");
                        lblLicenceDetailHdr.Text = UIController.GetResourceString(LocalResourceFile, "LicenceDetail.Header", "Description");
                        // The {0} placeholder receives the domain count returned for the chosen
                        // domain.
                        lblRecommendations.Text = string.Format(recommendedText, domains);
                        //
                        // Get a list of licence types
                        //
                        List<string> _licenceTypes = new List<string>();
                        // Inserting each entry at index 0 reverses the list, so the default
                        // "Host,5,1" binds as "1", "5", "Host".
                        string _strLicenceTypes = UIController.GetResourceString(LocalResourceFile, "LicenceTypes.Text", "Host,5,1");
                        foreach (string _l in _strLicenceTypes.Split(','))
                        {
                            _licenceTypes.Insert(0, _l);
                        }
                        rptLicenceTypes.DataSource = _licenceTypes;
                        rptLicenceTypes.DataBind();
                    }
                    else
                    {
                        trRecommended.Visible = false;
                    }
                    // Applied after all binding, so a missing licence file or other error text
                    // hides every detail row and replaces the status text while the portal and
                    // recommendation sections stay.
                    if (errorText != null)
                    {
                        trExpiryDate.Visible = false;
                        trContactEmail.Visible = false;
                        trCustomerName.Visible = false;
                        trProductVersion.Visible = false;
                        trProductName.Visible = false;
                        trIsTrial.Visible = false;
                        trLicenceType.Visible = false;
                        trIsExpired.Visible = false;
                        lblStatus.Text = errorText;
                    }
                }
            }
            catch (Exception exc)
            {

                // Any exception while building the screen hides all detail rows and shows the
                // exception message in red as the status.
                trExpiryDate.Visible = false;
                trContactEmail.Visible = false;
                trCustomerName.Visible = false;
                trProductVersion.Visible = false;
                trProductName.Visible = false;
                trIsTrial.Visible = false;
                trLicenceType.Visible = false;
                trIsExpired.Visible = false;
                lblStatus.Text = exc.Message;
                lblStatus.Style.Add("color", "red");
            }
        }

        /// <summary>
        /// Fills one licence type row. Only Item and AlternatingItem rows carry data. Example: data
        /// item "5" gives the key prefix "Licence5", so the name, description, purchase text and
        /// URL come from "Licence5.Name", "Licence5.Desc" and so on.
        /// </summary>
        private void BindLicenceType(RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Label lblLicenceName = (Label)e.Item.FindControl("lblLicenceName");
                Label lblLicenceDetail = (Label)e.Item.FindControl("lblLicenceDetail");
                System.Web.UI.WebControls.HyperLink hlPurchaseLink = (System.Web.UI.WebControls.HyperLink)e.Item.FindControl("hlPurchaseLink");
                System.Web.UI.WebControls.HyperLink hlTrialLink = (System.Web.UI.WebControls.HyperLink)e.Item.FindControl("hlTrialLink");
                HtmlTableRow trLicence = (HtmlTableRow)e.Item.FindControl("trLicence");
                //
                //Get DisplayText and possible licence purchase link
                //
                string licenceDetail = (string)e.Item.DataItem;
                string licence = "Licence" + licenceDetail;
                lblLicenceName.Text = UIController.GetResourceString(LocalResourceFile, licence + ".Name", licence);
                lblLicenceDetail.Text = UIController.GetResourceString(LocalResourceFile, licence + ".Desc", licence);
                hlPurchaseLink.Text = UIController.GetResourceString(LocalResourceFile, licence + ".Purchase", "Click here to purchase");
                hlPurchaseLink.Target = "_new";
                string licenceUrl = UIController.GetResourceString(LocalResourceFile, "LicensingLink.Text", "http://www.productsite.example/Licensing");

                // The Host entry lists this installation's host GUID and host portal domain and
                // uses the host trial link; every other entry is treated as a domain count.
                if (licenceDetail == "Host")
                {
                    string hostGuid;
                    string hostHttpAlias;
                    UIController.GetHostDetails(out hostGuid, out hostHttpAlias);
                    //
                    //Add on host data
                    //
                    lblLicenceDetail.Text = lblLicenceDetail.Text + "<p class='NormalHead'>Your installation Host details</p>" +
                                                                    "<p class='Normal'>Host Guid : " + hostGuid + "<br/>" +
                                                                    " Host Portal Domain:" + hostHttpAlias + "</p>";

                    hlTrialLink.NavigateUrl = UIController.GetHostLicenceLink(licenceUrl) + "?utm_campaign=licensing&utm_medium=website&utm_source=licence+details+host+trial+link";
                    hlTrialLink.Target = "_new";

                    hlPurchaseLink.NavigateUrl = UIController.GetResourceString(LocalResourceFile, licence + ".Url", "http://www.productsite.example/Products/Purchase/Url_Master?utm_campaign=licensing&utm_medium=website&utm_source=host+licence+purchase+link");

                }
                else
                {
                    int domainCount = 1;
                    // A numeric entry such as "5" gives a domainCount of 5, which is passed to the
                    // domain licence link and included in the tracking parameters.
                    int.TryParse(licenceDetail, out domainCount);
                    hlTrialLink.NavigateUrl = UIController.GetDomainLicenceLink(licenceUrl, licenceDetail, domainCount) + "?utm_campaign=licensing&utm_medium=website&utm_source="+domainCount.ToString()+"domain+trial+link";
                    hlTrialLink.Target = "_new";

                    hlPurchaseLink.NavigateUrl = UIController.GetResourceString(LocalResourceFile, licence + ".Url", "http://www.productsite.example/Products/Purchase/Url_Master?utm_campaign=licensing&utm_medium=website&utm_source="+domainCount.ToString()+"+domain+licence+purchase+link");

                }
                // Reads _isTrial set in LicenceToScreen: a timed trial is offered the link to get
                // its licence keyfile, and everyone else the free trial link.
                if (!_isTrial)
                {
                    hlTrialLink.Text = UIController.GetResourceString(LocalResourceFile, licence + ".TrialLink", "Click here to get a free Trial licence");
                }
                else
                {
                    hlTrialLink.Text = UIController.GetResourceString(LocalResourceFile, licence + ".LicenceLink", "Already purchased a licence?  Click here to get your Licence keyfile.");
                }
                Image imgRecommended = (Image)e.Item.FindControl("imgRecommended");
                // The comparison uses the localized display name, so the recommended name and the
                // ".Name" resource must match exactly for the row to be highlighted.
                if (lblLicenceName.Text == _recommendedLicnece)
                {
                    imgRecommended.ImageUrl = ResolveUrl(this.ModulePath + "images/rec.gif");
                    imgRecommended.Visible = true;
                    imgRecommended.ToolTip = UIController.GetResourceString(LocalResourceFile, "Recommended.Tooltip", "This is the recommended licence for this installation");
                    trLicence.Attributes.Add("class", "recommendedRow");
                }
                else
                {
                    imgRecommended.Visible = false;
                }
            }
        }
        /// <summary>
        /// Looks up this module instance's desktop module; its folder name becomes the product name
        /// for the licence check and its friendly name is passed along with it.
        /// </summary>
        private void GetModuleNames(out string moduleName, out string friendlyName)
        {
            //
            //Module details
            //
            ModuleController mc = new ModuleController();

            DesktopModuleController desktopModuleController = new DesktopModuleController();
            ModuleInfo mi = mc.GetModule(ModuleId, TabId);
            DesktopModuleInfo dmodule = desktopModuleController.GetDesktopModule(mi.DesktopModuleID);
            moduleName = dmodule.FolderName;
            friendlyName = dmodule.FriendlyName;
        }
        /// <summary>
        /// Looks up a key in this control's local resource file and falls back to the given default
        /// only when the lookup returns null.
        /// </summary>
        private string GetResourceString(string resourceKey, string defaultValue)
        {
            string _str = Localization.GetString(resourceKey, this.LocalResourceFile);
            if (_str == null)
            {
                _str = defaultValue;
            }
            return _str;
        }
    }
}
