/*
 * Keeps one set of base friendly-URL settings plus per-portal settings keyed by portal id, each
 * built by layering a portal's XML attributes over the base settings. The constructors pick the
 * source: a given settings object with optional saved portal nodes from configuration, or a
 * provider and its portal node list. Lookups return a portal's own entry when one exists,
 * otherwise either the base settings or a new portal-scoped object.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using DotNetNuke.Framework.Providers;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Controllers;
using branoRo.UrlMaster.Services.UrlRewrite;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    [Serializable()]
    public class FriendlyUrlSettingsCol
    {

        private FriendlyUrlSettings _baseSettings = null;
        private Dictionary<int, FriendlyUrlSettings> _portalSettings = null;
        /// <summary>
        /// Set to construction time by the constructors shown and exposed through Timestamp.
        /// </summary>
        private DateTime _timestamp;

        // ============ PUBLIC METHODS ================

        public FriendlyUrlSettingsCol()
        {
            _timestamp = DateTime.Now;
        }

        public FriendlyUrlSettingsCol(FriendlyUrlSettings settings, bool loadSavedPortalSettings)
        {
            _timestamp = DateTime.Now;
            _baseSettings = settings;
            _portalSettings = new Dictionary<int, FriendlyUrlSettings>();

            if (loadSavedPortalSettings)
            {
                XmlNodeList children = FriendlyUrlProviderConfiguration.GetPortalSettingsNodes();
                BuildPortalSettingsCollection(children);
            }
        }


        public FriendlyUrlSettingsCol(Provider provider, XmlNodeList providerPortals, bool isCurrentProvider)
        {
            _timestamp = DateTime.Now;
            _baseSettings = new FriendlyUrlSettings(provider, isCurrentProvider);
            _portalSettings = new Dictionary<int, FriendlyUrlSettings>();

            BuildPortalSettingsCollection(providerPortals);
        }

        private void BuildPortalSettingsCollection(XmlNodeList providerPortals)
        {
            if (providerPortals != null)
            {
                foreach (XmlNode key in providerPortals)
                {
                    // Nodes with no portalId attribute, or with a value that is not an integer,
                    // are skipped without error.
                    var attr = key.Attributes["portalId"];
                    if (attr != null)
                    {
                        int iKey = -1;
                        if (int.TryParse(attr.Value, out iKey))
                        {
                            var portalProperties = new NameValueCollection();

                            foreach (XmlAttribute propAttr in key.Attributes)
                            {
                                // The name and type attributes are dropped, while portalId and all
                                // others pass through; for example portalId="3" name="p" foo="bar"
                                // gives the properties portalId=3 and foo=bar.
                                if (propAttr.Name != "name" && propAttr.Name != "type")
                                {
                                    portalProperties.Add(propAttr.Name, propAttr.Value);
                                }
                            }
                            var friendlyUrlSettings = new FriendlyUrlSettings(_baseSettings, portalProperties);
                            // Dictionary.Add throws ArgumentException if two nodes share a portal
                            // id.
                            _portalSettings.Add(iKey, friendlyUrlSettings);
                        }
                    }
                }
            }
        }

        internal List<FriendlyUrlSettings> FriendlyUrlSettingsList()
        {
            var colList = new List<FriendlyUrlSettings>();
            // The base settings always come first, followed by the portal entries in dictionary
            // enumeration order.
            colList.Add(_baseSettings);

            foreach (FriendlyUrlSettings portalCol in _portalSettings.Values)
            {
                colList.Add(portalCol);
            }
            return colList;
        }

        // ============ PUBLIC METHODS ================

        public FriendlyUrlSettings BaseSettings
        {
            get { return _baseSettings; }
        }

        public string Timestamp
        {
            // The "o" round-trip format keeps full precision, so the string can be parsed back to
            // the same DateTime.
            get { return _timestamp.ToString("o"); }
        }

        public FriendlyUrlSettings GetFriendlyUrlSettings(int portalId, bool createIfNoPortal)
        {
            FriendlyUrlSettings settings = null;
            if (_portalSettings.ContainsKey(portalId))
            {
                settings = _portalSettings[portalId];
            }
            else
            {
                // The new object is not added to the dictionary, so every call for an unknown
                // portal builds a fresh instance that carries only the portal id over the base
                // settings.
                var portalProperties = new NameValueCollection();
                portalProperties.Add("portalId", portalId.ToString());
                settings = new FriendlyUrlSettings(_baseSettings, portalProperties);
            }
            return settings;
        }

        public FriendlyUrlSettings GetFriendlyUrlSettings(int portalId)
        {
            FriendlyUrlSettings settings = null;

            FriendlyUrlSettings portalSettings = null;
            if (_portalSettings.ContainsKey(portalId))
            {
                portalSettings = _portalSettings[portalId];
            }


            if (portalSettings != null)
            {
                settings = portalSettings;
            }
            else
            {
                // Unlike the overload above, an unknown portal gets the shared base settings
                // object itself rather than a portal-scoped copy.
                settings = _baseSettings;
            }

            return settings;
        }
    }
}
