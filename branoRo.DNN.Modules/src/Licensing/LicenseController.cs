/*
 * Decides whether a module product is licensed for the current request and turns the outcome into
 * messages, links and short summary codes. IsLicensed(LicenceData) is the core: it finds the main
 * or trial key file, checks product name and major version, then resolves trial, wildcard
 * enterprise, host-identifier or domain licences through CheckHostLicence and CheckForValidUrl.
 * Along the way it writes version, customer name and debug text back into the LicenceData. The
 * overload with out parameters wraps it to add a message and purchase link, and LicenceOk compares
 * a status with a required minimum. Exceptions become statuses and are logged once per type per
 * hour through the DotNetNuke cache.
 */
using System;
using System.Text;
using System.Net;
using System.Reflection;
using System.IO;
using System.Web;
using System.Web.Security;
using branoRo.Licensing;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke;
using DotNetNuke.Common.Utilities;

namespace branoRo.DNN.Modules.Licensing
{
    public static class LicenseController
    {
        /// <summary>
        /// The numeric values carry no ranking; LicenceOk alone defines which statuses count as
        /// passing.
        /// </summary>
        public enum LicenceStatusEnum
        {
            Licensed           = 0,
            Demo               = 1,
            Unlicensed         = 2,
            InvalidLicence     = 3,
            LicenceNotFound    = 4,
            WrongProduct       = 5,
            WrongProductVersion = 6,
            ExpiredLicence     = 7,
            LicenceFailure     = 8,
            EnterpriseLicence  = 9
        }

        public enum LicenceTypeEnum
        {
            HostLicence   = 0,
            DomainLicence = 1
        }

        /// <summary>
        /// Uses Licensed as the minimum, so a Demo status fails this check.
        /// </summary>
        public static bool LicenceOk(LicenceStatusEnum licensed)
        {
            return LicenceOk(licensed, LicenceStatusEnum.Licensed);
        }

        /// <summary>
        /// Only Licensed, Demo and EnterpriseLicence work as minimums; any other minimum fails
        /// every status. Under Licensed or EnterpriseLicence, both Licensed and EnterpriseLicence
        /// pass, and Demo additionally accepts a Demo status. For example, LicenceOk(Demo,
        /// Licensed) is false, while LicenceOk(Demo, Demo) is true.
        /// </summary>
        public static bool LicenceOk(LicenceStatusEnum licensed, LicenceStatusEnum minLicence)
        {
            bool rc = false;
            switch (minLicence)
            {
                case LicenceStatusEnum.Licensed:
                    switch (licensed)
                    {
                        case LicenceStatusEnum.Licensed:
                            rc = true;
                            break;
                        case LicenceStatusEnum.EnterpriseLicence:
                            rc = true;
                            break;
                       default:
                            rc = false;
                            break;
                    }
                    break;
                case LicenceStatusEnum.Demo:
                    switch (licensed)
                    {
                        case LicenceStatusEnum.Licensed:
                            rc = true;
                            break;
                        case LicenceStatusEnum.Demo:
                            rc = true;
                            break;
                        case LicenceStatusEnum.EnterpriseLicence:
                            rc = true;
                            break;
                        default:
                            rc = false;
                            break;
                    }
                    break;
                case LicenceStatusEnum.EnterpriseLicence:
                    switch (licensed)
                    {
                        case LicenceStatusEnum.Licensed:
                            rc = true;
                            break;
                        case LicenceStatusEnum.EnterpriseLicence:
                            rc = true;
                            break;
                        default:
                            rc = false;
                            break;
                    }
                    break;
                default:
                    rc = false;
                    break;
            }
            return rc;
        }

        /// <summary>
        /// Runs the core check, then picks a message and link for each status. Licensed and
        /// EnterpriseLicence get empty strings, so an empty message means no notice is needed.
        /// trackingUrl gets the same fixed address for every outcome.
        /// </summary>
        public static LicenceStatusEnum IsLicensed(LicenceData licenceData, out string url, out string message, out string trackingUrl)
        {
            // Serves as the default purchase link, e.g. ProductName "Prod" ends in
            // /Licensing/Product/Prod. Only the wrong-version case uses a different fixed upgrade
            // link.
            string url2 = "http://licensing.example/Licensing/Product/" + licenceData.ProductName;
            // Changes to licenceData made by the core check, such as version, customer and debug
            // text, are already in place before a message is chosen.
            LicenceStatusEnum isLicensed = LicenseController.IsLicensed(licenceData);

            trackingUrl = "http://licensing.example/trackingcode.axd";

            switch ( isLicensed )
            {
                case LicenceStatusEnum.ExpiredLicence:
                    // Each message is an HTML fragment ending in a non-breaking space entity, and
                    // the friendly name is inserted without encoding.
                    message = licenceData.ProductFriendlyName + " Licence Expired - Click to renew your licence&nbsp;";
                    url = url2;
                    break;
                case LicenceStatusEnum.Demo:
                    message = licenceData.ProductFriendlyName + " Trial Version - Get your licence here&nbsp;";
                    url     = url2;
                    break;
                case LicenceStatusEnum.InvalidLicence:
                    message = licenceData.ProductFriendlyName + " has an invalid licence, get a new licence here&nbsp;";
                    url     = url2;
                    break;
                case LicenceStatusEnum.Unlicensed:
                    message = licenceData.ProductFriendlyName + " is unlicensed, get a new licence here&nbsp;";
                    url     = url2;
                    break;
                case LicenceStatusEnum.WrongProductVersion:
                    message = licenceData.ProductFriendlyName + " has a licence for an old version, upgrade the licence to the new version here&nbsp;";
                    url     = "http://licensing.example/Products/Url_Master_Version_Upgrade";
                    break;
                case LicenceStatusEnum.WrongProduct:
                    message = licenceData.ProductFriendlyName + " has an invalid product licence, get a new licence here&nbsp;";
                    url     = url2;
                    break;
                case LicenceStatusEnum.LicenceNotFound:
                    message = licenceData.ProductFriendlyName + " has no licence, get a new licence here&nbsp;";
                    url     = url2;
                    break;
                case LicenceStatusEnum.LicenceFailure:
                    message = licenceData.ProductFriendlyName + " cannot find a valid licence.  Get a new licence here&nbsp;";
                    url     = url2;
                    break;
                case LicenceStatusEnum.Licensed:
                    message = "";
                    url     = "";
                    break;
                case LicenceStatusEnum.EnterpriseLicence:
                    message = "";
                    url     = "";
                    break;
                default:
                    // Reached only by a status value not listed above, since every named status
                    // has its own case.
                    message = licenceData.ProductFriendlyName + " licence not valid, please get a new licence&nbsp;";
                    url     = url2;
                    break;
            }
            return isLicensed;
        }

        /// <summary>
        /// Uses the same main-then-trial file lookup as IsLicensed but does no product, version or
        /// domain checks. It returns null when neither file exists, and exceptions from parsing the
        /// key are not caught here.
        /// </summary>
        public static LicenceInfo GetLicenceInfo(LicenceData licenceData)
        {
            LicenceInfo rc = null;
            string path = GetLicenceFilePath(licenceData.LicenceFilePath, licenceData.TrialLicenceFilePath);
            if ( path != null )
            {
                branoRo.Licensing.LicenceKey keyFile = new branoRo.Licensing.LicenceKey(path);
                rc = new LicenceInfo(keyFile);
            }
            return rc;
        }

        /// <summary>
        /// Builds an anchor whose wording depends on version: 0, 1 and 2 have their own text, and
        /// any other value takes the default. campaignTracking is appended directly to ProductUrl,
        /// so it must carry its own ? or &amp; prefix, and neither value is HTML-encoded.
        /// </summary>
        public static string GetProductLink(LicenceData licenceData, int version, string campaignTracking)
        {
            string rc   = "";

            switch ( version )
            {
                case 0:
                    rc = "<a href='" + licenceData.ProductUrl + campaignTracking + "' target='_new'>" +
                        "DotNetNuke SEO Urls by " + licenceData.ProductFriendlyName + "</a>";
                    break;
                case 1:
                    rc = "<a href='" + licenceData.ProductUrl + campaignTracking + "' target='_new'>" +
                        "DNN SEO Urls by " + licenceData.ProductFriendlyName + "</a>";
                    break;
                case 2:
                    rc = "<a href='" + licenceData.ProductUrl + campaignTracking + "' target='_new'>" +
                        "DotNetNuke Friendly Urls by " + licenceData.ProductFriendlyName + "</a>";
                    break;
                default:
                    rc = "<a href='" + licenceData.ProductUrl + campaignTracking + "' target='_new'>" +
                        "Friendly DNN SEO Urls by " + licenceData.ProductFriendlyName + "</a>";
                    break;
            }
            return rc;
        }

        public static LicenceStatusEnum IsLicensed ( LicenceData licenceData )
        {
            // Unlicensed is the result whenever no later branch replaces it, e.g. a host key whose
            // identifier does not match.
            LicenceStatusEnum rc = LicenceStatusEnum.Unlicensed;

            try
            {
                // The main file wins over the trial file when both exist.
                string path = GetLicenceFilePath(licenceData.LicenceFilePath, licenceData.TrialLicenceFilePath);
                if (path != null)
                {
                    // Get the Licence file
                    branoRo.Licensing.LicenceKey keyFile = new branoRo.Licensing.LicenceKey(path);

                    // Found Licence file
                    if (keyFile.ProductName == licenceData.ProductName)
                    {
                        // Found a matching modules licence file
                        // Now check the version number
                        int    actualProductVersion   = Assembly.GetExecutingAssembly().GetName().Version.Major;
                        // Only the running assembly's major number is compared, against the key's
                        // major version. A 3.x module passes with a key for major 3 or higher, and
                        // a non-numeric key major makes int.Parse throw, which ends as
                        // LicenceFailure.
                        string actualProductVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        // The key's major.minor text is used only in the debug message for a
                        // version mismatch.
                        string actualProductVersionMajor = keyFile.ProductVersionMajor + "." + keyFile.ProductVersionMinor;

                        // These values are written back before any further checks, so they are set
                        // even when the final status is a failure.
                        licenceData.ProductVersion = actualProductVersionString;
                        licenceData.CustomerName   = keyFile.CustomerName;

                         // Check we have the main version number correct
                        if (actualProductVersion <= int.Parse(keyFile.ProductVersionMajor))
                        {
                            // A trial key is accepted for any domain and is not checked for
                            // expiry, since the expiry step below applies only to a Licensed
                            // result.
                            if (keyFile.CustomerName == "Trial Version")
                            {
                                if (licenceData.DoDebug == true)
                                {
                                    licenceData.DebugData = "Trial Version Found";
                                }
                                rc = LicenceStatusEnum.Demo;
                            }
                            else
                            {
                                // Check for a main domain name matching the production domain name
                                if (keyFile.MainDomainExists("*") && keyFile.IsExpired == false)
                                {
                                    // A "*" main domain on an unexpired key covers every host. An
                                    // expired wildcard key falls through to the host or domain
                                    // checks instead.
                                    rc = LicenceStatusEnum.EnterpriseLicence;
                                }
                                else
                                {
                                    // A key carrying a host identifier is checked against this
                                    // installation's identifier and host portal aliases, not only
                                    // the request domain.
                                    if (keyFile.HostGuid != null && keyFile.HostGuid.Length > 0)
                                    {
                                        rc = CheckHostLicence(licenceData, keyFile);
                                    }
                                    else
                                    {
                                        // Check using production url
                                        rc = CheckForValidUrl(licenceData.RequestingUri, keyFile);

                                        // Each debug message takes the request URL through {0}.
                                        // The Licensed case leaves an empty string, so nothing
                                        // visible is appended.
                                        string debug = "";
                                        if (licenceData.DoDebug == true)
                                        {
                                            string url = licenceData.RequestingUri.ToString();
                                            switch (rc)
                                            {
                                                case LicenceStatusEnum.EnterpriseLicence:
                                                    debug = "Enterprise Licence covers {0}";
                                                    break;
                                                case LicenceStatusEnum.InvalidLicence:
                                                    debug = "Licence is invalid : {0}";
                                                    break;
                                                case LicenceStatusEnum.ExpiredLicence:
                                                    DateTime expireDate = DateTime.MinValue;
                                                    if ( DateTime.TryParse(keyFile.ExpiryDate, out expireDate) )
                                                    {
                                                        debug = "Licence is expired : " + expireDate.ToShortDateString() + " : {0}";
                                                    }
                                                    else
                                                    {
                                                        debug = "Licence is expired : {0}";
                                                    }
                                                    break;
                                                case LicenceStatusEnum.Licensed:
                                                    debug = "";
                                                    break;
                                                case LicenceStatusEnum.WrongProduct:
                                                    debug = "Licence is for wrong product " + keyFile.ProductName + " : {0}";
                                                    break;
                                                case LicenceStatusEnum.WrongProductVersion:
                                                    debug = "Licence is for wrong product version " + keyFile.ProductVersionMajor + ".x : {0}";
                                                    break;
                                                case LicenceStatusEnum.Demo:
                                                    debug = "Using Demo Licence : {0}";
                                                    break;
                                                case LicenceStatusEnum.LicenceNotFound:
                                                    debug = "No Licence KeyFile found";
                                                    break;
                                                default:
                                                    debug = "No match found in licence : {0}";
                                                    break;
                                            }
                                            // Appends rather than replaces, so any earlier debug
                                            // text stays in front.
                                            licenceData.DebugData += String.Format(debug, url);
                                        }
                                    }
                                }
                                // Expiry is applied only to a Licensed result, turning it into
                                // ExpiredLicence for host and domain keys; every other status
                                // keeps its value.
                                if (rc == LicenceStatusEnum.Licensed && keyFile.IsExpired == true)
                                {
                                    rc = LicenceStatusEnum.ExpiredLicence;
                                    if (licenceData.DoDebug == true)
                                    {
                                        licenceData.DebugData += " Licence Expired";
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (licenceData.DoDebug == true)
                            {
                                licenceData.DebugData = "Product Version (" + actualProductVersionString + ") Different to Licenced Version (" + actualProductVersionMajor + ")";
                            }
                            // Reached when the running major version is above the key's, e.g.
                            // assembly 4.0 with a key major of 3.
                            rc = LicenceStatusEnum.WrongProductVersion;
                        }
                    }
                    else
                    {
                        // In the debug text, the key's product is labelled Expected and the
                        // configured product is labelled Found.
                        rc = LicenceStatusEnum.WrongProduct;

                        if (licenceData.DoDebug == true)
                        {
                            licenceData.DebugData = "Wrong Product Found : Expected=" + keyFile.ProductName + " Found=" + licenceData.ProductName;
                        }
                    }
                }
                else 
                {
                    // path is null here, so the debug message ends right after the colon.
                    rc = LicenceStatusEnum.LicenceNotFound;

                    if (licenceData.DoDebug == true)
                    {
                        licenceData.DebugData = "Licence Not Found : " + path;
                    }
                }
            }
            catch (branoRo.Licensing.InvalidLicenseFormatException ex)
            {
                // A malformed key gives InvalidLicence. Any other exception, such as a bad version
                // number or a failed alias lookup, gives LicenceFailure below, and both are passed
                // to LogLicenceException.
                rc = LicenceStatusEnum.InvalidLicence;

                if (licenceData.DoDebug == true)
                {
                    licenceData.DebugData = "Invalid Licence Exception : " + ex.Message;
                }

                LogLicenceException(ex);
            }
            catch (Exception exe)
            {
                rc = LicenceStatusEnum.LicenceFailure;

                if (licenceData.DoDebug == true)
                {
                    licenceData.DebugData = "Licence Exception : " + exe.Message;
                }

                LogLicenceException(exe);
            }
            return rc;
        }

        /// <summary>
        /// Builds a tracking link whose id is the UTF-8 bytes of
        /// product~version~status~host~IP~customer, Base64-encoded and then URL-encoded. The status
        /// field is always the name EnterpriseLicence, whatever the real status.
        /// </summary>
        internal static string GetTrackingUrl(string product, string trackingUrl, Uri requestUri, LicenceData licence)
        {
            // Product~Version~Licence~ReferralDomain~ReferralIP~CustomerName
            string version    = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Takes the first address that DNS returns for the request host; the lookup throws if
            // the host cannot be resolved.
            string localIp    = Dns.GetHostAddresses(requestUri.Host)[0].ToString();
            string licenceStr = LicenceStatusEnum.EnterpriseLicence.ToString();
            string data       = product + "~" + version + "~" + licenceStr + "~" + requestUri.Host + "~" + localIp + "~" + licence.CustomerName;
            byte[] dataBytes  = System.Text.Encoding.UTF8.GetBytes(data);
            string dataBase64 = Convert.ToBase64String(dataBytes);

            return trackingUrl + "?id=" + HttpUtility.UrlEncode(dataBase64);
        }

        /// <summary>
        /// Checks the main path first and then the trial path. When neither file exists it returns
        /// null.
        /// </summary>
        private static string GetLicenceFilePath(string path, string trialPath)
        {
            string rc = null;
            // File.Exists returns false rather than throwing for a null or inaccessible path, so
            // such a main path falls through to the trial path.
            if (File.Exists(path) == true)
            {
                rc = path;
            }
            else if (File.Exists(trialPath) == true)
            {
                rc = trialPath;
            }
            return rc;
        }

        /// <summary>
        /// The identifiers must first match ignoring case. The request host is then tried, and
        /// after that every alias of the host portal, stopping at the first Licensed result.
        /// </summary>
        private static LicenceStatusEnum CheckHostLicence(LicenceData licenceData, branoRo.Licensing.LicenceKey licence)
        {
            LicenceStatusEnum rc = LicenceStatusEnum.Unlicensed;

            if (string.Compare(licence.HostGuid, licenceData.HostGUID, true) == 0)
            {
                // If the request host itself is covered, the alias loop is skipped.
                rc = CheckForValidUrl(licenceData.RequestingUri, licence);
                if (rc != LicenceStatusEnum.Licensed)
                {
                    // Not a match, so now check the available host domain names

                    // Get the main host account  
                    string strHostAccount = (string)Globals.HostSettings["HostPortalId"];
                    int iHostAccount;
                    // A missing or non-numeric HostPortalId leaves iHostAccount at 0, so the
                    // aliases of portal 0 are checked.
                    int.TryParse(strHostAccount, out iHostAccount);

                    // Get the  host account aliases
                    PortalAliasController objPortalAliasController = new PortalAliasController();
                    PortalAliasCollection objPortalAliasCollection = objPortalAliasController.GetPortalAliasByPortalID(iHostAccount);
                    if (objPortalAliasCollection != null && objPortalAliasCollection.Count > 0)
                    {
                        // Run through the  host domains checking for a match on any one of them
                        foreach (string key in objPortalAliasCollection.Keys)
                        {
                            Uri hostDomain = new Uri("http://" + objPortalAliasCollection[key].HTTPAlias);
                            // When no alias matches, rc keeps the last alias's result, which can
                            // be InvalidLicence rather than Unlicensed.
                            rc = CheckForValidUrl(hostDomain, licence);
                            if (rc == LicenceStatusEnum.Licensed)
                            {
                                if (licenceData.DoDebug == true)
                                {
                                    licenceData.DebugData = "Host Guid Match, host domain match: " + licenceData.HostGUID + " / licence=" + licence.HostGuid + " dn = " + hostDomain.ToString();
                                }
                                break;
                            }
                            else
                            {
                                if (licenceData.DoDebug == true)
                                {
                                    // Each failed alias overwrites DebugData, so only the last one
                                    // remains.
                                    licenceData.DebugData = "Host Guid Match, host domain no match: " + licenceData.HostGUID + " / licence=" + licence.HostGuid + " dn = " + hostDomain.ToString();
                                }
                            }
                        }
                    }
                }
                else
                {
                    rc = LicenceStatusEnum.Licensed;
                    if (licenceData.DoDebug == true)
                    {
                        licenceData.DebugData = "Host Guid Match Ok : " + licenceData.HostGUID + " / licence=" + licence.HostGuid; 
                    }
                }
            }
            else
            {
                if (licenceData.DoDebug == true)
                {
                    licenceData.DebugData = "No Host Guid Match : " + licenceData.HostGUID + " / licence=" + licence.HostGuid;
                }
                rc = LicenceStatusEnum.Unlicensed;
            }

            return rc;
        }

        private static void LogLicenceException( object ex )
        {
            // Logs at most one exception per exception type per hour. The first exception is
            // logged and stored in the DotNetNuke cache under a type-based key, and later ones of
            // the same type are skipped until that entry expires. The argument is cast to
            // Exception.
            string exCacheKey = "Licence.exception." + ex.GetType().ToString();
            Exception exCache = (Exception)DataCache.GetCache(exCacheKey);
            if (exCache == null)
            {
                Exceptions.LogException((Exception)ex);
                DataCache.SetCache(exCacheKey, ex, DateTime.Now.AddHours(1));
            }
        }

        private static LicenceStatusEnum CheckForValidUrl(Uri requestUri, branoRo.Licensing.LicenceKey licenceFile)
        {
            LicenceStatusEnum rc = LicenceStatusEnum.Unlicensed;

            // Check for a main domain name matching the production domain name
            if (licenceFile.MainDomainExists(requestUri.Host) == true)
            {
                if (licenceFile.IsValid(1.4) == true)
                {
                    rc = LicenceStatusEnum.Licensed;
                }
                else
                {
                    rc = LicenceStatusEnum.InvalidLicence;
                }
            }
            else
            {
                string testDomain = requestUri.Host;
                // A single-label host such as localhost has no dot, so only the first lookup
                // applies to it.
                if (testDomain.Contains(".") == true)
                {
                    int pos = testDomain.IndexOf('.');
                    testDomain = testDomain.Substring(pos + 1);
                    if (licenceFile.MainDomainExists(testDomain) == true)
                    {
                        if (licenceFile.IsValid(1.4) == true)
                        {
                            // Check for a main domain name matching the production domain name
                            rc = LicenceStatusEnum.Licensed;
                        }
                        else
                        {
                            rc = LicenceStatusEnum.InvalidLicence;
                        }
                    }
                }
            }

            return rc;
        }

        /// <summary>
        /// Converts a status and licence info into short codes. For example, Licensed with type
        /// "Three", 3 live and 2 test domains gives "l" and "3d/3/2". A status without a case stays
        /// "uk", and an unrecognised type such as "Host Trial" is passed through unchanged.
        /// </summary>
        internal static void GetLicenceSummary(LicenceStatusEnum isLicensed, LicenceInfo licence, out string summary, out string licenceType)
        {
            summary = "uk";
            switch (isLicensed)
            {
                case LicenceStatusEnum.Demo:
                    summary = "d";
                    break;
                case LicenceStatusEnum.EnterpriseLicence:
                    summary = "el";
                    break;
                case LicenceStatusEnum.ExpiredLicence:
                    summary = "ex";
                    break;
                case LicenceStatusEnum.InvalidLicence:
                    summary = "il";
                    break;
                case LicenceStatusEnum.LicenceFailure:
                    summary = "lf";
                    break;
                case LicenceStatusEnum.LicenceNotFound:
                    summary = "lnf";
                    break;
                case LicenceStatusEnum.Licensed:
                    summary = "l";
                    break;
                case LicenceStatusEnum.Unlicensed:
                    summary = "ul";
                    break;
                case LicenceStatusEnum.WrongProduct:
                    summary = "wp";
                    break;
                case LicenceStatusEnum.WrongProductVersion:
                    summary = "wpv";
                    break;
            }

            licenceType = "uk";
            // The second field of the result holds the live-domain count and the third the
            // test-domain count.
            string testDomains = licence.LiveDomains.ToString();
            string liveDomains = licence.TestDomains.ToString();
            switch ( licence.LicenceType ) 
            {
                case "Host":
                    licenceType = "h";
                    break;
                case "Enterprise":
                    licenceType = "e";
                    break;
                // Word and digit spellings of the same count map to one code, e.g. "Three" and "3"
                // both give "3d".
                case "Three":
                case "3":
                    licenceType = "3d";
                    break;
                case "One":
                case "Single":
                case "1":
                    licenceType = "1d";
                    break;
                case "Four":
                    licenceType = "4d";
                    break;
                case "Five":
                case "5":
                    licenceType = "5d";
                    break;
                case "50":
                case "Fifty":
                    licenceType = "50d";
                    break;
                default:
                    licenceType = licence.LicenceType;
                    break;
            }

            {
                string s     = licenceType;
                // Produces the final form code/live/test, e.g. "h/1/0".
                licenceType  = s + "/" + testDomains + "/" + liveDomains;
            }
        }


    }
}
