/*
 * An admin page that shows the custom settings control of one URL provider, chosen by the name
 * query string value, and lets the user keep or save the edited values. During OnInit the provider
 * is looked up and its user control is loaded into pnlSettings, or a message label is shown
 * instead. On first display Page_Load fills that control from the provider. Apply Changes writes
 * the values into the provider, saves them through ConfigurationController and stashes the
 * provider in session; Return to Providers only updates and stashes before redirecting, and Cancel
 * just redirects.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using branoRo.DNN.Modules.UrlMaster.Entities;
using System.IO;

namespace branoRo.DNN.Modules.UrlMaster.UI
{
	public class ProviderSettings : PortalModuleBase
	{
		protected Panel pnlSettings;
		protected Control _Control;
		protected Button btnSave;
		protected Button btnReturn;
		protected Button btnCancel;
		/// <summary>
		/// Set only when a settings control was loaded; StoreSettings and SaveSettings do nothing
		/// while it is null.
		/// </summary>
		protected ModuleFriendlyUrlProvider _provider;

		#region Event Handlers

		protected void OnPreInit(EventArgs e)
		{
		}

		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e"></param>
		[System.Diagnostics.DebuggerStepThrough]
		protected override void OnInit(EventArgs e)
		{
			//	This call is required by the Web Form Designer.
			InitializeComponent();

			// pass control to the base class for processing
			base.OnInit(e);

			// load the control settings
			LoadProviderSettingsControl();

		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
			this.btnSave.Click += new EventHandler(this.btnSave_Click);
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.btnReturn.Click += new EventHandler(this.btnReturn_Click);
		}

		protected void Page_Load(System.Object sender, System.EventArgs e)
		{
			try
			{
				LocalizeControls();

				// Only on first display, so values posted back from the control are not
				// overwritten by the provider's stored ones.
				if (!IsPostBack && _provider != null)
				{
					// get the settings control
					IProviderSettings settingsControl = GetProviderSettingsControl();
					if (settingsControl != null)
					{
						settingsControl.LoadSettings(_provider);
					}
				}
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		protected void btnCancel_Click(System.Object sender, System.EventArgs e)
		{
			ReturnToModule();
		}
		protected void btnSave_Click(System.Object sender, System.EventArgs e)
		{
			SaveSettings();
		}
		protected void btnReturn_Click(System.Object sender, System.EventArgs e)
		{
			StoreSettings();
			ReturnToModule();
		}

		#endregion

		#region Private Methods

		protected void LocalizeControls()
		{
			btnCancel.Text = UIController.GetResourceString(base.LocalResourceFile, "Cancel.Text", "Cancel and Return");
			btnReturn.Text = UIController.GetResourceString(base.LocalResourceFile, "Return.Text", "Return to Providers");
			btnSave.Text = UIController.GetResourceString(base.LocalResourceFile, "ApplyChange.Text", "Apply Changes");
		}

		protected void ReturnToModule()
		{
			// NavigateURL with no arguments gives the current page's URL, and the fragment is
			// added to its end.
			String strURL = DotNetNuke.Common.Globals.NavigateURL();
			strURL += "#moduleProvidersTab";
			Response.Redirect(strURL);
		}
		/// <summary>
		/// Runs on every request, postbacks included, because a dynamically added control must be
		/// rebuilt before posted data is loaded for its values to reach it.
		/// </summary>
		protected void LoadProviderSettingsControl()
		{
			try
			{
				bool Successful = false;

				ModuleFriendlyUrlProvider provider = GetCurrentProvider();
				if (provider != null)
				{
					string SettingsControlSrc = provider.SettingsControlSrc;
					if (SettingsControlSrc != null && SettingsControlSrc != "")
					{
						_Control = UIController.LoadControl<Control>(this.Page, SettingsControlSrc);
						IProviderSettings ctlSettings = _Control as IProviderSettings;
						if (ctlSettings != null)
						{
							ctlSettings.PortalId = PortalId;

							// An ID built from the path stays the same on each request; for
							// example Settings.ascx becomes Settings, and
							// My.Provider.Settings.ascx becomes My-Provider-Settings.
							_Control.ID = Path.GetFileNameWithoutExtension(SettingsControlSrc).Replace('.', '-');

							pnlSettings.Controls.Add(_Control);
							Successful = true;
							_provider = provider;
						}
					}
				}

				if (!Successful)
				{
					// show no settings message
					Label lblMessage = new Label();
					lblMessage.ID = "lblMessage";
					lblMessage.CssClass = "Normal";
					lblMessage.Text = UIController.GetResourceString(base.LocalResourceFile, "NoControl.Text", "This provider does not have any available custom settings"); 
					pnlSettings.Controls.Add(lblMessage);
				}
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}
		protected void StoreSettings()
		{
			// Unlike SaveSettings, nothing is written through ConfigurationController here; the
			// changed provider goes only to the session stash.
			IProviderSettings settingsControl = GetProviderSettingsControl();

			if (settingsControl != null && _provider != null)
			{

				settingsControl.UpdateSettings(_provider);

                UIController.StashModuleProvider(_provider, PortalId, Session);
			}

		}

		protected void SaveSettings()
		{
			IProviderSettings settingsControl = GetProviderSettingsControl();

			if (settingsControl != null && _provider!=null)
			{

				settingsControl.UpdateSettings(_provider);

				ConfigurationController cc = new ConfigurationController();
                cc.SaveChanges(_provider, PortalId);

                UIController.StashModuleProvider(_provider, PortalId, Session);
			}

		}

		/// <summary>
		/// Finds the first panel child implementing IProviderSettings; the result is null when the
		/// no-settings label was added instead.
		/// </summary>
		private Entities.IProviderSettings GetProviderSettingsControl()
		{
			IProviderSettings _settingsControl = null;

			for (int i = 0; i < this.pnlSettings.Controls.Count; i++)
			{
				if (pnlSettings.Controls[i] is IProviderSettings)
				{

					GetCurrentProvider();

					_settingsControl = (IProviderSettings)pnlSettings.Controls[i];
					break;
				}
			}

			return _settingsControl;
		}

		/// <summary>
		/// This should return the provider that is passed in via Querystring
		/// </summary>
		/// <returns></returns>
		private ModuleFriendlyUrlProvider GetCurrentProvider()
		{
			ModuleFriendlyUrlProvider provider = null;

			// The provider is matched by this query string value, ignoring case; a missing value
			// or no match gives null.
			string name = Request.QueryString["name"];

			if (name != null)
			{

				ModuleFriendlyUrlProviderCol providers = UIController.GetModuleProvidersForUI(PortalId, Session, false);

				if (providers != null)
				{
					foreach (ModuleFriendlyUrlProvider item in providers)
					{
						if (string.Compare(item.Name, name, true) == 0)
						{
							// we found our provider
							provider = item;
							break;
						}
					}
				}
			}

			return provider;
		}

		#endregion
	}
}
