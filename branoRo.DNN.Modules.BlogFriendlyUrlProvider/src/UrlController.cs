/*
 * Builds and caches two lookup tables per tab for blog friendly URLs. One maps typed IDs such as
 * "e42" or "b7" to friendly paths, and the other maps lower-cased paths back to query-string
 * fragments. Both come from one BuildBlogUrlIndexes pass over data from DataProvider, and
 * StoreIndexes writes them together with a single blog-version flag shared by all tabs, so the
 * getters and RebuildBlogIndexes always replace the pair at once. The Make*FriendlyUrl helpers
 * produce the path text, and other helpers cache blogs per portal and entries by ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DNNPortal = DotNetNuke.Entities.Portals.PortalController;
using DNNTabs = DotNetNuke.Entities.Tabs.TabController;
using DNNPages = DotNetNuke.Entities.Tabs.TabController;
using DNNTabInfo = DotNetNuke.Entities.Tabs.TabInfo;

using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using branoRo.DNN.Modules.UrlMaster;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider {
    using branoRo.DNN.Modules.BlogFriendlyUrlProvider.Entities;
    using branoRo.DNN.Modules.UrlMaster;

    internal class UrlController {

        /// <summary>
        /// {0} is the tab ID, so tab 57 uses "ifty_bmp_BlogUrls_Tab57". BlogCacheKey takes the
        /// portal ID. The entries and version keys have no placeholder and are shared across tabs
        /// and portals.
        /// </summary>
        private const string FriendlyUrlIndexKey = "ifty_bmp_BlogUrls_Tab{0}";
        private const string QueryStringIndexKey = "ifty_bmp_BlogQueryString_Tab{0}";
        private const string BlogCacheKey = "ifty_bmp_Blogs_{0}";
        private const string BlogEntriesCacheKey = "ifty_bmp_BlogEntries";
        private const string BlogVersionCacheKey = "ifty_bmp_blogVersion";

        /// <summary>
        /// Returns the ID-to-path index for a tab. On a cache miss it rebuilds, and it re-caches
        /// the query-string index too, so both tables come from the same build. On a hit, isBlog6
        /// is the shared cached flag; after a rebuild it comes from the loaded data.
        /// </summary>
        internal static System.Collections.Hashtable GetBlogFriendlyUrlIndex(int tabId, int portalId, string locale, int startingEntryId, BlogModuleProvider provider, out bool isBlog6) {
            // check index cache
            string FriendlyUrlCacheKey = GetFriendlyUrlIndexKeyForTab(tabId);
            Hashtable friendlyUrlIndex = DotNetNuke.Common.Utilities.DataCache.GetCache<Hashtable>(FriendlyUrlCacheKey);
            isBlog6 = DotNetNuke.Common.Utilities.DataCache.GetCache<bool>(BlogVersionCacheKey);

            if (friendlyUrlIndex == null) {
                // create index for tab
                string queryStringCacheKey = GetQueryStringIndexCacheKeyForTab(tabId);
                Hashtable queryStringIndex = null;

                BuildBlogUrlIndexes(tabId, portalId, locale, startingEntryId, provider, out friendlyUrlIndex, out queryStringIndex, out isBlog6);

                StoreIndexes(friendlyUrlIndex, FriendlyUrlCacheKey,
                    queryStringIndex, queryStringCacheKey, isBlog6);
            }

            // Set on both the cached and the rebuilt path, so the provider carries the flag that
            // matches the returned index.
            provider.IsV6 = isBlog6;

            return friendlyUrlIndex;
        }
        /// <summary>
        /// Works like GetBlogFriendlyUrlIndex but returns the path-to-query-string table.
        /// forceRebuild rebuilds and re-caches both tables even when one is cached.
        /// </summary>
        internal static System.Collections.Hashtable GetBlogQueryStringIndex(int tabId, int portalId, string locale, int startingEntryId, BlogModuleProvider provider, bool forceRebuild, out bool isBlog6) {
            // get index
            string QueryStringCacheKey = GetQueryStringIndexCacheKeyForTab(tabId);
            Hashtable queryStringIndex = DotNetNuke.Common.Utilities.DataCache.GetCache<Hashtable>(QueryStringCacheKey);
            isBlog6 = DataCache.GetCache<bool>(BlogVersionCacheKey);

            if (queryStringIndex == null || forceRebuild) {
                // create index for tab
                string FriendlyUrlCacheKey = GetFriendlyUrlIndexKeyForTab(tabId);
                Hashtable friendlyUrlIndex = null;

                BuildBlogUrlIndexes(tabId, portalId, locale, startingEntryId, provider, out friendlyUrlIndex, out queryStringIndex, out isBlog6);

                StoreIndexes(friendlyUrlIndex, FriendlyUrlCacheKey,
                    queryStringIndex, QueryStringCacheKey, isBlog6);
            }

            provider.IsV6 = isBlog6;

            return queryStringIndex;
        }
        /// <summary>
        /// Always reloads the data and replaces both cached tables and the version flag for the
        /// tab.
        /// </summary>
        internal static void RebuildBlogIndexes(int tabId, int portalId, string locale, int startingEntryId, BlogModuleProvider provider, out bool isBlog6) {
            Hashtable friendlyUrlIndex = null;
            Hashtable queryStringIndex = null;

            string queryStringCacheKey = GetQueryStringIndexCacheKeyForTab(tabId);
            string friendlyUrlCacheKey = GetFriendlyUrlIndexKeyForTab(tabId);

            BuildBlogUrlIndexes(tabId, portalId, locale, startingEntryId, provider,
                out friendlyUrlIndex, out queryStringIndex, out isBlog6);

            StoreIndexes(friendlyUrlIndex, friendlyUrlCacheKey,
                queryStringIndex, queryStringCacheKey, isBlog6);
        }

        private static string GetFriendlyUrlIndexKeyForTab(int tabId) {
            return String.Format(FriendlyUrlIndexKey, tabId);
        }
        private static string GetQueryStringIndexCacheKeyForTab(int tabId) {
            return String.Format(QueryStringIndexKey, tabId);
        }
        /// <summary>
        /// All three values get the same 24-hour lifetime. The version key is shared, so the tab
        /// rebuilt last sets the flag that every tab reads on its next cache hit.
        /// </summary>
        private static void StoreIndexes(Hashtable friendlyUrlIndex, string friendlyUrlCacheKey, Hashtable queryStringIndex, string queryStringCacheKey, bool isBlog6) {
            TimeSpan moduleCacheTimeout = new TimeSpan(24, 0, 0);
            DotNetNuke.Common.Utilities.DataCache.SetCache(friendlyUrlCacheKey, friendlyUrlIndex, moduleCacheTimeout);
            DotNetNuke.Common.Utilities.DataCache.SetCache(queryStringCacheKey, queryStringIndex, moduleCacheTimeout);
            DotNetNuke.Common.Utilities.DataCache.SetCache(BlogVersionCacheKey, isBlog6, moduleCacheTimeout);
        }

        /// <summary>
        /// Loads the tab's data once and fills both tables. A type letter on each ID key keeps the
        /// kinds apart: entry 42 is "e42", while blog 42 is "b42". The second table is keyed by
        /// lower-cased paths, so lookups in it must be lower-cased as well. When two items give the
        /// same key, the first one added is kept.
        /// </summary>
        private static void BuildBlogUrlIndexes(int tabId, int portalId, string locale, int startingItemId, BlogModuleProvider provider, out Hashtable friendlyUrlIndex, out Hashtable queryStringIndex, out bool isBlog6) {
            friendlyUrlIndex = new Hashtable();
            queryStringIndex = new Hashtable();

            BlogEntryInfoCol entries = null;
            BlogInfoCol blogs = null;
            TagInfoCol tags = null;
            CategoryInfoCol cats = null;
            Data.DataProvider.Instance().GetBlogEntriesForTab(tabId, locale, startingItemId,
                out entries, out blogs, out cats, out tags, out isBlog6);

            // If entries or blogs are missing, nothing is indexed and both tables stay empty.
            if (entries != null && blogs != null) {
                foreach (BlogEntryInfo entry in entries) {
                    string key = "e" + entry.ItemId.ToString();
                    string url = MakeBlogEntryFriendlyUrl(entry.Title, entry.AddedDate, provider);

                    if (!friendlyUrlIndex.ContainsKey(key))
                        friendlyUrlIndex.Add(key, url);

                    string lowerUrl = url.ToLower();

                    // Version-6 data uses Post= and older data uses EntryId=, so entry 42 gives
                    // "&Post=42" or "&EntryId=42".
                    string value = null;
                    if (isBlog6)
                        value = "&Post=" + entry.ItemId.ToString();
                    else
                        value = "&EntryId=" + entry.ItemId.ToString();

                    // When the portal doesn't always use the DNN page path, the tab ID goes first:
                    // tab 57 and entry 42 give "?TabId=57&Post=42".
                    if (!provider.AlwaysUsesDnnPagePath(portalId))
                        value = "?TabId=" + tabId.ToString() + value;

                    if (!queryStringIndex.ContainsKey(lowerUrl))
                        queryStringIndex.Add(lowerUrl, value);

                    // When a punctuation replacement is set, a second URL is built with the
                    // replacement blanked. If it differs, it maps to the same fragment, so both
                    // spellings resolve to this entry.
                    if (provider.Options.PunctuationReplacement != "") {
                        FriendlyUrlOptions options = provider.Options.Clone();
                        options.PunctuationReplacement = "";
                        string lowerUrlNoReplacement = MakeBlogEntryFriendlyUrl(entry.Title, entry.AddedDate, provider, options).ToLower();
                        if (lowerUrlNoReplacement != lowerUrl) {
                            if (!queryStringIndex.ContainsKey(lowerUrlNoReplacement))
                                queryStringIndex.Add(lowerUrlNoReplacement, value);
                        }
                    }
                }
                foreach (BlogInfo blog in blogs) {
                    string key = "b" + blog.BlogId.ToString();
                    string url = MakeBlogFriendlyUrl(blog, provider, provider.Options);

                    if (!friendlyUrlIndex.ContainsKey(key))
                        friendlyUrlIndex.Add(key, url);

                    string lowerUrl = url.ToLower();

                    string value = null;
                    // Version 6 uses Blog= and older data uses BlogId=. Unlike the other kinds,
                    // blog fragments never get a TabId prefix.
                    if (!isBlog6)
                        value = "&BlogId=" + blog.BlogId.ToString();
                    else
                        value = "&Blog=" + blog.BlogId.ToString();

                    if (!queryStringIndex.ContainsKey(lowerUrl))
                        queryStringIndex.Add(lowerUrl, value);

                    if (provider.Options.PunctuationReplacement != "") {
                        FriendlyUrlOptions options = provider.Options.Clone();
                        options.PunctuationReplacement = "";
                        string lowerUrlNoReplacement = MakeBlogFriendlyUrl(blog, provider, options).ToLower();

                        if (lowerUrlNoReplacement != lowerUrl) {
                            if (!queryStringIndex.ContainsKey(lowerUrlNoReplacement))
                                queryStringIndex.Add(lowerUrlNoReplacement, value);
                        }
                    }
                }

                // Categories get one path each and the fragment "&catid=N" whatever the version,
                // with the same TabId rule as entries.
                foreach (CategoryInfo cat in cats) {
                    string key = "c" + cat.CatId.ToString();
                    string url = MakeCategoryFriendlyUrl(cat, provider, provider.Options);

                    if (!friendlyUrlIndex.ContainsKey(key))
                        friendlyUrlIndex.Add(key, url);

                    string lowerUrl = url.ToLower();

                    string value = "&catid=" + cat.CatId.ToString();
                    if (!provider.AlwaysUsesDnnPagePath(portalId))
                        value = "?TabId=" + tabId.ToString() + value;

                    if (!queryStringIndex.ContainsKey(lowerUrl))
                        queryStringIndex.Add(lowerUrl, value);
                }
                foreach (TagInfo tag in tags) {
                    string key = "t" + tag.TagId.ToString();
                    string url = MakeTagFriendlyUrl(tag, provider, provider.Options);

                    if (!friendlyUrlIndex.ContainsKey(key))
                        friendlyUrlIndex.Add(key, url);

                    string lowerUrl = url.ToLower();

                    string value = null;

                    // Version 6 uses term= and older data uses tagid=, so tag 9 gives "&term=9" or
                    // "&tagid=9".
                    if (isBlog6)
                        value = "&term=" + tag.TagId.ToString();
                    else
                        value = "&tagid=" + tag.TagId.ToString();

                    if (!provider.AlwaysUsesDnnPagePath(portalId))
                        value = "?TabId=" + tabId.ToString() + value;

                    if (!queryStringIndex.ContainsKey(lowerUrl))
                        queryStringIndex.Add(lowerUrl, value);
                }
            }
        }
        /// <summary>
        /// In date style, 4 July 2012 gives "2012/07/04/" plus the cleaned title, with month and
        /// day padded to two digits. Otherwise the path is the cleaned title alone. A non-empty
        /// PostPath is cleaned with the same options and put in front with a slash, giving
        /// "P/2012/07/04/...".
        /// </summary>
        internal static string MakeBlogEntryFriendlyUrl(string title, DateTime date, BlogModuleProvider provider, FriendlyUrlOptions options) {
            string titlePart = provider.CleanNameForUrl(title, options);

            string url = "";
            if (provider.BlogPostUrlStyle == BlogModuleProvider.BlogPostUrlOptions.Date_Style) {
                url = String.Format("{0}/{1}/{2}/{3}", date.Year, date.Month.ToString("00"), date.Day.ToString("00"), titlePart);
            } else {
                url = titlePart;
            }

            String entryPath = provider.PostPath;
            if (!string.IsNullOrEmpty(entryPath)) {
                entryPath = provider.CleanNameForUrl(entryPath, options);
                url = entryPath + "/" + url;
            }

            return url;
        }
        /// <summary>
        /// Uses the provider's own options, as the primary index entries do.
        /// </summary>
        internal static string MakeBlogEntryFriendlyUrl(string title, DateTime date, BlogModuleProvider provider) {
            return MakeBlogEntryFriendlyUrl(title, date, provider, provider.Options);
        }
        internal static string MakeBlogFriendlyUrl(BlogInfo blog, BlogModuleProvider provider, FriendlyUrlOptions options) {
            bool isFriendly;
            return MakeBlogFriendlyUrl(blog, provider, options, out isFriendly);
        }
        /// <summary>
        /// provider.BlogTitle picks the source field, and unknown values fall to Title. isFriendly
        /// is false for the "BlogId/N" fallback. That fallback is used for None and whenever
        /// cleaning gives an empty string, so blog 7 with a blank display name becomes "BlogId/7".
        /// </summary>
        internal static string MakeBlogFriendlyUrl(BlogInfo blog, BlogModuleProvider provider, FriendlyUrlOptions options, out bool isFriendly) {
            string result = "";

            switch (provider.BlogTitle) {
                case BlogModuleProvider.BlogTitleOptions.Display_Name:
                    isFriendly = true;
                    result = provider.CleanNameForUrl(blog.DisplayName, options);
                    break;
                case BlogModuleProvider.BlogTitleOptions.Username:
                    isFriendly = true;
                    result = provider.CleanNameForUrl(blog.Username, options);
                    break;
                case BlogModuleProvider.BlogTitleOptions.None:
                    isFriendly = false;
                    result = "BlogId/" + blog.BlogId.ToString();
                    break;
                case BlogModuleProvider.BlogTitleOptions.Title:
                default:
                    result = provider.CleanNameForUrl(blog.Title, options);
                    isFriendly = true;
                    break;
            }
            if (result == "") {
                result = "BlogId/" + blog.BlogId.ToString();
                isFriendly = false;
            }
            return result;
        }

        /// <summary>
        /// The path is CatPath, cleaned and followed by a slash, plus the slug with a trailing
        /// ".aspx" (5 characters) cut off; the slug itself isn't cleaned. Slug "news.aspx" under
        /// cleaned path P gives "P/news". A null or empty slug gives "catid/N" with no CatPath.
        /// </summary>
        internal static string MakeCategoryFriendlyUrl(CategoryInfo cat, BlogModuleProvider provider, FriendlyUrlOptions friendlyUrlOptions) {
            string result = "";
            string path = provider.CatPath;
            if (path != null && path != "")
                path = provider.CleanNameForUrl(path, friendlyUrlOptions) + "/";
            else
                path = "";

            string name = cat.Slug;
            if (name != null && name != "") {
                if (name.EndsWith(".aspx"))
                    name = name.Substring(0, name.Length - 5);
                result = path + name;
            } else
                result = "catid/" + cat.CatId.ToString();

            return result;
        }
        /// <summary>
        /// Same rules as MakeCategoryFriendlyUrl, using TagPath and falling back to "tagid/N".
        /// </summary>
        internal static string MakeTagFriendlyUrl(TagInfo tag, BlogModuleProvider provider, FriendlyUrlOptions friendlyUrlOptions) {
            string result = "";
            string path = provider.TagPath;
            if (path != null && path != "")
                path = provider.CleanNameForUrl(path, friendlyUrlOptions) + "/";
            else
                path = "";

            string name = tag.Slug;
            if (name != null && name != "") {
                if (name.EndsWith(".aspx"))
                    name = name.Substring(0, name.Length - 5);
                result = path + name;
            } else {
                result = "tagid/" + tag.TagId.ToString();
            }

            return result;
        }

        /// <summary>
        /// Looks up the alias for this host name and portal, then delegates; a missing alias yields
        /// null.
        /// </summary>
        internal static string FriendlyUrl(int tabId, int portalId, string httpAlias, string controlKey, params string[] additionalParameters) {
            String url = null;

            PortalAliasController portalAliasController = new PortalAliasController();
            PortalAliasInfo portalAlias = portalAliasController.GetPortalAlias(httpAlias, portalId);

            url = FriendlyUrl(tabId, portalId, portalAlias, controlKey, additionalParameters);

            return url;
        }

        /// <summary>
        /// Builds settings for the tab under that alias and lets NavigateURL form the URL.
        /// </summary>
        internal static string FriendlyUrl(int tabId, int portalId, PortalAliasInfo portalAlias, String controlKey, params string[] additionalParameters) {
            String url = null;
            if (portalAlias != null) {
                PortalSettings portalSettings = new PortalSettings(tabId, portalAlias);
                url = Globals.NavigateURL(tabId, portalSettings, controlKey, additionalParameters);
            }

            return url;
        }
        /// <summary>
        /// Tries the cached blogs first. On a miss it reloads, bypassing the cache, so a blog added
        /// since the cache was filled is still found. It returns null only when the fresh load also
        /// lacks the ID.
        /// </summary>
        internal static BlogInfo GetBlog(int portalId, int blogId) {
            Dictionary<int, BlogInfo> blogs = GetBlogs(portalId, false);

            if (blogs.ContainsKey(blogId)) {
                return blogs[blogId];
            } else {
                blogs = GetBlogs(portalId, true);
                if (blogs.ContainsKey(blogId)) {
                    return blogs[blogId];
                } else
                    return null;
            }
        }

        /// <summary>
        /// The entry cache is keyed by entry ID alone, so the culture passed on the first load
        /// decides what later calls for that ID get. A null from the provider is stored as well,
        /// and later calls return that null without querying again.
        /// </summary>
        internal static BlogEntryInfo GetEntry(int entryId, string cultureCode) {
            BlogEntryInfo entry = null;
            bool found = false;

            Hashtable entries = DataCache.GetCache<Hashtable>(BlogEntriesCacheKey);
            if (entries == null) {
                entries = new Hashtable();
            } else {
                if (entries.ContainsKey(entryId)) {
                    entry = (BlogEntryInfo) entries[entryId];
                    found = true;
                }
            }
            if (!found) {
                entry = Data.DataProvider.Instance().GetBlogEntry(entryId, cultureCode);

                // Stored without the explicit 24-hour timeout used for the indexes.
                entries.Add(entryId, entry);
                DataCache.SetCache(BlogEntriesCacheKey, entries);
            }

            return entry;
        }

        /// <summary>
        /// Skips the cache read when bypassCache is set. A missing dictionary is loaded from the
        /// provider, and only a non-null result is cached.
        /// </summary>
        private static Dictionary<int, BlogInfo> GetBlogs(int portalId, bool bypassCache) {
            String key = String.Format(BlogCacheKey, portalId);
            Dictionary<int, BlogInfo> blogs = null;

            if (!bypassCache)
                blogs = DataCache.GetCache<Dictionary<int, BlogInfo>>(key);

            if (blogs == null || bypassCache) {
                blogs = Data.DataProvider.Instance().GetBlogsForPortal(portalId);

                if (blogs != null) {
                    DataCache.SetCache(key, blogs);
                }
            }
            return blogs;
        }

        /// <summary>
        /// Returns a flat list of alternating keys and values and drops any key equal to "tabid" in
        /// any case. "TabId=57&amp;Post=42" gives ["Post", "42"]. A part with no '=' gives its key
        /// with a null value. A leading '?' stays on the first key, so "?TabId" is kept, and a
        /// leading '&amp;' adds an empty key with a null value.
        /// </summary>
        internal static List<string> GetParmsFromQueryString(string entryQs) {
            string[] origParms = entryQs.Split('&');
            List<string> result = new List<string>();
            foreach (string nextParm in origParms) {
                string[] parts = nextParm.Split('=');

                string key = null;
                string value = null;
                if (parts.GetUpperBound(0) >= 0)
                    key = parts[0];
                if (parts.GetUpperBound(0) > 0)
                    value = parts[1];

                if (key != null && key.ToLower() != "tabid") {
                    result.Add(key);
                    result.Add(value);
                }
            }

            return result;
        }

    }
}
