namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Services.Localization;

    using branoRo.DNN.Modules.UrlMaster.DBClasses;

    /// <summary>
    /// This object adds a small number of properties to the standard TabInfo object. These properties are either
    /// obtained via overridden code in the DataProvider or via reflection at run-time because their
    /// implementation is specific to enterprise versions of DNN (rather than the community version).
    /// </summary>
    [Serializable]
    public class TabInfoEx : TabInfo, IParent, ISerializable
    {
        #region Private Members

        /// <summary>
        /// Null until SetParent is called, so Parent(level) throws a NullReferenceException on an
        /// instance that was never given a parent.
        /// </summary>
        private IParent _parent;
        private bool _useBaseFriendlyUrls = false;
        private bool _postProcessFriendlyUrls = false;
        private bool _permanentRedirect = false;
        private string _cultureCode;
        private TabInfo _defaultLanguageTab;
        private TabRedirectInfoCol _tabRedirects;
        private TabAliasSkinInfoCol _aliasSkins;

        #endregion


        #region Constructors

        /// <summary>
        /// Constructor for cloning a TabInfo object
        /// </summary>
        /// <param name="tab"></param>
        public TabInfoEx(TabInfo tab)
        {
            // Copies only the listed TabInfo properties; anything the base TabInfo holds beyond
            // them keeps its default value on this object.
            this.Clone(tab);
        }

        /// <summary>
        /// Special constructor defined by ISerializable used when deserializing one of these objects.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        /// <exception cref="System.ArgumentNullException">The info parameter is null.</exception>
        protected TabInfoEx( SerializationInfo info, StreamingContext context )
        {
            // Deserialization cannot proceed without the SerializationInfo, so a null is rejected
            // up front rather than failing on the first Get call.
            if( info == null )
            {
                throw new System.ArgumentNullException( "info" );
            }

            // Set the object data
            this.SetObjectData( info, context );
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Copies field by field rather than by reference, so later changes to this object do not
        /// write back into the source tab's own properties.
        /// </summary>
        public void Clone(TabInfo tab)
        {
            this.BreadCrumbs = tab.BreadCrumbs;
            this.ContainerPath = tab.ContainerPath;
            this.ContainerSrc = tab.ContainerSrc;
            this.Description = tab.Description;
            this.DisableLink = tab.DisableLink;
            this.EndDate = tab.EndDate;
            this.HasChildren = tab.HasChildren;
            this.IconFile = tab.IconFile;
            this.IsDeleted = tab.IsDeleted;
            this.IsSecure = tab.IsSecure;
            this.IsSuperTab = tab.IsSuperTab;
            this.IsVisible = tab.IsVisible;
            this.KeyWords = tab.KeyWords;
            this.Level = tab.Level;
            this.Modules = tab.Modules;
            this.PageHeadText = tab.PageHeadText;
            this.Panes = tab.Panes;
            this.ParentId = tab.ParentId;
            this.PortalID = tab.PortalID;
            this.RefreshInterval = tab.RefreshInterval;
            this.SkinPath = tab.SkinPath;
            this.SkinSrc = tab.SkinSrc;
            this.StartDate = tab.StartDate;
            this.TabID = tab.TabID;
            this.TabName = tab.TabName;
            this.TabOrder = tab.TabOrder;
            this.TabPath = tab.TabPath;
            this.Title = tab.Title;
            this.Url = tab.Url;

            // Obtain the additioanl properties not present in the DNN Free version (the Enterprise version has these 
            // but their implementation across License types is different and they can't be added in the data provider
            // either so we cannot gain access any other way than via reflection.

            // PermanentRedirect
            _permanentRedirect = TabInfoEx.GetPermanentRedirect(tab);

            // CultureCode
            _cultureCode = TabInfoEx.GetCultureCode(tab);

            // DefaultLanguageTab
            _defaultLanguageTab = TabInfoEx.GetDefaultLanguageTab(tab);

            // Alias Skins
            this.AliasSkins = null; // The skins hashtable is cached, don't force a load, just pass null in
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// The redirects for this tab, created on first access.
        /// </summary>
        public TabRedirectInfoCol TabRedirects
        {
            get
            {
                // Created lazily with this tab as owner, so the getter never returns null.
                if (_tabRedirects == null)
                {
                    _tabRedirects = new TabRedirectInfoCol(this);
                }

                return _tabRedirects;
            }
        }

        /// <summary>
        /// The standard TabInfo object does not have the UseBaseFriendlyUrls property
        /// so we need to provide ourselves.
        /// </summary>
        public bool UseBaseFriendlyUrls
        {
            get
            {
                return _useBaseFriendlyUrls;
            }
            set
            {
                _useBaseFriendlyUrls = value;
            }
        }

        /// <summary>
        /// The standard TabInfo object does not have the PostProcessFriendlyUrls property
        /// so we need to provide ourselves
        /// </summary>
        public bool PostProcessFriendlyUrls
        {
            get
            {
                return _postProcessFriendlyUrls;
            }
            set
            {
                _postProcessFriendlyUrls = value;
            }
        }

        /// <summary>
        /// The DNN Free PermanentRedirect is hardcoded to false and the DataProvider GetTabs method
        /// bypasses this field, hence we need to initialise this at construction time and control it
        /// after we create the object.
        /// </summary>
        public bool PermanentRedirect
        {
            get
            {
                return _permanentRedirect;
            }
            set
            {
                _permanentRedirect = value;
            }
        }

        /// <summary>
        /// The DNN Free CultureCode is hardcoded to "" and the DataProvider GetTabs method
        /// bypasses this field, hence we need to initialise this at construction time and control it
        /// after we create the object.
        /// </summary>
        public string CultureCode
        {
            get
            {
                return _cultureCode;
            }
            set
            {
                _cultureCode = value;
            }
        }

        /// <summary>
        /// The default language tab, obtained via reflection at construction time and
        /// controlled after we create the object.
        /// </summary>
        public TabInfo DefaultLanguageTab
        {
            get
            {
                return _defaultLanguageTab;
            }
            set
            {
                _defaultLanguageTab = value;
            }
        }

        /// <summary>
        /// This is the callback method for the System.Runtime.Serialization.ISerializable Interface
        /// used to serialize/deserialize this object.  When implementing this interface,
        /// classes need to define a constructor that takes the following parameters
        /// to their constructor:
        /// (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        // ReSharper disable once RedundantNameQualifier
        protected void SetObjectData( System.Runtime.Serialization.SerializationInfo info, StreamingContext context )
        {
                // Keys must match those written by GetObjectData exactly; a missing key throws a
                // SerializationException.
                this.TabID = info.GetInt32("TabID");
                this.TabOrder = info.GetInt32("TabOrder");
                this.PortalID = info.GetInt32("PortalID");
                this.TabName = info.GetString("TabName");
                this.IsVisible = info.GetBoolean("IsVisible");
                this.ParentId = info.GetInt32("ParentId");
                this.Level = info.GetInt32("Level");
                this.IconFile = info.GetString("IconFile");
                this.DisableLink = info.GetBoolean("DisableLink");
                this.Title = info.GetString("Title");
                this.Description = info.GetString("Description");
                this.KeyWords = info.GetString("KeyWords");
                this.IsDeleted = info.GetBoolean("IsDeleted");
                this.Url = info.GetString("Url");
                this.SkinSrc = info.GetString("SkinSrc");
                this.ContainerSrc = info.GetString("ContainerSrc");
                this.TabPath = info.GetString("TabPath");
                this.StartDate = info.GetDateTime("StartDate");
                this.EndDate = info.GetDateTime("EndDate");
                this.RefreshInterval = info.GetInt32("RefreshInterval");
                this.PageHeadText = info.GetString("PageHeadText");
                this.IsSecure = info.GetBoolean("IsSecure");
                // AliasSkins is not read here, so after deserialization it keeps its default, null.
                _cultureCode = info.GetString("CultureCode");
                _permanentRedirect = info.GetBoolean("PermanentRedirect");
                _defaultLanguageTab = (TabInfo)info.GetValue("DefaultLanguageTab", typeof(TabInfo));
                _tabRedirects = (TabRedirectInfoCol)info.GetValue("TabRedirects", typeof(TabRedirectInfoCol));
                _postProcessFriendlyUrls = info.GetBoolean("PostProcessFriendlyUrls");
                _useBaseFriendlyUrls = info.GetBoolean("UseBaseFriendlyUrls");
        }

        /// <summary>
        /// Populates a System.Runtime.Serialization serializable with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
        {
                // Writes the same key set that SetObjectData reads, so a key added to one method
                // must be added to the other.
                info.AddValue("TabID", this.TabID);
                info.AddValue("TabOrder", this.TabOrder);
                info.AddValue("PortalID", this.PortalID);
                info.AddValue("TabName", this.TabName);
                info.AddValue("IsVisible", this.IsVisible);
                info.AddValue("ParentId", this.ParentId);
                info.AddValue("Level", this.Level);
                info.AddValue("IconFile", this.IconFile);
                info.AddValue("DisableLink", this.DisableLink);
                info.AddValue("Title", this.Title);
                info.AddValue("Description", this.Description);
                info.AddValue("KeyWords", this.KeyWords);
                info.AddValue("IsDeleted", this.IsDeleted);
                info.AddValue("Url", this.Url);
                info.AddValue("SkinSrc", this.SkinSrc);
                info.AddValue("ContainerSrc", this.ContainerSrc);
                info.AddValue("TabPath", this.TabPath);
                info.AddValue("StartDate", this.StartDate);
                info.AddValue("EndDate", this.EndDate);
                info.AddValue("RefreshInterval", this.RefreshInterval);
                info.AddValue("PageHeadText", this.PageHeadText);
                info.AddValue("IsSecure", this.IsSecure);
                info.AddValue("CultureCode", _cultureCode);
                info.AddValue("PermanentRedirect", _permanentRedirect);
                info.AddValue("DefaultLanguageTab", _defaultLanguageTab);
                // Writes the backing field rather than the property, so a collection that was
                // never accessed is stored as null and not created just to be serialized.
                info.AddValue("TabRedirects", _tabRedirects);
                info.AddValue("PostProcessFriendlyUrls", _postProcessFriendlyUrls);
                info.AddValue("UseBaseFriendlyUrls", _useBaseFriendlyUrls);
        }

        /// <summary>
        /// Get the culture code via reflection (for DNN Enterprise Version)
        /// </summary>
        /// <param name="tab">The tab to get the culture code for</param>
        /// <returns>String containing culture code or an empty string if it cannot be obtained</returns>
        public static string GetCultureCode(TabInfo tab)
        {
            // Starts empty so that a null tab or a missing property yields an empty string rather
            // than null.
            string cultureCode = "";

            // Null checks
            if (tab != null)
            {
                // Looked up on the runtime type, so a subclass that declares CultureCode is picked
                // up even though the declared type is TabInfo.
                PropertyInfo propCultureCode = tab.GetType().GetProperty("CultureCode");
                if (propCultureCode != null)
                {
                    // The property value itself can still be null, in which case null is returned
                    // instead of the empty default.
                    cultureCode = (string)propCultureCode.GetValue(tab, null);
                }
            }

            return cultureCode;
        }

        /// <summary>
        /// Get the DefaultLanguageTab via reflection (for DNN Enterprise Version)
        /// </summary>
        /// <param name="tab">The tab to get the DefaultLanguageTab for</param>
        /// <returns>TabInfo containing DefaultLanguageTab or null if it cannot be obtained</returns>
        public static TabInfo GetDefaultLanguageTab(TabInfo tab)
        {
            TabInfo retVal = null;

            // Null checks
            if (tab != null)
            {
                PropertyInfo propDefaultLanguageTab = tab.GetType().GetProperty("DefaultLanguageTab");
                if (propDefaultLanguageTab != null)
                {
                    // The cast throws if the property exists but holds something other than a
                    // TabInfo.
                    retVal = (TabInfo)propDefaultLanguageTab.GetValue(tab, null);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Get the PermanentRedirect via reflection (for DNN Enterprise Version)
        /// </summary>
        /// <param name="tab">The tab to get the PermanentRedirect for</param>
        /// <returns>bool containing PermanentRedirect or false if it cannot be obtained</returns>
        public static bool GetPermanentRedirect(TabInfo tab)
        {
            bool permanentRedirect = false;

            // Null checks
            if (tab != null)
            {
                PropertyInfo propPermanentRedirect = tab.GetType().GetProperty("PermanentRedirect");
                if (propPermanentRedirect != null)
                {
                    // The unboxing cast throws if the property exists but is not a bool.
                    permanentRedirect = (bool)propPermanentRedirect.GetValue(tab, null);
                }
            }

            return permanentRedirect;
        }


        /// <summary>
        /// Get the LocalizedTabs via reflection (for DNN Enterprise Version)
        /// </summary>
        /// <param name="tab">The tab to get the LocalizedTabs for</param>
        /// <returns>Dictionary containing LocalizedTabs or an empty dictionary if it cannot be obtained</returns>
        public static Dictionary<string, TabInfo> GetLocalizedTabs(TabInfo tab)
        {
            // A null tab or a missing property gives a new empty dictionary; otherwise the
            // property's own dictionary instance is returned, which may be null.
            Dictionary<string, TabInfo> localizedTabs = new Dictionary<string, TabInfo>();

            // Null checks
            if (tab != null)
            {
                PropertyInfo propLocalizedTabs = tab.GetType().GetProperty("LocalizedTabs");
                if (propLocalizedTabs != null)
                {
                    localizedTabs = (Dictionary<string, TabInfo>)propLocalizedTabs.GetValue(tab, null);
                }
            }

            return localizedTabs;
        }


        /// <summary>
        /// Get Localized tab by Culture via Reflection (for DNN Enterprise Version)
        /// </summary>
        /// <param name="portalId">The portal ID</param>
        /// <param name="tabId">The tab ID</param>
        /// <param name="cultureCode">The language culture code</param>
        /// <returns>TabInfo object of the Tab in the Specified Culture or null of it cannot be loaded</returns>
        public static TabInfo GetTabByCulture(int portalId, int tabId, string cultureCode)
        {
            TabInfo retTab = null;

            // Tab ids of zero or below, and a null culture code, return null without reflection.
            if (tabId > 0 && cultureCode != null)
            {
                // The Locale carries only the code, so Code, Fallback and Text all take the same
                // value.
                Locale culture = new Locale { Code = cultureCode, Fallback = cultureCode, Text = cultureCode };
                if (culture != null)
                {
                    TabController tabController = new TabController();
                    // The signature is matched exactly as (int, int, Locale); if no such overload
                    // exists, method is null and null is returned.
                    List<Type> paramList = new List<Type> { typeof(int), typeof(int), typeof(Locale) };
                    MethodInfo method = tabController.GetType().GetMethod("GetTabByCulture", paramList.ToArray());

                    if (method != null)
                    {
                        object[] objParams = new object[3];
                        // The first argument is the tab id and the second the portal id, which is
                        // the reverse of this method's own parameter order.
                        objParams[0] = tabId;
                        objParams[1] = portalId;
                        objParams[2] = culture;

                        retTab = (TabInfo)method.Invoke(tabController, objParams);
                    }
                }
            }

            return retTab;
        }

        /// <summary>
        /// Alias Skins for this tab ID, these will be included in the XML fileif the
        /// Page Skin Manaement optional feature is installed (as well of the children
        /// of this tab below)
        /// </summary>
        public TabAliasSkinInfoCol AliasSkins
        {
            get
            {
                return _aliasSkins;
            }
            set
            {
                _aliasSkins = value;
            }
        }
        #endregion

        #region XML Serialization

        /// <summary>
        /// Always false, so that the XML Serializer does not write out the tab permissions.
        /// </summary>
        [XmlIgnore]
        public bool TabPermissionsSpecified
        {
            get
            {
                // The XmlSerializer looks for a property named after a member plus "Specified";
                // returning false here keeps TabPermissions out of the XML output.
                return false;
            }
        }
        #endregion

        #region IParent Members

        /// <summary>
        /// Delegates to the parent set by SetParent; level is passed through unchanged.
        /// </summary>
        public IParent Parent(int level)
        {
            return _parent.Parent(level);
        }

        public void SetParent(IParent parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Returns the tab itself so callers of IParent can get back to the concrete object.
        /// </summary>
        public object ObjectValue
        {
            get
            {
                return this;
            }
        }

        #endregion
    }
}
