/*
 * Finds where a site ranks in mobile search results for a keyword, over up to three result pages.
 * SearchWord builds each page URL and passes it to Overshot, which downloads and parses that page
 * and reports the match position. SearchWord turns that position into an overall rank, counting
 * ten results per page. A failed download gives null, which ends the scan and is returned to the
 * caller.
 */
using System;
using System.Linq;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;

namespace HtmlService.SearchEngine
{
    public class Mobile_UC : SearchEngine
    {

        public SearchResult SearchWord(string keyword, string shorturl, string urlTemplate = "http://m.sm.cn/s?q={0}&page={1}")
        {
            SearchResult result = new SearchResult();
            for (int i = 1; i <= 3; i++)
            {
                // Stops fetching after the first page with a match; Rank 0 after three pages means
                // not found.
                if (result.Rank == 0)
                {
                    string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword), i);
                    result = Overshot(keyword, shorturl, url);
                    if (result == null)
                        break;
                }
                if (result.Rank > 0)
                {
                    // Page 1 positions drop by one, e.g. position 3 gives 2, while position 3 on
                    // page 2 gives 10+3 = 13.
                    if (i == 1)
                        result.Rank = result.Rank - 1;
                    result.Rank = ((i - 1) * 10) + result.Rank;
                    break;
                }
            }
            return result;
        }

        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate)
        {
            SearchResult result = new SearchResult();
            shorturl = shorturl.Replace("www.", "").Replace("http://", "").Replace("/", "").Trim();

            string url = urlTemplate;
            string errMsg = string.Empty;
            string content = GetResponseContent(url, out errMsg, true, 0);
            // A non-empty error message returns null so SearchWord stops.
            if (errMsg != string.Empty)
                return null;

            System.IO.TextReader reader = new System.IO.StringReader(content);
            IHtmlDocument document = LoadDocument(reader, null);
            var items = document.Find(".article.ali_row");
            // 1-based position on this page; Rank stays 0 when nothing matches.
            int top = 1;
            foreach (var item in items)
            {
                string origin = "";
                // Items with no origin element are compared using an empty string.
                var originElement = item.Find(".other").SingleOrDefault();
                if (originElement != null)
                    origin = originElement.InnerText();
                if (IsContainDomain1(origin, shorturl))
                {
                    result.Rank = top;
                    break;
                }
                top++;
            }
            result.KeyWord = keyword;
            result.LinkUrl = shorturl;
            result.Area = "WuXi";
            result.ShotAddress = GetSnapshotUrl(string.Empty);
            return result;
        }
    }
}
