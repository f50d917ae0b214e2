using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using branoRo.DNN.Modules.UrlMaster;
using branoRo.DNN.Modules.UrlMaster.Entities;
using DotNetNuke.Entities.Tabs;
using Xunit;

namespace Tests
{
    [Collection("site")]
    public class RewriterTests
    {
        private readonly SiteFixture site;

        public RewriterTests(SiteFixture site)
        {
            this.site = site;
        }

        private static UrlAction Rewrite(string url, out List<string> messages)
        {
            SiteFixture.Request(url);
            FriendlyUrlSettings settings = UrlMasterController.GetCurrentSettings(false, true, 0);
            UrlAction result = new UrlAction("http://", "/", AppDomain.CurrentDomain.BaseDirectory);
            result.BypassCachedDictionary = true;
            Uri uri = new Uri(url);
            NameValueCollection query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            UrlMasterController.ProcessTestRequest("GET", uri, result, query, settings, out messages);
            return result;
        }

        [Fact]
        public void FriendlyUrlOfAChildPageUsesItsParentsNamesAndTheExtension()
        {
            site.Run(() =>
            {
                SiteFixture.Request("http://127.0.0.1:8081/Default.aspx?tabid=3");
                TabInfo tab = new TabController().GetTab(3);
                string url = UrlMasterController.GetImprovedFriendlyUrl(tab, "Default.aspx?TabId=3&foo=bar", "Default.aspx", "127.0.0.1:8081", false);
                Assert.Equal("http://127.0.0.1:8081/About-Us/Our-Team/foo/bar.aspx", url);
            });
        }

        [Fact]
        public void FriendlyUrlIsRewrittenBackToItsPage()
        {
            site.Run(() =>
            {
                List<string> messages;
                UrlAction result = Rewrite("http://127.0.0.1:8081/About-Us/Our-Team/foo/bar.aspx", out messages);
                Assert.Equal(UrlAction.ActionType.Continue, result.Action);
                Assert.Equal(3, result.TabId);
                Assert.Equal("Default.aspx?TabId=3&foo=bar", result.RewritePath);
            });
        }

        [Fact]
        public void UnfriendlyUrlIsRedirectedToTheFriendlyOne()
        {
            site.Run(() =>
            {
                List<string> messages;
                UrlAction result = Rewrite("http://localhost:8081/Default.aspx?tabid=2", out messages);
                Assert.Equal(UrlAction.ActionType.Redirect301, result.Action);
                Assert.Equal(UrlAction.RedirectReason.Unfriendly_Url_Requested, result.Reason);
                Assert.Equal("http://localhost:8081/About-Us.aspx", result.FinalUrl);
            });
        }

        [Fact]
        public void UnknownPathIsA404()
        {
            site.Run(() =>
            {
                List<string> messages;
                UrlAction result = Rewrite("http://127.0.0.1:8081/no-such-page.aspx", out messages);
                Assert.Equal(UrlAction.ActionType.Output404, result.Action);
                Assert.Equal(-1, result.TabId);
            });
        }
    }
}
