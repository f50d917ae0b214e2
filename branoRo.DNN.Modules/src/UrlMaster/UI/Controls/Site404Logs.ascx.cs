/*
 * Shows the portal's 404 log entries in a Repeater, filtered by an optional date range and split
 * into pages. The query string values pg, fd and td decide what is shown. On every load the
 * control parses them, asks UrlMasterController.GetSite404Logs for one page, binds the Repeater,
 * and fills each row and the footer in the ItemDataBound handler. The Refresh button does not
 * rebind in place. It reads the date boxes and redirects to a URL carrying fd and td, so the next
 * load applies the filter. Localized column headers are cached in fields before binding because
 * the row handler reads them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using branoRo.DNN.Modules.UrlMaster.Entities;
using DotNetNuke.UI.WebControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;

namespace branoRo.DNN.Modules.UrlMaster.UI.Controls
{
    public class Site404Logs : PortalModuleBase
    {
        protected Repeater rptSiteLogs;
        protected Label lblMessages;
        protected Label lblFromDate;
        protected Label lblToDate;
        protected TextBox txtFromDate;
        protected TextBox txtToDate;
        protected HyperLink cmdCalendarFrom;
        protected HyperLink cmdCalendarTo;
        protected Button btnRefresh;
        protected HyperLink hlReturn;
        /// <summary>
        /// Created by ParseCurrentValues and passed by ref to GetSite404Logs. It is then read for
        /// the total row count and by the footer paging.
        /// </summary>
        private branoRo.DNN.Modules.UrlMaster.Entities.PagingInfo _paging;
        private DateTime _fromDate;
        private DateTime _toDate;
        /// <summary>
        /// These header strings are filled in SiteLogsToScreen before DataBind. SiteLogToScreen
        /// uses them for every row, so they must be set first.
        /// </summary>
        private string _orignalUrlHdr;
        private string _tabNameHdr;
        private string _httpAliasHdr;
        private string _userAgentHdr;
        private string _hostAddressHdr;

        /// <summary>
        /// InitializeComponent attaches the Load, ItemDataBound and Click handlers before
        /// base.OnInit runs.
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
            rptSiteLogs.ItemDataBound += new RepeaterItemEventHandler(rptSiteLogs_ItemDataBound);
            btnRefresh.Click += new EventHandler(btnRefresh_Click);
        }

        #region API Callback

        /// <summary>
        /// On a postback Page_Load runs before this Click handler, so the list is bound once with
        /// the old query values before the redirect.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ReloadWithDates();
        }

        /// <summary>
        /// Fires for every header, item, separator and footer. SiteLogToScreen acts only on the
        /// types it handles.
        /// </summary>
        protected void rptSiteLogs_ItemDataBound(Object sender, RepeaterItemEventArgs e)
        {
            SiteLogToScreen(e.Item);
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Page_Load runs when the control is loaded
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // jQuery is injected before the script that is registered on the next line.
                branoRo.DNN.Modules.UrlMaster.UIController.InjectjQueryLibary(this.Page, false, false);

                Page.ClientScript.RegisterClientScriptInclude("site404Logs.js", ModulePath + "js/site404Logs.js");
                LocalizeControls();
                SiteLogsToScreen();

            }
            catch (Exception exc) //Module failed to load
            {
                // Any failure while loading is handed to DotNetNuke's module-load exception
                // handling and is not rethrown.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        #endregion

        #region UI Routines
        private void LocalizeControls()
        {
            hlReturn.Text = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "hlReturn.Text", "Return to Portal Urls");
            // Links to the current tab with no extra parameters.
            hlReturn.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(TabId);
            cmdCalendarFrom.Text = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "CalendarFrom.Text", "Calendar");
            // InvokePopupCal returns a script URL that opens a calendar popup bound to the given
            // text box.
            cmdCalendarFrom.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtFromDate);
            cmdCalendarTo.Text = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "CalendarTo.Text", "Calendar");
            cmdCalendarTo.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtToDate);
        }


        private void ParseCurrentValues(out branoRo.DNN.Modules.UrlMaster.Entities.PagingInfo paging, out DateTime startDateTime, out DateTime endDateTime)
        {
            // The page size comes from the module setting "PageSize" and defaults to 40.
            int pageSize = branoRo.DNN.Modules.UrlMaster.UIController.GetSettingInt(this, "PageSize", 40);

            string s = Request.QueryString["pg"];
            int pg;
            // A missing or non-numeric pg, such as "pg=abc", gives page 1.
            if (!int.TryParse(s, out pg))
            {
                pg = 1;
            }
            paging = new branoRo.DNN.Modules.UrlMaster.Entities.PagingInfo(pg, pageSize);


            string sFd = Request.QueryString["fd"];
            string sTd = Request.QueryString["td"];
            DateTime DefaultLow, DefaultHigh;
            // These sentinel bounds stand for "no filter" in the later comparisons. A missing or
            // unparsable fd or td falls back to them, which covers the whole range.
            DefaultLow = DateTime.Parse("2000-01-01");
            DefaultHigh = DateTime.Parse("9999-12-31");

            if (!DateTime.TryParse(sFd, out startDateTime))
            {
                startDateTime = DefaultLow;
            }
            if (!DateTime.TryParse(sTd, out endDateTime))
            {
                endDateTime = DefaultHigh;

            }
        }

        private void SiteLogsToScreen()
        {
            ParseCurrentValues(out _paging, out _fromDate, out _toDate);
            DateTime DefaultLow, DefaultHigh;
            DefaultLow = DateTime.Parse("2000-01-01");
            DefaultHigh = DateTime.Parse("9999-12-31");

            // The boxes are filled only on the first request, so a postback keeps what the user
            // typed. A sentinel date leaves its box empty.
            if (!(IsPostBack))
            {
                if (_fromDate > DefaultLow )
                {
                    txtFromDate.Text = _fromDate.ToShortDateString();
                }
                if (_toDate < DefaultHigh)
                {
                    txtToDate.Text = _toDate.ToShortDateString();
                }
            }

            lblFromDate.Text = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "FromDate.Text", "From Date");
            lblToDate.Text = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "ToDate.Text", "To Date");
            btnRefresh.Text = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "Refresh.Text", "Go");

            _hostAddressHdr = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "HostAddress.Text", "IP Address");
            _httpAliasHdr = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "HttpAlias.Text", "Http Alias");
            _tabNameHdr = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "TabName.Text", "Tab Name");
            _userAgentHdr = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "UserAgent.Text", "User Agent");
            _orignalUrlHdr = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "OriginalUrl.Text", "Original Url");


            // The page info goes in by ref so the controller can set TotalRows, which the message
            // and the footer read.
            branoRo.DNN.Modules.UrlMaster.Entities.Site404LogInfoCol col = branoRo.DNN.Modules.UrlMaster.UrlMasterController.GetSite404Logs(this.PortalId, _fromDate, _toDate, ref _paging);

            // With no entries the Repeater is not bound, so no footer or paging is rendered.
            if (col.Count > 0)
            {
                rptSiteLogs.DataSource = col;
                rptSiteLogs.DataBind();

                // Shows the total count across all pages, not the number of rows on this page.
                lblMessages.Text = string.Format(branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "RecordsFound.Text", "{0} 404 Log Entries found"), _paging.TotalRows);
            }
            else
            {
                lblMessages.Text = branoRo.DNN.Modules.UrlMaster.UIController.GetResourceString(LocalResourceFile, "NoRecords.Text", "There were no 404 Log entries found.");
            }


        }

        /// <summary>
        /// Item and AlternatingItem rows are filled from a Site404LogInfo. The footer gets paging
        /// HTML, and every other item type is left as it is.
        /// </summary>
        private void SiteLogToScreen(RepeaterItem item)
        {
            switch (item.ItemType)
            {
                case ListItemType.Item:
                case ListItemType.AlternatingItem:
                    Label lblRequestDateTime = (Label)item.FindControl("lblRequestDateTime");
                    Label lblHttpAlias = (Label)item.FindControl("lblHttpAlias");
                    Label lblTabName = (Label)item.FindControl("lblTabName");
                    Label lblUrl = (Label)item.FindControl("lblUrl");
                    Label lblOriginalUrl = (Label)item.FindControl("lblOriginalUrl");
                    Label lblUserAgent = (Label)item.FindControl("lblUserAgent");
                    Label lblHostAddress = (Label)item.FindControl("lblHostAddress");
                    Label lblHostName = (Label)item.FindControl("lblHostName");
                    Label lblSecondRowHeader = (Label)item.FindControl("lblSecondRowHeader");
                    Label lblReferer = (Label)item.FindControl("lblReferer");

                    branoRo.DNN.Modules.UrlMaster.Entities.Site404LogInfo site404z = (branoRo.DNN.Modules.UrlMaster.Entities.Site404LogInfo)item.DataItem;
                    lblRequestDateTime.Text = site404z.RequestDateTime.ToShortDateString() + " " + site404z.RequestDateTime.ToLongTimeString();
                    // The alias, tab name and original URL get a bold header div only when they
                    // are non-empty. Data values are HTML-encoded, while the header text from
                    // resources is inserted as it is.
                    if (site404z.HttpAlias != "")
                    {
                        lblHttpAlias.Text = "<div class='NormalBold'>" + _httpAliasHdr + "</div>" + HttpUtility.HtmlEncode(site404z.HttpAlias);
                    }
                    if (site404z.TabName != "")
                    {
                        lblTabName.Text = "<div class='NormalBold'>" + _tabNameHdr + "</div>" + HttpUtility.HtmlEncode(site404z.TabName);
                    }
                    lblUrl.Text = HttpUtility.HtmlEncode(site404z.Url);
                    if (site404z.OriginalUrl != "")
                    {
                        lblOriginalUrl.Text = "<div class='NormalBold'>" + _orignalUrlHdr + "</div>" + HttpUtility.HtmlEncode(site404z.OriginalUrl);
                    }
                    lblUserAgent.Text = HttpUtility.HtmlEncode(site404z.UserAgent);
                    lblHostAddress.Text = HttpUtility.HtmlEncode(site404z.HostAddress);
                    lblHostName.Text = HttpUtility.HtmlEncode(site404z.HostName);
                    lblReferer.Text = HttpUtility.HtmlEncode(site404z.Referer);

                    lblSecondRowHeader.Text = _hostAddressHdr + "<br />" + _userAgentHdr + "<br />";

                    break;
                case ListItemType.Footer:
                    Label lblPaging;

                    // Paging HTML is written only when page info exists. It carries the current
                    // dates so that page links keep the filter.
                    if (_paging != null)
                    {
                        lblPaging = (Label)item.FindControl("lblPaging");
                        lblPaging.Text = branoRo.DNN.Modules.UrlMaster.UIController.GetPagingHtml(this, _paging, LocalResourceFile, "Site404Log", _fromDate, _toDate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a URL from the date boxes and redirects to it, so the filter is applied on the
        /// next load. A box that is empty or unparsable falls back to its sentinel, and that
        /// parameter is then left out. The URL has no pg, so the filtered list opens at page 1.
        /// </summary>
        private void ReloadWithDates()
        {
            try
            {
                // Sets _paging from the query string. The two dates are replaced from the boxes
                // just below.
                ParseCurrentValues(out _paging, out _fromDate, out _toDate);

                DateTime DefaultLow, DefaultHigh;
                DefaultLow = DateTime.Parse("2000-01-01");
                DefaultHigh = DateTime.Parse("9999-12-31");

                if (!(DateTime.TryParse(txtFromDate.Text, out _fromDate)))
                {
                    _fromDate = DefaultLow;
                }

                if (!(DateTime.TryParse(txtToDate.Text, out _toDate)))
                {
                    _toDate = DefaultHigh;
                }

                string url;
                // NavigateURL takes alternating names and values; for example "mid", the module
                // id, "fd" and the from date, when only the From box is filled.
                List<string> param = new List<string>();
                param.Add("mid");
                param.Add(this.ModuleId.ToString());

                if (_fromDate > DefaultLow )
                {
                    param.Add("fd");
                    // The fixed yyyy-MM-dd form does not depend on the culture used to display the
                    // dates.
                    param.Add(_fromDate.ToString("yyyy-MM-dd"));
                }

                if (_toDate < DefaultHigh)
                {
                    param.Add("td");
                    param.Add(_toDate.ToString("yyyy-MM-dd"));
                }

                // "Site404Log" is the control key, so the redirect comes back to this view with
                // the new parameters.
                url = DotNetNuke.Common.Globals.NavigateURL(this.TabId, "Site404Log", param.ToArray());

                Response.Redirect(url);

            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }

        }

        #endregion

    }
}
