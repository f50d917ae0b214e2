/*
 * Turns page links into friendly urls and turns incoming friendly urls back into page requests.
 * FriendlyUrlController builds a page's path from its custom 200 url or from its own and its
 * parents' cleaned names. It then adds the query parameters as path segments, lets the module
 * providers of the page rewrite those segments, and appends the extension. RewriteController finds
 * the portal alias of a request and looks up the longest leading run of path segments in a
 * per-portal url index kept in DataCache. It then fills the UrlAction with a rewrite path, a
 * redirect, a 404 or a 500. The index is built with the same CustomPagePath and StandardPagePath
 * that FriendlyUrl uses, and redirect targets are built by calling FriendlyUrl. The cached index
 * is used until ClearUrlIndex removes it or the cache time runs out.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using branoRo.DNN.Modules.UrlMaster;
using branoRo.DNN.Modules.UrlMaster.Entities;

namespace branoRo.UrlMaster.Services.UrlRewrite
{
    /// <summary>
    /// One friendly path of a portal's url index: the page it leads to, and whether the page is
    /// shown there (200), redirected from there (301/302) or deleted.
    /// </summary>
    [Serializable()]
    internal class UrlIndexEntry
    {
        /// <summary>
        /// Page the path leads to; its TabID is taken when the index is built.
        /// </summary>
        internal int TabId;
        /// <summary>
        /// "200" for a custom url or for a standard path of a page without a custom url, "301" for
        /// the standard path of a page that has one, otherwise the redirect's own status text;
        /// ProcessPageMatch redirects only on "301" and "302".
        /// </summary>
        internal string HttpStatus;
        internal string CultureCode;
        /// <summary>
        /// Copied from the page when the index is built, so later deletions show only after the
        /// index is cleared or expires.
        /// </summary>
        internal bool IsDeleted;
    }

    /// <summary>
    /// Builds friendly urls for pages: the page's path from its name and its parents' names (or
    /// its custom url), the query string parameters as path segments, handed to the module
    /// providers of the page, and the page extension.
    /// </summary>
    internal static class FriendlyUrlController
    {
        /// <summary>
        /// Anchored and case-insensitive, so it matches a parameter named exactly "language" in any
        /// case, but not one such as "languageId".
        /// </summary>
        private static readonly Regex LanguageParameter = new Regex("^language$", RegexOptions.IgnoreCase);

        /// <summary>
        /// The options handed to the module providers, taken from the settings.
        /// </summary>
        internal static FriendlyUrlOptions GetOptions(FriendlyUrlSettings settings)
        {
            FriendlyUrlOptions options = new FriendlyUrlOptions();
            // An empty ReplaceSpaceWith falls back to "-" here only; CleanPageName uses the
            // setting as it stands, so there spaces are simply removed.
            options.PunctuationReplacement = settings.ReplaceSpaceWith.Length > 0 ? settings.ReplaceSpaceWith : "-";
            options.SpaceEncoding = settings.SpaceEncodingValue;
            // Fixed limit handed to the providers; nothing in this code enforces it on the urls it
            // builds.
            options.MaxUrlPathLength = 200;
            options.ConvertDiacriticChars = settings.AutoAsciiConvert;
            // Only Never hides the extension from providers; PageOnly still passes it on, although
            // FriendlyUrl may not append it.
            options.PageExtension = settings.PageExtensionUsageValue == PageExtensionUsageTypes.Never ? "" : settings.PageExtension;
            return options;
        }

        /// <summary>
        /// A page name as it stands in a url: the character replacements ("from,to;..."), accents
        /// taken off when asked, the characters of RegexMatch taken out, spaces replaced and, when
        /// asked, lower case.
        /// </summary>
        internal static string CleanPageName(string name, FriendlyUrlSettings settings)
        {
            string clean = name ?? "";
            // Pairs are separated by ';' and from/to by ','; pairs with another number of parts or
            // an empty "from" are skipped. The pairs run in order, so later pairs see earlier
            // output: "&,and;+,plus" turns "Q&A+" into "QandAplus".
            foreach (string pair in settings.ReplaceCharWithChar.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fromTo = pair.Split(',');
                if (fromTo.Length == 2 && fromTo[0].Length > 0)
                {
                    clean = clean.Replace(fromTo[0], fromTo[1]);
                }
            }
            if (settings.AutoAsciiConvert)
            {
                StringBuilder plain = new StringBuilder();
                // FormD splits "é" into "e" plus a combining accent of category NonSpacingMark,
                // which is dropped; FormC then recomposes what is left, so "Café" becomes "Cafe".
                // Letters with no decomposition stay as they are.
                foreach (char c in clean.Normalize(NormalizationForm.FormD))
                {
                    if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    {
                        plain.Append(c);
                    }
                }
                clean = plain.ToString().Normalize(NormalizationForm.FormC);
            }
            if (settings.RegexMatch.Length > 0)
            {
                // RegexMatch is a pattern for what to remove; every match is replaced with
                // nothing. It runs after the accent step, so it sees the plain letters.
                clean = Regex.Replace(clean, settings.RegexMatch, "");
            }
            // Trimming before the replacement keeps outer spaces from becoming separators: " About
            // Us " with "-" gives "About-Us". A space left behind by the removals above is also
            // trimmed here.
            clean = clean.Trim().Replace(" ", settings.ReplaceSpaceWith);
            if (settings.ForceLowerCase)
            {
                clean = clean.ToLowerInvariant();
            }
            return clean;
        }

        /// <summary>
        /// The page's path from the site root, without extension: its parents' names and its own,
        /// for example "About-Us/Team".
        /// </summary>
        internal static string StandardPagePath(TabInfo tab, FriendlyUrlSettings settings)
        {
            List<string> names = new List<string>();
            TabController tabController = new TabController();
            TabInfo current = tab;
            // Walks up the parent chain and puts each cleaned name in front, so page "Team" under
            // "About Us" gives ["About-Us", "Team"]. A ParentId of zero or less ends the walk, and
            // the cap of 50 levels ends it on a cycle of parents.
            for (int level = 0; current != null && level < 50; level++)
            {
                names.Insert(0, CleanPageName(current.TabName, settings));
                current = current.ParentId > 0 ? tabController.GetTab(current.ParentId) : null;
            }
            return string.Join("/", names.ToArray());
        }

        /// <summary>
        /// The custom url (status 200) that the page is shown under for the culture, or null.
        /// </summary>
        internal static string CustomPagePath(TabInfoEx tab, string cultureCode)
        {
            foreach (TabRedirectInfo redirect in tab.TabRedirects)
            {
                // The first redirect in TabRedirects order that passes wins. An empty CultureCode
                // fits any culture, so an earlier culture-neutral url beats a later one for the
                // exact culture. Fixed urls, ones marked for deletion, other statuses and empty
                // urls are skipped.
                if (!redirect.FixedUrl && !redirect.MarkedDelete && redirect.HttpStatus == "200" && !string.IsNullOrEmpty(redirect.Url)
                    && (string.IsNullOrEmpty(redirect.CultureCode) || string.Equals(redirect.CultureCode, cultureCode, StringComparison.OrdinalIgnoreCase)))
                {
                    // Outer slashes are trimmed so the url can be joined with "/" just like a
                    // standard path.
                    return redirect.Url.Trim('/');
                }
            }
            return null;
        }

        /// <summary>
        /// The module providers that run for the page: those of the page itself, then those of
        /// all pages of its portal (tab -1: only those); only active ones whose licence allows
        /// the url's domain; a refused licence adds its message.
        /// </summary>
        internal static List<ModuleFriendlyUrlProvider> ProvidersForTab(ModuleFriendlyUrlProviderCol providers, int tabId, int portalId, Uri requestUri, List<string> messages)
        {
            List<ModuleFriendlyUrlProvider> result = new List<ModuleFriendlyUrlProvider>();
            if (providers == null)
            {
                return result;
            }
            List<ModuleFriendlyUrlProvider> candidates = new List<ModuleFriendlyUrlProvider>();
            // Tab -1 skips the page-specific providers. Those of a page count only if they also
            // list the page's portal.
            if (tabId >= 0)
            {
                foreach (ModuleFriendlyUrlProvider provider in providers.FindByTabId(tabId))
                {
                    if (provider.PortalIds.Contains(portalId))
                    {
                        candidates.Add(provider);
                    }
                }
            }
            foreach (ModuleFriendlyUrlProvider provider in providers.FindByPortalId(portalId))
            {
                // Only portal providers set to run on all tabs are added, after the page's own,
                // which keeps the page's own first in the order.
                if (provider.AllTabs)
                {
                    candidates.Add(provider);
                }
            }
            foreach (ModuleFriendlyUrlProvider provider in candidates)
            {
                string messageHtml;
                string debugMessage;
                // A provider found both as the page's and as an all-tabs provider is checked and
                // added once.
                if (result.Contains(provider))
                {
                    continue;
                }
                if (provider.IsLicensed(requestUri, out messageHtml, out debugMessage))
                {
                    result.Add(provider);
                }
                else
                {
                    messages.Add(provider.FriendlyName + " is not used: its licence is refused for " + requestUri.Host);
                }
                // The provider's debug message is passed on whether or not the licence was
                // accepted.
                if (!string.IsNullOrEmpty(debugMessage))
                {
                    messages.Add(debugMessage);
                }
            }
            return result;
        }

        /// <summary>
        /// Whether the page is an admin or host page, which keeps its unfriendly url unless the
        /// settings ask for friendly admin and host urls.
        /// </summary>
        internal static bool IsAdminOrHostTab(TabInfo tab)
        {
            // Portal -1 marks a host-level page. The TabPath checks are case-sensitive, for
            // example "//Admin//SiteSettings".
            return tab.PortalID == -1 || (tab.TabPath != null && (tab.TabPath.StartsWith("//Admin") || tab.TabPath.StartsWith("//Host")));
        }

        /// <summary>
        /// The friendly url of a page path such as "Default.aspx?TabId=42&amp;EntryId=7" on the
        /// alias.
        /// </summary>
        internal static string FriendlyUrl(TabInfo tab, string path, string pageName, string httpAlias, bool ignoreCustomRedirects, FriendlyUrlSettings settings, ModuleFriendlyUrlProviderCol providers, List<string> messages)
        {
            // Everything after the first '?' is the query; a path without '?' has no parameters.
            string query = path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "";
            if (!settings.FriendlyAdminHostUrls && IsAdminOrHostTab(tab))
            {
                return "http://" + httpAlias + "/Default.aspx?TabId=" + tab.TabID + Regex.Replace("&" + query, @"&tabid=\d+", "", RegexOptions.IgnoreCase).TrimEnd('&');
            }
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
            string cultureCode = null;
            // A pair without '=' gets an empty value, and tabid is dropped in any case. A language
            // pair sets the culture and, if several are given, the last one wins; it also stays in
            // the parameters.
            foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                if (string.Equals(name, "tabid", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (LanguageParameter.IsMatch(name))
                {
                    cultureCode = value;
                }
                parameters.Add(new KeyValuePair<string, string>(name, value));
            }
            TabInfoEx tabEx = tab as TabInfoEx;
            // Culture order: the query's language, then the page's culture, then the portal's
            // default language, else "".
            if (cultureCode == null)
            {
                cultureCode = TabInfoEx.GetCultureCode(tab);
            }
            if (string.IsNullOrEmpty(cultureCode))
            {
                PortalInfo portal = new PortalController().GetPortal(tab.PortalID);
                cultureCode = portal == null ? "" : portal.DefaultLanguage;
            }

            string pagePath = null;
            // Custom urls live on TabInfoEx, so a plain TabInfo always gets its standard path.
            if (!ignoreCustomRedirects && tabEx != null)
            {
                pagePath = CustomPagePath(tabEx, cultureCode);
                if (pagePath != null)
                {
                    messages.Add("Custom Url used for page : " + pagePath);
                }
            }
            if (pagePath == null)
            {
                pagePath = StandardPagePath(tab, settings);
            }

            // parameters as path segments, except those kept in the query string
            StringBuilder parameterPath = new StringBuilder();
            List<string> keptInQuery = new List<string>();
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                // The pattern is tested against parameter names only, ignoring case, so "^page$"
                // keeps "page=2" in the query string. Other pairs keep their order and become
                // "/EntryId/7"; names and values are not cleaned or encoded.
                if (settings.DoNotIncludeInPathRegex.Length > 0 && Regex.IsMatch(parameter.Key, settings.DoNotIncludeInPathRegex, RegexOptions.IgnoreCase))
                {
                    keptInQuery.Add(parameter.Key + "=" + parameter.Value);
                }
                else
                {
                    parameterPath.Append("/" + parameter.Key + "/" + parameter.Value);
                }
            }

            string friendlyPath = parameterPath.ToString();
            string endingPageName = pageName;
            bool useDnnPagePath = true;
            // Providers are asked only when there are path parameters. The first one that returns
            // a non-null string that differs from the input wins, and its flag decides whether the
            // page path stays. Any provider called may still change endingPageName through the
            // ref.
            if (friendlyPath.Length > 0)
            {
                FriendlyUrlOptions options = GetOptions(settings);
                // The licence check is made against the alias the url is built for.
                foreach (ModuleFriendlyUrlProvider provider in ProvidersForTab(providers, tab.TabID, tab.PortalID, new Uri("http://" + httpAlias + "/"), messages))
                {
                    bool providerUsesDnnPagePath;
                    string changed = provider.ChangeFriendlyUrl(tab, friendlyPath, options, cultureCode, ref endingPageName, out providerUsesDnnPagePath, ref messages);
                    if (changed != null && changed != friendlyPath)
                    {
                        messages.Add(provider.FriendlyName + " changed " + friendlyPath + " to " + changed);
                        friendlyPath = changed.Trim();
                        useDnnPagePath = providerUsesDnnPagePath;
                        break;
                    }
                }
            }

            StringBuilder url = new StringBuilder();
            // A provider that drops the page path leaves only its own segments. ProcessRequest
            // then finds such urls through providers for which AlwaysUsesDnnPagePath is false.
            if (useDnnPagePath)
            {
                url.Append("/" + pagePath);
            }
            if (friendlyPath.Length > 0)
            {
                url.Append("/" + friendlyPath.TrimStart('/'));
            }
            // A page name other than Default.aspx is appended with every ".aspx" removed, so
            // "Print.aspx" adds "/Print".
            if (!string.IsNullOrEmpty(endingPageName) && !string.Equals(endingPageName, "Default.aspx", StringComparison.OrdinalIgnoreCase))
            {
                url.Append("/" + endingPageName.Replace(".aspx", ""));
            }
            string result = url.ToString();
            // Lower-casing covers custom urls and provider segments, but not the host or the query
            // added below.
            if (settings.ForceLowerCase)
            {
                result = result.ToLowerInvariant();
            }
            // AlwaysUse appends the extension to the whole path. PageOnly appends it only when no
            // parameter segments remain: "/About-Us/Team.aspx", but "/About-Us/Team/EntryId/7"
            // stays bare. Any other value adds nothing.
            switch (settings.PageExtensionUsageValue)
            {
                case PageExtensionUsageTypes.AlwaysUse:
                    result += settings.PageExtension;
                    break;
                case PageExtensionUsageTypes.PageOnly:
                    if (friendlyPath.Length == 0)
                    {
                        result += settings.PageExtension;
                    }
                    break;
            }
            // Parameters held out of the path are put back as a query after the extension.
            if (keptInQuery.Count > 0)
            {
                result += "?" + string.Join("&", keptInQuery.ToArray());
            }
            // The scheme is always http.
            return "http://" + httpAlias + result;
        }
    }

    /// <summary>
    /// Works out what a request is for: the page and query string it is rewritten to, or the
    /// redirect, 404 or 500 to answer with.
    /// </summary>
    internal static class RewriteController
    {
        /// <summary>
        /// One index per portal, keyed by the portal id.
        /// </summary>
        private const string UrlIndexCacheKey = "um_UrlIndex_{0}";

        /// <summary>
        /// The portal alias that the url starts with (the longest that fits), or null.
        /// </summary>
        internal static PortalAliasInfo GetAliasForUrl(string hostAndPath)
        {
            PortalAliasInfo found = null;
            string lowered = hostAndPath.ToLowerInvariant();
            foreach (PortalAliasInfo alias in new PortalAliasController().GetPortalAliases().Values)
            {
                string aliasLower = alias.HTTPAlias.ToLowerInvariant();
                // An alias fits only if it is the whole host and path or is followed by "/", so
                // "host/shop" does not fit "host/shopping". The longest fit wins, so "host/shop"
                // beats "host" for "host/shop/cart". Comparison ignores case.
                if ((lowered == aliasLower || lowered.StartsWith(aliasLower + "/")) && (found == null || alias.HTTPAlias.Length > found.HTTPAlias.Length))
                {
                    found = alias;
                }
            }
            return found;
        }

        /// <summary>
        /// The portal's friendly paths (lower case, without extension) and what each leads to,
        /// cached for the settings' cache time.
        /// </summary>
        internal static Dictionary<string, UrlIndexEntry> GetUrlIndex(int portalId, FriendlyUrlSettings settings, bool bypassCache)
        {
            string key = string.Format(UrlIndexCacheKey, portalId);
            // bypassCache skips the read only; the rebuilt index still replaces the cached one
            // below.
            Dictionary<string, UrlIndexEntry> index = bypassCache ? null : DataCache.GetCache<Dictionary<string, UrlIndexEntry>>(key);
            if (index != null)
            {
                return index;
            }
            index = new Dictionary<string, UrlIndexEntry>();
            Dictionary<int, TabInfoEx> tabs = DataProvider.Instance().GetTabs(portalId, true, true);
            // custom urls first, so that a page's standard path does not hide another page's custom url
            foreach (TabInfoEx tab in tabs.Values)
            {
                foreach (TabRedirectInfo redirect in tab.TabRedirects)
                {
                    // Custom urls go in with their own status and culture, so redirects (301/302)
                    // and shown urls (200) are all found by path.
                    if (!redirect.FixedUrl && !string.IsNullOrEmpty(redirect.Url))
                    {
                        AddToIndex(index, redirect.Url, tab, redirect.HttpStatus, redirect.CultureCode);
                    }
                }
            }
            foreach (TabInfoEx tab in tabs.Values)
            {
                // A page with a custom 200 url for its own culture gets "301" on its standard
                // path, so the old path redirects to the custom one. For example "about-us/team"
                // turns into a redirect once "team" is set as a custom url.
                string status = FriendlyUrlController.CustomPagePath(tab, tab.CultureCode) == null ? "200" : "301";
                AddToIndex(index, FriendlyUrlController.StandardPagePath(tab, settings), tab, status, tab.CultureCode);
            }
            // Absolute expiry: the index is rebuilt at the first request after now plus CacheTime.
            DataCache.SetCache(key, index, DateTime.Now.Add(settings.CacheTime));
            return index;
        }

        private static void AddToIndex(Dictionary<string, UrlIndexEntry> index, string path, TabInfoEx tab, string httpStatus, string cultureCode)
        {
            // Outer slashes are trimmed and the text is lower-cased, so "/About-Us/" and
            // "about-us" share a key. The first entry for a key is kept and later ones are
            // ignored, which is why custom urls are added first.
            string key = path.Trim('/').ToLowerInvariant();
            if (!index.ContainsKey(key))
            {
                UrlIndexEntry entry = new UrlIndexEntry();
                entry.TabId = tab.TabID;
                entry.HttpStatus = httpStatus;
                entry.CultureCode = cultureCode;
                entry.IsDeleted = tab.IsDeleted;
                index.Add(key, entry);
            }
        }

        /// <summary>
        /// A negative portal id clears the index of every portal.
        /// </summary>
        internal static void ClearUrlIndex(int portalId)
        {
            if (portalId >= 0)
            {
                DataCache.RemoveCache(string.Format(UrlIndexCacheKey, portalId));
                return;
            }
            foreach (PortalInfo portal in new PortalController().GetPortals())
            {
                DataCache.RemoveCache(string.Format(UrlIndexCacheKey, portal.PortalID));
            }
        }

        /// <summary>
        /// Fills the result for a request of the url, with its query string.
        /// </summary>
        internal static void ProcessRequest(Uri requestUri, UrlAction result, NameValueCollection queryString, FriendlyUrlSettings settings, List<string> messages)
        {
            string url = requestUri.AbsoluteUri;
            // The pattern is tested against the absolute url, query included, before any alias
            // lookup.
            if (settings.IgnoreRegex.Length > 0 && Regex.IsMatch(url, settings.IgnoreRegex, RegexOptions.IgnoreCase))
            {
                result.Action = UrlAction.ActionType.IgnoreRequest;
                return;
            }
            // Authority includes a non-default port, so the alias must carry that port to match.
            PortalAliasInfo alias = GetAliasForUrl(requestUri.Authority + requestUri.AbsolutePath);
            if (alias == null)
            {
                messages.Add("No portal alias matches " + requestUri.Authority);
                result.Action = UrlAction.ActionType.Output404;
                return;
            }
            result.HttpAlias = alias.HTTPAlias;
            result.PortalAliasId = alias.PortalAliasID;
            result.portalId = alias.PortalID;
            // Null when the request has no language parameter; ProcessPageMatch may then take the
            // culture of the index entry.
            result.CultureCode = queryString["language"];
            // The alias fields stay filled, but the action is left as it was.
            if (settings.DoNotRewriteRegex.Length > 0 && Regex.IsMatch(url, settings.DoNotRewriteRegex, RegexOptions.IgnoreCase))
            {
                messages.Add("Not rewritten: matches doNotRewriteRegex");
                return;
            }
            if (settings.Regex404.Length > 0 && Regex.IsMatch(url, settings.Regex404, RegexOptions.IgnoreCase))
            {
                // The 404 is set before any page lookup.
                Set404(result, settings, "Matches regex404");
                return;
            }

            // the path after the alias, e.g. "/About-Us/Team.aspx"
            string aliasPath = alias.HTTPAlias.Contains("/") ? alias.HTTPAlias.Substring(alias.HTTPAlias.IndexOf('/')) : "";
            // For alias "host/shop" and a request for "/shop/About-Us/Team.aspx", aliasPath is
            // "/shop" and path becomes "/About-Us/Team.aspx". Percent escapes are decoded, so
            // "%20" becomes a space.
            string path = Uri.UnescapeDataString(requestUri.AbsolutePath).Substring(aliasPath.Length);
            string originalQuery = requestUri.Query.TrimStart('?');
            ModuleFriendlyUrlProviderCol providers = UrlMasterController.GetModuleProviders(alias.PortalID);
            FriendlyUrlOptions options = FriendlyUrlController.GetOptions(settings);
            int tabId;
            // The site root and default.aspx go to the home page unless a numeric tabid is given.
            // The home page keeps the original query, and -1 is used when the portal is missing.
            if (path.Trim('/').Length == 0 || string.Equals(path.Trim('/'), "default.aspx", StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(queryString["tabid"], out tabId))
                {
                    PortalInfo portal = new PortalController().GetPortal(alias.PortalID);
                    result.TabId = portal == null ? -1 : portal.HomeTabId;
                    result.RewritePath = "Default.aspx?TabId=" + result.TabId + (originalQuery.Length > 0 ? "&" + originalQuery : "");
                    return;
                }
                ProcessUnfriendlyRequest(requestUri, result, queryString, settings, tabId, alias, providers, options, messages);
                return;
            }

            string extension = settings.PageExtension;
            // The extension is removed once from the end, ignoring case.
            if (extension.Length > 0 && path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(0, path.Length - extension.Length);
            }
            string[] segments = path.Trim('/').Split('/');
            Dictionary<string, UrlIndexEntry> index = GetUrlIndex(alias.PortalID, settings, result.BypassCachedDictionary);
            // Longest prefix first. "About-Us/Team/EntryId/7" tries four segments, then three, and
            // "about-us/team" matches with remaining ["EntryId", "7"]. The remaining segments keep
            // their original case.
            for (int count = segments.Length; count > 0; count--)
            {
                string key = string.Join("/", segments, 0, count).ToLowerInvariant();
                UrlIndexEntry entry;
                if (index.TryGetValue(key, out entry))
                {
                    string[] remaining = new string[segments.Length - count];
                    Array.Copy(segments, count, remaining, 0, remaining.Length);
                    messages.Add("Page path matched : " + key);
                    ProcessPageMatch(requestUri, result, settings, entry, remaining, originalQuery, alias, providers, options, messages);
                    return;
                }
            }

            // no page path: the providers whose urls leave it out
            foreach (ModuleFriendlyUrlProvider provider in FriendlyUrlController.ProvidersForTab(providers, -1, alias.PortalID, requestUri, messages))
            {
                // Only providers that can build urls without the page path get a path that matched
                // no index entry.
                if (provider.AlwaysUsesDnnPagePath(alias.PortalID))
                {
                    continue;
                }
                int status;
                string location;
                // The whole path goes to the provider, with tab -1 since no page is known.
                string providerQuery = provider.TransformFriendlyUrlToQueryString(segments, -1, alias.PortalID, options, result.CultureCode, alias, ref messages, out status, out location);
                if (ApplyProviderStatus(result, status, location))
                {
                    return;
                }
                // A provider result counts only if it holds a tabid. For "tabid=56&entryid=7" the
                // request goes to page 56 as "Default.aspx?tabid=56&entryid=7", and the original
                // query is appended. Otherwise the next provider is tried.
                Match tabMatch = Regex.Match(providerQuery ?? "", @"tabid=(?<tabid>\d+)", RegexOptions.IgnoreCase);
                if (tabMatch.Success)
                {
                    result.TabId = int.Parse(tabMatch.Groups["tabid"].Value);
                    result.RewritePath = "Default.aspx?" + providerQuery.TrimStart('?', '&') + (originalQuery.Length > 0 ? "&" + originalQuery : "");
                    return;
                }
            }
            Set404(result, settings, "No page matches " + path);
        }

        private static void ProcessUnfriendlyRequest(Uri requestUri, UrlAction result, NameValueCollection queryString, FriendlyUrlSettings settings, int tabId, PortalAliasInfo alias, ModuleFriendlyUrlProviderCol providers, FriendlyUrlOptions options, List<string> messages)
        {
            // The rewrite is set before the checks, so a request that is not redirected is served
            // as it came.
            result.TabId = tabId;
            string query = requestUri.Query.TrimStart('?');
            result.RewritePath = "Default.aspx?" + query;
            TabInfo tab = new TabController().GetTab(tabId);
            // The page must be in the alias's portal or be a host-level page (-1).
            if (tab == null || (tab.PortalID != alias.PortalID && tab.PortalID != -1))
            {
                Set404(result, settings, "Page " + tabId + " not found");
                return;
            }
            // No redirect when redirecting is off, when the url or page is excluded, or for admin
            // and host pages while those keep unfriendly urls.
            if (!settings.RedirectUnfriendly || IsNotRedirected(requestUri, settings, tab) || (!settings.FriendlyAdminHostUrls && FriendlyUrlController.IsAdminOrHostTab(tab)))
            {
                return;
            }
            foreach (ModuleFriendlyUrlProvider provider in FriendlyUrlController.ProvidersForTab(providers, tabId, alias.PortalID, requestUri, messages))
            {
                string location;
                // The first provider that asks for a redirect wins, and the redirect is always a
                // 301.
                if (provider.CheckForRedirect(tabId, alias.PortalID, alias.HTTPAlias, requestUri, queryString, options, out location, ref messages))
                {
                    SetRedirect(result, UrlAction.ActionType.Redirect301, UrlAction.RedirectReason.Module_Provider_Redirect, location);
                    return;
                }
            }
            // A TabInfoEx is needed for custom urls; a plain page is wrapped when the data
            // provider returns none.
            TabInfoEx tabEx = DataProvider.Instance().GetTab(tabId) ?? new TabInfoEx(tab);
            // The target is built from the same query, so "Default.aspx?TabId=42&EntryId=7" leads
            // to page 42's friendly url with "/EntryId/7".
            string friendlyUrl = FriendlyUrlController.FriendlyUrl(tabEx, "Default.aspx?" + query, "Default.aspx", alias.HTTPAlias, false, settings, providers, messages);
            SetRedirect(result, UrlAction.ActionType.Redirect301, UrlAction.RedirectReason.Unfriendly_Url_Requested, friendlyUrl);
        }

        private static void ProcessPageMatch(Uri requestUri, UrlAction result, FriendlyUrlSettings settings, UrlIndexEntry entry, string[] remaining, string originalQuery, PortalAliasInfo alias, ModuleFriendlyUrlProviderCol providers, FriendlyUrlOptions options, List<string> messages)
        {
            result.TabId = entry.TabId;
            // A language parameter in the request wins over the culture of the index entry.
            if (string.IsNullOrEmpty(result.CultureCode) && !string.IsNullOrEmpty(entry.CultureCode))
            {
                result.CultureCode = entry.CultureCode;
            }
            // Deleted pages get no rewrite here; only Set404 may point them at the 404 page.
            if (entry.IsDeleted)
            {
                if (settings.DeletedTabHandlingValue == DeletedTabHandlingTypes.Do301RedirectToPortalHome)
                {
                    SetRedirect(result, UrlAction.ActionType.Redirect301, UrlAction.RedirectReason.Deleted_Page, "http://" + alias.HTTPAlias + "/");
                }
                else
                {
                    Set404(result, settings, "Page " + entry.TabId + " is deleted");
                }
                return;
            }

            // the segments after the page path: first the module providers, else name/value pairs
            string query = "";
            if (remaining.Length > 0)
            {
                // The first provider that returns a non-empty query wins. Its leading "?" or "&"
                // and a leading tabid pair are removed because the entry's tab id is used, so
                // "?tabid=56&entryid=7" becomes "&entryid=7".
                foreach (ModuleFriendlyUrlProvider provider in FriendlyUrlController.ProvidersForTab(providers, entry.TabId, alias.PortalID, requestUri, messages))
                {
                    int status;
                    string location;
                    string providerQuery = provider.TransformFriendlyUrlToQueryString(remaining, entry.TabId, alias.PortalID, options, result.CultureCode, alias, ref messages, out status, out location);
                    if (ApplyProviderStatus(result, status, location))
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(providerQuery))
                    {
                        messages.Add(provider.FriendlyName + " rewrote to " + providerQuery);
                        query = "&" + Regex.Replace(providerQuery.TrimStart('?', '&'), @"^tabid=\d+&?", "", RegexOptions.IgnoreCase);
                        break;
                    }
                }
                if (query.Length == 0)
                {
                    // With no provider result, segments are read as name/value pairs, and an odd
                    // last one gets an empty value: ["EntryId", "7", "print"] gives
                    // "&EntryId=7&print=".
                    for (int i = 0; i < remaining.Length; i += 2)
                    {
                        query += "&" + remaining[i] + "=" + (i + 1 < remaining.Length ? remaining[i + 1] : "");
                    }
                }
            }
            result.RewritePath = "Default.aspx?TabId=" + entry.TabId + query + (originalQuery.Length > 0 ? "&" + originalQuery : "");

            TabInfo tab = new TabController().GetTab(entry.TabId);
            // A redirecting entry sends the request to the page's current friendly url with the
            // same parameters, keeping the entry's status. If the page is excluded from redirects,
            // the rewrite path above serves it instead.
            if (entry.HttpStatus == "301" || entry.HttpStatus == "302")
            {
                if (tab != null && !IsNotRedirected(requestUri, settings, tab))
                {
                    TabInfoEx tabEx = DataProvider.Instance().GetTab(entry.TabId) ?? new TabInfoEx(tab);
                    string target = FriendlyUrlController.FriendlyUrl(tabEx, "Default.aspx?TabId=" + entry.TabId + query, "Default.aspx", alias.HTTPAlias, false, settings, providers, messages);
                    SetRedirect(result, entry.HttpStatus == "301" ? UrlAction.ActionType.Redirect301 : UrlAction.ActionType.Redirect302, UrlAction.RedirectReason.Custom_Redirect, target);
                }
                return;
            }
            // Only pages shown at their path (200) reach this check. Only the path is compared and
            // lower-cased for the redirect; host and query are kept.
            if (settings.ForceLowerCase && settings.RedirectWrongCase && requestUri.AbsolutePath != requestUri.AbsolutePath.ToLowerInvariant())
            {
                SetRedirect(result, UrlAction.ActionType.Redirect301, UrlAction.RedirectReason.Wrong_Case, requestUri.GetLeftPart(UriPartial.Authority) + requestUri.AbsolutePath.ToLowerInvariant() + requestUri.Query);
            }
        }

        /// <summary>
        /// Applies a redirect or error that a module provider asked for; false when it asked for
        /// none.
        /// </summary>
        private static bool ApplyProviderStatus(UrlAction result, int status, string location)
        {
            // Any other status, such as 0 or 200, means no action, and the caller goes on. A 404
            // or 500 here sets only the action and does not point at the 404 page.
            switch (status)
            {
                case 301:
                    SetRedirect(result, UrlAction.ActionType.Redirect301, UrlAction.RedirectReason.Module_Provider_Redirect, location);
                    return true;
                case 302:
                    SetRedirect(result, UrlAction.ActionType.Redirect302, UrlAction.RedirectReason.Module_Provider_Redirect, location);
                    return true;
                case 404:
                    result.Action = UrlAction.ActionType.Output404;
                    return true;
                case 500:
                    result.Action = UrlAction.ActionType.Output500;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The regex is tested against the absolute url. A page is also excluded when
        /// DoNotRedirectPages holds its TabPath as stored ("//About-Us//Team") or with "//"
        /// collapsed ("/About-Us/Team"), matched with case.
        /// </summary>
        private static bool IsNotRedirected(Uri requestUri, FriendlyUrlSettings settings, TabInfo tab)
        {
            if (settings.DoNotRedirectRegex.Length > 0 && Regex.IsMatch(requestUri.AbsoluteUri, settings.DoNotRedirectRegex, RegexOptions.IgnoreCase))
            {
                return true;
            }
            List<string> pages = settings.DoNotRedirectPages;
            return tab.TabPath != null && (pages.Contains(tab.TabPath) || pages.Contains(tab.TabPath.Replace("//", "/")));
        }

        /// <summary>
        /// The rewrite path and tab id set earlier are left unchanged, and FinalUrl takes the
        /// location.
        /// </summary>
        private static void SetRedirect(UrlAction result, UrlAction.ActionType action, UrlAction.RedirectReason reason, string location)
        {
            result.Action = action;
            result.Reason = reason;
            result.FinalUrl = location;
        }

        /// <summary>
        /// The message goes to the result's own DebugMessages, not to the messages list. With
        /// TabId404 above zero the request is rewritten to that page; otherwise the tab id and
        /// rewrite path stay as they were.
        /// </summary>
        private static void Set404(UrlAction result, FriendlyUrlSettings settings, string message)
        {
            result.Action = UrlAction.ActionType.Output404;
            result.DebugMessages.Add(message);
            if (settings.TabId404 > 0)
            {
                result.TabId = settings.TabId404;
                result.RewritePath = "Default.aspx?TabId=" + settings.TabId404;
            }
        }
    }
}
