/*
 * Edits the settings of a Catalook friendly-URL provider object through a DNN user control. The
 * host calls LoadSettings to fill the controls from the provider and UpdateSettings to copy the
 * controls back into it. Both methods act only when the provider's runtime type is exactly
 * CatalookModuleProvider. On the first request, LoadSettings fills the drop-down lists before
 * selecting values in them. On postbacks, LocalizeControls is skipped and the lists come from view
 * state. PortalId must be set before the first LoadSettings call, because the page list is read
 * for that portal.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;


namespace branoRo.DNN.Modules.CatalookUrlProvider.UI
{
    using branoRo.DNN.Modules.UrlMaster;
    using branoRo.DNN.Modules.UrlMaster.Entities;
    using branoRo.DNN.Modules.CatalookUrlProvider;
    using branoRo.DNN.Modules.CatalookUrlProvider.Entities;

    /// <summary>
    /// UserControl for editing the settings of the Catalook Url Provider
    /// </summary>
    public class Settings : System.Web.UI.UserControl, IProviderSettings
    {

        #region controls
        protected System.Web.UI.WebControls.Label lblHeader;
        protected System.Web.UI.WebControls.TextBox txtStartingProductId;
        protected System.Web.UI.WebControls.DropDownList ddlNoDnnPagePathTab;
        protected System.Web.UI.WebControls.DropDownList ddlProductUrlSource;
        protected System.Web.UI.WebControls.DropDownList ddlCategoryUrlSource;
        protected System.Web.UI.WebControls.DropDownList ddlAdvCatUrlSource;
        protected System.Web.UI.WebControls.CheckBox chkHideListParm;
        protected System.Web.UI.WebControls.DropDownList ddlListParmToHide;
        protected System.Web.UI.WebControls.CheckBox chkHideCategoryForProducts;
        protected System.Web.UI.WebControls.Label lblSettings;
        protected System.Web.UI.WebControls.CheckBox chkProductIdInUrl;
        #endregion

        #region fields/properties
        /// <summary>
        /// Returns this instance, so the host can place the control itself on its page.
        /// </summary>
        public Control Control { get { return this; } }
        public string ControlPath { get { return this.TemplateSourceDirectory; } }
        public string ControlName { get { return "ProviderSettings"; } }
        /// <summary>
        /// Every Localization.GetString call in this control looks its keys up in this fixed
        /// resource path.
        /// </summary>
        public string LocalResourceFile { get { return "DesktopModules/branoRo.CatalookUrlProvider/App_LocalResources/Settings.ascx.resx"; } }

        /// <summary>
        /// Chooses whose pages fill ddlNoDnnPagePathTab; it stays 0 unless the host sets PortalId
        /// before LocalizeControls runs.
        /// </summary>
        private int _portalId;
        public int PortalId { get { return _portalId; } set { _portalId = value; } }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Wires Page_Load to the Load event before the base class raises the initialization.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //  Initialize the control.
            InitializeComponent();
            //  Call the base class's method.
            base.OnInit(e);
        }


        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #region ********** PAGE_LOAD VIEW / EDIT ********************************************

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
               // Asks ScriptController to add jQuery, cup.js, cup.css and the tabs stylesheet,
               // with paths built from this control's own folder.
               ScriptController.InjectjQueryLibary(this.Page, true, true);
               ScriptController.InjectJsLibrary(this.Page, "cup", this.ControlPath + "/js/cup.js", true, ScriptController.ScriptInjectOrder.e_Default);
               ScriptController.InjectCssReference(this.Page, "cup_css", this.ControlPath + "/cup.css", true, ScriptController.CssInjectOrder.f_Last);
               ScriptController.InjectjQueryTabsCss(this.Page, ControlPath + "/ui-tabs.css", null);
                 
            }
            catch (Exception exc)//Page Load
            {
                // Any failure while adding these references goes to DNN's module load exception
                // handling instead of propagating.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        #endregion
        #endregion

        #region private methods
        /// <summary>
        /// Fills the header text, the page list, the three URL source lists and the list parameter
        /// choices. If any step throws, the later steps are skipped and the exception is dropped,
        /// so the controls may be only partly filled.
        /// </summary>
        private void LocalizeControls()
        {
            try
            {
                lblHeader.Text = DotNetNuke.Services.Localization.Localization.GetString("Header.Text", this.LocalResourceFile);

                TabController _tc = new TabController();

                // Populate the drop down list
               
                 DotNetNuke.Entities.Tabs.TabCollection _tbs = _tc.GetTabsByPortal(_portalId);

                 // The page list is cleared first, so calling this again does not add its items
                 // twice.
                 ddlNoDnnPagePathTab.Items.Clear();
                string _noSelStr = DotNetNuke.Services.Localization.Localization.GetString("NoTabSelected.Text", this.LocalResourceFile);
                // The "-1" entry stands for no page; UpdateSettings stores it as 0 because it
                // keeps only positive numbers.
                ddlNoDnnPagePathTab.Items.Add(new ListItem(_noSelStr, "-1"));
                foreach (TabInfo info in _tbs.Values)
                {
                    // Super (host) pages are left out of the list.
                    if (!info.IsSuperTab)
                    {
                        ddlNoDnnPagePathTab.Items.Add(new ListItem(info.TabName, info.TabID.ToString()));
                    }
                }
               //  Add the dropdowns for the UrlSource lists
               {
                   // Each name of the UrlSource enum becomes an item, and the item's value is the
                   // name itself. LoadSettings and UpdateSettings match and store these names as
                   // strings on the provider.
                   List<string> _urlList = EnumConversion.ReturnEnumAsList(typeof(UrlSource));
                   BindDropDownList(_urlList, ddlAdvCatUrlSource);
                   BindDropDownList(_urlList, ddlCategoryUrlSource);
                   BindDropDownList(_urlList, ddlProductUrlSource);
                   ddlListParmToHide.Items.Clear();
                   // The item values are the numbers parsed by UpdateSettings; for example,
                   // choosing "List=1" stores ListParmToHide = 1.
                   ddlListParmToHide.Items.Add(new ListItem("List=0", "0"));
                   ddlListParmToHide.Items.Add(new ListItem("List=1", "1"));
               }

            }
            catch (Exception) { } ;//LocalizeControls 
        }
        /// <summary>
        /// Populates the controls with localized  resource values
        /// </summary>
        private void BindDropDownList(List<string> values, DropDownList ddlList)
        {
            // Shows the resource text for key name + ".Text", but keeps the raw name as the value.
            // A name with no resource entry, or an empty one, is shown as itself.
            foreach (string _urlSrc in values)
            {
                // Use the value stored in the resource file to display the list
                string _val = DotNetNuke.Services.Localization.Localization.GetString(_urlSrc + ".Text", this.LocalResourceFile);
                if (_val == null || _val == "")
                {
                    // if the value isn't set in the resource file then use the value
                    _val = _urlSrc;
                }

                ddlList.Items.Add(new ListItem(_val, _urlSrc));
            }
        }

        /// <summary>
        ///  Sets the Selected value of the dropdown list to the value in selValue
        /// </summary>
        /// <param name="ddlList"></param>
        /// <param name="selValue"></param>
        private void SetDropDownList(DropDownList ddlList, string selValue)
        {
            // Selects the item whose value matches, or else falls back to the first item. With an
            // empty list, the selection is left as it was. For example, a NoDnnPagePathTabId of 0
            // has no "0" item, so the "-1" no-page entry is selected.
            System.Web.UI.WebControls.ListItem _item = ddlList.Items.FindByValue(selValue);
            if (_item != null)
            {
                ddlList.SelectedValue = selValue;
                return;
            }
            
            if (ddlList.Items.Count > 0)
            {
                ddlList.SelectedIndex = 0;
            }
        }
        #endregion



        #region IProvider Settings Interface Methods

        public void LoadSettings(ModuleFriendlyUrlProvider provider)
        {
            //  Only Load once
          
                if (!IsPostBack)
                {
                    // The lists are built only on the first request, so they must exist here
                    // before SetDropDownList looks up values in them.
                    LocalizeControls();
                }
            
            //  Ensure that the settings are for the Catalook provider
            if (provider.GetType() == typeof(CatalookModuleProvider))
            {
                // The check compares exact types, so a subclass of CatalookModuleProvider is
                // ignored, and no control is changed.
                CatalookModuleProvider _prov = (CatalookModuleProvider)provider;

                string _pagePath = _prov.NoDnnPagePathTabId.ToString();
                // Next, a StartingProductId of 0 or less is shown as an empty text box rather than
                // as "0".
                SetDropDownList(ddlNoDnnPagePathTab, _pagePath);
                //  Starting Id for the Product list
                if (_prov.StartingProductId > 0)
                    txtStartingProductId.Text = _prov.StartingProductId.ToString();
                else
                    txtStartingProductId.Text = "";

                // Assign the Url sources
                SetDropDownList(ddlProductUrlSource, _prov.ProductUrlSource);
                // The stored strings must equal the UrlSource names used as item values; otherwise
                // the first source in the list is shown.
                SetDropDownList(ddlCategoryUrlSource, _prov.CategoryUrlSource);
                SetDropDownList(ddlAdvCatUrlSource, _prov.AdvCatUrlSource);
                // A ListParmToHide of -1, or any value other than 0 or 1, shows "List=0".
                SetDropDownList(ddlListParmToHide, _prov.ListParmToHide.ToString());
                chkHideCategoryForProducts.Checked = _prov.HideCategoryForProducts;
                chkHideListParm.Checked = _prov.HideListParm;
                chkProductIdInUrl.Checked = _prov.ProductIdInUrl;

            }
        }

        /// <summary>
        /// Only writes the control values into the provider object; saving that object is left to
        /// the caller.
        /// </summary>
        public void UpdateSettings(ModuleFriendlyUrlProvider provider)
        {
            //  Ensure that the settings are for the Catalook provider
            if (provider.GetType() == typeof(CatalookModuleProvider))
            {
                CatalookModuleProvider _prov = (CatalookModuleProvider)provider;
                //  Update the page path tab Id
                string _pagePath =ddlNoDnnPagePathTab.SelectedValue;
                // Resetting to 0 first means that the "-1" entry, an empty value or a non-numeric
                // value all end up as 0.
                _prov.NoDnnPagePathTabId = 0;
                int _nodnnpagepathtab;
                if (int.TryParse(_pagePath, out _nodnnpagepathtab) && _nodnnpagepathtab > 0)
                {
                    _prov.NoDnnPagePathTabId = _nodnnpagepathtab;
                }
                //  Starting Id for the Product list
                int _starting = 0;
                // As with the page, "abc", "" or "-5" give 0, while "120" gives 120.
                _prov.StartingProductId = 0;
                if (int.TryParse(this.txtStartingProductId.Text, out _starting) && _starting > 0)
                {
                    _prov.StartingProductId = _starting;
                }
                // Assign the Url sources
                _prov.ProductUrlSource = ddlProductUrlSource.SelectedValue;
                // Each URL source gets the selected enum name, which is an empty string if the
                // list has no items.
                _prov.CategoryUrlSource = ddlCategoryUrlSource.SelectedValue;
                _prov.AdvCatUrlSource = ddlAdvCatUrlSource.SelectedValue;

                _prov.HideListParm = chkHideListParm.Checked;
                _prov.HideCategoryForProducts = chkHideCategoryForProducts.Checked;
                _prov.ProductIdInUrl = chkProductIdInUrl.Checked;

                int _listParm=0;
                // A failed parse, such as the empty value of an unfilled list, stores -1; that
                // value later shows as "List=0" in LoadSettings.
                if (int.TryParse(ddlListParmToHide.SelectedValue, out _listParm))
                    _prov.ListParmToHide = _listParm;
                else
                    _prov.ListParmToHide = -1;

            }
        }
        #endregion


    }
}
