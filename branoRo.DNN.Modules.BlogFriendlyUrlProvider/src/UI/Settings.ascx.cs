using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider.UI
{
	/// <summary>
	/// Settings module to store various blog provider paths.
	/// </summary>
	public class Settings : System.Web.UI.UserControl, branoRo.DNN.Modules.UrlMaster.Entities.IProviderSettings
	{
		private Int32 _portalId;

		#region Controls

		protected Label lblHeader;
		protected DropDownList ddlBlogTitle;
		protected DropDownList ddlBlogPostStyle;
		protected TextBox txtTagPath;
		protected TextBox txtPostPath;
		protected TextBox txtCatPath;
		protected TextBox txtDatePath;
		protected DropDownList ddlNoDnnPagePathTab;
		protected CheckBox chkReturn404ForMissingEntries;
		protected TextBox txtStartingEntryId;
		protected TextBox txtReplaceChars;
		protected CheckBox chkReplaceDoubleSpaces;

		#endregion //Controls

		#region Control Properties

		public System.Web.UI.Control Control
		{
			get { return this; }
		}

		public string ControlPath
		{
			get { return TemplateSourceDirectory; }
		}

		public string ControlName
		{
			get { return "ProviderSettings"; }
		}

		public String LocalResourceFile
		{
			get { return "DesktopModules/branoRo.BlogFriendlyUrlProvider/App_LocalResources/Settings.ascx.resx"; }
		}

		public Int32 PortalId
		{
			get { return _portalId; }
			set { _portalId = value; }
		}

		#endregion //Control Properties

		#region Control Methods

		protected override void OnInit(EventArgs e)
		{
			//CODEGEN: This call is required by the ASP.NET Web Form Designer.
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
		}

		#endregion //Control Methods

		#region Event Handlers

		/// <summary>
		/// Page_Load runs when this control is loaded.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
			}
			catch (Exception exc) //Module failed to load
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		/// <summary>
		/// Localize some of the controls as necessary.
		/// Added for Issue#16531 - Support globalized URL providers.
		/// </summary>
		private void LocalizeControls()
		{
			//Blog Title Options
      ddlBlogTitle.Items.Clear();
      foreach (BlogModuleProvider.BlogTitleOptions title in Enum.GetValues(typeof (BlogModuleProvider.BlogTitleOptions)))
      {
        // The value is the enum name so the Convert methods can read it back on save; the text
        // only swaps underscores for spaces.
        ddlBlogTitle.Items.Add(new ListItem(title.ToString().Replace("_", " "), title.ToString()));
      }

			//Default settings header
		  lblHeader.Text = Localization.GetString("Header.Text", LocalResourceFile);

			//Blog Post Style
			ddlBlogPostStyle.Items.Clear();
      foreach (BlogModuleProvider.BlogPostUrlOptions post in Enum.GetValues(typeof(BlogModuleProvider.BlogPostUrlOptions)))
		  {
        ddlBlogPostStyle.Items.Add(new ListItem(post.ToString().Replace("_", " "), post.ToString()));
		  }

			//No Page Path Tab - can be dynamic based on portal tabs.
			DotNetNuke.Entities.Tabs.TabController tabController = new DotNetNuke.Entities.Tabs.TabController();
			DotNetNuke.Entities.Tabs.TabCollection tabs = tabController.GetTabsByPortal(_portalId);

			ddlNoDnnPagePathTab.Items.Clear();
			string strNoTabSelected = Localization.GetString("NoTabSelected.Text", LocalResourceFile);
			// The "-1" entry goes in first, so index 0 always means no fallback page is chosen.
			ddlNoDnnPagePathTab.Items.Add(new ListItem(strNoTabSelected, "-1"));

			foreach (DotNetNuke.Entities.Tabs.TabInfo tab in tabs.Values)
			{
				// Super tabs are left out, so only this portal's own pages can be picked.
				if (!tab.IsSuperTab)
					ddlNoDnnPagePathTab.Items.Add(new ListItem(tab.TabName, tab.TabID.ToString()));
			}
		}

		#endregion //Event Handlers

		#region IProviderSettings Implementation

		public void LoadSettings(UrlMaster.ModuleFriendlyUrlProvider provider)
		{
			//If page is first load, populate the various tabs and dropdowns
			if (!IsPostBack)
				LocalizeControls();

			//Check the type of the provider and populate controls appropriately
			if (provider.GetType() == typeof(BlogModuleProvider))
			{
				//Load controls from the provider
        var blogProvider = (BlogModuleProvider)provider;
				txtTagPath.Text = blogProvider.TagPath;
				txtPostPath.Text = blogProvider.PostPath;
				txtCatPath.Text = blogProvider.CatPath;
				txtDatePath.Text = blogProvider.DatePath;

				ddlBlogTitle.SelectedValue = blogProvider.BlogTitle.ToString();
				ddlBlogPostStyle.SelectedValue = blogProvider.BlogPostUrlStyle.ToString();
				// Zero or negative means no starting number and shows as an empty box.
				if (blogProvider.StartingEntryId > 0)
					txtStartingEntryId.Text = blogProvider.StartingEntryId.ToString();
				else
					txtStartingEntryId.Text = "";

				// The provider stores 0 for no page, but the list uses "-1" for that entry, so 0
				// and any deleted tab's id both match nothing and leave the index at -1.
				string PagePathTabId = blogProvider.NoDnnPagePathTabId.ToString();
				ddlNoDnnPagePathTab.SelectedValue = PagePathTabId;
				if (ddlNoDnnPagePathTab.SelectedIndex == -1)
				{
					//No tab available for this portal, so index 0.
					//The page will likely error, but this can only happen if
					//this option is already chosen, and then the tab deleted.
					//However, setting the first tab will probably help avoid error,
					//and if the user re-saves the module settings it will even
					//correct the problem.
					ddlNoDnnPagePathTab.SelectedIndex = 0;

				}
				chkReturn404ForMissingEntries.Checked = blogProvider.Return404ForMissingEntries;

				//The following check added for Issue#13909 as this control is
				//on both the main settings page and the friendly URLs provider
				//settings page.
				UrlMaster.FriendlyUrlOptions furlSettings = new branoRo.DNN.Modules.UrlMaster.FriendlyUrlOptions();
				// Both panels share this control, so the replacement fields are filled only when
				// the options type has ReplaceChars; otherwise their rows are hidden.
				if (furlSettings.GetType().GetMember("ReplaceChars") != null)
				{
					txtReplaceChars.Text = blogProvider.ReplaceChars;
					chkReplaceDoubleSpaces.Checked = blogProvider.ReplaceDoubleSpaces;
				}
				else
				{
					//If we don't find the property we're using, hide the table rows
					// - prevents a compilation error for old versions that don't have it.
					HtmlTableRow tr = (HtmlTableRow)this.FindControl("trReplaceChars");
					// A layout without these rows returns null here, and nothing is hidden.
					if (tr != null) tr.Visible = false;

					tr = (HtmlTableRow)this.FindControl("trReplaceDoubleSpaces");
					if (tr != null) tr.Visible = false;
				}
			}
		}

		public void UpdateSettings(UrlMaster.ModuleFriendlyUrlProvider provider)
		{
			//Check the type of the provider and populate controls appropriately
			if (provider.GetType() == typeof(branoRo.DNN.Modules.BlogFriendlyUrlProvider.BlogModuleProvider))
			{
				//Load controls from the provider
        var blogProvider = (BlogModuleProvider)provider;
				blogProvider.TagPath = txtTagPath.Text;
				blogProvider.PostPath = txtPostPath.Text;
				blogProvider.DatePath = txtDatePath.Text;
				blogProvider.CatPath = txtCatPath.Text;
                
				blogProvider.BlogTitle = blogProvider.ConvertBlogTitleOptionsFromString(ddlBlogTitle.SelectedValue);
				blogProvider.BlogPostUrlStyle = blogProvider.ConvertUrlOptionsFromString(ddlBlogPostStyle.SelectedValue);

				//The following check added for Issue#13909 as this control is
				//on both the main settings page and the friendly URLs provider
				//settings page.
				UrlMaster.FriendlyUrlOptions furlSettings = new branoRo.DNN.Modules.UrlMaster.FriendlyUrlOptions();
				// Mirrors the check in LoadSettings, so the fields are written only when they were
				// shown.
				if (furlSettings.GetType().GetMember("ReplaceChars") != null)
				{
					blogProvider.ReplaceChars = txtReplaceChars.Text;
					blogProvider.ReplaceDoubleSpaces = chkReplaceDoubleSpaces.Checked;
				}

				string strStartingEntryId = txtStartingEntryId.Text;
				int startingEntryId = 0;
				// A non-numeric box fails the parse and leaves StartingEntryId at its current value;
				// an empty box resets it to none (0), as LoadSettings shows none.
				if (Int32.TryParse(strStartingEntryId, out startingEntryId))
					blogProvider.StartingEntryId = startingEntryId;
				else if (strStartingEntryId.Trim().Length == 0)
					blogProvider.StartingEntryId = 0;

				//Store No Page Path Tab ID
				string PagePathTabId = ddlNoDnnPagePathTab.SelectedValue;
				int noPagePathTabId;
				// Every list value is a number, so a failed parse only happens when nothing is
				// selected; the stored id then stays as it was.
				if (Int32.TryParse(PagePathTabId, out noPagePathTabId))
				{
					// Maps the "-1" list entry back to the provider's stored 0, the same value
					// LoadSettings reads as no page. For example, "-1" saves 0 and "57" saves 57.
					if (noPagePathTabId > 0)
						blogProvider.NoDnnPagePathTabId = noPagePathTabId;
					else
						blogProvider.NoDnnPagePathTabId = 0; //for -1
				}

				//Store default hit as a 404 error or not
				blogProvider.Return404ForMissingEntries = chkReturn404ForMissingEntries.Checked;
			}
		}

		#endregion //IProviderSettings Implementation
	}
}
