/*
 * Runs the site's module URL providers through UrlMaster in the hosted application: friendly URLs
 * for the Blog, Store and Properties pages (tabs 4, 5 and 6) are generated, rewritten back to
 * their query strings, and reached by 301 from unfriendly requests. FriendlyUrl and Rewrite make a
 * request current and then call GetImprovedFriendlyUrl or ProcessTestRequest with the current
 * settings. Some tests instead build a provider with their own attributes and call
 * ChangeFriendlyUrl directly, emptying HttpRuntime.Cache first. The test that adds products
 * removes them and clears the cache again in finally; the settings-screen theory works over HTTP
 * and reads web.config.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using branoRo.DNN.Modules.UrlMaster;
using branoRo.DNN.Modules.UrlMaster.Entities;
using DotNetNuke.Entities.Tabs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The module providers (Blog, Catalook, Property Agent) as UrlMaster runs them for the example site's Blog, Store
    /// and Properties pages, and their settings controls in the provider settings screen.
    /// </summary>
    [Collection("site")]
    public class ProviderTests
    {
        private readonly SiteFixture site;

        public ProviderTests(SiteFixture site)
        {
            this.site = site;
        }

        internal static string FriendlyUrl(int tabId, string path)
        {
            SiteFixture.Request(SiteFixture.Site + "/Default.aspx?tabid=" + tabId);
            List<string> messages;
            return UrlMasterController.GetImprovedFriendlyUrl(new TabController().GetTab(tabId), path, "Default.aspx", "127.0.0.1:8081", false, UrlMasterController.GetCurrentSettings(false, true, 0), out messages);
        }

        /// <summary>
        /// Feeds url through the rewriting pipeline as a GET and returns what it decided: the
        /// action, the rewrite path, the final URL and, appended to DebugMessages, the messages the
        /// run produced.
        /// </summary>
        internal static UrlAction Rewrite(string url)
        {
            SiteFixture.Request(url);
            // Plain http at application root '/', with the test folder as the physical path.
            UrlAction result = new UrlAction("http://", "/", AppDomain.CurrentDomain.BaseDirectory);
            // The cached dictionary is bypassed, so the lookup does not depend on what earlier
            // requests cached.
            result.BypassCachedDictionary = true;
            Uri uri = new Uri(url);
            List<string> messages;
            UrlMasterController.ProcessTestRequest("GET", uri, result, System.Web.HttpUtility.ParseQueryString(uri.Query), UrlMasterController.GetCurrentSettings(false, true, 0), out messages);
            result.DebugMessages.AddRange(messages);
            return result;
        }

        [Fact]
        public void BlogEntryUrlIsGeneratedRewrittenAndRedirectedTo()
        {
            site.Run(() =>
            {
                Assert.Equal(SiteFixture.Site + "/Blog/post/Hello-World.aspx", FriendlyUrl(4, "Default.aspx?TabId=4&EntryId=1"));
                Assert.Equal("Default.aspx?TabId=4&EntryId=1", Rewrite(SiteFixture.Site + "/Blog/post/Hello-World.aspx").RewritePath);
                // The unfriendly form, with lower-case tabid, answers 301 to the friendly entry
                // URL that the first assertion generated.
                UrlAction redirect = Rewrite(SiteFixture.Site + "/Default.aspx?tabid=4&EntryId=1");
                Assert.Equal(UrlAction.ActionType.Redirect301, redirect.Action);
                Assert.Equal(SiteFixture.Site + "/Blog/post/Hello-World.aspx", redirect.FinalUrl);
            });
        }

        [Fact]
        public void BlogUrlStylesNameBlogsCategoriesTagsAndDatedEntries()
        {
            site.Run(() =>
            {
                // A blog is named by its title, and categories and tags go under '/category/' and
                // '/tag/' segments.
                Assert.Equal(SiteFixture.Site + "/Blog/Johns-Notes.aspx", FriendlyUrl(4, "Default.aspx?TabId=4&BlogId=1"));
                Assert.Equal(SiteFixture.Site + "/Blog/category/news.aspx", FriendlyUrl(4, "Default.aspx?TabId=4&catid=1"));
                Assert.Equal(SiteFixture.Site + "/Blog/tag/seo.aspx", FriendlyUrl(4, "Default.aspx?TabId=4&tagid=1"));
                // a change of the provider's settings restarts the site, which empties the cache
                foreach (System.Collections.DictionaryEntry cached in System.Web.HttpRuntime.Cache)
                {
                    System.Web.HttpRuntime.Cache.Remove((string)cached.Key);
                }
                // A provider built directly from attributes: postPath puts 'archive' where the
                // default URL had 'post', and Date_Style puts the entry's date, as year, month and
                // day segments, before its title.
                NameValueCollection attributes = new NameValueCollection();
                attributes["postPath"] = "archive";
                attributes["blogPostUrlStyle"] = "Date_Style";
                var provider = new branoRo.DNN.Modules.BlogFriendlyUrlProvider.BlogModuleProvider("dated", attributes, 0);
                string endingPageName = "Default.aspx";
                bool useDnnPagePath;
                List<string> messages = new List<string>();
                // '-' replaces punctuation and spaces in the title; ChangeFriendlyUrl returns only
                // the module's part of the path, without the page path or the extension.
                FriendlyUrlOptions options = new FriendlyUrlOptions { PunctuationReplacement = "-", PageExtension = ".aspx" };
                // endingPageName and messages go by ref and the provider may change them;
                // useDnnPagePath comes back through out and is not checked.
                Assert.Equal("/archive/2026/02/20/Friendly-Urls-in-DNN", provider.ChangeFriendlyUrl(new TabController().GetTab(4), "/EntryId/2", options, "en-US", ref endingPageName, out useDnnPagePath, ref messages));
            });
        }

        [Fact]
        public void CatalookProductAndCategoryUrlsAreGeneratedRewrittenAndRedirectedTo()
        {
            site.Run(() =>
            {
                Assert.Equal(SiteFixture.Site + "/Store/Red-Shirt.aspx", FriendlyUrl(5, "Default.aspx?TabId=5&ProductId=1"));
                // Only the productID=1 part of the rewrite path is checked, in the casing the
                // provider writes.
                Assert.Contains("productID=1", Rewrite(SiteFixture.Site + "/Store/Red-Shirt.aspx").RewritePath);
                Assert.Equal(SiteFixture.Site + "/Store/Shirts.aspx", FriendlyUrl(5, "Default.aspx?TabId=5&CategoryId=1&Level=1"));
                Assert.Contains("CategoryID=1&Level=1", Rewrite(SiteFixture.Site + "/Store/Shirts.aspx").RewritePath);
                UrlAction redirect = Rewrite(SiteFixture.Site + "/Default.aspx?tabid=5&ProductId=2");
                Assert.Equal(UrlAction.ActionType.Redirect301, redirect.Action);
                Assert.Equal(SiteFixture.Site + "/Store/Blue-Shirt.aspx", redirect.FinalUrl);
            });
        }

        [Fact]
        public void CatalookStartingProductIdHiddenListParameterAndHiddenCategoryShapeProductUrls()
        {
            site.Run(() =>
            {
                // The store page is made current before the cache is emptied and the provider
                // built, so the provider is created within that page's request.
                SiteFixture.Request(SiteFixture.Site + "/Default.aspx?tabid=5");
                foreach (System.Collections.DictionaryEntry cached in System.Web.HttpRuntime.Cache)
                {
                    System.Web.HttpRuntime.Cache.Remove((string)cached.Key);
                }
                NameValueCollection attributes = new NameValueCollection();
                // startingProductId 2 leaves product 1, below it, as '/ProductId/1' unchanged,
                // while product 2 gets its name; listParmToHide 0 drops the '/List/0' pair from
                // the result.
                attributes["startingProductId"] = "2";
                attributes["listParmToHide"] = "0";
                var provider = new branoRo.DNN.Modules.CatalookUrlProvider.CatalookModuleProvider("store", attributes, 0);
                TabInfo store = new TabController().GetTab(5);
                FriendlyUrlOptions options = new FriendlyUrlOptions { PunctuationReplacement = "-", PageExtension = ".aspx" };
                string endingPageName = "Default.aspx";
                bool useDnnPagePath;
                List<string> messages = new List<string>();
                Assert.Equal("/ProductId/1", provider.ChangeFriendlyUrl(store, "/ProductId/1", options, "en-US", ref endingPageName, out useDnnPagePath, ref messages));
                Assert.Equal("/Blue-Shirt", provider.ChangeFriendlyUrl(store, "/ProductId/2/List/0", options, "en-US", ref endingPageName, out useDnnPagePath, ref messages));
                // With hideCategoryForProducts the CategoryId and Level pairs are left out of a
                // product's URL, even with a non-numeric Level; the provider is rebuilt so it
                // reads the changed attributes.
                attributes["hideCategoryForProducts"] = "true";
                provider = new branoRo.DNN.Modules.CatalookUrlProvider.CatalookModuleProvider("store", attributes, 0);
                Assert.Equal("/Blue-Shirt", provider.ChangeFriendlyUrl(store, "/ProductId/2/CategoryId/1/Level/a", options, "en-US", ref endingPageName, out useDnnPagePath, ref messages));
                // Emptied again so the next tests do not meet data cached under these attributes.
                foreach (System.Collections.DictionaryEntry cached in System.Web.HttpRuntime.Cache)
                {
                    System.Web.HttpRuntime.Cache.Remove((string)cached.Key);
                }
            });
        }

        /// <summary>
        /// Runs SQL on the site's database (test data of the Catalook tables).
        /// </summary>
        private static void Execute(string sql, params object[] namesAndValues)
        {
            // namesAndValues holds name, value pairs in order, for example '@Id', 3, '@Name',
            // 'Home', so its length must be even; connection and command are disposed when the
            // statement finishes.
            using (SqlConnection connection = new SqlConnection(DotNetNuke.Data.DataProvider.Instance().ConnectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void CatalookProductWhoseUrlClashesTwiceKeepsBothSuffixesInItsLink()
        {
            site.Run(() =>
            {
                SiteFixture.Request(SiteFixture.Site + "/Default.aspx?tabid=5");
                // "Home" clashes with the Home page, then "Home-en-US" with the product before it
                Execute("INSERT INTO CAT_Products VALUES (@Id, 0, 1, @Name, '', '', '')", "@Id", 3, "@Name", "Home en US");
                // Both rows bind their values as parameters; the other columns are filled
                // positionally in the table's column order.
                Execute("INSERT INTO CAT_Products VALUES (@Id, 0, 1, @Name, '', '', '')", "@Id", 4, "@Name", "Home");
                try
                {
                    foreach (System.Collections.DictionaryEntry cached in System.Web.HttpRuntime.Cache)
                    {
                        System.Web.HttpRuntime.Cache.Remove((string)cached.Key);
                    }
                    // 'Home' becomes 'Home-en-US' for the page clash, and the clash with product 3
                    // adds '-p4-en-US' to that, both suffixes kept; the rewrite must map this link
                    // back to product 4.
                    Assert.Equal(SiteFixture.Site + "/Store/Home-en-US-p4-en-US.aspx", FriendlyUrl(5, "Default.aspx?TabId=5&ProductId=4"));
                    Assert.Contains("productID=4", Rewrite(SiteFixture.Site + "/Store/Home-en-US-p4-en-US.aspx").RewritePath);
                }
                finally
                {
                    // Runs even when an assertion fails, removing the products 3 and 4 inserted
                    // above so later tests see the store as before.
                    Execute("DELETE FROM CAT_Products WHERE ProductID > @Id", "@Id", 2);
                    foreach (System.Collections.DictionaryEntry cached in System.Web.HttpRuntime.Cache)
                    {
                        System.Web.HttpRuntime.Cache.Remove((string)cached.Key);
                    }
                }
            });
        }

        [Fact]
        public void PropertyAgentWithoutANoPagePathTabAlwaysUsesThePagePath()
        {
            site.Run(() =>
            {
                SiteFixture.Request(SiteFixture.Site + "/Default.aspx?tabid=6");
                // No attributes name a page that goes without the page path, so
                // AlwaysUsesDnnPagePath answers true.
                var provider = new branoRo.PropertyAgent.ModuleFriendlyUrlProvider.PropertyAgentModuleProvider("homes", new NameValueCollection(), 0);
                Assert.True(provider.AlwaysUsesDnnPagePath(0));
            });
        }

        [Fact]
        public void PropertyAgentIsNotUsedWhileItsLicenceIsRefused()
        {
            site.Run(() =>
            {
                SiteFixture.Request(SiteFixture.Site + "/Default.aspx?tabid=6");
                List<string> messages;
                // With the provider refused, UrlMaster builds the URL itself: the query pairs
                // become '/articleType/ArticleView/articleId/1' after the page path, and the
                // reason is left in the messages.
                string url = UrlMasterController.GetImprovedFriendlyUrl(new TabController().GetTab(6), "Default.aspx?TabId=6&articleType=ArticleView&articleId=1", "Default.aspx", "127.0.0.1:8081", false, UrlMasterController.GetCurrentSettings(false, true, 0), out messages);
                Assert.Equal(SiteFixture.Site + "/Properties/articleType/ArticleView/articleId/1.aspx", url);
                Assert.Contains("branoRo PropertyAgent Friendly Url Provider is not used: its licence is refused for 127.0.0.1", messages);
            });
        }

        /// <summary>
        /// Each row gives the provider name for the query string, a header and the page picker's
        /// empty text expected on the screen, a text box's posted name, the value typed into it,
        /// and the attribute that saving must write to web.config.
        /// </summary>
        [Theory]
        [InlineData("branoRo.BlogFriendlyUrlProvider", "Choose the options you would like this module to apply to DNN Blog module pages on this DNN tab.", "Please submit this page as a new tab so that you are able to set these specific options.", "ctr1$Settings$txtPostPath", "entries", "postPath=\"entries\"")]
        [InlineData("branoRo.CatalookUrlProvider", "Catalook URL Provider Options", "<no tab selected>", "ctr1$Settings$txtStartingProductId", "2", "startingProductId=\"2\"")]
        [InlineData("branoRo.PropertyAgentFriendlyUrlProvider", "Property Agent Friendly Url Provider", "[None]", "ctr1$Settings$txtUrlPath", "homes", "urlPath=\"homes\"")]
        public void ProviderSettingsControlLoadsAndSavesIntoWebConfig(string provider, string header, string noPage, string field, string value, string attribute)
        {
            string screen = UrlMasterScreenTests.PageList + "&mid=1&ctl=ProviderSettings&name=" + provider;
            WebForm web = new WebForm().Get(screen);
            // The page text is the failure message, so a missing field shows what was rendered.
            Assert.True(web.Fields().ContainsKey(field), web.Text);
            Assert.Contains(header, web.Text);
            Assert.Contains(noPage, web.Text);
            web.Post(new Dictionary<string, string> { { field, value } }, "ctr1$btnSave");
            Assert.True(web.Fields().ContainsKey(field), web.Text);
            // Saving wrote web.config, which makes ASP.NET restart the site; the file and a fresh
            // screen are read only once it answers again.
            UrlMasterScreenTests.WaitForSite();
            string config = System.IO.File.ReadAllText(System.IO.Path.Combine(site.RunDirectory, "site/web.config"));
            Assert.Contains(attribute, config);
            // A fresh GET after the restart shows the saved value loaded back into the field.
            Assert.Equal(value, new WebForm().Get(screen).Fields()[field]);
        }
    }
}
