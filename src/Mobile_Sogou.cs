/*
 * Finds a domain's position in mobile Sogou search results. SearchWord requests pages 1 to 3 by
 * page number and stops at the first page where Overshot reports a rank, or at the first request
 * error. Overshot counts visible result blocks in page order and matches each one's ".citeurl"
 * text against the normalized domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;

namespace HtmlService.SearchEngine
{
    public class Mobile_Sogou : SearchEngine
    {
        /// <summary>
        /// 移动端搜狗搜索结果
        /// ***注意：是不显示竞价排名的,如果搜索关键词过于频繁会禁用该IP的访问
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="shorturl"></param>
        /// <param name="urlTemplate"></param>
        /// <returns></returns>
        public SearchResult SearchWord(string keyword, string shorturl, string urlTemplate = @"http://wap.sogou.com/web/searchList.jsp?keyword={0}&p={1}")
        {
            SearchResult result = new SearchResult();
            for (int i = 1; i <= 3; i++)
            {
                if (result.Rank == 0)
                {
                    string leadurl = string.Format(urlTemplate, Uri.EscapeDataString(keyword), i);
                    result = this.Overshot(keyword, shorturl, leadurl);
                    // Overshot returns null only on a request error, and then the whole search
                    // ends with null.
                    if (result == null)
                        break;
                }
                //如果找到的话（searchmethod为Overshot的时候设置searchresult的rank值）
                if (result.Rank > 0)
                {
                    // Converts the page position to an overall rank at ten per page, so position 5
                    // on page 2 becomes 15.
                    result.Rank = (i - 1) * 10 + result.Rank;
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
                return null;
            }
            TextReader reader = new StringReader(content);
            IHtmlDocument document = LoadDocument(reader, null);
            // Blocks whose style attribute contains display:none are excluded, so hidden blocks do
            // not take up a rank position.
            IEnumerable<IHtmlElement> nodelist = document.Find(".vrResult:not([style*=display:none]),.result:not([style*=display:none])");
            int top = 1;
            foreach (IHtmlElement node in nodelist)
            {
                string linkUrl = "";
                // A block with no cite element is compared using an empty linkUrl. A block with
                // more than one makes SingleOrDefault throw.
                IHtmlElement linkelement = node.Find(".citeurl").SingleOrDefault();
                if (linkelement != null)
                {
                    linkUrl = linkelement.InnerText();
                }
                if (IsContainDomain1(linkUrl, shorturl))
                {
                    result.Rank = top;//最后加上
                    break;
                }
                top++;
            }
            result.KeyWord = keyword;
            result.LinkUrl = shorturl;
            result.Area = "WuXi";
            result.ShotAddress = SearchEngine.GetSnapshotUrl(string.Empty);

            return result;
        }
    }
}
