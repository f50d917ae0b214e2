/*
 * Reads friendly-URL provider settings from the web application's configuration.
 * GetFriendlyUrlProviderSettings picks a provider from the configuration section. It then reads
 * web.config directly as XML to find that provider's portals/portal child nodes, and builds a
 * FriendlyUrlSettingsCol from the provider and those nodes. The web.config path comes from
 * HttpContext.Current, so calls need a current HTTP request.
 */
using System.Web;
using System.Xml;
using System.Web.Configuration;
using System.Web.Hosting;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework.Providers;
using branoRo.DNN.Modules.UrlMaster.Entities;


namespace branoRo.DNN.Modules.UrlMaster
{
    // ReSharper disable InconsistentNaming
    internal class FriendlyUrlProviderConfiguration
    {
        public static void GetFriendlyUrlProviderSettings(string providerName, bool urlMasterSettingsOnly, out FriendlyUrlSettingsCol settingsCol)
        {
            var sectionPath = "dotnetnuke/" + providerName;
            settingsCol = null;

            var section = (ProviderConfiguration)WebConfigurationManager.GetWebApplicationSection(sectionPath);
            var provider = "branoRo.UrlMaster";
            // This flag reflects the default provider even when branoRo.UrlMaster's own settings
            // are being read.
            var usingUrlMaster = section.DefaultProvider == "branoRo.UrlMaster";

            // If urlMasterSettingsOnly is false, the default provider's settings are read instead.
            if (!urlMasterSettingsOnly)
            {
                provider = section.DefaultProvider;
            }

            var settings = (Provider)section.Providers[provider];
            var settingsNodes = GetPortalSettingsNodes(sectionPath, provider);
            // settingsCol stays null when web.config is missing or has no matching providers or
            // add node. An add node with no portal children gives an empty list, so a collection
            // is still built.
            if (settingsNodes != null)
            {
                settingsCol = new FriendlyUrlSettingsCol(settings, settingsNodes, usingUrlMaster);
            }
        }

        internal static XmlNodeList GetPortalSettingsNodes()
        {
            var sectionPath = "dotnetnuke/friendlyUrl";
            var provider = "branoRo.UrlMaster";

            return GetPortalSettingsNodes(sectionPath, provider);
        }

        internal static XmlNodeList GetPortalSettingsNodes(string providerPath, string providerToUse)
        {
            XmlNodeList selectNodes = null;

            var webconfigXml = new XmlDocument();
            webconfigXml.XmlResolver = null;
            var webconfigPath = HttpContext.Current.Request.PhysicalApplicationPath + "web.config";
            if (System.IO.File.Exists(webconfigPath))
            {
                // FileShare.Read lets other readers open web.config while it is being loaded.
                var webFileStream = new System.IO.FileStream(webconfigPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                webconfigXml.Load(webFileStream);
                webFileStream.Close();
                webFileStream.Dispose();

                var path = "//configuration/" + providerPath + "/providers";
                var sNode = webconfigXml.SelectSingleNode(path);
                if (sNode != null)
                {
                    // The provider name is placed unescaped inside the XPath string literal.
                    var xNode = sNode.SelectSingleNode("add[@name='" + providerToUse + "']");
                    if (xNode != null)
                    {
                        selectNodes = xNode.SelectNodes("portals/portal");
                    }
                }
            }

            return selectNodes;
        }
    }
    // ReSharper restore InconsistentNaming
}
