// Stand-in for the DotNetNuke host: pages (tabs), read from the Tabs table.
namespace DotNetNuke.Entities.Tabs
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using DotNetNuke.Data;

    [Serializable]
    public class TabInfo
    {
        public TabInfo()
        {
            BreadCrumbs = new ArrayList();
            Modules = new ArrayList();
            Panes = new ArrayList();
        }

        public int TabID { get; set; }
        public int TabOrder { get; set; }
        public int PortalID { get; set; }
        public string TabName { get; set; }
        public bool IsVisible { get; set; }
        public int ParentId { get; set; }
        public int Level { get; set; }
        public string IconFile { get; set; }
        public bool DisableLink { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string KeyWords { get; set; }
        public bool IsDeleted { get; set; }
        public string Url { get; set; }
        public string SkinSrc { get; set; }
        public string SkinPath { get; set; }
        public string ContainerSrc { get; set; }
        public string ContainerPath { get; set; }
        /// <summary>
        /// The names of the page and its parents, each behind "//", for example "//About//Team".
        /// </summary>
        public string TabPath { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int RefreshInterval { get; set; }
        public string PageHeadText { get; set; }
        public bool IsSecure { get; set; }
        public bool IsSuperTab { get; set; }
        public bool HasChildren { get; set; }
        public ArrayList BreadCrumbs { get; set; }
        public ArrayList Modules { get; set; }
        public ArrayList Panes { get; set; }

        /// <summary>
        /// IconFile, DisableLink, RefreshInterval and PageHeadText are not read and stay at their
        /// defaults (null, false, 0), unlike DotNetNuke, which fills them from the page's row.
        /// </summary>
        internal static TabInfo Fill(IDataReader reader)
        {
            TabInfo tab = new TabInfo();
            tab.TabID = Convert.ToInt32(reader["TabID"]);
            tab.TabOrder = Convert.ToInt32(reader["TabOrder"]);
            tab.PortalID = Convert.ToInt32(reader["PortalID"]);
            tab.TabName = Convert.ToString(reader["TabName"]);
            tab.IsVisible = Convert.ToBoolean(reader["IsVisible"]);
            tab.ParentId = reader["ParentId"] == DBNull.Value ? -1 : Convert.ToInt32(reader["ParentId"]);
            tab.Level = Convert.ToInt32(reader["Level"]);
            tab.Title = Convert.ToString(reader["Title"]);
            tab.Description = Convert.ToString(reader["Description"]);
            tab.KeyWords = Convert.ToString(reader["KeyWords"]);
            tab.IsDeleted = Convert.ToBoolean(reader["IsDeleted"]);
            tab.Url = Convert.ToString(reader["Url"]);
            tab.SkinSrc = Convert.ToString(reader["SkinSrc"]);
            tab.ContainerSrc = Convert.ToString(reader["ContainerSrc"]);
            tab.TabPath = Convert.ToString(reader["TabPath"]);
            tab.StartDate = reader["StartDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["StartDate"]);
            tab.EndDate = reader["EndDate"] == DBNull.Value ? DateTime.MaxValue : Convert.ToDateTime(reader["EndDate"]);
            tab.IsSecure = Convert.ToBoolean(reader["IsSecure"]);
            tab.IsSuperTab = tab.PortalID == -1;
            tab.HasChildren = Convert.ToInt32(reader["ChildCount"]) > 0;
            return tab;
        }
    }

    /// <summary>
    /// Pages keyed by their TabID.
    /// </summary>
    [Serializable]
    public class TabCollection : Dictionary<int, TabInfo>
    {
    }

    public class TabController
    {
        private const string SelectTabs = "SELECT t.*, (SELECT COUNT(*) FROM Tabs c WHERE c.ParentId = t.TabID) AS ChildCount FROM Tabs t ";

        private static List<TabInfo> ReadTabs(string where, params object[] namesAndValues)
        {
            List<TabInfo> tabs = new List<TabInfo>();
            using (IDataReader reader = DataProvider.Instance().ExecuteSql(SelectTabs + where + " ORDER BY t.PortalID, t.TabOrder", namesAndValues))
            {
                while (reader.Read())
                {
                    tabs.Add(TabInfo.Fill(reader));
                }
            }
            return tabs;
        }

        public TabInfo GetTab(int tabId)
        {
            List<TabInfo> tabs = ReadTabs("WHERE t.TabID = @TabID", "@TabID", tabId);
            return tabs.Count > 0 ? tabs[0] : null;
        }

        /// <summary>
        /// portalId and ignoreCache are ignored and every call reads the database, unlike
        /// DotNetNuke, which looks the page up in the portal's cached tabs unless ignoreCache is
        /// set.
        /// </summary>
        public TabInfo GetTab(int tabId, int portalId, bool ignoreCache)
        {
            return GetTab(tabId);
        }

        /// <summary>
        /// The page with this name in the portal (-1: a host page), or null.
        /// </summary>
        public TabInfo GetTabByName(string tabName, int portalId)
        {
            List<TabInfo> tabs = ReadTabs("WHERE t.TabName = @TabName AND t.PortalID = @PortalID", "@TabName", tabName, "@PortalID", portalId);
            return tabs.Count > 0 ? tabs[0] : null;
        }

        public TabCollection GetTabsByPortal(int portalId)
        {
            TabCollection collection = new TabCollection();
            foreach (TabInfo tab in ReadTabs("WHERE t.PortalID = @PortalID", "@PortalID", portalId))
            {
                collection.Add(tab.TabID, tab);
            }
            return collection;
        }

        public ArrayList GetTabs(int portalId)
        {
            return new ArrayList(ReadTabs("WHERE t.PortalID = @PortalID", "@PortalID", portalId));
        }

        public ArrayList GetAllTabs()
        {
            return new ArrayList(ReadTabs(""));
        }
    }
}
