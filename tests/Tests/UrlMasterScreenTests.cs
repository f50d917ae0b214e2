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

        private string WebConfig
        {
            get { return File.ReadAllText(Path.Combine(site.RunDirectory, "site/web.config")); }
        }

        /// <summary>
        /// Applies the options (making UrlMaster the rewriter) and waits for the site to restart.
        /// </summary>
        internal static WebForm Apply(Dictionary<string, string> changes)
        {
            WebForm web = new WebForm().Get(Options).Post(changes, "ctr2$btnApply");
            WaitForSite();
            return web;
        }

        internal static void WaitForSite()
        {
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
            Apply(new Dictionary<string, string> { { "ctr2$chkRedirectWrongCase", "on" } });
            string config = WebConfig;
            Assert.Contains("type=\"branoRo.DNN.Modules.UrlMaster.UrlRewriteModule, branoRo.UrlMaster.FriendlyUrlProvider\"", config);
            Assert.Contains("<friendlyUrl defaultProvider=\"branoRo.UrlMaster\">", config);
            Assert.Contains("redirectWrongCase=\"true\"", config);
            Assert.Contains("checked=\"checked\" /><label for=\"ctr2_chkRedirectWrongCase\"", new WebForm().Get(Options).Page);
        }

        [Fact]
        public void ShowGeneratedUrlGivesThePagesFriendlyUrlForEachAlias()
        {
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
            Apply(new Dictionary<string, string>());
            WebForm web = new WebForm().Get(SiteFixture.Site + "/Default.aspx?tabid=2");
            Assert.Equal(301, web.Status);
            Assert.Equal(SiteFixture.Site + "/About-Us.aspx", web.Location);
            Assert.Equal("About Us", web.Get(web.Location).Title);
            Assert.Equal(404, web.Get(SiteFixture.Site + "/no-such-page.aspx").Status);
            WebForm log = new WebForm().Get(PageList + "&mid=1&ctl=Site404Log");
            Assert.Contains(SiteFixture.Site + "/no-such-page.aspx", log.Text);
        }

        [Fact]
        public void PageSearchHandlerAnswersTheMatchingPagesAsJson()
        {
            WebForm web = new WebForm().Get(SiteFixture.Site + "/DesktopModules/branoRo.UrlMaster/TabSingleSelectHandler.ashx?portalid=0&pager=search&page=1&pageSize=10&search=Us");
            Assert.Equal("{ \"page\" : 1, \"tabs\" : [{\"tabid\":2,\"tabname\":\"About Us\"}], \"numPages\" : 1 }", web.Page);
        }

        [Fact]
        public void LicenceScreensRefuseEveryLicence()
        {
            WebForm web = new WebForm().Get(PageList + "&mid=1&ctl=LicenceDetails");
            Assert.Contains("No Licence file was found for the product", web.Text);
        }
    }
}
