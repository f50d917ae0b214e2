// Stand-in for the DotNetNuke host: the field label control (text with help text).
namespace DotNetNuke.UI.UserControls
{
    using System.Web;
    using System.Web.UI;

    public class LabelControl : System.Web.UI.UserControl
    {
        public string Text { get; set; }
        public string HelpText { get; set; }
        public string ResourceKey { get; set; }
        public string ControlName { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<label title=\"" + HttpUtility.HtmlAttributeEncode(HelpText) + "\">" + HttpUtility.HtmlEncode(Text) + "</label>");
        }
    }
}
