/*
 * Walks a user through removing the module in three steps: feedback or "no thanks", removing the
 * rewrite configuration, then following a link to uninstall the module definition. Each button
 * handler first does its own work, which is sending mail, setting the feedback flag or restoring
 * the standard rewrite types. It then calls StatusToScreen, which works out which steps are open
 * from two things: the view-state feedback flag and whether the configuration is still installed.
 * Captions are set only on the first visit, so they rely on view state to persist across
 * postbacks.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Controllers;


namespace branoRo.DNN.Modules.UrlMaster.UI.Controls
{
    /// <summary>
    /// Removal walkthrough: feedback or "no thanks" first, then removing the configuration, then
    /// uninstalling the module definition.
    /// </summary>
    public class Uninstall : PortalModuleBase
    {
        /// <summary>
        /// These fields are bound to the controls declared in the markup, and InitializeComponent
        /// subscribes to the three buttons among them.
        /// </summary>
        protected Label lblStatus;
        protected Label lblEmail;
        protected Label lblFeedback;
        protected HtmlTableRow trStepTwo;
        protected HtmlTableRow trStepThree;
        protected Button btnSendFeedback;
        protected Button btnNoThanks;
        protected TextBox txtFeedback;
        protected TextBox txtEmail;
        protected Button btnRemoveConfiguration;
        protected HyperLink hlModuleDefinition;
        protected Image imgRemoved;
        protected Label lblRemoved;
        protected Label lblFeedbackResult;
        protected HtmlGenericControl removedMsg;
        protected Label lblUninstallInstructions;
        protected RequiredFieldValidator errFeedback;

        #region Event Handlers
        

        /// <summary>
        /// Stored in view state, so it only lasts while this page is posted back. A missing or
        /// unparsable value reads as false.
        /// </summary>
        public bool GaveFeedback
        {
            get
            {
                // The key must match the one the setter writes; a mismatch would make the flag
                // always read false.
                object oGaveFeedback = ViewState["fedback"];
                bool bGaveFeedback = false;
                if (oGaveFeedback != null)
                {
                    // The setter stores a bool, whose ToString gives "True" or "False", so
                    // TryParse succeeds; any other content leaves the result false.
                    bool.TryParse(oGaveFeedback.ToString(), out bGaveFeedback);
                }
                return bGaveFeedback;
            }
            set { ViewState["fedback"] = value; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        #endregion Event Handlers

        #region Web Form Designer generated code
        /// <summary>
        /// Without these subscriptions the buttons post back but nothing reacts, and Page_Load
        /// never runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load); 
            btnNoThanks.Click += new EventHandler(btnNoThanks_Click);
            btnSendFeedback.Click += new EventHandler(btnSendFeedback_Click);
            btnRemoveConfiguration.Click += new EventHandler(btnRemoveConfiguration_Click);
        }
        #endregion
        #region Event Handlers
        
        private void btnRemoveConfiguration_Click(Object sender, EventArgs e)
        {
            try
            {
                ConfigurationController controller = new ConfigurationController();
                // Null settings with true removes the module's configuration and puts back the
                // standard rewrite module and provider types.
                controller.SaveChanges(null,
                    "DotNetNuke.HttpModules.UrlRewriteModule, DotNetNuke.HttpModules",
                    "DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules",
                    true);
                // StatusToScreen checks the installed state again, so if feedback was already
                // given, step three opens in this same response.
                StatusToScreen();
            }
            catch (Exception exc)
            {
                // Errors are handed to the platform's module error display rather than rethrown,
                // and the same applies in every handler below.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        private void btnSendFeedback_Click(Object sender, EventArgs e)
        {
            try
            {
                SendFeedback();
                // Set even when sending fails, because SendFeedback catches its own errors, so a
                // mail fault does not block removal.
                GaveFeedback = true;
                StatusToScreen();
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        private void btnNoThanks_Click(Object sender, EventArgs e)
        {
            try
            {
                // No mail is sent here, but the same flag as after sending is set, so both choices
                // open step two the same way.
                GaveFeedback = true;
                StatusToScreen();
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        protected void Page_Load(Object sender, EventArgs e)
        {
            try
            {
                // Only on a first visit; postback handlers call StatusToScreen themselves.
                if (!IsPostBack)
                {
                    // Captions must be set before StatusToScreen, because StatusToScreen may
                    // replace the link text for the newer definition screen; running them in the
                    // other order would put back the generic caption.
                    LocaliseControls();
                    StatusToScreen();
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        #endregion

        #region web methods
        private void LocaliseControls()
        {
            // Each lookup returns the given English text when the resource key is missing.
            hlModuleDefinition.Text = UIController.GetResourceString(LocalResourceFile, "ModuleDefinition.Text", "Module Definition Screen");
            btnRemoveConfiguration.Text = UIController.GetResourceString(LocalResourceFile, "RemoveConfiguration.Text", "Remove Url Master Configuration");
            btnNoThanks.Text = UIController.GetResourceString(LocalResourceFile, "NoThanks.Text", "No Thanks");
            btnSendFeedback.Text = UIController.GetResourceString(LocalResourceFile, "SendFeedback.Text", "Send Feedback");
            lblEmail.Text = UIController.GetResourceString(LocalResourceFile, "Email.Text", "Please provide an email address to respond to your feedback");
            lblFeedback.Text = UIController.GetResourceString(LocalResourceFile, "Feedback.Text", "Please provide us with some feedback on why you're uninstalling the module");
            errFeedback.ErrorMessage = UIController.GetResourceString(LocalResourceFile, "Feedback.Error", "Please enter your feedback in the box above");
            lblStatus.Text = UIController.GetResourceString(LocalResourceFile, "Uninstall.Text", "Uninstall Url Master");
            // These start hidden, and StatusToScreen or SendFeedback shows them when their state
            // applies.
            removedMsg.Visible = false;
            lblFeedbackResult.Visible = false;
            lblUninstallInstructions.Visible = false;
            
        }
        private void SendFeedback()
        {
            try
            {
                // The single recipient is wrapped in a list and then an array because SendEmail
                // takes a recipient array.
                System.Collections.Generic.List<string> alMails = new System.Collections.Generic.List<string>();
                alMails.Add("feedback@vendor.example");
                string[] toArr = alMails.ToArray();
                // A false return is turned into an exception, so a refused send ends in the same
                // catch as a thrown error.
                if (!EmailController.SendEmail(toArr, txtEmail.Text, LocalResourceFile, txtFeedback.Text))
                {
                    throw new InvalidOperationException("The feedback mail was not sent");
                }
                lblFeedbackResult.Text = UIController.GetResourceString(LocalResourceFile, "FeedbackOK.Text", "Thanks for your feedback");
            }
            catch (Exception exc)
            {
                // Failure is logged and shown to the user rather than thrown, so the flow can
                // carry on.
                Exceptions.LogException(exc);
                lblFeedbackResult.Text = UIController.GetResourceString(LocalResourceFile, "FeedbackNotOK.Text", "Looks like there was a problem - we didn't receive that feedback, maybe because your mail settings (SMTP server) aren't setup yet.  Please visit at <a href='http://www.vendor.example'>www.vendor.example</a> to give use your feedback");
            }
            finally
            {
                // In the finally block, so the result label shows after both success and failure.
                lblFeedbackResult.Visible = true;
            }
        }
        /// <summary>
        /// Step two unlocks after feedback. Step three unlocks only once the configuration is gone
        /// and feedback was given.
        /// </summary>
        private void StatusToScreen()
        {

            // Read from configuration on every call, so removal done in this request is already
            // seen.
            bool bIsInstalled = ConfigurationController.IsUrlMasterInstalled();
            bool bHasFeedback = GaveFeedback;

            // Step two is open exactly when feedback was given. For example, a first visit with no
            // feedback disables it.
            if (bHasFeedback)
            {
                trStepTwo.Disabled = false;
            }
            else
            {
                trStepTwo.Disabled = true;
            }
            // While the configuration is installed, step three stays disabled whatever the
            // feedback state; for example, feedback given but not yet removed opens step two only.
            if (bIsInstalled)
            {
                trStepThree.Disabled = true;
            }
            else
            {
                if (bHasFeedback)
                {
                    //enable the third button
                    lblRemoved.Text = UIController.GetResourceString(LocalResourceFile, "Removed.Text", "Url Master Configuration Removed");
                    imgRemoved.ImageUrl = UIController.GetResourceString(LocalResourceFile, "Removed.ImageUrl", "~/DesktopModules/branoRo.UrlMaster/images/lic.gif");
                    // Disabling the remove button stops the configuration from being restored a
                    // second time once it is gone.
                    btnRemoveConfiguration.Enabled = false;
                    removedMsg.Visible = true;
                    trStepThree.Disabled = false;

                    // Set by the call below through its out parameter; it is only read after that
                    // call.
                    bool bIs6;
                    // bIs6 picks the instruction and link text for the newer module definition
                    // screen.
                    hlModuleDefinition.NavigateUrl = UrlMasterController.GetModuleDefinitionsUrl(PortalId, ModuleId, TabId, out bIs6);

                    lblUninstallInstructions.Visible = true;
                    if (bIs6)
                    {
                        lblUninstallInstructions.Text = UIController.GetResourceString(LocalResourceFile, "UninstallInstructions6.Text", "On the Module Definition Screen, click on the 'Uninstall' link.  This will remove the module from this installation");
                        hlModuleDefinition.Text = UIController.GetResourceString(LocalResourceFile, "ModuleDefinition6.Text", "Uninstall Extension");
                    }
                    else
                    {
                        // On the older screen the link keeps the caption set by LocaliseControls,
                        // and only the instructions change.
                        lblUninstallInstructions.Text = UIController.GetResourceString(LocalResourceFile, "UninstallInstructions.Text", "On the Module Definition Screen, click on the 'Uninstall' link.  This will remove the module from this installation");
                    }

                }
                else
                {
                    // The configuration is already removed but no feedback was given, so the user
                    // is prompted to give feedback before going on.
                    trStepThree.Disabled = true;
                    lblFeedbackResult.Text = UIController.GetResourceString(LocalResourceFile, "NoFeedback.Text", "Please either send feedback or click 'no thanks' to proceed");
                    lblFeedbackResult.Visible = true;
                }
            }
        }

        #endregion

        
    }
}
