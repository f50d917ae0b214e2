// Stand-in for the DotNetNuke host: portals, their aliases and settings, read from the Portals,
// PortalAlias and PortalSettings tables.
namespace DotNetNuke.Entities.Portals
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Web;
    using DotNetNuke.Data;
    using DotNetNuke.Entities.Tabs;

    [Serializable]
    public class PortalInfo
    {
        public int PortalID { get; set; }
        public string PortalName { get; set; }
        public string HomeDirectory { get; set; }
        public string DefaultLanguage { get; set; }
        public string Email { get; set; }
        public string SkinSrc { get; set; }
        public int HomeTabId { get; set; }

        internal static PortalInfo Fill(IDataReader reader)
        {
            PortalInfo portal = new PortalInfo();
            portal.PortalID = Convert.ToInt32(reader["PortalID"]);
            portal.PortalName = Convert.ToString(reader["PortalName"]);
            portal.HomeDirectory = Convert.ToString(reader["HomeDirectory"]);
            portal.DefaultLanguage = Convert.ToString(reader["DefaultLanguage"]);
            portal.Email = Convert.ToString(reader["Email"]);
            portal.SkinSrc = Convert.ToString(reader["SkinSrc"]);
            portal.HomeTabId = reader["HomeTabId"] == DBNull.Value ? -1 : Convert.ToInt32(reader["HomeTabId"]);
            return portal;
        }
    }

    [Serializable]
    public class PortalAliasInfo
    {
        public int PortalAliasID { get; set; }
        public int PortalID { get; set; }
        public string HTTPAlias { get; set; }

        internal static PortalAliasInfo Fill(IDataReader reader)
        {
            PortalAliasInfo alias = new PortalAliasInfo();
            alias.PortalAliasID = Convert.ToInt32(reader["PortalAliasID"]);
            alias.PortalID = Convert.ToInt32(reader["PortalID"]);
            alias.HTTPAlias = Convert.ToString(reader["HTTPAlias"]);
            return alias;
        }
    }

    /// <summary>
    /// Portal aliases keyed by their HTTPAlias; enumerating gives DictionaryEntry items.
    /// </summary>
    [Serializable]
    public class PortalAliasCollection : DictionaryBase
    {
        public PortalAliasInfo this[string key]
        {
            get { return (PortalAliasInfo)Dictionary[key]; }
            set { Dictionary[key] = value; }
        }

        public ICollection Keys
        {
            get { return Dictionary.Keys; }
        }

        public ICollection Values
        {
            get { return Dictionary.Values; }
        }
    }

    [Serializable]
    public class SkinInfo
    {
        public string SkinSrc { get; set; }
    }

    public class PortalController
    {
        private const string CurrentPortalSettingsKey = "PortalSettings";

        public ArrayList GetPortals()
        {
            ArrayList portals = new ArrayList();
            using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT * FROM Portals ORDER BY PortalID"))
            {
                while (reader.Read())
                {
                    portals.Add(PortalInfo.Fill(reader));
                }
            }
            return portals;
        }

        public PortalInfo GetPortal(int portalId)
        {
            using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT * FROM Portals WHERE PortalID = @PortalID", "@PortalID", portalId))
            {
                return reader.Read() ? PortalInfo.Fill(reader) : null;
            }
        }

        /// <summary>
        /// A setting of the portal (PortalSettings table), or the default when it has none.
        /// </summary>
        public static string GetPortalSetting(string settingName, int portalID, string defaultValue)
        {
            using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT SettingValue FROM PortalSettings WHERE PortalID = @PortalID AND SettingName = @SettingName", "@PortalID", portalID, "@SettingName", settingName))
            {
                return reader.Read() && !reader.IsDBNull(0) ? reader.GetString(0) : defaultValue;
            }
        }

        /// <summary>
        /// The settings that the page set for this request, else those of the request's alias.
        /// </summary>
        public static PortalSettings GetCurrentPortalSettings()
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                return null;
            }
            PortalSettings settings = (PortalSettings)context.Items[CurrentPortalSettingsKey];
            // DNN only returns what its request handling stored under this key, giving null when
            // nothing is there; this stub instead builds settings from the tabid query value (0
            // when missing or not a number) and the alias matching the request's host with its
            // port, then without, and stores them for the rest of the request.
            if (settings == null)
            {
                int tabId;
                int.TryParse(context.Request.QueryString["tabid"], out tabId);
                PortalAliasInfo alias = PortalAliasController.GetPortalAliasInfo(context.Request.Url.Authority);
                if (alias == null)
                {
                    alias = PortalAliasController.GetPortalAliasInfo(context.Request.Url.Host);
                }
                if (alias == null)
                {
                    return null;
                }
                settings = new PortalSettings(tabId, alias);
                context.Items[CurrentPortalSettingsKey] = settings;
            }
            return settings;
        }
    }

    public class PortalAliasController
    {
        private static ArrayList ReadAliases(string sql, params object[] namesAndValues)
        {
            ArrayList aliases = new ArrayList();
            using (IDataReader reader = DataProvider.Instance().ExecuteSql(sql + " ORDER BY PortalAliasID", namesAndValues))
            {
                while (reader.Read())
                {
                    aliases.Add(PortalAliasInfo.Fill(reader));
                }
            }
            return aliases;
        }

        private static PortalAliasCollection ToCollection(ArrayList aliases)
        {
            PortalAliasCollection collection = new PortalAliasCollection();
            foreach (PortalAliasInfo alias in aliases)
            {
                collection[alias.HTTPAlias] = alias;
            }
            return collection;
        }

        public PortalAliasCollection GetPortalAliases()
        {
            return ToCollection(ReadAliases("SELECT * FROM PortalAlias"));
        }

        public PortalAliasCollection GetPortalAliasByPortalID(int portalId)
        {
            return ToCollection(GetPortalAliasArrayByPortalID(portalId));
        }

        /// <summary>
        /// The portal's aliases in the order they were added; the first is the portal's default.
        /// </summary>
        public ArrayList GetPortalAliasArrayByPortalID(int portalId)
        {
            return ReadAliases("SELECT * FROM PortalAlias WHERE PortalID = @PortalID", "@PortalID", portalId);
        }

        public PortalAliasInfo GetPortalAliasByPortalAliasID(int portalAliasId)
        {
            ArrayList aliases = ReadAliases("SELECT * FROM PortalAlias WHERE PortalAliasID = @PortalAliasID", "@PortalAliasID", portalAliasId);
            return aliases.Count > 0 ? (PortalAliasInfo)aliases[0] : null;
        }

        public PortalAliasInfo GetPortalAlias(string portalAlias, int portalId)
        {
            PortalAliasInfo alias = GetPortalAliasInfo(portalAlias);
            return alias != null && alias.PortalID == portalId ? alias : null;
        }

        /// <summary>
        /// The alias with this HTTPAlias (compared without case), or null.
        /// </summary>
        public static PortalAliasInfo GetPortalAliasInfo(string httpAlias)
        {
            // Every alias row is read again on each call and compared in order, whereas DNN looks
            // the alias up in its cached alias collection.
            foreach (PortalAliasInfo alias in ReadAliases("SELECT * FROM PortalAlias"))
            {
                if (string.Equals(alias.HTTPAlias, httpAlias, StringComparison.OrdinalIgnoreCase))
                {
                    return alias;
                }
            }
            return null;
        }

        internal static PortalAliasInfo GetFirstAliasForPortal(int portalId)
        {
            ArrayList aliases = new PortalAliasController().GetPortalAliasArrayByPortalID(portalId);
            return aliases.Count > 0 ? (PortalAliasInfo)aliases[0] : null;
        }
    }

    /// <summary>
    /// The portal, alias and page that a request is for.
    /// </summary>
    public class PortalSettings
    {
        public PortalSettings(int tabId, PortalAliasInfo portalAlias)
        {
            PortalAlias = portalAlias;
            PortalId = portalAlias == null ? -1 : portalAlias.PortalID;
            PortalInfo portal = new PortalController().GetPortal(PortalId);
            if (portal != null)
            {
                PortalName = portal.PortalName;
                HomeDirectory = portal.HomeDirectory;
                DefaultLanguage = portal.DefaultLanguage;
                Email = portal.Email;
                if (!string.IsNullOrEmpty(portal.SkinSrc))
                {
                    PortalSkin = new SkinInfo { SkinSrc = portal.SkinSrc };
                }
            }
            ActiveTab = new TabController().GetTab(tabId, PortalId, false) ?? new TabInfo { TabID = tabId, PortalID = PortalId };
        }

        public int PortalId { get; private set; }
        public string PortalName { get; private set; }
        public PortalAliasInfo PortalAlias { get; set; }
        public TabInfo ActiveTab { get; set; }
        public string HomeDirectory { get; private set; }
        public string DefaultLanguage { get; private set; }
        public string Email { get; private set; }
        public SkinInfo PortalSkin { get; private set; }

        public static void UpdateSiteSetting(int portalId, string settingName, string settingValue)
        {
            DataProvider.Instance().ExecuteNonQuerySql("DELETE FROM PortalSettings WHERE PortalID = @PortalID AND SettingName = @SettingName", "@PortalID", portalId, "@SettingName", settingName);
            DataProvider.Instance().ExecuteNonQuerySql("INSERT INTO PortalSettings (PortalID, SettingName, SettingValue) VALUES (@PortalID, @SettingName, @SettingValue)", "@PortalID", portalId, "@SettingName", settingName, "@SettingValue", settingValue);
        }
    }
}
