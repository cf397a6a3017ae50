/*
 * Runs each engine's rank check and Baidu's competition scan against the stub search site that
 * SearchSiteFixture starts, which serves fixed pages. Some tests swap the process-wide default
 * proxy or EngineManager's rank-check proxy to force failures. They restore both in finally
 * blocks, because every test in the "SearchSite" collection depends on the fixture's proxy.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace HtmlService.SearchEngine.Tests
{
    [Collection("SearchSite")]
    public class RankTests
    {
        private const string BaiduTemplate = "https://www.baidu.com/s?wd={0}&&rn=50";

        /// <summary>
        /// Holds the checks shared by engines that fill a screenshot: a rank of 14 with its title,
        /// 60 records, and a saved shot file of at least 3 KB. The shot time differs by engine, so
        /// it is passed in.
        /// </summary>
        private static void AssertFound(SearchResult result, string shotTime)
        {
            Assert.Equal(14, result.Rank);
            Assert.Equal("Example widgets and gadgets", result.Title);
            Assert.Equal(60, result.RecordCount);
            Assert.True(new FileInfo(result.ShotAddress).Length >= 3 * 1024);
            Assert.Equal(shotTime, result.ShotTime);
        }

        [Fact]
        public void BaiduRankCheck()
        {
            SearchResult result = new BaiduEngine().Overshot("widget", "www.example.com", BaiduTemplate);
            Assert.Equal(14, result.Rank);
            Assert.Equal(60, result.RecordCount);
            Assert.Equal(8, result.TopCount);
            Assert.Contains("widget store", result.RecommendWords);
            Assert.Equal("Baidu", result.SearchEngine);

            // When Baidu does not find the domain, it still returns a result, with Rank 0 and the
            // record count filled in.
            SearchResult missing = new BaiduEngine().Overshot("widget", "absent.org", BaiduTemplate);
            Assert.Equal(0, missing.Rank);
            Assert.Equal(60, missing.RecordCount);
        }

        [Fact]
        public void BaiduCompetitionScanCountsBothPages()
        {
            // This overload takes no domain. It counts competing results, and the expected counts
            // reach 100 only by reading both pages.
            SearchResult result = new BaiduEngine().Overshot("widget", BaiduTemplate);
            Assert.Equal(6, result.Top30Count);
            Assert.Equal(8, result.Top50Count);
            Assert.Equal(10, result.Top100Count);
            Assert.Equal(10, result.TopCount);
            Assert.Equal(2, result.TopWeightCount);
            Assert.Equal(60, result.RecordCount);
            Assert.Contains("widget store", result.RecommendWords);
        }

        [Fact]
        public void BaiduTop100FindsTheSecondPage()
        {
            // With rn=100, a domain placed at 55 is found past the first fifty results, and
            // LinkUrl carries the matched domain.
            SearchResult result = new BaiduEngine().Overshot("widget", "farshop.com", "https://www.baidu.com/s?wd={0}&&rn=100");
            Assert.Equal(55, result.Rank);
            Assert.Equal(60, result.RecordCount);
            Assert.Equal("farshop.com", result.LinkUrl);
        }

        [Fact]
        public void LastingFailureEndsEachLookup()
        {
            // The fixture's proxy is saved so that the finally block can put it back for the rest
            // of the collection.
            IWebProxy searchSite = WebRequest.DefaultWebProxy;
            try
            {
                // Aims the default proxy at local port 9, where these lookups are expected to
                // fail. Each lookup must then end with null instead of hanging or throwing.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 9);
                Assert.Null(new BaiduEngine().GetSite("example.com"));
                Assert.Null(new BaiduEngine().Overshot("widget", BaiduTemplate));
                Assert.Null(new Mobile_UC().SearchWord("widget", "example.com"));
                // The top-100 scan falls back to the rank check, which alone goes through the rank-check proxy.
                EngineManager.SetWebProxy("127.0.0.1", ((WebProxy)searchSite).Address.Port);
                // This only succeeds because the rank-check proxy, set on the line above, points
                // back at the stub site's port while the default proxy stays broken.
                Assert.Equal(14, new BaiduEngine().Overshot("widget", "example.com", "https://www.baidu.com/s?wd={0}&&rn=100").Rank);
            }
            finally
            {
                WebRequest.DefaultWebProxy = searchSite;
                EngineManager.ClearWebProxy();
            }
        }

        [Fact]
        public void BingRankCheck()
        {
            AssertFound(new BingEngine().Overshot("widget", "example.com"), "2026-04-15");
            SearchResult missing = new BingEngine().Overshot("widget", "absent.org");
            Assert.Equal(0, missing.Rank);
            Assert.Equal(60, missing.RecordCount);
        }

        [Fact]
        public void GoogleRankCheck()
        {
            // Google's result carries an empty shot time, and a domain it does not find gives
            // null, not a Rank of 0.
            AssertFound(new GEngine().Overshot("widget", "example.com"), "");
            Assert.Null(new GEngine().Overshot("widget", "absent.org"));
        }

        [Fact]
        public void SoRankCheck()
        {
            SearchResult result = new SoEngine().Overshot("widget", "example.com");
            Assert.Equal(14, result.Rank);
            Assert.Equal(60, result.RecordCount);
            // The engine name that 360 reports is "So360", not the key EngineManager uses for it.
            Assert.Equal("So360", result.SearchEngine);
            // Like Baidu, the 360 engine returns a result with Rank 0 for a domain it cannot find,
            // rather than null.
            Assert.Equal(0, new SoEngine().Overshot("widget", "absent.org").Rank);
        }

        [Fact]
        public void SogouRankCheck()
        {
            AssertFound(new SogouEngine().Overshot("widget", "example.com"), "2026-04-15");
            Assert.Null(new SogouEngine().Overshot("widget", "absent.org"));
        }

        [Fact]
        public void YahooRankCheck()
        {
            // Yahoo's shot time is expected to be DateTime.MaxValue's date in the current
            // culture's short format, so the expected text follows the machine's culture.
            AssertFound(new YahooEngine().Overshot("widget", "example.com"), DateTime.MaxValue.Date.ToShortDateString());
            Assert.Null(new YahooEngine().Overshot("widget", "absent.org"));
        }

        [Fact]
        public void YoudaoRankCheck()
        {
            AssertFound(new YoudaoEngine().Overshot("widget", "example.com"), "2026-04-15");
            Assert.Null(new YoudaoEngine().Overshot("widget", "absent.org"));
        }

        [Fact]
        public void RankCheckProxyIsUsedWhileSet()
        {
            try
            {
                EngineManager.SetWebProxy("127.0.0.1", 9);
                // While the rank-check proxy refuses connections, Baidu still returns a result,
                // with RecordCount left at 0.
                Assert.Equal(0, new BaiduEngine().Overshot("widget", "example.com", BaiduTemplate).RecordCount);
            }
            finally
            {
                EngineManager.ClearWebProxy();
            }
            // Once the proxy is cleared, the same lookup reaches the stub again, which shows that
            // ClearWebProxy restores the normal path.
            Assert.Equal(14, new BaiduEngine().Overshot("widget", "example.com", BaiduTemplate).Rank);
        }
    }
}
