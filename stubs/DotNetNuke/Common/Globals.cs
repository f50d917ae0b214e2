// Stand-in for the DotNetNuke host: application paths, host settings and page links.
namespace DotNetNuke.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Hosting;
    using DotNetNuke.Entities.Host;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Framework.Providers;
    using DotNetNuke.Services.Url.FriendlyUrl;

    public class Globals
    {
        /// <summary>
        /// The physical folder of the site, without a trailing separator.
        /// </summary>
        public static string ApplicationMapPath
        {
            get { return (HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/', '\\'); }
        }

        public static string ApplicationPath
        {
            get { return HostingEnvironment.ApplicationVirtualPath == "/" ? "" : (HostingEnvironment.ApplicationVirtualPath ?? ""); }
        }

        /// <summary>
        /// The host's folder, as an application-relative url ending in "/".
        /// </summary>
        public static string HostPath
        {
            get { return ApplicationPath + "/Portals/_default/"; }
        }

        /// <summary>
        /// The host settings (HostSettings table), read once per application and kept.
        /// </summary>
        public static Hashtable HostSettings
        {
            get { return HostSettingsController.GetHostSettings(); }
        }

        /// <summary>
        /// The settings of the portal that the current request is for.
        /// </summary>
        public static PortalSettings GetPortalSettings()
        {
            return PortalController.GetCurrentPortalSettings();
        }

        /// <summary>
        /// The settings of the host portal (HostPortalId host setting).
        /// </summary>
        public static PortalSettings GetHostPortalSettings()
        {
            int hostPortalId;
            int.TryParse((string)HostSettings["HostPortalId"], out hostPortalId);
            return new PortalSettings(-1, PortalAliasController.GetFirstAliasForPortal(hostPortalId));
        }

        #region NavigateURL
        public static string NavigateURL()
        {
            return NavigateURL(GetPortalSettings().ActiveTab.TabID, "");
        }

        public static string NavigateURL(int tabID)
        {
            return NavigateURL(tabID, "");
        }

        public static string NavigateURL(string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(GetPortalSettings().ActiveTab.TabID, controlKey, additionalParameters);
        }

        public static string NavigateURL(int tabID, string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(tabID, GetPortalSettings(), controlKey, additionalParameters);
        }

        public static string NavigateURL(int tabID, PortalSettings settings, string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(tabID, false, settings, controlKey, null, additionalParameters);
        }

        /// <summary>
        /// Builds "~/Default.aspx?tabid=N[&amp;ctl=key][&amp;language=xx][&amp;name=value...]" and
        /// hands it to the friendly url provider that web.config's friendlyUrl section names. The
        /// additional parameters are "name=value" strings or, as some callers pass them, names and
        /// values in turn.
        /// </summary>
        public static string NavigateURL(int tabID, bool isSuperTab, PortalSettings settings, string controlKey, string language, params string[] additionalParameters)
        {
            string url = "~/Default.aspx?tabid=" + tabID;
            if (!string.IsNullOrEmpty(controlKey))
            {
                url += "&ctl=" + controlKey;
            }
            if (!string.IsNullOrEmpty(language))
            {
                url += "&language=" + language;
            }
            if (additionalParameters != null)
            {
                for (int i = 0; i < additionalParameters.Length; i++)
                {
                    string parameter = additionalParameters[i];
                    if (string.IsNullOrEmpty(parameter))
                    {
                        continue;
                    }
                    if (parameter.Contains("="))
                    {
                        url += "&" + parameter;
                    }
                    else if (i + 1 < additionalParameters.Length)
                    {
                        url += "&" + parameter + "=" + additionalParameters[++i];
                    }
                }
            }
            TabInfo tab = new TabController().GetTab(tabID, settings == null ? -1 : settings.PortalId, false);
            FriendlyUrlProvider provider = FriendlyUrlProvider.Instance();
            if (provider != null && tab != null)
            {
                return settings == null ? provider.FriendlyUrl(tab, url) : provider.FriendlyUrl(tab, url, "Default.aspx", settings);
            }
            return VirtualPathUtility.ToAbsolute(url.Substring(0, url.IndexOf('?'))) + url.Substring(url.IndexOf('?'));
        }
        #endregion
    }
}
