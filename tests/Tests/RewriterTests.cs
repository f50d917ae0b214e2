/*
 * Tests UrlMaster's own URL handling on the example pages: friendly URLs built from page names and
 * query pairs, friendly paths rewritten back to Default.aspx queries, 301s from unfriendly or
 * superseded URLs, custom page URLs, and 404 handling. Each body runs in the hosted application
 * through site.Run. The Rewrite overloads call ProcessTestRequest with either freshly read
 * settings or a settings object the test has altered. They return the UrlAction whose action, tab,
 * rewrite path and final URL the tests check.
 */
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

        /// <summary>
        /// Makes url the current request before reading the settings, then rewrites it.
        /// </summary>
        private static UrlAction Rewrite(string url, out List<string> messages)
        {
            SiteFixture.Request(url);
            return Rewrite(url, UrlMasterController.GetCurrentSettings(false, true, 0), out messages);
        }

        /// <summary>
        /// Does not make url the current request; the caller's request stays current, as in
        /// UnknownPathIsA404, where the first call set it before this one runs with changed
        /// settings.
        /// </summary>
        private static UrlAction Rewrite(string url, FriendlyUrlSettings settings, out List<string> messages)
        {
            UrlAction result = new UrlAction("http://", "/", AppDomain.CurrentDomain.BaseDirectory);
            // The cached dictionary is bypassed so each call looks the path up anew.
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
                // Tab 3, Our Team, sits under About Us: the path is the parent's name then the
                // page's, spaces made hyphens, then foo=bar as '/foo/bar' and '.aspx' last.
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
                // The path pairs come back as query pairs after TabId.
                Assert.Equal("Default.aspx?TabId=3&foo=bar", result.RewritePath);
            });
        }

        [Fact]
        public void UnfriendlyUrlIsRedirectedToTheFriendlyOne()
        {
            site.Run(() =>
            {
                List<string> messages;
                // Requested on the localhost alias, and the redirect keeps that host.
                UrlAction result = Rewrite("http://localhost:8081/Default.aspx?tabid=2", out messages);
                Assert.Equal(UrlAction.ActionType.Redirect301, result.Action);
                Assert.Equal(UrlAction.RedirectReason.Unfriendly_Url_Requested, result.Reason);
                Assert.Equal("http://localhost:8081/About-Us.aspx", result.FinalUrl);
            });
        }

        [Fact]
        public void NavigateUrlMakesFriendlyLinksThroughTheConfiguredProvider()
        {
            site.Run(() =>
            {
                SiteFixture.Request("http://127.0.0.1:8081/Default.aspx?tabid=1");
                // DNN's NavigateURL goes through the configured provider: 'mid=5' becomes
                // '/mid/5', while the Site404Log control URL on tab 8 stays in query form.
                Assert.Equal("http://127.0.0.1:8081/About-Us/Our-Team/mid/5.aspx", DotNetNuke.Common.Globals.NavigateURL(3, "", "mid=5"));
                Assert.Equal("http://127.0.0.1:8081/Default.aspx?TabId=8&ctl=Site404Log&mid=1", DotNetNuke.Common.Globals.NavigateURL(8, "Site404Log", "mid", "1"));
            });
        }

        [Fact]
        public void NamesAreCleanedAndTheExtensionFollowsItsUsage()
        {
            site.Run(() =>
            {
                SiteFixture.Request("http://127.0.0.1:8081/Default.aspx?tabid=2");
                TabInfo tab = new TabController().GetTab(2);
                FriendlyUrlSettings settings = UrlMasterController.GetCurrentSettings(false, true, 0);
                List<string> messages;
                // '_' for spaces, 'Us,Them' swaps Us for Them, and lower case: 'About Us' becomes
                // 'about_them'. PageOnly puts '.aspx' only on a URL with no extra path pairs, so
                // '&a=b' gives '/about_them/a/b' without it; Never drops it from the plain page
                // URL too.
                settings.ReplaceSpaceWith = "_";
                settings.ReplaceCharWithChar = "Us,Them";
                settings.ForceLowerCase = true;
                settings.PageExtensionUsageValue = PageExtensionUsageTypes.PageOnly;
                Assert.Equal("http://127.0.0.1:8081/about_them.aspx", UrlMasterController.GetImprovedFriendlyUrl(tab, "Default.aspx?TabId=2", "Default.aspx", "127.0.0.1:8081", false, settings, out messages));
                Assert.Equal("http://127.0.0.1:8081/about_them/a/b", UrlMasterController.GetImprovedFriendlyUrl(tab, "Default.aspx?TabId=2&a=b", "Default.aspx", "127.0.0.1:8081", false, settings, out messages));
                settings.PageExtensionUsageValue = PageExtensionUsageTypes.Never;
                Assert.Equal("http://127.0.0.1:8081/about_them", UrlMasterController.GetImprovedFriendlyUrl(tab, "Default.aspx?TabId=2", "Default.aspx", "127.0.0.1:8081", false, settings, out messages));
            });
        }

        [Fact]
        public void CustomUrlShowsThePageAndItsStandardUrlAndRedirectsMoveToIt()
        {
            site.Run(() =>
            {
                SiteFixture.Request("http://127.0.0.1:8081/Default.aspx?tabid=1");
                FriendlyUrlSettings settings = UrlMasterController.GetCurrentSettings(false, true, 0);
                TabInfoEx home = UrlMasterController.GetTab(1, true, null, settings);
                TabRedirectInfo custom = new TabRedirectInfo(home.TabRedirects);
                // The next free number is asked for after each Add, so the two redirects get
                // different SeqNums and keys.
                custom.SeqNum = home.TabRedirects.GetNextAvailableSeqNum(true);
                custom.Url = "welcome";
                // Status 200 makes 'welcome' the URL the page is shown at; the 301 entry below is
                // an old address that redirects to it.
                custom.HttpStatus = "200";
                home.TabRedirects.Add(custom);
                TabRedirectInfo old = new TabRedirectInfo(home.TabRedirects);
                old.SeqNum = home.TabRedirects.GetNextAvailableSeqNum(true);
                old.Url = "old-home";
                old.HttpStatus = "301";
                home.TabRedirects.Add(old);
                // Recheck, save, then rebuild the custom URL dictionary, so the generation and
                // rewriting below see the new URLs.
                UrlMasterController.RecheckRedirectsForTab(home, custom.Key, settings);
                UrlMasterController.Save(new Dictionary<int, TabInfoEx> { { 1, home } });
                UrlMasterController.RebuildCustomUrlDict("test", 0);

                Assert.Equal("http://127.0.0.1:8081/welcome.aspx", UrlMasterController.GetImprovedFriendlyUrl(new TabController().GetTab(1), "Default.aspx?TabId=1", "Default.aspx", "127.0.0.1:8081", false));
                List<string> messages;
                Assert.Equal("Default.aspx?TabId=1", Rewrite("http://127.0.0.1:8081/welcome.aspx", out messages).RewritePath);
                // Both the old custom address and the page's standard name Home.aspx now redirect
                // to the custom URL.
                foreach (string moved in new[] { "http://127.0.0.1:8081/old-home.aspx", "http://127.0.0.1:8081/Home.aspx" })
                {
                    UrlAction result = Rewrite(moved, out messages);
                    Assert.Equal(UrlAction.ActionType.Redirect301, result.Action);
                    Assert.Equal("http://127.0.0.1:8081/welcome.aspx", result.FinalUrl);
                }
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
                // No page matched, so TabId stays -1 and there is no rewrite path.
                Assert.Equal(-1, result.TabId);
                Assert.Null(result.RewritePath);
                FriendlyUrlSettings settings = UrlMasterController.GetCurrentSettings(false, true, 0);
                // With a 404 page set, a path matching Regex404 is answered 404 even under an
                // existing page, and rewritten to the 404 page's Default.aspx query.
                settings.TabId404 = 1;
                settings.Regex404 = "/secret";
                result = Rewrite("http://127.0.0.1:8081/About-Us/secret.aspx", settings, out messages);
                Assert.Equal(UrlAction.ActionType.Output404, result.Action);
                Assert.Equal("Default.aspx?TabId=1", result.RewritePath);
            });
        }
    }
}
