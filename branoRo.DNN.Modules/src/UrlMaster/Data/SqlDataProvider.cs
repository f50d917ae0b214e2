/*
 * Reads and writes UrlMaster data in SQL Server: pages are loaded through DNN's TabController and
 * then filled with the redirects and alias skins that the module's stored procedures return. Every
 * call goes through ExecuteReader, which builds the full procedure name from the owner, object
 * qualifier and module prefix worked out once in the constructor. Records are read with IsLoading
 * set and then marked neither new nor dirty, so the Save overloads skip them until something
 * changes them. The Save overloads write new or changed records, delete those marked for deletion,
 * and update the collections they were given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework.Providers;
using branoRo.DNN.Modules.UrlMaster.Entities;

namespace branoRo.DNN.Modules.UrlMaster.Data
{
    /// <summary>
    /// The SQL Server data provider of UrlMaster, created by DataProvider from the "data" provider
    /// of web.config. Pages come from DNN's TabController; their custom urls, redirects and alias
    /// skins, the user profile actions and the 404 log from UrlMaster's stored procedures.
    /// </summary>
    public class SqlDataProvider : DataProvider
    {
        #region Constructors

        /// <summary>
        /// Field initializers run before this body, so _providerConfiguration is already loaded
        /// when it is read here.
        /// </summary>
        public SqlDataProvider()
        {
            // Read the configuration specific information for this provider
            Provider objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));

            // The connection string from DNN's configuration is used first; the provider's own
            // connectionString attribute is read only when that is empty.
            _connectionString = Config.GetConnectionString();
            if (_connectionString.Length == 0)
            {
                _connectionString = objProvider.Attributes["connectionString"];
            }

            // The qualifier always ends up ending in "ifty_": "dnn" becomes "dnn_ifty_", "dnn_"
            // stays "dnn_ifty_", and a missing attribute gives just "ifty_".
            _objectQualifier = objProvider.Attributes["objectQualifier"] ?? "";
            if ((_objectQualifier != "" && _objectQualifier.EndsWith("_") == false))
            {
                _objectQualifier += "_";
            }
            _objectQualifier += "ifty_";

            // A non-empty owner gets a trailing dot, so "dbo" becomes "dbo." and the procedure
            // prefix reads like "dbo.dnn_ifty_um_"; an empty owner adds nothing.
            _databaseOwner = objProvider.Attributes["databaseOwner"] ?? "";
            if (_databaseOwner != "" && _databaseOwner.EndsWith(".") == false)
            {
                _databaseOwner += ".";
            }
        }

        #endregion

        /// <summary>
        /// Selects the "data" section of the provider configuration.
        /// </summary>
        private const string ProviderType = "data";
        // moduleQualifier is used to avoid Stored Procedure name conflicts with database objects
        private const string ModuleQualifier = "um_";

        /// <summary>
        /// All three are set once in the constructor and only read afterwards.
        /// </summary>
        private string _connectionString;
        private string _objectQualifier;
        private string _databaseOwner;

        private ProviderConfiguration _providerConfiguration =
            ProviderConfiguration.GetProviderConfiguration(ProviderType);

        /// <summary>
        /// Builds the procedure name as owner + qualifier + "um_" + name, so "GetTabUrls" becomes,
        /// for example, "dbo.dnn_ifty_um_GetTabUrls". The caller owns the returned reader and must
        /// dispose it.
        /// </summary>
        private SqlDataReader ExecuteReader(string name, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteReader(_connectionString, CommandType.StoredProcedure, _databaseOwner + _objectQualifier + ModuleQualifier + name, parameters);
        }

        /// <summary>
        /// Runs the procedure through a reader and disposes it straight away, so any rows it
        /// returns are thrown away.
        /// </summary>
        private void ExecuteNonQuery(string name, params SqlParameter[] parameters)
        {
            using (SqlDataReader dr = ExecuteReader(name, parameters))
            {
            }
        }

        /// <summary>
        /// A database null reads as an empty string; any other value is cast directly, so the
        /// column must hold text.
        /// </summary>
        private static string GetString(IDataRecord dr, string column)
        {
            return Convert.IsDBNull(dr[column]) ? "" : (string)dr[column];
        }

        /// <summary>
        /// A database null reads as 0, so a missing id or count cannot be told apart from a stored
        /// 0.
        /// </summary>
        private static int GetInt(IDataRecord dr, string column)
        {
            return Convert.IsDBNull(dr[column]) ? 0 : (int)dr[column];
        }

        #region Pages

        /// <summary>
        /// Returns null for an unknown page; otherwise the page is wrapped and filled with only its
        /// own redirects and skins.
        /// </summary>
        public override TabInfoEx GetTab(int tabId)
        {
            TabInfo tab = new TabController().GetTab(tabId);
            if (tab == null)
            {
                return null;
            }
            // FillTabUrls works on a dictionary, so the single page is put into a one-entry
            // dictionary and read back from it.
            Dictionary<int, TabInfoEx> tabs = new Dictionary<int, TabInfoEx>();
            tabs.Add(tabId, new TabInfoEx(tab));
            Dictionary<string, string> customAliasTabs;
            // The alias map is required by FillTabUrls but is not used here.
            FillTabUrls(tabs, tab.PortalID, tabId, out customAliasTabs);
            return tabs[tabId];
        }

        /// <summary>
        /// Convenience overload that drops the alias map.
        /// </summary>
        public override Dictionary<int, TabInfoEx> GetTabs(int portalId, bool includeAdminTabs, bool includeHostTabs)
        {
            Dictionary<string, string> customAliasTabs;
            return GetTabs(portalId, includeAdminTabs, includeHostTabs, out customAliasTabs);
        }

        /// <summary>
        /// The portal's pages (and the host pages when asked), admin pages only when asked; the
        /// out dictionary maps each page id to the alias of its custom urls that name one.
        /// </summary>
        public override Dictionary<int, TabInfoEx> GetTabs(int portalId, bool includeAdminTabs, bool includeHostTabs, out Dictionary<string, string> customAliasTabs)
        {
            Dictionary<int, TabInfoEx> tabs = new Dictionary<int, TabInfoEx>();
            // Host pages are read with portal id -1 and appended to the portal's list.
            ArrayList tabList = new TabController().GetTabs(portalId);
            if (includeHostTabs)
            {
                tabList.AddRange(new TabController().GetTabs(-1));
            }
            foreach (TabInfo tab in tabList)
            {
                // Admin pages are recognised by a TabPath starting with "//Admin"; a page with no
                // TabPath is always kept. The indexer means a page id seen twice keeps its last
                // entry.
                if (includeAdminTabs || tab.TabPath == null || !tab.TabPath.StartsWith("//Admin"))
                {
                    tabs[tab.TabID] = new TabInfoEx(tab);
                }
            }
            // Passing -1 as tabId asks for the urls of the whole portal.
            FillTabUrls(tabs, portalId, -1, out customAliasTabs);
            return tabs;
        }

        /// <summary>
        /// Adds the saved redirects and alias skins to the pages (those of the portal, or of the
        /// one page when tabId is set).
        /// </summary>
        private void FillTabUrls(Dictionary<int, TabInfoEx> tabs, int portalId, int tabId, out Dictionary<string, string> customAliasTabs)
        {
            // Keys and values are the page id and the alias id as text; only the first redirect of
            // a page that has an alias id above 0 is recorded.
            customAliasTabs = new Dictionary<string, string>();
            // The procedure returns two result sets, redirects first and alias skins second, and
            // they are read in that order.
            using (SqlDataReader dr = ExecuteReader("GetTabUrls", new SqlParameter("@PortalId", portalId), new SqlParameter("@TabId", tabId)))
            {
                while (dr.Read())
                {
                    TabInfoEx tab;
                    // Rows for pages that are not in the dictionary, such as admin pages that were
                    // filtered out, are skipped.
                    if (!tabs.TryGetValue((int)dr["TabId"], out tab))
                    {
                        continue;
                    }
                    // The redirect is created with the page's collection as its owner but only
                    // added to it after every field is set.
                    TabRedirectInfo redirect = new TabRedirectInfo(tab.TabRedirects);
                    redirect.IsLoading = true;
                    redirect.TabId = tab.TabID;
                    redirect.SeqNum = (int)dr["SeqNum"];
                    redirect.Url = GetString(dr, "Url");
                    redirect.HttpStatus = GetString(dr, "HttpStatus");
                    redirect.RedirectTabId = GetInt(dr, "RedirectTabId");
                    redirect.CultureCode = GetString(dr, "CultureCode");
                    redirect.PortalAliasId = GetInt(dr, "PortalAliasId");
                    redirect.PortalAliasUsage = (PortalAliasUsageTypes)GetInt(dr, "PortalAliasUsage");
                    // Clearing both flags after loading makes the record look saved, so
                    // Save(TabRedirectInfoCol) leaves it alone until it is changed.
                    redirect.IsNew = false;
                    redirect.IsDirty = false;
                    redirect.IsLoading = false;
                    tab.TabRedirects.Add(redirect);
                    if (redirect.PortalAliasId > 0 && !customAliasTabs.ContainsKey(tab.TabID.ToString()))
                    {
                        customAliasTabs.Add(tab.TabID.ToString(), redirect.PortalAliasId.ToString());
                    }
                }
                // Moves on to the second result set, which holds the alias skins.
                dr.NextResult();
                while (dr.Read())
                {
                    TabInfoEx tab;
                    if (!tabs.TryGetValue((int)dr["TabId"], out tab))
                    {
                        continue;
                    }
                    // A page gets a skin collection only when it has at least one skin row, so
                    // AliasSkins can stay null.
                    if (tab.AliasSkins == null)
                    {
                        tab.AliasSkins = new TabAliasSkinInfoCol(tab);
                    }
                    TabAliasSkinInfo skin = new TabAliasSkinInfo(tab.AliasSkins);
                    skin.IsLoading = true;
                    skin.TabId = tab.TabID;
                    skin.PortalAliasId = (int)dr["PortalAliasId"];
                    skin.SkinSrc = GetString(dr, "SkinSrc");
                    skin.HttpAlias = GetString(dr, "HTTPAlias");
                    skin.CreatedByUserId = GetInt(dr, "CreatedByUserId");
                    skin.LastModifiedByUserId = GetInt(dr, "LastModifiedByUserId");
                    // Dates that are null in the database keep the default value of the property.
                    if (!Convert.IsDBNull(dr["CreatedOnDate"]))
                    {
                        skin.CreatedOnDate = (DateTime)dr["CreatedOnDate"];
                    }
                    if (!Convert.IsDBNull(dr["LastModifiedOnDate"]))
                    {
                        skin.LastModifiedOnDate = (DateTime)dr["LastModifiedOnDate"];
                    }
                    // Same as for redirects: a loaded skin counts as unchanged until it is edited.
                    skin.IsNew = false;
                    skin.IsDirty = false;
                    skin.IsLoading = false;
                    tab.AliasSkins.Add(skin);
                }
            }
        }

        /// <summary>
        /// The procedure only supplies matching page ids; each one is loaded through TabController,
        /// and ids that no longer resolve are left out.
        /// </summary>
        public override ArrayList SearchTabs(int portalId, string searchString)
        {
            ArrayList tabs = new ArrayList();
            TabController tabController = new TabController();
            using (SqlDataReader dr = ExecuteReader("SearchTabs", new SqlParameter("@PortalId", portalId), new SqlParameter("@SearchString", searchString)))
            {
                while (dr.Read())
                {
                    TabInfo tab = tabController.GetTab((int)dr["TabID"]);
                    if (tab != null)
                    {
                        tabs.Add(tab);
                    }
                }
            }
            return tabs;
        }

        /// <summary>
        /// Writes the new and changed custom urls and redirects and deletes those marked for
        /// deletion; the generated (fixed) urls are not stored. Returns how many were written or
        /// deleted.
        /// </summary>
        public override int Save(TabRedirectInfoCol tabRedirects)
        {
            int count = 0;
            // The loop runs over a copy because deleted redirects are removed from tabRedirects
            // during the loop.
            foreach (TabRedirectInfo redirect in new ArrayList(tabRedirects))
            {
                // Fixed urls are never written or deleted here.
                if (redirect.FixedUrl)
                {
                    continue;
                }
                if (redirect.MarkedDelete)
                {
                    // A redirect is identified by its page id and sequence number.
                    ExecuteNonQuery("DeleteTabRedirect", new SqlParameter("@TabId", redirect.TabId), new SqlParameter("@SeqNum", redirect.SeqNum));
                    tabRedirects.Remove(redirect.Key);
                    count++;
                }
                else if (redirect.IsNew || redirect.IsDirty)
                {
                    // Null text fields are sent as empty strings, and a missing HTTP status is
                    // sent as "200".
                    ExecuteNonQuery("SaveTabRedirect",
                        new SqlParameter("@TabId", redirect.TabId),
                        new SqlParameter("@SeqNum", redirect.SeqNum),
                        new SqlParameter("@Url", redirect.Url ?? ""),
                        new SqlParameter("@HttpStatus", redirect.HttpStatus ?? "200"),
                        new SqlParameter("@RedirectTabId", redirect.RedirectTabId),
                        new SqlParameter("@CultureCode", redirect.CultureCode ?? ""),
                        new SqlParameter("@PortalAliasId", redirect.PortalAliasId),
                        new SqlParameter("@PortalAliasUsage", (int)redirect.PortalAliasUsage));
                    // Once written, the redirect counts as saved, so a second Save call skips it.
                    // For example, one deletion, two edits and one unchanged redirect give a count
                    // of 3.
                    redirect.IsNew = false;
                    redirect.IsDirty = false;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// A page without alias skins has none to save.
        /// </summary>
        public override int Save(TabAliasSkinInfoCol tabAliasSkinInfoCol)
        {
            int count = 0;
            if (tabAliasSkinInfoCol == null)
            {
                return count;
            }
            // The loop runs over a copy because deleted skins are removed from the collection
            // during the loop.
            foreach (TabAliasSkinInfo skin in new ArrayList(tabAliasSkinInfoCol))
            {
                if (skin.MarkedDelete)
                {
                    // A skin is identified by its page id and portal alias id.
                    ExecuteNonQuery("DeleteTabAliasSkin", new SqlParameter("@TabId", skin.TabId), new SqlParameter("@PortalAliasId", skin.PortalAliasId));
                    tabAliasSkinInfoCol.Remove(skin.Key);
                    count++;
                }
                else if (skin.IsNew || skin.IsDirty)
                {
                    // Dates are sent as they stand on the record; for a loaded skin they are the
                    // stored values or the defaults kept when they were null.
                    ExecuteNonQuery("SaveTabAliasSkin",
                        new SqlParameter("@TabId", skin.TabId),
                        new SqlParameter("@PortalAliasId", skin.PortalAliasId),
                        new SqlParameter("@SkinSrc", skin.SkinSrc ?? ""),
                        new SqlParameter("@CreatedByUserId", skin.CreatedByUserId),
                        new SqlParameter("@CreatedOnDate", skin.CreatedOnDate),
                        new SqlParameter("@LastModifiedByUserId", skin.LastModifiedByUserId),
                        new SqlParameter("@LastModifiedOnDate", skin.LastModifiedOnDate));
                    skin.IsNew = false;
                    skin.IsDirty = false;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// One entry for each row, in the order the procedure returns them; duplicates are not
        /// removed.
        /// </summary>
        public override List<string> GetCustomAliasesForTabs()
        {
            List<string> aliases = new List<string>();
            using (SqlDataReader dr = ExecuteReader("GetCustomAliases"))
            {
                while (dr.Read())
                {
                    aliases.Add((string)dr["HTTPAlias"]);
                }
            }
            return aliases;
        }

        public override void GetRedirectCounts(int portalId, out int customUrlCount, out int redirectUrlCount, out int customAliasCount, out int cultureCodeCount, out int totalCount)
        {
            // Every count starts at 0, so all stay 0 when the procedure returns no row; only the
            // first row is read.
            customUrlCount = redirectUrlCount = customAliasCount = cultureCodeCount = totalCount = 0;
            using (SqlDataReader dr = ExecuteReader("GetRedirectCounts", new SqlParameter("@PortalId", portalId)))
            {
                if (dr.Read())
                {
                    customUrlCount = GetInt(dr, "CustomUrlCount");
                    redirectUrlCount = GetInt(dr, "RedirectUrlCount");
                    customAliasCount = GetInt(dr, "CustomAliasCount");
                    cultureCodeCount = GetInt(dr, "CultureCodeCount");
                    totalCount = GetInt(dr, "TotalCount");
                }
            }
        }

        #endregion

        #region Users

        /// <summary>
        /// Results are keyed by portal id, so when two rows share a portal the later one replaces
        /// the earlier.
        /// </summary>
        public override Dictionary<int, UserProfileAction> GetUserProfileActions(int portalId)
        {
            Dictionary<int, UserProfileAction> actions = new Dictionary<int, UserProfileAction>();
            using (SqlDataReader dr = ExecuteReader("GetUserProfileActions", new SqlParameter("@PortalId", portalId)))
            {
                while (dr.Read())
                {
                    // The action is created with no owning collection.
                    UserProfileAction action = new UserProfileAction(null);
                    action.IsLoading = true;
                    action.PortalId = (int)dr["PortalId"];
                    action.DestinationTabId = (int)dr["DestinationTabId"];
                    action.ParameterName = GetString(dr, "ParameterName");
                    action.DoRedirect = (bool)dr["DoRedirect"];
                    action.AllowOtherParameters = (bool)dr["AllowOtherParameters"];
                    action.OtherParameters = GetString(dr, "OtherParameters");
                    action.ProfileType = GetString(dr, "ProfileType");
                    // A loaded action counts as unchanged until it is edited.
                    action.IsNew = false;
                    action.IsDirty = false;
                    action.IsLoading = false;
                    actions[action.PortalId] = action;
                }
            }
            return actions;
        }

        /// <summary>
        /// Writes the portal's action, or deletes it when it is marked for deletion.
        /// </summary>
        public override int Save(UserProfileAction action)
        {
            // Actions are keyed by portal alone, so deleting removes that portal's action.
            if (action.MarkedDelete)
            {
                ExecuteNonQuery("DeleteUserProfileAction", new SqlParameter("@PortalId", action.PortalId));
                return 1;
            }
            // Null text fields are sent as empty strings; the method reports 1 whether it writes
            // or deletes.
            ExecuteNonQuery("SaveUserProfileAction",
                new SqlParameter("@PortalId", action.PortalId),
                new SqlParameter("@DestinationTabId", action.DestinationTabId),
                new SqlParameter("@ParameterName", action.ParameterName ?? ""),
                new SqlParameter("@DoRedirect", action.DoRedirect),
                new SqlParameter("@AllowOtherParameters", action.AllowOtherParameters),
                new SqlParameter("@OtherParameters", action.OtherParameters ?? ""),
                new SqlParameter("@ProfileType", action.ProfileType ?? ""));
            action.IsNew = false;
            action.IsDirty = false;
            return 1;
        }

        /// <summary>
        /// The user's display name with spaces replaced; it can be used in a url when nothing but
        /// letters, digits and the replacement is left.
        /// </summary>
        public override string GetDisplayNameForUser(int userId, string spaceReplacement, out bool canBeUsedForUrl)
        {
            return GetUserName(userId, "DisplayName", spaceReplacement, out canBeUsedForUrl);
        }

        public override string GetUsernameForUser(int userId, string spaceReplacement, out bool canBeUsedForUrl)
        {
            return GetUserName(userId, "Username", spaceReplacement, out canBeUsedForUrl);
        }

        /// <summary>
        /// Reads only the first row that GetUser returns and takes the requested column from it.
        /// </summary>
        private string GetUserName(int userId, string column, string spaceReplacement, out bool canBeUsedForUrl)
        {
            string name = null;
            using (SqlDataReader dr = ExecuteReader("GetUser", new SqlParameter("@UserId", userId)))
            {
                if (dr.Read())
                {
                    // Each space becomes the replacement, so "big cat" with "-" gives "big-cat".
                    name = GetString(dr, column).Replace(" ", spaceReplacement);
                }
            }
            // No user row, or an empty column, gives a null or empty name that is marked as
            // unusable.
            canBeUsedForUrl = !string.IsNullOrEmpty(name);
            if (canBeUsedForUrl)
            {
                // The replacement is removed before the check, so it is allowed whatever it is
                // made of; besides it only letters, digits, '-', '_' and '.' are allowed. With
                // "-", "big-cat" passes but "big&cat" fails on '&'.
                foreach (char c in name.Replace(spaceReplacement, ""))
                {
                    if (!char.IsLetterOrDigit(c) && c != '-' && c != '_' && c != '.')
                    {
                        canBeUsedForUrl = false;
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// The space replacement is passed to the procedure, so the name can be matched in its url
        /// form.
        /// </summary>
        public override int GetUserIdForDisplayName(int portalId, string displayName, string spaceReplacement)
        {
            return GetUserId("GetUserIdForDisplayName", new SqlParameter("@PortalId", portalId), new SqlParameter("@DisplayName", displayName), new SqlParameter("@SpaceReplacement", spaceReplacement));
        }

        public override int GetUserIdForUserName(string username, string spaceReplacement)
        {
            return GetUserId("GetUserIdForUserName", new SqlParameter("@Username", username), new SqlParameter("@SpaceReplacement", spaceReplacement));
        }

        /// <summary>
        /// The id of the only user found, else -1.
        /// </summary>
        private int GetUserId(string procedure, params SqlParameter[] parameters)
        {
            // Every row is counted and the last id kept, so one row gives its id while no rows or
            // two rows give -1.
            int userId = -1;
            int found = 0;
            using (SqlDataReader dr = ExecuteReader(procedure, parameters))
            {
                while (dr.Read())
                {
                    userId = (int)dr["UserID"];
                    found++;
                }
            }
            return found == 1 ? userId : -1;
        }

        #endregion

        #region 404 log

        /// <summary>
        /// Adds the entry and keeps only the portal's newest max404LogSize entries.
        /// </summary>
        public override void Save404Log(Site404LogInfo logEntry, int max404LogSize)
        {
            // Null text fields are sent as empty strings; trimming to the newest max404LogSize
            // entries is left to the procedure, which gets the size as @MaxLogSize.
            ExecuteNonQuery("Save404Log",
                new SqlParameter("@Site404Id", logEntry.Site404Id),
                new SqlParameter("@RequestDateTime", logEntry.RequestDateTime),
                new SqlParameter("@PortalId", logEntry.PortalId),
                new SqlParameter("@PortalAliasId", logEntry.PortalAliasId),
                new SqlParameter("@TabId", logEntry.TabId),
                new SqlParameter("@Referer", logEntry.Referer ?? ""),
                new SqlParameter("@Url", logEntry.Url ?? ""),
                new SqlParameter("@OriginalUrl", logEntry.OriginalUrl ?? ""),
                new SqlParameter("@UserAgent", logEntry.UserAgent ?? ""),
                new SqlParameter("@HostAddress", logEntry.HostAddress ?? ""),
                new SqlParameter("@HostName", logEntry.HostName ?? ""),
                new SqlParameter("@MaxLogSize", max404LogSize));
        }

        /// <summary>
        /// One page of the portal's 404 entries between the dates, newest first; the paging gets
        /// the total number of entries.
        /// </summary>
        public override Site404LogInfoCol GetSite404LogsForPortal(int portalId, DateTime startDateTime, DateTime endDateTime, ref PagingInfo paging)
        {
            // The procedure returns two result sets: first a single row with the total count, then
            // the entries of the page.
            Site404LogInfoCol logs = new Site404LogInfoCol();
            using (SqlDataReader dr = ExecuteReader("GetSite404Logs",
                new SqlParameter("@PortalId", portalId),
                new SqlParameter("@StartDateTime", startDateTime),
                new SqlParameter("@EndDateTime", endDateTime),
                new SqlParameter("@PageNumber", Math.Max(1, paging.PageNumber)),
                new SqlParameter("@PageSize", paging.PageSize)))
            {
                // When no count row comes back, TotalRows keeps the value it had.
                if (dr.Read())
                {
                    paging.TotalRows = (int)dr["TotalRows"];
                }
                // Moves on to the second result set, which holds the entries themselves.
                dr.NextResult();
                while (dr.Read())
                {
                    // Each entry is created with the result collection as its owner and marked
                    // unchanged once its fields are set.
                    Site404LogInfo entry = new Site404LogInfo(logs);
                    entry.IsLoading = true;
                    entry.Site404Id = (Guid)dr["Site404Id"];
                    entry.SequenceNum = GetInt(dr, "SequenceNum");
                    entry.RequestDateTime = (DateTime)dr["RequestDateTime"];
                    entry.PortalId = GetInt(dr, "PortalId");
                    entry.PortalAliasId = GetInt(dr, "PortalAliasId");
                    entry.TabId = GetInt(dr, "TabId");
                    entry.Referer = GetString(dr, "Referer");
                    entry.Url = GetString(dr, "Url");
                    entry.OriginalUrl = GetString(dr, "OriginalUrl");
                    entry.UserAgent = GetString(dr, "UserAgent");
                    entry.HostAddress = GetString(dr, "HostAddress");
                    entry.HostName = GetString(dr, "HostName");
                    entry.TabName = GetString(dr, "TabName");
                    entry.HttpAlias = GetString(dr, "HTTPAlias");
                    entry.IsNew = false;
                    entry.IsDirty = false;
                    entry.IsLoading = false;
                    logs.Add(entry);
                }
            }
            return logs;
        }

        #endregion
    }
}
