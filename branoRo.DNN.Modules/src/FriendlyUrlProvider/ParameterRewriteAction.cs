using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Tabs;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    /// <summary>
    /// A custom rewrite of a page's parameters: a regular expression to look for and what it is
    /// rewritten to, for a page (TabId), every page (-1) or the site root (-3).
    /// </summary>
    [Serializable()]
    public class ParameterRewriteAction
    {
        public string Name { get; set; }
        public string LookFor { get; set; }
        public string RewriteTo { get; set; }
        public int TabId { get; set; }
        public int PortalId { get; set; }
        public bool ForSiteRoot { get; set; }
    }

    internal static class XmlHelpers
    {
        /// <summary>
        /// The page ids of a rules file entry: its comma-separated tabIds, then the pages named in
        /// its ';'-separated tabNames; -1 (every page) when it gives neither.
        /// </summary>
        internal static List<int> TabIdsFromAttributes(string tabIdsString, string tabNamesString, int portalId, ref List<string> messages)
        {
            List<int> tabIds = new List<int>();
            if (!string.IsNullOrEmpty(tabIdsString))
            {
                foreach (string tabIdString in tabIdsString.Split(','))
                {
                    int tabId;
                    if (int.TryParse(tabIdString.Trim(), out tabId))
                    {
                        tabIds.Add(tabId);
                    }
                }
            }
            if (!string.IsNullOrEmpty(tabNamesString))
            {
                TabController tabController = new TabController();
                foreach (string tabName in tabNamesString.Split(';'))
                {
                    TabInfo tab = tabController.GetTabByName(tabName.Trim(), portalId);
                    if (tab != null)
                    {
                        tabIds.Add(tab.TabID);
                    }
                    else
                    {
                        messages.Add("Page not found: " + tabName);
                    }
                }
            }
            if (string.IsNullOrEmpty(tabIdsString) && string.IsNullOrEmpty(tabNamesString))
            {
                tabIds.Add(-1);
            }
            return tabIds;
        }
    }
}
