// Stand-in for the DotNetNuke host: host settings, read from and written to the HostSettings table.
namespace DotNetNuke.Entities.Host
{
    using System.Collections;
    using System.Data;
    using DotNetNuke.Data;

    public class HostSettingsController
    {
        /// <summary>
        /// Host settings here are read once per application domain and never reloaded, unlike DNN,
        /// which keeps them in its clearable data cache.
        /// </summary>
        private static Hashtable settings;

        /// <summary>
        /// All host settings by name, read once and then kept.
        /// </summary>
        internal static Hashtable GetHostSettings()
        {
            if (settings == null)
            {
                Hashtable loaded = new Hashtable();
                using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT SettingName, SettingValue FROM HostSettings"))
                {
                    while (reader.Read())
                    {
                        loaded[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                    }
                }
                settings = loaded;
            }
            return settings;
        }

        public void UpdateHostSetting(string settingName, string settingValue)
        {
            DataProvider.Instance().ExecuteNonQuerySql("DELETE FROM HostSettings WHERE SettingName = @SettingName", "@SettingName", settingName);
            DataProvider.Instance().ExecuteNonQuerySql("INSERT INTO HostSettings (SettingName, SettingValue) VALUES (@SettingName, @SettingValue)", "@SettingName", settingName, "@SettingValue", settingValue);
            GetHostSettings()[settingName] = settingValue;
        }
    }
}
