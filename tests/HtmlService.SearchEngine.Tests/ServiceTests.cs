/*
 * Covers the engines' site counts, keyword index and mobile rank checks, EngineManager's
 * multi-engine calls, domain expiry, and keyword density. Every call goes through the stub site
 * that SearchSiteFixture starts. The expected values match the stub's fixed pages, so changes to
 * the parsing must keep these numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace HtmlService.SearchEngine.Tests
{
    [Collection("SearchSite")]
    public class ServiceTests
    {
        [Fact]
        public void SiteCountOfEachEngine()
        {
            SiteResult baidu = new BaiduEngine().GetSite("example.com");
            // Only Baidu is checked for a site time here.
            Assert.Equal("2026-04-15", baidu.SiteTime);
            var results = new Dictionary<string, SiteResult>
            {
                { "baidu", baidu },
                { "bing", new BingEngine().GetSite("example.com") },
                { "google", new GEngine().GetSite("example.com") },
                { "360", new SoEngine().GetSite("example.com") },
                { "sogou", new SogouEngine().GetSite("example.com") },
            };
            foreach (var pair in results)
            {
                // Each engine labels its result with the same lower-case key that EngineManager
                // uses, "360" included.
                Assert.Equal(pair.Key, pair.Value.Engine);
                // SiteNum is kept as text, not a number.
                Assert.Equal("3", pair.Value.SiteNum);
                Assert.True(pair.Value.IsDomainInFirst, pair.Key);
            }
            // Youdao is checked apart from the others because EngineManager's dictionary does not
            // include it.
            SiteResult youdao = new YoudaoEngine().GetSite("example.com");
            Assert.Equal("3", youdao.SiteNum);
            Assert.True(youdao.IsDomainInFirst);

            // A site served over https, asked for with its www prefix.
            foreach (SearchEngine engine in new SearchEngine[] { new BaiduEngine(), new BingEngine(), new GEngine(), new SoEngine(), new SogouEngine(), new YoudaoEngine() })
                Assert.True(engine.GetSite("www.tidepool.org").IsDomainInFirst, engine.GetType().Name);
            // Each count follows a redirect, whose connection must be given back.
            for (int i = 0; i < 21; i++)
                Assert.NotNull(new BaiduEngine().GetSite("example.com"));
        }

        [Fact]
        public void EngineManagerSiteCountFillsEveryEngine()
        {
            Dictionary<string, SiteResult> sites = EngineManager.GetSite("example.com");
            // Assert.Equal compares the keys as a sequence, so the order baidu, google, 360,
            // sogou, bing is part of the contract, and Youdao is left out.
            Assert.Equal(new[] { "baidu", "google", "360", "sogou", "bing" }, sites.Keys);
            foreach (var pair in sites)
            {
                Assert.Equal(pair.Key, pair.Value.Engine);
                Assert.Equal("3", pair.Value.SiteNum);
            }
        }

        [Fact]
        public void KeywordIndex()
        {
            foreach (SearchEngine engine in new SearchEngine[] { new SoEngine(), new YoudaoEngine() })
            {
                // The 360 and Youdao engines both parse the same stub data into integer indexes
                // and percentage strings with two decimals and a sign.
                IndexResult index = engine.GetIndexRate("widget");
                Assert.Equal(1935, index.week_index);
                Assert.Equal(1950, index.month_index);
                Assert.Equal("-18.41%", index.week_year_ratio);
                Assert.Equal("-0.81%", index.month_chain_ratio);
                // A keyword with no index data gives null instead of an empty result.
                Assert.Null(engine.GetIndexRate("unheardof"));
            }
        }

        [Fact]
        public void MobileRankChecks()
        {
            Assert.Equal(14, new Mobile_360().SearchWord("widget", "example.com").Rank);
            Assert.Equal(14, new Mobile_Baidu().SearchWord("widget", "example.com").Rank);
            Assert.Equal(14, new Mobile_Sogou().SearchWord("widget", "example.com").Rank);
            Assert.Equal(14, new Mobile_UC().SearchWord("widget", "example.com").Rank);
            // UC finds domains at rank 1 and rank 11 as well as 14.
            Assert.Equal(1, new Mobile_UC().SearchWord("widget", "widgetworld.com").Rank);
            Assert.Equal(11, new Mobile_UC().SearchWord("widget", "lumen11.net").Rank);
            // A domain that is not found gives a result with Rank 0, not null.
            Assert.Equal(0, new Mobile_360().SearchWord("widget", "absent.org").Rank);
        }

        [Fact]
        public void EngineManagerRanksEveryEngine()
        {
            Dictionary<string, SearchResult> ranks = EngineManager.Overshot("widget", "example.com");
            // Unlike the site counts, the rank check leaves Google out of its keys.
            Assert.Equal(new[] { "baidu", "360", "sogou", "bing" }, ranks.Keys);
            Assert.All(ranks.Values, r => Assert.Equal(14, r.Rank));

            // The keyword and domain lists are paired by index, and each pair gets its own engine
            // dictionary in the same order: "widget" ranks 14 and "gadget" ranks 1.
            List<Dictionary<string, SearchResult>> many = EngineManager.GetMultiKeyWordSearchResult(
                new List<string> { "widget", "gadget" }, new List<string> { "example.com", "example.com" });
            Assert.All(many[0].Values, r => Assert.Equal(14, r.Rank));
            Assert.All(many[1].Values, r => Assert.Equal(1, r.Rank));

            List<SearchResult> baidu = EngineManager.MutiOvershotOnlyBaidu(
                new List<string> { "widget", "widget" }, new List<string> { "example.com", "widgetworld.com" });
            // Results come back in input order, one for each keyword and domain pair.
            Assert.Equal(new[] { 14, 1 }, baidu.Select(r => r.Rank));

            // More keywords than one wait takes handles; the refused rank-check proxy ends each lookup at once.
            try
            {
                EngineManager.SetWebProxy("127.0.0.1", 9);
                // All 65 lookups must still return a result with Rank 0, so failures leave no gaps
                // in the list and no nulls.
                Assert.Equal(65, EngineManager.MutiOvershotOnlyBaidu(Enumerable.Repeat("widget", 65).ToList(), Enumerable.Repeat("example.com", 65).ToList()).Count(r => r.Rank == 0));
            }
            finally
            {
                EngineManager.ClearWebProxy();
            }
        }

        [Fact]
        public void DomainExpiry()
        {
            Domain live = Domain.GetDomainInfo("www.example.com");
            Assert.Equal("2030-03-01", live.ExpiresTime);
            // The period text counts whole days from today to the expiry date. Once the date has
            // passed, it counts the days since instead.
            Assert.Equal(string.Format("还有{0}天过期", (new DateTime(2030, 3, 1) - DateTime.Today).Days), live.ExpiresPeriod);
            Assert.Equal(string.Format("已经过期{0}天", (DateTime.Today - new DateTime(2020, 1, 15)).Days), Domain.GetDomainInfo("oldsite.net").ExpiresPeriod);
            // A domain with no record gives null.
            Assert.Null(Domain.GetDomainInfo("absent.org"));
        }

        [Fact]
        public void KeywordDensity()
        {
            List<SeoData> data = SeoInfo.GetSeoInfo("www.example.com");
            Assert.Equal(new[] { "widget", "gadget" }, data.Select(d => d.KeyWord));
            // Frequencies are strings, in the same order as the keywords.
            Assert.Equal(new[] { "4", "5" }, data.Select(d => d.Frequency));
            Assert.Equal("关键词：widget,出现频率:4,密度:7.64%; 关键词：gadget,出现频率:5,密度:9.55%; ", SeoInfo.GetSeoInfoString("example.com"));
            // A site with no keywords gives an empty string.
            Assert.Equal("", SeoInfo.GetSeoInfoString("widgetworld.com"));
        }

        [Fact]
        public void BaiduShotTimeOfADomain()
        {
            Assert.Equal("2026-04-15", new BaiduEngine().GetDomainShotTime("example.com"));
        }
    }
}
