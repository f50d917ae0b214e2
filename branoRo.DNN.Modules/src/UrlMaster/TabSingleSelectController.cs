using System;
using System.Collections;
using System.Collections.Generic;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;

namespace branoRo.DNN.Modules.UrlMaster
{
    /// <summary>
    /// Caches filtered tab lists already split into pages. Every cache key is recorded so that
    /// FlushTabs can remove them all.
    /// </summary>
    internal class TabSingleSelectController
    {

        # region Constants

        /// <summary>
        /// The key covers portal, page size, the four flags and the search text, but not the page
        /// number, because one entry holds all pages. For example, portal 0, size 20, all flags
        /// false and no search gives "tabs-pid0_ps20_sa-False_sh-False_sd-False_sx-False_se".
        /// </summary>
        private const string tabsKeyPattern = "tabs-pid{0}_ps{1}_sa-{2}_sh-{3}_sd-{4}_sx-{5}_se{6}";

        private const string tabsKeysKey = "tabs-keys";
        # endregion

        # region Private-Methods

        /// <summary>
        /// Gets the cache key for the page
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="showAdmin"></param>
        /// <param name="showHost"></param>
        /// <param name="showDeleted"></param>
        /// <param name="showExpired"></param>
        /// <param name="pageSize"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        private static string GetTabsKey(int portalId, bool showAdmin, bool showHost, bool showDeleted, bool showExpired, int pageSize, string search)
        {
            // A null search shares its cache entry with an empty search.
            if (search == null)
            {
                search = "";
            }
            return string.Format(tabsKeyPattern, portalId, pageSize, showAdmin, showHost, showDeleted, showExpired, search);
        }



        # endregion

        # region Internal-Methods

        /// <summary>
        /// Clears the cache of stored lists of tabs
        /// </summary>
        internal static void FlushTabs()
        {

            // Removes each recorded entry first and then the key list itself.
            List<string> keys = (List<string>)DataCache.GetCache(tabsKeysKey);
            if (keys != null)
            {
                foreach (string key in keys)
                {
                    DataCache.RemoveCache(key);
                }
            }
            DataCache.RemoveCache(tabsKeysKey);
        }


        /// <summary>
        /// Stores a key for the cache of tab names
        /// </summary>
        /// <param name="tabKey"></param>
        private static void StoreTabKey(string tabKey)
        {
            // Read-modify-write of the shared key list. A key is recorded only once.
            List<string> keys = (List<string>)DataCache.GetCache(tabsKeysKey);
            if (keys == null)
            {
                keys = new List<string>();
            }
            if (!keys.Contains(tabKey)) 
            {
                keys.Add(tabKey);
            }
            DataCache.SetCache(tabsKeysKey, keys);
        }


        /// <summary>
        /// Retrieves a list of tabs for the portal
        /// </summary>
        /// <param name="portalId">Portal Id</param>
        /// <param name="searchString">String to search names for</param>
        /// <param name="showAdmin">Whether to show the admin tabs</param>
        /// <param name="showHost">Whether to show Host tabs</param>
        /// <param name="showDeleted">Whether to show deleted tabs</param>
        /// <param name="showExpired">Whether to show expired tabs</param>
        /// <param name="page">Page to display</param>
        /// <param name="pageSize">Number of tabs per page</param>
        /// <param name="numPages">Returns the Number of Pages available</param>
        /// <param name="selTabId">Id of the selected tab</param>
        /// <param name="selTabIdFound">Returns whether the selected tab id has been found</param>
        /// <returns>List of TabInfo Objects that match the parameters</returns>
        internal static List<TabBasicInfo> GetTabs(int portalId, string searchString, bool showAdmin, bool showHost, bool showDeleted, bool showExpired, int page, int pageSize, out int numPages, int selTabId, out bool selTabIdFound)
        {
            // A selTabId below 1 means no selection, so it counts as found.
            selTabIdFound = (selTabId < 1);
            string tabsKey = GetTabsKey(portalId, showAdmin, showHost, showDeleted, showExpired, pageSize, searchString);
            int total = 0;
            Dictionary<int, List<TabBasicInfo>> tabPages = 
                (Dictionary<int, List<TabBasicInfo>>)DataCache.GetCache(tabsKey);
            if (tabPages == null)
            {
                tabPages = new Dictionary<int, List<TabBasicInfo>>();
                ArrayList tabsArray = null;
                if ((searchString == null) || (searchString == ""))
                {

                    TabController tc = new TabController();

                    // A portalId of -1 or below lists the tabs of all portals.
                    if (portalId > -1)
                    {
                        tabsArray = tc.GetTabs(portalId);
                    }
                    else
                    {
                        tabsArray = tc.GetAllTabs();
                    }

                }
                else
                {
                    tabsArray = DataProvider.Instance().SearchTabs(portalId, searchString);
                }
                int count = 0;
                int pageno = 1;
                List<TabBasicInfo> pageItems = new List<TabBasicInfo>();
                bool add;
                foreach (TabInfo tab in tabsArray)
                {

                    add = true;

                    if ((tab.IsDeleted) && (!showDeleted)) 
                    {
                        add = false;
                    }
                    // An EndDate of DateTime.MinValue means the tab never expires.
                    if (add && (tab.EndDate > DateTime.MinValue) && (tab.EndDate < DateTime.Now) && (!showExpired)) 
                    {
                        add = false;
                    }
                    if (add && (tab.TabPath.StartsWith("//Host"))  && (!showHost))
                    {
                        add = false;
                    }
                    // don't show admin tabs if they are to be hidden
                    if (add && (tab.TabPath.StartsWith("//Admin")) && (!showAdmin))
                    {
                        add = false;
                    }

                    if (add) 
                    {
                        // A full page is closed before the next tab is added, and pages are
                        // numbered from 1. For example, 45 tabs at size 20 give pages of 20, 20
                        // and 5.
                        if (count == pageSize)
                        {
                            tabPages.Add(pageno, pageItems);
                            count = 0;
                            pageItems = new List<TabBasicInfo>();
                            pageno++;
                        }
                        pageItems.Add(new TabBasicInfo(tab));

                        count++;
                        total++;
                        // The selected tab is found only on the requested page, as it is from
                        // the cache below.
                        if (selTabId == tab.TabID && pageno == page) 
                        {
                            selTabIdFound = true;
                        }
                    }

                }
                if (pageItems.Count > 0)
                {
                    tabPages.Add(pageno, pageItems);
                    pageno++;
                }

                DataCache.SetCache(tabsKey, tabPages);
                // stash a reference to the key so we can flush it
                StoreTabKey(tabsKey);
            }
            else
            {
                foreach (int i in tabPages.Keys)
                {
                    total += tabPages[i].Count;
                }
                if (selTabId > 0 && tabPages.ContainsKey(page)) 
                {
                    foreach (TabBasicInfo tab in tabPages[page])
                    {
                        if (tab.TabId == selTabId) 
                        {
                            selTabIdFound = true;
                            break;
                        }
                    }
                }
            }

            // Rounds up: 45/20 = 2.25 + 0.49999 rounds to 3, and 40/20 = 2.0 + 0.49999 rounds to
            // 2.
            numPages = (int)Math.Round((total / (double)pageSize) + .49999);
            // No matching tabs still reports one page.
            if (numPages == 0)
            {
                numPages = 1;
            }

            List<TabBasicInfo> val = null;
            // A page number that does not exist falls back to page 1. The result is null when no
            // tab matched.
            if (tabPages.ContainsKey(page))
            {
                val = tabPages[page];
            }
            else if (tabPages.Count > 0)
            {
                val = tabPages[1];
            }
            return val;
        }

        # endregion

    }
}
