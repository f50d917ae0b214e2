using System;
using System.Collections.Generic;

namespace branoRo.DNN.Modules.UrlMaster
{
    /// <summary>
    /// The outcome of processing one request: the page and portal it is for, the path it is
    /// rewritten to, or the redirect, 404 or 500 to answer with, and the messages gathered.
    /// </summary>
    [Serializable()]
    public class UrlAction
    {
        public enum ActionType
        {
            Continue,
            CheckFor301,
            Redirect301,
            Redirect302,
            Redirect302Now,
            Output404,
            Output500,
            IgnoreRequest
        }

        public enum RedirectReason
        {
            Not_Redirected,
            Unfriendly_Url_Requested,
            Wrong_Case,
            Page_Redirect,
            Custom_Redirect,
            Deleted_Page,
            Module_Provider_Redirect
        }

        /// <summary>
        /// The kind of browser that a chosen portal alias serves.
        /// </summary>
        public enum BrowserTypes
        {
            Normal,
            Mobile
        }

        public UrlAction(string scheme, string applicationPath, string physicalPath)
        {
            Scheme = scheme;
            ApplicationPath = applicationPath;
            PhysicalPath = physicalPath;
            Action = ActionType.Continue;
            Reason = RedirectReason.Not_Redirected;
            TabId = -1;
            portalId = -1;
            DebugMessages = new List<string>();
        }

        /// <summary>
        /// The browser type of that name (any case); Normal for an unknown name.
        /// </summary>
        public static BrowserTypes FromString(string value)
        {
            BrowserTypes browserType;
            return Enum.TryParse(value, true, out browserType) ? browserType : BrowserTypes.Normal;
        }

        public string Scheme { get; private set; }
        public string ApplicationPath { get; private set; }
        public string PhysicalPath { get; private set; }
        public ActionType Action { get; set; }
        public RedirectReason Reason { get; set; }
        public int TabId { get; set; }
        public int portalId { get; set; }
        public string HttpAlias { get; set; }
        public int PortalAliasId { get; set; }
        public string CultureCode { get; set; }
        /// <summary>
        /// The path (with query string) the request is rewritten to, for example
        /// "Default.aspx?TabId=42&amp;EntryId=7".
        /// </summary>
        public string RewritePath { get; set; }
        /// <summary>
        /// The absolute url of a redirect.
        /// </summary>
        public string FinalUrl { get; set; }
        public bool BypassCachedDictionary { get; set; }
        public bool RebuildRequested { get; set; }
        public Exception Ex { get; set; }
        public string DebugData { get; set; }
        public List<string> DebugMessages { get; private set; }
    }
}
