using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Url.FriendlyUrl;
using branoRo.DNN.Modules.UrlMaster.Entities;
using branoRo.UrlMaster.Services.UrlRewrite;

namespace branoRo.DNN.Modules.UrlMaster
{
    /// <summary>
    /// The friendly url provider that web.config's friendlyUrl section names: DNN's page links
    /// (NavigateURL) are made by UrlMasterController.
    /// </summary>
    public class DNNFriendlyUrlProvider : FriendlyUrlProvider
    {
        public override string FriendlyUrl(TabInfo tab, string path)
        {
            return FriendlyUrl(tab, path, "Default.aspx", PortalController.GetCurrentPortalSettings());
        }

        public override string FriendlyUrl(TabInfo tab, string path, string pageName)
        {
            return FriendlyUrl(tab, path, pageName, PortalController.GetCurrentPortalSettings());
        }

        public override string FriendlyUrl(TabInfo tab, string path, string pageName, PortalSettings settings)
        {
            return FriendlyUrl(tab, path, pageName, settings.PortalAlias.HTTPAlias);
        }

        public override string FriendlyUrl(TabInfo tab, string path, string pageName, string portalAlias)
        {
            List<string> messages;
            // the settings of the alias's portal, which the rewriter reads this url back with
            PortalAliasInfo alias = RewriteController.GetAliasForUrl(portalAlias);
            FriendlyUrlSettings settings = UrlMasterController.GetCurrentSettings(false, true, alias == null ? tab.PortalID : alias.PortalID);
            return UrlMasterController.GetImprovedFriendlyUrl(tab, path.StartsWith("~/") ? path.Substring(2) : path, pageName, portalAlias, false, settings, out messages);
        }
    }
}
