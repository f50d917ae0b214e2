/*
 * A settings user control for the friendly URL provider. The host calls LoadSettings to fill the
 * controls from a PropertyAgentModuleProvider and UpdateSettings to copy the edited values back
 * onto it. Both methods do nothing when the provider is any other type. On the first request the
 * page dropdown is built from the tabs of PortalId, so PortalId must be set before LoadSettings
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Exceptions;

namespace branoRo.PropertyAgent.ModuleFriendlyUrlProvider.UI
{
    using branoRo.DNN.Modules.UrlMaster;
    using branoRo.DNN.Modules.UrlMaster.Entities;
    using branoRo.PropertyAgent.ModuleFriendlyUrlProvider.Entities;

    /// <summary>
    /// UserControl for editing the settings of the Property Agent Url Provider
    /// </summary>
    public class Settings : System.Web.UI.UserControl, IProviderSettings
    {
        #region controls
        protected Label lblHeader;
        protected TextBox txtUrlPath;
        protected CheckBox chkRedirectUrls;
        protected TextBox txtStartingPropertyId;
        protected DropDownList ddlNoDnnPagePathTab;
        protected TextBox txtCustomFieldIds;
        protected TextBox txtPropertyTypeStyle;
        protected TextBox txtPropertyTypeSource;
        #endregion

        #region fields/properties
        public Control Control { get { return this; } }
        public string ControlPath { get { return this.TemplateSourceDirectory; } }
        public string ControlName { get { return "ProviderSettings"; } }
        /// <summary>
        /// Used by UIText as the resource file for every localized string in this control.
        /// </summary>
        public string LocalResourceFile { get { return "DesktopModules/branoRo.PropertyAgentFriendlyUrlProvider/App_LocalResources/Settings.ascx.resx"; } }

        /// <summary>
        /// Portal whose pages fill the dropdown; it stays 0 if never assigned.
        /// </summary>
        private int _portalId;
        public int PortalId { get { return _portalId; } set { _portalId = value; } }
        #endregion

        #region private methods
        private void LocalizeControls()
        {
            lblHeader.Text = UIText("Header.Text", "Property Agent Friendly Url Provider");
            // Clearing first keeps a rebuild from duplicating items; the "-1" entry at index 0 is
            // the fallback that LoadSettings selects when a saved tab id is not listed.
            ddlNoDnnPagePathTab.Items.Clear();
            ddlNoDnnPagePathTab.Items.Add(new ListItem(UIText("NoTabSelected.Text", "[None]"), "-1"));
            foreach (TabInfo info in new TabController().GetTabsByPortal(_portalId).Values)
            {
                // Tabs flagged IsSuperTab are left out, so only the portal's own pages can be
                // chosen.
                if (!info.IsSuperTab)
                {
                    ddlNoDnnPagePathTab.Items.Add(new ListItem(info.TabName, info.TabID.ToString()));
                }
            }
        }

        private string UIText(string key, string defaultValue)
        {
            // When the key has no localized string, GetString's null result gives way to the
            // supplied default text.
            return DotNetNuke.Services.Localization.Localization.GetString(key, this.LocalResourceFile) ?? defaultValue;
        }
        #endregion

        #region IProvider Settings Interface Methods
        /// <summary>
        /// The controls show the provider's current settings, as it writes them to web.config.
        /// </summary>
        public void LoadSettings(ModuleFriendlyUrlProvider provider)
        {
            // The list is built only on the first request; on postback the list rendered earlier
            // is kept.
            if (!IsPostBack)
            {
                LocalizeControls();
            }
            PropertyAgentModuleProvider paProvider = provider as PropertyAgentModuleProvider;
            if (paProvider != null)
            {
                Dictionary<string, string> settings = paProvider.GetProviderPortalSettings();
                string value;
                // A missing urlPath key shows an empty box, while the three keys read further down
                // use the indexer and must be present.
                txtUrlPath.Text = settings.TryGetValue("urlPath", out value) ? value : "";
                chkRedirectUrls.Checked = paProvider.RedirectUrls;
                // Zero or a negative id shows an empty box instead of the number.
                txtStartingPropertyId.Text = paProvider.StartingPropertyId > 0 ? paProvider.StartingPropertyId.ToString() : "";
                ListItem tab = ddlNoDnnPagePathTab.Items.FindByValue(paProvider.NoDnnPagePathTabId.ToString());
                // Example: a saved tab id of 57 that is not in the list selects index 0, "[None]".
                ddlNoDnnPagePathTab.SelectedIndex = tab == null ? 0 : ddlNoDnnPagePathTab.Items.IndexOf(tab);
                txtCustomFieldIds.Text = settings["customFieldIds"];
                txtPropertyTypeStyle.Text = settings["propertyTypeStyle"];
                txtPropertyTypeSource.Text = settings["propertyTypeSource"];
            }
        }

        public void UpdateSettings(ModuleFriendlyUrlProvider provider)
        {
            PropertyAgentModuleProvider paProvider = provider as PropertyAgentModuleProvider;
            if (paProvider != null)
            {
                paProvider.UrlPath = txtUrlPath.Text;
                paProvider.RedirectUrls = chkRedirectUrls.Checked;
                int number;
                // Empty or non-numeric text leaves the previous StartingPropertyId in place, so
                // clearing the box does not reset it to 0.
                if (int.TryParse(txtStartingPropertyId.Text, out number))
                {
                    paProvider.StartingPropertyId = number;
                }
                // Choosing "[None]" parses to -1, which is stored like any tab id.
                if (int.TryParse(ddlNoDnnPagePathTab.SelectedValue, out number))
                {
                    paProvider.NoDnnPagePathTabId = number;
                }
                string normalized;
                // Only the normalized string from the out parameter is kept; the returned table is
                // discarded.
                TabUrlOptions.GetHashTableFromSetting(txtCustomFieldIds.Text, out normalized);
                paProvider.CustomFieldIds = normalized;
                TabUrlOptions.GetHashTableFromSetting(txtPropertyTypeStyle.Text, out normalized);
                paProvider.PropertyTypeStyle = normalized;
                TabUrlOptions.GetHashTableFromSetting(txtPropertyTypeSource.Text, out normalized);
                paProvider.PropertyTypeSource = normalized;
            }
        }
        #endregion
    }
}
