/*
 * Finds a domain's position in mobile Baidu search results. SearchWord fetches up to three pages,
 * passing an item offset of 0, 10 or 20 in place of {1}, and stops at the first page where
 * Overshot reports a rank. Overshot walks the ".result.c-result" blocks in page order and compares
 * each one's "span.c-showurl" text with the normalized domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;

namespace HtmlService.SearchEngine
{
    public class Mobile_Baidu : SearchEngine
    {
        /// <summary>
        /// 移动端百度搜索结果
        /// 如果搜索关键词过于频繁会禁用该IP的访问
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="shorturl"></param>
        /// <param name="urlTemplate"></param>
        /// <returns></returns>
        public SearchResult SearchWord(string keyword, string shorturl, string urlTemplate = @"http://m.baidu.com/s?word={0}&pn={1}")
        {
            SearchResult result = new SearchResult();
            for (int i = 1; i <= 3; i++)
            {
                // Overshot here never returns null, so there is no null check. A failed page just
                // leaves Rank at 0 and the loop moves on to the next offset.
                if (result.Rank == 0)
                {
                    string leadurl = string.Format(urlTemplate, Uri.EscapeDataString(keyword), (i - 1) * 10);
                    result = this.Overshot(keyword, shorturl, leadurl);
                }
                //如果找到的话（searchmethod为Overshot的时候设置searchresult的rank值）
                if (result.Rank > 0)
                {
                    // With ten results per page, a match at position 3 on the third page gives (3
                    // - 1) * 10 + 3 = 23.
                    result.Rank = (i - 1) * 10 + result.Rank;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 三个参数：目标词，域名，请求的url
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="shorturl"></param>
        /// <param name="urlTemplate"></param>
        /// <returns></returns>
        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate)
        {
            SearchResult result = new SearchResult();
            shorturl = shorturl.Replace("www.", "").Replace("http://", "").Replace("/", "").Trim();
            string url = urlTemplate;
            string error = string.Empty;
            string content = SearchEngine.GetResponseContent(url, out error, true, 0);
            if (error != string.Empty)
            {
                // On a request error this returns an empty result with Rank 0, not null, so the
                // caller keeps trying later pages.
                return result;
            }

            TextReader reader = new StringReader(content);
            IHtmlDocument document = LoadDocument(reader, null);
            IEnumerable<IHtmlElement> nodelist = document.Find(".result.c-result");
            // top counts every result block, matched or not, so the rank is the block's 1-based
            // position on this page.
            int top = 1;
            foreach (IHtmlElement node in nodelist)
            {
                string linkUrl = "";
                IHtmlElement linkelement = node.Find("span.c-showurl").SingleOrDefault();
                if (linkelement != null)
                {
                    linkUrl = linkelement.InnerText();
                }
                if (IsContainDomain1(linkUrl, shorturl))
                {
                    result.Rank = top;
                    break;
                }
                top++;
            }
            // These fields are filled whether or not a match was found, so a miss comes back as a
            // populated result with Rank 0.
            result.KeyWord = keyword;
            result.LinkUrl = shorturl;
            result.Area = "WuXi";
            result.ShotAddress = SearchEngine.GetSnapshotUrl(string.Empty);

            return result;
        }
    }
}
