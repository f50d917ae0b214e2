using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using branoRo.DNN.Modules.Licensing;
using branoRo.DNN.Modules.UrlMaster.Entities;
using branoRo.UrlMaster.Services.UrlRewrite;

namespace branoRo.DNN.Modules.UrlMaster
{
    /// <summary>
    /// What the admin screens, the rewriter module and the friendly url provider call: url
    /// generation and rewriting, the settings, the pages with their custom urls and redirects
    /// (kept in the session while they are edited), user profile actions, the 404 log and the
    /// licence check.
    /// </summary>
    public class UrlMasterController
    {
        private const string TabsSessionKey = "urlMasterTabs:{0}";
        private const string UserActionSessionKey = "urlMasterUserAction:{0}";
        private const string ModuleProvidersCacheKey = "um_ModuleProviders_{0}";
        private static readonly Dictionary<string, object> noSession = new Dictionary<string, object>();

        #region Settings
        /// <summary>
        /// The settings of the branoRo.UrlMaster provider in web.config for the portal (-1: the
        /// base settings); a portal without settings of its own gets the base values when
        /// createIfNoPortal is set.
        /// </summary>
        public static FriendlyUrlSettings GetCurrentSettings(bool forceReload, bool createIfNoPortal, int portalId)
        {
            FriendlyUrlSettingsCol col;
            FriendlyUrlProviderConfiguration.GetFriendlyUrlProviderSettings("friendlyUrl", true, out col);
            if (col == null)
            {
                return null;
            }
            return portalId < 0 ? col.BaseSettings : col.GetFriendlyUrlSettings(portalId, createIfNoPortal);
        }

        /// <summary>
        /// The module providers of web.config for the portal, kept until the application restarts
        /// (which a change of web.config does).
        /// </summary>
        public static ModuleFriendlyUrlProviderCol GetModuleProviders(int portalId)
        {
            string key = string.Format(ModuleProvidersCacheKey, portalId);
            ModuleFriendlyUrlProviderCol providers = DataCache.GetCache<ModuleFriendlyUrlProviderCol>(key);
            if (providers == null)
            {
                providers = ConfigurationController.GetModuleProviders(portalId);
                DataCache.SetCache(key, providers);
            }
            return providers;
        }
        #endregion

        #region Friendly urls and rewriting
        public static string GetImprovedFriendlyUrl(TabInfo tab, string path, string pageName, string httpAlias, bool ignoreCustomRedirects)
        {
            List<string> messages;
            return GetImprovedFriendlyUrl(tab, path, pageName, httpAlias, ignoreCustomRedirects, GetCurrentSettings(false, true, tab.PortalID), out messages);
        }

        /// <summary>
        /// The friendly url of the page path (for example "Default.aspx?TabId=42&amp;EntryId=7")
        /// on the alias, with the messages of the module providers.
        /// </summary>
        public static string GetImprovedFriendlyUrl(TabInfo tab, string path, string pageName, string httpAlias, bool ignoreCustomRedirects, FriendlyUrlSettings settings, out List<string> messages)
        {
            messages = new List<string>();
            if (!(tab is TabInfoEx))
            {
                tab = DataProvider.Instance().GetTab(tab.TabID) ?? new TabInfoEx(tab);
            }
            return FriendlyUrlController.FriendlyUrl(tab, path, pageName, httpAlias, ignoreCustomRedirects, settings, GetModuleProviders(tab.PortalID), messages);
        }

        /// <summary>
        /// Works out what the request is for, as the rewriter would, without answering it.
        /// </summary>
        public static void ProcessTestRequest(string httpMethod, Uri requestUri, UrlAction result, NameValueCollection queryString, FriendlyUrlSettings settings, out List<string> messages)
        {
            messages = new List<string>();
            try
            {
                RewriteController.ProcessRequest(requestUri, result, queryString, settings, messages);
                // a form is posted back to the url it came from, so posts are never redirected
                if (string.Equals(httpMethod, "POST", StringComparison.OrdinalIgnoreCase) && result.FinalUrl != null && result.Action != UrlAction.ActionType.Output404)
                {
                    result.Action = UrlAction.ActionType.Continue;
                }
            }
            catch (Exception ex)
            {
                result.Ex = ex;
                result.Action = UrlAction.ActionType.Output500;
            }
        }

        /// <summary>
        /// Drops the cached url index of the portal (-1: of every portal), so that it is built
        /// again on the next request.
        /// </summary>
        public static void RebuildCustomUrlDict(string reason, int portalId)
        {
            RewriteController.ClearUrlIndex(portalId);
        }
        #endregion

        #region Pages being edited
        private static IDictionary<string, object> SessionItems
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null || context.Session == null)
                {
                    return noSession;
                }
                Dictionary<string, object> items = (Dictionary<string, object>)context.Session["urlMasterItems"];
                if (items == null)
                {
                    items = new Dictionary<string, object>();
                    context.Session["urlMasterItems"] = items;
                }
                return items;
            }
        }

        /// <summary>
        /// The portal's pages that are being edited (empty when none are).
        /// </summary>
        public static Dictionary<int, TabInfoEx> GetTabs(int portalId)
        {
            string key = string.Format(TabsSessionKey, portalId);
            object tabs;
            if (!SessionItems.TryGetValue(key, out tabs))
            {
                tabs = new Dictionary<int, TabInfoEx>();
                SessionItems[key] = tabs;
            }
            return (Dictionary<int, TabInfoEx>)tabs;
        }

        public static void StashTabs(Dictionary<int, TabInfoEx> tabs, int portalId)
        {
            SessionItems[string.Format(TabsSessionKey, portalId)] = tabs;
        }

        public static void FlushTabs(int portalId)
        {
            SessionItems.Remove(string.Format(TabsSessionKey, portalId));
        }

        /// <summary>
        /// Drops the pages being edited of every portal and the url indexes.
        /// </summary>
        public static void FlushTabs()
        {
            foreach (string key in new List<string>(SessionItems.Keys))
            {
                if (key.StartsWith("urlMasterTabs:"))
                {
                    SessionItems.Remove(key);
                }
            }
            RewriteController.ClearUrlIndex(-1);
        }

        /// <summary>
        /// The page with its custom urls, redirects and alias skins, and its standard urls.
        /// </summary>
        public static TabInfoEx GetTab(int tabId, bool includeStandardUrls, PortalSettings portalSettings, FriendlyUrlSettings settings)
        {
            TabInfoEx tab = DataProvider.Instance().GetTab(tabId);
            if (tab != null && includeStandardUrls)
            {
                RebuildStandardUrls(tab, portalSettings, settings);
                RecheckRedirectsForTab(tab, null, settings);
            }
            return tab;
        }

        /// <summary>
        /// Writes the custom urls, redirects and alias skins of the pages.
        /// </summary>
        public static void Save(Dictionary<int, TabInfoEx> tabs)
        {
            foreach (TabInfoEx tab in tabs.Values)
            {
                DataProvider.Instance().Save(tab.TabRedirects);
                DataProvider.Instance().Save(tab.AliasSkins);
            }
        }

        /// <summary>
        /// Replaces the page's standard (generated, fixed) urls with those of the current settings.
        /// </summary>
        public static void RebuildStandardUrls(TabInfoEx tab, PortalSettings portalSettings, FriendlyUrlSettings settings)
        {
            foreach (TabRedirectInfo redirect in new List<TabRedirectInfo>(FixedUrls(tab)))
            {
                tab.TabRedirects.Remove(redirect.Key);
            }
            TabRedirectInfo standard = new TabRedirectInfo(tab.TabRedirects);
            standard.SeqNum = tab.TabRedirects.GetNextAvailableSeqNum(false);
            standard.TabId = tab.TabID;
            standard.FixedUrl = true;
            standard.Url = FriendlyUrlController.StandardPagePath(tab, settings) + (settings.PageExtensionUsageValue == PageExtensionUsageTypes.Never ? "" : settings.PageExtension);
            standard.HttpStatus = "200";
            standard.CultureCode = tab.CultureCode;
            tab.TabRedirects.Add(standard);
        }

        /// <summary>
        /// Keeps one url per culture that shows the page (status 200): the custom url given by the
        /// key, else the first custom url with 200, else the standard url; the others with 200 are
        /// made permanent redirects.
        /// </summary>
        public static void RecheckRedirectsForTab(TabInfoEx tab, string tabUrlKey, FriendlyUrlSettings settings)
        {
            if (tab == null)
            {
                return;
            }
            Dictionary<string, TabRedirectInfo> shown = new Dictionary<string, TabRedirectInfo>();
            if (tabUrlKey != null && tab.TabRedirects.Contains(tabUrlKey))
            {
                TabRedirectInfo chosen = tab.TabRedirects[tabUrlKey];
                if (chosen.HttpStatus == "200" && !chosen.MarkedDelete)
                {
                    shown[chosen.CultureCode ?? ""] = chosen;
                }
            }
            foreach (TabRedirectInfo redirect in tab.TabRedirects)
            {
                if (!redirect.FixedUrl && !redirect.MarkedDelete && redirect.HttpStatus == "200" && !shown.ContainsKey(redirect.CultureCode ?? ""))
                {
                    shown[redirect.CultureCode ?? ""] = redirect;
                }
            }
            foreach (TabRedirectInfo redirect in tab.TabRedirects)
            {
                if (redirect.MarkedDelete || shown.ContainsValue(redirect))
                {
                    continue;
                }
                if (redirect.FixedUrl)
                {
                    redirect.HttpStatus = shown.ContainsKey(redirect.CultureCode ?? "") || (tab.PermanentRedirect && shown.Count > 0) ? "301" : "200";
                }
                else if (redirect.HttpStatus == "200")
                {
                    redirect.HttpStatus = "301";
                }
            }
        }

        private static List<TabRedirectInfo> FixedUrls(TabInfoEx tab)
        {
            List<TabRedirectInfo> fixedUrls = new List<TabRedirectInfo>();
            foreach (TabRedirectInfo redirect in tab.TabRedirects)
            {
                if (redirect.FixedUrl)
                {
                    fixedUrls.Add(redirect);
                }
            }
            return fixedUrls;
        }
        #endregion

        #region User profile actions
        /// <summary>
        /// The portal's user profile action being edited, else the saved one, else null.
        /// </summary>
        public static UserProfileAction GetUserProfileAction(int portalId)
        {
            object action;
            if (SessionItems.TryGetValue(string.Format(UserActionSessionKey, portalId), out action))
            {
                return (UserProfileAction)action;
            }
            foreach (UserProfileAction saved in DataProvider.Instance().GetUserProfileActions(portalId).Values)
            {
                return saved;
            }
            return null;
        }

        /// <summary>
        /// Keeps the action being edited; null (no action chosen and none saved) keeps nothing.
        /// </summary>
        public static void StashUserAction(UserProfileAction action)
        {
            if (action != null)
            {
                SessionItems[string.Format(UserActionSessionKey, action.PortalId)] = action;
            }
        }

        public static void FlushUserProfileActions()
        {
            foreach (string key in new List<string>(SessionItems.Keys))
            {
                if (key.StartsWith("urlMasterUserAction:"))
                {
                    SessionItems.Remove(key);
                }
            }
        }

        public static void Save(UserProfileAction action)
        {
            DataProvider.Instance().Save(action);
        }
        #endregion

        #region 404 log, licence and host pages
        public static Site404LogInfoCol GetSite404Logs(int portalId, DateTime startDateTime, DateTime endDateTime, ref PagingInfo paging)
        {
            return DataProvider.Instance().GetSite404LogsForPortal(portalId, startDateTime, endDateTime, ref paging);
        }

        /// <summary>
        /// Whether a licence file allows the site at this url; without one the rewriter runs as a
        /// demo.
        /// </summary>
        public static bool IsLicenced(Uri requestUri)
        {
            string licencePath = Globals.ApplicationMapPath + "\\DesktopModules\\branoRo.UrlMaster\\";
            LicenceData data = new LicenceData("branoRo.UrlMaster", "branoRo Url Master", requestUri, licencePath, "");
            return LicenseController.LicenceOk(LicenseController.IsLicensed(data));
        }

        /// <summary>
        /// Whether pages' output is filtered to make their links friendly (postProcessFriendlyUrls).
        /// </summary>
        public static bool IsUsingHttpFilter(FriendlyUrlSettings settings)
        {
            return settings != null && settings.PostProcessFriendlyUrls.Length > 0;
        }

        /// <summary>
        /// Http compression needs a licence and no output filter.
        /// </summary>
        public static bool WillAllowCompression(Uri requestUri, FriendlyUrlSettings settings)
        {
            return IsLicenced(requestUri) && !IsUsingHttpFilter(settings);
        }

        /// <summary>
        /// The url of the host's Module Definitions page, or of this page when there is none.
        /// </summary>
        public static string GetModuleDefinitionsUrl(int portalId, int moduleId, int tabId, out bool isDnn6)
        {
            isDnn6 = false;
            TabInfo definitions = new TabController().GetTabByName("Module Definitions", -1);
            return Globals.NavigateURL(definitions == null ? tabId : definitions.TabID);
        }
        #endregion
    }
}
