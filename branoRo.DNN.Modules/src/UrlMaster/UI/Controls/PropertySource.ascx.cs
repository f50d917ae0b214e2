/*
 * Code-behind for a user control that shows an icon telling whether a setting's value comes from
 * the default, the host or the portal level. SetValue picks the image file and a localized tooltip
 * from the source type. It then fills the propertySource element through a localizable HTML
 * template, after applying the CssClass kept in ViewState.
 */
namespace branoRo.DNN.Modules.UrlMaster.UI.Controls
{
    using System;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Entities;
    public class PropertySource : UserControl
    {
        protected HtmlGenericControl propertySource;

        [System.Diagnostics.DebuggerStepThrough]
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #region Custom Properties

        internal void SetValue(FriendlyUrlSettings.PropertySourceType sourceType, string imagesPath, string localResourceFile, bool allowPortalLevel)
        {
            // imagesPath must not be null. A missing trailing slash is added, so "/images" and
            // "/images/" both give "/images/portal.gif".
            string result = imagesPath;
            if (!result.EndsWith("/"))
                result += "/";

            // The default tooltip is kept for Default and for any type the switch does not handle.
            string tooltip = UIController.GetResourceString(localResourceFile, "PropertySourceDefault.Text", "Default value used.");
            string template = UIController.GetResourceString(localResourceFile, "PropertySourceImage.Html", "<img src='{0}' alt='{1}' />");

            string cssClass = this.CssClass;
            if (cssClass != "" && cssClass != null)
                propertySource.Attributes.Add("class", cssClass);

            switch (sourceType)
            {
                case FriendlyUrlSettings.PropertySourceType.Default:
                    // When portal-level values are not allowed, Default and Host use the -hd
                    // variant of their icon; Portal has only one icon.
                    if (allowPortalLevel)
                        result += "default.gif";
                    else
                        result += "default-hd.gif";
                    break;

                case FriendlyUrlSettings.PropertySourceType.Host:
                    tooltip = UIController.GetResourceString(localResourceFile, "PropertySourceHost.Text", "Installation wide [host] setting used.");
                    if (allowPortalLevel)
                        result += "host.gif";
                    else
                        result += "host-hd.gif";
                    break;

                case FriendlyUrlSettings.PropertySourceType.Portal:
                    tooltip = UIController.GetResourceString(localResourceFile, "PropertySourcePortal.Text", "Portal specific setting used.");
                    result += "portal.gif";
                    break;
            }

            // {0} receives the image path and {1} the tooltip; a type outside the switch leaves
            // only the folder path as the image source.
            this.propertySource.InnerHtml = string.Format(template, result, tooltip);
        }

        public string CssClass
        {
            get
            {
                // The ViewState key includes the control's ID, and a missing entry reads as an
                // empty string.
                object value = this.ViewState[ID + "_CssClass"];

                if (value != null)
                    return value.ToString();
                else
                    return "";
            }
            set
            {
                this.ViewState[ID + "_CssClass"] = value;
            }
        }

        #endregion
    }
}
