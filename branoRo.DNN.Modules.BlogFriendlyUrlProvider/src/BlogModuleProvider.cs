/*
 * Maps the blog module's id-style Url segments to readable paths and back, as a module provider
 * inside the rewriter. The constructor reads settings from configuration attributes, every later
 * step uses them, and GetProviderPortalSettings hands them back. When links are built,
 * ChangeFriendlyUrl finds an id segment with BlogParmRegex and looks up its key in the index that
 * UrlController builds for the page. When requests arrive, TransformFriendlyUrlToQueryString tries
 * the longest leading run of path segments against the reverse index, and CheckForRedirect sends
 * id-style requests on to the friendly Url. Each of these three methods stores the options it is
 * given in a shared field that the Options property reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using branoRo.DNN.Modules.UrlMaster;

namespace branoRo.DNN.Modules.BlogFriendlyUrlProvider
{
    /// <summary>
    /// Blog Friendly Url Provider
    /// A friendly url provider that supports the Blog module:
    /// entry, blog, category and tag Urls
    /// </summary>
    public class BlogModuleProvider : ModuleFriendlyUrlProvider
    {
        /// <summary>
        /// What names a blog in its Url.
        /// </summary>
        public enum BlogTitleOptions
        {
            Title,
            Display_Name,
            Username,
            None
        }

        /// <summary>
        /// Whether an entry's Url is its title alone or the date and the title.
        /// </summary>
        public enum BlogPostUrlOptions
        {
            Title_Only,
            Date_Style
        }

        // the blog module's query string parameters: version 6 names first, then the older ones
        private static readonly Regex BlogParmRegex = new Regex(@"(?<l>/)?(?<parm>EntryId|Post|BlogId|Blog|catid|tagid|term)/(?<id>\d+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Set by each of the three request methods to the options they receive; Options returns
        /// it, or builds and keeps defaults while it is still null.
        /// </summary>
        private FriendlyUrlOptions _options;
        protected string _tagPath;
        protected string _postPath;
        protected string _catPath;
        protected string _datePath;
        /// <summary>
        /// Entries with a lower id keep their id-style segment in ChangeFriendlyUrl; the value is
        /// also passed to both index builders.
        /// </summary>
        protected int _startingEntryId;
        /// <summary>
        /// A positive tab id here marks the page whose blog Urls drop the DNN page path; a request
        /// that reached no page is also mapped to it.
        /// </summary>
        protected int _noDnnPagePathTabId = -1;
        protected string _replaceChars;
        protected bool _replaceDoubleSpaces;
        protected bool _return404ForMissingEntries;
        protected BlogTitleOptions _blogTitle;
        protected BlogPostUrlOptions _blogPostUrlStyle;
        /// <summary>
        /// Read and written only through IsV6.
        /// </summary>
        protected bool _isV6;

        /// <summary>
        /// Reads provider settings from the configuration attributes. A missing or unparsable
        /// number leaves its field at 0, a missing option at its first value.
        /// </summary>
        public BlogModuleProvider(string name, NameValueCollection attributes, int portalId)
            : base(name, attributes, portalId)
        {
            _tagPath = attributes["tagPath"];
            _postPath = attributes["postPath"];
            _catPath = attributes["catPath"];
            _datePath = attributes["datePath"];
            int.TryParse(attributes["startingEntryId"], out _startingEntryId);
            // int.TryParse writes 0 when it fails, so a missing attribute turns the -1 initializer
            // into 0; both count as no such page in AlwaysUsesDnnPagePath and
            // GetProviderPortalSettings.
            int.TryParse(attributes["noDnnPagePathTabId"], out _noDnnPagePathTabId);
            _replaceChars = attributes["replaceChars"];
            bool.TryParse(attributes["replaceDoubleSpaces"], out _replaceDoubleSpaces);
            bool.TryParse(attributes["return404ForMissingEntries"], out _return404ForMissingEntries);
            _blogTitle = ConvertBlogTitleOptionsFromString(attributes["blogTitle"]);
            _blogPostUrlStyle = ConvertUrlOptionsFromString(attributes["blogPostUrlStyle"]);
        }

        /// <summary>
        /// Changes "/EntryId/12" (or a blog, category or tag id) in the path to the item's friendly
        /// path, for example "/post/my-first-entry".
        /// </summary>
        public override string ChangeFriendlyUrl(TabInfo tab, string friendlyUrlPath, FriendlyUrlOptions options, string cultureCode, ref string endingPageName, out bool useDnnPagePath, ref List<string> messages)
        {
            _options = options;
            // Starts by keeping the page path; only the configured tab turns it off, and only
            // after a successful replacement.
            useDnnPagePath = true;
            if (messages == null)
            {
                messages = new List<string>();
            }
            // Only the first id segment is looked at; any later ones in the path stay as they are.
            Match match = BlogParmRegex.Match(friendlyUrlPath);
            if (!match.Success)
            {
                return friendlyUrlPath;
            }
            // The id group is \d+, so parsing fails only when there are more digits than an int
            // holds, and then int.Parse throws OverflowException.
            int id = int.Parse(match.Groups["id"].Value);
            string parm = match.Groups["parm"].Value.ToLower();
            // The key is a one-letter kind plus the id: "Post/12" gives "e12", "BlogId/3" gives
            // "b3", "catid/7" gives "c7", and tagid or term give "t" keys, so "term/4" gives "t4".
            string key = (parm == "entryid" || parm == "post" ? "e" : parm == "blogid" || parm == "blog" ? "b" : parm == "catid" ? "c" : "t") + id;
            // With _startingEntryId 100, "EntryId/12" comes back unchanged without the index being
            // built or read; 0 lets every entry through.
            if (key.StartsWith("e") && id < _startingEntryId)
            {
                return friendlyUrlPath;
            }
            bool isBlog6;
            // The index maps keys such as "e12" to friendly paths for this page, portal, culture
            // and starting id.
            Hashtable friendlyUrlIndex = UrlController.GetBlogFriendlyUrlIndex(tab.TabID, tab.PortalID, cultureCode, _startingEntryId, this, out isBlog6);
            string itemUrl = (string)friendlyUrlIndex[key];
            if (itemUrl == null)
            {
                // A missing item is reported in messages, and the path keeps its id-style segment.
                messages.Add("Blog item " + key + " not found in the index of page " + tab.TabID);
                return friendlyUrlPath;
            }
            messages.Add("Blog Friendly Url Replacing : " + match.Value + " with : " + itemUrl);
            if (_noDnnPagePathTabId == tab.TabID)
            {
                useDnnPagePath = false;
            }
            // string.Replace changes every occurrence of the matched text, and the slash is put
            // back only if the match had one: "/EntryId/12" with index value "post/my-first-entry"
            // gives "/post/my-first-entry".
            return friendlyUrlPath.Replace(match.Value, (match.Groups["l"].Success ? "/" : "") + itemUrl);
        }

        /// <summary>
        /// Changes the path segments back to the blog module's query string, for example
        /// "post/my-first-entry" to "&amp;EntryId=12". Returns null when they are not a blog item.
        /// </summary>
        public override string TransformFriendlyUrlToQueryString(string[] urlParms, int tabId, int portalId, FriendlyUrlOptions options, string cultureCode, PortalAliasInfo portalAlias, ref List<string> messages, out int status, out string location)
        {
            _options = options;
            status = 200;
            location = null;
            // A request that reached no page (tab -1) is read as one for the configured page, so
            // its blog paths work without a page path in front.
            if (tabId == -1 && _noDnnPagePathTabId > 0)
            {
                tabId = _noDnnPagePathTabId;
            }
            // With no segments, or still no page, null is returned, meaning this is not a blog
            // item.
            if (urlParms.Length == 0 || tabId < 0)
            {
                return null;
            }
            bool isBlog6;
            // The reverse index maps lower-case friendly paths to query strings, so the joined
            // path is lower-cased before each lookup.
            Hashtable queryStringIndex = UrlController.GetBlogQueryStringIndex(tabId, portalId, cultureCode, _startingEntryId, this, false, out isBlog6);
            // Longest prefix first: for "post","my-entry","page","2" it tries all four segments
            // joined, then three, down to "post" alone. The first hit wins, so a longer friendly
            // path beats a shorter one.
            for (int count = urlParms.Length; count > 0; count--)
            {
                string path = string.Join("/", urlParms, 0, count).ToLower();
                string queryString = (string)queryStringIndex[path];
                if (queryString != null)
                {
                    messages.Add("Blog item matched : " + path);
                    // Segments after the matched prefix are turned into extra query string
                    // parameters by the base class's CreateQueryStringFromParameters.
                    string[] remaining = new string[urlParms.Length - count];
                    Array.Copy(urlParms, count, remaining, 0, remaining.Length);
                    return queryString + CreateQueryStringFromParameters(remaining, -1);
                }
            }
            // An unmatched request is marked 404 only when 404s are on and its first segment
            // equals the cleaned post path, such as "post". The method still returns null.
            if (_return404ForMissingEntries && !string.IsNullOrEmpty(_postPath) && string.Equals(urlParms[0], CleanNameForUrl(_postPath, options), StringComparison.OrdinalIgnoreCase))
            {
                messages.Add("Blog entry not found : " + string.Join("/", urlParms));
                status = 404;
            }
            return null;
        }

        /// <summary>
        /// An unfriendly blog request (with EntryId, BlogId, catid or tagid in its query string)
        /// is redirected to the item's friendly Url.
        /// </summary>
        public override bool CheckForRedirect(int tabId, int portalid, string httpAlias, Uri requestUri, NameValueCollection queryStringCol, FriendlyUrlOptions options, out string redirectLocation, ref List<string> messages)
        {
            redirectLocation = "";
            _options = options;
            // The query becomes a flat list with names and values in turn, which is why both loops
            // step by two.
            List<string> parms = UrlController.GetParmsFromQueryString(requestUri.Query.TrimStart('?'));
            bool isBlogRequest = false;
            for (int i = 0; i < parms.Count; i += 2)
            {
                // Each pair is tested in path form, such as "EntryId/12", so one regex serves both
                // paths and query strings.
                if (BlogParmRegex.IsMatch(parms[i] + "/" + parms[i + 1]))
                {
                    isBlogRequest = true;
                }
            }
            if (!isBlogRequest)
            {
                return false;
            }
            List<string> navigateParms = new List<string>();
            for (int i = 0; i < parms.Count; i += 2)
            {
                navigateParms.Add(parms[i] + "=" + parms[i + 1]);
            }
            // All parameters, blog or not, are passed as name=value pairs to build the page's
            // friendly Url.
            string url = UrlController.FriendlyUrl(tabId, portalid, httpAlias, "", navigateParms.ToArray());
            // Redirects only to a Url with no '?' that differs from the request, ignoring case, so
            // a request already at its friendly Url is not redirected again.
            if (url != null && url.IndexOf('?') < 0 && !string.Equals(url, requestUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                messages.Add("Blog Friendly Url redirect : " + url);
                redirectLocation = url;
                return true;
            }
            return false;
        }

        public override string FriendlyName
        {
            get { return "branoRo Blog Friendly Url Provider"; }
        }

        public override string SettingsControlSrc
        {
            get { return "DesktopModules/branoRo.BlogFriendlyUrlProvider/Settings.ascx"; }
        }

        /// <summary>
        /// A null value removes the attribute from the portal's settings.
        /// </summary>
        public override Dictionary<string, string> GetProviderPortalSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            settings.Add("tagPath", _tagPath);
            settings.Add("postPath", _postPath);
            settings.Add("catPath", _catPath);
            settings.Add("datePath", _datePath);
            // A 0 or negative id is stored as null and so removed, which matches the constructor
            // reading a missing value as 0.
            settings.Add("startingEntryId", _startingEntryId > 0 ? _startingEntryId.ToString() : null);
            settings.Add("noDnnPagePathTabId", _noDnnPagePathTabId > 0 ? _noDnnPagePathTabId.ToString() : null);
            settings.Add("replaceChars", _replaceChars);
            // Booleans and enum values are written with ToString, such as "True" or "Date_Style",
            // which the constructor's TryParse calls read back.
            settings.Add("replaceDoubleSpaces", _replaceDoubleSpaces.ToString());
            settings.Add("return404ForMissingEntries", _return404ForMissingEntries.ToString());
            settings.Add("blogTitle", _blogTitle.ToString());
            settings.Add("blogPostUrlStyle", _blogPostUrlStyle.ToString());
            return settings;
        }

        public override bool AlwaysUsesDnnPagePath(int portalId)
        {
            // True unless an id above 0 is configured; 0 (a missing attribute) and -1 both leave
            // every page with its path.
            return _noDnnPagePathTabId <= 0;
        }

        /// <summary>
        /// The name cleaned for a Url: the characters of ReplaceChars and every other character
        /// that is not a letter or digit become the punctuation replacement, and doubled
        /// replacements are merged when ReplaceDoubleSpaces is set.
        /// </summary>
        internal string CleanNameForUrl(string title, FriendlyUrlOptions options)
        {
            // A null title is cleaned as an empty name.
            string name = title ?? "";
            if (!string.IsNullOrEmpty(_replaceChars))
            {
                foreach (char c in _replaceChars)
                {
                    // Each configured character becomes a space before the base class's cleaning,
                    // so it is handled the way a space is.
                    name = name.Replace(c, ' ');
                }
            }
            bool replacedUnwantedChars;
            string strUrl = base.CleanNameForUrl(name, options, out replacedUnwantedChars);
            string replacement = options.PunctuationReplacement ?? "";
            if (_replaceDoubleSpaces && replacement.Length > 0)
            {
                // Repeats until no pair is left: with "-", "a---b" becomes "a--b" and then "a-b".
                // An empty replacement skips the loop, because Contains("") is always true.
                while (strUrl.Contains(replacement + replacement))
                {
                    strUrl = strUrl.Replace(replacement + replacement, replacement);
                }
            }
            return strUrl;
        }

        internal BlogTitleOptions ConvertBlogTitleOptionsFromString(string value)
        {
            BlogTitleOptions option;
            // Case-insensitive. Null or unknown text gives Title, and numeric text such as "2"
            // also parses, here to Username.
            return Enum.TryParse(value, true, out option) ? option : BlogTitleOptions.Title;
        }

        internal BlogPostUrlOptions ConvertUrlOptionsFromString(string value)
        {
            BlogPostUrlOptions option;
            // Same rules as the method above, with Title_Only as the fallback.
            return Enum.TryParse(value, true, out option) ? option : BlogPostUrlOptions.Title_Only;
        }

        #region Properties
        /// <summary>
        /// The options of the last call, or those of UrlMaster's defaults before any call.
        /// </summary>
        internal FriendlyUrlOptions Options
        {
            get
            {
                if (_options == null)
                {
                    // Built once and kept, so later readers share this object until a request
                    // method replaces the field.
                    _options = new FriendlyUrlOptions();
                    _options.PunctuationReplacement = "-";
                    _options.SpaceEncoding = "%20";
                    _options.PageExtension = ".aspx";
                }
                return _options;
            }
        }

        /// <summary>
        /// The properties below are plain accessors over the fields, used to read and change the
        /// settings after construction.
        /// </summary>
        internal bool IsV6
        {
            get { return _isV6; }
            set { _isV6 = value; }
        }

        internal string TagPath
        {
            get { return _tagPath; }
            set { _tagPath = value; }
        }

        internal string PostPath
        {
            get { return _postPath; }
            set { _postPath = value; }
        }

        internal string CatPath
        {
            get { return _catPath; }
            set { _catPath = value; }
        }

        internal string DatePath
        {
            get { return _datePath; }
            set { _datePath = value; }
        }

        internal int StartingEntryId
        {
            get { return _startingEntryId; }
            set { _startingEntryId = value; }
        }

        /// <summary>
        /// A value of 0 or less makes AlwaysUsesDnnPagePath return true again.
        /// </summary>
        internal int NoDnnPagePathTabId
        {
            get { return _noDnnPagePathTabId; }
            set { _noDnnPagePathTabId = value; }
        }

        internal string ReplaceChars
        {
            get { return _replaceChars; }
            set { _replaceChars = value; }
        }

        internal bool ReplaceDoubleSpaces
        {
            get { return _replaceDoubleSpaces; }
            set { _replaceDoubleSpaces = value; }
        }

        internal bool Return404ForMissingEntries
        {
            get { return _return404ForMissingEntries; }
            set { _return404ForMissingEntries = value; }
        }

        internal BlogTitleOptions BlogTitle
        {
            get { return _blogTitle; }
            set { _blogTitle = value; }
        }

        internal BlogPostUrlOptions BlogPostUrlStyle
        {
            get { return _blogPostUrlStyle; }
            set { _blogPostUrlStyle = value; }
        }
        #endregion
    }
}
