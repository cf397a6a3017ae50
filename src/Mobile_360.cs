/*
 * Finds a domain's position in mobile 360 search results. SearchWord builds up to three page URLs
 * and calls Overshot for each page until a rank is found. Overshot fetches one page, walks the
 * ".r-results > .g-card" cards in order and returns the 1-based position of the first card whose
 * ".res-source" text matches the domain under IsContainDomain1. SearchWord then adds ten for every
 * earlier page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;

namespace HtmlService.SearchEngine
{
    public class Mobile_360 : SearchEngine
    {
        /// <summary>
        /// 移动端360搜索结果
        /// 如果搜索关键词过于频繁会禁用该IP的访问
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="shorturl"></param>
        /// <param name="urlTemplate"></param>
        /// <returns></returns>
        public SearchResult SearchWord(string keyword, string shorturl, string urlTemplate = @"http://m.so.com/s?q={0}&mode=jisu&pn={1}")
        {
            SearchResult result = new SearchResult();
            //更新，为了容错，此处判断前3页
            for (int i = 1; i <= 3; i++)
            {
                // A Rank of 0 means no earlier page matched, so the next page is fetched. A null
                // from Overshot means a request error, and the search stops and returns null.
                if (result.Rank == 0)
                {
                    // The page number goes into {1} directly, as 1, 2 and then 3, rather than as
                    // an item offset.
                    string leadurl = string.Format(urlTemplate, Uri.EscapeDataString(keyword),i);
                    result = this.Overshot(keyword, shorturl, leadurl);
                    if (result == null)
                        break;
                }
                //如果找到的话（searchmethod为Overshot的时候设置searchresult的rank值）
                if (result.Rank > 0)
                {
                    // This assumes ten cards per page: a match at card 4 on page 2 gives (2 - 1) *
                    // 10 + 4 = 14.
                    result.Rank = (i -1) * 10 + result.Rank;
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
            string error = string.Empty;
            string content = SearchEngine.GetResponseContent(url, out error, true, 0);
            if (error != string.Empty)
            {
                // A request error returns null instead of an empty result, which makes SearchWord
                // stop.
                return null;
            }
            TextReader reader = new StringReader(content);
            IHtmlDocument document = LoadDocument(reader, null);
            IEnumerable<IHtmlElement> nodelist = document.Find(".r-results > .g-card");
            int top = 1;
            foreach (IHtmlElement node in nodelist)
            {
                string linkUrl = "";
                // SingleOrDefault gives null when a card has no source element, which leaves
                // linkUrl empty. It throws when a card has more than one.
                IHtmlElement linkelement = node.Find(".res-source").SingleOrDefault();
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
            result.KeyWord = keyword;
            result.LinkUrl = shorturl;
            result.Area = "WuXi";
            // No snapshot is taken here, so an empty address is passed for every result.
            result.ShotAddress = SearchEngine.GetSnapshotUrl(string.Empty);

            return result;
        }
    }
}
