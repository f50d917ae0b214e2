/*
 * Static helpers that copy friendly-URL settings, page redirects, module-provider choices and
 * user-profile actions between WebForms controls and the module's settings objects, mostly as
 * pairs of ToScreen and FromScreen methods. Most lookups by control ID go through GetControl,
 * which throws when the markup lacks an expected control, so the IDs used here must match the
 * control files. Labels come from GetResourceString, which falls back to a built-in English
 * default when a resource key is absent. Loaded settings and module providers are cached in
 * session state under per-portal keys. The FromScreen methods change the objects they are given;
 * the profile action is the exception and is handed to UrlMasterController.StashUserAction.
 */
namespace branoRo.DNN.Modules.UrlMaster {
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Framework;
    using DotNetNuke.Framework.Providers;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Modules;
    using branoRo.DNN.Modules.Licensing;
    using branoRo.DNN.Modules.UrlMaster.Entities;
    using branoRo.DNN.Modules.UrlMaster.UI.Controls;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Contains methods to move details between the screen and the class representations,
    /// and contains methods for the construction of screen objects from resources (Internationalisation)
    /// </summary>
    public sealed class UIController
    {
        /// <summary>
        /// Format for the session key that caches a portal's FriendlyUrlSettings; portal 0 gives
        /// "friendlyUrlSettings:0". GetSettings, StashSettings and FlushSettings all build the key
        /// from this one format, so they read and write the same entry.
        /// </summary>
        private const string settingsSessionKey = "friendlyUrlSettings:{0}";
        #region Pages

        /// <summary>
        /// Finds the page named "Portal Urls" in the given portal by its exact tab name and returns
        /// its navigation URL. When no such page exists the result is an empty string, so callers
        /// must test for "" before building a link from it.
        /// </summary>
        public static String GetPortalUrlsPageUrl(int portalId)
        {
            string url = "";
            
            TabController tc = new TabController();
            TabInfo ti = tc.GetTabByName("Portal Urls", portalId);
            if (ti != null)
            {
                url = Globals.NavigateURL(ti.TabID);
            }
            return url;
        }

        /// <summary>
        /// Looks a key up in the given resource file through the platform's localization service.
        /// Only a null result falls back to defaultValue, so a key that is present with an empty
        /// value yields an empty string rather than the default. Nearly every label in this class
        /// comes through here, which keeps the screens readable even when a resource file lacks a
        /// key.
        /// </summary>
        public static string GetResourceString(string resourceFile, string name, string defaultValue)
        {
            string value = DotNetNuke.Services.Localization.Localization.GetString(name, resourceFile);
            if (value == null)
            {
                value = defaultValue;
            }
            return value;
        }


        #endregion

        /// <summary>
        /// Refills a drop-down list from one resource string whose rows are separated by ';' and
        /// whose columns are separated by ','. Each row must have exactly two columns, value then
        /// text. For "a,Alpha;b;c,Gamma,x" only the item Alpha with value a is added: "b" has one
        /// column and "c,Gamma,x" has three, so both are skipped. An absent resource yields "",
        /// which adds nothing after the list is cleared.
        /// </summary>
        internal static void PopulateListFromDelimitedString(string LocalResourceFile, Uri uri, string resourceName, DropDownList ddlUserProfilePage)
        {
            string urls = GetResourceString(LocalResourceFile, resourceName, "");
            string[] rows = urls.Split(';');
            ddlUserProfilePage.Items.Clear();
            foreach (string row in rows)
            {
                string[] cols = row.Split(',');
                if (cols.GetUpperBound(0) == 1)
                {
                    string val = cols[0];
                    string text = cols[1];
                    ListItem li = new ListItem(text, val);
                    ddlUserProfilePage.Items.Add(li);
                }
            }
        }

        /// <summary>
        /// Builds the HTML shown about the licence state from one IsLicensed call. For the Licensed
        /// status the result is just the errorMsg out value from that call. For EnterpriseLicence
        /// it is an image whose source is the tracking URL. Any other status gives a bordered
        /// notice linking to licenceDetailsUrl, with the licence debug data appended when the
        /// request query contains "_umdebug" in any letter case.
        /// </summary>
        internal static string GetLicenceOverview(string resourceFile, Uri requestUri, string licenceDetailsUrl)
        {
            string licenceDataPath = GetLicenceDataPath();
            string hostGuid = (string)Globals.HostSettings["GUID"];
            // The licence data combines the host GUID from host settings, the product name
            // strings, the request URI, the licence folder from GetLicenceDataPath and the forum
            // URL; GetSettingsSummary builds the same object.
            LicenceData data = new LicenceData(hostGuid, "branoRo.UrlMaster", "branoRo Url Master", requestUri, licenceDataPath, GetForumUrl());
            string licenceDetails;
            string errorMsg;
            string scriptContent;
            string overview = "";
            LicenseController.LicenceStatusEnum r = LicenseController.IsLicensed(data, out licenceDetails, out errorMsg, out scriptContent);

            string domainLicenceLink = GetDomainLicenceLink(licenceDetails);
            string hostLicenceLink = GetHostLicenceLink(licenceDetails);

            if (r != LicenseController.LicenceStatusEnum.Licensed)
            {
                if (r == LicenseController.LicenceStatusEnum.EnterpriseLicence)
                {
                    // The tracking image URL comes from the product name, the script content
                    // returned by IsLicensed, the request URI and the licence data.
                    string url = LicenseController.GetTrackingUrl(data.ProductName, scriptContent, requestUri, data);
                    overview += "<div><img src='" + url + "'/></div>";
                }
                else
                {
                    string linkText = UIController.GetResourceString(resourceFile, "LicenceDetails.LinkText", "Check the status of your licence and obtain a licence here");
                    overview = "<div style='text-align:center;border:1px solid red;'><h2>Important Licence Details</h2><p style='font-size:larger'><a href='" + licenceDetailsUrl + "'>" + linkText + "</a></p></div>";
                    // The query is lowercased before the test, so "_UMDEBUG" in the query also
                    // adds the debug data.
                    if (requestUri.Query.ToLower().Contains("_umdebug"))
                    {
                        overview += "<div>" + data.DebugData + "</div>";
                    }
                }
            }
            else
            {
                overview = errorMsg;
            }
            return overview;
        }

        /// <summary>
        /// Wraps the URL from GetSettingsSummary in a 1x1-pixel Image with the ID "imgDone". When
        /// reporting is off or building the summary failed, the URL is empty and null is returned,
        /// so callers must check for null before adding the control to a page.
        /// </summary>
        internal static System.Web.UI.WebControls.Image GetImageDoneControl(int portalId, Uri requestUri, FriendlyUrlSettings settings)
        {
            Image imgDone = null;
            string imgSource = GetSettingsSummary(portalId, requestUri, settings);
            if (imgSource.Length > 0)
            {
                imgDone = new Image();
                imgDone.ID = "imgDone";
                imgDone.ImageUrl = imgSource;
                imgDone.Height = new Unit("1px");
                imgDone.Width = new Unit("1px");
            }
            return imgDone;
        }
        /// <summary>
        /// Builds the reporting URL: the script content from the licence check, then "?sum=" and a
        /// URL-encoded run of key~value^ pairs. The pairs cover the licence summary, module and
        /// platform versions, edition, redirect counts, portal count, portal ID and the settings'
        /// own pairs. The result is "" when settings is null, AllowReporting is false, or any step
        /// throws, because the catch discards every exception.
        /// </summary>
        internal static string GetSettingsSummary(int portalId, Uri requestUri, FriendlyUrlSettings settings)
        {
            string url = "";
            try
            {
                if (settings != null && settings.AllowReporting)
                {
                    StringBuilder sum = new StringBuilder();
                    // Each pair is written as key~value^; for example, the key "pn" with the value
                    // "um" becomes "pn~um^". The same format goes to SettingsSummary and
                    // AddRedirectsToSummary, so every pair in the string has one layout.
                    string valFmt = "{0}~{1}^";
                    string licenceDataPath = GetLicenceDataPath();
                    string hostGuid = (string)Globals.HostSettings["GUID"];
                    LicenceData data = new LicenceData(hostGuid, "branoRo.UrlMaster", "branoRo Url Master", requestUri, licenceDataPath, GetForumUrl());
                    string licenceDetails;
                    string errorMsg;
                    string scriptContent;
                    string settingKeyValues = settings.SettingsSummary(valFmt);
                    LicenseController.LicenceStatusEnum r = LicenseController.IsLicensed(data, out licenceDetails, out errorMsg, out scriptContent);
                    // GetLicenceInfo and GetLicenceSummary turn the same licence data and status
                    // into the values written under "ls" and "lt".
                    LicenceInfo licInfo = LicenseController.GetLicenceInfo(data);
                    string licenceSummary;
                    string trackingUrl;
                    LicenseController.GetLicenceSummary(r, licInfo, out licenceSummary, out trackingUrl);
                    sum.AppendFormat(valFmt, "ls", licenceSummary);
                    sum.AppendFormat(valFmt, "lt", trackingUrl);
                    sum.AppendFormat(valFmt, "pn", "um");
                    string version = GetProductVersion();
                    sum.AppendFormat(valFmt, "mv", version);
                    int major;
                    int minor;
                    int revision;
                    int build;
                    string edition;
                    // The five-argument overload always returns one of Community, Professional,
                    // Enterprise or Unknown as the edition. The switch below shortens each of
                    // these to a single letter, and any other value would pass through unchanged.
                    SafeDNNVersion(out major, out minor, out revision, out build, out edition);
                    sum.AppendFormat(valFmt, "dmj", major);
                    sum.AppendFormat(valFmt, "dmn", minor);
                    sum.AppendFormat(valFmt, "drv", revision);
                    sum.AppendFormat(valFmt, "bld", build);
                    switch (edition)
                    {
                        case "Community":
                            edition = "c";
                            break;
                        case "Professional":
                            edition = "p";
                            break;
                        case "Enterprise":
                            edition = "e";
                            break;
                        case "Unknown":
                            edition = "u";
                            break;
                        default:
                            break;
                    }
                    sum.AppendFormat(valFmt, "ed", edition);
                    AddRedirectsToSummary(portalId, valFmt, ref sum);
                    // "ptls" counts every portal in the installation, while "pid" names the portal
                    // that the summary is for.
                    PortalController pt = new PortalController();
                    ArrayList portals = pt.GetPortals();
                    sum.AppendFormat(valFmt, "ptls", portals.Count);
                    sum.AppendFormat(valFmt, "pid", portalId);

                    sum.Append(settingKeyValues);
                    // Encoding the whole string once turns it into a single query value; the ~ and
                    // ^ separators and any spaces in the settings are escaped and cannot break the
                    // query.
                    string summary = HttpUtility.UrlEncode(sum.ToString());

                    // The script content returned by the licence check serves as the base of the
                    // returned URL.
                    url = scriptContent + "?sum=" + summary;
                }
            }
            catch (Exception )
            {
            }
            return url;
        }

        /// <summary>
        /// Appends the culture-redirect, redirect, custom-URL and suspected-redirect counts from
        /// the data provider under the keys rdcc, rdrc, cuc and dsrc. A portalId below 0 adds
        /// nothing, so a summary built without a portal has none of these keys.
        /// </summary>
        private static void AddRedirectsToSummary(int portalId, string valFmt, ref StringBuilder sum)
        {
            if (portalId > -1)
            {
                int customUrlRecords;
                int rdRecords;
                int rdRecordsSuspected;
                int rdCultureRecords;
                int delSuspRecords;
                DataProvider.Instance().GetRedirectCounts(portalId, out customUrlRecords, out rdRecords, out rdRecordsSuspected, out rdCultureRecords, out delSuspRecords);

                sum.AppendFormat(valFmt, "rdcc", rdCultureRecords);
                sum.AppendFormat(valFmt, "rdrc", rdRecords);
                sum.AppendFormat(valFmt, "cuc", customUrlRecords);
                sum.AppendFormat(valFmt, "dsrc", rdRecordsSuspected);
            }
        }

        #region Bspoke licencing code

        /// <summary>
        /// Counts the distinct domains across all portals' aliases and picks a licence tier from
        /// the resource "LicenceTypes.Text", whose default is "Host,5,3,1". Steps are read left to
        /// right and each match overwrites the previous one: a non-number always sets that name,
        /// and a number N sets "LicenceN" when the domain count is at most N. With 2 domains the
        /// default gives Host, then Licence5, then Licence3, so Licence3 wins; with 7 domains it
        /// stays Host.
        /// </summary>
        internal static string GetChosenDomainLicenceLink(string baseUrl, string resourceFile, out string chosenLicenceName, out string chosenLicenceDesc, out string purchaseUrl, out int uniqueDomainCounter)
        {
            PortalController pc = new PortalController();
            ArrayList portals = pc.GetPortals();
            PortalAliasController pac = new PortalAliasController();
            uniqueDomainCounter = 0;
            List<string> lstDomains = new List<string>();
            // Each alias is reduced to its domain, so "example.com/child" and "example.com" count
            // as one domain.
            foreach (PortalInfo pi in portals)
            {
                PortalAliasCollection pcol = pac.GetPortalAliasByPortalID(pi.PortalID);
                if (pcol != null)
                {
                    foreach (string pckey in pcol.Keys)
                    {
                        string alias = StripToDomain(pckey);
                        if (!lstDomains.Contains(alias))
                        {
                            lstDomains.Add(alias);
                        }
                    }
                }
            }
            uniqueDomainCounter = lstDomains.Count;
            string chosenLicenceKey = null;

            string licenceTypes = UIController.GetResourceString(resourceFile, "LicenceTypes.Text", "Host,5,3,1");
            string[] steps = licenceTypes.Split(',');
            int stepUnit;
            foreach (string step in steps)
            {
                if (int.TryParse(step, out stepUnit))
                {
                    if (uniqueDomainCounter <= stepUnit)
                    {
                        chosenLicenceKey = "Licence" + step;
                    }
                }
                else
                {
                    chosenLicenceKey = step;
                }
            }
            // The chosen key names three resources, "<key>.Name", "<key>.Desc" and "<key>.Url";
            // the name and description both fall back to "<key> Licence".
            chosenLicenceName = GetResourceString(resourceFile, chosenLicenceKey + ".Name", chosenLicenceKey + " Licence");
            chosenLicenceDesc = GetResourceString(resourceFile, chosenLicenceKey + ".Desc", chosenLicenceKey + " Licence");
            purchaseUrl = GetResourceString(resourceFile, chosenLicenceKey + ".Url", "http://www.vendor.example/Products");

            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            string url=baseUrl;
            // Only the exact key "Host" builds the host link; every other tier builds a domain
            // link for the current alias, with the key as the licence type.
            if (chosenLicenceKey == "Host")
            {
                url = GetHostLicenceLink(baseUrl);
            }
            else
            {
                url = GetDomainLicenceLink(baseUrl, chosenLicenceKey);
            }
            return url;
        }

        /// <summary>
        /// URL-decodes an alias and cuts it at the first '/', so "example.com/child" becomes
        /// "example.com". An alias with no path is returned decoded but otherwise unchanged.
        /// </summary>
        private static string StripToDomain(string httpAlias)
        {
            string url = HttpUtility.UrlDecode(httpAlias);
            if (url.Contains("/"))
            {
                url = url.Substring(0,url.IndexOf('/'));
            }
            return url;
        }

        /// <summary>
        /// Domain link for the current portal alias, with no licence-type segment.
        /// </summary>
        internal static string GetDomainLicenceLink(string baseUrl)
        {
            return GetDomainLicenceLink(baseUrl, null);
        }

        /// <summary>
        /// Appends "dn/&lt;domain&gt;" for the current request's portal alias, then
        /// "lt/&lt;type&gt;" when a type is given, inserting a '/' wherever one is missing. The
        /// alias is URL-encoded before StripToDomain decodes it again, so the segment holds the
        /// plain domain. For example, base "base/" with the alias "example.com/child" and the type
        /// Licence3 gives "base/dn/example.com/lt/Licence3".
        /// </summary>
        internal static string GetDomainLicenceLink(string baseUrl, string licenceType)
        {
            string url = baseUrl;
            PortalAliasInfo pi = Globals.GetPortalSettings().PortalAlias;
            if (pi != null)
            {
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                url += "dn/" + StripToDomain(HttpUtility.UrlEncode(pi.HTTPAlias));
            }
            if (licenceType != null && licenceType != "")
            {
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                url += "lt/" + licenceType;
            }

            return url;
        }

        /// <summary>
        /// Like the two-argument overload, but lists up to maxDomains distinct domains taken from
        /// every portal's aliases instead of only the current alias. The size check runs after each
        /// add, so at least one domain is listed whenever any alias exists, even when maxDomains is
        /// 0 or less. Domains are joined with '+': two domains and the type Licence5 give
        /// "base/dn/a.com+b.com/lt/Licence5". With no aliases the "dn" segment is left out.
        /// </summary>
        internal static string GetDomainLicenceLink(string baseUrl, string licenceType, int maxDomains)
        {
            PortalController pc = new PortalController();
            ArrayList portals = pc.GetPortals();
            PortalAliasController pac = new PortalAliasController();
            List<string> lstDomains = new List<string>();
            foreach (PortalInfo pi in portals)
            {
                PortalAliasCollection pcol = pac.GetPortalAliasByPortalID(pi.PortalID);
                if (pcol != null)
                {
                    foreach (string pckey in pcol.Keys)
                    {
                        string alias = StripToDomain(pckey);
                        if (!lstDomains.Contains(alias))
                        {
                            lstDomains.Add(alias);
                        }
                        if (lstDomains.Count >= maxDomains)
                        {
                            break;
                        }
                    }
                }
                if (lstDomains.Count >= maxDomains)
                {
                    break;
                }
            }

            string url = baseUrl;
            if (lstDomains.Count > 0)
            {
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                // The first domain is prefixed with '/', and later ones with '+'. After the base's
                // trailing slash this reads "dn/a.com+b.com".
                string alias_s = "";
                foreach (string al in lstDomains)
                {
                    if (alias_s == "")
                    {
                        alias_s = "/" + al;
                    }
                    else
                    {
                        alias_s += "+" + al;
                    }
                }
                url += "dn" + alias_s;
            }
            if (licenceType != null && licenceType != "")
            {
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                url += "lt/" + licenceType;
            }

            return url;
        }

        /// <summary>
        /// Builds the host licence link from the host GUID and the host portal domain, adding each
        /// part only when it is non-empty. The GUID G and the domain example.com give
        /// "base/hg/G/lt/Host/dn/example.com". With neither part, the base URL is returned exactly
        /// as passed, without a slash being added.
        /// </summary>
        internal static string GetHostLicenceLink(string url)
        {
            string hostGuid;
            string hostPortalDomain;
            UIController.GetHostDetails(out hostGuid, out hostPortalDomain);
            string furl = url;
            if (hostGuid != "" && hostGuid != null)
            {
                if (!furl.EndsWith("/"))
                {
                    furl += "/";
                }
                furl += "hg/" + hostGuid + "/lt/Host";
            }
            if (hostPortalDomain != "" && hostPortalDomain != null)
            {
                if (!furl.EndsWith("/"))
                {
                    furl += "/";
                }
                furl += "dn/" + HttpUtility.UrlEncode(hostPortalDomain);
            }
            return furl;
        }

        /// <summary>
        /// Reads the host GUID and the host portal ID from host settings. An ID that is missing or
        /// not a number parses to 0, so the aliases of portal 0 are used. The loop keeps the domain
        /// of the last alias in the collection's key order, and the domain is "" when the portal
        /// has no aliases.
        /// </summary>
        internal static void GetHostDetails(out string hostGuid, out string hostPortalDomain)
        {
            string hostPortalId = (string)Globals.HostSettings["HostPortalId"];
            int hostPortalIdInt = 0;
            hostGuid = (string)DotNetNuke.Common.Globals.HostSettings["GUID"];
            hostPortalDomain = "";
            int.TryParse(hostPortalId, out hostPortalIdInt);
            PortalAliasController pac = new PortalAliasController();
            PortalAliasCollection pcol = pac.GetPortalAliasByPortalID(hostPortalIdInt);
            if (pcol != null && pcol.Count > 0)
            {
                foreach (string pckey in pcol.Keys)
                {
                    PortalAliasInfo pi = pcol[pckey];
                    hostPortalDomain = StripToDomain(pi.HTTPAlias);
                }
            }
        }


        /// <summary>
        /// Builds the licence data folder from the application's physical root: a trailing
        /// backslash is added if missing, then the module's folder under DesktopModules is
        /// appended, also ending in a backslash.
        /// </summary>
        public static string GetLicenceDataPath()
        {
            string licenceDataPath = Globals.ApplicationMapPath;
            if (!licenceDataPath.EndsWith("\\"))
            {
                licenceDataPath += "\\";
            }
            licenceDataPath += "DesktopModules\\branoRo.UrlMaster\\";
            return licenceDataPath;
        }

        public static string GetForumUrl()
        {
            return "http://www.vendor.example/Products/Support_Forums/forumid/8/scope/threads";
        }

        public static string GetProductUrl()
        {
            return "http://www.vendor.example/Products/Url_Master_DNN_SEO_Urls";
        }


        /// <summary>
        /// Version of the executing assembly in its four-part dotted form; GetSettingsSummary sends
        /// it as the "mv" entry.
        /// </summary>
        public static string GetProductVersion()
        {
            return Assembly.GetExecutingAssembly().GetName(false).Version.ToString();
        }



        /// <summary>
        /// Adds jQuery, and jQuery UI when asked, according to the platform's major version. Major
        /// 4 adds both as direct includes of fixed public script files. Major 5 uses the platform's
        /// own jQuery registration but a direct jQuery UI include, and any other major uses the
        /// platform for both. If the version cannot be read, jQuery is included directly and jQuery
        /// UI goes through the platform. The uncompressed flag picks the readable files instead of
        /// the minified ones.
        /// </summary>
        internal static void InjectjQueryLibary(Page page, Boolean includejQueryUI, Boolean uncompressed)
        {
            int major;
            int minor;
            int build;
            int revision;
            Boolean registerSystemjQuery = false;
            Boolean registerSystemjQueryUI = false;
            if (SafeDNNVersion(out major, out minor, out build, out revision))
            {
                switch (major)
                {
                    case 4:
                        registerSystemjQuery = true;
                        registerSystemjQueryUI = true;
                        break;
                    case 5:
                        registerSystemjQuery = false;
                        registerSystemjQueryUI = true;
                        break;
                    default:
                        registerSystemjQuery = false;
                        registerSystemjQueryUI = false;
                        break;
                }
            }
            else
            {
                registerSystemjQuery = true; // sometimes assuming version has not worked 
            }

            if (registerSystemjQuery)
            {
                String jQueryFile = null;
                if (uncompressed)
                {
                    jQueryFile = "http://ajax.googleapis.com/ajax/libs/jquery/1/jquery.js";
                }
                else
                {
                    jQueryFile = "http://ajax.googleapis.com/ajax/libs/jquery/1/jquery.min.js";
                }
                // The "jquery" ID guards against a second include on the same page. The noConflict
                // script is added straight after the include and only together with it, so jQuery
                // hands back the $ name as soon as it loads.
                if (page.Header.FindControl("jquery") == null)
                {
                    HtmlGenericControl jqueryIncludeScript = new HtmlGenericControl("script");
                    jqueryIncludeScript.Attributes.Add("src", jQueryFile);
                    jqueryIncludeScript.Attributes.Add("type", "text/javascript");
                    jqueryIncludeScript.ID = "jquery";
                    page.Header.Controls.Add(jqueryIncludeScript);
                    HtmlGenericControl resetJQControl = new HtmlGenericControl("script");
                    resetJQControl.InnerText = " jQuery.noConflict(); ";
                    resetJQControl.Attributes.Add("type", "text/javascript");
                    page.Header.Controls.Add(resetJQControl);
                }
            }
            else
            {
                // The platform's jQuery type is found by name and called through reflection. When
                // the type does not exist, Type.GetType returns null and nothing is registered.
                Type type = Type.GetType("DotNetNuke.Framework.jQuery, DotNetNuke");
                if (type != null)
                {
                    type.InvokeMember("RequestRegistration", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, type, null);
                }
            }

            if (includejQueryUI)
            {
                if (registerSystemjQueryUI)
                {
                    String jQueryUIFile = null;
                    if (uncompressed)
                    {
                        jQueryUIFile = "http://ajax.googleapis.com/ajax/libs/jqueryui/1.7.2/jquery-ui.js";
                    }
                    else
                    {
                        jQueryUIFile = "http://ajax.googleapis.com/ajax/libs/jqueryui/1.7.2/jquery-ui.min.js";
                    }

                    // ClientScript keys the include as "jqueryUI", so repeated calls for one page
                    // emit it once.
                    page.ClientScript.RegisterClientScriptInclude("jqueryUI", jQueryUIFile);
                }
                else
                {
                    Type type = Type.GetType("DotNetNuke.Framework.jQuery, DotNetNuke");
                    if (type != null)
                    {
                        type.InvokeMember("RequestUIRegistration", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, type, null);
                    }
                }
            }
        }


        /// <summary>
        /// Registers a script file under a key name. On major versions 4 and 5, and on other majors
        /// with minor 0, the header path is chosen, and with inHeader set the file becomes a script
        /// tag in the page header guarded by the ID name. Otherwise the file goes through
        /// ClientScript.RegisterClientScriptInclude, and the early registration for minor 1 or more
        /// uses the same key, so it is emitted once. For example, version 6.0 with inHeader gives a
        /// header tag, while 6.1 gives a client-script include.
        /// </summary>
        internal static void InjectJsLibrary(Page page, string name, string lib, Boolean uncompressed, Boolean inHeader)
        {
            int major;
            int minor;
            int build;
            int revision;
            Boolean registerSystemLib = false;
            if (SafeDNNVersion(out major, out minor, out build, out revision))
            {
                switch (major)
                {
                    case 4:
                    case 5:
                        registerSystemLib = true;
                        break;
                    default:
                        if (minor >= 1)
                        {
                            if (page.ClientScript != null)
                            {
                                page.ClientScript.RegisterClientScriptInclude(name, lib);
                            }
                        }
                        else
                        {
                            registerSystemLib = true;
                        }
                        break;
                }
            }
            if (inHeader && registerSystemLib == true)
            {
                if (page.Header.FindControl(name) == null)
                {
                    HtmlGenericControl includeScript = new HtmlGenericControl("script");
                    includeScript.Attributes.Add("src", lib);
                    includeScript.Attributes.Add("type", "text/javascript");
                    includeScript.ID = name;
                    page.Header.Controls.Add(includeScript);
                }
            }
            else
            {
                if (page.ClientScript != null)
                {
                    page.ClientScript.RegisterClientScriptInclude(name, lib);
                }
            }
        }

        /// <summary>
        /// Adds a stylesheet link to the page header unless a control with the same ID is already
        /// there, so two calls with one name add one link. The page needs a server-side head,
        /// because page.Header is used without a check.
        /// </summary>
        internal static void InjectCssReference(Page page, string name, string file)
        {
            if (page.Header.FindControl(name) == null)
            {
                HtmlLink cssFile = new HtmlLink();
                cssFile.Attributes.Add("rel", "stylesheet");
                cssFile.Attributes.Add("href", file);
                cssFile.Attributes.Add("type", "text/css");
                cssFile.ID = name;
                page.Header.Controls.Add(cssFile);
            }
        }

        /// <summary>
        /// Returns the version result of the four-argument overload and adds the edition. The
        /// edition starts as "Unknown" and is replaced only when the platform assembly has the
        /// application type and its Name reads one of the three known codes. Any exception during
        /// that reflection is swallowed, leaving "Unknown".
        /// </summary>
        internal static bool SafeDNNVersion(out int major, out int minor, out int revision, out int build, out string edition)
        {
            bool r = SafeDNNVersion(out major, out minor, out revision, out build);
            edition = "Unknown";
            try
            {
                Assembly assem = Assembly.GetAssembly(typeof(Globals)); //get from .dll
                if (assem != null)
                {
                    // get SEE/PE/CE from the assembly
                    Type at = assem.GetType("DotNetNuke.Application.Application");
                    if (at != null)
                    {
                        // GetUninitializedObject creates the instance without running any
                        // constructor; only the Name getter is then called on it.
                        object o = FormatterServices.GetUninitializedObject(at);
                        PropertyInfo prop = at.GetProperty("Name");
                        if (prop != null && o != null)
                        {
                            string oVal = (string)prop.GetValue(o, null);
                            switch (oVal)
                            {
                                case "DNNCORP.CE":
                                    edition = "Community";
                                    break;
                                case "DNNCORP.PE":
                                    edition = "Professional";
                                    break;
                                case "DNNCORP.XE":
                                    edition = "Enterprise";
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception )
            {
            }

            return r;
        }

        /// <summary>
        /// Reads the version of the assembly that holds the platform's Globals type. It returns
        /// true with that version's parts, or false with every part 0 when the version is null.
        /// Each out parameter is assigned by name, so it receives the Version part of the same
        /// name.
        /// </summary>
        internal static bool SafeDNNVersion(out int major, out int minor, out int revision, out int build)
        {
            Version version = System.Reflection.Assembly.GetAssembly(typeof(Globals)).GetName().Version; //get from .dll
            if (version != null)
            {
                major = version.Major;
                minor = version.Minor;
                build = version.Build;
                revision = version.Revision;
                return true;
            }
            else
            {
                major = 0;
                minor = 0;
                build = 0;
                revision = 0;
                return false;
            }
        }


        #endregion

        #region Portal Urls Module code for tabs

        /// <summary>
        /// Sets the seven tab header labels of the portal URLs screen from resources, each with an
        /// English default. GetControl throws if any of the labels is missing, so all of them must
        /// exist in the container.
        /// </summary>
        internal static void PortalUrlsTabLabelsToScreen(PortalModuleBase module, Control container)
        {
            Label lblPageListTabHdr = (Label)GetControl(container, "lblPageListTabHdr");
            Label lblPortalSettingsTabHdr = (Label)GetControl(container, "lblPortalSettingsTabHdr");
            Label lblErrors404sTabHdr = (Label)GetControl(container, "lblErrors404sTabHdr");
            Label lblAdvancedSettingsTabHdr = (Label)GetControl(container, "lblAdvancedSettingsTabHdr");
            Label lblModuleProvidersTabHdr = (Label)GetControl(container, "lblModuleProvidersTabHdr");
            Label lblTestUrlsTabHdr = (Label)GetControl(container, "lblTestUrlsTabHdr");
            Label lblRegexSettingsTabHdr = (Label)GetControl(container, "lblRegexSettingsTabHdr");

            string lrf = module.LocalResourceFile;
            lblPageListTabHdr.Text = GetResourceString(lrf, "PageListTabHdr.Text", "Page Urls");
            lblPortalSettingsTabHdr.Text = GetResourceString(lrf, "PortalSettingsTabHdr.Text", "Portal Settings");
            lblErrors404sTabHdr.Text = GetResourceString(lrf, "Errors404sTabHdr.Text", "404 / Error Pages");
            lblAdvancedSettingsTabHdr.Text = GetResourceString(lrf, "AdvancedSettingsTabHdr.Text", "Advanced Settings");
            lblModuleProvidersTabHdr.Text = GetResourceString(lrf, "ModuleProvidersTabHdr.Text", "Module Providers");
            lblTestUrlsTabHdr.Text = GetResourceString(lrf, "TestUrlsTabHdr.Text", "Test Url Settings");
            lblRegexSettingsTabHdr.Text = GetResourceString(lrf, "RegexSettingsTabHdr.Text", "Regex Settings");
        }

        /// <summary>
        /// Sets the five tab header labels of the friendly URL settings screen from resources, in
        /// the same way as the portal URLs screen.
        /// </summary>
        internal static void FriendlyUrlsSettingsTabLabelsToScreen(PortalModuleBase module, Control container)
        {
            Label lblFriendlyUrlSettingsTabHdr = (Label)GetControl(container, "lblFriendlyUrlSettingsTabHdr");
            Label lblAdvancedSettingsTabHdr = (Label)GetControl(container, "lblAdvancedSettingsTabHdr");
            Label lblTestUrlsTabHdr = (Label)GetControl(container, "lblTestUrlsTabHdr");
            Label lblRegexSettingsTabHdr = (Label)GetControl(container, "lblRegexSettingsTabHdr");
            Label lblPerformanceSettingsTabHdr = (Label)GetControl(container, "lblPerformanceSettingsTabHdr");

            string lrf = module.LocalResourceFile;
            lblFriendlyUrlSettingsTabHdr.Text = GetResourceString(lrf, "FriendlyUrlSettingsTabHdr.Text", "Page Urls");
            lblPerformanceSettingsTabHdr.Text = GetResourceString(lrf, "PerformanceSettingsTabHdr.Text", "Performance Settings");
            lblAdvancedSettingsTabHdr.Text = GetResourceString(lrf, "AdvancedSettingsTabHdr.Text", "Advanced Settings");
            lblTestUrlsTabHdr.Text = GetResourceString(lrf, "TestUrlsTabHdr.Text", "Test Url Settings");
            lblRegexSettingsTabHdr.Text = GetResourceString(lrf, "RegexSettingsTabHdr.Text", "Regex Settings");
        }

        #endregion

        #region Module Providers

        /// <summary>
        /// With at least one provider, shows the page picker and binds the provider repeater, whose
        /// rows are then filled by ProviderToScreen. The picker writes its selected tab ID to the
        /// hidden field hdnPageDetails, and hdnNoTabSel carries the localized no-page-selected
        /// message for the page. With a null or empty collection, the picker and its label are
        /// hidden and a "no providers" message is shown instead.
        /// </summary>
        internal static void ModuleProvidersToScreen(PortalModuleBase module, Control container, FriendlyUrlSettings settings, ModuleFriendlyUrlProviderCol providers)
        {
            TabSingleSelect ctlProviderTabs = (TabSingleSelect)GetControl(container, "ctlProviderTabs");
            DotNetNuke.UI.UserControls.LabelControl lblProviderTabs = (DotNetNuke.UI.UserControls.LabelControl)GetControl(container, "lblProviderTabs");
            Repeater rptProviders = (Repeater)GetControl(container, "rptProviders");
            Label lblProviderMessages = (Label)GetControl(container, "lblProviderMessages");
            if (providers != null && providers.Count > 0)
            {
                lblProviderTabs.Visible = true;
                ctlProviderTabs.Visible = true;
                ctlProviderTabs.TabsToScreen(module.PortalId, module.ModulePath, module.LocalResourceFile, -1, settings.PageListSize, false, false, false, false, 1, true);
                ctlProviderTabs.TabIdFieldId = "hdnPageDetails";
                HiddenField hdnNoTabSel = (HiddenField)GetControl(container, "hdnNoTabSel");
                hdnNoTabSel.Value = GetResourceString(module.LocalResourceFile, "NoTabSelected.Text", "Please select a page before assigning to a provider");
                rptProviders.DataSource = providers;
                rptProviders.DataBind();
                lblProviderMessages.Visible = false;
            }
            else
            {
                lblProviderTabs.Visible = false;
                lblProviderMessages.Visible = true;
                lblProviderMessages.Text = GetResourceString(module.LocalResourceFile, "NoModuleProviders.Text", "There are no Module Friendly Url Providers installed");
                ctlProviderTabs.Visible = false;
            }
        }

        /// <summary>
        /// Fills one provider row. Header rows return at once, and footer or separator rows are
        /// left alone. The friendly name is shown, the internal name goes to hdnName and the active
        /// state to the check box; ModuleProvidersFromScreen reads both back. The settings link
        /// appears only when the provider has a settings control source, and it points at the
        /// ProviderSettings control with the module ID and the provider name.
        /// </summary>
        internal static void ProviderToScreen(RepeaterItem item, string lrf, int parentTabId, int parentModuleId)
        {
            if (item.ItemType == ListItemType.Header)
            {
                return;
            }
            else if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
            {
                Image imgGetTab = (Image)item.FindControl("imgGetTab");
                imgGetTab.ImageUrl = "images/gettab.gif";
                CheckBox chkUseProvider = (CheckBox)item.FindControl("chkUseProvider");
                Label lblFriendlyName = (Label)GetControl(item, "lblFriendlyName");
                HiddenField hdnName = (HiddenField)item.FindControl("hdnName");
                ModuleFriendlyUrlProvider mfup = (ModuleFriendlyUrlProvider)item.DataItem;
                if (mfup != null)
                {
                    lblFriendlyName.Text = mfup.FriendlyName;
                    hdnName.Value = mfup.Name;
                    chkUseProvider.Checked = mfup.IsActive;
                    HyperLink hlProviderSettings = (HyperLink)item.FindControl("hlProviderSettings");
                    if (mfup.SettingsControlSrc == "" || mfup.SettingsControlSrc == null)
                    {
                        hlProviderSettings.Visible = false;
                    }
                    else
                    {
                        hlProviderSettings.Visible = true;
                        hlProviderSettings.Text = GetResourceString(lrf, "ProviderSettings.Text", "Change Provider Settings");
                        hlProviderSettings.NavigateUrl = Globals.NavigateURL("ProviderSettings", new string[4] { "mid", parentModuleId.ToString(), "name", mfup.Name });
                    }
                }
                else
                {
                    lblFriendlyName.Text = "Unknown Provider";
                }
                // For a provider limited to some pages, the all-pages note is hidden. When the row
                // has a tabList, each page becomes a list item with the ID "t" plus the tab ID and
                // an 'x' link, and page names are HTML-encoded. Every listed ID goes into hdnTabs,
                // joined by commas, including IDs whose page no longer exists: tabs 53 and 60 give
                // "53,60". A provider on all pages leaves hdnTabs empty.
                HtmlGenericControl tabList = (HtmlGenericControl)item.FindControl("tabList");
                HtmlGenericControl allTabs = (HtmlGenericControl)item.FindControl("allTabs");
                HiddenField hdnTabs = (HiddenField)item.FindControl("hdnTabs");
                allTabs.InnerText = GetResourceString(lrf, "ModuleProviderAllTabs.Text", "All Pages in Portal");
                List<string> tabIds = new List<string>();
                if (!mfup.AllTabs)
                {
                    allTabs.Attributes.Add("style", "display:none;");
                    if (tabList != null)
                    {
                        TabController tc = new TabController();
                        foreach (int tabId in mfup.TabIds)
                        {
                            TabInfo tab = tc.GetTab(tabId);
                            if (tab != null)
                            {
                                HtmlGenericControl tnLi = new HtmlGenericControl("li");
                                tnLi.Attributes.Add("class", "mpseltabslistitem");
                                tnLi.Attributes.Add("id", "t" + tabId.ToString());
                                tnLi.InnerHtml = "<span class='mpseltabstab'><a href='#' class='mpseltabdel'>x</a>" + HttpUtility.HtmlEncode(tab.TabName) + "</span>";
                                tabList.Controls.Add(tnLi);
                            }
                            tabIds.Add(tabId.ToString());
                        }
                    }
                }
                hdnTabs.Value = String.Join(",", tabIds.ToArray());
            }
        }

        /// <summary>
        /// Reads the provider rows back onto the providers collection. A checked row activates the
        /// provider and adds this portal to its portal list if missing; an unchecked row
        /// deactivates it but does not remove the portal. Providers with no matching row keep their
        /// state and pages. Row names must be unique, because Dictionary.Add throws on a repeated
        /// key.
        /// </summary>
        internal static void ModuleProvidersFromScreen(PortalModuleBase module, Control container, FriendlyUrlSettings settings, ModuleFriendlyUrlProviderCol providers)
        {
            Repeater rptProviders = (Repeater)GetControl(container, "rptProviders");

            List<string> activeNames = new List<string>();
            List<string> inActiveNames = new List<string>();
            Dictionary<string, string> providerIdTabIds = new Dictionary<string, string>();
            foreach (RepeaterItem item in rptProviders.Items)
            {
                HiddenField hdnName = (HiddenField)item.FindControl("hdnName");
                CheckBox chkUseProvider = (CheckBox)item.FindControl("chkUseProvider");
                if (chkUseProvider.Checked)
                {
                    activeNames.Add(hdnName.Value);
                }
                else
                {
                    inActiveNames.Add(hdnName.Value);
                }
                HiddenField hdnTabs = (HiddenField)item.FindControl("hdnTabs");
                providerIdTabIds.Add(hdnName.Value, hdnTabs.Value);
            }
            foreach (ModuleFriendlyUrlProvider mfup in providers)
            {
                string name = mfup.Name;

                if (activeNames.Contains(name))
                {
                    if (!mfup.PortalIds.Contains(module.PortalId))
                    {
                        mfup.PortalIds.Add(module.PortalId);
                    }
                    mfup.IsActive = true;
                }
                if (inActiveNames.Contains(name))
                {
                    mfup.IsActive = false;
                }
                string[] strTabIds = null;
                if (providerIdTabIds.ContainsKey(name))
                {
                    strTabIds = providerIdTabIds[name].Split(',');
                    int tabId;
                    // The row's ids replace the list: ids that do not parse or are below 0 are
                    // skipped, and an empty row leaves the provider on all pages.
                    mfup.TabIds.Clear();
                    // For example, "53,,x,-1,53" leaves TabIds as just 53: the blank and "x" fail
                    // to parse, -1 is below 0, and the second 53 is already present.
                    foreach (string str in strTabIds)
                    {
                        if (int.TryParse(str, out tabId))
                        {
                            if (tabId > -1)
                            {
                                if (!mfup.TabIds.Contains(tabId))
                                {
                                    mfup.TabIds.Add(tabId);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region UserProfileAction

        /// <summary>
        /// Shows the portal's user-profile action. A stored action not marked for deletion with
        /// destination -1 selects AllTabs; one with a destination above -1 selects ThisTab and
        /// fills the parameter name, other parameters, redirect flag and profile type. A deleted
        /// action, or one with a destination below -1, clears the parameter boxes and the redirect
        /// flag and keeps NoTabs, which is also the choice when nothing is stored. With labelsOnly
        /// set, only the validator messages are set and the picker is redisplayed for the postback.
        /// </summary>
        internal static void UserProfileActionToScreen(PortalModuleBase module, Control container, Boolean labelsOnly, FriendlyUrlSettings settings)
        {
            TabSingleSelect ctlUserProfileTab = (TabSingleSelect)GetControl(container, "ctlUserProfileTab");
            TextBox txtUserProfileParameterName = (TextBox)GetControl(container, "txtUserProfileParameterName");
            TextBox txtUserProfileOtherParameter = (TextBox)GetControl(container, "txtUserProfileOtherParameter");
            CheckBox chkUserProfileRedirect = (CheckBox)GetControl(container, "chkUserProfileRedirect");
            RadioButtonList optProfileType = (RadioButtonList)GetControl(container, "optProfileType");
            RadioButtonList optUserProfileAction = (RadioButtonList)GetControl(container, "optUserProfileAction");
            RequiredFieldValidator errUserProfileParameterName = (RequiredFieldValidator)GetControl(container, "errUserProfileParameterName");
            RequiredFieldValidator errUserProfileParameterName2 = (RequiredFieldValidator)GetControl(container, "errUserProfileParameterName2");
            errUserProfileParameterName.ErrorMessage = GetResourceString(module.LocalResourceFile, "UserProfileParameterName.Error", "Parameter name must be supplied");
            errUserProfileParameterName2.ErrorMessage = GetResourceString(module.LocalResourceFile, "UserProfileParameterName.TabError", "Error on Portal Settings tab : User Profile Parameter name must be supplied");

            string lrf = module.LocalResourceFile;
            int portalId = module.PortalId;

            string pageUsageChoice = UserProfileAction.PageUsage.NoTabs.ToString();
            if (!labelsOnly)
            {
                UserProfileAction upa = UrlMasterController.GetUserProfileAction(portalId);
                int destinationTabId = -1;
                if (upa != null)
                {
                    destinationTabId = upa.DestinationTabId;
                }
                if (upa != null)
                {
                    if (!upa.MarkedDelete && destinationTabId >= -1)
                    {
                        if (destinationTabId == -1)
                        {
                            pageUsageChoice = UserProfileAction.PageUsage.AllTabs.ToString();
                        }
                        else
                        {
                            pageUsageChoice = UserProfileAction.PageUsage.ThisTab.ToString();
                        }
                        txtUserProfileParameterName.Text = upa.ParameterName;
                        txtUserProfileOtherParameter.Text = upa.OtherParameters;
                        chkUserProfileRedirect.Checked = upa.DoRedirect;
                        optProfileType.SelectedValue = upa.ProfileType;
                    }
                    else
                    {
                        if (destinationTabId == -2)
                        {
                            pageUsageChoice = UserProfileAction.PageUsage.NoTabs.ToString();
                        }
                        txtUserProfileParameterName.Text = "";
                        txtUserProfileOtherParameter.Text = "";
                        chkUserProfileRedirect.Checked = false;
                    }

                }
                // The picker preselects the stored destination, or -1 when there is none. Each
                // usage option takes its text from the "<value>.Text" resource, and the option
                // whose value equals the chosen enum name is selected.
                ctlUserProfileTab.TabsToScreen(portalId, module.ModulePath, lrf, destinationTabId, settings.PageListSize, false, false, false, false, 1, true);
                foreach (ListItem li in optUserProfileAction.Items)
                {
                    String rStr = GetResourceString(lrf, li.Value + ".Text", li.Value);
                    li.Text = rStr;
                    if (li.Value == pageUsageChoice)
                    {
                        li.Selected = true;
                    }
                }
            }
            else
            {
                ctlUserProfileTab.ReshowTabsForPostback(module.ModulePath, lrf);
            }
        }

        /// <summary>
        /// Returns all aliases of the portal as PortalAliasInfo items in an ArrayList, as supplied
        /// by PortalAliasController.
        /// </summary>
        internal static ArrayList GetCustomAliasList(int portalId, FriendlyUrlSettings settings)
        {
            PortalAliasController pac = new PortalAliasController();
            ArrayList pcol = pac.GetPortalAliasArrayByPortalID(portalId);
            return pcol;
        }

        /// <summary>
        /// Turns the profile-action controls into a UserProfileAction and hands it to
        /// UrlMasterController.StashUserAction. Without a stored action, a new one with the
        /// parameter "id" is created only for AllTabs (destination -1) or ThisTab (the picked tab);
        /// for any other choice upa stays null and null is stashed. For AllTabs or ThisTab the form
        /// values are copied in. Any other choice marks the existing action for deletion rather
        /// than discarding it.
        /// </summary>
        internal static void UserProfileActionFromScreen(PortalModuleBase module, Control container)
        {
            TextBox txtUserProfileOtherParameter = (TextBox)GetControl(container, "txtUserProfileOtherParameter");
            TextBox txtUserProfileParameterName = (TextBox)GetControl(container, "txtUserProfileParameterName");
            CheckBox chkUserProfileRedirect = (CheckBox)GetControl(container, "chkUserProfileRedirect");
            RadioButtonList optProfileType = (RadioButtonList)GetControl(container, "optProfileType");

            RadioButtonList optUserProfileAction = (RadioButtonList)GetControl(container, "optUserProfileAction");
            TabSingleSelect ctlUserProfileTab = (TabSingleSelect)GetControl(container, "ctlUserProfileTab");
            int portalId = module.PortalId;
            UserProfileAction upa = UrlMasterController.GetUserProfileAction(portalId);
            // GetPageUsageFromValue turns the selected option value, which
            // UserProfileActionToScreen matched against the enum names, back into the enum.
            UserProfileAction.PageUsage pageUsage = UserProfileAction.GetPageUsageFromValue(optUserProfileAction.SelectedValue);
            if (upa == null)
            {
                switch (pageUsage)
                {
                    case UserProfileAction.PageUsage.AllTabs:
                        {
                            upa = new UserProfileAction(portalId, "id", -1, false, false);
                            break;
                        }
                    case UserProfileAction.PageUsage.ThisTab:
                        {
                            upa = new UserProfileAction(portalId, "id", ctlUserProfileTab.TabId, false, false);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            if (upa != null)
            {
                switch (pageUsage)
                {
                    case UserProfileAction.PageUsage.AllTabs:
                    case UserProfileAction.PageUsage.ThisTab:
                        {
                            // A "none" chosen earlier and not saved is taken back.
                            upa.MarkedDelete = false;
                            if (pageUsage == UserProfileAction.PageUsage.ThisTab)
                            {
                                upa.DestinationTabId = ctlUserProfileTab.TabId;
                            }
                            else
                            {
                                upa.DestinationTabId = -1;
                            }
                            upa.ParameterName = txtUserProfileParameterName.Text;
                            upa.DoRedirect = chkUserProfileRedirect.Checked;
                            upa.ProfileType = optProfileType.SelectedValue;
                            // AllowOtherParameters is true exactly when the other-parameters box
                            // is not empty; the text is stored in either case.
                            if (txtUserProfileOtherParameter.Text != "")
                            {
                                upa.AllowOtherParameters = true;
                            }
                            else
                            {
                                upa.AllowOtherParameters = false;
                            }
                            upa.OtherParameters = txtUserProfileOtherParameter.Text;

                            break;
                        }
                    default:
                        upa.MarkedDelete = true;
                        break;
                }
            }
            UrlMasterController.StashUserAction(upa);
        }

        #endregion

        #region Page

        /// <summary>
        /// Fills the page editor for one tab: its current URL, name, tab ID in hdnTabId, hidden and
        /// deleted flags, three yes/no option lists, the alias-skin repeater and the redirects
        /// repeater. Option texts are localized using each item's current text as the key stem, so
        /// the item texts in the markup must be those stems.
        /// </summary>
        internal static void PageToScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings settings, TabInfoEx tab, ArrayList portalAliases, ChosenPortalAliasCol chosenAliases)
        {
            string lrf = module.LocalResourceFile;
            string trueStr = GetResourceString(lrf, "True.Text", "True");
            string falseStr = GetResourceString(lrf, "False.Text", "False");
            UIController.CurrentUrlToScreen(module, container, settings, tab);
            Label lblTabName = (Label)GetControl(container, "lblTabName");
            lblTabName.Text = HttpUtility.HtmlEncode(tab.TabName);
            HiddenField hdnTabId = (HiddenField)GetControl(container, "hdnTabId");
            hdnTabId.Value = tab.TabID.ToString();
            Label lblIsHidden = (Label)GetControl(container, "lblIsHidden");
            if (!tab.IsVisible)
            {
                lblIsHidden.Text = trueStr;
            }
            else
            {
                lblIsHidden.Text = falseStr;
            }
            Label lblIsDeleted = (Label)GetControl(container, "lblIsDeleted");
            if (tab.IsDeleted)
            {
                lblIsDeleted.Text = trueStr;
            }
            else
            {
                lblIsDeleted.Text = falseStr;
            }
            RadioButtonList optGenerateFriendlyUrl = (RadioButtonList)container.FindControl("optGenerateFriendlyUrl");
            foreach (ListItem li in optGenerateFriendlyUrl.Items)
            {
                li.Text = GetResourceString(lrf, li.Text + ".Text", li.Text);
            }
            // The list asks whether to generate a friendly URL, so it is the opposite of
            // UseBaseFriendlyUrls: a tab on base URLs shows "False". PageFromScreen applies the
            // same inversion when reading the list back.
            if (tab.UseBaseFriendlyUrls)
            {
                optGenerateFriendlyUrl.SelectedValue = "False";
            }
            else
            {
                optGenerateFriendlyUrl.SelectedValue = "True";
            }

            RadioButtonList optPostProcessFriendlyUrl = (RadioButtonList)container.FindControl("optPostProcessFriendlyUrl");
            foreach (ListItem li in optPostProcessFriendlyUrl.Items)
            {
                li.Text = GetResourceString(lrf, li.Text + ".Text", li.Text);
            }
            if (tab.PostProcessFriendlyUrls)
            {
                optPostProcessFriendlyUrl.SelectedValue = "True";
            }
            else
            {
                optPostProcessFriendlyUrl.SelectedValue = "False";
            }

            RadioButtonList optAllowRedirect = (RadioButtonList)container.FindControl("optAllowRedirect");
            foreach (ListItem li in optAllowRedirect.Items)
            {
                li.Text = GetResourceString(lrf, li.Text + ".Text", li.Text);
            }
            // The tab path is tested both as stored and with "//" collapsed to "/", the two forms
            // that AddPathToSetting and RemovePathFromSetting handle.
            if (settings.DoNotRedirectPages.Contains(tab.TabPath) || settings.DoNotRedirectPages.Contains(tab.TabPath.Replace("//", "/")))
            {
                optAllowRedirect.SelectedValue = "False";
            }
            else
            {
                optAllowRedirect.SelectedValue = "True";
            }

            // Chooses which aliases get a skin row. With no chosen aliases, every alias is listed.
            // Otherwise an alias is listed when it is chosen for the tab's portal, or when the tab
            // has a redirect on that alias whose alias usage is not Default.
            List<PortalAliasInfo> otherAliases = new List<PortalAliasInfo>();

            foreach (PortalAliasInfo alias in portalAliases)
            {
                if (chosenAliases == null || chosenAliases.Count == 0)
                {
                    otherAliases.Add(alias);
                }
                else
                {
                    ChosenPortalAlias found = chosenAliases.FindByAlias(tab.PortalID, alias.HTTPAlias);
                    if (found != null)
                    {
                        otherAliases.Add(alias);
                    }
                    else if (tab.TabRedirects != null && tab.TabRedirects.Count > 0)
                    {
                        TabRedirectInfo tri = tab.TabRedirects.FindByAliasId(alias.PortalAliasID);
                        if (tri != null && tri.PortalAliasUsage != PortalAliasUsageTypes.Default)
                        {
                            otherAliases.Add(alias);
                        }
                    }
                }
            }
            if (otherAliases != null && otherAliases.Count > 0)
            {
                Repeater rptTabAliasSkin = (Repeater)GetControl(container, "rptTabAliasSkin");
                rptTabAliasSkin.DataSource = otherAliases;
                rptTabAliasSkin.DataBind();
            }
            else
            {
                DotNetNuke.UI.UserControls.LabelControl lblTabAliasSkin = (DotNetNuke.UI.UserControls.LabelControl)container.FindControl("lblTabAliasSkin");
                // With no alias rows, the repeater is left unbound and only its label is hidden.
                lblTabAliasSkin.Visible = false;
            }

            Repeater rptFriendlyURLs = (Repeater)GetControl(container, "rptFriendlyURLs");
            // Only the redirects in KeptItems are bound; PageFromScreen later matches each row
            // back to tab.TabRedirects through the row's hdnKey value.
            rptFriendlyURLs.DataSource = tab.TabRedirects.KeptItems;
            rptFriendlyURLs.DataBind();
        }

        /// <summary>
        /// Shows the tab's friendly URL, built from "Default.aspx?TabId=N" against the current
        /// request's portal alias. For a permanently redirected tab it also shows the target. A
        /// numeric tab.Url is treated as a tab ID and turned into that tab's friendly URL, and any
        /// other value is shown as it is, in a link that opens a new window.
        /// </summary>
        private static void CurrentUrlToScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings settings, TabInfoEx tab)
        {
            HyperLink hlPageUrl = (HyperLink)GetControl(container, "hlPageUrl");
            HyperLink hlRedirectUrl = (HyperLink)GetControl(container, "hlRedirectUrl");
            HtmlGenericControl permanentRedirect = (HtmlGenericControl)GetControl(container, "permanentRedirect");
            string httpAlias = DotNetNuke.Common.Globals.GetPortalSettings().PortalAlias.HTTPAlias;

            string fullUrl = UrlMasterController.GetImprovedFriendlyUrl(tab, "Default.aspx?TabId=" + tab.TabID.ToString(), "Default.aspx", httpAlias, false);
            hlPageUrl.NavigateUrl = fullUrl;
            hlPageUrl.Text = fullUrl;

            permanentRedirect.Visible = tab.PermanentRedirect;
            if (permanentRedirect.Visible)
            {
                string redirectUrl = null;
                int tabId = -1;
                // TryParse separates the two kinds of target: a page in the same portal stored as
                // its numeric ID, and any other URL string.
                if (int.TryParse(tab.Url, out tabId))
                {
                    TabController tc = new TabController();
                    TabInfo redirTab = tc.GetTab(tabId, tab.PortalID, false);
                    redirectUrl = UrlMasterController.GetImprovedFriendlyUrl(redirTab, "Default.aspx?TabId=" + tabId.ToString(), "Default.aspx", httpAlias, false);
                }
                else
                {
                    redirectUrl = tab.Url;
                }
                if (redirectUrl != null)
                {
                    hlRedirectUrl.NavigateUrl = redirectUrl;
                    hlRedirectUrl.Text = redirectUrl;
                    hlRedirectUrl.Target = "_new";
                }
            }
        }

        internal static void BindTabAliasSkinHeader(RepeaterItem item, string lrf)
        {
            Label lblTabAliasHdr = (Label)item.FindControl("lblTabAliasHdr");
            Label lblAliasBrowserTypeHdr = (Label)item.FindControl("lblAliasBrowserTypeHdr");
            Label lblTabAliasSkinHdr = (Label)item.FindControl("lblTabAliasSkinHdr");
            lblTabAliasHdr.Text = GetResourceString(lrf, "TabAlias.Text", "Portal Alias");
            lblAliasBrowserTypeHdr.Text = GetResourceString(lrf, "AliasBrowserType.Text", "Browser Type");
            lblTabAliasSkinHdr.Text = GetResourceString(lrf, "TabAliasSkin.Text", "Alias specific Skin");
        }

        /// <summary>
        /// Fills one alias row of the tab's alias-skin repeater. The alias ID goes to
        /// hdnPortalAliasId, and the browser type comes from the alias chosen for the tab's portal
        /// or defaults to Normal. The skin list is bound with names as the text and skin sources as
        /// the values. The tab's stored skin for the alias, looked up in lowercase, is preselected
        /// when its source is in the list.
        /// </summary>
        internal static void BindTabAliasSkin(RepeaterItem item, TabInfoEx tab, List<KeyValuePair<string, string>> skins, string siteSkin, ChosenPortalAliasCol chosenAliases)
        {
            PortalAliasInfo pi = (PortalAliasInfo)item.DataItem;
            if (pi != null)
            {
                Label lblTabAlias = (Label)item.FindControl("lblTabAlias");
                Label lblAliasBrowserType = (Label)item.FindControl("lblAliasBrowserType");
                HiddenField hdnPortalAliasId = (HiddenField)item.FindControl("hdnPortalAliasId");
                if (hdnPortalAliasId != null)
                {
                    hdnPortalAliasId.Value = pi.PortalAliasID.ToString();
                }
                lblTabAlias.Text = pi.HTTPAlias;
                ChosenPortalAlias cpa = chosenAliases.FindByAlias(tab.PortalID, pi.HTTPAlias);
                if (cpa != null && lblAliasBrowserType != null)
                {
                    lblAliasBrowserType.Text = "[" + cpa.BrowserType.ToString() + "]";
                }
                else
                {
                    lblAliasBrowserType.Text = "[" + UrlAction.BrowserTypes.Normal.ToString() + "]";
                }
                String lcAlias = pi.HTTPAlias.ToLower();

                DropDownList ddlTabAliasSkin = (DropDownList)item.FindControl("ddlTabAliasSkin");
                if (ddlTabAliasSkin != null && skins != null)
                {
                    ddlTabAliasSkin.DataSource = skins;
                    ddlTabAliasSkin.DataTextField = "Key";
                    ddlTabAliasSkin.DataValueField = "Value";
                    ddlTabAliasSkin.DataBind();
                }
                if (tab != null && tab.AliasSkins != null && tab.AliasSkins.ContainsAlias(lcAlias))
                {
                    TabAliasSkinInfo tasi = tab.AliasSkins.FindByHttpAlias(lcAlias);
                    if (tasi != null)
                    {
                        ListItem li = ddlTabAliasSkin.Items.FindByValue(tasi.SkinSrc);
                        if (li != null)
                        {
                            li.Selected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the page editor back onto the tab and the settings. Redirect rows are matched to
        /// tab.TabRedirects by hdnKey, and rows with an unknown key or a fixed URL are skipped. The
        /// profile action is then read through UserProfileActionFromScreen from the same panel,
        /// even when tab is null. The three page options update both the tab and the settings' path
        /// lists, and each alias-skin row then creates, updates or marks for deletion an entry in
        /// tab.AliasSkins.
        /// </summary>
        internal static void PageFromScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings settings, ref TabInfoEx tab, ArrayList aliases)
        {
            Repeater rptRedirects = (Repeater)GetControl(container, "rptFriendlyURLs");
            // This is the suffix removed from typed URLs: the page extension, or "/" when
            // extensions are never used. With ".aspx", "my-page.aspx" is saved as "my-page"; with
            // Never, "my-page/" is saved as "my-page". The trimmed text is also written back to
            // the box.
            string ext = settings.PageExtension;
            if (settings.PageExtensionUsageValue == PageExtensionUsageTypes.Never)
            {
                ext = "/";
            }

            if (tab != null)
            {
                foreach (RepeaterItem item in rptRedirects.Items)
                {
                    TextBox txtFriendlyUrl = (TextBox)item.FindControl("txtFriendlyUrl");
                    DropDownList lstAction = (DropDownList)item.FindControl("lstAction");
                    DropDownList lstCultureCode = (DropDownList)item.FindControl("lstCultureCode");
                    HiddenField hdnKey = (HiddenField)item.FindControl("hdnKey");
                    DropDownList ddlAlias = (DropDownList)item.FindControl("ddlAlias");
                    RadioButtonList optCustomPortalAliasUsage = (RadioButtonList)item.FindControl("optCustomPortalAliasUsage");
                    if (tab.TabRedirects.Contains(hdnKey.Value))
                    {
                        TabRedirectInfo tri = tab.TabRedirects[hdnKey.Value];
                        if (!tri.FixedUrl)
                        {
                            string friendlyUrl = txtFriendlyUrl.Text;
                            if (friendlyUrl.EndsWith(ext))
                            {
                                friendlyUrl = friendlyUrl.Substring(0, (friendlyUrl.Length - ext.Length));
                                txtFriendlyUrl.Text = friendlyUrl;
                            }
                            tri.Url = friendlyUrl;
                            tri.HttpStatus = lstAction.SelectedValue;
                            tri.CultureCode = lstCultureCode.SelectedValue;

                            // Alias usage 1 means child pages inherit the alias and 2 means they
                            // do not; both store the alias picked in ddlAlias. Any other value,
                            // including an unparsable one read as 0, stores alias ID 0 and leaves
                            // PortalAliasUsage as it was.
                            int aliasUsage = 0;
                            Int32.TryParse(optCustomPortalAliasUsage.SelectedValue, out aliasUsage);
                            bool doSetAlias = false;
                            if (aliasUsage == 1)
                            {
                                tri.PortalAliasUsage = PortalAliasUsageTypes.ChildPagesInherit;
                                doSetAlias = true;
                            }
                            if (aliasUsage == 2)
                            {
                                doSetAlias = true;
                                tri.PortalAliasUsage = PortalAliasUsageTypes.ChildPagesDoNotInherit;
                            }
                            if (doSetAlias)
                            {
                                int portalAliasId = 0;
                                Int32.TryParse(ddlAlias.SelectedValue, out portalAliasId);
                                tri.PortalAliasId = portalAliasId;
                            }
                            else
                            {
                                tri.PortalAliasId = 0;
                            }
                        }
                    }
                }
            }
            UserProfileActionFromScreen(module, container);
            if (tab != null)
            {
                RadioButtonList optGenerateFriendlyUrl = (RadioButtonList)container.FindControl("optGenerateFriendlyUrl");
                // "False" on the generate-friendly-URL option means the tab uses base URLs, so its
                // path is added to UseBaseFriendlyUrls; "True" removes the path.
                if (optGenerateFriendlyUrl.SelectedValue == "False")
                {
                    settings.UseBaseFriendlyUrls = AddPathToSetting((TabInfo)tab, settings.UseBaseFriendlyUrls);
                    tab.UseBaseFriendlyUrls = true;
                }
                else
                {
                    settings.UseBaseFriendlyUrls = RemovePathFromSetting((TabInfo)tab, settings.UseBaseFriendlyUrls);
                    tab.UseBaseFriendlyUrls = false;
                }

                RadioButtonList optPostProcessFriendlyUrl = (RadioButtonList)container.FindControl("optPostProcessFriendlyUrl");
                if (optPostProcessFriendlyUrl.SelectedValue == "True")
                {
                    tab.PostProcessFriendlyUrls = true;
                    settings.PostProcessFriendlyUrls = AddPathToSetting((TabInfo)tab, settings.PostProcessFriendlyUrls);
                }
                else
                {
                    tab.PostProcessFriendlyUrls = false;
                    settings.PostProcessFriendlyUrls = RemovePathFromSetting((TabInfo)tab, settings.PostProcessFriendlyUrls);
                }

                RadioButtonList optAllowRedirect = (RadioButtonList)container.FindControl("optAllowRedirect");
                // Allowing redirects removes the tab's path from DoNotRedirect, and forbidding
                // them adds it.
                if (optAllowRedirect.SelectedValue == "True")
                {
                    settings.DoNotRedirect = RemovePathFromSetting((TabInfo)tab, settings.DoNotRedirect);
                }
                else
                {
                    settings.DoNotRedirect = AddPathToSetting((TabInfo)tab, settings.DoNotRedirect);
                }
            }

            Repeater rptTabAliasSkin = (Repeater)GetControl(container, "rptTabAliasSkin");
            if (rptTabAliasSkin != null)
            {
                foreach (RepeaterItem item in rptTabAliasSkin.Items)
                {
                    DropDownList ddlTabAliasSkin = (DropDownList)item.FindControl("ddlTabAliasSkin");
                    HiddenField hdnPortalAliasId = (HiddenField)item.FindControl("hdnPortalAliasId");
                    Label lblTabAlias = (Label)item.FindControl("lblTabAlias");
                    if (ddlTabAliasSkin != null)
                    {
                        // Index 0 counts as no specific skin; any later index is a real choice.
                        bool indexChanged = ddlTabAliasSkin.SelectedIndex > 0;
                        int aliasId = -1;
                        if (int.TryParse(hdnPortalAliasId.Value, out aliasId))
                        {
                            string skinSrc = ddlTabAliasSkin.SelectedValue;
                            string httpAlias = lblTabAlias.Text;
                            if (tab.AliasSkins == null)
                            {
                                tab.AliasSkins = new TabAliasSkinInfoCol();
                            }
                            TabAliasSkinInfo tasi = null;
                            // An existing entry for the alias is updated whatever is chosen, while
                            // a new entry is created only when a skin is chosen. A row left at
                            // index 0 with no entry therefore adds nothing. A chosen skin clears
                            // MarkedDelete and stores the source; index 0 marks an existing entry
                            // for deletion.
                            if (tab.AliasSkins.ContainsAlias(httpAlias))
                            {
                                tasi = tab.AliasSkins.FindByHttpAlias(httpAlias);
                                if (tasi != null)
                                {
                                    tasi.LastModifiedByUserId = module.UserId;
                                    tasi.LastModifiedOnDate = DateTime.Now;
                                    tasi.IsNew = false;
                                }
                            }
                            else if (indexChanged)
                            {
                                tasi = new TabAliasSkinInfo(tab.AliasSkins);
                                tasi.CreatedByUserId = module.UserId;
                                tasi.LastModifiedByUserId = module.UserId;
                                tasi.HttpAlias = httpAlias;
                                tasi.IsNew = true;
                                tab.AliasSkins.Add(tasi);
                            }
                            if (tasi != null)
                            {
                                tasi.PortalAliasId = aliasId;
                                tasi.TabId = tab.TabID;
                                if (indexChanged)
                                {
                                    tasi.MarkedDelete = false;
                                    tasi.SkinSrc = skinSrc;
                                }
                                else
                                {
                                    tasi.MarkedDelete = true;
                                }
                            }
                        }
                    }
                }
            }

        }

        #endregion

        #region TestUrls

        /// <summary>
        /// Prepares the test screen. It subscribes the caller's handler to the page picker's
        /// selection event, fills the picker with no page preselected, and sets the two button
        /// captions. Each call adds another subscription, so calling it twice on one picker makes
        /// the handler run twice per selection.
        /// </summary>
        internal static void TestFriendlyUrlsToScreen(PortalModuleBase module, Control container, TabSingleSelect.OnTabSelected onTabSelectedEvent, FriendlyUrlSettings settings)
        {
            string lrf = module.LocalResourceFile;
            TabSingleSelect ctlTestPages = (TabSingleSelect)GetControl(container, "ctlTestPages");
            ctlTestPages.OnSelectedIndexChanged += new TabSingleSelect.OnTabSelected(onTabSelectedEvent.Invoke);
            ctlTestPages.TabsToScreen(module.PortalId, module.ModulePath, lrf, -1, settings.PageListSize, false, false, false, false, 1, false);

            Button btnSeeExample = (Button)GetControl(container, "btnSeeExample");
            btnSeeExample.Text = GetResourceString(lrf, "SeeExample.Text", "Show Generated Url with current settings");

            Button btnTestRewrite = (Button)GetControl(container, "btnTestRewrite");
            btnTestRewrite.Text = GetResourceString(lrf, "TestRewritButton.Text", "Show Rewriting result with current settings");
        }

        internal static void TestFriendlyUrlsToScreenPostback(PortalModuleBase module, Control container)
        {
            TabSingleSelect ctlTestPages = (TabSingleSelect)GetControl(container, "ctlTestPages");
            ctlTestPages.ReshowTabsForPostback(module.ModulePath, module.LocalResourceFile);
        }

        /// <summary>
        /// Shows the friendly URL that the current settings generate for the picked page, once for
        /// each alias of that page's portal. No results are built unless a page with an ID above 0
        /// is picked. Errors during generation are shown in the result repeater with a stack trace,
        /// and other errors go to the platform's module exception handler. The finally block always
        /// redisplays the picker for the postback.
        /// </summary>
        internal static void TestFriendlyUrlGeneration(PortalModuleBase module, Control container, FriendlyUrlSettings settings)
        {
            TabSingleSelect ctlTestPages = null;
            try
            {
                string lrf = module.LocalResourceFile;
                ctlTestPages = (TabSingleSelect)GetControl(container, "ctlTestPages");
                int tabId = ctlTestPages.TabId;
                if (tabId > 0)
                {
                    TabController tc = new TabController();
                    TabInfo tab = tc.GetTab(tabId);
                    PortalAliasController pac = new PortalAliasController();
                    // The aliases come from the picked page's own portal, so each page is tested
                    // against its own portal's domains.
                    PortalAliasCollection pacoll = pac.GetPortalAliasByPortalID(tab.PortalID);
                    string builder = "Default.aspx?tabId=" + tabId.ToString();
                    TextBox txtExampleQueryString = (TextBox)GetControl(container, "txtExampleQueryString");
                    TextBox txtExamplePageName = (TextBox)GetControl(container, "txtExamplePageName");
                    // The example query string is appended with an '&' added if it is missing: tab
                    // 53 with "mid=5" gives "Default.aspx?tabId=53&mid=5", and "&mid=5" gives the
                    // same result.
                    if (txtExampleQueryString.Text.Length > 0)
                    {
                        String exampleQs = txtExampleQueryString.Text;
                        if (!exampleQs.StartsWith("&"))
                        {
                            builder = builder + "&" + exampleQs;
                        }
                        else
                        {
                            builder += exampleQs;
                        }
                    }
                    string pageName = "Default.aspx";
                    // A page name without ".aspx" gets it appended, so "Products" becomes
                    // "Products.aspx"; a blank box keeps Default.aspx.
                    if (txtExamplePageName.Text.Trim().Length > 0)
                    {
                        pageName = txtExamplePageName.Text;
                        if (!pageName.EndsWith(".aspx"))
                        {
                            pageName += ".aspx";
                        }
                    }

                    Repeater rptFriendlyUrlExample = (Repeater)GetControl(container, "rptFriendlyUrlExample");
                    try
                    {
                        List<string> urls = new List<string>();
                        string friendlyUrl = "";
                        string culture = TabInfoEx.GetCultureCode(tab);
                        string copyUrlText = GetResourceString(lrf, "CopyUrl.Text", "Test Rewrite on this Url");
                        char tabChar = '\t';
                        foreach (DictionaryEntry de in pacoll)
                        {
                            PortalAliasInfo pi = (PortalAliasInfo)de.Value;
                            List<string> msgs = new List<string>();
                            string url = builder;
                            // A tab with its own culture adds "&language=<culture>" unless the
                            // example query already contains "&language=". Otherwise, when chosen
                            // aliases exist, the culture bound to this alias is added instead, so
                            // different aliases can give differently localized URLs.
                            if (culture != "" && culture != null)
                            {
                                if (settings.ChosenPortalAliases != null && settings.ChosenPortalAliases.Count > 0)
                                {
                                    ChosenPortalAlias cpa = settings.ChosenPortalAliases.GetByPortalIdAndSettings(tab.PortalID, culture, settings);
                                }
                                if (!builder.Contains("&language="))
                                {
                                    url += "&language=" + culture;
                                }
                            }
                            else if (!builder.Contains("&language=") && settings.ChosenPortalAliases != null && settings.ChosenPortalAliases.Count > 0)
                            {
                                string aliasCulture = settings.ChosenPortalAliases.GetCultureByPortalIdAndAlias(tab.PortalID, pi.HTTPAlias);
                                if (aliasCulture != null && aliasCulture != "")
                                {
                                    url += "&language=" + aliasCulture;
                                }
                            }
                            friendlyUrl = UrlMasterController.GetImprovedFriendlyUrl(tab, url, pageName, pi.HTTPAlias, false, settings, out msgs);
                            string message = "";
                            if (msgs != null && msgs.Count > 0)
                            {
                                message = "<ul class='friendlyurlmessage'>";
                                foreach (string m in msgs)
                                {
                                    message += "<li>" + HttpUtility.HtmlEncode(m) + "</li>";
                                }
                                message += "</ul>";
                            }
                            // Each result is packed as the encoded URL, a tab character, the
                            // message list HTML, a tab character and the copy-link text;
                            // TestFriendlyUrlToScreen splits it back on the tab character.
                            // Identical packed rows from different aliases are listed once.
                            friendlyUrl = HttpUtility.HtmlEncode(friendlyUrl) + tabChar + message + tabChar + copyUrlText;
                            if (!urls.Contains(friendlyUrl))
                            {
                                urls.Add(friendlyUrl);
                            }
                        }
                        rptFriendlyUrlExample.DataSource = urls;
                        rptFriendlyUrlExample.DataBind();
                    }
                    catch (Exception ex)
                    {
                        // The error replaces all results in the repeater. The inner exception's
                        // stack trace is shown when there is one; otherwise the outer exception's
                        // stack trace is shown.
                        List<string> urls = new List<string>();
                        string message = "<br/>Friendly Url Generation Error :<br/>" + HttpUtility.HtmlEncode(ex.Message);
                        if (ex.InnerException != null)
                        {
                            message += "<p>" + HttpUtility.HtmlEncode(ex.InnerException.StackTrace) + "</p>";
                        }
                        else
                        {
                            message += "<p>" + HttpUtility.HtmlEncode(ex.StackTrace) + "</p>";
                        }
                        urls.Add(message);
                        rptFriendlyUrlExample.DataSource = urls;
                        rptFriendlyUrlExample.DataBind();
                    }
                }

            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(module, exc);
            }
            finally
            {

                if (ctlTestPages != null)
                {
                    ctlTestPages.ReshowTabsForPostback(module.ModulePath, module.LocalResourceFile);
                }
            }
        }

        /// <summary>
        /// Unpacks one test result row. Up to three tab-separated parts go to the URL label, the
        /// message label and the copy-link text, so a row with fewer parts fills only the first
        /// controls.
        /// </summary>
        internal static void TestFriendlyUrlToScreen(RepeaterItem item)
        {
            if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
            {
                Label lblFriendlyUrlExample = (Label)item.FindControl("lblFriendlyUrlExample");
                HtmlAnchor copyLink = (HtmlAnchor)item.FindControl("copyLink");
                Label lblMessages = (Label)item.FindControl("lblMessages");
                char tab = '\t';
                string data = (string)item.DataItem;
                string[] tabs = data.Split(tab);
                int tabUB = tabs.GetUpperBound(0);
                if (tabUB >= 0)
                {
                    lblFriendlyUrlExample.Text = tabs[0];
                }
                if (tabUB > 0)
                {
                    lblMessages.Text = tabs[1];
                }
                if (tabUB > 1)
                {
                    copyLink.InnerText = tabs[2];
                }
            }
        }

        /// <summary>
        /// Runs the rewriting pipeline on the URL typed into txtTestRewrite and shows the outcome:
        /// matched page, rewrite path, culture, HTTP result, redirect target and messages. An empty
        /// box only shows a "no URL" message. Failures in the test itself are shown in the message
        /// label with stack traces, and other failures go to the platform's module exception
        /// handler. The page picker is redisplayed in every case.
        /// </summary>
        internal static void TestUrlRewriting(PortalModuleBase module, Control container, FriendlyUrlSettings settings, HttpRequest request)
        {
            try
            {
                TextBox txtTestRewrite = (TextBox)GetControl(container, "txtTestRewrite");
                Label lblRewriteResults = (Label)GetControl(container, "lblRewriteResults");
                Label lblTabNameResults = (Label)GetControl(container, "lblTabNameResults");
                Label lblRedirectUrl = (Label)GetControl(container, "lblRedirectUrl");
                Label lblRedirectResults = (Label)GetControl(container, "lblRedirectResults");
                Label lblRewriteMessage = (Label)GetControl(container, "lblRewriteMessage");
                Label lblLanguageCultureResults = (Label)GetControl(container, "lblLanguageCultureResults");
                HtmlAnchor copyLink = (HtmlAnchor)GetControl(container, "copyLink");
                string lrf = module.LocalResourceFile;
                if (txtTestRewrite.Text == "")
                {
                    lblRewriteResults.Text = GetResourceString(lrf, "NoUrl.Text", "No Url to test");
                }
                else
                {
                    try
                    {
                        string testUrl = txtTestRewrite.Text;
                        Uri inUri = null;

                        // An unparsable URL is rethrown with the typed text in the message, so the
                        // message label names the bad input.
                        try
                        {
                            inUri = new Uri(testUrl);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Invalid Uri Exception for  " + testUrl, ex);
                        }
                        string scheme = inUri.Scheme;
                        if (testUrl.Contains("http://"))
                        {
                            scheme = "http://";
                        }
                        if (testUrl.Contains("https://"))
                        {
                            scheme = "https://";
                        }
                        if (!scheme.EndsWith("://"))
                        {
                            scheme += "://";
                        }
                        // The physical path given to UrlAction is the application root, or the
                        // root plus Default.aspx when GetPhysicalPathForRequest finds that the URL
                        // targets Default.aspx on a known alias.
                        string physicalApplicationPath = GetPhysicalPathForRequest(request, testUrl, scheme);
                        UrlAction urlAction = new UrlAction(scheme, request.ApplicationPath, physicalApplicationPath);
                        urlAction.BypassCachedDictionary = true;
                        // The query is split by hand into name/value pairs: "?a=1&b&c=1=2" gives
                        // a=1, b="" and c="", because only pairs with exactly one '=' keep their
                        // value. Values are added without URL-decoding.
                        NameValueCollection nvc = new NameValueCollection();
                        if (inUri.Query.Length > 0)
                        {
                            string query = inUri.Query.ToString();
                            if (query.StartsWith("?"))
                            {
                                query = query.Substring(1);
                            }
                            string[] qsPairs = query.Split('&');
                            foreach (string pair in qsPairs)
                            {
                                string[] nv = pair.Split('=');
                                if (nv.GetUpperBound(0) == 1)
                                {
                                    nvc.Add(nv[0], nv[1]);
                                }
                                else
                                {
                                    nvc.Add(nv[0], "");
                                }
                            }
                        }

                        List<string> m;
                        UrlMasterController.ProcessTestRequest("GET", inUri, urlAction, nvc, settings, out m);
                        string additionalMessages = "";
                        // For CheckFor301, only the input URL is shown as the rewrite result; the
                        // page, culture, status and message labels are left untouched.
                        if (urlAction.Action == UrlAction.ActionType.CheckFor301)
                        {
                            lblRewriteResults.Text = HttpUtility.HtmlEncode(inUri.AbsoluteUri);
                        }
                        else
                        {
                            // A TabId of -1 means no page matched; a higher ID whose page cannot
                            // be loaded is reported by its number.
                            if (urlAction.TabId > -1)
                            {
                                TabController tc = new TabController();
                                TabInfo ti = tc.GetTab(urlAction.TabId, urlAction.portalId, false);
                                if (ti != null)
                                {
                                    lblTabNameResults.Text = HttpUtility.HtmlEncode(ti.TabName);
                                }
                                else
                                {
                                    lblTabNameResults.Text = "TabId : " + urlAction.TabId.ToString() + " not found";
                                }
                            }
                            else
                            {
                                lblTabNameResults.Text = "No DNN Page Match";
                            }
                            lblRewriteResults.Text = HttpUtility.HtmlEncode(urlAction.RewritePath);
                            if (urlAction.CultureCode != "" && urlAction.CultureCode != null)
                            {
                                lblLanguageCultureResults.Text = HttpUtility.HtmlEncode(urlAction.CultureCode);
                            }
                            else
                            {
                                lblLanguageCultureResults.Text = "---";
                            }
                            Boolean doCopyLink = false;
                            string reason = "";
                            // Redirects show their target and reason, with underscores in the
                            // reason name turned into spaces, and enable the copy link. 404, 500
                            // and ignored requests show their status, and any other action is
                            // reported as 200 together with the action name.
                            switch (urlAction.Action)
                            {
                                case (UrlAction.ActionType.Redirect301):
                                    if (urlAction.Reason != UrlAction.RedirectReason.Not_Redirected)
                                    {
                                        reason = "<br/>Reason: " + urlAction.Reason.ToString().Replace("_", " ");
                                    }
                                    lblRedirectResults.Text = "301 - Permanent Redirect" + reason;
                                    if (urlAction.FinalUrl == null || urlAction.FinalUrl == "")
                                    {
                                        lblRedirectUrl.Text = "Null Url";
                                    }
                                    else
                                    {
                                        lblRedirectUrl.Text = HttpUtility.HtmlEncode(urlAction.FinalUrl);
                                    }
                                    doCopyLink = true;
                                    break;
                                case (UrlAction.ActionType.Redirect302):
                                case (UrlAction.ActionType.Redirect302Now):
                                    lblRedirectUrl.Text = HttpUtility.HtmlEncode(urlAction.FinalUrl);
                                    if (urlAction.Reason != UrlAction.RedirectReason.Not_Redirected)
                                    {
                                        reason = "<br/>Reason: " + urlAction.Reason.ToString().Replace("_", " ");
                                    }
                                    lblRedirectResults.Text = "302 - Redirect" + reason;
                                    doCopyLink = true;
                                    break;
                                case (UrlAction.ActionType.Output404):
                                    lblRedirectResults.Text = "404 - Not Found";
                                    break;
                                case (UrlAction.ActionType.Output500):
                                    lblRedirectResults.Text = "500 - Internal Server Error";
                                    break;
                                case (UrlAction.ActionType.IgnoreRequest):
                                    lblRedirectResults.Text = "Resource Request Ignored";
                                    break;
                                default:
                                    lblRedirectResults.Text = "200 - Request OK [" + urlAction.Action.ToString() + "]";
                                    break;
                            }

                            // The test messages, any cache rebuild request, the exception and the
                            // debug data and messages are joined into one HTML string, with each
                            // part HTML-encoded. An empty result shows "No Messages".
                            if (m != null)
                            {
                                foreach (string r in m)
                                {
                                    if (additionalMessages.Length > 0)
                                    {
                                        additionalMessages += "<br/>";
                                    }
                                    additionalMessages += HttpUtility.HtmlEncode(r);
                                }
                            }
                            if (doCopyLink)
                            {
                                copyLink.InnerText = GetResourceString(lrf, "CopyUrl.Text", "Test Rewrite on this Url");
                                copyLink.Visible = true;
                            }
                            else
                            {
                                copyLink.Visible = false;
                            }

                            if (urlAction.RebuildRequested)
                            {
                                if (additionalMessages.Length > 0)
                                {
                                    additionalMessages += "<br/>";
                                }
                                additionalMessages += "Page Cache Rebuild Triggered";
                            }
                            if (urlAction.Ex != null)
                            {
                                if (additionalMessages.Length > 0)
                                {
                                    additionalMessages += "<br/>";
                                }
                                additionalMessages += HttpUtility.HtmlEncode(urlAction.Ex.Message);
                                additionalMessages += "<div>" + HttpUtility.HtmlEncode(urlAction.Ex.StackTrace) + "</div>";
                            }
                            if (urlAction.DebugData != null && urlAction.DebugData != "")
                            {
                                additionalMessages += "<div>" + HttpUtility.HtmlEncode(urlAction.DebugData) + "</div>";
                            }
                            foreach (string s in urlAction.DebugMessages)
                            {
                                additionalMessages += "<div>" + HttpUtility.HtmlEncode(s) + "</div>";
                            }
                            if (additionalMessages.Length > 0)
                            {
                                lblRewriteMessage.Text = additionalMessages;
                            }
                            else
                            {
                                lblRewriteMessage.Text = "No Messages";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = HttpUtility.HtmlEncode(ex.Message);
                        if (ex.InnerException != null)
                        {
                            message += "<br/>" + HttpUtility.HtmlEncode(ex.InnerException.Message);
                        }
                        message += "<p style='font-size:8px'>" + HttpUtility.HtmlEncode(ex.StackTrace) + "</p>";
                        if (ex.InnerException != null)
                        {
                            message += "<p style='font-size:8px'>" + HttpUtility.HtmlEncode(ex.InnerException.StackTrace) + "</p>";
                        }
                        lblRewriteMessage.Text = message;
                        lblRewriteResults.Text = GetResourceString(lrf, "RewriteError.Text", "Error in Rewrite");
                    }
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(module, exc);
            }
            finally
            {
                TabSingleSelect ctlTestPages = (TabSingleSelect)GetControl(container, "ctlTestPages");
                if (ctlTestPages != null)
                {
                    ctlTestPages.ReshowTabsForPostback(module.ModulePath, module.LocalResourceFile);
                }
            }
        }

        private static string GetPhysicalPathForRequest(HttpRequest request, string testUrl, string scheme)
        {   // pretend request was for Default.aspx if it looks like it was going to be rewritten
            // else this will show as not being rewritten
            bool useDefaultPage = false;
            string physicalApplicationPath = request.PhysicalApplicationPath;
            if (testUrl.ToLower().Contains("/default.aspx"))
            {
                string testUrlvalue = testUrl.Replace(scheme, "").ToLower();
                PortalAliasController pc = new PortalAliasController();
                PortalAliasCollection pcol = pc.GetPortalAliases();
                foreach (string pckey in pcol.Keys)
                {
                    string alias = (pckey + "/Default.aspx").ToLower();
                    if (testUrlvalue.StartsWith(alias))
                    {
                        useDefaultPage = true;
                        break;
                    }
                }
            }
            if (useDefaultPage)
            {
                physicalApplicationPath = request.PhysicalApplicationPath + "Default.aspx";
            }
            return physicalApplicationPath;
        }


        #endregion

        #region SimpleOptions

        /// <summary>
        /// Removes a tab path from a ';'-terminated path list, in both its stored and its
        /// "//"-collapsed form. Example: "//Home;//About;" without "//Home" becomes "//About;".
        /// Only whole entries go: "/About/Home;" keeps its "/Home;". Null or empty lists are
        /// returned unchanged.
        /// </summary>
        private static string RemovePathFromSetting(TabInfo tab, string settingTabPathList)
        {
            string path = tab.TabPath + ";";
            string pathSlashFixed = path.Replace("//", "/");
            if (settingTabPathList != null && settingTabPathList.Length > 0)
            {
                // A list that lacks its final ';' gets one, so its last entry can match a pattern
                // that ends in ';'.
                if (!settingTabPathList.EndsWith(";"))
                {
                    settingTabPathList += ";";
                }
                // Regex.Escape makes every character of the path match literally, and the
                // lookbehind ties the match to the start of the list or to the position just after
                // a ';'.
                settingTabPathList = Regex.Replace(settingTabPathList, "(?<=^|;)" + Regex.Escape(path), "");
                settingTabPathList = Regex.Replace(settingTabPathList, "(?<=^|;)" + Regex.Escape(pathSlashFixed), "");
            }
            return settingTabPathList;
        }

        /// <summary>
        /// Adds a tab path to a ';'-terminated list in its collapsed form and returns the list.
        /// Null becomes "", so "" plus tab path "//Home" gives "/Home;". The path's stored form is
        /// taken out, and a path already present in collapsed form, as a whole entry, is not added
        /// twice.
        /// </summary>
        private static string AddPathToSetting(TabInfo tab, string settingTabPathList)
        {
            string path = tab.TabPath + ";";
            string pathSlashFixed = path.Replace("//", "/");
            if (settingTabPathList == null)
            {
                settingTabPathList = "";
            }
            if (settingTabPathList.Length > 0 && !settingTabPathList.EndsWith(";"))
            {
                settingTabPathList += ";";
            }
            if (settingTabPathList.Length > 0)
            {
                settingTabPathList = Regex.Replace(settingTabPathList, "(?<=^|;)" + Regex.Escape(path), "");
            }
            // The duplicate test uses the same whole-entry pattern. For a list "/About/Home;" and
            // the tab path "//Home", "/Home;" is not found at an entry start, so the result is
            // "/About/Home;/Home;".
            if (!Regex.IsMatch(settingTabPathList, "(?<=^|;)" + Regex.Escape(pathSlashFixed)))
            {
                settingTabPathList += pathSlashFixed;
            }
            return settingTabPathList;
        }

        /// <summary>
        /// Reads the simple options into settings. The space replacement is kept only while its
        /// check box is ticked and is otherwise cleared to "". Portal alias options are read only
        /// when the panel has optPortalAliasUsage; FindControl is used for that test, so the
        /// control may be absent.
        /// </summary>
        internal static void SimpleOptionsFromScreen(PortalModuleBase module, Panel containerControl, FriendlyUrlSettings settings)
        {
            CheckBox chkReplaceSpaces = (CheckBox)GetControl(containerControl, "chkReplaceSpaces");
            TextBox txtReplaceSpaceWith = (TextBox)GetControl(containerControl, "txtReplaceSpaceWith");
            if (chkReplaceSpaces.Checked)
            {
                settings.ReplaceSpaceWith = txtReplaceSpaceWith.Text;
            }
            else
            {
                settings.ReplaceSpaceWith = "";
            }
            TextBox txtReplaceCharWithChar = (TextBox)GetControl(containerControl, "txtReplaceCharWithChar");
            settings.ReplaceCharWithChar = txtReplaceCharWithChar.Text;

            RadioButtonList optPageExtensionUsage = (RadioButtonList)GetControl(containerControl, "optPageExtensionUsage");
            TextBox txtPageExtension = (TextBox)GetControl(containerControl, "txtPageExtension");
            PageExtensionFromScreen(optPageExtensionUsage, txtPageExtension, settings);
            CheckBox chkRedirectUnfriendly = (CheckBox)GetControl(containerControl, "chkRedirectUnfriendly");
            settings.RedirectUnfriendly = chkRedirectUnfriendly.Checked;
            if (containerControl.FindControl("optPortalAliasUsage") != null)
            {
                PortalAliasOptionsFromScreen(module, containerControl, settings);
            }

        }

        /// <summary>
        /// Shows the simple options. A non-empty ReplaceSpaceWith ticks its check box and fills its
        /// box. Each option that has a PropertySource control passes that control the settings'
        /// source value, the module images folder, the resource file and allowPortalSettings.
        /// ReplaceSpaceWith and ReplaceCharWithChar are read through .Length, so neither may be
        /// null.
        /// </summary>
        internal static void SimpleOptionsToScreen(PortalModuleBase module, Panel containerControl, FriendlyUrlSettings settings, bool allowPortalSettings)
        {
            CheckBox chkReplaceSpaces = (CheckBox)GetControl(containerControl, "chkReplaceSpaces");
            TextBox txtReplaceSpaceWith = (TextBox)GetControl(containerControl, "txtReplaceSpaceWith");
            if (settings.ReplaceSpaceWith.Length > 0)
            {
                chkReplaceSpaces.Checked = true;
                txtReplaceSpaceWith.Text = settings.ReplaceSpaceWith;
            }
            else
            {
                chkReplaceSpaces.Checked = false;
                txtReplaceSpaceWith.Text = "";
            }

            TextBox txtReplaceCharWithChar = (TextBox)GetControl(containerControl, "txtReplaceCharWithChar");
            if (settings.ReplaceCharWithChar.Length > 0)
            {
                txtReplaceCharWithChar.Text = settings.ReplaceCharWithChar;
            }
            else
            {
                txtReplaceCharWithChar.Text = "";
            }
            string lrf = module.LocalResourceFile;
            string imagesFolder = module.ModulePath + "/images/";
            RadioButtonList optPageExtensionUsage = (RadioButtonList)GetControl(containerControl, "optPageExtensionUsage");
            TextBox txtPageExtension = (TextBox)GetControl(containerControl, "txtPageExtension");
            PageExtensionToScreen(module, settings, optPageExtensionUsage, txtPageExtension);
            PropertySource ctlPageExtensionUsage = (PropertySource)GetControl(containerControl, "ctlPageExtensionUsage");
            ctlPageExtensionUsage.SetValue(settings.PageExtensionUsageSource, imagesFolder, lrf, allowPortalSettings);

            CheckBox chkRedirectUnfriendly = (CheckBox)GetControl(containerControl, "chkRedirectUnfriendly");
            chkRedirectUnfriendly.Checked = settings.RedirectUnfriendly;
            PropertySource ctlRedirectUnfriendly = (PropertySource)GetControl(containerControl, "ctlRedirectUnfriendly");
            ctlRedirectUnfriendly.SetValue(settings.RedirectUnfriendlySource, imagesFolder, lrf, allowPortalSettings);
            if (containerControl.FindControl("optPortalAliasUsage") != null)
            {
                PortalAliasOptionsToScreen(module, containerControl, settings);
            }
        }

        /// <summary>
        /// Maps the selected extension usage onto settings, and Never also clears the extension
        /// text. A selection other than Always, Never or PageOnly, or a null settings object,
        /// changes nothing.
        /// </summary>
        private static void PageExtensionFromScreen(System.Web.UI.WebControls.RadioButtonList optPageExtensionUsage, System.Web.UI.WebControls.TextBox txtPageExtension, FriendlyUrlSettings settings)
        {
            if (settings != null)
            {
                switch (optPageExtensionUsage.SelectedValue)
                {
                    case "Always":
                        settings.PageExtensionUsageValue = PageExtensionUsageTypes.AlwaysUse;
                        settings.PageExtension = txtPageExtension.Text;
                        break;
                    case "Never":
                        settings.PageExtensionUsageValue = PageExtensionUsageTypes.Never;
                        settings.PageExtension = "";
                        break;
                    case "PageOnly":
                        settings.PageExtensionUsageValue = PageExtensionUsageTypes.PageOnly;
                        settings.PageExtension = txtPageExtension.Text;
                        break;
                }
            }
        }

        /// <summary>
        /// Localizes the three usage options from "PageExtensionUsage.&lt;value&gt;" keys and
        /// selects the option that matches the settings. The extension box is disabled and emptied
        /// for Never, and enabled and filled from settings for the other two.
        /// </summary>
        private static void PageExtensionToScreen(PortalModuleBase module, FriendlyUrlSettings settings,
            System.Web.UI.WebControls.RadioButtonList optPageExtensionUsage,
            System.Web.UI.WebControls.TextBox txtPageExtension)
        {
            if (settings != null)
            {
                foreach (ListItem li in optPageExtensionUsage.Items)
                {
                    li.Text = GetResourceString(module.LocalResourceFile, "PageExtensionUsage." + li.Value, li.Text);
                }

                switch (settings.PageExtensionUsageValue)
                {
                    case PageExtensionUsageTypes.AlwaysUse:
                        optPageExtensionUsage.SelectedValue = "Always";
                        txtPageExtension.Enabled = true;
                        txtPageExtension.Text = settings.PageExtension;
                        break;
                    case PageExtensionUsageTypes.Never:
                        optPageExtensionUsage.SelectedValue = "Never";
                        txtPageExtension.Enabled = false;
                        txtPageExtension.Text = "";
                        break;
                    case PageExtensionUsageTypes.PageOnly:
                        optPageExtensionUsage.SelectedValue = "PageOnly";
                        txtPageExtension.Enabled = true;
                        txtPageExtension.Text = settings.PageExtension;
                        break;
                }
            }
        }

        /// <summary>
        /// Shows how the portal's aliases are restricted. The usage option follows the number of
        /// aliases chosen for this portal: none, or no collection, selects Any; one selects One;
        /// more selects Culture. Each portal alias, lowercased, becomes a row string from
        /// BuildPortalAliasItemData that records whether it is chosen, plus its culture, browser
        /// type and skin. PortalAliasToScreen later parses that string for each repeater row.
        /// </summary>
        private static void PortalAliasOptionsToScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings _settings)
        {
            RadioButtonList optPortalAliasUsage = (RadioButtonList)GetControl(container, "optPortalAliasUsage");
            foreach (ListItem li in optPortalAliasUsage.Items)
            {
                li.Text = GetResourceString(module.LocalResourceFile, "PortalAliasUsage." + li.Value, li.Text);
            }

            List<string> oneAlias = new List<string>();
            if (_settings.ChosenPortalAliases == null)
            {
                optPortalAliasUsage.SelectedValue = "Any";
            }
            else
            {
                oneAlias = _settings.ChosenPortalAliases.GetAliasesForPortalId(module.PortalId);
                if (oneAlias.Count > 1)
                {
                    optPortalAliasUsage.SelectedValue = "Culture";
                }
                else if (oneAlias.Count == 0)
                {
                    optPortalAliasUsage.SelectedValue = "Any";
                }
                else // == 1
                {
                    optPortalAliasUsage.SelectedValue = "One";
                }
            }
            PortalAliasController pac = new PortalAliasController();
            ArrayList alist = pac.GetPortalAliasArrayByPortalID(module.PortalId);
            List<string> aliases = new List<string>();
            foreach (PortalAliasInfo pai in alist)
            {
                string alias = pai.HTTPAlias.ToLower();
                // Each alias is lowercased before it is looked up among the chosen aliases and in
                // the alias settings.
                bool aliasIsChosen = oneAlias.Contains(alias);
                string cultureCode = "";
                UrlAction.BrowserTypes bType = UrlAction.BrowserTypes.Normal;
                string skinSrc = "";
                if (_settings.ChosenPortalAliases != null)
                {
                    _settings.ChosenPortalAliases.GetAliasSettingsByPortalIdAndAlias(module.PortalId, alias, out cultureCode, out bType, out skinSrc);
                }
                aliases.Add(BuildPortalAliasItemData(alias, aliasIsChosen, cultureCode, bType, skinSrc));
            }

            Repeater rptPortalAliases = (Repeater)GetControl(container, "rptPortalAliases");
            rptPortalAliases.DataSource = aliases;
            rptPortalAliases.DataBind();
        }

        /// <summary>
        /// Rebuilds the chosen alias list from the screen. Any clears the list. One keeps only the
        /// first row whose radio button is checked or whose client ID equals the value of
        /// hdnSelectedAlias. Culture keeps every ticked row with its culture, browser type and
        /// skin. Any other selection leaves the list as it was.
        /// </summary>
        private static void PortalAliasOptionsFromScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings settings)
        {
            RadioButtonList optPortalAliasUsage = (RadioButtonList)GetControl(container, "optPortalAliasUsage");
            string selectedValue = optPortalAliasUsage.SelectedValue;
            Repeater rptPortalAliases = (Repeater)GetControl(container, "rptPortalAliases");
            switch (selectedValue)
            {
                case "Any":
                    {
                        if (settings.ChosenPortalAliases != null)
                        {
                            settings.ChosenPortalAliases.Clear();
                        }
                        break;
                    }
                case "One":
                    {


                        HiddenField hdnSelectedAlias = (HiddenField)GetControl(container, "hdnSelectedAlias");
                        string selAlias = "";
                        if (hdnSelectedAlias != null)
                        {
                            selAlias = hdnSelectedAlias.Value;
                        }
                        // A missing list is set up through ChosenPortalAliasesInit, and an
                        // existing one is emptied, so the screen replaces the stored choice
                        // instead of merging with it.
                        if (settings.ChosenPortalAliases == null)
                        {
                            settings.ChosenPortalAliasesInit(settings);
                        }
                        else
                        {
                            settings.ChosenPortalAliases.Clear();
                        }
                        foreach (RepeaterItem item in rptPortalAliases.Items)
                        {
                            RadioButton optUseAlias = (RadioButton)item.FindControl("optUseAlias");
                            DropDownList ddlBrowserType = (DropDownList)item.FindControl("ddlBrowserType");
                            if (optUseAlias.Checked || optUseAlias.ClientID == selAlias)
                            {
                                UrlAction.BrowserTypes bt = UrlAction.FromString(ddlBrowserType.SelectedValue);
                                Label lblAlias = (Label)item.FindControl("lblAlias");
                                // One-alias mode stores only the alias and its browser type, with
                                // empty culture and skin.
                                ChosenPortalAlias cpa = new ChosenPortalAlias(module.PortalId, lblAlias.Text, "", bt, "");
                                settings.ChosenPortalAliases.Add(cpa);
                                break;
                            }
                        }
                        break;
                    }
                case "Culture":
                    {
                        if (settings.ChosenPortalAliases == null)
                        {
                            settings.ChosenPortalAliasesInit(settings);
                        }
                        else
                        {
                            settings.ChosenPortalAliases.Clear();
                        }
                        foreach (RepeaterItem item in rptPortalAliases.Items)
                        {
                            CheckBox chkUseAlias = (CheckBox)item.FindControl("chkUseAlias");
                            DropDownList ddlBrowserType = (DropDownList)item.FindControl("ddlBrowserType");
                            DropDownList ddlSkins = (DropDownList)item.FindControl("ddlSkins");
                            string skinSrc = ddlSkins.SelectedValue;
                            if (chkUseAlias.Checked)
                            {
                                UrlAction.BrowserTypes bt = UrlAction.FromString(ddlBrowserType.SelectedValue);
                                Label lblAlias = (Label)item.FindControl("lblAlias");
                                if (skinSrc == "default")
                                {
                                    skinSrc = "";
                                }
                                DropDownList ddlCultureCode = (DropDownList)item.FindControl("ddlCultureCode");
                                ChosenPortalAlias cpa = new ChosenPortalAlias(module.PortalId, lblAlias.Text, ddlCultureCode.SelectedValue, bt, skinSrc);
                                settings.ChosenPortalAliases.Add(cpa);
                            }   
                        }
                        break;
                    }
            }

        }

        /// <summary>
        /// Fills one alias row from its packed data string. The single chosen flag sets both the
        /// check box used by Culture mode and the radio button used by One mode, and the browser
        /// type, culture and skin lists are bound and preselected. The skin list stays at index 0,
        /// the inserted default entry, unless the row names a specific skin. Header rows get
        /// localized column titles instead.
        /// </summary>
        internal static void PortalAliasToScreen(PortalModuleBase module, Panel containerControl, RepeaterItem item, FriendlyUrlSettings settings)
        {
            if (item.ItemType == ListItemType.AlternatingItem || item.ItemType == ListItemType.Item)
            {
                Label lblAlias = (Label)item.FindControl("lblAlias");
                RadioButtonList optPortalAliasUsage = (RadioButtonList)GetControl(containerControl, "optPortalAliasUsage");
                CheckBox chkUseAlias = (CheckBox)item.FindControl("chkUseAlias");
                DropDownList ddlCultureCode = (DropDownList)item.FindControl("ddlCultureCode");
                RadioButton optUseAlias = (RadioButton)item.FindControl("optUseAlias");
                DropDownList ddlBrowserType = (DropDownList)item.FindControl("ddlBrowserType");
                DropDownList ddlSkins = (DropDownList)item.FindControl("ddlSkins");

                string aliasData = (string)item.DataItem;
                string alias;
                bool isSpecified;
                string cultureCode;
                UrlAction.BrowserTypes bType;
                string skinSrc;
                GetPortalAliasItemData(aliasData, out alias, out isSpecified, out cultureCode, out bType, out skinSrc);
                chkUseAlias.Checked = isSpecified;
                optUseAlias.Checked = isSpecified;
                BindBrowserTypes(module.LocalResourceFile, ddlBrowserType, bType);
                BindCultureCodeList(ddlCultureCode, cultureCode);
                HttpRequest request = HttpContext.Current.Request;
                BindSkinList(module.LocalResourceFile, request, module.PortalSettings, ddlSkins, module.PortalId);

                ddlSkins.SelectedIndex = 0;
                if (skinSrc != "" && skinSrc != "default")
                {
                    // Setting SelectedValue to a source that is not in the bound list raises an
                    // ArgumentOutOfRangeException.
                    ddlSkins.SelectedValue = skinSrc;
                }
                lblAlias.Text = alias;
            }
            if (item.ItemType == ListItemType.Header)
            {
                Label lblAliasHdr = (Label)item.FindControl("lblAliasHdr");
                Label lblAliasCheckHdr = (Label)item.FindControl("lblAliasCheckHdr");
                Label lblAliasOptHdr = (Label)item.FindControl("lblAliasOptHdr");
                Label lblCultureCodeHdr = (Label)item.FindControl("lblCultureCodeHdr");
                Label lblBrowserTypeHdr = (Label)item.FindControl("lblBrowserTypeHdr");
                Label lblSkinHdr = (Label)item.FindControl("lblSkin");
                lblAliasCheckHdr.Text = GetResourceString(module.LocalResourceFile, "AliasCheck.Text", "Use Alias");
                lblAliasOptHdr.Text = GetResourceString(module.LocalResourceFile, "AliasOption.Text", "Primary Alias");
                lblAliasHdr.Text = GetResourceString(module.LocalResourceFile, "Alias.Text", "Portal Alias");
                lblCultureCodeHdr.Text = GetResourceString(module.LocalResourceFile, "AliasCultureCode.Text", "Specific Language/Culture");
                lblBrowserTypeHdr.Text = GetResourceString(module.LocalResourceFile, "AliasBrowserType.Text", "Specific Browser Type");
                lblSkinHdr.Text = GetResourceString(module.LocalResourceFile, "AliasSkin.Text", "Specific Skin");
            }
        }

        /// <summary>
        /// Packs one alias row as alias;chosen;culture;browser;skin, for example
        /// "example.com;True;en-US;Normal;" when no skin is set. GetPortalAliasItemData reads the
        /// fields in the same order.
        /// </summary>
        private static string BuildPortalAliasItemData(string alias, bool isSpecified, string cultureCode, UrlAction.BrowserTypes browserType, string skin)
        {
            return alias + ";" + isSpecified.ToString() + ";" + cultureCode + ";" + browserType.ToString() + ";" + skin;
        }

        /// <summary>
        /// Unpacks a row string built by BuildPortalAliasItemData. Missing trailing fields keep
        /// their defaults: not chosen, empty culture, Normal browser and empty skin, so
        /// "example.com" alone yields only the alias. A chosen flag that is neither "True" nor
        /// "False" parses as false.
        /// </summary>
        private static void GetPortalAliasItemData(string data, out string alias, out bool isSpecified, out string cultureCode, out UrlAction.BrowserTypes browserType, out string skin)
        {
            string[] separated = data.Split(';');
            isSpecified = false; alias = ""; cultureCode = ""; browserType = UrlAction.BrowserTypes.Normal; skin = "";
            int ub = separated.GetUpperBound(0);
            if (ub >= 0)
            {
                alias = separated[0];
            }
            if (ub >= 1)
            {
                Boolean.TryParse(separated[1], out isSpecified);
            }
            if (ub >= 2)
            {
                cultureCode = separated[2];
            }
            if (ub >= 3)
            {
                browserType = UrlAction.FromString(separated[3]);
            }
            if (ub >= 4)
            {
                skin = separated[4];
            }
        }
        /// <summary>
        /// Refills the list with the enabled locales, using the locale name as the text and its
        /// code as the value. The locale whose code matches selectedCode, ignoring case, is
        /// selected; a null or unmatched code selects nothing.
        /// </summary>
        internal static void BindCultureCodeList(ListControl list, string selectedCode)
        {
            LocaleCollection locales = DotNetNuke.Services.Localization.Localization.GetEnabledLocales();
            list.Items.Clear();
            foreach (DotNetNuke.Services.Localization.Locale l in locales.AllValues)
            {
                ListItem li = new ListItem(l.Text, l.Code);
                if (String.Compare(l.Code, selectedCode, true) == 0)
                {
                    li.Selected = true;
                }
                list.Items.Add(li);
            }
        }

        /// <summary>
        /// Lists every value of BrowserTypes, with the text from "&lt;name&gt;.Text" resources and
        /// the name as the value, and selects the given type.
        /// </summary>
        private static void BindBrowserTypes(string lrf, ListControl list, UrlAction.BrowserTypes browserType)
        {
            list.Items.Clear();
            foreach (UrlAction.BrowserTypes bt in Enum.GetValues(typeof(UrlAction.BrowserTypes)))
            {
                string text = GetResourceString(lrf, bt.ToString() + ".Text", bt.ToString());
                ListItem li = new ListItem(text, bt.ToString());
                if (bt == browserType)
                {
                    li.Selected = true;
                }
                list.Items.Add(li);
            }
        }

        /// <summary>
        /// Binds the skin list with all host and portal skins and puts a "default" entry first.
        /// PortalAliasToScreen selects that entry by index 0, and PortalAliasOptionsFromScreen
        /// stores it as an empty skin.
        /// </summary>
        internal static void BindSkinList(string lrf, HttpRequest request, PortalSettings ps, DropDownList ddlSkins, int portalId)
        {
            ddlSkins.Items.Clear();
            List<KeyValuePair<string, string>> skins = GetSkins(ps, "Skins", true, true);
            skins.Insert(0, new KeyValuePair<string, string>(GetResourceString(lrf, "DefaultSkin.Text", "[Uses Default Skin]"), "default"));
            ddlSkins.DataSource = skins;
            ddlSkins.DataTextField = "Key";
            ddlSkins.DataValueField = "Value";
            ddlSkins.DataBind();
        }

        public static List<KeyValuePair<string, string>> GetSkins(PortalSettings ps, string skinRoot, bool portal, bool host)
        {
            string dir = null;
            string folderName = null;
            string skinSrc = null;
            HttpRequest request = HttpContext.Current.Request;
            List<KeyValuePair<string, string>> skins = new List<KeyValuePair<string, string>>();

            //Get host skins only when them wants them
            if (host)
            {
                folderName = "";
                // Host skins are always read from the host path's "Skins" folder; skinRoot only
                // sets the folder name written into their sources.
                dir = request.MapPath(Globals.HostPath + "Skins");
                string DefaultFolder = "_default";

                if (Directory.Exists(dir))
                {
                    foreach (string s in Directory.GetDirectories(dir))
                    {

                        folderName = s;
                        if (!folderName.EndsWith(DefaultFolder))
                        {
                            foreach (string f in Directory.GetFiles(folderName, "*.ascx"))
                            {

                                skinSrc = f;
                                // folderName is cut to its last path segment inside the file loop.
                                // On later files it has no backslash left, so LastIndexOf returns
                                // -1 and the name stays the same.
                                folderName = folderName.Substring((folderName.LastIndexOf("\\") + 1));

                                string key = FormatSkinName(folderName, Path.GetFileNameWithoutExtension(skinSrc));
                                string skinfile = "[G]" + skinRoot + "/" + folderName + "/" + Path.GetFileNameWithoutExtension(skinSrc);
                                skins.Add(new KeyValuePair<string, string>(key, skinfile));
                            }
                        }
                    }
                }
            }

            if (portal)
            {
                folderName = "";

                dir = request.MapPath(ps.HomeDirectory + skinRoot);
                if (Directory.Exists(dir))
                {
                    foreach (string s in Directory.GetDirectories(dir))
                    {

                        folderName = s;
                        foreach (string f in Directory.GetFiles(folderName, "*.ascx"))
                        {

                            skinSrc = f;
                            folderName = folderName.Substring((folderName.LastIndexOf("\\") + 1));

                            string key = FormatSkinName(folderName, Path.GetFileNameWithoutExtension(skinSrc));
                            string skinfile = "[L]" + skinRoot + "/" + folderName + "/" + Path.GetFileNameWithoutExtension(skinSrc);
                            skins.Add(new KeyValuePair<string, string>(key, skinfile));
                        }
                    }
                }
            }
            return skins;
        }

        /// <summary>
        /// Makes a display name. Files in a "_default" folder show only their file name, files
        /// named skin, container or default show only their folder, and all others show "folder -
        /// file". Both checks ignore case.
        /// </summary>
        private static string FormatSkinName(string strSkinFolder, string strSkinFile)
        {
            if (strSkinFolder.ToLower() == "_default")
            {
                return strSkinFile;
            }
            else
            {
                switch (strSkinFile.ToLower())
                {
                    case "skin":
                    case "container":
                    case "default":
                        return strSkinFolder;
                    default:
                        return strSkinFolder + " - " + strSkinFile;
                }
            }
        }


        #endregion

        #region Error404Options

        /// <summary>
        /// Localizes the deleted-page options from "&lt;value&gt;.Text" keys. Unless labelsOnly is
        /// set, it selects the option named by DeletedTabHandlingValue, so that enum name must
        /// match one of the list's item values.
        /// </summary>
        internal static void DeletedTabHandlingToScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings _settings, Boolean labelsOnly)
        {
            String lrf = module.LocalResourceFile;
            RadioButtonList optDeletedTabHandling = (RadioButtonList)GetControl(container, "optDeletedTabHandling");
            foreach (ListItem li in optDeletedTabHandling.Items)
            {
                li.Text = GetResourceString(lrf, li.Value + ".Text", li.Value);
            }
            if (!labelsOnly)
            {
                optDeletedTabHandling.SelectedValue = _settings.DeletedTabHandlingValue.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the 404 and 500 option lists on each call, so their items come only from here.
        /// The 404 choice follows the settings: a page above 0 with a URL selects the regex option,
        /// a page alone the page option, a URL alone the URL option, and neither the first, default
        /// item. For 500, a page takes precedence over a URL. Values are loaded only when
        /// labelsOnly is false; otherwise both page pickers are just redisplayed.
        /// </summary>
        internal static void Error404OptionsToScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings settings, Boolean labelsOnly)
        {
            DeletedTabHandlingToScreen(module, container, settings, labelsOnly);
            string lrf = module.LocalResourceFile;
            string imagesFolder = module.ModulePath;
            RadioButtonList opt404Handling = (RadioButtonList)container.FindControl("opt404Handling");
            opt404Handling.Items.Clear();
            opt404Handling.Items.Add(new ListItem(GetResourceString(lrf, "404None.Text", "Use Default ASP.NET 404 Handling"), "None"));
            opt404Handling.Items.Add(new ListItem(GetResourceString(lrf, "404Tab.Text", "Show DotNetNuke Tab for 404 Page"), "404Tab"));
            opt404Handling.Items.Add(new ListItem(GetResourceString(lrf, "404Url.Text", "Show Specified Url for 404 Page"), "404Url"));
            opt404Handling.Items.Add(new ListItem(GetResourceString(lrf, "404UrlRegex.Text", "Show DotNetNuke Tab for 404 Pages, and show custom Url by matching Regex"), "404UrlRegex"));
            if (settings.TabId404 > 0)
            {
                if (settings.Url404 != "" && settings.Url404 != null)
                {
                    opt404Handling.SelectedValue = "404UrlRegex";
                }
                else
                {
                    opt404Handling.SelectedValue = "404Tab";
                }
            }
            else
            {
                if (settings.Url404 != "" && settings.Url404 != null)
                {
                    opt404Handling.SelectedValue = "404Url";
                }
                else
                {
                    opt404Handling.SelectedIndex = 0;
                }
            }

            RadioButtonList opt500Handling = (RadioButtonList)container.FindControl("opt500Handling");
            opt500Handling.Items.Clear();
            opt500Handling.Items.Add(new ListItem(GetResourceString(lrf, "500None.Text", "Use Default ASP.NET 500 Handling"), "None"));
            opt500Handling.Items.Add(new ListItem(GetResourceString(lrf, "500Tab.Text", "Show DotNetNuke Tab for 500 Page"), "500Tab"));
            opt500Handling.Items.Add(new ListItem(GetResourceString(lrf, "500Url.Text", "Show Specified Url for 500 Page"), "500Url"));
            if (settings.TabId500 > 0)
            {
                opt500Handling.SelectedValue = "500Tab";
            }
            else
            {
                if (settings.Url500 != "" && settings.Url500 != null)
                {
                    opt500Handling.SelectedValue = "500Url";
                }
                else
                {
                    opt500Handling.SelectedIndex = 0;
                }
            }

            TabSingleSelect ctl404Tab = (TabSingleSelect)container.FindControl("ctl404Tab");
            TabSingleSelect ctl500Tab = (TabSingleSelect)container.FindControl("ctl500Tab");
            if (!labelsOnly)
            {
                CheckBox chkLog404s = (CheckBox)GetControl(container, "chkLog404s");
                chkLog404s.Checked = settings.Log404s;
                ctl404Tab.TabsToScreen(module.PortalId, imagesFolder, lrf, settings.TabId404, settings.PageListSize, false, false, false, false, 1, true);
                TextBox txtMax404LogSize = (TextBox)GetControl(container, "txtMax404LogSize");
                txtMax404LogSize.Text = settings.Max404LogSize.ToString();
                TextBox txt404Regex = (TextBox)GetControl(container, "txt404Regex");
                txt404Regex.Text = settings.Regex404;
                TextBox txt404Url = (TextBox)GetControl(container, "txt404Url");
                txt404Url.Text = settings.Url404;
                ctl500Tab.TabsToScreen(module.PortalId, imagesFolder, lrf, settings.TabId500, settings.PageListSize, false, false, false, false, 1, true);
                TextBox txt500Url = (TextBox)GetControl(container, "txt500Url");
                txt500Url.Text = settings.Url500;
            }
            else
            {
                ctl404Tab.ReshowTabsForPostback(imagesFolder, lrf);
                ctl500Tab.ReshowTabsForPostback(imagesFolder, lrf);
            }

        }

        /// <summary>
        /// Only the two known option values change the settings; any other selection keeps the
        /// stored handling.
        /// </summary>
        internal static void DeletedTabHandlingFromScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings _settings)
        {
            RadioButtonList optDeletedTabHandling = (RadioButtonList)GetControl(container, "optDeletedTabHandling");
            switch (optDeletedTabHandling.SelectedValue)
            {
                case "Do301RedirectToPortalHome":
                    {
                        _settings.DeletedTabHandlingValue = DeletedTabHandlingTypes.Do301RedirectToPortalHome;
                        break;
                    }
                case "Do404Error":
                    {
                        _settings.DeletedTabHandlingValue = DeletedTabHandlingTypes.Do404Error;
                        break;
                    }
            }

        }

        /// <summary>
        /// Writes the 404 and 500 choices, with each option setting all related fields and clearing
        /// those it does not use. The page option stores the picked tab and clears the URL and
        /// regex. The URL option stores only the URL, with page -1. The regex option keeps all
        /// three, and None clears everything. 500 handling follows the same pattern without a
        /// regex.
        /// </summary>
        internal static void Error404OptionsFromScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings _settings)
        {
            DeletedTabHandlingFromScreen(module, container, _settings);

            RadioButtonList opt404Handling = (RadioButtonList)container.FindControl("opt404Handling");
            RadioButtonList opt500Handling = (RadioButtonList)container.FindControl("opt500Handling");

            CheckBox chkLog404s = (CheckBox)GetControl(container, "chkLog404s");
            TextBox txtMax404LogSize = (TextBox)GetControl(container, "txtMax404LogSize");
            TextBox txt404Regex = (TextBox)GetControl(container, "txt404Regex");
            TextBox txt404Url = (TextBox)GetControl(container, "txt404Url");
            TextBox txt500Url = (TextBox)GetControl(container, "txt500Url");
            TabSingleSelect ctl404Tab = (TabSingleSelect)container.FindControl("ctl404Tab");
            TabSingleSelect ctl500Tab = (TabSingleSelect)container.FindControl("ctl500Tab");

            switch (opt404Handling.SelectedValue)
            {
                case "404Tab":
                    {
                        _settings.TabId404 = ctl404Tab.TabId;
                        _settings.Url404 = "";
                        _settings.Regex404 = "";
                        break;
                    }
                case "404Url":
                    {
                        _settings.TabId404 = -1;
                        _settings.Url404 = txt404Url.Text;
                        _settings.Regex404 = "";
                        break;
                    }
                case "404UrlRegex":
                    {
                        _settings.TabId404 = ctl404Tab.TabId;
                        _settings.Url404 = txt404Url.Text;
                        _settings.Regex404 = txt404Regex.Text;
                        break;
                    }
                default:
                    {
                        _settings.TabId404 = -1;
                        _settings.Url404 = "";
                        _settings.Regex404 = "";
                        break;
                    }
            }

            switch (opt500Handling.SelectedValue)
            {
                case "500Tab":
                    {
                        _settings.TabId500 = ctl500Tab.TabId;
                        _settings.Url500 = "";
                        break;
                    }
                case "500Url":
                    {
                        _settings.TabId500 = -1;
                        _settings.Url500 = txt500Url.Text;
                        break;
                    }
                default:
                    {
                        _settings.TabId500 = -1;
                        _settings.Url500 = "";
                        break;
                    }
            }

            _settings.Log404s = chkLog404s.Checked;
            // A parsed log size is stored only when it lies between 1 and 999999, so "0" or
            // "1000000" leaves the existing maximum unchanged.
            int size404 = -1;
            if (Int32.TryParse(txtMax404LogSize.Text, out size404))
            {
                if (size404 < 1 || size404 > 999999)
                {
                    size404 = -1;
                }
            }
            if (size404 > -1)
            {
                _settings.Max404LogSize = size404;
            }
        }

        #endregion

        #region Regex Settings

        /// <summary>
        /// Copies the ten regex settings into their text boxes as stored, and passes each one's
        /// source value to its PropertySource control.
        /// </summary>
        internal static void RegexSettingsToScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings _settings, Boolean allowPortalSettings)
        {
            TextBox txtIgnoreRegex = (TextBox)GetControl(container, "txtIgnoreRegex");
            TextBox txtDoNotRewriteRegex = (TextBox)GetControl(container, "txtDoNotRewriteRegex");
            TextBox txtUseSiteUrlsRegex = (TextBox)GetControl(container, "txtUseSiteUrlsRegex");
            TextBox txtDoNotRedirectRegex = (TextBox)GetControl(container, "txtDoNotRedirectRegex");
            TextBox txtDoNotRedirectSecureRegex = (TextBox)GetControl(container, "txtDoNotRedirectSecureRegex");
            TextBox txtForceLowerCaseRegex = (TextBox)GetControl(container, "txtForceLowerCaseRegex");
            TextBox txtNoFriendlyUrlRegex = (TextBox)GetControl(container, "txtNoFriendlyUrlRegex");
            TextBox txtDoNotIncludeInPathRegex = (TextBox)GetControl(container, "txtDoNotIncludeInPathRegex");
            TextBox txtTriggerDictionaryRebuildRegex = (TextBox)GetControl(container, "txtTriggerDictionaryRebuildRegex");
            TextBox txtMobileBrowsersRegex = (TextBox)GetControl(container, "txtMobileBrowsersRegex");
            txtIgnoreRegex.Text = _settings.IgnoreRegex;
            txtDoNotRewriteRegex.Text = _settings.DoNotRewriteRegex;
            txtUseSiteUrlsRegex.Text = _settings.UseSiteUrlsRegex;
            txtDoNotRedirectRegex.Text = _settings.DoNotRedirectRegex;
            txtDoNotRedirectSecureRegex.Text = _settings.DoNotRedirectSecureRegex;
            txtForceLowerCaseRegex.Text = _settings.ForceLowerCaseRegex;
            txtNoFriendlyUrlRegex.Text = _settings.NoFriendlyUrlRegex;
            txtDoNotIncludeInPathRegex.Text = _settings.DoNotIncludeInPathRegex;
            txtTriggerDictionaryRebuildRegex.Text = _settings.TriggerDictionaryRebuildRegex;
            txtMobileBrowsersRegex.Text = _settings.MobileBrowsersRegex;
            string lrf = module.LocalResourceFile;
            string imagesFolder = module.ModulePath + "/images/";

            PropertySource ctlIgnoreRegex = (PropertySource)GetControl(container, "ctlIgnoreRegex");
            ctlIgnoreRegex.SetValue(_settings.IgnoreRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlDoNotRewriteRegex = (PropertySource)GetControl(container, "ctlDoNotRewriteRegex");
            ctlDoNotRewriteRegex.SetValue(_settings.DoNotRewriteRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlUseSiteUrlsRegex = (PropertySource)GetControl(container, "ctlUseSiteUrlsRegex");
            ctlUseSiteUrlsRegex.SetValue(_settings.UseSiteUrlsRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlDoNotRedirectRegex = (PropertySource)GetControl(container, "ctlDoNotRedirectRegex");
            ctlDoNotRedirectRegex.SetValue(_settings.DoNotRedirectRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlDoNotRedirectSecureRegex = (PropertySource)GetControl(container, "ctlDoNotRedirectSecureRegex");
            ctlDoNotRedirectSecureRegex.SetValue(_settings.DoNotRedirectSecureRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlForceLowerCaseRegex = (PropertySource)GetControl(container, "ctlForceLowerCaseRegex");
            ctlForceLowerCaseRegex.SetValue(_settings.ForceLowerCaseRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlNoFriendlyUrlRegex = (PropertySource)GetControl(container, "ctlNoFriendlyUrlRegex");
            ctlNoFriendlyUrlRegex.SetValue(_settings.NoFriendlyUrlRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlDoNotIncludeInPathRegex = (PropertySource)GetControl(container, "ctlDoNotIncludeInPathRegex");
            ctlDoNotIncludeInPathRegex.SetValue(_settings.DoNotIncludeInPathRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlTriggerDictionaryRebuildRegex = (PropertySource)GetControl(container, "ctlTriggerDictionaryRebuildRegex");
            ctlTriggerDictionaryRebuildRegex.SetValue(_settings.TriggerDictionaryRebuildRegexSource, imagesFolder, lrf, allowPortalSettings);
            PropertySource ctlMobileBrowsersRegex = (PropertySource)GetControl(container, "ctlMobileBrowsersRegex");
            ctlMobileBrowsersRegex.SetValue(_settings.MobileBrowsersRegexSource, imagesFolder, lrf, allowPortalSettings);
        }

        /// <summary>
        /// Copies the ten regex boxes back into settings exactly as typed; no pattern is tested for
        /// validity here.
        /// </summary>
        internal static void RegexSettingsFromScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings _settings)
        {
            TextBox txtIgnoreRegex = (TextBox)GetControl(container, "txtIgnoreRegex");
            TextBox txtDoNotRewriteRegex = (TextBox)GetControl(container, "txtDoNotRewriteRegex");
            TextBox txtUseSiteUrlsRegex = (TextBox)GetControl(container, "txtUseSiteUrlsRegex");
            TextBox txtDoNotRedirectRegex = (TextBox)GetControl(container, "txtDoNotRedirectRegex");
            TextBox txtDoNotRedirectSecureRegex = (TextBox)GetControl(container, "txtDoNotRedirectSecureRegex");
            TextBox txtForceLowerCaseRegex = (TextBox)GetControl(container, "txtForceLowerCaseRegex");
            TextBox txtNoFriendlyUrlRegex = (TextBox)GetControl(container, "txtNoFriendlyUrlRegex");
            TextBox txtDoNotIncludeInPathRegex = (TextBox)GetControl(container, "txtDoNotIncludeInPathRegex");
            TextBox txtTriggerDictionaryRebuildRegex = (TextBox)GetControl(container, "txtTriggerDictionaryRebuildRegex");
            TextBox txtMobileBrowsersRegex = (TextBox)GetControl(container, "txtMobileBrowsersRegex");
            _settings.IgnoreRegex = txtIgnoreRegex.Text;
            _settings.DoNotRewriteRegex = txtDoNotRewriteRegex.Text;
            _settings.UseSiteUrlsRegex = txtUseSiteUrlsRegex.Text;
            _settings.DoNotRedirectRegex = txtDoNotRedirectRegex.Text;
            _settings.DoNotRedirectSecureRegex = txtDoNotRedirectSecureRegex.Text;
            _settings.ForceLowerCaseRegex = txtForceLowerCaseRegex.Text;
            _settings.NoFriendlyUrlRegex = txtNoFriendlyUrlRegex.Text;
            _settings.DoNotIncludeInPathRegex = txtDoNotIncludeInPathRegex.Text;
            _settings.TriggerDictionaryRebuildRegex = txtTriggerDictionaryRebuildRegex.Text;
            _settings.MobileBrowsersRegex = txtMobileBrowsersRegex.Text;
        }

        #endregion

        #region Advanced settings

        /// <summary>
        /// Shows the advanced options. Deleted-page handling is shown only when the panel contains
        /// optDeletedTabHandling. The space encoding falls back to the first item when the stored
        /// value is not among the options. Labels, the page list size and the admin permission box
        /// are set on every call; the remaining check boxes and their source controls are set only
        /// when labelsOnly is false.
        /// </summary>
        internal static void AdvancedSettingsToScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings settings, Boolean labelsOnly, Boolean usePortalSettings)
        {
            string lrf = module.LocalResourceFile;
            string imagesFolder = module.ModulePath + "/images/";
            if ((RadioButtonList)container.FindControl("optDeletedTabHandling") != null)
            {
                DeletedTabHandlingToScreen(module, container, settings, labelsOnly);
                PropertySource ctlDeletedTabHandling = (PropertySource)GetControl(container, "ctlDeletedTabHandling");
                ctlDeletedTabHandling.SetValue(settings.DeletedTabHandlingValueSource, imagesFolder, lrf, usePortalSettings);
            }
            
            
            RadioButtonList optSpaceEncoding = (RadioButtonList)GetControl(container, "optSpaceEncoding");
            foreach (ListItem li in optSpaceEncoding.Items)
            {
                li.Text = GetResourceString(lrf, "UrlSpace" + li.Value + ".Text", li.Value);
            }
            ListItem seli = optSpaceEncoding.Items.FindByValue(settings.SpaceEncodingValue);
            if (seli != null)
            {
                optSpaceEncoding.SelectedValue = settings.SpaceEncodingValue;
            }
            else if (optSpaceEncoding.Items.Count > 0)
            {
                optSpaceEncoding.Items[0].Selected = true;
            }
            PropertySource ctlSpaceEncoding = (PropertySource)GetControl(container, "ctlSpaceEncoding");
            ctlSpaceEncoding.SetValue(settings.SpaceEncodingValueSource, imagesFolder, lrf, usePortalSettings);
            RadioButtonList optForwardExternalUrls = (RadioButtonList)GetControl(container, "optForwardExternalUrls");
            foreach (ListItem li in optForwardExternalUrls.Items)
            {
                li.Text = GetResourceString(lrf, li.Value + ".Text", li.Value);
            }
            TextBox txtPageListSize = (TextBox)GetControl(container, "txtPageListSize");
            txtPageListSize.Text = settings.PageListSize.ToString();
            CheckBox chkPortalAdminsFullPermissions = (CheckBox)GetControl(container, "chkPortalAdminsFullPermissions");
            chkPortalAdminsFullPermissions.Checked = settings.PortalAdminsFullPermissions;

            if (!labelsOnly)
            {
                optForwardExternalUrls.SelectedValue = settings.ForwardExternalUrlsValue.ToString();
                PropertySource ctlForwardExternalUrls = (PropertySource)GetControl(container, "ctlForwardExternalUrls");
                ctlForwardExternalUrls.SetValue(settings.ForwardExternalUrlsSource, imagesFolder, lrf, usePortalSettings);
                CheckBox chkForceLowerCase = (CheckBox)GetControl(container, "chkForceLowerCase");
                chkForceLowerCase.Checked = settings.ForceLowerCase;
                PropertySource ctlForceLowerCase = (PropertySource)GetControl(container, "ctlForceLowerCase");
                ctlForceLowerCase.SetValue(settings.ForceLowerCaseSource, imagesFolder, lrf, usePortalSettings);
                CheckBox chkRedirectWrongCase = (CheckBox)GetControl(container, "chkRedirectWrongCase");
                chkRedirectWrongCase.Checked = settings.RedirectWrongCase;
                PropertySource ctlRedirectWrongCase = (PropertySource)GetControl(container, "ctlRedirectWrongCase");
                ctlRedirectWrongCase.SetValue(settings.RedirectWrongCaseSource, imagesFolder, lrf, usePortalSettings);
                CheckBox chkAutoAsciiConvert = (CheckBox)GetControl(container, "chkAutoAsciiConvert");
                chkAutoAsciiConvert.Checked = settings.AutoAsciiConvert;
                PropertySource ctlAutoAsciiConvert = (PropertySource)GetControl(container, "ctlAutoAsciiConvert");
                ctlAutoAsciiConvert.SetValue(settings.AutoAsciiConvertSource, imagesFolder, lrf, usePortalSettings);
                CheckBox chkForDupUrls = (CheckBox)GetControl(container, "chkForDupUrls");
                chkForDupUrls.Checked = settings.CheckForDupUrls;
                PropertySource ctlCheckForDupUrls = (PropertySource)GetControl(container, "ctlCheckForDupUrls");
                ctlCheckForDupUrls.SetValue(settings.CheckForDupUrlsSource, imagesFolder, lrf, usePortalSettings);
                CheckBox chkRedirectDefaultPage = (CheckBox)GetControl(container, "chkRedirectDefaultPage");
                chkRedirectDefaultPage.Checked = settings.RedirectDefaultPage;
                PropertySource ctlRedirectDefaultPage = (PropertySource)GetControl(container, "ctlRedirectDefaultPage");
                ctlRedirectDefaultPage.SetValue(settings.RedirectDefaultPageSource, imagesFolder, lrf, usePortalSettings);
                CheckBox chkClientSslRedirect = (CheckBox)GetControl(container, "chkClientSslRedirect");
                chkClientSslRedirect.Checked = settings.SslClientRedirect;
                PropertySource ctlClientSslRedirect = (PropertySource)GetControl(container, "ctlClientSslRedirect");
                ctlClientSslRedirect.SetValue(settings.SslClientRedirectSource, imagesFolder, lrf, usePortalSettings);
                CheckBox chkRebaseClientUrl = (CheckBox)GetControl(container, "chkRebaseClientUrl");
                chkRebaseClientUrl.Checked = settings.RebaseClientPath;
                PropertySource ctlRebaseClientUrl = (PropertySource)GetControl(container, "ctlRebaseClientUrl");
                ctlRebaseClientUrl.SetValue(settings.RebaseClientPathSource,imagesFolder,lrf,usePortalSettings);
                CheckBox chkForcePortalDefaultLanguage = (CheckBox)GetControl(container, "chkForcePortalDefaultLanguage");
                chkForcePortalDefaultLanguage.Checked = settings.ForcePortalDefaultLanguage;
                PropertySource ctlForcePortalDefaultLanguage = (PropertySource)GetControl(container, "ctlForcePortalDefaultLanguage");
                ctlForcePortalDefaultLanguage.SetValue(settings.ForcePortalDefaultLanguageSource, imagesFolder, lrf, usePortalSettings);
                CheckBox chkFriendlyAdminHostUrls = (CheckBox)GetControl(container, "chkFriendlyAdminHostUrls");
                chkFriendlyAdminHostUrls.Checked = settings.FriendlyAdminHostUrls;
                PropertySource ctlFriendlyAdminHostUrls = (PropertySource)GetControl(container, "ctlFriendlyAdminHostUrls");
                ctlFriendlyAdminHostUrls.SetValue(settings.FriendlyAdminHostUrlsSource, imagesFolder, lrf, usePortalSettings);

            }
        }

        /// <summary>
        /// Reads the advanced options back. A forward-external value other than the three known
        /// ones keeps the stored setting, and a page list size that is not a whole number becomes
        /// 20.
        /// </summary>
        internal static void AdvancedSettingsFromScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings settings)
        {
            if ((RadioButtonList)container.FindControl("optDeletedTabHandling") != null)
            {
                DeletedTabHandlingFromScreen(module, container, settings);
            }
            RadioButtonList optSpaceEncoding = (RadioButtonList)GetControl(container, "optSpaceEncoding");
            RadioButtonList optForwardExternalUrls = (RadioButtonList)GetControl(container, "optForwardExternalUrls");
            settings.SpaceEncodingValue = optSpaceEncoding.SelectedValue;
            switch (optForwardExternalUrls.SelectedValue)
            {
                case "NoForward":
                    settings.ForwardExternalUrlsValue = DNNPageForwardTypes.NoForward;
                    break;
                case "Redirect301":
                    settings.ForwardExternalUrlsValue = DNNPageForwardTypes.Redirect301;
                    break;
                case "Redirect302":
                    settings.ForwardExternalUrlsValue = DNNPageForwardTypes.Redirect302;
                    break;
            }
            CheckBox chkForceLowerCase = (CheckBox)GetControl(container, "chkForceLowerCase");
            settings.ForceLowerCase = chkForceLowerCase.Checked;
            CheckBox chkRedirectWrongCase = (CheckBox)GetControl(container, "chkRedirectWrongCase");
            settings.RedirectWrongCase = chkRedirectWrongCase.Checked;
            CheckBox chkAutoAsciiConvert = (CheckBox)GetControl(container, "chkAutoAsciiConvert");
            settings.AutoAsciiConvert = chkAutoAsciiConvert.Checked;
            CheckBox chkForDupUrls = (CheckBox)GetControl(container, "chkForDupUrls");
            settings.CheckForDupUrls = chkForDupUrls.Checked;
            CheckBox chkRedirectDefaultPage = (CheckBox)GetControl(container, "chkRedirectDefaultPage");
            settings.RedirectDefaultPage = chkRedirectDefaultPage.Checked;
            CheckBox chkClientSslRedirect = (CheckBox)GetControl(container, "chkClientSslRedirect");
            settings.SslClientRedirect = chkClientSslRedirect.Checked;
            CheckBox chkRebaseClientUrl = (CheckBox)GetControl(container, "chkRebaseClientUrl");
            settings.RebaseClientPath = chkRebaseClientUrl.Checked;
            CheckBox chkForcePortalDefaultLanguage = (CheckBox)GetControl(container, "chkForcePortalDefaultLanguage");
            settings.ForcePortalDefaultLanguage = chkForcePortalDefaultLanguage.Checked;
            CheckBox chkFriendlyAdminHostUrls = (CheckBox)GetControl(container, "chkFriendlyAdminHostUrls");
            settings.FriendlyAdminHostUrls = chkFriendlyAdminHostUrls.Checked;
            TextBox txtPageListSize = (TextBox)GetControl(container, "txtPageListSize");
            int pageListSize;
            if (!Int32.TryParse(txtPageListSize.Text, out pageListSize))
            {
                pageListSize = 20;
            }
            settings.PageListSize = pageListSize;
            CheckBox chkPortalAdminsFullPermissions = (CheckBox)GetControl(container, "chkPortalAdminsFullPermissions");
            settings.PortalAdminsFullPermissions = chkPortalAdminsFullPermissions.Checked;
        }

        #endregion

        #region PerformanceSettings

        /// <summary>
        /// Shows the cache and debug options. The hour and minute units and the On/Off texts are
        /// rebuilt on every call, while values load only when labelsOnly is false. The debug
        /// option's source control is always set with portal settings disallowed.
        /// </summary>
        internal static void PerformanceSettingsToScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings _settings, Boolean labelsOnly)
        {
            string lrf = module.LocalResourceFile;
            string imagesFolder = module.ModulePath + "/images/";
            CheckBox chkAllowDebugCode = (CheckBox)GetControl(container, "chkAllowDebugCode");
            DropDownList ddlTimeUnits = (DropDownList)GetControl(container, "ddlTimeUnits");
            TextBox txtCacheTime = (TextBox)GetControl(container, "txtCacheTime");
            RadioButtonList optCacheMessages = (RadioButtonList)GetControl(container, "optCacheMessages");
            CheckBox chkPersistRestart = (CheckBox)GetControl(container, "chkPersistRestart");
            CheckBox chkUseCacheDependency = (CheckBox)GetControl(container, "chkUseCacheDependency");
            string hours = GetResourceString(lrf, "TimeUnits.Hours", "Hours");
            string minutes = GetResourceString(lrf, "TimeUnits.Minutes", "Minutes");
            ddlTimeUnits.Items.Clear();
            ddlTimeUnits.Items.Add(new ListItem(hours, "hours"));
            ddlTimeUnits.Items.Add(new ListItem(minutes, "minutes"));
            ListItem onLI = optCacheMessages.Items.FindByValue("On");
            ListItem offLI = optCacheMessages.Items.FindByValue("Off");
            onLI.Text = GetResourceString(lrf, "On.Text", "On");
            offLI.Text = GetResourceString(lrf, "Off.Text", "Off");
            if (!labelsOnly)
            {
                chkAllowDebugCode.Checked = _settings.AllowDebugCode;
                PropertySource ctlAllowDebugCode = (PropertySource)GetControl(container, "ctlAllowDebugCode");
                ctlAllowDebugCode.SetValue(_settings.AllowDebugCodeSource, imagesFolder, lrf, false);
                // CacheTime is shown in hours when it is a whole number of hours and in minutes
                // otherwise: 120 minutes shows 2 hours, 90 shows 90 minutes, and zero shows 0
                // hours. The int cast drops any seconds.
                int mins = (int)_settings.CacheTime.TotalMinutes;
                if ((mins % 60) == 0)
                {
                    txtCacheTime.Text = (mins / 60).ToString();
                    ddlTimeUnits.SelectedValue = "hours";
                }
                else
                {
                    txtCacheTime.Text = mins.ToString();
                    ddlTimeUnits.SelectedValue = "minutes";
                }
                chkPersistRestart.Checked = _settings.CachePersistRestart;
                if (_settings.LogCacheMessages)
                {
                    optCacheMessages.SelectedValue = "On";
                }
                else
                {
                    optCacheMessages.SelectedValue = "Off";
                }
                chkUseCacheDependency.Checked = _settings.UseCacheDependency;
            }
        }

        /// <summary>
        /// Reads the cache and debug options back. Cache messages are on only when "On" is
        /// selected, so no selection counts as off. The cache time is set only when the box holds a
        /// whole number, read as hours unless the unit is "minutes": "2" with hours gives two
        /// hours, and "90" with minutes gives ninety minutes.
        /// </summary>
        internal static void PerformanceSettingsFromScreen(PortalModuleBase module, Panel container, FriendlyUrlSettings _settings)
        {
            CheckBox chkAllowDebugCode = (CheckBox)GetControl(container, "chkAllowDebugCode");
            DropDownList ddlTimeUnits = (DropDownList)GetControl(container, "ddlTimeUnits");
            TextBox txtCacheTime = (TextBox)GetControl(container, "txtCacheTime");
            RadioButtonList optCacheMessages = (RadioButtonList)GetControl(container, "optCacheMessages");
            CheckBox chkPersistRestart = (CheckBox)GetControl(container, "chkPersistRestart");
            CheckBox chkUseCacheDependency = (CheckBox)GetControl(container, "chkUseCacheDependency");
            _settings.AllowDebugCode = chkAllowDebugCode.Checked;
            _settings.LogCacheMessages = (optCacheMessages.SelectedValue == "On");
            _settings.CachePersistRestart = chkPersistRestart.Checked;
            _settings.UseCacheDependency = chkUseCacheDependency.Checked;
            int timeamt;
            string units = ddlTimeUnits.SelectedValue;
            if (Int32.TryParse(txtCacheTime.Text, out timeamt))
            {
                if (units != "minutes")
                {
                    _settings.CacheTime = new TimeSpan(timeamt, 0, 0);
                }
                else
                {
                    _settings.CacheTime = new TimeSpan(0, timeamt, 0);
                }
            }
        }
        #endregion

        #region Tab

        /// <summary>
        /// Loads a control either from a path ending in ".ascx", made application-relative with
        /// "~/", or from a type name resolved by the platform's Reflection.CreateType. The cast to
        /// T throws when the loaded control is of another type.
        /// </summary>
        public static T LoadControl<T>(TemplateControl containerControl,
                                       string ControlSrc) where T : Control
        {
            T ctl = default(T);
            if (ControlSrc.ToLower().EndsWith(".ascx"))
            {
                ctl = (T)containerControl.LoadControl("~/" + ControlSrc);
            }
            else
            {
                Type ctlType = DotNetNuke.Framework.Reflection.CreateType(ControlSrc);
                ctl = (T)containerControl.LoadControl(ctlType, null);
            }
            return ctl;
        }
        #endregion

        /// <summary>
        /// Looks up a control by ID through the container's FindControl. It throws a
        /// NullReferenceException naming the control when the container is null or the ID is not
        /// found, so missing markup fails with a clear message.
        /// </summary>
        private static Control GetControl(Control container, string name)
        {
            if (container == null)
            {
                throw new NullReferenceException("Container control for '" + name + "' was null");
            }
            Control ctl = container.FindControl(name);
            if (ctl == null)
            {
                throw new NullReferenceException(name + " was not found as a child of " + container.ID);
            }
            return ctl;
        }

        #region friendlyUrlSettings
        /// <summary>
        /// Returns the portal's friendly URL settings, loading them from the friendlyUrl provider
        /// configuration on first use and caching them in session. urlMasterInstalled is set when
        /// any configured provider has the module's provider type string. urlMasterCurrent and
        /// currentFriendlyUrlType describe the default provider: when its name is the module's own
        /// provider name they come from the settings; otherwise from its type compared without
        /// case; "Not Set" when the default is not listed. A missing configuration throws.
        /// </summary>
        internal static FriendlyUrlSettings GetSettings(HttpSessionState Session, int portalId, out Boolean urlMasterInstalled, out Boolean urlMasterCurrent, out string currentFriendlyUrlType, Boolean forcePortalSettings)
        {
            urlMasterCurrent = false;
            urlMasterInstalled = false;
            currentFriendlyUrlType = "";
            string key = string.Format(settingsSessionKey, portalId);
            FriendlyUrlSettings _settings = (FriendlyUrlSettings)Session[key];

            // The session copy is read first, so configuration changes made elsewhere appear only
            // after FlushSettings or in a new session.
            if (_settings == null)
            {
                FriendlyUrlSettingsCol fusc = null;
                FriendlyUrlProviderConfiguration.GetFriendlyUrlProviderSettings("friendlyUrl", true, out fusc);
                if (fusc != null)
                {
                    _settings = fusc.GetFriendlyUrlSettings(portalId, forcePortalSettings);
                    StashSettings(Session, _settings, portalId);
                }
            }
            ProviderConfiguration providerConfiguration = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
            if (providerConfiguration != null && providerConfiguration.Providers != null)
            {
                foreach (Provider p in providerConfiguration.Providers.Values)
                {
                    // This type test is exact, including case, whereas the later test of the
                    // default provider's type ignores case.
                    if (p.Type == "branoRo.DNN.Modules.UrlMaster.DNNFriendlyUrlProvider, branoRo.UrlMaster.FriendlyUrlProvider")
                    {
                        urlMasterInstalled = true;
                        break;
                    }
                }
            }
            else
            {
                throw new NullReferenceException("No Provider Configuration could be found.  Expected: either DNNFriendlyUrl or branoRo.UrlMaster in the 'friendlyUrl' provider configuration section");
            }
            if (_settings != null)
            {
                urlMasterCurrent = false;
                if (providerConfiguration != null && providerConfiguration.Providers != null)
                {
                    String friendlyDefaultProv = providerConfiguration.DefaultProvider;
                    String branoRoUrlMaster = "branoRo.DNN.Modules.UrlMaster.DNNFriendlyUrlProvider, branoRo.UrlMaster.FriendlyUrlProvider";
                    String umDefaultProvider = "branoRo.UrlMaster";
                    if (friendlyDefaultProv == umDefaultProvider)
                    {
                        urlMasterCurrent = _settings.UrlMasterIsProvider;
                        currentFriendlyUrlType = _settings.FriendlyUrlProviderType;
                    }
                    else
                    {
                        if (providerConfiguration.Providers.ContainsKey(friendlyDefaultProv))
                        {
                            DotNetNuke.Framework.Providers.Provider defFriendlyProvider = (DotNetNuke.Framework.Providers.Provider)providerConfiguration.Providers[friendlyDefaultProv];
                            if (string.Compare(defFriendlyProvider.Type, branoRoUrlMaster, true) == 0)
                            {
                                urlMasterCurrent = true;
                                currentFriendlyUrlType = defFriendlyProvider.Type;
                            }
                            else
                            {
                                urlMasterCurrent = false;
                                currentFriendlyUrlType = defFriendlyProvider.Type;
                            }
                        }
                        else
                        {
                            currentFriendlyUrlType = "Not Set";
                        }
                    }                    
                }
            }
            else
            {
                urlMasterCurrent = false;
            }
            // This fallback runs only when neither the session nor the provider settings
            // collection supplied settings; it builds them from the default provider's
            // configuration entry and caches them.
            if (urlMasterCurrent == false && _settings == null && providerConfiguration != null && providerConfiguration.Providers != null)
            {
                Provider p = (Provider)providerConfiguration.Providers[providerConfiguration.DefaultProvider];
                _settings = new FriendlyUrlSettings((Provider)p, false);
                currentFriendlyUrlType = p.Type;
                StashSettings(Session, _settings, portalId);
            }
            return _settings;
        }

        /// <summary>
        /// Stores the settings under the portal's session key, replacing any earlier copy.
        /// </summary>
        private static void StashSettings(HttpSessionState Session, FriendlyUrlSettings settings, int portalId)
        {
            string key = string.Format(settingsSessionKey, portalId);
            Session[key] = settings;
        }

        /// <summary>
        /// Removes the portal's cached settings, so the next GetSettings call reloads them from
        /// configuration.
        /// </summary>
        private static void FlushSettings(HttpSessionState Session, int portalId)
        {
            string key = string.Format(settingsSessionKey, portalId);
            Session.Remove(key);
        }
        #endregion

        #region Settings Persistance


        /// <summary>
        /// Returns a module setting as a string. A missing setting returns defaultValue and also
        /// adds it to module.Settings, so later reads of that collection see the default.
        /// </summary>
        public static string GetSetting(PortalModuleBase module, string settingName, string defaultValue)
        {
            string result = (string)module.Settings[settingName];
            if (result == null)
            {
                result = defaultValue;
                module.Settings.Add(settingName, defaultValue);
            }
            return result;
        }

        /// <summary>
        /// Like GetSetting, but parses the value as an int. A missing setting gives defaultValue,
        /// but a stored value that does not parse gives 0, because TryParse overwrites r when it
        /// fails.
        /// </summary>
        public static int GetSettingInt(PortalModuleBase module, string settingName, int defaultValue)
        {
            object result = module.Settings[settingName];
            int r = defaultValue;
            if (result == null)
            {
                module.Settings.Add(settingName, defaultValue.ToString());
            }
            else
            {
                int.TryParse(result.ToString(), out r);
            }
            return r;
        }

        /// <summary>
        /// Like GetSetting, but parses the value as a bool. A stored value other than "True" or
        /// "False" in any letter case gives false, because TryParse overwrites r when it fails.
        /// </summary>
        public static bool GetSettingBool(PortalModuleBase module, string settingName, bool defaultValue)
        {
            string s = (string)module.Settings[settingName];
            if (s == null)
            {
                s = defaultValue.ToString();
                module.Settings.Add(settingName, s);
            }
            bool r = defaultValue;
            bool.TryParse(s, out r);
            return r;
        }

        #endregion

        #region Paging
        /// <summary>
        /// Renders the paging block: a "Page X of Y" label and, only when there is more than one
        /// page, first, previous, numbered, next and last links. Each link keeps the module ID and
        /// the date range, but a from-date before the lower cutoff or a to-date past the upper
        /// cutoff is left out. Page numbers are written as the placeholder _pagenum_ and replaced
        /// for each link, and links that would lead nowhere are shown as plain spans.
        /// </summary>
        internal static string GetPagingHtml(PortalModuleBase module, PagingInfo paging, string localResourceFile, string controlKey, DateTime fromDate, DateTime toDate)
        {
            string fmt = "<div class='paging'>#PAGEXOFY</div><div class='pagingLinks'>#PAGELINKS</div>";
            string linkFmt = "<a href='#HREF'>#TITLE</a>";
            string hteFmt = "<span class='dummy'>#TITLE</span>";
            string fromDateStr = fromDate.ToString("yyyy-MM-dd");
            if (fromDate < DateTime.Parse("2001-01-01"))
            {
                fromDateStr = "";
            }
            string toDateStr = toDate.ToString("yyyy-MM-dd");
            if (toDate > DateTime.Parse("9999-01-01"))
            {
                toDateStr = "";
            }

            List<string> coll = new List<string>(new string[] { "mid", module.ModuleId.ToString() });
            if (fromDateStr != "")
            {
                coll.Add("fd");
                coll.Add(fromDateStr);
            }
            if (toDateStr != "")
            {
                coll.Add("td");
                coll.Add(toDateStr);
            }
            string firstUrl = Globals.NavigateURL(module.TabId, controlKey, coll.ToArray());
            // Inserting "_pagenum_" and then "pg" at index 2 gives "mid", the ID, "pg",
            // "_pagenum_", followed by any date pairs, so the page parameter comes directly after
            // the module ID.
            coll.Insert(2, "_pagenum_");
            coll.Insert(2, "pg");
            string pageNumUrl = Globals.NavigateURL(module.TabId, controlKey, coll.ToArray());
            string pageLabelFmt = GetResourceString(localResourceFile, "PageXofY.Text", "Page {0} of {1}");
            string fName = GetResourceString(localResourceFile, "FirstPage.Text", "First");
            string lName = GetResourceString(localResourceFile, "LastPage.Text", "Last");
            string nName = GetResourceString(localResourceFile, "NextPage.Text", "Next");
            string pName = GetResourceString(localResourceFile, "PrevPage.Text", "Prev");
            string first;
            string last;
            string prev;
            string next;
            // On page 1, First and Prev are plain spans; Last and Next are links only while later
            // pages remain. On page 2 of 3 all four are links: Prev goes to page 1, and Next and
            // Last go to page 3.
            if (paging.PageNumber < 2)
            {
                first = hteFmt.Replace("#TITLE", fName);
                prev = hteFmt.Replace("#TITLE", pName);
            }
            else
            {
                first = FormatLink(linkFmt, fName, firstUrl);
                prev = FormatLink(linkFmt, pName, FormatPageUrl(pageNumUrl, paging.PageNumber - 1));
            }
            if (paging.TotalPages > 1 && paging.TotalPages > paging.PageNumber)
            {
                last = FormatLink(linkFmt, lName, FormatPageUrl(pageNumUrl, paging.TotalPages));
                next = FormatLink(linkFmt, nName, FormatPageUrl(pageNumUrl, paging.PageNumber + 1));
            }
            else
            {
                last = hteFmt.Replace("#TITLE", lName);
                next = hteFmt.Replace("#TITLE", nName);
            }
            string pages = "";
            // Every page from 1 to TotalPages gets an entry, with the current page shown as a
            // span.
            for (int i = 1; i <= paging.TotalPages; i++)
            {
                string page;
                if (i != paging.PageNumber)
                {
                    page = FormatLink(linkFmt, i.ToString(), FormatPageUrl(pageNumUrl, i));
                }
                else
                {
                    page = hteFmt.Replace("#TITLE", i.ToString());
                }
                pages += page;
            }

            string links = first + prev + pages + next + last;

            // The X-of-Y label is filled even for a single page; only the links are dropped in
            // that case.
            fmt = fmt.Replace("#PAGEXOFY", String.Format(pageLabelFmt, paging.PageNumber, paging.TotalPages));
            if (paging.TotalPages > 1)
            {
                fmt = fmt.Replace("#PAGELINKS", links);

            }
            else
            {
                fmt = fmt.Replace("#PAGELINKS", "");
            }
            return fmt;
        }

        /// <summary>
        /// Replaces the _pagenum_ placeholder with the page number.
        /// </summary>
        private static string FormatPageUrl(string rawUrl, int pageNum)
        {
            return rawUrl.Replace("_pagenum_", pageNum.ToString());
        }

        /// <summary>
        /// Fills #TITLE and then #HREF in the link template, inserting the title exactly as given
        /// without HTML encoding.
        /// </summary>
        private static string FormatLink(string rawFormat, string title, string href)
        {
            string result = rawFormat.Replace("#TITLE", title);
            result = result.Replace("#HREF", href);
            return result;
        }
        #endregion


        #region Module Providers

        /// <summary>
        /// Caches a portal's provider collection in session under
        /// "moduleFriendlyProviders:&lt;portalId&gt;", the key that GetModuleProvidersForUI reads.
        /// </summary>
        internal static void StashModuleProviders(ModuleFriendlyUrlProviderCol providers, int portalId, HttpSessionState session)
        {
            string key = string.Format("moduleFriendlyProviders:{0}", portalId);
            session[key] = providers;
        }

        /// <summary>
        /// Replaces the provider with the same Name in the portal's cached collection, or appends
        /// it when none matches. The collection is first loaded through GetModuleProvidersForUI
        /// when the session holds none.
        /// </summary>
        internal static void StashModuleProvider(ModuleFriendlyUrlProvider provider, int portalId, HttpSessionState session)
        {
            string key = string.Format("moduleFriendlyProviders:{0}", portalId);
            ModuleFriendlyUrlProviderCol col = GetModuleProvidersForUI(portalId, session, false);
            int i = 0;
            int loc = -1;
            // Names are compared exactly, so a name that differs only in letter case is appended
            // as a new provider.
            foreach (ModuleFriendlyUrlProvider mfup in col)
            {
                if (mfup.Name == provider.Name)
                {
                    loc = i;
                    break;
                }
                i++;
            }
            if (loc > -1)
            {
                col[loc] = provider;
            }
            else
            {
                col.Add(provider);
            }
            session[key] = col;
        }

        /// <summary>
        /// Drops the cached collection, so the next GetModuleProvidersForUI call loads it from
        /// configuration.
        /// </summary>
        internal static void FlushModuleFriendlyUrlProviders(HttpSessionState session, int portalId)
        {
            string key = string.Format("moduleFriendlyProviders:{0}", portalId);
            session.Remove(key);
        }

        /// <summary>
        /// Returns the session copy when there is one, and otherwise loads the collection from
        /// ConfigurationController and caches it. With ignoreSession set, the session is neither
        /// read nor written, so a freshly loaded collection is returned each time.
        /// </summary>
        internal static ModuleFriendlyUrlProviderCol GetModuleProvidersForUI(int portalId, HttpSessionState session, Boolean ignoreSession)
        {
            string key = string.Format("moduleFriendlyProviders:{0}", portalId);

            ModuleFriendlyUrlProviderCol providers = null;
            if (!ignoreSession)
            {
                providers = (ModuleFriendlyUrlProviderCol)session[key];
            }
            if (providers == null)
            {
                providers = ConfigurationController.GetModuleProviders(portalId);
                if (!ignoreSession)
                {
                    session[key] = providers;
                }
            }
            return providers;
        }
        #endregion


        /// <summary>
        /// Returns the portal skin's source. When PortalSkin is null, it returns the string value
        /// of a DefaultPortalSkin property found by reflection on the settings type, or "" when
        /// that property does not exist either.
        /// </summary>
        internal static string GetPortalSkin(PortalSettings portalSettings)
        {
            string ps = "";

            if (portalSettings.PortalSkin != null)
            {
                ps = portalSettings.PortalSkin.SkinSrc;
            }
            else
            {
                PropertyInfo psi = portalSettings.GetType().GetProperty("DefaultPortalSkin");
                if (psi != null)
                {
                    ps = (string)psi.GetValue(portalSettings, null);
                }
            }
            return ps;
        }

    }
}
