/*
 * Shows the licence status of the current module for the host and for each portal alias, and lets
 * an administrator upload a new licence XML file. On the first request Page_Load calls
 * LicenceToScreen, which checks the host-level licence, fills _portalAliases with one
 * pipe-separated status string per alias and then binds rptPortals. Each portal row's
 * ItemDataBound binds a nested repeater from that dictionary, and each nested row splits its
 * string into an alias label, a status label and an icon. The upload handler saves the file under
 * the module's Licence folder and redirects to the LicenceDetails view. _portalAliases must be
 * filled before rptPortals is bound, because the bound handlers read it.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Web;

using DotNetNuke.Entities.Modules;

namespace branoRo.DNN.Modules.Licensing.UI.Controls
{
    using System.Data;
    using System.Web.Security;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Services.Exceptions;

    public class LicenceUpload : PortalModuleBase
    {

	#region Web Form Designer generated code
	/// <summary>
	/// InitializeComponent runs before base.OnInit, so the Load, Click and ItemDataBound handlers
	/// are attached before those events can fire.
	/// </summary>
	override protected void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
		
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{    
		this.Load += new System.EventHandler(this.Page_Load);
        this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
        this.rptPortals.ItemDataBound += new RepeaterItemEventHandler(rptPortals_ItemDataBound);
	}
  
	#endregion

        # region Event-Handlers
        
        /// <summary>
        /// Fires once for each PortalInfo bound to rptPortals; the work of binding that portal's
        /// alias rows is done in PortalToScreen.
        /// </summary>
        private void rptPortals_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            this.PortalToScreen(e.Item);
        }


        /// <summary>
        /// Attached to each nested alias repeater in PortalToScreen; each row receives one status
        /// string built in LicenceToScreen.
        /// </summary>
        protected void rptPortalLicenses_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            this.PortalLicenceToScreen(e.Item);
        }



        # region Control Events

        /// <summary>
        /// The file name is always derived from the module's folder name, not from the uploaded
        /// name, so a new upload lands on the same path each time. Nothing happens when no file was
        /// chosen.
        /// </summary>
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            if (this.uplLicenseFile.HasFile)
            {
                try
                {
                    HttpPostedFile file = this.uplLicenseFile.PostedFile;
                    if (file != null)
                    {
                        string filename = Path.GetFileName(file.FileName);
                        string extension = Path.GetExtension(filename);

                        // The check uses the content type reported with the post; any other type
                        // shows the invalid-file message through LicenceToScreen, which also
                        // redraws the rest of the page.
                        if (file.ContentType == "text/xml")
                        {
                            string moduleName;
                            string friendlyName;
                            this.GetModuleNames(out moduleName, out friendlyName);
                            // For a module whose folder name is "UrlMaster", the file is named
                            // "UrlMaster.Licence.xml".
                            string filepath = moduleName + ".Licence.xml";
                            string uploadPath = Server.MapPath(this.ModulePath);
                            // MapPath may return the folder without a trailing separator; adding
                            // one keeps "...\UrlMaster" from becoming "...\UrlMasterLicence\". The
                            // result is "...\UrlMaster\Licence\".
                            if (!uploadPath.EndsWith("\\"))
                            {
                                uploadPath += "\\";
                            }
                            uploadPath += "Licence\\";
                            // The Licence subfolder is created on the first upload if it is not
                            // there yet.
                            if (!Directory.Exists(uploadPath))
                            {
                                Directory.CreateDirectory(uploadPath);
                            }
                            file.SaveAs(uploadPath + filepath);

                            // After saving, the user is sent to the LicenceDetails edit view
                            // instead of this page being redrawn.
                            string url = this.EditUrl("LicenceDetails");
                            Response.Redirect(url);
                        }
                        else
                        {
                            // The default English text is used when the resource file has no
                            // "InvalidFile.Text" entry.
                            string message = this.GetResourceString("InvalidFile.Text", "Selected file is not a Product licence file");
                            this.LicenceToScreen(message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading, saving or redirecting is passed to the DNN module
                    // exception handling.
                    Exceptions.ProcessModuleLoadException(this, ex);
                }
            }
        }


        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {

                // Licence checks and repeater binding run only on the first request; on a postback
                // the controls keep the values they were given then, unless the upload handler
                // redraws or redirects.
                if (!this.IsPostBack)
                {
                    this.LicenceToScreen(null);
                }
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
        # endregion

        # endregion

        #region Private-Methods

        private LicenseController.LicenceStatusEnum CheckIfDomainLicensed(string hostGuid, string domain, string productName, string friendlyName, string modulePath, out string url, out string message, out string trackingUrl, out string debugData)
        {
            string tmp = "http://";
            domain = domain.ToLower();
            if (!domain.StartsWith(tmp))
            {
                domain = tmp + domain;
            }
            Uri uri = new Uri(domain);

            LicenceData data = new LicenceData(hostGuid, productName, friendlyName, uri, modulePath, "");
            // Debugging is switched on so that DebugData holds text to show next to each alias in
            // the portal list.
            data.DoDebug = true;


            LicenseController.LicenceStatusEnum ret = LicenseController.IsLicensed(data, out url, out message, out trackingUrl);

            debugData = data.DebugData;

            
            return ret;
        }

        /// <summary>
        /// Looks up the bound portal's alias strings in _portalAliases. A portal with no entry gets
        /// neither nested rows nor a name label. Nothing is done while the dictionary is null. The
        /// nested handler is attached before DataBind so that it sees every row.
        /// </summary>
        private void PortalToScreen(RepeaterItem item)
        {
            Repeater rptPortalLicenses = (Repeater)item.FindControl("rptPortalLicenses");
            PortalInfo portalInfo = (PortalInfo)item.DataItem;
            if ((portalInfo != null) && (rptPortalLicenses != null) && (this._portalAliases != null))
            {
                rptPortalLicenses.ItemDataBound += new RepeaterItemEventHandler(rptPortalLicenses_ItemDataBound);
                if (this._portalAliases.ContainsKey(portalInfo.PortalID)) 
                {
                    List<string> portalAliases = this._portalAliases[portalInfo.PortalID];
                    
                    rptPortalLicenses.DataSource = portalAliases;
                    rptPortalLicenses.DataBind();

                    Label lblPortalName = (Label)item.FindControl("lblPortalName");
                    if (lblPortalName != null)
                    {
                        // For example, a portal named "Main" with ID 0 shows as "Main (Portal:0)".
                        lblPortalName.Text = portalInfo.PortalName + " (Portal:" + portalInfo.PortalID.ToString() + ")";
                    }
                }
            }
        }


        private void PortalLicenceToScreen(RepeaterItem item)
        {
            string data = (string)item.DataItem;
            if (data != null)
            {
                Label lblPortalAlias = (Label)item.FindControl("lblPortalAlias");
                Label lblLicensed = (Label)item.FindControl("lblLicensed");
                Image imgLicensed = (Image)item.FindControl("imgLicensed");
                if ((lblPortalAlias != null) && (this.lblLicenceType != null)) 
                {
                    string[] splitData = data.Split(new char[] { '|' });
                    // Split always returns at least one element, so the alias label is always set.
                    if (splitData.GetUpperBound(0) >= 0)
                    {
                        lblPortalAlias.Text = "http://" + splitData[0];
                    }
                    if (splitData.GetUpperBound(0) >= 1)
                    {
                        lblLicensed.Text = splitData[1];
                    }
                    if (splitData.GetUpperBound(0) >= 2)
                    {
                        imgLicensed.ImageUrl = this.ModulePath + "/images/" + splitData[2];
                    }
                    else
                    {
                        imgLicensed.Visible = false;
                    }

                    if (splitData.GetUpperBound(0) >= 3)
                    {
                        // The fourth field goes on a new line under the status text; the label
                        // renders the "<br>" as markup.
                        lblLicensed.Text += "<br>" + splitData[3];
                    }
                }
            }
        }


        /// <summary>
        /// Redraws the whole status area. When errorText is non-null on entry, or when no licence
        /// file exists, the licence checks are skipped, every detail row is hidden and only the
        /// message is shown. Otherwise it checks the host licence, builds the per-alias status
        /// strings, binds the portal list and fills the licence detail rows.
        /// </summary>
        private void LicenceToScreen(string errorText)
        {
            try
            {
                // The return and details links are set first, so they are present even on the
                // error paths.
                this.hlReturn.NavigateUrl = Globals.NavigateURL();
                this.hlDetails.NavigateUrl = this.EditUrl("LicenceDetails");

                // These localised words are kept in fields for use in the trial and expiry rows
                // below.
                this._true = this.GetResourceString("True.Text", "True");
                this._false = this.GetResourceString("False.Text", "False");

                this._days = this.GetResourceString("Days.Text", "Days");
                this._day = this.GetResourceString("Day.Text", "Day");

                string @s_remaining = this.GetResourceString("Remaining.Text", "Remaining");

                string moduleName;
                string friendlyName;
                string modulePath = Server.MapPath(this.ModulePath);
                LicenceData data = null;

                this.GetModuleNames(out moduleName, out friendlyName);

                string url;
                string message;
                string trackingUrl;

                // Process Host Level

                string hostGuid = (string)DotNetNuke.Common.Globals.HostSettings["GUID"];

                // The host-level check uses the current request's URL. LicenceData also supplies
                // the licence file path checked next.
                data = new LicenceData(hostGuid, moduleName, friendlyName, Request.Url, modulePath, "");
                if (!File.Exists(data.LicenceFilePath))
                {
                    // A missing licence file replaces any message passed in, so the upload error
                    // is not shown in that case.
                    errorText = this.GetResourceString("NoLicenceFile.Text", "No Licence file was found for the product");
                }

                if (errorText == null)
                {
                    // The host-level status is kept in licenced and later decides the "(Product
                    // OK)" and "(Product Version OK)" suffixes.
                    LicenseController.LicenceStatusEnum licenced = LicenseController.IsLicensed(data, out url, out message, out trackingUrl);

                    // process enterprise licence
                    if (licenced == LicenseController.LicenceStatusEnum.EnterpriseLicence)
                    {
                        // For an enterprise licence the licensing link is hidden and a tracking
                        // image is written into licenceLink in its place.
                        this.hlLicensingLink.Visible = false;
                        trackingUrl = LicenseController.GetTrackingUrl(data.ProductName, trackingUrl, System.Web.HttpContext.Current.Request.Url, data);
                        string trackingImage = "<div><img src='" + trackingUrl + "'/></div>";

                        this.licenceLink.InnerHtml = trackingImage;
                    }
                    else
                    {
                        // For any other status, the link target and text come from IsLicensed.
                        hlLicensingLink.NavigateUrl = url;
                        hlLicensingLink.Text = message;
                    }

                    // Process Portal Level

                    PortalAliasController aliasController = new PortalAliasController();

                    PortalController portalController = new PortalController();

                    ArrayList portals = portalController.GetPortals();

                    PortalAliasCollection pac = aliasController.GetPortalAliases();

                    // The dictionary is rebuilt on every call and keyed by portal ID. It holds one
                    // status string per alias, in the format PortalLicenceToScreen parses.
                    this._portalAliases = new Dictionary<int, List<string>>();

                    foreach (string key in pac.Keys)
                    {
                        List<string> portalAliases = null;

                        PortalAliasInfo info = pac[key];
                        int portalId = info.PortalID;

                        // The URL settings of the alias's own portal are read here for its
                        // ChosenPortalAliases, which the unlicensed branch below uses.
                        UrlMaster.Entities.FriendlyUrlSettings settings = UrlMaster.UrlMasterController.GetCurrentSettings(false, true, portalId);

                        UrlMaster.Entities.ChosenPortalAliasCol chCol = settings.ChosenPortalAliases;

                        // Aliases of the same portal share one list, created the first time that
                        // portal ID appears.
                        if (this._portalAliases.ContainsKey(portalId))
                        {
                            portalAliases = this._portalAliases[portalId];
                        }
                        else
                        {
                            portalAliases = new List<string>();
                            this._portalAliases.Add(portalId, portalAliases);
                        }

                        string debugData = "";

                        // Each alias is checked in its own try block, so a failure adds a "Licence
                        // Error" row with warning.gif and the exception message instead of ending
                        // the loop.
                        try
                        {

                            LicenseController.LicenceStatusEnum tmpLicenced = this.CheckIfDomainLicensed(hostGuid, info.HTTPAlias, moduleName, friendlyName, modulePath, out url, out message, out trackingUrl, out debugData);

                            string strPortalData = info.HTTPAlias + "|";
                            switch (tmpLicenced)
                            {
                                case LicenseController.LicenceStatusEnum.Licensed:
                                    {
                                        // Produces "alias|Licenced|lic.gif|debug text".
                                        strPortalData += "Licenced|lic.gif|" + debugData;
                                        break;
                                    }
                                case LicenseController.LicenceStatusEnum.EnterpriseLicence:
                                    {
                                        strPortalData += "Licenced - Enterprise|lic.gif|" + debugData;
                                        break;
                                    }
                                // For any status other than Licensed or EnterpriseLicence, the
                                // alias is marked "Redirected Domain" with redirect.gif when a
                                // chosen-alias collection exists and ContainsAlias(-1, alias) is
                                // false. Otherwise the row becomes "alias|debug text|unlic.gif",
                                // so the debug text shows as the status.
                                default:
                                    {

                                        // Process aliases
                                        bool redirected = false;
                                        if ((chCol != null) && (chCol.ContainsAlias(-1, info.HTTPAlias) == false))
                                        {
                                            redirected = true;
                                            strPortalData += "Redirected Domain|redirect.gif|Licence Not Required";
                                        }
                                        if (redirected == false)
                                        {
                                            strPortalData += debugData + "|unlic.gif";
                                        }

                                        break;
                                    }

                            }

                            portalAliases.Add(strPortalData);
                        }
                        catch (Exception ex)
                        {
                            string strPortalData = info.HTTPAlias + "|Licence Error|warning.gif|" + ex.Message;
                            portalAliases.Add(strPortalData);
                        }
                    }

                    // Bound only after _portalAliases is complete, because each portal row reads
                    // it in PortalToScreen.
                    this.rptPortals.DataSource = portals;
                    this.rptPortals.DataBind();

                    LicenceInfo licenceInfo = LicenseController.GetLicenceInfo(data);

                    // When no licence info is returned, the detail rows keep the visibility set in
                    // the markup.
                    if (licenceInfo != null)
                    {

                        this.trContactEmail.Visible = true;
                        this.trCustomerName.Visible = true;
                        this.trProductVersion.Visible = true;
                        this.trProductName.Visible = true;

                        this.lblContactEmail.Text = licenceInfo.ContactEmail;
                        this.lblCustomerName.Text = licenceInfo.CustomerName;
                        this.lblProductName.Text = licenceInfo.ProductName;
                        // The suffix is appended for every host status except WrongProduct; the
                        // version suffix below follows the same rule with WrongProductVersion.
                        if (licenced != LicenseController.LicenceStatusEnum.WrongProduct)
                        {
                            this.lblProductName.Text += " (Product OK)";
                        }
                        this.lblProductVersion.Text = licenceInfo.ProductVersion;
                        if (licenced != LicenseController.LicenceStatusEnum.WrongProductVersion)
                        {
                            this.lblProductVersion.Text += " (Product Version OK)";
                        }
                        if (licenceInfo.IsTimedTrial)
                        {

                            // The expired row is shown only for an expired timed trial, with the
                            // localised "True".
                            if (licenceInfo.IsExpired)
                            {
                                this.trIsExpired.Visible = true;
                                this.lblIsExpired.Text = this._true;
                            }
                            else
                            {
                                this.trIsExpired.Visible = false;
                            }

                            this.trExpiryDate.Visible = true;
                            string @s_days = "";
                            if (!licenceInfo.IsExpired)
                            {
                                // Days counts whole days left, truncated. For example, 36 hours to
                                // expiry gives 1 and "( 1 Day Remaining )", and 10 hours gives "(
                                // 0 Days Remaining )".
                                int days = ((TimeSpan)(licenceInfo.ExpiryDate - DateTime.Now)).Days;

                                if (days == 1)
                                {
                                    @s_days = " ( 1 " + @_day + " " + @s_remaining + " )";
                                }
                                else
                                {
                                    @s_days = " ( " + days.ToString() + " " + @_days + " " + @s_remaining + " )";
                                }
                            }
                            this.lblExpiryDate.Text = licenceInfo.ExpiryDate.ToShortDateString() + @s_days;
                        }
                        else
                        {
                            this.trExpiryDate.Visible = false;
                            this.trIsExpired.Visible = false;
                        }

                        if (licenceInfo.IsTrial)
                        {
                            this.trIsTrial.Visible = true;
                            this.lblIsTrial.Text = this._true;
                        }
                        else
                        {
                            this.trIsTrial.Visible = false;
                        }

                        // Any non-empty HostGuid in the licence shows "Host"; otherwise it shows
                        // "Domain".
                        if (licenceInfo.HostGuid != "")
                        {
                            this.lblLicenceType.Text = "Host";
                        }
                        else
                        {
                            this.lblLicenceType.Text = "Domain";
                        }

                    }
                }

                // This also covers the missing-file case found above: every detail row, including
                // the licence type row, is hidden.
                if (errorText != null)
                {
                    this.trExpiryDate.Visible = false;
                    this.trContactEmail.Visible = false;
                    this.trCustomerName.Visible = false;
                    this.trProductVersion.Visible = false;
                    this.trProductName.Visible = false;
                    this.trIsTrial.Visible = false;
                    this.trLicenceType.Visible = false;
                    this.trIsExpired.Visible = false;

                    lblStatus.Text = errorText;
                }

            }
            catch (Exception ex)
            {
                // Any exception here hides the same detail rows and shows the exception message in
                // red in the status label.
                this.trExpiryDate.Visible = false;
                this.trContactEmail.Visible = false;
                this.trCustomerName.Visible = false;
                this.trProductVersion.Visible = false;
                this.trProductName.Visible = false;
                this.trIsTrial.Visible = false;
                this.trLicenceType.Visible = false;
                this.trIsExpired.Visible = false;

                this.lblStatus.Text = ex.Message;
                this.lblStatus.Style.Add("color", "red");
            }
        }

        /// <summary>
        /// Reads this module instance by ModuleId and TabId, then its desktop module definition.
        /// The folder name serves both as the product name in licence checks and as the stem of the
        /// uploaded file's name.
        /// </summary>
        private void GetModuleNames(out string moduleName, out string friendlyName)
        {
            DesktopModuleController dc = new DesktopModuleController();
            ModuleController mc = new ModuleController();

            ModuleInfo tm = mc.GetModule(this.ModuleId, this.TabId);
            DesktopModuleInfo dinfo = dc.GetDesktopModule(tm.DesktopModuleID);

            moduleName = dinfo.FolderName;
            friendlyName = dinfo.FriendlyName;
        }


        /// <summary>
        /// Looks the key up in this control's resource file and returns defaultValue only when the
        /// lookup gives null.
        /// </summary>
        private string GetResourceString(string resourceKey, string defaultValue)
        {
            string @s = DotNetNuke.Services.Localization.Localization.GetString(resourceKey, this.LocalResourceFile);
            if (@s == null)
            {
                @s = defaultValue;
            }
            return @s;
        }

        # endregion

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
        protected HyperLink hlLicensingLink;
        protected FileUpload uplLicenseFile;
        protected Button btnUpload;
        protected HyperLink hlReturn;
        protected HyperLink hlDetails;
        protected HtmlGenericControl licenceLink;
        protected Repeater rptPortals;
        /// <summary>
        /// Null until LicenceToScreen fills it. It maps a portal ID to that portal's alias status
        /// strings.
        /// </summary>
        protected Dictionary<int, List<string>> _portalAliases = null;
        /// <summary>
        /// Localised words, set at the start of LicenceToScreen.
        /// </summary>
        protected string _true;
        protected string _false;
        protected string _days;
        protected string _day;
    }
}
