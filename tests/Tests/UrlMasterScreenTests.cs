/*
 * Uses the UrlMaster admin screens over HTTP through WebForm, as a browser would. The options
 * screen's controls are named under ctr2 and the page list's under ctr1; the log, uninstall,
 * licence and page search screens are reached the same way. Saves that end in web.config restart
 * the site, so such posts are followed by WaitForSite before the next request or before the file
 * is read. Tests that leave web.config altered write the example's copy back with RestoreWebConfig
 * at their end. One test checks the saved redirect in the database by running a body in the hosted
 * application through site.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The UrlMaster admin screens, used as a browser uses them on the site that start.sh starts.
    /// </summary>
    [Collection("site")]
    public class UrlMasterScreenTests
    {
        internal const string Options = SiteFixture.Site + "/Default.aspx?tabid=10";
        internal const string PageList = SiteFixture.Site + "/Default.aspx?tabid=8";
        private readonly SiteFixture site;

        public UrlMasterScreenTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Read from disk on each use, so it shows the file as the last save left it.
        /// </summary>
        private string WebConfig
        {
            get { return File.ReadAllText(Path.Combine(site.RunDirectory, "site/web.config")); }
        }

        /// <summary>
        /// Applies the options (making UrlMaster the rewriter) and waits for the site to restart.
        /// </summary>
        internal static WebForm Apply(Dictionary<string, string> changes)
        {
            // The screen is loaded first and the changes posted by the Apply button's control
            // name.
            WebForm web = new WebForm().Get(Options).Post(changes, "ctr2$btnApply");
            WaitForSite();
            return web;
        }

        internal static void WaitForSite()
        {
            // Polls up to 60 times, half a second apart (about 30 seconds), until the page list
            // answers 200; web errors while the site restarts are ignored. Sleeping first keeps a
            // restart that has not yet begun from passing as ready. If the site never answers, it
            // returns quietly and the next request fails instead.
            for (int i = 0; i < 60; i++)
            {
                Thread.Sleep(500);
                try
                {
                    if (new WebForm().Get(SiteFixture.Site + "/Default.aspx?tabid=8").Status == 200)
                    {
                        return;
                    }
                }
                catch (System.Net.WebException)
                {
                }
            }
        }

        [Fact]
        public void ApplyWritesTheOptionsAndTheRewriterIntoWebConfig()
        {
            // A checked box is posted with the value 'on'.
            Apply(new Dictionary<string, string> { { "ctr2$chkRedirectWrongCase", "on" } });
            string config = WebConfig;
            Assert.Contains("type=\"branoRo.DNN.Modules.UrlMaster.UrlRewriteModule, branoRo.UrlMaster.FriendlyUrlProvider\"", config);
            Assert.Contains("<friendlyUrl defaultProvider=\"branoRo.UrlMaster\">", config);
            Assert.Contains("redirectWrongCase=\"true\"", config);
            // Reloading the screen shows the box checked, read back from the saved options.
            Assert.Contains("checked=\"checked\" /><label for=\"ctr2_chkRedirectWrongCase\"", new WebForm().Get(Options).Page);
        }

        [Fact]
        public void ShowGeneratedUrlGivesThePagesFriendlyUrlForEachAlias()
        {
            // Page 3 and the query string foo=bar; the answer lists the friendly URL for both site
            // aliases.
            WebForm web = new WebForm().Get(Options).Post(new Dictionary<string, string> { { "ctr2$ctlTestPages$ddlTabs", "3" }, { "ctr2$txtExampleQueryString", "foo=bar" } }, "ctr2$btnSeeExample");
            Assert.Contains("http://127.0.0.1:8081/About-Us/Our-Team/foo/bar.aspx", web.Text);
            Assert.Contains("http://localhost:8081/About-Us/Our-Team/foo/bar.aspx", web.Text);
        }

        [Fact]
        public void TestRewriteGivesThePageAndItsQueryString()
        {
            WebForm web = new WebForm().Get(Options).Post(new Dictionary<string, string> { { "ctr2$txtTestRewrite", SiteFixture.Site + "/About-Us/Our-Team/foo/bar.aspx" } }, "ctr2$btnTestRewrite");
            Assert.Contains("Rewrite Default.aspx?TabId=3&foo=bar Page Our Team", web.Text);
            Assert.Contains("200 - Request OK", web.Text);
        }

        [Fact]
        public void LiveRequestsAreRedirectedRewrittenAndTheirMissesLogged()
        {
            // Empty changes still apply the options, making UrlMaster the live rewriter for the
            // requests below.
            Apply(new Dictionary<string, string>());
            WebForm web = new WebForm().Get(SiteFixture.Site + "/Default.aspx?tabid=2");
            Assert.Equal(301, web.Status);
            Assert.Equal(SiteFixture.Site + "/About-Us.aspx", web.Location);
            Assert.Equal("About Us", web.Get(web.Location).Title);
            // The miss is logged, and the 404 log screen lists its URL.
            Assert.Equal(404, web.Get(SiteFixture.Site + "/no-such-page.aspx").Status);
            WebForm log = new WebForm().Get(PageList + "&mid=1&ctl=Site404Log");
            Assert.Contains(SiteFixture.Site + "/no-such-page.aspx", log.Text);
        }

        [Fact]
        public void PageListSavesANewRedirectOfAPage()
        {
            WebForm web = new WebForm().Get(PageList);
            // Posting __EVENTTARGET with no button acts as the page dropdown's auto postback and
            // switches the list to page 6.
            web.Post(new Dictionary<string, string> { { "ctr1$ctlTabs$ddlTabs", "6" }, { "__EVENTTARGET", "ctr1$ctlTabs$ddlTabs" } }, null);
            web.Post(new Dictionary<string, string>(), "ctr1$btnAddNew");
            string newRow = null;
            // The loop keeps the last field ending in '$txtFriendlyUrl', taken as the row Add New
            // just created.
            foreach (string field in web.Fields().Keys)
            {
                if (field.EndsWith("$txtFriendlyUrl"))
                {
                    newRow = field;
                }
            }
            Assert.Contains("id=\"ctr1_lblIsHidden\">False<", web.Page);
            // "Page and Child pages", an option of a top-level page, is shown as it was saved
            web.Post(new Dictionary<string, string> { { newRow, "homes-for-sale" }, { newRow.Replace("txtFriendlyUrl", "optCustomPortalAliasUsage"), "1" } }, "ctr1$btnSaveRedirects");
            // After saving, the list still shows page 6.
            Assert.Equal("6", web.Fields()["ctr1$hdnTabId"]);
            Assert.Contains("value=\"homes-for-sale\"", web.Page);
            Assert.Matches("optCustomPortalAliasUsage\" value=\"1\" checked=\"checked\"", web.Page);
            site.Run(() =>
            {
                SiteFixture.Request(SiteFixture.Site + "/Default.aspx?tabid=8");
                bool saved = false;
                // Loads page 6 through the module's data provider; |= keeps saved true once any
                // redirect matches the URL and status 301.
                foreach (branoRo.DNN.Modules.UrlMaster.Entities.TabRedirectInfo redirect in branoRo.DNN.Modules.UrlMaster.DataProvider.Instance().GetTab(6).TabRedirects)
                {
                    saved |= redirect.Url == "homes-for-sale" && redirect.HttpStatus == "301";
                }
                Assert.True(saved);
            });
        }

        [Fact]
        public void UninstallRemovesTheRewriterAndSendsTheFeedback()
        {
            Apply(new Dictionary<string, string>());
            string uninstall = Options + "&mid=2&ctl=Uninstall";
            // Removing the configuration rewrites web.config and restarts the site.
            new WebForm().Get(uninstall).Post(new Dictionary<string, string>(), "ctr2$btnRemoveConfiguration");
            WaitForSite();
            string config = WebConfig;
            Assert.DoesNotContain("branoRo.DNN.Modules.UrlMaster.UrlRewriteModule", config);
            Assert.DoesNotContain("name=\"branoRo.UrlMaster\"", config);
            Assert.DoesNotContain("<moduleFriendlyUrl", config);
            // An address that is not valid gets the problem message; a valid one is accepted and
            // the mail lands as a file under site/App_Data/Mail, the first of which is read.
            WebForm web = new WebForm().Get(uninstall).Post(new Dictionary<string, string> { { "ctr2$txtFeedback", "Moving to another host" }, { "ctr2$txtEmail", "not an address" } }, "ctr2$btnSendFeedback");
            Assert.Contains("Looks like there was a problem", web.Text);
            web = new WebForm().Get(uninstall).Post(new Dictionary<string, string> { { "ctr2$txtFeedback", "Moving to another host" }, { "ctr2$txtEmail", "admin@example.test" } }, "ctr2$btnSendFeedback");
            Assert.Contains("Thanks for your feedback", web.Text);
            string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(site.RunDirectory, "site/App_Data/Mail"))[0]);
            Assert.Contains("Moving to another host", mail);
            RestoreWebConfig();
        }

        [Fact]
        public void PageListAddsAndRemovesAPageAsAWholeEntryOfThePathList()
        {
            // the list of pages not redirected holds a page of another path that ends in "/Home"
            File.WriteAllText(Path.Combine(site.RunDirectory, "site/web.config"), File.ReadAllText(Path.Combine(SiteFixture.RepositoryRoot, "example/web.config")).Replace("127.0.0.1,14330", "127.0.0.1,14331").Replace("log404s=\"true\"", "log404s=\"true\" doNotRedirect=\"/Archive/Home;\""));
            WaitForSite();
            // the page list opens on Home
            new WebForm().Get(PageList).Post(new Dictionary<string, string> { { "ctr1$optAllowRedirect", "False" } }, "ctr1$btnSave");
            WaitForSite();
            Assert.Matches("<portal portalId=\"0\"[^>]* doNotRedirect=\"/Archive/Home;/Home;\"", WebConfig);
            new WebForm().Get(PageList).Post(new Dictionary<string, string> { { "ctr1$optAllowRedirect", "True" } }, "ctr1$btnSave");
            WaitForSite();
            Assert.Matches("<portal portalId=\"0\"[^>]* doNotRedirect=\"/Archive/Home;\"", WebConfig);
            RestoreWebConfig();
        }

        [Fact]
        public void PageListSavesTheUserActionAndTheProviderPagesLastChosen()
        {
            // The checked AllTabs radio as the page renders it.
            string allTabs = "value=\"AllTabs\" checked=\"checked\"";
            new WebForm().Get(PageList).Post(new Dictionary<string, string> { { "ctr1$optUserProfileAction", "AllTabs" }, { "ctr1$txtUserProfileParameterName", "user" } }, "ctr1$btnSave");
            WaitForSite();
            WebForm web = new WebForm().Get(PageList);
            Assert.Contains(allTabs, web.Page);
            // none, then another page shown, then all pages again; the Blog provider on pages 4 and 1
            web.Post(new Dictionary<string, string> { { "ctr1$optUserProfileAction", "NoTabs" }, { "ctr1$ctlTabs$ddlTabs", "2" }, { "__EVENTTARGET", "ctr1$ctlTabs$ddlTabs" } }, null);
            // Saves AllTabs again with the first provider row's hidden page list set to pages 4
            // and 1.
            web.Post(new Dictionary<string, string> { { "ctr1$optUserProfileAction", "AllTabs" }, { "ctr1$rptProviders$ctl01$hdnTabs", "4,1" } }, "ctr1$btnSave");
            WaitForSite();
            web = new WebForm().Get(PageList);
            Assert.Contains(allTabs, web.Page);
            // The order 4,1 is kept as posted.
            Assert.Equal("4,1", web.Fields()["ctr1$rptProviders$ctl01$hdnTabs"]);
            // page 1 taken off the Blog provider's pages, and the user action off
            web.Post(new Dictionary<string, string> { { "ctr1$optUserProfileAction", "NoTabs" }, { "ctr1$rptProviders$ctl01$hdnTabs", "4" } }, "ctr1$btnSave");
            WaitForSite();
            web = new WebForm().Get(PageList);
            Assert.Equal("4", web.Fields()["ctr1$rptProviders$ctl01$hdnTabs"]);
            // The AllTabs radio is no longer checked after NoTabs is saved.
            Assert.DoesNotContain(allTabs, web.Page);
        }

        /// <summary>
        /// Puts the example's web.config back, as start.sh lays it out, and waits for the site to
        /// restart.
        /// </summary>
        private void RestoreWebConfig()
        {
            // The example's database port 14330 becomes 14331, as start.sh lays it out for these
            // tests.
            File.WriteAllText(Path.Combine(site.RunDirectory, "site/web.config"), File.ReadAllText(Path.Combine(SiteFixture.RepositoryRoot, "example/web.config")).Replace("127.0.0.1,14330", "127.0.0.1,14331"));
            WaitForSite();
        }

        [Fact]
        public void ApplyAndRevertAnswerWithTheirScreenAndTellWhichProviderIsSet()
        {
            // Three applies in a row, each with a different do-not-redirect regex ('^$0' to
            // '^$2'); every answer must say UrlMaster is set.
            for (int i = 0; i < 3; i++)
            {
                Assert.Contains("The Url Master is set as your Friendly Url Provider", Apply(new Dictionary<string, string> { { "ctr2$txtDoNotRedirectRegex", "^$" + i } }).Text);
            }
            string notSet = "The Url Master is not set as your Friendly Url Provider: the current provider is the Standard DotNetNuke Friendly Url Provider";
            // Revert's own answer already names the standard provider, and after the restart a
            // fresh load says the same.
            Assert.Contains(notSet, new WebForm().Get(Options).Post(new Dictionary<string, string>(), "ctr2$btnRevert").Text);
            WaitForSite();
            Assert.Contains(notSet, new WebForm().Get(Options).Text);
            RestoreWebConfig();
        }

        [Fact]
        public void PortalSettingsAreUsedByShowGeneratedUrlAndTestRewrite()
        {
            // '_' for spaces, saved from the page list, is then used by both the example and the
            // test rewrite on the options screen: 'About Us/Our Team' becomes 'About_Us/Our_Team'.
            Assert.Contains("Changes Saved", new WebForm().Get(PageList).Post(new Dictionary<string, string> { { "ctr1$txtReplaceSpaceWith", "_" } }, "ctr1$btnSave").Text);
            WaitForSite();
            WebForm web = new WebForm().Get(Options).Post(new Dictionary<string, string> { { "ctr2$ctlTestPages$ddlTabs", "3" } }, "ctr2$btnSeeExample");
            Assert.Contains("http://127.0.0.1:8081/About_Us/Our_Team.aspx", web.Text);
            Assert.Contains("http://localhost:8081/About_Us/Our_Team.aspx", web.Text);
            web = new WebForm().Get(Options).Post(new Dictionary<string, string> { { "ctr2$txtTestRewrite", SiteFixture.Site + "/About_Us/Our_Team.aspx" } }, "ctr2$btnTestRewrite");
            Assert.Contains("Rewrite Default.aspx?TabId=3 Page Our Team", web.Text);
            RestoreWebConfig();
        }

        [Fact]
        public void HostScreensOpenFromTheirFriendlyLinksAndPostBackThere()
        {
            new WebForm().Get(PageList).Post(new Dictionary<string, string> { { "ctr1$txtReplaceSpaceWith", "_" } }, "ctr1$btnSave");
            WaitForSite();
            // With friendly admin and host URLs on, the options screen answers with a redirect to
            // its friendly address, 'Friendly Url Settings' spelled with the '_' set just before.
            Apply(new Dictionary<string, string> { { "ctr2$chkFriendlyAdminHostUrls", "on" } });
            WebForm web = new WebForm().Get(Options);
            Assert.Equal(SiteFixture.Site + "/Host/Friendly_Url_Settings.aspx", web.Location);
            web.Get(web.Location);
            // The Uninstall link is taken from the first href with '/ctl/Uninstall/' in the page.
            string uninstall = System.Text.RegularExpressions.Regex.Match(web.Page, "href=\"([^\"]*/ctl/Uninstall/[^\"]*)\"").Groups[1].Value;
            Assert.Equal(SiteFixture.Site + "/Host/Friendly_Url_Settings/ctl/Uninstall/mid/2.aspx", uninstall);
            Assert.Contains("ctr2$btnRemoveConfiguration", new WebForm().Get(uninstall).Page);
            web.Post(new Dictionary<string, string> { { "ctr2$txtTestRewrite", SiteFixture.Site + "/About_Us/Our_Team.aspx" } }, "ctr2$btnTestRewrite");
            // The postback goes to and stays on the friendly host address.
            Assert.Equal(SiteFixture.Site + "/Host/Friendly_Url_Settings.aspx", web.Url);
            Assert.Contains("Rewrite Default.aspx?TabId=3 Page Our Team", web.Text);
            RestoreWebConfig();
        }

        [Fact]
        public void ScreenOpensFromItsControlKeyInAnotherCase()
        {
            // 'uninstall' in lower case still opens the Uninstall screen.
            Assert.Contains("ctr2$btnRemoveConfiguration", new WebForm().Get(Options + "&mid=2&ctl=uninstall").Page);
        }

        [Fact]
        public void PageSearchHandlerAnswersTheMatchingPagesAsJson()
        {
            // Searching 'Us' over page 1 of size 10 matches only About Us, returned as JSON with
            // the page number and page count.
            WebForm web = new WebForm().Get(SiteFixture.Site + "/DesktopModules/branoRo.UrlMaster/TabSingleSelectHandler.ashx?portalid=0&pager=search&page=1&pageSize=10&search=Us");
            Assert.Equal("{ \"page\" : 1, \"tabs\" : [{\"tabid\":2,\"tabname\":\"About Us\"}], \"numPages\" : 1 }", web.Page);
        }

        [Fact]
        public void LicenceScreensRefuseEveryLicence()
        {
            WebForm web = new WebForm().Get(PageList + "&mid=1&ctl=LicenceDetails");
            Assert.Contains("No Licence file was found for the product", web.Text);
            string licence = "<LicenceKey version=\"1.3\"><product name=\"branoRo.UrlMaster\" versionMajor=\"99\" versionMinor=\"0\" />"
                + "<customerInfo><customerName>Example</customerName><customerEmail>admin@example.test</customerEmail></customerInfo>"
                + "<registeredDomains><domain domainName=\"127.0.0.1\" /></registeredDomains><key>AAAA</key></LicenceKey>";
            // Uploading the file answers 302; Location may be relative, so it is resolved against
            // the site root before it is followed.
            web.Get(PageList + "&mid=1&ctl=Licence").PostFile("ctr1$uplLicenseFile", "licence.xml", "text/xml", licence, "ctr1$btnUpload");
            Assert.Equal(302, web.Status);
            web.Get(new Uri(new Uri(SiteFixture.Site), web.Location).AbsoluteUri);
            Assert.Contains("Example", web.Text);
            // The customer name is shown, yet the screen carries no licenced marker and shows a
            // licence error.
            Assert.DoesNotContain("Licenced|", web.Page);
            Assert.Contains("Licence Error", web.Text);
        }
    }
}
