/*
 * Creates one SqlDataProvider in the static constructor and returns it from Instance. Callers use
 * it to load blog entries, blogs, categories and tags for building URLs.
 */
using System.Collections.Generic;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider.Data {
    using branoRo.DNN.Modules.BlogFriendlyUrlProvider.Entities;
    internal abstract class DataProvider {
        private static DataProvider objProvider = null;

        /// <summary>
        /// Returns a tab's entries, blogs, categories and tags through out parameters, plus the
        /// flag UrlController uses to choose version-6 query-string names.
        /// </summary>
        internal abstract void GetBlogEntriesForTab(int tabId, string cultureCode, int startingItemId, out BlogEntryInfoCol entries, out BlogInfoCol blogs, out CategoryInfoCol cats, out TagInfoCol tags, out bool isBlog6);
        internal abstract Dictionary<int, BlogInfo> GetBlogsForPortal(int portalId);
        internal abstract BlogEntryInfo GetBlogEntry(int itemId, string cultureCode);

        static DataProvider() {
            CreateProvider();
        }

        // Create the underlying Provider
        private static void CreateProvider() {
            objProvider = new SqlDataProvider();
        }

        public static DataProvider Instance() {
            return objProvider;
        }
    }
}
