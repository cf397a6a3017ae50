/*
 * Tests rules that need no network: random GB2312 text, page and place from a rank, difficulty
 * bands, the availability thresholds, and the domain and weight-site string matching on
 * SearchEngine.
 */
using System.Linq;
using System.Text;
using HtmlService.SearchEngine;
using Xunit;

namespace HtmlService.SearchEngine.Tests
{
    public class RulesTests
    {
        [Fact]
        public void RandomChineseGivesGb2312Characters()
        {
            // Each of the 12 characters must encode to exactly two GB2312 bytes, with the first
            // byte in 0xB0–0xD6 and the second in 0xA1–0xFE.
            string text = new WordgFactory().GetRandomChinese(12);
            Assert.Equal(12, text.Length);
            Encoding gb = Encoding.GetEncoding("gb2312");
            foreach (char c in text)
            {
                byte[] bytes = gb.GetBytes(c.ToString());
                Assert.Equal(2, bytes.Length);
                Assert.InRange(bytes[0], 0xB0, 0xD6);
                Assert.InRange(bytes[1], 0xA1, 0xFE);
            }
            // A length of zero gives an empty string, not null.
            Assert.Equal("", new WordgFactory().GetRandomChinese(0));
        }

        [Theory]
        [InlineData(10, "第1页第10个")]
        [InlineData(21, "第3页第1个")]
        public void PostionGivesPageAndPlace(int rank, string expected)
        {
            // These cases imply ten results per page: rank 10 is page 1, place 10, and rank 21 =
            // 2×10+1 is page 3, place 1.
            Assert.Equal(expected, new SearchResult { Rank = rank }.Postion);
        }

        [Theory]
        [InlineData(60000000, 0, 5)]
        [InlineData(20000000, 81, 5)]
        [InlineData(20000000, 61, 4)]
        [InlineData(20000000, 60, 3)]
        [InlineData(5000000, 19, 1)]
        [InlineData(5000000, 20, 3)]
        [InlineData(5000000, 21, 2)]
        [InlineData(5000000, 41, 3)]
        [InlineData(12000000, 0, 3)]
        public void DifficultyIndexFollowsItsBands(int records, int top100, int expected)
        {
            // The cases pin the bands. 60,000,000 records give 5 even with no top-100 count. At
            // 20,000,000 records, top-100 counts of 81, 61 and 60 give 5, 4 and 3. At 5,000,000
            // records, counts of 19, 20, 21 and 41 give 1, 3, 2 and 3.
            Assert.Equal(expected, new SearchResult { RecordCount = records, Top100Count = top100 }.DifficultyIndex);
        }

        [Fact]
        public void AvailableFailsOnAnyThreshold()
        {
            // The limits are inclusive: 50,000,000 records and top counts of 60, 37 and 23 still
            // pass. Going one over on any single limit makes the result unavailable.
            Assert.True(new SearchResult { RecordCount = 50000000, Top100Count = 60, Top50Count = 37, Top30Count = 23 }.Available);
            Assert.False(new SearchResult { RecordCount = 50000001 }.Available);
            Assert.False(new SearchResult { Top100Count = 61 }.Available);
            Assert.False(new SearchResult { Top50Count = 38 }.Available);
            Assert.False(new SearchResult { Top30Count = 24 }.Available);
            // Available can also be set directly, and false then stays false.
            Assert.False(new SearchResult { Available = false }.Available);
        }

        [Fact]
        public void DomainComparisons()
        {
            SearchEngine engine = new SearchEngine();
            // Scheme, the www prefix, letter case and a trailing slash are all ignored when
            // comparing.
            Assert.True(engine.IsEqualDomain("http://www.Example.com/", "example.com"));
            Assert.False(engine.IsEqualDomain("example.com", "example.org"));

            Assert.True(engine.IsContainDomain("www.example.com/news/1.html", "example.com"));
            Assert.True(engine.IsContainDomain("http://example.com/", "http://www.example.com/"));
            Assert.True(engine.IsContainDomain("https://www.example.com/", "example.com"));
            // A match must end the host: "example.company.com/" does not count, and neither does a
            // URL that lacks the slash after the host.
            Assert.False(engine.IsContainDomain("www.example.company.com/", "example.com"));
            Assert.False(engine.IsContainDomain("www.example.com", "example.com"));

            // IsContainDomain1 is looser than IsContainDomain and accepts the domain inside a
            // longer host such as "myexample.com".
            Assert.True(engine.IsContainDomain1("m.myexample.com/a", "example.com"));
            Assert.False(engine.IsContainDomain1("example.org/", "example.com"));
        }

        [Fact]
        public void WeightSiteIsASubstringOfTheCollection()
        {
            SearchEngine engine = new SearchEngine();
            WeightWebCollection sites = new WeightWebCollection();
            // A URL counts as a weight site when it contains an entry of a newly built collection,
            // so even "notbaidu.com/" matches.
            Assert.True(engine.IsWeightSite("zhidao.baidu.com/question/1.html", sites));
            Assert.True(engine.IsWeightSite("notbaidu.com/", sites));
            Assert.False(engine.IsWeightSite("example.com/", sites));
            // Adding a newly constructed WeightWeb must not make an unrelated URL count.
            sites.Add(new WeightWeb());
            Assert.False(engine.IsWeightSite("example.com/", sites));
        }
    }
}
