/*
 * A UrlMaster module friendly-URL provider for PropertyAgent pages. The constructor reads provider
 * attributes into shared fields and builds one TabUrlOptions per configured tab, keyed by tab id,
 * with -1 as the all-tabs entry. ChangeFriendlyUrl tries the article, author, category and archive
 * regexes in that order and hands the first match to a UrlController builder.
 * TransformFriendlyUrlToQueryString goes the other way: it looks up the longest leading run of URL
 * parts in a UrlController index, falls back to a year/month archive pattern, and appends any
 * leftover parts as parameters. CheckForRedirect, when redirects are enabled, maps old-style query
 * strings to friendly paths.
 */
using System;
using System.Collections.Generic;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using DotNetNuke.Entities.Host;
using branoRo.DNN.Modules.UrlMaster;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using System.Web;
using branoRo.PropertyAgent.ModuleFriendlyUrlProvider.Entities;
using System.Collections;
using DotNetNuke.Entities.Controllers;
using System.IO;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Data;
using DotNetNuke.Common;

namespace branoRo.PropertyAgent.ModuleFriendlyUrlProvider
{
    [Serializable()]
    public class PropertyAgentModuleProvider : DNN.Modules.UrlMaster.ModuleFriendlyUrlProvider
    {
        #region shared

            /// <summary>
            /// Read from the "urlPath" attribute. GetProviderPortalSettings reports it only when it
            /// is non-empty.
            /// </summary>
            protected string _urlPath;
            /// <summary>
            /// Gates CheckForRedirect. bool.TryParse leaves it false when the attribute is missing
            /// or unparseable, so redirects are off by default.
            /// </summary>
            protected bool _redirectUrls;
            /// <summary>
            /// Lowest article id that CheckForRedirect will redirect. It defaults to 0 when the
            /// attribute is missing.
            /// </summary>
            protected int _startingPropertyId;
            /// <summary>
            /// Raw setting strings, stored through the out parameter of GetHashTableFromSetting and
            /// echoed back unchanged by GetProviderPortalSettings.
            /// </summary>
            protected string _customFieldIds;
            protected string _propertyTypeStyle;
            protected string _propertyTypeSource;
            protected bool _isDebug;
            /// <summary>
            /// Set only after a successful check in IsLicensed. Once true, later calls skip
            /// CheckDebugData.
            /// </summary>
            protected bool _isValid;
           /// <summary>
           /// Overwritten with the caller's options on every ChangeFriendlyUrl and
           /// TransformFriendlyUrlToQueryString call, so it holds the last caller's value.
           /// </summary>
           private FriendlyUrlOptions _options = null;
           /// <summary>
           /// Per-tab URL options keyed by tab id. Key -1 is the all-tabs entry added when AllTabs
           /// is set.
           /// </summary>
           private Dictionary<int, TabUrlOptions> _tabUrlOptions;
           /// <summary>
           /// Tab served without a DNN page path. Transform uses it for requests with tabId -1,
           /// CheckForRedirect uses it to build host-rooted URLs, and AlwaysUsesDnnPagePath reads
           /// it.
           /// </summary>
           protected int _noDnnPagePathTabId = -1;

            /// <summary>
            /// The base constructor runs first, so the inherited AllTabs and TabIds are available
            /// when they are read further down.
            /// </summary>
            public PropertyAgentModuleProvider(string name, NameValueCollection attributes, int portalId) : base(name, attributes, portalId)
            {
                // first get the value for the noDnnPagePathTab
                string noDnnPagePathTabId = attributes["noDnnPagePathTabId"];
                // A missing or unparseable value means no such tab (-1).
                if (!int.TryParse(noDnnPagePathTabId, out _noDnnPagePathTabId)) _noDnnPagePathTabId = -1;
                // then get the common values for all tabs
                _urlPath = attributes["urlPath"];
                bool.TryParse(attributes["redirectUrls"], out _redirectUrls);
                string startingPropertyId = attributes["startingPropertyId"];
                if (!int.TryParse(startingPropertyId, out _startingPropertyId)) _startingPropertyId = 0;
                _tabUrlOptions = new Dictionary<int, TabUrlOptions>();
                // Each setting is parsed into a Hashtable, and its raw string goes into the
                // matching field. The same three tables are shared by every TabUrlOptions built
                // below.
                Hashtable customfieldids = TabUrlOptions.GetHashTableFromSetting(attributes["customFieldIds"], out _customFieldIds );
                Hashtable propertytypestyle = TabUrlOptions.GetHashTableFromSetting(attributes["propertyTypeStyle"], out _propertyTypeStyle);
                Hashtable propertytypesource = TabUrlOptions.GetHashTableFromSetting(attributes["propertyTypeSource"], out _propertyTypeSource);
                // get the settings for the individual tabs if set
                // first the pick-up all tabs option
                if (AllTabs)
                    _tabUrlOptions.Add(-1, new TabUrlOptions(-1, _startingPropertyId, customfieldids, propertytypesource, propertytypestyle));
                // then the specific tabs
                TabUrlOptions tabOptions;
                // Dictionary.Add throws on a repeated key. Duplicate ids in TabIds, or -1 in
                // TabIds while AllTabs is set, make construction fail.
                foreach (int id in this.TabIds)
                {
                    tabOptions = new TabUrlOptions(id, _startingPropertyId, customfieldids, propertytypesource, propertytypestyle);
                    _tabUrlOptions.Add(id, tabOptions);
                }
            }

            /// <summary>
            /// Rewrites the outgoing path only when a builder reports it handled the match.
            /// useDnnPagePath starts true and the builders may change it through ref.
            /// </summary>
            public override string ChangeFriendlyUrl(DotNetNuke.Entities.Tabs.TabInfo tab, string friendlyUrlPath, FriendlyUrlOptions options, string cultureCode, ref string endingPageName, out bool useDnnPagePath, ref List<string> messages)
            {         
                _options = options;

                TabUrlOptions tabOptions = GetTabUrlOptions(tab.TabID);
                useDnnPagePath = true;
                if (messages == null) messages = new List<string>();
                // first check if this request has already been friendlied
                if (!Regex.IsMatch(friendlyUrlPath, @"(^|/)(mid|moduleId|ctl)/\d+/?", RegexOptions.IgnoreCase))
                {
                    bool processed = false;
                    if (!processed)
                    {
                        // Matches either "articleType/ArticleView/articleId/N" or "/id/N", with
                        // optional PageId and categoryId parts. For example,
                        // "articleType/ArticleView/articleId/27/PageId/2" gives artid 27 and
                        // pageid 2.
                        Regex articlePath = new Regex(@"((?<l>/)?articleType/ArticleView/articleId/|/id/)(?<artid>\d+)(/PageId/(?<pageid>\d+))?(/categoryId/(?<catid>\d+))?", RegexOptions.IgnoreCase);
                        Match m = articlePath.Match(friendlyUrlPath);
                        if (m.Success)
                        {
                            string friendlyPath = "";
                            // When the builder returns false, friendlyUrlPath keeps its value and
                            // the next pattern is tried.
                            processed = UrlController.MakeArticleUrl(this, m, articlePath, friendlyUrlPath, tab, options, tabOptions, cultureCode, ref endingPageName, ref useDnnPagePath, ref messages, out friendlyPath);
                            if(processed) friendlyUrlPath = friendlyPath;
                        }
                    }
                    if (!processed)
                    {
                        Regex authorPath = new Regex(@"(?<l>/)?articleType/AuthorView/authorId/(?<authid>\d+)", RegexOptions.IgnoreCase);
                        Match m = authorPath.Match(friendlyUrlPath);
                        if (m.Success)
                        {
                            string friendlyPath = "";
                            processed = UrlController.MakeAuthorUrl(this, m, authorPath, friendlyUrlPath, tab, options, tabOptions, cultureCode, ref endingPageName, ref useDnnPagePath, ref messages, out friendlyPath);
                            if (processed) friendlyUrlPath = friendlyPath;
                        }
                    }
                    if (!processed)
                    {
                        Regex categoryPath = new Regex(@"(?<l>/)?articleType/CategoryView/categoryId/(?<catid>\d+)", RegexOptions.IgnoreCase);
                        Match m = categoryPath.Match(friendlyUrlPath);
                        if (m.Success)
                        {
                            string friendlyPath = "";
                            processed = UrlController.MakeCategoryUrl(this, m, categoryPath, friendlyUrlPath, tab, options, tabOptions, cultureCode, ref endingPageName, ref useDnnPagePath, ref messages, out friendlyPath);
                            if (processed) friendlyUrlPath = friendlyPath;
                        }
                    }
                    if (!processed)
                    {
                        // archiveview/month/6
                        Regex archivePath = new Regex(@"(?<l>/)?articleType/ArchiveView(?<mth>/month/(?<mm>\d+))?(?<yr>/year/(?<yyyy>\d+))?", RegexOptions.IgnoreCase);
                        Match m = archivePath.Match(friendlyUrlPath);
                        if (m.Success)
                        {
                            string friendlyPath = "";
                            processed = UrlController.MakeArchiveUrl(this, m, archivePath, friendlyUrlPath, tab, options, tabOptions, cultureCode, ref endingPageName, ref useDnnPagePath, ref messages, out friendlyPath);
                            if (processed) friendlyUrlPath = friendlyPath;
                        }
                    }

                    // check it has a leading / if replaced properly
                    if(processed) friendlyUrlPath = EnsureLeadingChar("/", friendlyUrlPath);
                }
                return friendlyUrlPath;
            }

            /// <summary>
            /// Joins the URL parts with "/" and returns the query string to use. The result is ""
            /// when nothing matched. status is always 200 and location is always null here.
            /// </summary>
            public override string TransformFriendlyUrlToQueryString(string[] urlParms, int tabId, int portalId, FriendlyUrlOptions options, string cultureCode, PortalAliasInfo portalAlias, ref List<string> messages, out int status, out string location)
            {
                string path = string.Join("/", urlParms);
                location = null;
                if (messages == null) messages = new List<string>();
                string newPath = "";
                status = 200;
                // Paths that still carry "articleType/…" or "ctl/x/mid/N" are already in
                // query-string form. These skip all lookups and get "".
                if (!Regex.IsMatch(path, @"(articleType/(?<type>[^/]+))|(ctl/[^/]+/(mid|moduleid)/\d)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase))
                {
                    _options = options;
                    TabUrlOptions tabOptions = GetTabUrlOptions(tabId);
                    Hashtable tabFriendlyIndex = null;
                    int parmsMatched = -1;
                    bool parmsMatchedFound = false;
                    bool isAliased = false;
                    if (urlParms.Length > 0)
                    {
                        // A tabId of -1 means the request had no DNN page path. tabOptions was
                        // fetched before this reassignment, and GetTabUrlOptions(-1) already
                        // covers the no-page-path case.
                        if (tabId == -1)
                        {
                            isAliased = true;
                            if (_noDnnPagePathTabId > -1) tabId = _noDnnPagePathTabId;
                        }
                        tabFriendlyIndex = UrlController.GetQueryStringIndex(tabId, portalId, this, options, tabOptions, false);
                        // Keys are lower-cased, so lookups always use lower-case keys whatever the
                        // request's casing.
                        string key = string.Join("/", urlParms).ToLower();
                        string qsParms = null;
                        // first try to get the complete url
                        if (tabFriendlyIndex.ContainsKey(key))
                        {
                            qsParms = (string)tabFriendlyIndex[key];
                            // parmsMatched is the index of the last URL part consumed.
                            // GetUpperBound(0) is Length - 1, so here every part is used.
                            parmsMatched = urlParms.GetUpperBound(0);

                        }
                        else
                        {
                            // Drops trailing parts one at a time until a prefix is found with a
                            // non-null value. For {"my-house","page","2"}, it tries
                            // "my-house/page/2", then "my-house/page", then "my-house". A hit on
                            // "my-house" sets parmsMatched to 0 and leaves "page/2" as extra
                            // parameters. After the loop, key holds the last prefix tried, which
                            // the message below reports.
                            for (int i = urlParms.GetUpperBound(0); i >= 0; i--)
                            {
                                string[] parms = new string[i + 1];
                                Array.Copy(urlParms, 0, parms, 0, i + 1);
                                key = string.Join("/", parms).ToLower();
                                if (tabFriendlyIndex.ContainsKey(key))
                                {
                                    qsParms = (string)tabFriendlyIndex[key];
                                    if (qsParms != null)
                                    {
                                        parmsMatched = i;
                                        break;
                                    }
                                }
                            }
                        }
                        if (qsParms != null)
                        {
                            parmsMatchedFound = true;
                            messages.Add("Item Matched in Friendly Url Provider.  Url : " + key + " Path : " + path);
                            newPath += qsParms;
                        }
                        else
                        {
                            // Fallback for archive URLs: a four-digit part at the start or after
                            // "/", optionally followed by a one- or two-digit part. The lookbehind
                            // rejects "year/2011", so only bare years such as "2011/6" match.
                            Regex archiveRegex = new Regex(@"(?<!year)(?<yr>(^|/)(?<yyyy>[\d]{4}))(?<mth>/(?<mm>[\d]{1,2}))?", RegexOptions.IgnoreCase);
                            Match m = archiveRegex.Match(path);
                            if (m.Success)
                            {
                                bool foundMonth = false;
                                bool foundYear = false;
                                string qparms = null;
                                string yearMonth = null;
                                string year = null;
                                Group grpMonth = m.Groups["mth"];
                                if (grpMonth != null && grpMonth.Success)
                                {
                                    yearMonth = m.Groups["mm"].Value;
                                    foundMonth = true;
                                }
                                Group grpYear = m.Groups["yyyy"];
                                if (grpYear != null && grpYear.Success)
                                {
                                    int iYear = 0;
                                    year = grpYear.Value;
                                    if (Int32.TryParse(year, out iYear))
                                    {
                                        // Years of 1753 or lower are not taken as archive years.
                                        // Then nothing is added and parmsMatched stays -1, and a
                                        // month on its own adds nothing either.
                                        if (iYear > 1753) 
                                        {
                                            foundYear = true;
                                        }
                                    }
                                }
                                // the part that holds the year: earlier parts are used up with it
                                int yearPart = path.Substring(0, grpYear.Index).Split('/').Length - 1;
                                // For path "2011/6", the substring before the year is "", which
                                // splits into one part, so yearPart is 0. For "archive/2011/6",
                                // the substring is "archive/", so yearPart is 1.
                                if (foundYear)
                                {
                                    qparms = "";
                                    // On the no-page-path tab, the tab id is written into the
                                    // query string because the URL carries no page path. Only then
                                    // does the result start with "?". Otherwise it starts with
                                    // "&".
                                    if (NoDnnPagePathTabId == tabId) qparms += "?tabid=" + tabId.ToString();
                                    qparms += "&articleType=ArchiveView&year=" + year;
                                    // Year only: parts up to the year are used up, so the parts
                                    // after it are passed on as extra parameters.
                                    parmsMatched = yearPart;
                                }
                                if (foundYear && foundMonth)
                                {
                                    int iMonth = 0;
                                    // Only months 1 to 12 are kept. For "2011/6" the result is
                                    // "&articleType=ArchiveView&year=2011&month=6" and
                                    // parmsMatched becomes 1, so no parts are left over. An
                                    // invalid month stays in the URL parts and is passed on as an
                                    // extra parameter.
                                    if (Int32.TryParse(yearMonth, out iMonth) && iMonth > 0 && iMonth < 13)
                                    {
                                        qparms += "&month=" + yearMonth;
                                        parmsMatched = yearPart + 1;
                                    }
                                }
                                if (foundYear || foundMonth)
                                {
                                    newPath += qparms;
                                }
                            }
                        }
                    }
                    // any additional parms left to process
                    if (parmsMatched >= 0)
                    {
                        // The full array and the index of the last consumed part go to the base
                        // helper, and its result is appended after the matched query string.
                        string parms = CreateQueryStringFromParameters(urlParms, parmsMatched);
                        newPath += parms;
                    }
                }
                return newPath;
            }

            /// <summary>
            /// Does nothing unless _redirectUrls is set. The regex runs against the string form of
            /// the query-string collection.
            /// </summary>
            public override bool CheckForRedirect(int tabId, int portalid, string httpAlias, Uri requestUri, NameValueCollection queryStringCol, FriendlyUrlOptions options, out string redirectLocation, ref List<string> messages)
            {
                bool redirected = false;
                if (messages == null) messages = new List<string>();
                redirectLocation = "";
                if (_redirectUrls)
                {
                    // Every parameter in the pattern needs a leading "&". The pattern takes an
                    // optional articleType, then either some "…Id=N" or an optional month with a
                    // four-digit year, then an optional PageId or CurrentPage. For example,
                    // "&articleType=ArticleView&articleId=27&PageId=2" gives type "articleview",
                    // id 27, pgname "PageId" and pg 2.
                    Regex oldArticleQs = new Regex(@"(&articleType=(?<type>[^&]+))?((&(?<idname>[a-z]*Id)=(?<id>\d+))|((&month=(?<mm>[\d]{1,2}))?&year=(?<yyyy>[\d]{4})))(&(?<pgname>PageId|CurrentPage)=(?<pg>[\d]+))?", RegexOptions.IgnoreCase);
                    Match m = oldArticleQs.Match(queryStringCol.ToString());
                    if (m.Success)
                    {
                        Group grpType = m.Groups["type"];
                        Group grpIdName = m.Groups["idname"];
                        Group grpId = m.Groups["id"];
                        Group grpParmval = m.Groups["pg"];
                        Group grpParmname = m.Groups["pgname"];

                        string redirectReason = "";
                        string val = null;
                        string key = null;
                        string archive = null;
                        if (grpId != null && grpId.Success) val = grpId.Value;
                        string urlType = null;
                        if (grpType != null && grpType.Success)
                        {
                            urlType = grpType.Value.ToLower();
                        }
                        else
                        {
                            // Without an articleType, only a parameter named exactly "id" counts,
                            // and it is handled as an article. "&categoryId=5" on its own leaves
                            // urlType null, so the switch matches no case and nothing redirects.
                            if (grpIdName != null && grpIdName.Success)
                            {
                                if(grpIdName.Value.ToLower() == "id") urlType = "id";
                            }
                        }
                        string aparmval = null;
                        if (grpParmval != null && grpParmval.Success && grpParmname != null && grpParmname.Success)
                        {
                            // Becomes, for example, "PageId/2" and is appended to the friendly
                            // path before redirecting.
                            aparmval = grpParmname.Value + "/" + grpParmval.Value;
                        }
                        int ival;
                        Group g; 
                        string month, year;
                        Group gymonth; 
                        switch (urlType) 
                        {
                            case "articleview":
                            case "id":
                                redirectReason = "Identified as old-style news article";
                                // When a page value is present, the key is built from it, and
                                // aparmval is cleared so the page is not appended twice.
                                if (grpParmval != null && grpParmval.Success)
                                {
                                    key = "p" + grpParmval.Value;
                                    aparmval = null;
                                }
                                else
                                {
                                    ival = -1;
                                    if(Int32.TryParse(val, out ival))
                                    {
                                        // Ids below StartingPropertyId get no key and so no
                                        // redirect. With StartingPropertyId 100, "&id=27" is left
                                        // alone.
                                        if (ival >= StartingPropertyId) key = "a" + val;
                                    }
                                }
                                break;
                            case "categoryview":
                                redirectReason = "Identified as old-style news category";
                                key = "c" + val;
                                break;
                            // Archive paths come straight from the query string with no index
                            // lookup. "&month=6&year=2011" gives "2011/6".
                            case "archiveview":
                                redirectReason = "Identified as old-style news archive";
                                g = m.Groups["yyyy"];
                                if (g != null && g.Success)
                                {
                                    year = g.Value;
                                    month = null;
                                    gymonth = m.Groups["mm"];
                                    if (gymonth != null && gymonth.Success)
                                    {
                                        month = gymonth.Value;
                                    }
                                    archive = year;
                                    if (month != null) archive = archive + "/" + month;
                                }
                                break;
                            case "authorview":
                                redirectReason = "Identified as old-style news author";
                                key = "u" + val;
                                break;
                        }
                        Hashtable htIndex;
                        // If the key is missing from the index, archive stays null for article,
                        // category and author types, and no redirect happens.
                        if (key != null)
                        {
                            TabUrlOptions tabOptions = GetTabUrlOptions(tabId);
                            htIndex = UrlController.GetFriendlyUrlIndex(tabId, portalid, this, options, tabOptions);
                            if (htIndex != null && htIndex.ContainsKey(key))
                            {
                                archive = (string)htIndex[key];
                            }
                        }
                        if (archive != null)
                        {
                            PortalAliasInfo pi = PortalAliasController.GetPortalAliasInfo(httpAlias);
                            // Built from the request alias and tab so NavigateURL can produce a
                            // URL for this portal.
                            PortalSettings ps = new PortalSettings(tabId, pi);
                            if (aparmval != null) archive += EnsureLeadingChar("/", aparmval);
                            string redirUrl = "";
                            // The no-page-path tab gets a host-rooted URL made of scheme, alias,
                            // friendly path and page extension. Other tabs get the friendly path
                            // added to the tab's URL by NavigateURL.
                            if (_noDnnPagePathTabId == tabId)
                                redirUrl = requestUri.Scheme + Uri.SchemeDelimiter + httpAlias + EnsureLeadingChar("/", archive) + options.PageExtension;
                            else
                                redirUrl = DotNetNuke.Common.Globals.NavigateURL(tabId, ps, "", archive);
                            if (redirUrl != null)
                            {
                                redirectLocation = redirUrl;
                                redirected = true;
                                redirectReason = redirectReason + ", found friendly url " + archive + ", redirecting";
                                messages.Add(redirectReason);
                            }
                        }
                    }
                }
                return redirected;
            }

            public override string FriendlyName
            {
                get
                {
                    return "branoRo PropertyAgent Friendly Url Provider";
                }
            }

            /// <summary>
            /// Reports the settings in the same attribute names the constructor reads. urlPath is
            /// omitted when empty, and noDnnPagePathTabId is omitted unless it is greater than 0.
            /// </summary>
            public override Dictionary<string, string> GetProviderPortalSettings()
            {
                Dictionary<string, string> settings = new Dictionary<string, string>();
                if (_urlPath != null && _urlPath != "") settings.Add("urlPath", _urlPath);
                if (_noDnnPagePathTabId > 0) settings.Add("noDnnPagePathTabId", _noDnnPagePathTabId.ToString());
                settings.Add("redirectUrls", _redirectUrls.ToString());
                settings.Add("startingPropertyId", _startingPropertyId.ToString());
                settings.Add("customFieldIds", _customFieldIds);
                settings.Add("propertyTypeStyle", _propertyTypeStyle);
                settings.Add("propertyTypeSource", _propertyTypeSource);
                return settings;
            }
            /// <summary>
            /// Returns false whenever a no-page-path tab is set, meaning any value above -1,
            /// including 0. portalId is not consulted.
            /// </summary>
            public override bool AlwaysUsesDnnPagePath(int portalId)
            {
                // return false here because we are doing a no dnn page path provider here
                if (_noDnnPagePathTabId > -1)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Reads HttpContext.Current, so it needs a live request. After one successful check,
            /// later calls set both message outputs to null without calling CheckDebugData.
            /// </summary>
            public override bool IsLicensed(Uri requestUri, out string messageHtml, out string debugMessage)
            {
                
                HttpContext context = HttpContext.Current;
                object tip;
                bool isDebug = false;
                bool isValid = false;
                isDebug = UrlController.CheckForDebug(context.Request, context.Request.QueryString, false);
                if (!_isValid)
                {
                    debugMessage = UrlController.CheckDebugData(requestUri, isDebug, this, out messageHtml, out isValid, out tip);
                    _isValid = isValid;
                }
                else debugMessage = messageHtml = null;
                return isValid;
            }

        #endregion

        #region local parameter tracking

            public override string SettingsControlSrc
            {
                get { return @"DesktopModules/branoRo.PropertyAgentFriendlyUrlProvider/Settings.ascx"; }
            }

            /// <summary>
            /// Internal wrapper around the base method so other classes in the assembly can call
            /// it. The alwaysReplace result is dropped.
            /// </summary>
            internal string CleanNameForUrl(string title, FriendlyUrlOptions options)
            {
                bool alwaysReplace = false;
                return base.CleanNameForUrl(title, options, out alwaysReplace);
            }

            /// <summary>
            /// Changing this takes effect at once in Transform, CheckForRedirect,
            /// AlwaysUsesDnnPagePath and GetTabUrlOptions.
            /// </summary>
            internal int NoDnnPagePathTabId 
            {
                get { return _noDnnPagePathTabId; }
                set { _noDnnPagePathTabId = value; }
            }
             internal string UrlPath
            {
                set { _urlPath = value; }
                get { return _urlPath; }
            }

            /// <summary>
            /// Changing this moves the CheckForRedirect threshold. TabUrlOptions objects already
            /// built keep the value they were created with.
            /// </summary>
            internal int StartingPropertyId
            {
                get { return _startingPropertyId; }
                set { _startingPropertyId = value; }
            }

            /// <summary>
            /// Internal wrapper exposing the base helper to other classes in the assembly.
            /// </summary>
            internal string EnsureLeadingChar(string p, string path)
            {
                return base.EnsureLeadingChar(p, path);
            }

            /// <summary>
            /// An exact key wins, so with AllTabs set, a -1 lookup returns the all-tabs entry.
            /// Without that entry, -1 resolves to the no-page-path tab's options when that id is
            /// above 0. Any other id not in the dictionary yields null even when an all-tabs entry
            /// exists.
            /// </summary>
            internal TabUrlOptions GetTabUrlOptions(int tabId)
            {
                TabUrlOptions options = null;
                if (_tabUrlOptions != null)
                {
                    if (_tabUrlOptions.ContainsKey(tabId)) options = _tabUrlOptions[tabId];
                    // -1 is also the -1 tab
                    else if (tabId == -1 && _noDnnPagePathTabId > 0)
                    {
                        if (_tabUrlOptions.ContainsKey(_noDnnPagePathTabId)) options = _tabUrlOptions[_noDnnPagePathTabId];
                        else if (_tabUrlOptions.ContainsKey(-1)) options = _tabUrlOptions[-1];
                    }
                }
                return options;
            }

            /// <summary>
            /// These write-only setters change only the raw strings that GetProviderPortalSettings
            /// reports. The parsed tables inside the existing TabUrlOptions are not rebuilt.
            /// </summary>
            internal string CustomFieldIds
            {
                set { _customFieldIds = value; }
            }

            internal string PropertyTypeStyle
            {
                set { _propertyTypeStyle = value; }
            }

            internal string PropertyTypeSource
            {
                set { _propertyTypeSource = value; }
            }

            /// <summary>
            /// CheckForRedirect reads this on every call, so setting it switches redirects on or
            /// off for the next request.
            /// </summary>
            internal bool RedirectUrls
            {
                get { return _redirectUrls; }
                set { _redirectUrls = value; }
            }

        #endregion

    }
}
