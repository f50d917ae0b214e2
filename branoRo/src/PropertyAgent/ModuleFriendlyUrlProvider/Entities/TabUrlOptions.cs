namespace branoRo.PropertyAgent.ModuleFriendlyUrlProvider.Entities
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The url options of one page that shows properties: which custom fields name a property,
    /// and whether its property type is named by name or description, alone or with its parents.
    /// Each setting is read as "tabId:value;tabId:value", where tab -1 gives every other page.
    /// </summary>
    internal class TabUrlOptions
    {
        internal int TabId;
        internal int StartingPropertyId;
        internal List<int> CustomFieldIds = new List<int>();
        internal PropertyTypeUrlSource PropertyTypeSource;
        internal PropertyTypeUrlStyle PropertyTypeStyle;

        internal TabUrlOptions(int tabId, int startingPropertyId, Hashtable customFieldIds, Hashtable propertyTypeSource, Hashtable propertyTypeStyle)
        {
            TabId = tabId;
            StartingPropertyId = startingPropertyId;
            string fields = GetValueForTab(customFieldIds, tabId);
            if (fields != null)
            {
                foreach (string field in fields.Split(','))
                {
                    int fieldId;
                    if (int.TryParse(field, out fieldId))
                    {
                        CustomFieldIds.Add(fieldId);
                    }
                }
            }
            PropertyTypeSource = GetValueForTab(propertyTypeSource, tabId) == PropertyTypeUrlSource.PropertyTypeDescription.ToString() ? PropertyTypeUrlSource.PropertyTypeDescription : PropertyTypeUrlSource.PropertyTypeName;
            PropertyTypeStyle = GetValueForTab(propertyTypeStyle, tabId) == PropertyTypeUrlStyle.PropertyTypeHierarchy.ToString() ? PropertyTypeUrlStyle.PropertyTypeHierarchy : PropertyTypeUrlStyle.PropertyTypeName;
        }

        private static string GetValueForTab(Hashtable values, int tabId)
        {
            if (values == null)
            {
                return null;
            }
            return (string)(values.ContainsKey(tabId) ? values[tabId] : values[-1]);
        }

        /// <summary>
        /// Reads "tabId:value;tabId:value" (a value alone is for every page, tab -1) into a table
        /// keyed by tab id; normalizedSetting is the same text as it is written back.
        /// </summary>
        internal static Hashtable GetHashTableFromSetting(string setting, out string normalizedSetting)
        {
            Hashtable values = new Hashtable();
            List<string> parts = new List<string>();
            if (!string.IsNullOrEmpty(setting))
            {
                foreach (string entry in setting.Split(';'))
                {
                    if (entry.Trim().Length == 0)
                    {
                        continue;
                    }
                    int tabId = -1;
                    string value = entry.Trim();
                    int colon = value.IndexOf(':');
                    if (colon > 0 && int.TryParse(value.Substring(0, colon), out tabId))
                    {
                        value = value.Substring(colon + 1);
                    }
                    else
                    {
                        tabId = -1;
                    }
                    values[tabId] = value;
                    parts.Add(tabId + ":" + value);
                }
            }
            normalizedSetting = string.Join(";", parts.ToArray());
            return values;
        }
    }
}
