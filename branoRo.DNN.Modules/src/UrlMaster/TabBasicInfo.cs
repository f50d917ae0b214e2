/*
 * Copies a tab's ID, name and level once at construction into a read-only, serializable object,
 * and can also render the name indented by its level.
 */
using System;
using DotNetNuke.Entities.Tabs;

namespace branoRo.DNN.Modules.UrlMaster
{
    [Serializable]
    internal class TabBasicInfo
    {
        private int _tabId;
        private string _tabName;
        private int _level;

        internal TabBasicInfo(TabInfo tab)
        {
            this._tabId = tab.TabID;
            this._tabName = tab.TabName;
            this._level = tab.Level;
        }

        internal int TabId
        {
            get { return this._tabId; }
        }
        internal string TabName
        {
            get { return this._tabName; }
        }
        /// <summary>
        /// Adds "..." once for each level. For example, "Home" at level 2 becomes "......Home";
        /// level 0 or below leaves the name unchanged.
        /// </summary>
        internal string TabNameWithSpacer
        {
            get
            {
                string tabName = this._tabName;
                for (int i = 1; i <= this._level; i++)
                {
                    tabName = "..." + tabName;
                }
                return tabName;
            }
        }

        internal int Level
        {
            get { return this._level; }
        }
    }
}
