/*
 * User control that shows a "changes saved" notice. ShowSaveMessage makes the container, an OK
 * icon and a localised label visible. It also sets the icon's onload attribute to call the
 * client-side showErrorMessage with the container's client ID and the number of seconds. Page_Load
 * does nothing, so the notice appears only after ShowSaveMessage is called.
 */
using System;

namespace branoRo.DNN.Modules.UrlMaster.UI.Controls
{
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using DotNetNuke;

    public class SaveMessage : System.Web.UI.UserControl
    {

        # region Protected-Methods
        protected void Page_Load(object sender, System.EventArgs e)
        {
        }
        # endregion

        # region Public-Methods

        /// <summary>
        /// A trailing slash is added when missing, so "~/DesktopModules/UrlMaster" gives
        /// "~/DesktopModules/UrlMaster/images/ok.gif", which ResolveUrl turns into a client URL.
        /// "Changes Saved OK" is passed as the fallback text for the resource lookup.
        /// </summary>
        public void ShowSaveMessage(string modulePath, string localResourceFile, 
            string resourceName, int showSeconds)
        {
            this.saveMessage.Visible = true;
            if (!modulePath.EndsWith("/")) 
            {
                modulePath += "/";
            }
            this.imgSaveMessage.ImageUrl = this.ResolveUrl(modulePath + "images/ok.gif");

            this.imgSaveMessage.Attributes.Add("onload", 
                "showErrorMessage('" + this.saveMessage.ClientID + "'," + showSeconds.ToString() + ")");
            this.imgSaveMessage.Visible = true;
            this.lblSaveMessage.Text = 
                UIController.GetResourceString(localResourceFile, resourceName, "Changes Saved OK");
            this.lblSaveMessage.Visible = true;
        }
        #endregion

        # region Web Form Designer generated code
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

        }

        #endregion

        protected System.Web.UI.HtmlControls.HtmlGenericControl saveMessage;
        protected System.Web.UI.WebControls.Image imgSaveMessage;
        protected System.Web.UI.WebControls.Label lblSaveMessage;
    }
}
