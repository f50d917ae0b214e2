/*
 * A page picker for one portal, built in code: a search box, a dropdown that shows one page of the
 * portal's pages, and four pager buttons. TabsToScreen stores the portal, page size and filters in
 * ViewState and binds the list. The pager and search buttons, and ReshowTabsForPostback, read
 * those values back and bind again through BindTabs, which asks TabSingleSelectController for one
 * page of tabs and records the current page and the page count. A changed choice in the list, or
 * SelectFirstRecord on a first request, raises OnSelectedIndexChanged with the chosen tab id.
 */
namespace branoRo.DNN.Modules.UrlMaster.UI.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Carries the page chosen in a TabSingleSelect.
    /// </summary>
    public class TabSelectEventArgs : EventArgs
    {
        public TabSelectEventArgs(int selectedTabId)
        {
            this.SelectedTabId = selectedTabId;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public int SelectedTabId { get; private set; }
    }

    /// <summary>
    /// Picks one page of a portal: a list of one page of the portal's pages (from
    /// TabSingleSelectController), a search box and first/prev/next/last buttons. The list's
    /// parameters are kept in ViewState so that ReshowTabsForPostback can show it again.
    /// </summary>
    public class TabSingleSelect : UserControl
    {
        public delegate void OnTabSelected(object sender, TabSelectEventArgs e);

        /// <summary>
        /// Raised by RaiseSelected, both for a changed choice in the list (seen at the next
        /// postback, at once when AutoPostBack is on) and for SelectFirstRecord.
        /// </summary>
        public event OnTabSelected OnSelectedIndexChanged;

        private DropDownList ddlTabs;
        /// <summary>
        /// Set by SelectFirstRecord while the list is still empty, so that BindTabs selects the
        /// first item once it has filled the list. Neither flag is kept in ViewState, so both last
        /// one request.
        /// </summary>
        private bool _selectFirstWhenShown;
        /// <summary>
        /// Makes sure the first item is chosen and announced at most once per request.
        /// </summary>
        private bool _firstSelected;
        private TextBox txtSearch;
        private Label lblPage;

        #region Properties
        /// <summary>
        /// The chosen page, -1 when none is.
        /// </summary>
        public int TabId
        {
            get
            {
                EnsureChildControls();
                int tabId;
                // The dropdown's values are tab ids; an empty list or a value that is not a number
                // gives -1.
                return int.TryParse(ddlTabs.SelectedValue, out tabId) ? tabId : -1;
            }
        }

        /// <summary>
        /// The client id of a hidden field that the chosen page's id is also written into.
        /// </summary>
        public string TabIdFieldId
        {
            get { return (string)ViewState["TabIdFieldId"]; }
            set { ViewState["TabIdFieldId"] = value; }
        }

        /// <summary>
        /// A missing ViewState entry gives the default; GetBool gives false when its entry is
        /// missing.
        /// </summary>
        private int GetInt(string key, int defaultValue)
        {
            object value = ViewState[key];
            return value == null ? defaultValue : (int)value;
        }

        private bool GetBool(string key)
        {
            object value = ViewState[key];
            return value != null && (bool)value;
        }
        #endregion

        #region Child controls
        /// <summary>
        /// The controls exist only after this has run, so every method calls EnsureChildControls
        /// before it touches ddlTabs, txtSearch or lblPage. The fixed IDs let posted values and
        /// events map back to the controls on postback.
        /// </summary>
        protected override void CreateChildControls()
        {
            txtSearch = new TextBox();
            txtSearch.ID = "txtSearch";
            Controls.Add(txtSearch);
            AddButton("search", "Search");
            Controls.Add(new LiteralControl("<br/>"));
            ddlTabs = new DropDownList();
            ddlTabs.ID = "ddlTabs";
            ddlTabs.SelectedIndexChanged += new EventHandler(ddlTabs_SelectedIndexChanged);
            Controls.Add(ddlTabs);
            Controls.Add(new LiteralControl("<br/>"));
            AddButton("first", "|<");
            AddButton("prev", "<");
            lblPage = new Label();
            lblPage.ID = "lblPage";
            Controls.Add(lblPage);
            AddButton("next", ">");
            AddButton("last", ">|");
        }

        private void AddButton(string pager, string text)
        {
            LinkButton button = new LinkButton();
            // The IDs are btnsearch, btnfirst and so on; CommandArgument carries the word that
            // Pager_Command switches on.
            button.ID = "btn" + pager;
            button.Text = text;
            button.CommandArgument = pager;
            button.Command += new CommandEventHandler(Pager_Command);
            Controls.Add(button);
            Controls.Add(new LiteralControl(" "));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            // AutoPostBack is set from ViewState at every PreRender, so the value given to
            // TabsToScreen lasts through postbacks.
            ddlTabs.AutoPostBack = GetBool("AutoPostBack");
            if (!string.IsNullOrEmpty(TabIdFieldId))
            {
                // The script copies the chosen tab id into the hidden field when that element
                // exists. Without AutoPostBack it ends with return true; with it, nothing follows
                // the copy, so the postback call that ASP.NET adds for AutoPostBack can come after
                // it.
                ddlTabs.Attributes["onchange"] = "var f=document.getElementById('" + TabIdFieldId + "');if(f){f.value=this.value;}" + (ddlTabs.AutoPostBack ? "" : "return true;");
            }
        }
        #endregion

        #region Methods the screens call
        /// <summary>
        /// Shows the page of the portal's pages that holds selTabId (or page pageNum), with the
        /// given filters, and keeps them for the postbacks.
        /// </summary>
        public void TabsToScreen(int portalId, string modulePath, string localResourceFile, int selTabId, int pageSize, bool showAdmin, bool showHost, bool showDeleted, bool showExpired, int pageNum, bool autoPostBack)
        {
            ViewState["PortalId"] = portalId;
            ViewState["PageSize"] = pageSize;
            ViewState["ShowAdmin"] = showAdmin;
            ViewState["ShowHost"] = showHost;
            ViewState["ShowDeleted"] = showDeleted;
            ViewState["ShowExpired"] = showExpired;
            ViewState["AutoPostBack"] = autoPostBack;
            // A new showing drops any earlier search, so the full list comes back.
            ViewState["Search"] = null;
            BindTabs(pageNum, selTabId);
        }

        /// <summary>
        /// Shows the list again after a postback, keeping the chosen page.
        /// </summary>
        public void ReshowTabsForPostback(string modulePath, string localResourceFile)
        {
            if (ViewState["PortalId"] != null)
            {
                // Binds the stored page again and keeps the current choice when it is still on
                // that page. Nothing happens until TabsToScreen has stored a PortalId.
                BindTabs(GetInt("Page", 1), TabId);
            }
        }

        /// <summary>
        /// On the first request of the page, chooses the first page of the list (as soon as the
        /// list is shown) and tells the listeners; a postback keeps the page that was chosen.
        /// </summary>
        public void SelectFirstRecord()
        {
            EnsureChildControls();
            if (Page != null && Page.IsPostBack)
            {
                return;
            }
            // An empty list means it has not been bound yet, so the choice waits for BindTabs.
            if (ddlTabs.Items.Count == 0)
            {
                _selectFirstWhenShown = true;
            }
            else if (!_firstSelected)
            {
                _firstSelected = true;
                // Index 0 is the first item of the page that is shown, which after a search is the
                // first match.
                ddlTabs.SelectedIndex = 0;
                RaiseSelected();
            }
        }
        #endregion

        #region Event handlers
        private void BindTabs(int pageNum, int selTabId)
        {
            EnsureChildControls();
            int numPages;
            bool found;
            int pageSize = GetInt("PageSize", 20);
            // selTabId is passed on to the controller; the found result is not read here.
            List<TabBasicInfo> tabs = TabSingleSelectController.GetTabs(GetInt("PortalId", 0), (string)ViewState["Search"], GetBool("ShowAdmin"), GetBool("ShowHost"), GetBool("ShowDeleted"), GetBool("ShowExpired"), pageNum, pageSize, out numPages, selTabId, out found);
            // The stored page is clamped: below 1 gives 1, above the page count gives the count.
            // For example, pageNum 7 with 5 pages stores 5; with 0 pages and pageNum 1 it stores 0
            // and the label reads " 0 / 0 ".
            ViewState["Page"] = pageNum < 1 ? 1 : Math.Min(pageNum, numPages);
            ViewState["NumPages"] = numPages;
            ddlTabs.Items.Clear();
            if (tabs != null)
            {
                foreach (TabBasicInfo tab in tabs)
                {
                    ddlTabs.Items.Add(new ListItem(tab.TabNameWithSpacer, tab.TabId.ToString()));
                }
            }
            // A tab is marked only when it is on the page shown. The -1 that the pager passes
            // matches no item, so the first item stays chosen after the list is refilled.
            ListItem selected = ddlTabs.Items.FindByValue(selTabId.ToString());
            if (selected != null)
            {
                ddlTabs.ClearSelection();
                selected.Selected = true;
            }
            lblPage.Text = " " + GetInt("Page", 1) + " / " + numPages + " ";
            // The flag is cleared before the call; if the list is still empty, SelectFirstRecord
            // sets it again for the next bind.
            if (_selectFirstWhenShown)
            {
                _selectFirstWhenShown = false;
                SelectFirstRecord();
            }
        }

        private void Pager_Command(object sender, CommandEventArgs e)
        {
            // On page 3 of 5, prev gives 2, next gives 4 and last gives 5; next on page 5 stays at
            // 5, and prev on page 1 stays at 1.
            int page = GetInt("Page", 1);
            int numPages = GetInt("NumPages", 1);
            switch ((string)e.CommandArgument)
            {
                case "first":
                    page = 1;
                    break;
                case "prev":
                    page = Math.Max(1, page - 1);
                    break;
                case "next":
                    page = Math.Min(numPages, page + 1);
                    break;
                case "last":
                    page = numPages;
                    break;
                case "search":
                    // Blank text clears the filter. The page goes back to 1 because the search
                    // changes the number of pages.
                    ViewState["Search"] = txtSearch.Text.Trim().Length > 0 ? txtSearch.Text.Trim() : null;
                    page = 1;
                    break;
            }
            // No tab is preselected, so the new page starts at its first item. Pager_Command
            // itself raises no OnSelectedIndexChanged, even though the choice changes.
            BindTabs(page, -1);
        }

        private void ddlTabs_SelectedIndexChanged(object sender, EventArgs e)
        {
            RaiseSelected();
        }

        private void RaiseSelected()
        {
            if (OnSelectedIndexChanged != null)
            {
                // TabId is read after the change, so listeners get the new choice, or -1 when the
                // list is empty.
                OnSelectedIndexChanged(this, new TabSelectEventArgs(TabId));
            }
        }
        #endregion
    }
}
