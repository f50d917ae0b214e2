/*
 * Declares the data operations the module needs for pages, their redirects and alias skins, user
 * profile actions, user name lookups and 404 logging, and hands out one shared concrete
 * implementation. The static constructor builds that implementation once through DotNetNuke's
 * Reflection.CreateObject for the "data" provider type. Instance then returns the same object to
 * every caller, so callers reach the database only through Instance() and these abstract members.
 */
namespace branoRo.DNN.Modules.UrlMaster
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SqlClient;

    using DotNetNuke;
    using DotNetNuke.Framework;

    using branoRo.DNN.Modules.UrlMaster.Entities;
    using branoRo.DNN.Modules.UrlMaster.DBClasses;

    /// <summary>
    /// abstract data provider class for the UrlMaster User Module
    /// </summary>
    public abstract class DataProvider
    {
        #region "Abstract Methods"

        public abstract TabInfoEx GetTab(int tabId);
        public abstract Dictionary<int, TabInfoEx> GetTabs(int portalId, bool includeAdminTabs, bool includeHostTabs);
        /// <summary>
        /// Same lookup as the overload above, plus a string-to-string map of custom aliases handed
        /// back through the out parameter.
        /// </summary>
        public abstract Dictionary<int, TabInfoEx> GetTabs(int portalId, bool includeAdminTabs, bool includeHostTabs, out Dictionary<string, string> customAliasTabs);
        public abstract ArrayList SearchTabs(int portalId, string searchString);
        public abstract int Save(TabRedirectInfoCol tabRedirects);
        public abstract int Save(TabAliasSkinInfoCol tabAliasSkinInfoCol);
        public abstract List<string> GetCustomAliasesForTabs();

        public abstract Dictionary<int, UserProfileAction> GetUserProfileActions(int portalId);
        public abstract int Save(UserProfileAction action);
        public abstract string GetDisplayNameForUser(int userId, string spaceReplacement, out bool canBeUsedForUrl);
        public abstract string GetUsernameForUser(int userId, string spaceReplacement, out bool canBeUsedForUrl);
        public abstract int GetUserIdForDisplayName(int portalId, string displayName, string spaceReplacement);
        public abstract int GetUserIdForUserName(string username, string spaceReplacement);

        public abstract void Save404Log(Site404LogInfo logEntry, int max404LogSize);
        /// <summary>
        /// Paging is passed by reference so the implementation can write paging details back to the
        /// caller.
        /// </summary>
        public abstract Site404LogInfoCol GetSite404LogsForPortal(int portalId, DateTime startDateTime, DateTime endDateTime, ref PagingInfo paging);
        public abstract void GetRedirectCounts(int portalId, out int customUrlCount, out int redirectUrlCount, out int customAliasCount, out int cultureCodeCount, out int totalCount);

        #endregion

        #region "Shared/Static Methods"

        /// <summary>
        /// Single provider shared by all callers; only CreateProvider assigns it.
        /// </summary>
        private static DataProvider objProvider;

        /// <summary>
        /// Runs once, before the type is first used, so Instance never builds a second provider.
        /// </summary>
        static DataProvider()
        {
            CreateProvider();
        }

        private static void CreateProvider()
        {
            objProvider = (DataProvider)DotNetNuke.Framework.Reflection.CreateObject("data", "branoRo.DNN.Modules.UrlMaster.Data", "branoRo.DNN.Modules.UrlMaster");
        }

        public static DataProvider Instance()
        {
            return objProvider;
        }

        #endregion
    }
}
