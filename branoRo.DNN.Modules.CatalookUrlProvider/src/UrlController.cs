/*
 * Maps Catalook products, categories and advanced categories to friendly URL paths for each
 * portal, and maps those paths back to query strings. BuildUrlIndexes turns the data provider's
 * rows into two Hashtables: item key to friendly path, and lower-case path to a query string
 * fragment. The Get*Index methods cache the pair together for 24 hours under keys that include the
 * portal id. The Make*Url methods read ids captured by a regex, look up the item key for the
 * culture, and replace the matched text with the stored path. When a key is absent they fall back
 * to CheckForMissingItemId, which adds the entry to the cached index. Tab/category tables, query
 * string merging and a debug switch sit alongside.
 */
#region "Using Directives"

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using System.Collections.Specialized;
using branoRo.DNN.Modules.UrlMaster;
using branoRo.DNN.Modules.CatalookUrlProvider.Entities;
using branoRo.DNN.Modules.CatalookUrlProvider.Data;
#endregion

namespace branoRo.DNN.Modules.CatalookUrlProvider
{
    /// <summary>
    /// Holds no instance state; all shared state lives in the DNN data cache under the per-portal
    /// keys below, so every caller for one portal works on the same cached Hashtables.
    /// </summary>
    internal static class UrlController
    {
        /// <summary>
        /// Format strings filled with the portal id, e.g. portal 3 gives "ifty_cat_Urls_Portal3",
        /// so each portal's indexes are cached separately.
        /// </summary>
        private const string FriendlyUrlIndexKey = "ifty_cat_Urls_Portal{0}";
        private const string QueryStringIndexKey = "ifty_cat_QueryString_Portal{0}";
        private const string TabCatIndexKey = "ifty_cat_TabCategory_Portal{0}";
        private const string CatTabIndexKey = "ifty_cat_CategoryTab_Portal{0}";


        /// <summary>
        /// Finds a friendly path for an item that has no entry under the requested culture, writes
        /// the result into the shared index and re-caches it. It returns null when neither the
        /// primary-culture entry nor a database row exists, and it adds progress lines to messages
        /// in the database case.
        /// </summary>
        internal static string CheckForMissingItemId(int itemId, string itemType, int portalId, string cultureCode, CatalookModuleProvider provider,
            FriendlyUrlOptions options, CatalookUrlOptions clOptions, Hashtable friendlyUrlIndex, ref List<string> messages)
        {
            string itemUrl = null;

            // The key uses the primary culture, so an item indexed only in the primary language
            // can still give a path for another culture.
            string itemKey = FriendlyUrlInfo.GetItemKey(itemId, itemType, clOptions.PrimaryCultureCode);
            itemUrl = (string)friendlyUrlIndex[itemKey];
            if (itemUrl != null)
            {
                // Removes a trailing culture code shaped like "xx-XX" and puts the requested
                // culture in its place. For example, "red-shoes-en-US" becomes "red-shoes-" and
                // then "red-shoes-de-DE". A path with no code, such as "red-shoes", gets a dash
                // first and also ends as "red-shoes-de-DE".
                itemUrl = Regex.Replace(itemUrl, "[a-z][a-z]-[A-Z][A-Z]$", "");
                if (!itemUrl.EndsWith("-"))
                {
                    itemUrl += "-";
                }
                itemUrl += cultureCode;
                string newItemKey = FriendlyUrlInfo.GetItemKey(itemId, itemType, cultureCode);
                // Guards against a duplicate key, since Hashtable.Add throws when the key already
                // exists.
                // The cached index is shared by the portal's requests, so writers take turns.
                lock (friendlyUrlIndex)
                {
                    if (!friendlyUrlIndex.ContainsKey(newItemKey))
                    {
                        friendlyUrlIndex.Add(newItemKey, itemUrl);
                    }
                }
                // Only the friendly URL index gains the new culture entry. The query string index
                // is read from cache just so both tables are stored together and get a fresh
                // timeout.
                Hashtable queryStringIndex = GetQueryStringIndex(portalId, provider, options, clOptions, false);
                StoreIndexes(friendlyUrlIndex, GetFriendlyUrlIndexKeyForPortal(portalId),
                queryStringIndex, GetQueryStringIndexCacheKeyForPortal(portalId));
            }
            else
            {
                string basicErrorMessage = string.Format("Item (id:{0}, type:{1}, portal:{2})", itemId, itemType, portalId);
                // The index has no primary-culture entry either, so the single item is loaded
                // straight from the database.
                FriendlyUrlInfo friendlyUrl = DataProvider.Instance().GetItemUrl(itemId, itemType, portalId, clOptions);
                messages.Add(basicErrorMessage + " not found :  Checking Item directly");
                if (friendlyUrl != null)
                {
                    messages.Add(basicErrorMessage + " found : Adding item to index");
                    // A fresh dictionary means any parent link recorded for an advanced category
                    // here is not turned into a path prefix. Only BuildUrlIndexes resolves parent
                    // paths.
                    Dictionary<string, string> categoryParents = new Dictionary<string, string>();
                    Hashtable queryStringIndex = GetQueryStringIndex(portalId, provider, options, clOptions, false);
                    lock (friendlyUrlIndex)
                    {
                        AddFriendlyUrlToIndexes(portalId, friendlyUrl, provider, clOptions, options, ref friendlyUrlIndex,
                            ref queryStringIndex, ref categoryParents);
                    }
                    // The returned path is rebuilt from the row, so it does not include any suffix
                    // AddFriendlyUrlToIndexes appended to the stored entry to keep it unique.
                    itemUrl = MakeItemFriendlyUrl(friendlyUrl, provider, options, clOptions);
                    StoreIndexes(friendlyUrlIndex, GetFriendlyUrlIndexKeyForPortal(portalId),
                    queryStringIndex, GetQueryStringIndexCacheKeyForPortal(portalId));
                }
            }
            return itemUrl;
        }

        /// <summary>
        /// Resolves the portal alias, builds portal settings for the tab and lets DNN's NavigateURL
        /// produce the full URL with the given culture and path parameters.
        /// </summary>
        internal static string BuildFullyQualifiedFriendlyUrl(string httpAlias, int tabId, string[] urlParms, CatalookModuleProvider provider, string cultureCode)
        {
            PortalAliasInfo portalAliasInfo = PortalAliasController.GetPortalAliasInfo(httpAlias);

            PortalSettings ps = new PortalSettings(tabId, portalAliasInfo);

            string url = Globals.NavigateURL(tabId, false, ps, "", cultureCode, urlParms);

            return url;
        }

        /// <summary>
        /// Passes the friendly path to NavigateURL as its only parameter, after removing a leading
        /// slash so the result has no doubled separator.
        /// </summary>
        internal static string BuildFullyQualifiedFriendlyUrl(string httpAlias, int tabId, string friendlyUrl, CatalookModuleProvider provider)
        {
            PortalAliasInfo portalAliasInfo = PortalAliasController.GetPortalAliasInfo(httpAlias);

            PortalSettings ps = new PortalSettings(tabId, portalAliasInfo);

            friendlyUrl = provider.EnsureNotLeadingChar("/", friendlyUrl);


            string url = Globals.NavigateURL(tabId, ps, "", new string[] { friendlyUrl });

            return url;
        }

        /// <summary>
        /// Produces the display path for one item from its URL fragment, cleaned by the provider's
        /// naming rules. When ProductIdInUrl is set, product paths carry the culture without dashes
        /// and the id. For example, "Red Shoes", "en-US" and 42 give "Red Shoes enUS42" before
        /// cleaning; a null culture gives "Red Shoes 42".
        /// </summary>
        private static string MakeItemFriendlyUrl(FriendlyUrlInfo friendlyUrl, CatalookModuleProvider provider, FriendlyUrlOptions options,
            CatalookUrlOptions clOptions)
        {
            string cleanedName = friendlyUrl.urlFragment;
            if (clOptions.ProductIdInUrl && friendlyUrl.itemType.ToLower() == "product")
            {
                string cultureCode = friendlyUrl.cultureCode;
                if (cultureCode != null) cultureCode = cultureCode.Replace("-", "");
                cleanedName = cleanedName + " " + cultureCode + friendlyUrl.itemId.ToString();
            }
            cleanedName = provider.CleanNameForUrl(cleanedName, options);
            // Only products get extra treatment after cleaning: line breaks are removed and the
            // name is cut to 150 characters. Other item types are returned as cleaned.
            switch (friendlyUrl.itemType.ToLower())
            {
                case "product": 
                    {
                        cleanedName = cleanedName.Replace("\r\n", "");
                        if (cleanedName.Length > 149)
                        {
                            cleanedName = cleanedName.Substring(0, 150);
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return cleanedName; 
        }

        /// <summary>
        /// Returns the cached friendly URL index. On a cache miss it rebuilds both indexes and
        /// stores both, so the two tables never come from different builds.
        /// </summary>
        internal static Hashtable GetFriendlyUrlIndex(int portalId, CatalookModuleProvider provider, FriendlyUrlOptions urlOptions,
            CatalookUrlOptions clOptions)
        {
            string friendlyUrlCacheKey = GetFriendlyUrlIndexKeyForPortal(portalId);

            Hashtable friendlyUrlIndex = DataCache.GetCache<Hashtable>(friendlyUrlCacheKey);
            if (friendlyUrlIndex == null)
            {
                string queryStringCacheKey = GetQueryStringIndexCacheKeyForPortal(portalId);
                Hashtable queryStringIndex = null;
                BuildUrlIndexes(portalId, provider, urlOptions, clOptions, out friendlyUrlIndex, out queryStringIndex);
                StoreIndexes(friendlyUrlIndex, friendlyUrlCacheKey, queryStringIndex, queryStringCacheKey);
            }
            return friendlyUrlIndex;
        }

        /// <summary>
        /// Same as GetFriendlyUrlIndex but returns the query string index. forceRebuild bypasses
        /// the cache and replaces both cached tables.
        /// </summary>
        internal static Hashtable GetQueryStringIndex(int portalId, CatalookModuleProvider provider, FriendlyUrlOptions options,
            CatalookUrlOptions clOptions, bool forceRebuild)
        {
            string queryStringCacheKey = GetQueryStringIndexCacheKeyForPortal(portalId);

            Hashtable queryStringIndex = DataCache.GetCache<Hashtable>(queryStringCacheKey);
            if (queryStringIndex == null || forceRebuild == true)
            {
                string friendlyUrlCacheKey = GetFriendlyUrlIndexKeyForPortal(portalId);
                Hashtable friendlyUrlIndex = null;
                BuildUrlIndexes(portalId, provider, options, clOptions, out friendlyUrlIndex, out queryStringIndex);
                StoreIndexes(friendlyUrlIndex, friendlyUrlCacheKey, queryStringIndex, queryStringCacheKey);
            }
            return queryStringIndex;
        }


        /// <summary>
        /// Returns the tab-to-category table from cache, or rebuilds and re-caches both directions
        /// when it is missing or forceRebuild is true.
        /// </summary>
        internal static TabCategoryTable GetTabCategoryIndex(int portalId, CatalookModuleProvider provider, CatalookUrlOptions clOptions, bool forceRebuild)
        {
            string tabCatCacheKey = GetTabCategoryCacheKeyForPortal(portalId);

            TabCategoryTable tabCatIndex = DataCache.GetCache<TabCategoryTable>(tabCatCacheKey);
            if (tabCatIndex == null || forceRebuild == true)
            {
                string catTabCacheKey = GetCategoryTabCacheKeyForPortal(portalId);
                CategoryTabTable catTabIndex = null;
                BuildTabCategoryIndexes(portalId, provider, clOptions, out tabCatIndex, out catTabIndex);
                StoreTabCategoryIndexes(tabCatIndex, tabCatCacheKey, catTabIndex, catTabCacheKey);
            }
            return tabCatIndex;
        }

        /// <summary>
        /// Builds both tab/category tables through BuildTabCategoryIndexes, stores them with
        /// StoreTabCategoryIndexes and returns the category-to-tab direction.
        /// </summary>
        internal static CategoryTabTable GetCategoryTabIndex(int portalId, CatalookModuleProvider provider, CatalookUrlOptions clOptions, bool forceRebuild)
        {
            string catTabCacheKey = GetCategoryTabCacheKeyForPortal(portalId);

            CategoryTabTable catTabIndex = null;
            if (catTabIndex == null || forceRebuild == true)
            {
                string tabCatCacheKey = GetTabCategoryCacheKeyForPortal(portalId);
                TabCategoryTable tabCatIndex = DataCache.GetCache<TabCategoryTable>(tabCatCacheKey);
                BuildTabCategoryIndexes(portalId, provider, clOptions, out tabCatIndex, out catTabIndex);
                StoreTabCategoryIndexes(tabCatIndex, tabCatCacheKey, catTabIndex, catTabCacheKey);
            }
            return catTabIndex;
        }

        /// <summary>
        /// Adds qsKey to the query string index under a key that no page name in the portal or the
        /// host (portal -1) already uses. qsKey is updated to the key that was actually used, and
        /// suffix returns all the text that was appended. On a conflict it adds "-culture" first,
        /// then "-furlKey", then a numeric tail. With addSuffixIfDuplicateFound set to false, a
        /// conflict leaves the entry unadded after a single pass.
        /// </summary>
        private static void AddUniqueUrlToQueryStringIndex(string furlKey, ref string qsKey, string qsValue, int portalId, string cultureCode, 
            Hashtable queryStringIndex, FriendlyUrlOptions options, bool addSuffixIfDuplicateFound, out string suffix)
        {
            TabController tc = new TabController();

            bool conflictFound = false;
            suffix = "";
            int idx = 1;
            bool alreadyDidIdSuffix = false;
            bool alreadyDidCultureSuffix = false;

            do
            {
                conflictFound = false;
                // A page with the same name in this portal would make the friendly path ambiguous
                // with the page path, so it counts as a conflict.
                TabInfo tab = tc.GetTabByName(qsKey, portalId);
                if (tab != null)
                {
                    conflictFound = true;
                }
                else if (portalId >= 0)
                {
                    // Host-level pages (portal -1) are checked too, but only for a real portal, so
                    // a host lookup is not repeated when portalId is already negative.
                    tab = tc.GetTabByName(qsKey, -1);
                    if (tab != null)
                    {
                        conflictFound = true;
                    }
                }
                if (!conflictFound)
                {
                    // A path already claimed by another item in this build is also a conflict, so
                    // two items can never share a query string entry.
                    if (!queryStringIndex.ContainsKey(qsKey))
                    {
                        queryStringIndex.Add(qsKey, qsValue);
                    }
                    else
                    {
                        conflictFound = true;
                    }
                }
                if (conflictFound)
                {
                    if (!alreadyDidCultureSuffix)
                    {
                        alreadyDidCultureSuffix = true;
                        // First fallback: with PunctuationReplacement "-" and culture "en-US",
                        // "shoes" becomes "shoes-en-us". qsKey is lower-cased while suffix keeps
                        // the original case, because the caller appends suffix to the mixed-case
                        // friendly path.
                        suffix = options.PunctuationReplacement + cultureCode;
                        qsKey = qsKey + suffix.ToLower();
                    }
                    else if (!alreadyDidIdSuffix)
                    {
                        alreadyDidIdSuffix = true;
                        // Second fallback appends the item's furlKey. For a furlKey of "p42",
                        // "shoes-en-us" becomes "shoes-en-us-p42", and suffix becomes
                        // "-en-US-p42".
                        suffix = suffix + options.PunctuationReplacement + furlKey;
                        qsKey = qsKey + (options.PunctuationReplacement + furlKey).ToLower();
                    }
                    else
                    {
                        // From the third conflict on, the key and the suffix grow by the same
                        // digit each time, because idx never changes.
                        suffix = suffix + idx.ToString();
                        qsKey = qsKey + idx.ToString();
                    }
                }
            } while (conflictFound && addSuffixIfDuplicateFound != false);
        }

        /// <summary>
        /// Recursively builds the chain of parent paths for an advanced category by following
        /// categoryParents upward. For child C with parent B and grandparent A, it returns
        /// "pathA/pathB". It returns null when either the parent or the child has no index entry,
        /// and it stops at the first key with no recorded parent.
        /// </summary>
        private static string GetParentPath(string childKey, string parentKey, string childPath, 
            ref Dictionary<string, string> categoryParents, 
            ref Hashtable friendlyUrlIndex)
        {
            string path = null;
            if (friendlyUrlIndex.ContainsKey(parentKey) && friendlyUrlIndex.ContainsKey(childKey))
            {
                path = (string)friendlyUrlIndex[parentKey];
                if (categoryParents.ContainsKey(parentKey))
                {
                    string grandparentKey = categoryParents[parentKey];
                    // The recursion passes the parent as the new child, so each level adds its own
                    // ancestors in front of it.
                    string grandparentPath = GetParentPath(parentKey, grandparentKey, path, ref categoryParents, ref friendlyUrlIndex);
                    if (grandparentPath != null)
                    {
                        path = grandparentPath + "/" + path;
                    }
                }
            }
            return path;
        }
        /// <summary>
        /// Builds both indexes from scratch from every Catalook row the data provider returns for
        /// the portal. A null row collection leaves both tables empty. Afterwards, advanced
        /// category paths are prefixed with their parents' paths.
        /// </summary>
        private static void BuildUrlIndexes(int portalId, CatalookModuleProvider provider, FriendlyUrlOptions options, CatalookUrlOptions clOptions, out Hashtable friendlyUrlIndex, out Hashtable queryStringIndex)
        {


            friendlyUrlIndex = new Hashtable();
            queryStringIndex = new Hashtable();
            FriendlyUrlInfoCol itemUrls = null;
            DataProvider.Instance().GetCatalookItemsForPortal(portalId, clOptions, out itemUrls);
            Dictionary<string, string> categoryParents = new Dictionary<string, string>();

            if (itemUrls != null)
            {
                foreach (FriendlyUrlInfo itemUrl in itemUrls)
                {
                    AddFriendlyUrlToIndexes(portalId, itemUrl, provider, clOptions, options, ref friendlyUrlIndex, ref queryStringIndex, ref categoryParents);
                }
                if (categoryParents != null && categoryParents.Count > 0)
                {
                    // New paths are gathered here first and applied afterwards. If
                    // friendlyUrlIndex were changed during resolution, a later child would read an
                    // already-prefixed parent path and get the ancestors twice.
                    Dictionary<string, string> updatedUrls = new Dictionary<string, string>();
                    foreach (string childKey in categoryParents.Keys)
                    {
                        string parentKey = categoryParents[childKey];
                        string childPath = (string)friendlyUrlIndex[childKey];
                        string parentPath = GetParentPath(childKey, parentKey, childPath, ref categoryParents, ref friendlyUrlIndex);
                        if (parentPath != null)
                        {
                            childPath = parentPath + "/" + childPath;
                        }
                        updatedUrls.Add(childKey, childPath);
                    }

                    foreach (string childKey in updatedUrls.Keys)
                    {
                        string childPath = (string)friendlyUrlIndex[childKey];
                        string childPathLower = childPath.ToLower();
                        // The query string entry was keyed by the child's short path, so it is
                        // moved to the full path. For example, "boots" becomes "shoes/boots", and
                        // the same query string now resolves from the nested path.
                        if (queryStringIndex.ContainsKey(childPathLower))
                        {
                            string qsVal = (string)queryStringIndex[childPathLower];
                            queryStringIndex.Remove(childPathLower);
                            queryStringIndex.Add(updatedUrls[childKey].ToLower(), qsVal);
                        }
                        friendlyUrlIndex[childKey] = updatedUrls[childKey];
                    }
                }
            }
        }

        /// <summary>
        /// Adds one item to both indexes. The query string entry gets a unique lower-case path, and
        /// the same suffix is appended to the mixed-case path stored under the item's furlKey. The
        /// first entry for a furlKey is kept.
        /// </summary>
        private static void AddFriendlyUrlToIndexes(int portalId, FriendlyUrlInfo itemUrl, CatalookModuleProvider provider, 
            CatalookUrlOptions clOptions, FriendlyUrlOptions options, ref Hashtable friendlyUrlIndex, 
            ref Hashtable queryStringIndex, ref Dictionary<string, string> categoryParents)
        {
            string furlKey = itemUrl.FUrlKey;
            string friendlyUrl = MakeItemFriendlyUrl(itemUrl, provider, options, clOptions);
            string friendlyUrlLowerCase = friendlyUrl.ToLower();
            string qsValue = null;

            // Can record a parent link in categoryParents for advanced categories; BuildUrlIndexes
            // resolves those links later.
            qsValue = BuildQsValue(portalId, provider, clOptions, itemUrl, ref categoryParents);
            string suffix = "";
            AddUniqueUrlToQueryStringIndex(furlKey, ref friendlyUrlLowerCase, qsValue, portalId, itemUrl.cultureCode, queryStringIndex, 
                options, true, out suffix);
            friendlyUrl = friendlyUrl + suffix;
            if (!friendlyUrlIndex.ContainsKey(furlKey))
            {
                friendlyUrlIndex.Add(furlKey, friendlyUrl);
            }

            // When punctuation replacement is in use, a second path without it is also accepted.
            // For example, "redshoes" alongside "red-shoes" maps to the same query string plus
            // do301=true. This entry is added only if it is free, with no suffix, and never goes
            // into the friendly URL index.
            if (options.PunctuationReplacement != "")
            {
                // The clone keeps the caller's shared options unchanged while the replacement is
                // blanked for this one build.
                FriendlyUrlOptions tmpOptions = options.Clone();
                tmpOptions.PunctuationReplacement = "";
                string friendlyUrlNoSpace = MakeItemFriendlyUrl(itemUrl, provider, tmpOptions, clOptions).ToLower();
                string tmpQs = qsValue + "&do301=true&&rr=Title_Space_Replacement";
                AddUniqueUrlToQueryStringIndex(furlKey, ref friendlyUrlNoSpace, tmpQs, portalId, itemUrl.cultureCode, queryStringIndex, 
                    options, false, out suffix);
            }
        }

        /// <summary>
        /// Builds the query string an item's friendly path resolves to. For example, product 42,
        /// culture "en-US", tab 55 and a provider not always using the DNN page path give
        /// "?TabId=55&amp;productID=42&amp;language=en-US". Unknown item types get only the TabId
        /// and language parts.
        /// </summary>
        private static string BuildQsValue(int portalId, CatalookModuleProvider provider, CatalookUrlOptions clOptions, FriendlyUrlInfo itemUrl,
            ref Dictionary<string, string> categoryParents)
        {
            string qsValue = "";
            string itemId = itemUrl.itemId.ToString();
            string parentId = itemUrl.parentId.ToString();
            switch (itemUrl.itemType.ToLower())
            {
                case "product":
                    {
                        qsValue = "&productID=" + itemId;
                        break;
                    }
                case "category":
                    {
                        qsValue = "&CategoryID=" + itemId + "&Level=1";
                        break;
                    }
                case "advcategory":
                    {
                        qsValue = "&CategoryID=" + itemId + "&Level=a";
                        // A parentId of -1 means top level. Otherwise the child's furlKey is
                        // linked to the parent's item key, built with the same type and culture,
                        // for later path prefixing.
                        if (parentId != "-1")
                        {
                            categoryParents.Add(
                                itemUrl.FUrlKey,
                                FriendlyUrlInfo.GetItemKey(itemUrl.parentId, itemUrl.itemType, itemUrl.cultureCode)
                            );
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // When the provider does not always use the DNN page path, the catalogue tab id is
            // placed at the front so the query string alone identifies the page.
            if (provider.AlwaysUsesDnnPagePath(portalId) == false)
            {
                qsValue = "?TabId=" + clOptions.TabId.ToString() + qsValue;
            }


            if (!string.IsNullOrEmpty(itemUrl.cultureCode))
            {
                qsValue = qsValue + "&language=" + itemUrl.cultureCode;
            }
            return qsValue;
        }

        /// <summary>
        /// Builds the two lookup directions from the provider's tab/category pairs. In each
        /// direction only the first pair seen for a tab or a category is kept. A null list leaves
        /// both tables empty.
        /// </summary>
        private static void BuildTabCategoryIndexes(int portalId, CatalookModuleProvider provider, 
            CatalookUrlOptions clOptions, out TabCategoryTable tabCategoryIndex,
            out CategoryTabTable categoryTabIndex)
        {
            tabCategoryIndex = new TabCategoryTable();
            categoryTabIndex = new CategoryTabTable();
            List<TabCategory> tabsCategories = null;
            DataProvider.Instance().GetCategoriesForTabs(portalId, clOptions, out tabsCategories);
            if (tabsCategories != null)
            {
                foreach (TabCategory tabsCategory in tabsCategories)
                {
                    int tabId = tabsCategory.TabId;
                    int catId = tabsCategory.CategoryId;
                    if (!tabCategoryIndex.ContainsKey(tabId))
                    {
                        tabCategoryIndex.Add(tabId, catId);
                    }
                    if (!categoryTabIndex.Contains(catId))
                    {
                        categoryTabIndex.Add(catId, tabId);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds and re-caches both URL indexes unconditionally, whatever is currently cached.
        /// </summary>
        private static void RebuildIndexes(int portalId, CatalookModuleProvider provider, FriendlyUrlOptions options, CatalookUrlOptions clOptions)
        {


            Hashtable queryStringIndex = null;
            Hashtable friendlyUrlIndex = null;

            string queryStringCacheKey = GetQueryStringIndexCacheKeyForPortal(portalId);
            string friendlyUrlCacheKey = GetFriendlyUrlIndexKeyForPortal(portalId);

            BuildUrlIndexes(portalId, provider, options, clOptions, out friendlyUrlIndex, out queryStringIndex);
            StoreIndexes(friendlyUrlIndex, friendlyUrlCacheKey, queryStringIndex, queryStringCacheKey);
        }

        /// <summary>
        /// Both indexes are stored with the same 24-hour timeout, so they normally expire together
        /// and are rebuilt as a pair.
        /// </summary>
        private static void StoreIndexes(Hashtable friendlyUrlIndex, string friendlyUrlCacheKey, Hashtable queryStringIndex, string queryStringCacheKey)
        {
            TimeSpan cacheTimeout = new TimeSpan(24, 0, 0);
            DataCache.SetCache(friendlyUrlCacheKey, friendlyUrlIndex, cacheTimeout);
            DataCache.SetCache(queryStringCacheKey, queryStringIndex, cacheTimeout);
        }

        private static void StoreTabCategoryIndexes(TabCategoryTable tabCategoryIndex, string tcCacheKey, CategoryTabTable categoryTabIndex, string ctCacheKey)
        {
            TimeSpan cacheTimeout = new TimeSpan(24, 0, 0);
            DataCache.SetCache(tcCacheKey, tabCategoryIndex, cacheTimeout);
            DataCache.SetCache(ctCacheKey, categoryTabIndex, cacheTimeout);
        }

        private static string GetFriendlyUrlIndexKeyForPortal(int portalId)
        {
            return string.Format(FriendlyUrlIndexKey, portalId);
        }

        private static string GetQueryStringIndexCacheKeyForPortal(int portalId)
        {
            return string.Format(QueryStringIndexKey, portalId);
        }

        private static string GetCategoryTabCacheKeyForPortal(int portalId)
        {
            return string.Format(CatTabIndexKey, portalId);
        }

        private static string GetTabCategoryCacheKeyForPortal(int portalId)
        {
            return string.Format(TabCatIndexKey, portalId);
        }

        /// <summary>
        /// Replaces a matched product reference in friendlyUrlPath with the product's friendly path
        /// and returns true when a replacement was made. Ids that do not parse or fall below
        /// StartingProductId are left alone, leaving productUrl null. The lookup key for id 42 and
        /// "en-US" is "p42-en-US".
        /// </summary>
        internal static bool MakeProductUrl(CatalookModuleProvider provider, Match productUrlMatch, Regex productUrlRegex,
            string friendlyUrlPath, TabInfo tab, FriendlyUrlOptions options, CatalookUrlOptions clOptions,
            string cultureCode, ref string endingPageName, ref bool useDnnPagePath, ref List<string> messages, out string productUrl)
        {
            bool newUrlReady = false;
            productUrl = null;
            string strItemId = productUrlMatch.Groups["productId"].Value;
            int itemId = 0;
          
            if (int.TryParse(strItemId, out itemId) && (clOptions.StartingProductId <= itemId))
            {
                Hashtable friendlyUrlIndex = null;

                friendlyUrlIndex = GetFriendlyUrlIndex(tab.PortalID, provider, options, clOptions);

                if (friendlyUrlIndex != null)
                {
                    string itemKey = null;

                    itemKey = "p" + itemId.ToString() + "-" + cultureCode;

                    string itemUrl = (string)friendlyUrlIndex[itemKey];

                    if (itemUrl == null)
                    {
                        itemUrl = CheckForMissingItemId(itemId, "product", tab.PortalID, cultureCode,
                            provider, options, clOptions, friendlyUrlIndex, ref messages);
                    }
                    if (itemUrl != null)
                    {
                        // The optional "l" group means the matched text began with a separator, so
                        // the replacement is given a leading slash to keep the path joined.
                        if (productUrlMatch.Groups["l"].Success)
                        {
                            itemUrl = provider.EnsureLeadingChar("/", itemUrl);
                        }
                        messages.Add("Item Friendly Url Replacing : " + friendlyUrlPath + " in Path : " + itemUrl);
                        // Regex.Replace substitutes every match of the product pattern in the
                        // path, not only the match passed in.
                        productUrl = productUrlRegex.Replace(friendlyUrlPath, itemUrl);
                        // On the tab configured to drop the DNN page path, the caller is told to
                        // omit it, so the URL starts with the item path.
                        if (provider.NoDnnPagePathTabId == tab.TabID)
                        {
                            useDnnPagePath = false;
                        }
                        // A successful rewrite always ends the URL with Default.aspx.
                        endingPageName = "Default.aspx";
                        newUrlReady = true;
                    }
                }
            }
            return newUrlReady;
        }

        /// <summary>
        /// Handles every category match in the path. Each match whose id has a path is replaced
        /// with plain string replacement, and the result is true if at least one was replaced. The
        /// index is fetched once, on the first numeric id. Keys use the "c" prefix, e.g.
        /// "c7-en-US".
        /// </summary>
        internal static bool MakeCategoryUrl(CatalookModuleProvider provider, MatchCollection categoryUrlMatches, Regex categoryUrlRegex,
            string friendlyUrlPath, TabInfo tab, FriendlyUrlOptions options, CatalookUrlOptions clOptions,
            string cultureCode, ref string endingPageName, ref bool useDnnPagePath, ref List<string> messages, out string categoryUrl)
        {
            bool newUrlReady = false;
            categoryUrl = friendlyUrlPath;
            Hashtable friendlyUrlIndex = null;
            foreach (Match singleMatch in categoryUrlMatches)
            {

                string strItemId = singleMatch.Groups["categoryId"].Value;
                int itemId = 0;
                if (int.TryParse(strItemId, out itemId))
                {
                    if (friendlyUrlIndex == null)
                    {
                        friendlyUrlIndex = GetFriendlyUrlIndex(tab.PortalID, provider, options, clOptions);
                    }
                    if (friendlyUrlIndex != null)
                    {
                        string itemKey = null;
                        itemKey = "c" + itemId.ToString() + "-" + cultureCode;

                        string itemUrl = (string)friendlyUrlIndex[itemKey];

                        if (itemUrl == null)
                        {
                            itemUrl = CheckForMissingItemId(itemId, "category", tab.PortalID, cultureCode,
                                provider, options, clOptions, friendlyUrlIndex, ref messages);
                        }
                        if (itemUrl != null)
                        {
                            if (singleMatch.Groups["l"].Success)
                            {
                                itemUrl = provider.EnsureLeadingChar("/", itemUrl);
                            }
                            messages.Add("Item Friendly Url Replacing : " + singleMatch.Value + " in friendlyUrlPath " + friendlyUrlPath + " with Path : " + itemUrl);
                            categoryUrl = categoryUrl.Replace(singleMatch.Value, itemUrl);
                            if (provider.NoDnnPagePathTabId == tab.TabID)
                            {
                                useDnnPagePath = false;
                            }
                            endingPageName = "Default.aspx";
                            newUrlReady = true;
                        }
                    }
                }
            }
            return newUrlReady;
        }

        /// <summary>
        /// Works like MakeCategoryUrl for advanced categories, with keys such as "ac7-en-US". It
        /// also takes the first match's "list" and "cpi" group values and appends them to the end
        /// of the result after all replacements.
        /// </summary>
        internal static bool MakeAdvCatUrl(CatalookModuleProvider provider, MatchCollection advCatUrlMatches, Regex advCatUrlRegex,
            string friendlyUrlPath, TabInfo tab, FriendlyUrlOptions options, CatalookUrlOptions clOptions,
            string cultureCode, ref string endingPageName, ref bool useDnnPagePath, ref List<string> messages, out string advCatUrl, 
            CategoryTabTable catTabs)
        {
            bool newUrlReady = false;
            advCatUrl = friendlyUrlPath;
            Hashtable friendlyUrlIndex = null;
            string qs = null, cpi = null;
            foreach (Match singleMatch in advCatUrlMatches)
            {
                if (qs == null && singleMatch.Groups["list"] != null)
                {
                    qs = singleMatch.Groups["list"].Value;
                }
                if (cpi == null && singleMatch.Groups["cpi"] != null)
                {
                    cpi = singleMatch.Groups["cpi"].Value;
                }
                string strItemId = singleMatch.Groups["advCatId"].Value;
                int itemId = 0;
                if (int.TryParse(strItemId, out itemId))
                {
                    if (friendlyUrlIndex == null)
                    {
                        friendlyUrlIndex = GetFriendlyUrlIndex(tab.PortalID, provider, options, clOptions);
                    }
                    if (friendlyUrlIndex != null)
                    {
                        string itemKey = null;
                        itemKey = "ac" + itemId.ToString() + "-" + cultureCode;

                        string itemUrl = (string)friendlyUrlIndex[itemKey];

                        if (itemUrl == null)
                        {
                            itemUrl = CheckForMissingItemId(itemId, "advCategory", tab.PortalID, cultureCode,
                                provider, options, clOptions, friendlyUrlIndex, ref messages);
                        }
                        if (itemUrl != null)
                        {
                                                // When the category is the one assigned to the
                                                // current tab, the page already shows it, so the
                                                // matched text is removed instead of replaced. The
                                                // result still counts as a rewrite.
                                                if (catTabs != null && catTabs.ContainsKey(itemId) && tab.TabID == (int)catTabs[itemId])
                                                {
                                                    messages.Add("Item Friendly Url Replacing : " + singleMatch.Value + " in friendlyUrlPath " + friendlyUrlPath + " with no value," + 
                                                        " cat is associated with tab : " + tab.TabID.ToString());
                                                    advCatUrl = advCatUrl.Replace(singleMatch.Value, "");
                                                    endingPageName = "Default.aspx";
                                                }
                                                else
                                                {
                                                    if (singleMatch.Groups["l"].Success)
                                                    {
                                                        itemUrl = provider.EnsureLeadingChar("/", itemUrl);
                                                    }
                                                    messages.Add("Item Friendly Url Replacing : " + singleMatch.Value + " in friendlyUrlPath " + friendlyUrlPath + " with Path : " + itemUrl);
                                                    advCatUrl = advCatUrl.Replace(singleMatch.Value, itemUrl);
                                                    if (provider.NoDnnPagePathTabId == tab.TabID)
                                                    {
                                                        useDnnPagePath = false;
                                                    }
                                                    endingPageName = "Default.aspx";
                                                }
                            newUrlReady = true;
                        }
                    }
                }
            }
            // The list and cpi values are appended after the loop, so replacements in the middle
            // of the path cannot alter them.
            if (advCatUrl != null && qs != null)
            {
                advCatUrl = advCatUrl + qs;
            }
            if (advCatUrl != null && cpi != null)
            {
                advCatUrl = advCatUrl + cpi;
            }
            return newUrlReady;
        }

        /// <summary>
        /// Merges two query strings that start with "?" or "&amp;". Keys in both are written once,
        /// at the existing position and with the existing key's casing, matched without regard to
        /// case. New-only keys follow. For example, "?a=1&amp;b=2" and "&amp;b=3&amp;c=4" give
        /// "?a=1&amp;b=3&amp;c=4", or "?a=1&amp;b=2&amp;c=4" when the existing string takes
        /// precedence.
        /// </summary>
        internal static string CombineQueryStrings(string existingQs, string newQs, bool existingQsTakesPrecedence)
        {
            string output = existingQs;
            if (!string.IsNullOrEmpty(newQs))
            {
                StringBuilder sb = new StringBuilder();
                // Pairs must be preceded by "?" at the start or by "&" and must contain "="; text
                // that fails this pattern is left out of a rebuilt result.
                Regex queryStringPatternRegex = new Regex("(?<q>^\\?|&)(?<pair>(?<key>[^=]*)=(?<val>[^&]*))",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                MatchCollection queryStringPatternMatches = queryStringPatternRegex.Matches(existingQs);
                MatchCollection newQuerystringPatternMatches = queryStringPatternRegex.Matches(newQs);
                string pairFormat = "{0}{1}={2}";
                List<String> newQueryKeyList = new List<string>();
                foreach (Match singleMatch in queryStringPatternMatches)
                {
                    string key = singleMatch.Groups["key"].Value;
                    string val = singleMatch.Groups["val"].Value;
                    string q = singleMatch.Groups["q"].Value;
                    bool foundKey = false;

                    foreach (Match newMatch in newQuerystringPatternMatches)
                    {
                        string newKey = newMatch.Groups["key"].Value;
                        if (string.Compare(key, newKey, true) == 0)
                        {
                            foundKey = true;
                            if (!existingQsTakesPrecedence)
                            {
                                val = newMatch.Groups["val"].Value;
                            }
                            sb.AppendFormat(pairFormat, q, key, val);
                            newQueryKeyList.Add(key.ToLower());
                            break;
                        }
                    }
                    if (!foundKey)
                    {
                        sb.AppendFormat(pairFormat, q, key, val);
                    }
                }


                string sep = "&";
                // When no existing pairs were written, the first new pair opens the query string
                // with "?", e.g. "" and "&c=4" give "?c=4".
                if (sb.Length == 0)
                {
                    sep = "?";
                }
                foreach (Match singleMatch in newQuerystringPatternMatches)
                {
                    string newKey = singleMatch.Groups["key"].Value;
                    if (!newQueryKeyList.Contains(newKey.ToLower()))
                    {
                        string val = singleMatch.Groups["val"].Value;
                        sb.AppendFormat(pairFormat, sep, newKey, val);
                        sep = "&";
                    }
                }
                // If neither string had any matching pair, the existing string is returned
                // unchanged.
                if (sb.Length > 0)
                {
                    output = sb.ToString();
                }
            }
            return output;
        }

        /// <summary>
        /// Returns true only when the debug value is "true" in any letter case. The value is read
        /// from the "_cpdebug" query string key, or, when checkRequestParams is set and that key is
        /// absent, from the request Params entry "HTTP__CPDEBUG". A missing value counts as off.
        /// </summary>
        internal static bool CheckForDebug(HttpRequest request, NameValueCollection queryStringCol,
         bool checkRequestParams)
        {
            string debugQs = "";
            bool debugOn = false;
            string debugRequestString = "_cpdebug";
            if (queryStringCol != null && queryStringCol[debugRequestString] != null)
            {
                debugQs = queryStringCol[debugRequestString];
            }
            else if (checkRequestParams)
            {
                if (request != null && request.Params != null)
                {
                    debugQs = request.Params.Get("HTTP_" + debugRequestString.ToUpper());
                }
                if (debugQs == null)
                {
                    debugQs = "false";
                }
            }

            switch (debugQs.ToLower())
            {
                case "true":
                    {
                        debugOn = true;
                        break;
                    }
            }

            return debugOn;
        }
    }
}
