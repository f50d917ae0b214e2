/*
 * Keeps the rewriter's options as strings in a dictionary keyed by attribute name. Typed
 * properties parse those strings on each read and fall back to coded defaults. Base settings are
 * filled from the provider's attributes. Portal settings copy a base object's values and sources,
 * then lay the portal's attributes over them and record those names. Setters go through SetValue,
 * which stores the text form, marks the source by owner and lists the name once as changed. The
 * chosen-aliases collection is built lazily from usePortalAlias and writes back through
 * ChosenPortalAliasesChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using DotNetNuke.Common;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Entities.Modules;

namespace branoRo.DNN.Modules.UrlMaster.Entities
{
    /// <summary>
    /// The rewriter's options: the attributes of the branoRo.UrlMaster friendlyUrl provider in
    /// web.config (the "Base" settings), or those with a portal's own attributes laid over them.
    /// Each value is kept under its attribute name; a value that is set to something new is listed
    /// in ChangedValues so that ConfigurationController writes it back.
    /// </summary>
    [Serializable()]
    public class FriendlyUrlSettings
    {
        /// <summary>
        /// Where a value came from: the code's default, the host (provider) attributes or the
        /// portal's attributes.
        /// </summary>
        public enum PropertySourceType
        {
            Default,
            Host,
            Portal
        }

        /// <summary>
        /// Names of the portal and host settings that GetHostOrPortalSetting reads for the two
        /// admin-module options.
        /// </summary>
        private const string PageListSizeKey = "ifty_um_PageListSize";
        private const string PortalAdminsFullPermissionsKey = "ifty_um_PortalAdminsFullPermissionsKey";

        /// <summary>
        /// Keys use the dictionary's default comparer and are case-sensitive, so "PageExtension" is
        /// not found as "pageExtension". Values may be null.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        /// <summary>
        /// Source of each stored name; any name not here reports Default.
        /// </summary>
        private readonly Dictionary<string, PropertySourceType> _sources = new Dictionary<string, PropertySourceType>();
        private readonly List<string> _changedValues = new List<string>();
        /// <summary>
        /// Null for base settings; only the portal constructor fills it.
        /// </summary>
        private readonly List<string> _portalValues;
        private readonly string _settingsOwner;
        /// <summary>
        /// Stays -1 for base settings. For portal settings, int.TryParse leaves 0 when portalId is
        /// missing or not a number.
        /// </summary>
        private readonly int _portalId = -1;
        private string _friendlyUrlProviderType;
        private bool _urlMasterIsProvider;
        /// <summary>
        /// Created on the first read of ChosenPortalAliases, or replaced by
        /// ChosenPortalAliasesInit.
        /// </summary>
        private ChosenPortalAliasCol _chosenPortalAliases;

        #region Constructors
        /// <summary>
        /// The base settings, from the provider's attributes.
        /// </summary>
        public FriendlyUrlSettings(Provider provider, bool isCurrentProvider)
        {
            // The owner "Base" makes SetValue mark later changes as Host.
            _settingsOwner = "Base";
            _urlMasterIsProvider = isCurrentProvider;
            if (provider != null)
            {
                _friendlyUrlProviderType = provider.Type;
                // Every attribute becomes a Host value, including names that no property reads;
                // all of them appear in SettingsSummary.
                foreach (string key in provider.Attributes.Keys)
                {
                    _values[key] = provider.Attributes[key];
                    _sources[key] = PropertySourceType.Host;
                }
            }
        }

        /// <summary>
        /// A portal's settings: the base values with the portal's own attributes over them.
        /// </summary>
        public FriendlyUrlSettings(FriendlyUrlSettings baseSettings, NameValueCollection portalProperties)
        {
            // Without a portalId attribute the owner is null, and SetValue then marks changes as
            // Portal, because it only tests for "Base".
            _settingsOwner = portalProperties["portalId"];
            int.TryParse(_settingsOwner, out _portalId);
            _portalValues = new List<string>();
            if (baseSettings != null)
            {
                // Values and sources are copied into this object's own dictionaries, so later
                // changes to the base do not reach it. The base's changed list is not copied, so a
                // new portal object starts with nothing changed.
                _urlMasterIsProvider = baseSettings._urlMasterIsProvider;
                _friendlyUrlProviderType = baseSettings._friendlyUrlProviderType;
                foreach (KeyValuePair<string, string> value in baseSettings._values)
                {
                    _values[value.Key] = value.Value;
                    _sources[value.Key] = baseSettings.GetSource(value.Key);
                }
            }
            // Every portal attribute, portalId included, replaces the base value, is marked Portal
            // and is listed in PortalValues.
            foreach (string key in portalProperties.Keys)
            {
                _values[key] = portalProperties[key];
                _sources[key] = PropertySourceType.Portal;
                _portalValues.Add(key);
            }
        }
        #endregion

        #region Value storage
        private string GetString(string name, string defaultValue)
        {
            string value;
            // A stored null counts as missing, so the default is returned.
            return _values.TryGetValue(name, out value) && value != null ? value : defaultValue;
        }

        private bool GetBool(string name, bool defaultValue)
        {
            bool value;
            // bool.TryParse ignores case, so "true", "True" and "TRUE" all read as true; any other
            // text gives the default.
            return bool.TryParse(GetString(name, null), out value) ? value : defaultValue;
        }

        private int GetInt(string name, int defaultValue)
        {
            int value;
            // Text such as "abc", or an empty value, gives the default rather than 0.
            return int.TryParse(GetString(name, null), out value) ? value : defaultValue;
        }

        private T GetEnum<T>(string name, T defaultValue) where T : struct
        {
            T value;
            // Case-insensitive; numeric text also parses, even to a number the enum does not
            // define.
            return Enum.TryParse(GetString(name, null), true, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Stores a new value and lists its attribute name as changed; an equal value changes
        /// nothing.
        /// </summary>
        private void SetValue(string name, string value)
        {
            // Equal text with an existing key means no change. An absent key counts as a change
            // even when the new value is null, so storing null adds the name.
            if (GetString(name, null) == value && _values.ContainsKey(name))
            {
                return;
            }
            _values[name] = value;
            _sources[name] = _settingsOwner == "Base" ? PropertySourceType.Host : PropertySourceType.Portal;
            // Each name is listed once, however often it is set. This class only adds to the list,
            // and ChangedValues hands out the list itself.
            if (!_changedValues.Contains(name))
            {
                _changedValues.Add(name);
            }
        }

        private PropertySourceType GetSource(string name)
        {
            PropertySourceType source;
            return _sources.TryGetValue(name, out source) ? source : PropertySourceType.Default;
        }

        /// <summary>
        /// A page list setting kept in the portal's settings (portal settings) or else the host
        /// settings, as ConfigurationController stores it.
        /// </summary>
        private string GetHostOrPortalSetting(string key, out PropertySourceType source)
        {
            source = PropertySourceType.Default;
            // Base settings (portal -1) skip the portal lookup; portal 0 is looked up.
            if (_portalId >= 0)
            {
                string portalValue = DotNetNuke.Entities.Portals.PortalController.GetPortalSetting(key, _portalId, null);
                if (portalValue != null)
                {
                    source = PropertySourceType.Portal;
                    return portalValue;
                }
            }
            // A missing host key gives null, and the source then stays Default.
            string hostValue = (string)Globals.HostSettings[key];
            if (hostValue != null)
            {
                source = PropertySourceType.Host;
            }
            return hostValue;
        }
        #endregion

        #region Owner and change tracking
        /// <summary>
        /// "Base" for the provider's own settings, else the portal id.
        /// </summary>
        public string SettingsOwner
        {
            get { return _settingsOwner; }
        }

        public List<string> ChangedValues
        {
            get { return _changedValues; }
        }

        /// <summary>
        /// The attribute names held at portal level; null for the base settings.
        /// </summary>
        public List<string> PortalValues
        {
            get { return _portalValues; }
        }

        public bool IsDirty
        {
            get { return _changedValues.Count > 0; }
        }

        public bool UrlMasterIsProvider
        {
            get { return _urlMasterIsProvider; }
        }

        public string FriendlyUrlProviderType
        {
            get { return _friendlyUrlProviderType; }
        }

        public void SetFriendlyUrlProviderType(string friendlyUrlType)
        {
            _friendlyUrlProviderType = friendlyUrlType;
            // Only this exact type string, compared case-sensitively, counts as the rewriter being
            // the provider; any other text, even with different spacing, gives false.
            _urlMasterIsProvider = friendlyUrlType == "branoRo.DNN.Modules.UrlMaster.DNNFriendlyUrlProvider, branoRo.UrlMaster.FriendlyUrlProvider";
        }

        /// <summary>
        /// Sending the settings to the vendor is not part of this program: always off.
        /// </summary>
        public bool AllowReporting
        {
            get { return false; }
        }

        /// <summary>
        /// Every value in the given format, {0} the attribute name and {1} its value.
        /// </summary>
        public string SettingsSummary(string valueFormat)
        {
            StringBuilder summary = new StringBuilder();
            foreach (KeyValuePair<string, string> value in _values)
            {
                // Each pair is formatted in turn; a null value prints as empty text, so "{0}={1};"
                // gives "pageExtension=.aspx;" or "url404=;".
                summary.AppendFormat(valueFormat, value.Key, value.Value);
            }
            return summary.ToString();
        }
        #endregion

        #region Url format
        public bool IncludePageName
        {
            // Most bool setters store lower-case "true" or "false"; GetBool reads any case, so
            // values written in capitals in web.config read the same.
            get { return GetBool("includePageName", true); }
            set { SetValue("includePageName", value.ToString().ToLower()); }
        }

        /// <summary>
        /// The characters of a page name that are taken out of its url.
        /// </summary>
        public string RegexMatch
        {
            // The default pattern matches any character other than ASCII letters, digits, space,
            // '_' and '-'.
            get { return GetString("regexMatch", "[^a-zA-Z0-9 _-]"); }
            set { SetValue("regexMatch", value); }
        }

        public string UrlFormat
        {
            get { return GetString("urlFormat", "HumanFriendly"); }
            set { SetValue("urlFormat", value); }
        }

        /// <summary>
        /// What replaces a space in a page name; "" takes spaces out.
        /// </summary>
        public string ReplaceSpaceWith
        {
            get { return GetString("replaceSpaceWith", ""); }
            set { SetValue("replaceSpaceWith", value); }
        }

        /// <summary>
        /// Character replacements for page names as "from,to;from,to", for example "&amp;,and;".
        /// </summary>
        public string ReplaceCharWithChar
        {
            get { return GetString("replaceCharWithChar", ""); }
            set { SetValue("replaceCharWithChar", value); }
        }

        public string SpaceEncodingValue
        {
            get { return GetString("spaceEncodingValue", "%20"); }
            set { SetValue("spaceEncodingValue", value); }
        }

        public PropertySourceType SpaceEncodingValueSource
        {
            // The Source properties report where the stored value came from; a name never stored
            // reports Default, even though its getter returns the coded default.
            get { return GetSource("spaceEncodingValue"); }
        }

        public bool AutoAsciiConvert
        {
            get { return GetBool("autoAsciiConvert", false); }
            set { SetValue("autoAsciiConvert", value.ToString().ToLower()); }
        }

        public PropertySourceType AutoAsciiConvertSource
        {
            get { return GetSource("autoAsciiConvert"); }
        }

        public bool ForceLowerCase
        {
            get { return GetBool("forceLowerCase", false); }
            set { SetValue("forceLowerCase", value.ToString().ToLower()); }
        }

        public PropertySourceType ForceLowerCaseSource
        {
            get { return GetSource("forceLowerCase"); }
        }

        public string ForceLowerCaseRegex
        {
            get { return GetString("forceLowerCaseRegex", ""); }
            set { SetValue("forceLowerCaseRegex", value); }
        }

        public PropertySourceType ForceLowerCaseRegexSource
        {
            get { return GetSource("forceLowerCaseRegex"); }
        }

        public PageExtensionUsageTypes PageExtensionUsageValue
        {
            // Missing or unknown text reads as AlwaysUse.
            get { return GetEnum("pageExtensionUsage", PageExtensionUsageTypes.AlwaysUse); }
            set { SetValue("pageExtensionUsage", value.ToString()); }
        }

        public PropertySourceType PageExtensionUsageSource
        {
            get { return GetSource("pageExtensionUsage"); }
        }

        public string PageExtension
        {
            get { return GetString("pageExtension", ".aspx"); }
            set { SetValue("pageExtension", value); }
        }

        public ParameterHandlingTypes ParameterHandlingValue
        {
            get { return GetEnum("parameterHandling", ParameterHandlingTypes.OrderedParameters); }
            set { SetValue("parameterHandling", value.ToString()); }
        }

        /// <summary>
        /// The ';'-terminated tab paths of the pages that keep DNN's own friendly urls.
        /// </summary>
        public string UseBaseFriendlyUrls
        {
            get { return GetString("useBaseFriendlyUrls", ""); }
            set { SetValue("useBaseFriendlyUrls", value); }
        }

        /// <summary>
        /// The ';'-terminated tab paths of the pages whose output links are made friendly.
        /// </summary>
        public string PostProcessFriendlyUrls
        {
            get { return GetString("postProcessFriendlyUrls", ""); }
            set { SetValue("postProcessFriendlyUrls", value); }
        }

        public bool FriendlyAdminHostUrls
        {
            get { return GetBool("friendlyAdminHostUrls", false); }
            set { SetValue("friendlyAdminHostUrls", value.ToString().ToLower()); }
        }

        public PropertySourceType FriendlyAdminHostUrlsSource
        {
            get { return GetSource("friendlyAdminHostUrls"); }
        }

        public bool ForcePortalDefaultLanguage
        {
            get { return GetBool("forcePortalDefaultLanguage", false); }
            set { SetValue("forcePortalDefaultLanguage", value.ToString().ToLower()); }
        }

        public PropertySourceType ForcePortalDefaultLanguageSource
        {
            get { return GetSource("forcePortalDefaultLanguage"); }
        }

        public bool RebaseClientPath
        {
            get { return GetBool("rebaseClientPath", true); }
            set { SetValue("rebaseClientPath", value.ToString().ToLower()); }
        }

        public PropertySourceType RebaseClientPathSource
        {
            get { return GetSource("rebaseClientPath"); }
        }
        #endregion

        #region Redirects
        public bool RedirectUnfriendly
        {
            get { return GetBool("redirectUnfriendly", true); }
            set { SetValue("redirectUnfriendly", value.ToString().ToLower()); }
        }

        public PropertySourceType RedirectUnfriendlySource
        {
            get { return GetSource("redirectUnfriendly"); }
        }

        public bool RedirectWrongCase
        {
            get { return GetBool("redirectWrongCase", false); }
            set { SetValue("redirectWrongCase", value.ToString().ToLower()); }
        }

        public PropertySourceType RedirectWrongCaseSource
        {
            get { return GetSource("redirectWrongCase"); }
        }

        public bool RedirectDefaultPage
        {
            get { return GetBool("redirectDefaultPage", false); }
            // Stores "True" or "False" with a capital letter, unlike most bool setters; GetBool
            // reads both forms.
            set { SetValue("redirectDefaultPage", value.ToString()); }
        }

        public PropertySourceType RedirectDefaultPageSource
        {
            get { return GetSource("redirectDefaultPage"); }
        }

        public DNNPageForwardTypes ForwardExternalUrlsValue
        {
            get { return GetEnum("forwardExternalUrls", DNNPageForwardTypes.NoForward); }
            set { SetValue("forwardExternalUrls", value.ToString()); }
        }

        public PropertySourceType ForwardExternalUrlsSource
        {
            get { return GetSource("forwardExternalUrls"); }
        }

        public string RedirectToSubDomain
        {
            get { return GetString("redirectToSubDomain", ""); }
            set { SetValue("redirectToSubDomain", value); }
        }

        public bool SslClientRedirect
        {
            get { return GetBool("sslClientRedirect", false); }
            set { SetValue("sslClientRedirect", value.ToString()); }
        }

        public PropertySourceType SslClientRedirectSource
        {
            get { return GetSource("sslClientRedirect"); }
        }

        /// <summary>
        /// The ';'-terminated tab paths of the pages that are never redirected.
        /// </summary>
        public string DoNotRedirect
        {
            get { return GetString("doNotRedirect", ""); }
            set { SetValue("doNotRedirect", value); }
        }

        public List<string> DoNotRedirectPages
        {
            // Split again on each read; "a/b;;c/d;" gives two entries because empty ones are
            // dropped.
            get { return new List<string>(DoNotRedirect.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); }
        }

        public DeletedTabHandlingTypes DeletedTabHandlingValue
        {
            get { return GetEnum("deletedTabHandling", DeletedTabHandlingTypes.Do404Error); }
            set { SetValue("deletedTabHandling", value.ToString()); }
        }

        public PropertySourceType DeletedTabHandlingValueSource
        {
            get { return GetSource("deletedTabHandling"); }
        }

        public bool CheckForDupUrls
        {
            get { return GetBool("checkForDupUrls", true); }
            set { SetValue("checkForDupUrls", value.ToString().ToLower()); }
        }

        public PropertySourceType CheckForDupUrlsSource
        {
            get { return GetSource("checkForDupUrls"); }
        }
        #endregion

        #region Regular expressions
        /// <summary>
        /// Requests that the rewriter leaves alone (files and resources).
        /// </summary>
        public string IgnoreRegex
        {
            // ignoreRegex wins. If it is absent or null, the older ignoreFileTypesRegex name is
            // read, and only then the coded pattern. IgnoreRegexSource looks only at ignoreRegex,
            // so a value held under the older name shows as Default.
            get { return GetString("ignoreRegex", GetString("ignoreFileTypesRegex", @"\.(css|js|gif|png|jpe?g|ico|axd|swf|flv|pdf|txt|xml)($|\?)")); }
            set { SetValue("ignoreRegex", value); }
        }

        public PropertySourceType IgnoreRegexSource
        {
            get { return GetSource("ignoreRegex"); }
        }

        public string DoNotRewriteRegex
        {
            // The default matches any path that contains /DesktopModules/, /Providers/,
            // /LinkClick.aspx or /Portals/.
            get { return GetString("doNotRewriteRegex", @"/DesktopModules/|/Providers/|/LinkClick\.aspx|/Portals/"); }
            set { SetValue("doNotRewriteRegex", value); }
        }

        public PropertySourceType DoNotRewriteRegexSource
        {
            get { return GetSource("doNotRewriteRegex"); }
        }

        public string UseSiteUrlsRegex
        {
            get { return GetString("useSiteUrlsRegex", ""); }
            set { SetValue("useSiteUrlsRegex", value); }
        }

        public PropertySourceType UseSiteUrlsRegexSource
        {
            get { return GetSource("useSiteUrlsRegex"); }
        }

        public string DoNotRedirectRegex
        {
            get { return GetString("doNotRedirectRegex", ""); }
            set { SetValue("doNotRedirectRegex", value); }
        }

        public PropertySourceType DoNotRedirectRegexSource
        {
            get { return GetSource("doNotRedirectRegex"); }
        }

        public string DoNotRedirectSecureRegex
        {
            get { return GetString("doNotRedirectSecureRegex", ""); }
            set { SetValue("doNotRedirectSecureRegex", value); }
        }

        public PropertySourceType DoNotRedirectSecureRegexSource
        {
            get { return GetSource("doNotRedirectSecureRegex"); }
        }

        public string NoFriendlyUrlRegex
        {
            get { return GetString("noFriendlyUrlRegex", ""); }
            set { SetValue("noFriendlyUrlRegex", value); }
        }

        public PropertySourceType NoFriendlyUrlRegexSource
        {
            get { return GetSource("noFriendlyUrlRegex"); }
        }

        /// <summary>
        /// Query string parameters that stay in the query string instead of the path.
        /// </summary>
        public string DoNotIncludeInPathRegex
        {
            // Same fallback as IgnoreRegex: the older doNotIncludeInPath name is read when the
            // newer one is not stored.
            get { return GetString("doNotIncludeInPathRegex", GetString("doNotIncludeInPath", "")); }
            set { SetValue("doNotIncludeInPathRegex", value); }
        }

        public PropertySourceType DoNotIncludeInPathRegexSource
        {
            get { return GetSource("doNotIncludeInPathRegex"); }
        }

        public string TriggerDictionaryRebuildRegex
        {
            get { return GetString("triggerDictionaryRebuildRegex", ""); }
            set { SetValue("triggerDictionaryRebuildRegex", value); }
        }

        public PropertySourceType TriggerDictionaryRebuildRegexSource
        {
            get { return GetSource("triggerDictionaryRebuildRegex"); }
        }

        /// <summary>
        /// Read from web.config only: ConfigurationController has no attribute to write it back,
        /// so a change is kept for this session and not listed as changed.
        /// </summary>
        public string MobileBrowsersRegex
        {
            get { return GetString("mobileBrowsersRegex", ""); }
            // Writes the dictionary directly, so the value's source also stays as it was.
            set { _values["mobileBrowsersRegex"] = value; }
        }

        public PropertySourceType MobileBrowsersRegexSource
        {
            get { return GetSource("mobileBrowsersRegex"); }
        }
        #endregion

        #region 404 and 500 handling
        public int TabId404
        {
            // -1 means no 404 page is set; missing or non-numeric text also gives -1.
            get { return GetInt("tabId404", -1); }
            set { SetValue("tabId404", value.ToString()); }
        }

        public string Url404
        {
            get { return GetString("url404", ""); }
            set { SetValue("url404", value); }
        }

        public bool Log404s
        {
            get { return GetBool("log404s", false); }
            set { SetValue("log404s", value.ToString().ToLower()); }
        }

        public int Max404LogSize
        {
            get { return GetInt("max404LogSize", 1000); }
            set { SetValue("max404LogSize", value.ToString()); }
        }

        /// <summary>
        /// Requests that always give a 404.
        /// </summary>
        public string Regex404
        {
            get { return GetString("regex404", ""); }
            set { SetValue("regex404", value); }
        }

        public int TabId500
        {
            get { return GetInt("tabId500", -1); }
            set { SetValue("tabId500", value.ToString()); }
        }

        public string Url500
        {
            get { return GetString("url500", ""); }
            set { SetValue("url500", value); }
        }
        #endregion

        #region Portal aliases
        /// <summary>
        /// The aliases chosen for each portal (usePortalAlias); empty when none are.
        /// </summary>
        public ChosenPortalAliasCol ChosenPortalAliases
        {
            get
            {
                if (_chosenPortalAliases == null)
                {
                    // Built once from the stored text and not rebuilt when usePortalAlias is
                    // stored again.
                    _chosenPortalAliases = new ChosenPortalAliasCol(this, GetString("usePortalAlias", ""));
                }
                return _chosenPortalAliases;
            }
        }

        public void ChosenPortalAliasesInit(FriendlyUrlSettings settings)
        {
            // Replaces the collection with an empty one that reports to the given settings object,
            // which may be a different one. usePortalAlias is left as it is until an item is added
            // or the collection is cleared.
            _chosenPortalAliases = new ChosenPortalAliasCol(settings, "");
        }

        /// <summary>
        /// Called by the collection when it changes, so that usePortalAlias is written back.
        /// </summary>
        internal void ChosenPortalAliasesChanged()
        {
            // Each add or clear rebuilds the text from all items; SetValue does not list it as
            // changed if the text comes out the same.
            SetValue("usePortalAlias", _chosenPortalAliases.ToString());
        }

        /// <summary>
        /// Aliases that the site uses internally, separated by ';'.
        /// </summary>
        public string InternalAliases
        {
            get { return GetString("internalAliases", ""); }
            set { SetValue("internalAliases", value); }
        }

        public List<string> InternalAliasList
        {
            // Splits on both ';' and ',', so "a;b,c" gives three aliases.
            get { return new List<string>(InternalAliases.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)); }
        }
        #endregion

        #region Caching and debugging
        public bool LogCacheMessages
        {
            get { return GetBool("logCacheMessages", false); }
            set { SetValue("logCacheMessages", value.ToString()); }
        }

        public bool CachePersistRestart
        {
            get { return GetBool("cachePersistRestart", false); }
            set { SetValue("cachePersistRestart", value.ToString()); }
        }

        /// <summary>
        /// How long the url dictionaries are cached; stored in minutes.
        /// </summary>
        public TimeSpan CacheTime
        {
            // The default of 1440 minutes is one day; the stored text is read as whole minutes.
            get { return TimeSpan.FromMinutes(GetInt("cacheTime", 1440)); }
            // Written with the invariant culture, so the text does not depend on the server's
            // number format.
            set { SetValue("cacheTime", value.TotalMinutes.ToString(CultureInfo.InvariantCulture)); }
        }

        public bool UseCacheDependency
        {
            get { return GetBool("useCacheDependency", true); }
            set { SetValue("useCacheDependency", value.ToString().ToLower()); }
        }

        public bool UseThreadLocking
        {
            get { return GetBool("useThreadLocking", true); }
            set { SetValue("useThreadLocking", value.ToString().ToLower()); }
        }

        public bool AllowDebugCode
        {
            get { return GetBool("allowDebugCode", false); }
            set { SetValue("allowDebugCode", value.ToString().ToLower()); }
        }

        public PropertySourceType AllowDebugCodeSource
        {
            get { return GetSource("allowDebugCode"); }
        }
        #endregion

        #region Admin module settings
        /// <summary>
        /// Pages shown per page of the page lists (the ifty_um_PageListSize portal or host
        /// setting); 20 when not set.
        /// </summary>
        public int PageListSize
        {
            get
            {
                PropertySourceType source;
                int size;
                // A stored pageListSize wins, then the portal setting, then the host setting, then
                // 20. The portal and host lookup runs on every read, because it is GetString's
                // default argument.
                return int.TryParse(GetString("pageListSize", GetHostOrPortalSetting(PageListSizeKey, out source)), out size) ? size : 20;
            }
            set { SetValue("pageListSize", value.ToString()); }
        }

        public PropertySourceType PageListSizeSource
        {
            get
            {
                PropertySourceType source;
                GetHostOrPortalSetting(PageListSizeKey, out source);
                // Reports the source of pageListSize only when it was set on this object;
                // otherwise it reports where the portal or host setting was found.
                return _changedValues.Contains("pageListSize") ? GetSource("pageListSize") : source;
            }
        }

        /// <summary>
        /// Whether portal administrators may change every option, not only the host.
        /// </summary>
        public bool PortalAdminsFullPermissions
        {
            get
            {
                PropertySourceType source;
                bool full;
                // Same order as PageListSize; when nothing is set or the text does not parse, the
                // result is true.
                return bool.TryParse(GetString("portalAdminsFullPermissions", GetHostOrPortalSetting(PortalAdminsFullPermissionsKey, out source)), out full) ? full : true;
            }
            set { SetValue("portalAdminsFullPermissions", value.ToString()); }
        }
        #endregion
    }
}
