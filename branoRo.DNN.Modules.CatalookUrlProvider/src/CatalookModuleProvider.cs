/*
 * Turns catalog product and category links into friendly URLs and back, as a
 * ModuleFriendlyUrlProvider for DotNetNuke. The constructor reads the provider settings once. Each
 * entry point then copies them into a new CatalookUrlOptions and passes it, with this instance, to
 * UrlController, which supplies the lookup indexes and builds the URL text. ChangeFriendlyUrl
 * rewrites outgoing ProductId, advanced-category and CategoryId path segments into friendly text.
 * TransformFriendlyUrlToQueryString maps incoming path segments back to a query string, or answers
 * with a 301 for product ids embedded in a segment. CheckForRedirect sends requests that still
 * carry raw id segments to their friendly form, and the other overrides report settings and flags
 * to the framework.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.EventQueue;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Users;
using Microsoft.ApplicationBlocks.Data;
using branoRo.DNN.Common;
using branoRo.DNN.Common.Caching;
using branoRo.DNN.Modules.UrlMaster;
using branoRo.DNN.Modules.CatalookUrlProvider;
using branoRo.DNN.Modules.CatalookUrlProvider.Entities;

namespace branoRo.DNN.Modules.CatalookUrlProvider
{
    /// <summary>
    /// Catalook Friendly Url Provider
    /// A friendly url provider that supports Catalook
    /// Category, Advanced Cat, and Product Urls
    /// </summary>
    public class CatalookModuleProvider : ModuleFriendlyUrlProvider 
    {
        /// <summary>
        /// Overwritten from the options argument at the start of ChangeFriendlyUrl and
        /// TransformFriendlyUrlToQueryString.
        /// </summary>
        private FriendlyUrlOptions _options;

        /// <summary>
        /// A path segment that TransformFriendlyUrlToQueryString skips while matching, compared
        /// without regard to case; when null, no segment is skipped.
        /// </summary>
        protected string _urlPath;
        protected int _startingProductId;
        protected string _productUrlSource;
        protected string _categoryUrlSource;
        protected string _advCatUrlSource;
        
        /// <summary>
        /// When true, ChangeFriendlyUrl removes "/List/N" from generated paths and
        /// TransformFriendlyUrlToQueryString appends "&amp;List=N" to matched requests, with N
        /// taken from _listParmToHide.
        /// </summary>
        protected bool _hideListParm;
        protected int _listParmToHide;

        protected bool _isValid;
        /// <summary>
        /// When true and a product segment was rewritten, ChangeFriendlyUrl deletes
        /// advanced-category segments instead of turning them into friendly text, and it skips the
        /// plain category step.
        /// </summary>
        protected bool _hideCategoryForProducts;

        /// <summary>
        /// When true, incoming segments ending in a four-letter culture code and a product id are
        /// checked against the friendly URL index and answered with a redirect.
        /// </summary>
        protected bool _productIdInUrl;

        /// <summary>
        /// -1 means no such tab. A value of 0 or more replaces a tabId of -1 on incoming requests.
        /// A value above 0 makes AlwaysUsesDnnPagePath return false and is reported by
        /// GetProviderPortalSettings.
        /// </summary>
        protected int _noDnnPagePathTabId = -1;

        /// <summary>
        /// Reads provider settings from the configuration attributes. A missing or unparsable
        /// number leaves its field at 0, but noDnnPagePathTabId then stays -1 (no tab).
        /// </summary>
        public CatalookModuleProvider(string name, NameValueCollection attributes, int portalId)
            : base(name, attributes, portalId)
        {
            string noDnnPagePathTabId = attributes["noDnnPagePathTabId"];
            if (!int.TryParse(noDnnPagePathTabId, out _noDnnPagePathTabId)) _noDnnPagePathTabId = -1;

            _urlPath = attributes["urlPath"];

            string sProductId = attributes["startingProductId"];
            int.TryParse(sProductId, out _startingProductId);

            _productUrlSource = attributes["productUrlSource"];
            _categoryUrlSource = attributes["categoryUrlSource"];
            _advCatUrlSource = attributes["advCatUrlSource"];
            

            string setting = attributes["hideListParm"];
            if (String.IsNullOrEmpty(setting))
            {
                // Hiding the list parameter is on unless the attribute says otherwise; a value
                // that does not parse turns it off, because TryParse yields false.
                _hideListParm = true;
            }
            else
            {
                bool.TryParse(setting, out _hideListParm);
            }

            // Each empty setting gets an explicit default, and each non-empty one is parsed with
            // TryParse, which gives 0 or false when parsing fails.
            setting = attributes["listParmToHide"];
            if (String.IsNullOrEmpty(setting))
            {
                _listParmToHide = 0;
            }
            else
            {
                int.TryParse(setting, out _listParmToHide);
            }

            setting = attributes["hideCategoryForProducts"];
            if (String.IsNullOrEmpty(setting))
            {
                _hideCategoryForProducts = false;
            }
            else
            {
                bool.TryParse(setting, out _hideCategoryForProducts);
            }

            setting = attributes["productIdInUrl"];
            if (String.IsNullOrEmpty(setting))
            {
                _productIdInUrl = false;
            }
            else
            {
                bool.TryParse(setting, out _productIdInUrl);
            }
        }

        /// <summary>
        /// Changes the friendly URL if necessary.
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="friendlyUrlPath"></param>
        /// <param name="options"></param>
        /// <param name="cultureCode"></param>
        /// <param name="endingPageName"></param>
        /// <param name="useDnnPagePath"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        public override string ChangeFriendlyUrl(TabInfo tab, string friendlyUrlPath, FriendlyUrlOptions options, string cultureCode, ref string endingPageName, out bool useDnnPagePath, ref List<string> messages)
        {
            _options = options;
            // Starts true and is changed only through the ref arguments of the UrlController
            // Make*Url calls.
            useDnnPagePath = true;

            if (messages == null)
            {
                messages = new List<string>();
            }
            
            if (friendlyUrlPath.Length > 0)
            {
                // A path that names a module with a mid or moduleId segment, e.g.
                // "ctl/Edit/mid/12", is returned unchanged.
                if (!Regex.IsMatch(friendlyUrlPath, "(^|/)(mid|moduleId)/\\d+/?", RegexOptions.IgnoreCase))
                {
                    // The options and the category-to-tab index are fetched once per call and
                    // shared by the matching steps; only the advanced-category step receives the
                    // index.
                    CatalookUrlOptions catalookOptions = GetCatalookOptions(tab.PortalID);

                    Entities.CategoryTabTable tabCategoryIndex = branoRo.DNN.Modules.CatalookUrlProvider.UrlController.GetCategoryTabIndex(tab.PortalID, this, catalookOptions, false);
                    
                    

                    // first see if we match a product
                    // Product Url
                    bool productMatch = false;
                    // productMatch comes to mean "some step rewrote the path", because each later
                    // step reassigns it. productFound keeps only the product step's result, which
                    // decides how category segments are treated when a product is present.
                    bool productFound = true;
                    if (!productMatch)
                    {
                        // Finds "ProductId/42" with an optional leading slash. When MakeProductUrl
                        // reports success, its unmatchedPath output replaces friendlyUrlPath, so
                        // the later steps work on what it left.
                        Regex proRegex = new Regex("(?<l>/)?ProductId/(?<productId>\\d+)", RegexOptions.IgnoreCase);
                        Match productMatchRegex = proRegex.Match(friendlyUrlPath);
                        if (productMatchRegex.Success)
                        {
                            string unmatchedPath = "";
                            productMatch = branoRo.DNN.Modules.CatalookUrlProvider.UrlController.MakeProductUrl(this, productMatchRegex, proRegex, 
                                friendlyUrlPath, tab, options, catalookOptions,cultureCode, ref endingPageName, ref useDnnPagePath, 
                                ref messages, out unmatchedPath);  

                            if (productMatch)
                            {
                                friendlyUrlPath = unmatchedPath;
                            }
                        }
                        productFound = productMatch;
                    }

                    // Advanced Category Url has to be done before the category url match, 
                    // since an 'Advanced' category function is a superset of the 'Category' function
                    if (!productMatch || productFound)
                    {
                        // Matches "/CategoryId/7/Level/a", optionally with "/List/3" and
                        // "/catPageIndex/2" between the id and the level. This runs before the
                        // plain category pattern, which would also match the "CategoryId/7" part
                        // of such a segment.
                        Regex advCatRegex = new Regex("(?<l>/)?(CategoryId/(?<advCatId>\\d+))(?<list>/List/\\d)?(?<cpi>/catPageIndex/\\d+)?/Level/a", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                        if (advCatRegex.IsMatch(friendlyUrlPath))
                        {
                            if (productFound && _hideCategoryForProducts)
                            {
                                // Removes every advanced-category occurrence outright and does not
                                // change productMatch, which stays true from the product step.
                                friendlyUrlPath = advCatRegex.Replace(friendlyUrlPath, "");
                            }
                            else
                            {
                                MatchCollection matches = advCatRegex.Matches(friendlyUrlPath);
                                string unmatchedPath = "";
                                productMatch = branoRo.DNN.Modules.CatalookUrlProvider.UrlController.MakeAdvCatUrl(this, matches, advCatRegex,
                                    friendlyUrlPath, tab, options, catalookOptions, cultureCode,ref endingPageName, ref useDnnPagePath,
                                    ref messages, out unmatchedPath, tabCategoryIndex);

                                if (productMatch)
                                {
                                    friendlyUrlPath = unmatchedPath;
                                }
                            }
                        }
                    }

                    // Runs when nothing has matched yet, or when a product matched and categories
                    // are not hidden for products. With a product matched and hiding on, this step
                    // is skipped, so plain category segments remain in the path.
                    if (!productMatch || (productFound && !_hideCategoryForProducts))
                    {

                        // Category Url
                        Regex catRegex = new Regex("(?<l>/)?Category(\\d+)?Id/(?<categoryId>\\d+)(/Level/(?<lvl>\\d+))?", RegexOptions.IgnoreCase);
                        if (catRegex.IsMatch(friendlyUrlPath))
                        {
                            MatchCollection matches = catRegex.Matches(friendlyUrlPath);
                            string unmatchedPath = "";
                            productMatch = branoRo.DNN.Modules.CatalookUrlProvider.UrlController.MakeCategoryUrl(this, matches, catRegex,
                                friendlyUrlPath, tab, options, catalookOptions, cultureCode, ref endingPageName, ref useDnnPagePath,
                                ref messages, out unmatchedPath);


                            if (productMatch)
                            {
                                friendlyUrlPath = unmatchedPath;
                            }
                        }
                    }

                    // replace list parm
                    if (productMatch && catalookOptions.HideListParm)
                    {
                        // Example: with ListParmToHide 3, every "/List/3" is deleted regardless of
                        // case, but only after some step has matched. A path emptied by this is
                        // returned as a single space instead of an empty string.
                        string listParm = "/List/" + catalookOptions.ListParmToHide.ToString();
                        friendlyUrlPath = Regex.Replace(friendlyUrlPath, listParm, "", RegexOptions.IgnoreCase);
                        if (friendlyUrlPath == "")
                        {
                            friendlyUrlPath = " ";
                        }
                    }
                }
            }

            return friendlyUrlPath;
        }

        private CatalookUrlOptions GetCatalookOptions(int portalId)
        {
            // The default language comes from Globals.GetPortalSettings(), not from the portalId
            // argument.
            string defaultLanguage = Globals.GetPortalSettings().DefaultLanguage;

            // A new options object is built on every call from the current field values, so
            // changes made through the internal properties take effect on the next call.
            CatalookUrlOptions cOptions = new CatalookUrlOptions(
                _noDnnPagePathTabId,
                _startingProductId,
                _productUrlSource,
                _categoryUrlSource,
                _advCatUrlSource,
                defaultLanguage,
                _hideListParm,
                _listParmToHide,
                _productIdInUrl);

            return cOptions;
        }

        internal string EnsureLeadingChar(string leading, string path)
        {
            return base.EnsureLeadingChar(leading, path);
        }

        /// <summary>
        /// Called when a user requests a url on a tab for the portal
        /// Called to support url Rewriting
        /// </summary>
        /// <param name="urlParms"></param>
        /// <param name="tabId"></param>
        /// <param name="options"></param>
        /// <param name="messages"></param>
        /// <returns>The querystring for the request or null</returns>
        public override string TransformFriendlyUrlToQueryString(string[] urlParms, int tabId, int portalId
            , FriendlyUrlOptions options, string cultureCode, PortalAliasInfo portalAlias
            , ref List<string> messages, out int status, out string location)
        {
            _options = options;

            string strQuerystring = "";
            // The result stays 200 with no location unless an embedded product id leads to a
            // redirect further down.
            status = 200;
            location = null;
            if (messages == null)
            {
                messages = new List<string>();
            }
           

            Hashtable index = null;

            // strip the '/' seperator that we use internally.
            string pathToMatch = String.Join("/", urlParms);

            // tabPathMatch records any index hit or an assigned tab category. Only when it is set
            // does the query string receive the list, unmatched-path and language adjustments.
            bool tabPathMatch = false;
            bool imageUrl = false;
            bool hasCategoryParm = false;
            bool hasMatch = false;
            string unmatchPath = null;
            bool shouldRedirect = false;
            CatalookUrlOptions cOptions = null;
            string redirect = null;

            if (urlParms.Length > 0)
            {
                // cOptions is set here or in the tab-category fallback below before it is read,
                // because that fallback builds it whenever urlParms is empty.
                cOptions = GetCatalookOptions(portalId);

                // A request with no resolved tab is treated as being on the configured
                // no-page-path tab, when one is set.
                if ((tabId == -1) && (_noDnnPagePathTabId > -1))
                {
                    tabId = _noDnnPagePathTabId;
                }

                // get the tab index (or create it)
                index = branoRo.DNN.Modules.CatalookUrlProvider.UrlController.GetQueryStringIndex(portalId, this, options, cOptions, false);
                // The index maps lowercased path text to query-string fragments; a fragment that
                // carries "&level=N" counts as one category level.
                int currIndex = 0;
                int cateIdIndex = 0;
                List<string> matches = new List<string>();
                string currentMatchPath = null;
                bool isListParm = false;
                string savedPath = null;
                // Each segment is tried alone against the index first. Segments that miss are
                // joined into currentMatchPath and retried as a multi-segment key.
                foreach (string item in urlParms)
                {
                    // A literal "categoryid" segment means the URL already names a category, so
                    // the tab's assigned category is not added later.
                    if (!hasCategoryParm && item.ToLower() == "categoryid")
                        hasCategoryParm = true;

                    // The configured urlPath segment is skipped entirely, though currIndex still
                    // advances for it.
                    if (_urlPath == null || _urlPath.ToLower() != item.ToLower())
                    {
                        string key = item.ToLower();

                        string parm = (string)index[key];
                        bool resetSavePath = false;

                        if (parm != null)
                        {
                            tabPathMatch = true;
                            matches.Add(parm);
                            //add the Category Level
                            Match catLevelMatch = Regex.Match(parm, (@"&level=(?<lvl>\d+)"), RegexOptions.IgnoreCase);
                            if (catLevelMatch.Success)
                            {
                                // Example: segments "shoes" and "red" both hit fragments with a
                                // level. The first keeps CategoryId, the second is renamed to
                                // Category2ID, and after the loop "&Level=2" is appended.
                                cateIdIndex++;


                                // don't include / in the categoryId for the top level category since this is the default Catalook Parameter.
                                if (cateIdIndex > 1)
                                {
                                    string qryStrParm = "Category" + cateIdIndex.ToString() + "ID";
                                    parm = Regex.Replace(parm, @"categoryId", qryStrParm, RegexOptions.IgnoreCase);
                                }
                            }


                            strQuerystring = UrlController.CombineQueryStrings(strQuerystring, parm, true);
                            resetSavePath = true;

                            // A fragment for an advanced category, with level a, also counts as a
                            // category parameter.
                            if (!hasCategoryParm && Regex.IsMatch(parm, "CategoryId=\\d+&level=a", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                            {
                                hasCategoryParm = true;
                            }
                        }
                        else if (cOptions.ProductIdInUrl)
                        {
                            // Find a Matching Product Id in the Url
                            Regex proIdRegex = new Regex(@".+(?<cc1>[a-z]{2})(?<cc2>[a-z]{2})(?<prodid>\d+)$"
                                , RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                            Match proIdMatch = proIdRegex.Match(key);

                            if (proIdMatch.Success)
                            {
                                string theProductId = proIdMatch.Groups["prodid"].Value;

                                string cultureCodeWithHypen = proIdMatch.Groups["cc1"].Value + "-" + proIdMatch.Groups["cc2"].Value.ToUpper();

                                string proIdUrl = "p" + theProductId + "-" + cultureCodeWithHypen;

                                Hashtable ifyUrlIndex = UrlController.GetFriendlyUrlIndex(portalId, this, options, cOptions);

                                if (ifyUrlIndex.ContainsKey(proIdUrl))
                                {


                                    // Rebuilds the parameters for the redirect. The segment at
                                    // currIndex becomes "ProductId=42", segments at even positions
                                    // are copied, and segments at odd positions get a leading "=".
                                    // A later matching segment overwrites redirect, so the last
                                    // one wins.
                                    List<string> forwardingParms = new List<string>();
                                    int pindex = 0;
                                    bool even = true;
                                    foreach (string s in urlParms)
                                    {
                                        if (pindex == currIndex)
                                        {

                                            forwardingParms.Add("ProductId=" + theProductId);
                                        }
                                        else if (even)
                                        {
                                            forwardingParms.Add(s);
                                        }
                                        else
                                        {
                                            forwardingParms.Add("=" + s);
                                        }

                                        pindex++;
                                        even = !even;
                                    }

                                    shouldRedirect = true;
                                    redirect = UrlController.BuildFullyQualifiedFriendlyUrl(portalAlias.HTTPAlias, tabId, forwardingParms.ToArray(), this, cultureCodeWithHypen);
                                }
                            }
                        }

                        // some keywords in the parts of the path are reserved.  
                        // If the 'List' term is encountered, its a special entry
                        // that we should not attempt to match.
                        if (!isListParm && item.ToLower() == "list")
                        {
                            isListParm = true;
                        }

                        // savedPath keeps every segment seen, matched or not, including List
                        // segments; currentMatchPath keeps only non-list segments that missed on
                        // their own.
                        if (savedPath == null)
                        {
                            savedPath = item;
                        }
                        else
                        {
                            savedPath = savedPath + "/" + item;
                        }

                        // Only segments that missed the single-segment lookup and are neither the
                        // List keyword nor its value reach this block.
                        if (!isListParm && !resetSavePath)
                        {
                            if (currentMatchPath == null)
                            {
                                currentMatchPath = item;
                            }
                            else
                            {
                                currentMatchPath = currentMatchPath + "/" + item;
                                // The joined path is tried first, then the full savedPath. For the
                                // first segment that misses, parm is still null, so only savedPath
                                // is tried.
                                parm = (string)index[currentMatchPath.ToLower()];

                            }

                            if (parm == null && savedPath != null)
                            {
                                parm = (string)index[savedPath.ToLower()];
                            }

                            if (parm != null)
                            {
                                // On a multi-segment hit, each earlier fragment, minus its first
                                // character, is removed from the query string, so the combined
                                // key's fragment replaces the partial single-segment results.
                                foreach (string s in matches)
                                {
                                    string replace = s.Substring(1);
                                    strQuerystring = strQuerystring.Replace(replace, "");
                                }
                                tabPathMatch = true;
                                strQuerystring = UrlController.CombineQueryStrings(strQuerystring, parm, true);

                                matches.Add(parm);

                                // Keys starting with "ac" also count as a category parameter, so
                                // the tab's assigned category is not added.
                                if (!hasCategoryParm && key.StartsWith("ac"))
                                {
                                    hasCategoryParm = true;
                                }
                                if (!imageUrl && key.StartsWith("c"))
                                {
                                    imageUrl = true;
                                }
                            }

                            else
                            {
                                // Keeps the latest unmatched joined path; after the loop it is
                                // turned into extra query-string parameters.
                                unmatchPath = currentMatchPath;
                            }

                        }
                        else if (item.ToLower() != "list")
                        {
                            isListParm = false;
                        }
                    }

                    currIndex++;
                }

                // resolve the level for categories
                if (cateIdIndex > 0)
                {
                    // The level equals the number of level-bearing fragments found, e.g. 2 for two
                    // nested category segments.
                    strQuerystring = strQuerystring + "&Level=" + cateIdIndex.ToString();
                }
            }

            // check for path for the current tab.  If tabPathMatch is false, then all of the individual paths checks failed.
            // look for a default setting for the tab.
            if (shouldRedirect)
            {
                // With a redirect, the query string as built so far is returned without any of the
                // adjustments below.
                status = 301;
                location = redirect;
            }
            else
            {

                // When the URL supplied no category, the category assigned to the tab, if any, is
                // appended with level a, starting with "&" or "?" depending on whether the string
                // already contains "?".
                if (!hasCategoryParm && !hasMatch)
                {
                    if (cOptions == null)
                    {
                        cOptions = GetCatalookOptions(portalId);
                    }

                    TabCategoryTable tabIndex = UrlController.GetTabCategoryIndex(portalId, this, cOptions, false);
                    if (tabIndex != null && tabIndex.ContainsKey(tabId))
                    {
                        tabPathMatch = true;
                        int cateId = (int)tabIndex[tabId];

                        if (strQuerystring.Contains("?"))
                        {
                            strQuerystring = strQuerystring + "&CategoryID=" + cateId.ToString() + "&level=a";
                        }
                        else
                        {
                            strQuerystring = strQuerystring + "?CategoryID=" + cateId.ToString() + "&level=a";
                        }

                        messages.Add("Category Assigned to tab found in Friendly Url Provider.  Assigned Category Id  : " + cateId);
                    }
                }

                if (tabPathMatch)
                {
                    // Adds back the list parameter, e.g. "&List=3", which ChangeFriendlyUrl
                    // removes from generated paths under the same setting.
                    if (cOptions.HideListParm)
                    {
                        strQuerystring = strQuerystring + "&List=" + cOptions.ListParmToHide.ToString();
                    }

                    if (urlParms.Length > 0)
                    {
                        messages.Add("Item Matched in Friendly Url Provider.  Url : " + String.Join("/", urlParms) + "; Matched Path : " + pathToMatch);
                    }
                    else
                    {
                        messages.Add("Item Matched in Friendly Url Provider.  Url matched on tab Path");
                    }

                    string virtualUrlPath = "";
                    if (unmatchPath != null)
                    {
                        // The unmatched segments are turned into parameters by the base class's
                        // CreateQueryStringFromParameters and appended at the end.
                        string[] parms = unmatchPath.Split('/');
                        string virtParm = base.CreateQueryStringFromParameters(parms, -1);
                        virtualUrlPath = virtualUrlPath + virtParm;
                    }

                    // in case a tab with no path has parms we'll make sure the path is not resetted.
                    if (Regex.IsMatch(virtualUrlPath, "&level=\\d+", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                    {
                        strQuerystring = Regex.Replace(strQuerystring, "&level=\\d+", "", RegexOptions.IgnoreCase);
                    }

                    strQuerystring = strQuerystring + virtualUrlPath;

                    if (!String.IsNullOrEmpty(cultureCode))
                    {
                        // When a culture code is given, any "&language=xx-XX" pair is removed from
                        // the query string; the pattern is matched with case.
                        string cultureMatchCriteria = "&language=[a-z][a-z]-[A-Z][A-Z]";
                        strQuerystring = Regex.Replace(strQuerystring, cultureMatchCriteria, "");
                    }

                }
            }
            return strQuerystring;
        }


        /// <summary>
        /// Checks the request Uri to see if it should look for a Catalook Path
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="portalid"></param>
        /// <param name="httpAlias"></param>
        /// <param name="redirectLocation"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        public override bool CheckForRedirect(int tabId, int portalid, string httpAlias, Uri requestUri, NameValueCollection queryStringCol
            , FriendlyUrlOptions options, out String redirectLocation, ref List<string> messages)
        {

            bool shouldRedirectNow = false;
            redirectLocation = "";

            // look for [Url]/ItemType/123/[optional]Level/X in the request
            Regex rgx = new Regex(@"(?<!/ctl/[^/]+/mid/\d+)/(?<itemtype>ProductId|Category(?<n>\d+)?Id)/(?<id>\d+)(/Level/(?<lvl>\d+|a))?", RegexOptions.IgnoreCase);
            string absPath = requestUri.AbsoluteUri;

            string urlToRedirectTo = null;
            string itemMatched = null;
            bool useFriendlyPath = false;
            bool isNoDnnPagePathTab = false;

            // On the no-page-path tab, ids are looked up in the friendly URL index; on any other
            // tab they are rewritten into a "/Name/id" form.
            if (_noDnnPagePathTabId == tabId)
            {
                isNoDnnPagePathTab = true;
            }

            bool isOdd = true;
            MatchCollection matches = rgx.Matches(absPath);
            foreach (Match m in matches)
            {
                if (m.Success)
                {
                    CatalookUrlOptions cOptions = null;
                    int id;
                    string strId = m.Groups["id"].Value;
                    string match = m.Groups["itemtype"].Value;
                    string matchLevel = null;
                    string catNumber = null;
                    if (m.Groups["lvl"].Success)
                    {
                        matchLevel = m.Groups["lvl"].Value;
                    }

                    if (m.Groups["n"].Success)
                    {
                        // For "Category2Id", catNumber is "2", and removing it leaves
                        // "CategoryId", so numbered categories reach the same switch case.
                        catNumber = m.Groups["n"].Value;
                        match = match.Replace(catNumber, "");
                    }

                    if (int.TryParse(strId, out id))
                    {
                        //get the urlparts
                        string idName = null;
                        string idValue = null;
                        string urlType = null;
                        string cultureSuffix = null;
                        string replacementString = "[not set]";

                        // Product and advanced-category keys get "-" plus this language value as a
                        // suffix, e.g. "p42-en-US"; plain category keys never do.
                        string cultureCode = queryStringCol["language"];

                        switch (match.ToLower())
                        {

                            case "categoryid":
                                // Separate out the ads from normal categories.
                                if (matchLevel == "a")
                                {
                                    urlType = "ac";
                                    itemMatched = "Identified as Advanced Category Url";
                                    idName = "CategoryID";
                                    idValue = strId;
                                    if (cultureCode != null)
                                    {
                                        cultureSuffix = "-" + cultureCode;
                                    }
                                    else
                                    {
                                        cultureSuffix = "";
                                    }
                                    break;
                                }
                                else
                                {
                                    urlType = "c";
                                    itemMatched = "Identified as Category Url";
                                    cultureSuffix = "";

                                    int catNbrInt = 1;
                                    // TryParse sets catNbrInt to 0 when catNumber is null, so only
                                    // numbers 2 and up keep a numbered name; "Category1Id" becomes
                                    // CategoryID.
                                    int.TryParse(catNumber, out catNbrInt);

                                    if (catNbrInt > 1)
                                    {
                                        idName = "Category" + catNumber + "ID";
                                    }
                                    else
                                    {
                                        idName = "CategoryID";
                                    }

                                    idValue = strId;
                                    break;
                                }
                            case "productid":
                                urlType = "p";
                                itemMatched = "Identified as product Url";
                                idName = "ProductID";
                                idValue = strId;
                                if (cultureCode != null)
                                {
                                    cultureSuffix = "-" + cultureCode;
                                }
                                else
                                {
                                    cultureSuffix = "";
                                }
                                break;
                            default:
                                idName = match;
                                idValue = strId;
                                break;
                        }
                        if (isNoDnnPagePathTab)
                        {
                            Hashtable ifyUrlIndex = null;

                            bool forward = false;

                            //prepend the Catalook portion of the friendly Url
                            if (urlType != null)
                            {
                                // Example: product 42 with language en-US gives key "p42-en-US". A
                                // hit appends its friendly URL with a leading "/" and enables the
                                // redirect.
                                replacementString = urlType + strId + cultureSuffix;
                                cOptions = GetCatalookOptions(portalid);
                                ifyUrlIndex = UrlController.GetFriendlyUrlIndex(portalid, this, options, cOptions);

                                if (ifyUrlIndex != null)
                                {
                                    if (ifyUrlIndex.ContainsKey(replacementString))
                                    {
                                        if (urlToRedirectTo == null)
                                        {
                                            urlToRedirectTo = "";
                                        }

                                        string forwardUrl = (string)ifyUrlIndex[replacementString];

                                        urlToRedirectTo += EnsureLeadingChar("/", forwardUrl);
                                        forward = true;
                                        useFriendlyPath = true;
                                    }
                                }
                            }

                            // Cant find friendly url in the searched Index
                            if (!forward)
                            {
                                if (urlToRedirectTo == null)
                                {
                                    urlToRedirectTo = "";
                                }
                                urlToRedirectTo += EnsureLeadingChar("/", m.Value);
                            }
                        }
                        else
                        {
                            if (urlToRedirectTo == null)
                            {
                                urlToRedirectTo = "";
                            }
                            // Example: "/productid/42/level/3" becomes "/ProductID/42/Level/3".
                            // Every match here sets useFriendlyPath, so such a request is
                            // redirected whenever the URL builder returns a value.
                            urlToRedirectTo = urlToRedirectTo + "/" + idName + "/" + idValue;
                            if (matchLevel != null)
                            {
                                urlToRedirectTo = urlToRedirectTo + "/Level/" + matchLevel;
                            }

                            useFriendlyPath = true;
                        }

                        if (isOdd)
                        {
                            isOdd = false;
                        }
                        else
                        {
                            isOdd = true;
                        }
                    }
                }

            }

            if (!String.IsNullOrEmpty(urlToRedirectTo))
            {
                if (useFriendlyPath)
                {
                    string forwardFriendlyUrl = "";

                    if (isNoDnnPagePathTab)
                    {
                        // For the no-page-path tab the target is the scheme, the alias, the
                        // collected path and the page extension, with no tab path. Other tabs use
                        // BuildFullyQualifiedFriendlyUrl, and a null from it cancels the redirect.
                        forwardFriendlyUrl = requestUri.Scheme + Uri.SchemeDelimiter + httpAlias
                            + EnsureLeadingChar("/", urlToRedirectTo)
                            + options.PageExtension;
                    }
                    else
                    {

                        forwardFriendlyUrl = UrlController.BuildFullyQualifiedFriendlyUrl(httpAlias, tabId, urlToRedirectTo, this);
                    }

                    if (forwardFriendlyUrl != null)
                    {
                        redirectLocation = forwardFriendlyUrl;
                        shouldRedirectNow = true;

                        itemMatched += ", found friendly url " + urlToRedirectTo + ", redirecting";

                        messages.Add(itemMatched);
                    }
                }
            }

            return shouldRedirectNow;
        }


        public override string FriendlyName
        {
            get
            {
                return "branoRo Catalook Friendly Url Provider";
            }
        }

        public override Dictionary<string, string> GetProviderPortalSettings()
        {
            // Every key is always present. Unset or non-positive values are reported as null, so a
            // tab id of 0 shows as null. Booleans are stored as "True" or "False" strings, except
            // productIdInUrl, which is null when false.
            Dictionary<string, string> settings = new Dictionary<string, string>();

            if (!String.IsNullOrEmpty(_urlPath))
            {
                settings.Add("urlPath", _urlPath);
            }
            else
            {
                settings.Add("urlPath", null);
            }


            if (_noDnnPagePathTabId > 0)
            {
                settings.Add("noDnnPagePathTabId", _noDnnPagePathTabId.ToString());
            }
            else
            {
                settings.Add("noDnnPagePathTabId", null);
            }

            if (_startingProductId > 0)
            {
                settings.Add("startingProductId", _startingProductId.ToString());
            }
            else
            {
                settings.Add("startingProductId", null);
            }

            settings.Add("productUrlSource", _productUrlSource);
            settings.Add("categoryUrlSource", _categoryUrlSource);
            settings.Add("advCatUrlSource", _advCatUrlSource);
            settings.Add("hideListParm", _hideListParm.ToString());
            settings.Add("listParmToHide", _listParmToHide.ToString());
            settings.Add("hideCategoryForProducts", _hideCategoryForProducts.ToString());

            if (_productIdInUrl)
            {
                settings.Add("productIdInUrl", _productIdInUrl.ToString());
            }
            else
            {
                settings.Add("productIdInUrl", null);
            }

            return settings;
        }

        public override bool AlwaysUsesDnnPagePath(int portalId)
        {
            // URLs may be built without the page path only when a no-page-path tab above 0 is
            // configured.
            if (_noDnnPagePathTabId > 0)
            {
                return false;
            }
            return true;
        }

        public override bool AlwaysCallForRewrite(int portalId)
        {
            return true;
        }

        public override bool IsLicensed(System.Uri requestUri, out string messageHtml, out string debugMessage)
        {
            // Always reports licensed, with no message or debug text.
            bool isLicensed = true;
            debugMessage = null;
            messageHtml = null;
            return isLicensed;
        }

        public override string SettingsControlSrc
        {
            get
            {
                return "DesktopModules/branoRo.CatalookUrlProvider/Settings.ascx";
            }
        }

        internal string CleanNameForUrl(string title, FriendlyUrlOptions options)
        {
            bool replacedUnwantedChars = false;
            // Example: with replacement "-", "a----b" becomes "a--b" after the first Replace and
            // "a-b" after the second. The length check skips the merging when the replacement is
            // empty, because String.Replace rejects an empty search string.
            string strUrl = base.CleanNameForUrl(title, options, out replacedUnwantedChars);

            // merge double replacement characters
            string multiPunct = options.PunctuationReplacement + options.PunctuationReplacement;
            if (multiPunct.Length > 0)
            {
                strUrl = strUrl.Replace(multiPunct, options.PunctuationReplacement);
                strUrl = strUrl.Replace(multiPunct, options.PunctuationReplacement);
            }

            return strUrl;
        }

        /// <summary>
        /// These internal properties read and write the configured settings directly;
        /// GetCatalookOptions picks up the new values on its next call.
        /// </summary>
        internal int NoDnnPagePathTabId
        {
            get { return _noDnnPagePathTabId; }
            set { _noDnnPagePathTabId = value; }
        }

        internal string UrlPath
        {
            get { return _urlPath; }
            set { _urlPath = value; }
        }

        internal int StartingProductId
        {
            get
            {
                return _startingProductId;
            }
            set
            {
                _startingProductId = value;
            }
        }

        internal string ProductUrlSource
        {
            get { return _productUrlSource; }
            set { _productUrlSource = value; }
        }

        internal string CategoryUrlSource
        {
            get { return _categoryUrlSource; }
            set { _categoryUrlSource = value; }
        }

        internal string AdvCatUrlSource
        {
            get { return _advCatUrlSource; }
            set { _advCatUrlSource = value; }
        }

        internal int ListParmToHide
        {
            get { return _listParmToHide; }
            set { _listParmToHide = value; }
        }

        internal bool HideListParm
        {
            get { return _hideListParm; }
            set { _hideListParm = value; }
        }

        internal bool HideCategoryForProducts
        {
            get { return _hideCategoryForProducts; }
            set { _hideCategoryForProducts = value; }
        }

        internal bool ProductIdInUrl
        {
            get { return _productIdInUrl; }
            set { _productIdInUrl = value; }
        }
    }
}
