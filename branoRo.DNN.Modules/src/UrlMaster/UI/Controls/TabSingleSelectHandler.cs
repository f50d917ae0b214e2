/*
 * Answers an HTTP request with one page of a portal's tabs as JSON, for use in a single-select
 * picker. ProcessRequest reads the paging, filter and search values from the request and turns the
 * pager command into a target page number. It then asks GetTabsCollection for that page.
 * GetTabsCollection calls TabSingleSelectController.GetTabs and reduces each result to a TabData
 * holding only a name and an id. The list is serialized and wrapped in an object with page, tabs
 * and numPages, and the response is marked uncacheable.
 */
namespace branoRo.DNN.Modules.UrlMaster.UI.Controls
{
    using System;

    public class TabSingleSelectHandler : System.Web.IHttpHandler
    {
        public void ProcessRequest(System.Web.HttpContext context)
        {
            int page = 1;
            int tabsPerPage = 10;
            string pager = null;
            int portalId = 0;
            int pages = 1;
            // Missing or unparsable values fall back to page 1, one page and ten tabs per page. A
            // bad portalid becomes 0, because TryParse sets its out value to 0 when it fails.
            if (!int.TryParse(context.Request["page"], out page)) page = 1;
            if (!int.TryParse(context.Request["pages"], out pages)) pages = 1;
            if (!int.TryParse(context.Request["pageSize"], out tabsPerPage)) tabsPerPage = 10;
            pager = context.Request["pager"];
            bool showAdmin = GetBoolValue("showAdmin", context.Request);
            bool showHost = GetBoolValue("showHost", context.Request);
            bool showDeleted = GetBoolValue("showDeleted", context.Request);
            bool showExpired = GetBoolValue("showExpired", context.Request);
            int.TryParse(context.Request["portalid"], out portalId);
            string searchString = context.Request["search"];
            // pageNum stays 0 when pager is absent or holds an unrecognised command, and that 0
            // goes to GetTabs unchanged. For example, with page=3 and pages=5, next gives 4; next
            // at page 5 stays 5; prev at page 1 stays 1.
            int pageNum = 0;
            if (pager != null)
            {
                if (!(pager == "first"))
                {
                    if (pager == "prev")
                    {
                        if (page > 1)
                        {
                            pageNum = page - 1;
                        }
                        else
                        {
                            pageNum = page;
                        }
                    }
                    else if (pager == "next")
                    {
                        if (page < pages)
                        {
                            pageNum = page + 1;
                        }
                        else
                        {
                            pageNum = page;
                        }
                    }
                    else if (pager == "last")
                    {
                        pageNum = pages;
                    }
                    else if (pager == "search")
                    {
                        pageNum = page;
                    }
                }
                else
                {
                    pageNum = 1;
                }
            }
            // No-cache, no-store and an expiry in the past keep browsers and proxies from reusing
            // an earlier page of results.
            context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            context.Response.Cache.SetNoStore();
            context.Response.Cache.SetExpires(DateTime.MinValue);
            context.Response.ContentType = "application/json";
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            int numPages = 0;
            System.Collections.Generic.List<TabData> tabsCollection = this.GetTabsCollection(pageNum, tabsPerPage, portalId, searchString, showHost, showAdmin, showDeleted, showExpired, out numPages);
            // When the controller reports no pages, page is reported as 0 rather than as a page
            // that holds nothing.
            if (numPages == 0)
            {
                pageNum = 0;
            }
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            serializer.Serialize(tabsCollection, output);
            // The outer object is built by formatting a string around the serialized list, and the
            // doubled braces become literal braces. page and numPages are ints, so they need no
            // escaping.
            context.Response.Write(string.Format("{{ \"page\" : {0}, \"tabs\" : {1}, \"numPages\" : {2} }}", pageNum, output.ToString(), numPages));
        }

        /// <summary>
        /// A missing or unparsable value counts as false. bool.TryParse accepts "true" and "false"
        /// in any letter case.
        /// </summary>
        private static bool GetBoolValue(string name, System.Web.HttpRequest request)
        {
            string value = request[name];
            if (value == null)
            {
                return false;
            }
            bool result = false;
            if (bool.TryParse(value, out result))
            {
                return result;
            }
            return false;
        }

        private System.Collections.Generic.List<TabData> GetTabsCollection(int pageNum, int tabsPerPage, int portalId, string searchString, bool showHost, bool showAdmin, bool showDeleted, bool showExpired, out int numPages)
        {
            System.Collections.Generic.List<TabData> list = new System.Collections.Generic.List<TabData>();
            numPages = 1;
            bool selTabIdFound;
            System.Collections.Generic.List<TabBasicInfo> tabs = TabSingleSelectController.GetTabs(portalId, searchString, showAdmin, showHost, showDeleted, showExpired, pageNum, tabsPerPage, out numPages, -1, out selTabIdFound);
            if (tabs != null)
            {
                foreach (TabBasicInfo info in tabs)
                {
                    TabData item = null;
                    // An empty or null search uses TabNameWithSpacer, while any search text uses
                    // the plain TabName.
                    if ((searchString == null) || (searchString == string.Empty))
                    {
                        item = new TabData(info.TabNameWithSpacer, info.TabId);
                    }
                    else
                    {
                        item = new TabData(info.TabName, info.TabId);
                    }
                    list.Add(item);
                }
                return list;
            }
            // A null result from the controller gives an empty list and zero pages, which
            // ProcessRequest then reports as page 0.
            numPages = 0;
            selTabIdFound = false;
            return list;
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET use a new handler instance for each request.
                return false;
            }
        }

        /// <summary>
        /// JavaScriptSerializer takes the JSON keys from the property names, so tabid and tabname
        /// are the keys the client receives.
        /// </summary>
        private class TabData
        {
            private string _tabname;
            private int _tabid;

            internal TabData(string name, int id)
            {
                this._tabname = name;
                this._tabid = id;
            }

            public int tabid
            {
                get
                {
                    return this._tabid;
                }
            }

            public string tabname
            {
                get
                {
                    return this._tabname;
                }
            }
        }
    }
}
