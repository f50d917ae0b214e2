/*
 * Turns Property Agent links into friendly paths by way of two lookups per tab, kept in the DNN
 * data cache. The Make*Url methods take a regex match on a page url, find the item's key in the
 * friendly-path lookup and put the stored path in place of the match; archive paths come straight
 * from the match. Either lookup, when it is not cached, is rebuilt by BuildIndexes, which fills
 * and caches both together, so a rebuild through one getter also refreshes the other. The licence
 * region checks the licence file against the requested host and builds the debug text.
 */
namespace branoRo.PropertyAgent.ModuleFriendlyUrlProvider
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Web;
    using DotNetNuke.Common;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Data;
    using DotNetNuke.Entities.Tabs;
    using Microsoft.ApplicationBlocks.Data;
    using branoRo.DNN.Modules.UrlMaster;
    using branoRo.PropertyAgent.ModuleFriendlyUrlProvider.Entities;

    /// <summary>
    /// Builds and caches, per tab, the two lookups of the properties shown on it: item key to
    /// friendly path ("a" property, "c" property type, "u" author) and lowercased friendly path to
    /// query string.
    /// </summary>
    internal partial class UrlController
    {
        /// <summary>
        /// Cache key formats, one cache entry per tab id, so each tab's lookups are built and
        /// expire separately.
        /// </summary>
        private const string FriendlyUrlIndexKey = "ifty_pap_FriendlyUrls_Tab{0}";
        private const string QueryStringIndexKey = "ifty_pap_QueryStrings_Tab{0}";
        private const string LicenceFile = "DesktopModules\\branoRo.PropertyAgentFriendlyUrlProvider\\Licence\\branoRo.PropertyAgentFriendlyUrlProvider.Licence.xml";

        #region Url building
        /// <summary>
        /// Refuses a non-numeric "artid" group and any id below the provider's starting property
        /// id, so such links keep their plain form; otherwise looks up the key "a" plus the id.
        /// </summary>
        internal static bool MakeArticleUrl(PropertyAgentModuleProvider provider, Match m, Regex articlePath, string friendlyUrlPath, TabInfo tab, FriendlyUrlOptions options, TabUrlOptions tabOptions, string cultureCode, ref string endingPageName, ref bool useDnnPagePath, ref List<string> messages, out string friendlyPath)
        {
            int propertyId;
            friendlyPath = null;
            if (!int.TryParse(m.Groups["artid"].Value, out propertyId) || propertyId < provider.StartingPropertyId)
            {
                return false;
            }
            return ReplaceFromIndex(provider, "a" + propertyId, m, articlePath, friendlyUrlPath, tab, options, tabOptions, ref endingPageName, ref useDnnPagePath, ref messages, out friendlyPath);
        }

        /// <summary>
        /// The "authid" group is used as captured, with no numeric check; an unknown id simply
        /// misses in the lookup and returns false.
        /// </summary>
        internal static bool MakeAuthorUrl(PropertyAgentModuleProvider provider, Match m, Regex authorPath, string friendlyUrlPath, TabInfo tab, FriendlyUrlOptions options, TabUrlOptions tabOptions, string cultureCode, ref string endingPageName, ref bool useDnnPagePath, ref List<string> messages, out string friendlyPath)
        {
            return ReplaceFromIndex(provider, "u" + m.Groups["authid"].Value, m, authorPath, friendlyUrlPath, tab, options, tabOptions, ref endingPageName, ref useDnnPagePath, ref messages, out friendlyPath);
        }

        internal static bool MakeCategoryUrl(PropertyAgentModuleProvider provider, Match m, Regex categoryPath, string friendlyUrlPath, TabInfo tab, FriendlyUrlOptions options, TabUrlOptions tabOptions, string cultureCode, ref string endingPageName, ref bool useDnnPagePath, ref List<string> messages, out string friendlyPath)
        {
            return ReplaceFromIndex(provider, "c" + m.Groups["catid"].Value, m, categoryPath, friendlyUrlPath, tab, options, tabOptions, ref endingPageName, ref useDnnPagePath, ref messages, out friendlyPath);
        }

        /// <summary>
        /// An archive becomes "yyyy" or "yyyy/mm".
        /// </summary>
        internal static bool MakeArchiveUrl(PropertyAgentModuleProvider provider, Match m, Regex archivePath, string friendlyUrlPath, TabInfo tab, FriendlyUrlOptions options, TabUrlOptions tabOptions, string cultureCode, ref string endingPageName, ref bool useDnnPagePath, ref List<string> messages, out string friendlyPath)
        {
            // Archives need no lookup: a match without a "yyyy" group returns false and leaves
            // friendlyPath null.
            friendlyPath = null;
            if (!m.Groups["yyyy"].Success)
            {
                return false;
            }
            string archive = m.Groups["yyyy"].Value + (m.Groups["mm"].Success ? "/" + m.Groups["mm"].Value : "");
            // The archive part always gets a leading "/", unlike indexed items, which get one only
            // when the "l" group matched.
            friendlyPath = archivePath.Replace(friendlyUrlPath, "/" + archive);
            SetNoPagePath(provider, tab, ref endingPageName, ref useDnnPagePath);
            messages.Add("Archive Friendly Url : " + archive);
            return true;
        }

        /// <summary>
        /// Shared by the article, author and category builders: returns false with a message when
        /// the key is not in the tab's lookup, else replaces the regex matches in friendlyUrlPath
        /// and adjusts the page options.
        /// </summary>
        private static bool ReplaceFromIndex(PropertyAgentModuleProvider provider, string key, Match m, Regex path, string friendlyUrlPath, TabInfo tab, FriendlyUrlOptions options, TabUrlOptions tabOptions, ref string endingPageName, ref bool useDnnPagePath, ref List<string> messages, out string friendlyPath)
        {
            friendlyPath = null;
            Hashtable index = GetFriendlyUrlIndex(tab.TabID, tab.PortalID, provider, options, tabOptions);
            string itemUrl = (string)index[key];
            if (itemUrl == null)
            {
                messages.Add("Property Agent item " + key + " not found for page " + tab.TabID);
                return false;
            }
            // The "l" group decides whether a "/" goes in front of the stored path; the stored
            // paths themselves never start with one.
            friendlyPath = path.Replace(friendlyUrlPath, (m.Groups["l"].Success ? "/" : "") + itemUrl);
            SetNoPagePath(provider, tab, ref endingPageName, ref useDnnPagePath);
            messages.Add("Property Agent Friendly Url Replacing : " + m.Value + " with : " + itemUrl);
            return true;
        }

        /// <summary>
        /// Every replaced url ends in "Default.aspx", but only the tab named by NoDnnPagePathTabId
        /// drops the DNN page path.
        /// </summary>
        private static void SetNoPagePath(PropertyAgentModuleProvider provider, TabInfo tab, ref string endingPageName, ref bool useDnnPagePath)
        {
            if (provider.NoDnnPagePathTabId == tab.TabID)
            {
                useDnnPagePath = false;
            }
            endingPageName = "Default.aspx";
        }
        #endregion

        #region Indexes
        internal static Hashtable GetFriendlyUrlIndex(int tabId, int portalId, PropertyAgentModuleProvider provider, FriendlyUrlOptions options, TabUrlOptions tabOptions)
        {
            // A cache miss rebuilds both lookups; the query-string lookup built alongside is
            // cached by BuildIndexes and not needed here.
            Hashtable friendlyUrlIndex = DataCache.GetCache<Hashtable>(string.Format(FriendlyUrlIndexKey, tabId));
            if (friendlyUrlIndex == null)
            {
                Hashtable queryStringIndex;
                BuildIndexes(tabId, portalId, provider, options, tabOptions, out friendlyUrlIndex, out queryStringIndex);
            }
            return friendlyUrlIndex;
        }

        internal static Hashtable GetQueryStringIndex(int tabId, int portalId, PropertyAgentModuleProvider provider, FriendlyUrlOptions options, TabUrlOptions tabOptions, bool forceRebuild)
        {
            // forceRebuild skips the cache read, so both lookups are read from the database again
            // and replace the cached ones.
            Hashtable queryStringIndex = forceRebuild ? null : DataCache.GetCache<Hashtable>(string.Format(QueryStringIndexKey, tabId));
            if (queryStringIndex == null)
            {
                Hashtable friendlyUrlIndex;
                BuildIndexes(tabId, portalId, provider, options, tabOptions, out friendlyUrlIndex, out queryStringIndex);
            }
            return queryStringIndex;
        }

        /// <summary>
        /// Reads the properties, property types and authors of the Property Agent module on the
        /// tab and builds both lookups; a property's path is its type's path and its custom field
        /// values, a type's path its name or description (with its parents' for the hierarchy
        /// style), an author's "author/" and the display name.
        /// </summary>
        private static void BuildIndexes(int tabId, int portalId, PropertyAgentModuleProvider provider, FriendlyUrlOptions options, TabUrlOptions tabOptions, out Hashtable friendlyUrlIndex, out Hashtable queryStringIndex)
        {
            friendlyUrlIndex = new Hashtable();
            queryStringIndex = new Hashtable();
            // Without tab options, the provider's starting property id is used and the remaining
            // settings are passed as null.
            if (tabOptions == null)
            {
                tabOptions = new TabUrlOptions(tabId, provider.StartingPropertyId, null, null, null);
            }
            DataProvider data = DataProvider.Instance();
            Dictionary<int, string[]> types = new Dictionary<int, string[]>();
            List<int[]> properties = new List<int[]>();
            Dictionary<int, SortedList<int, string>> values = new Dictionary<int, SortedList<int, string>>();
            // The stored procedure must return four result sets in this order: properties,
            // property types, authors, custom field values; each NextResult call moves to the next
            // set.
            using (SqlDataReader dr = SqlHelper.ExecuteReader(data.ConnectionString, CommandType.StoredProcedure, data.DatabaseOwner + data.ObjectQualifier + "ifty_pap_GetPropertiesForTab", new SqlParameter("@TabId", tabId)))
            {
                while (dr.Read())
                {
                    properties.Add(new int[] { (int)dr["PropertyID"], (int)dr["PropertyTypeID"] });
                }
                dr.NextResult();
                while (dr.Read())
                {
                    // Each type is stored as { parent id, name, description }; Convert.ToString
                    // turns a database null into "", so a type with no parent stops the hierarchy
                    // walk in TypePath.
                    types[(int)dr["PropertyTypeID"]] = new string[] { Convert.ToString(dr["ParentID"]), (string)dr["Name"], Convert.ToString(dr["Description"]) };
                }
                dr.NextResult();
                while (dr.Read())
                {
                    // Authors are added first, so their paths take precedence in the query-string
                    // lookup over any type or property path that would come out the same.
                    string authorPath = provider.CleanNameForUrl("author", options) + "/" + provider.CleanNameForUrl((string)dr["DisplayName"], options);
                    AddToIndexes(friendlyUrlIndex, queryStringIndex, "u" + dr["UserID"], authorPath, "&articleType=AuthorView&authorId=" + dr["UserID"], provider, tabId);
                }
                dr.NextResult();
                while (dr.Read())
                {
                    int propertyId = (int)dr["PropertyID"];
                    if (!values.ContainsKey(propertyId))
                    {
                        values[propertyId] = new SortedList<int, string>();
                    }
                    // Values are keyed by custom field id; a repeated field for one property keeps
                    // the last value read.
                    values[propertyId][(int)dr["CustomFieldID"]] = Convert.ToString(dr["CustomValue"]);
                }
            }
            // Types go in before properties, so a property whose path equals a type path is caught
            // by the collision check further down.
            foreach (int typeId in types.Keys)
            {
                AddToIndexes(friendlyUrlIndex, queryStringIndex, "c" + typeId, TypePath(typeId, types, tabOptions, provider, options), "&articleType=CategoryView&categoryId=" + typeId, provider, tabId);
            }
            foreach (int[] property in properties)
            {
                // Properties below the tab's starting id get no entry; their article links then
                // find no key and stay unchanged.
                if (property[0] < tabOptions.StartingPropertyId)
                {
                    continue;
                }
                List<string> names = new List<string>();
                // The property's name joins the non-empty values of the tab's custom fields in the
                // order the options list them; for example, fields 3 then 1 with values "Sea View"
                // and "Flat" give "Sea View Flat" before cleaning.
                foreach (int fieldId in tabOptions.CustomFieldIds)
                {
                    string value;
                    if (values.ContainsKey(property[0]) && values[property[0]].TryGetValue(fieldId, out value) && value.Length > 0)
                    {
                        names.Add(value);
                    }
                }
                string name = provider.CleanNameForUrl(string.Join(" ", names.ToArray()), options);
                if (name.Length == 0)
                {
                    // With no usable field values, the name falls back to "property", the
                    // punctuation replacement and the id; for example, with "-", property 42
                    // becomes "property-42".
                    name = "property" + options.PunctuationReplacement + property[0];
                }
                string path = (types.ContainsKey(property[1]) ? TypePath(property[1], types, tabOptions, provider, options) + "/" : "") + name;
                // A path already taken (compared in lower case) gets the punctuation replacement
                // and the property id added; for example, two properties named "flat" of type
                // "apartments", ids 12 then 15, become "apartments/flat" and "apartments/flat-15"
                // with "-".
                if (queryStringIndex.ContainsKey(path.ToLower()))
                {
                    path += options.PunctuationReplacement + property[0];
                }
                AddToIndexes(friendlyUrlIndex, queryStringIndex, "a" + property[0], path, "&articleType=ArticleView&articleId=" + property[0], provider, tabId);
            }
            // The data cache stores both lookups with this 24-hour span as a sliding expiration,
            // so each read pushes the expiry back.
            TimeSpan cacheTimeout = new TimeSpan(24, 0, 0);
            DataCache.SetCache(string.Format(FriendlyUrlIndexKey, tabId), friendlyUrlIndex, cacheTimeout);
            DataCache.SetCache(string.Format(QueryStringIndexKey, tabId), queryStringIndex, cacheTimeout);
        }

        private static string TypePath(int typeId, Dictionary<int, string[]> types, TabUrlOptions tabOptions, PropertyAgentModuleProvider provider, FriendlyUrlOptions options)
        {
            List<string> names = new List<string>();
            int current = typeId;
            // Walks from the type up through its parents, putting each name in front; the walk
            // stops after 20 names, so a loop in parent ids cannot run forever.
            while (types.ContainsKey(current) && names.Count < 20)
            {
                string[] type = types[current];
                // Uses the description only when the options ask for it and it is not empty;
                // otherwise uses the name.
                string name = tabOptions.PropertyTypeSource == PropertyTypeUrlSource.PropertyTypeDescription && type[2].Length > 0 ? type[2] : type[1];
                names.Insert(0, provider.CleanNameForUrl(name, options));
                // Only the hierarchy style climbs to the parent; a flat style, or a parent id that
                // does not parse, ends the walk after one name.
                if (tabOptions.PropertyTypeStyle != PropertyTypeUrlStyle.PropertyTypeHierarchy || !int.TryParse(type[0], out current))
                {
                    break;
                }
            }
            return string.Join("/", names.ToArray());
        }

        private static void AddToIndexes(Hashtable friendlyUrlIndex, Hashtable queryStringIndex, string key, string path, string queryString, PropertyAgentModuleProvider provider, int tabId)
        {
            // The first entry for a key wins; later duplicates are ignored rather than throwing
            // from Hashtable.Add.
            if (!friendlyUrlIndex.ContainsKey(key))
            {
                friendlyUrlIndex.Add(key, path);
            }
            // This works together with SetNoPagePath: on the tab whose friendly urls drop the page
            // path, the query string names the tab itself.
            if (provider.NoDnnPagePathTabId == tabId)
            {
                queryString = "?tabid=" + tabId + queryString;
            }
            // Query-string keys are the lower-cased path, so lookups must lower-case the incoming
            // path; the first path added keeps its query string.
            if (!queryStringIndex.ContainsKey(path.ToLower()))
            {
                queryStringIndex.Add(path.ToLower(), queryString);
            }
        }
        #endregion

        #region Licence
        /// <summary>
        /// Debug output is asked for with "pagdebug=true" in the query string.
        /// </summary>
        internal static bool CheckForDebug(HttpRequest request, NameValueCollection queryString, bool defaultValue)
        {
            bool isDebug;
            // A missing query string, a missing "pagdebug" value or a value that bool.TryParse
            // rejects all give defaultValue; the request argument is not read.
            return bool.TryParse(queryString == null ? null : queryString["pagdebug"], out isDebug) ? isDebug : defaultValue;
        }

        /// <summary>
        /// Checks the provider's licence file against the requested domain; the key must be
        /// signed, current and name the domain. Returns the debug text when asked for.
        /// </summary>
        internal static string CheckDebugData(Uri requestUri, bool isDebug, PropertyAgentModuleProvider provider, out string messageHtml, out bool isValid, out object tip)
        {
            tip = null;
            isValid = false;
            string debug;
            // The licence file is looked for at a fixed path under the site's physical folder.
            string path = Path.Combine(Globals.ApplicationMapPath, LicenceFile);
            if (!File.Exists(path))
            {
                debug = "No licence file at " + path;
            }
            else
            {
                try
                {
                    branoRo.Licensing.LicenceKey key = new branoRo.Licensing.LicenceKey(path);
                    // Accepted only when all three checks pass: the key is valid for its own
                    // licence version, it has not expired, and it matches the request host.
                    isValid = key.IsValid(key.LicenceVersion) && !key.IsExpired && key.MatchDomain(requestUri.Host);
                    debug = "Licence for " + key.CustomerName + (isValid ? " accepted" : " refused") + " for " + requestUri.Host;
                }
                catch (Exception ex)
                {
                    debug = "Licence refused: " + ex.Message;
                }
            }
            // The notice is HTML-encoded and given only when the licence is not accepted; callers
            // get null otherwise.
            messageHtml = isValid ? null : "<div class='licenceMessage'>" + HttpUtility.HtmlEncode(provider.FriendlyName + " is not licensed for " + requestUri.Host) + "</div>";
            return isDebug ? debug : null;
        }
        #endregion
    }
}
