// Stand-in for the DotNetNuke host: modules, their settings and the base class of their controls,
// read from the Modules, DesktopModules and ModuleSettings tables.
namespace DotNetNuke.Entities.Modules
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Web;
    using DotNetNuke.Common;
    using DotNetNuke.Data;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Users;

    [Serializable]
    public class ModuleInfo
    {
        public int ModuleID { get; set; }
        public int TabID { get; set; }
        public int PortalID { get; set; }
        public int DesktopModuleID { get; set; }
        public string ModuleTitle { get; set; }
    }

    [Serializable]
    public class DesktopModuleInfo
    {
        public int DesktopModuleID { get; set; }
        public string FolderName { get; set; }
        public string FriendlyName { get; set; }
    }

    public class ModuleController
    {
        private static List<ModuleInfo> ReadModules(string sql, params object[] namesAndValues)
        {
            List<ModuleInfo> modules = new List<ModuleInfo>();
            using (IDataReader reader = DataProvider.Instance().ExecuteSql(sql, namesAndValues))
            {
                while (reader.Read())
                {
                    ModuleInfo module = new ModuleInfo();
                    module.ModuleID = Convert.ToInt32(reader["ModuleID"]);
                    module.TabID = Convert.ToInt32(reader["TabID"]);
                    module.PortalID = Convert.ToInt32(reader["PortalID"]);
                    module.DesktopModuleID = Convert.ToInt32(reader["DesktopModuleID"]);
                    module.ModuleTitle = Convert.ToString(reader["ModuleTitle"]);
                    modules.Add(module);
                }
            }
            return modules;
        }

        public ModuleInfo GetModule(int moduleId, int tabId)
        {
            List<ModuleInfo> modules = ReadModules("SELECT * FROM Modules WHERE ModuleID = @ModuleID AND TabID = @TabID", "@ModuleID", moduleId, "@TabID", tabId);
            return modules.Count > 0 ? modules[0] : null;
        }

        internal List<ModuleInfo> GetTabModules(int tabId)
        {
            return ReadModules("SELECT * FROM Modules WHERE TabID = @TabID ORDER BY ModuleID", "@TabID", tabId);
        }

        /// <summary>
        /// The source of the desktop module's control with the key ("" for its view), or null.
        /// </summary>
        internal string GetModuleControlSrc(int desktopModuleId, string controlKey)
        {
            using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT ControlSrc FROM ModuleControls WHERE DesktopModuleID = @DesktopModuleID AND ControlKey = @ControlKey", "@DesktopModuleID", desktopModuleId, "@ControlKey", controlKey))
            {
                return reader.Read() ? reader.GetString(0) : null;
            }
        }

        public Hashtable GetModuleSettings(int moduleId)
        {
            Hashtable settings = new Hashtable();
            using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT SettingName, SettingValue FROM ModuleSettings WHERE ModuleID = @ModuleID", "@ModuleID", moduleId))
            {
                while (reader.Read())
                {
                    settings[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                }
            }
            return settings;
        }
    }

    public class DesktopModuleController
    {
        public DesktopModuleInfo GetDesktopModule(int desktopModuleId)
        {
            using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT * FROM DesktopModules WHERE DesktopModuleID = @DesktopModuleID", "@DesktopModuleID", desktopModuleId))
            {
                if (!reader.Read())
                {
                    return null;
                }
                DesktopModuleInfo desktopModule = new DesktopModuleInfo();
                desktopModule.DesktopModuleID = Convert.ToInt32(reader["DesktopModuleID"]);
                desktopModule.FolderName = Convert.ToString(reader["FolderName"]);
                desktopModule.FriendlyName = Convert.ToString(reader["FriendlyName"]);
                return desktopModule;
            }
        }
    }

    /// <summary>
    /// Base of a module's controls: the page (Default.aspx) sets the module it shows; the page,
    /// user and resource file follow from it as DNN sets them, and the portal is that of the
    /// requested alias, on a host page too.
    /// </summary>
    public class PortalModuleBase : System.Web.UI.UserControl
    {
        private string _localResourceFile;
        private Hashtable _settings;

        public ModuleInfo ModuleConfiguration { get; set; }

        public int ModuleId
        {
            get { return ModuleConfiguration == null ? -1 : ModuleConfiguration.ModuleID; }
        }

        public int TabId
        {
            get { return ModuleConfiguration == null ? -1 : ModuleConfiguration.TabID; }
        }

        public int PortalId
        {
            get { return PortalSettings.PortalId; }
        }

        public PortalSettings PortalSettings
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }

        public PortalAliasInfo PortalAlias
        {
            get { return PortalSettings.PortalAlias; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.GetCurrentUserInfo(); }
        }

        public int UserId
        {
            get { return UserInfo.UserID; }
        }

        /// <summary>
        /// The folder of the control, as an application-relative url ending in "/".
        /// </summary>
        public string ModulePath
        {
            get { return TemplateSourceDirectory + "/"; }
        }

        /// <summary>
        /// "{control folder}/App_LocalResources/{control file name}", as DNN names it.
        /// </summary>
        public string LocalResourceFile
        {
            get { return _localResourceFile ?? (TemplateSourceDirectory + "/App_LocalResources/" + Path.GetFileName(AppRelativeVirtualPath)); }
            set { _localResourceFile = value; }
        }

        public Hashtable Settings
        {
            get
            {
                // Only the ModuleSettings rows of ModuleId are read, once per control instance;
                // DNN's Settings also merges in the tab module's settings, whose values override
                // module settings of the same name.
                if (_settings == null)
                {
                    _settings = new ModuleController().GetModuleSettings(ModuleId);
                }
                return _settings;
            }
        }

        /// <summary>
        /// The url of one of this module's controls, by its key.
        /// </summary>
        public string EditUrl(string controlKey)
        {
            return Globals.NavigateURL(TabId, controlKey, "mid=" + ModuleId);
        }
    }
}
