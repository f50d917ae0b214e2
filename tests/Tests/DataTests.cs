/*
 * Tests the module's data layer and entities: the 404 log is saved with a size limit and read back
 * a page at a time, redirect collections re-key entries as their sequence numbers or keys change,
 * a page entity survives binary serialization, and a boolean module setting keeps its default.
 * Bodies that reach the database run through site.Run inside the hosted application. Before any
 * data call they make a request current with SiteFixture.Request, so the provider and controller
 * have an HttpContext. The collection and serialization tests work only on objects in memory.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using branoRo.DNN.Modules.UrlMaster;
using branoRo.DNN.Modules.UrlMaster.Entities;
using DotNetNuke.Entities.Tabs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UrlMaster's data provider through the SQL Server stand-in: the 404 log's size limit and
    /// paging; the keyed collections and pages that it fills, and module settings.
    /// </summary>
    [Collection("site")]
    public class DataTests
    {
        private readonly SiteFixture site;

        public DataTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void The404LogKeepsTheNewestEntriesAndIsReadPageByPage()
        {
            site.Run(() =>
            {
                SiteFixture.Request(SiteFixture.Site + "/Default.aspx?tabid=8");
                DateTime start = new DateTime(2026, 5, 1, 10, 0, 0);
                for (int i = 1; i <= 5; i++)
                {
                    Site404LogInfo entry = new Site404LogInfo(null);
                    entry.Site404Id = Guid.NewGuid();
                    entry.RequestDateTime = start.AddMinutes(i);
                    entry.PortalId = 7;
                    entry.Url = "http://127.0.0.1:8081/missing-" + i + ".aspx";
                    // The second argument limits the log: after five saves only the three newest
                    // entries, missing-3 to missing-5, remain, which is what the reads below count
                    // on.
                    DataProvider.Instance().Save404Log(entry, 3);
                }
                // Page 1 of size 2. With 3 rows TotalPages is 2, and the list is newest first, so
                // page 1 holds missing-5 and missing-4 and page 2 only missing-3; GetSite404Logs
                // writes the totals back through the ref argument.
                PagingInfo paging = new PagingInfo(1, 2);
                Site404LogInfoCol first = UrlMasterController.GetSite404Logs(7, start, start.AddDays(1), ref paging);
                Assert.Equal(3, paging.TotalRows);
                Assert.Equal(2, paging.TotalPages);
                Assert.Equal("http://127.0.0.1:8081/missing-5.aspx", first[0].Url);
                Assert.Equal(2, first.Count);
                paging = new PagingInfo(2, 2);
                Site404LogInfoCol second = UrlMasterController.GetSite404Logs(7, start, start.AddDays(1), ref paging);
                Assert.Equal("http://127.0.0.1:8081/missing-3.aspx", ((Site404LogInfo)Assert.Single(second)).Url);
                paging = new PagingInfo(1, 2);
                // Every entry lies within minutes of start, so a window from one to two days later
                // holds none of them.
                Assert.Empty(UrlMasterController.GetSite404Logs(7, start.AddDays(1), start.AddDays(2), ref paging));
            });
        }

        [Fact]
        public void RedirectsKeepTheirKeysWhenReplacedRemovedOrKeyedAnew()
        {
            // Keys follow SeqNum as 'k' plus the number, so these two entries sit under k1 and k2.
            TabRedirectInfoCol redirects = new TabRedirectInfoCol();
            foreach (int seqNum in new[] { 1, 2 })
            {
                TabRedirectInfo redirect = new TabRedirectInfo(redirects);
                redirect.SeqNum = seqNum;
                redirects.Add(redirect);
            }
            TabRedirectInfo replacement = new TabRedirectInfo(redirects);
            replacement.Key = "k3";
            Assert.Equal(3, replacement.SeqNum);
            // Assigning under k1 stores the replacement under its own key k3 and drops k1;
            // changing its SeqNum to 4 then moves it to k4.
            redirects["k1"] = replacement;
            Assert.False(redirects.Contains("k1"));
            Assert.Same(replacement, redirects["k3"]);
            replacement.SeqNum = 4;
            Assert.Same(replacement, redirects["k4"]);
            // Removing a key that is not there leaves both entries, k2 and k4.
            redirects.Remove("k9");
            Assert.Equal(2, redirects.Count);
            Site404LogInfo entry = new Site404LogInfo(null);
            Guid id = Guid.NewGuid();
            // A 404 entry's key is its Guid as text, parsed back into Site404Id.
            entry.Key = id.ToString();
            Assert.Equal(id, entry.Site404Id);
        }

        [Fact]
        public void APageKeepsItsLanguageAndPermanentRedirectThroughSerialization()
        {
            TabInfoEx tab = new TabInfoEx(new TabInfo());
            tab.CultureCode = "de-DE";
            tab.PermanentRedirect = true;
            tab.DefaultLanguageTab = new TabInfoEx(new TabInfo { TabID = 2 });
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, tab);
            stream.Position = 0;
            TabInfoEx copy = (TabInfoEx)formatter.Deserialize(stream);
            Assert.Equal("de-DE", copy.CultureCode);
            Assert.True(copy.PermanentRedirect);
            Assert.Equal(2, copy.DefaultLanguageTab.TabID);
        }

        [Fact]
        public void AModuleSettingReadTwiceKeepsItsDefault()
        {
            site.Run(() =>
            {
                SiteFixture.Request(SiteFixture.Site + "/Default.aspx?tabid=8");
                // Both reads must give the passed default true; the second shows that the first
                // read did not leave another value behind.
                DotNetNuke.Entities.Modules.PortalModuleBase module = new DotNetNuke.Entities.Modules.PortalModuleBase();
                Assert.True(UIController.GetSettingBool(module, "ShowDeleted", true));
                Assert.True(UIController.GetSettingBool(module, "ShowDeleted", true));
            });
        }
    }
}
