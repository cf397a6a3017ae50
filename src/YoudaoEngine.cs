/*
 * Searches a Youdao results template for a domain's rank, while GetSite and GetIndexRate query
 * haosou addresses. Overshot(string, ...) runs its own paged search only when the base Overshot
 * returns null. It reads the total-count estimate from page one and stops at the first ".res-list"
 * item whose h3 link matches the domain, then saves a snapshot, gathers related search terms and
 * returns a filled SearchResult. The object overloads are the thread-pool entry points used by
 * EngineManager: they unpack the state, store the result and set the event even when the lookup
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ivony.Html.Parser;
using Ivony.Html;
using Newtonsoft.Json;

namespace HtmlService.SearchEngine
{
    public class YoudaoEngine : SearchEngine
    {
        public YoudaoEngine()
        {
            // EngineType is later turned into the result's SearchEngine text with Enum.GetName.
            EngineType = EngineType.Youdao;
        }

        /// <summary>
        /// 有道指定的引擎，搜索关键词和具体的地址，返回是否具有该词组
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="shorturl"></param>
        /// <param name="urlTemplate"></param>
        /// <returns></returns>
        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate = @"http://www.youdao.com/search?q={0}&start={1}")
        {
            SearchResult result = null;
            int recordcount = 0;
            // The base result is not used. When the base returns non-null, this method skips the
            // search and returns null.
            if (base.Overshot(keyword, shorturl, urlTemplate) == null)
            {
                //最多获取的文档数量
                int maxItemNo = EngineManager.GetDefaultItemMaxNo();
                for (int mPageNo = 1; mPageNo <= maxItemNo / 10; mPageNo++)  // (十个为一组)
                {
                    // {1} receives an item offset of 0, 10, 20 and so on, one for each page.
                    string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword), (mPageNo - 1) * 10);

                    string error = string.Empty;
                    string content = SearchEngine.GetResponseContent(url, out error, true, 0);
                    if (error != string.Empty)
                    {
                        // A request error on any page abandons the whole search with null, even if
                        // earlier pages were read.
                        return null;
                    }
                    TextReader reader = new StringReader(content);
                    IHtmlDocument document = LoadDocument(reader, null);
                    if (mPageNo == 1)
                    {
                        #region 获取总条目数
                        //大致条目数
                        IHtmlElement numelement = document.FindSingle(".nums");
                        // For example, text of "找到相关结果约1,230个" becomes 1230. If the element is
                        // missing or the text does not parse, recordcount stays 0.
                        if(numelement!=null)
                            int.TryParse(numelement.InnerText().Replace("找到相关结果约", "").Replace("个", "").Replace(",", ""), out recordcount);
                        #endregion
                    }
                    IEnumerable<IHtmlElement> nodelist = document.Find(".res-list");
                    int itemNo = 0;
                    foreach (IHtmlElement node in nodelist)
                    {
                        // itemNo counts every item on the page, matched or not. The final rank
                        // adds ten per earlier page, so item 2 on page 3 is rank 22.
                        itemNo++;
                        string linkUrl = "";
                        int rank = 0;
                        string shotsectionaddress = "";
                        IHtmlElement linkelement = node.FindFirst("h3 > a");
                        if (linkelement != null)
                        {
                            linkUrl = linkelement.Attribute("href").AttributeValue;
                        }
                        if (IsContainDomain(linkUrl, shorturl))
                        {
                            // When the item has no h3 link, rank stays 0.
                            if (linkelement != null)
                            {
                                rank = itemNo + (mPageNo - 1) * 10;
                            }

                            string title = String.Empty;
                            string snapshotTime = string.Empty;
                            IHtmlElement snapshotTimeElement = node.FindSingle(".res-linkinfo > cite");
                            if (snapshotTimeElement != null)
                            {
                                snapshotTime = GetSnapshotTime(snapshotTimeElement.InnerText());
                            }

                            title = linkelement.InnerText();

                            // Saves a snapshot of the page content and returns its path through
                            // the out parameter. An empty path, or a file under 3072 bytes, ends
                            // the search with null instead of moving on to the next item.
                            SavawithShotSection(shorturl, keyword, rank, content, out shotsectionaddress);
                            if (shotsectionaddress == string.Empty)
                                return null;
                            FileInfo fileinfo = new FileInfo(shotsectionaddress);
                            if (fileinfo.Length < 1024 * 3)
                                return null;
                            //related search
                            IHtmlElement relationnode = document.FindSingle(".mod-relation > div");
                            List<string> relationarray = new List<string>();
                            if (relationnode != null)
                            {
                                IEnumerable<IHtmlElement> keynodes = relationnode.Find("th > a");
                                if (keynodes != null)
                                {
                                    foreach (IHtmlElement keynode in keynodes)
                                    {
                                        if (keynode != null)
                                        {
                                            string key = keynode.InnerText();
                                            relationarray.Add(key);
                                        }
                                    }
                                }
                            }
                            result = new SearchResult();

                            result.KeyWord = keyword;
                            result.Rank = rank;
                            result.Title = title;
                            result.ShotTime = snapshotTime;
                            result.ShotAddress = shotsectionaddress;
                            result.SearchEngine = Enum.GetName(typeof(EngineType), this.EngineType);
                            result.RecordCount = recordcount;
                            result.LinkUrl = linkUrl;
                            result.RecommendWords = relationarray;
                            result.Area = "WuXi";
                            return result;
                        }
                    }
                }
            }
            return result;
        }

        public override void Overshot(object state)
        {
            OvershotState currentState = (OvershotState)state;
            try
            {
                // EngineManager always passes an empty template, which selects this default Youdao
                // URL.
                if (currentState.urlTemplate == string.Empty)
                {
                    currentState.searchResult = this.Overshot(currentState.keyword, currentState.linkdomain, @"http://www.youdao.com/search?q={0}&start={1}");
                }
                else
                {
                    currentState.searchResult = this.Overshot(currentState.keyword, currentState.linkdomain, currentState.urlTemplate);
                }
            }
            catch (Exception)
            {
                // A lookup that throws leaves the result null, and the event is still set.
            }
            // Set after the try/catch, so EngineManager's WaitOne returns even when the lookup
            // threw.
            currentState.manualEvent.Set();
        }

        public override void GetSite(object state)
        {
            SiteState currentState = (SiteState)state;
            try
            {
                // Any exception here leaves siteResult null, and the event below is still set.
                currentState.siteResult = this.GetSite(currentState.linkdomain);
            }
            catch (Exception)
            {
                // A lookup that throws leaves the result null, and the event is still set.
            }
            currentState.manualEvent.Set();
        }

        /// <summary>
        /// 获取360的关键词指数
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="dayNumber"></param>
        /// <param name="area"></param>
        /// <returns></returns>
        public override IndexResult GetIndexRate(string keyword, int dayNumber = 30, string area = "%E5%85%A8%E5%9B%BD")
        {
            // The default area is already URL-encoded, and the keyword is encoded here.
            string apiUrl = string.Format(@"http://index.haosou.com/index.php?a=overviewJson&q={0}&area={1}", Uri.EscapeDataString(keyword), area);

            // A non-empty error returns null. A response without "status":0 also reaches the final
            // return null.
            string error = string.Empty;
            string content = SearchEngine.GetResponseContent(apiUrl, out error, true, 0);
            if (error != string.Empty)
            {
                return null;
            }

            //{"status":0,"data":{"overview":"{\"success\":1,\"date\":\"2015-09-16\",\"week_year_ratio\":\"-18.41%\",\"month_year_ratio\":\"-25.24%\",\"week_chain_ratio\":\"-0.81%\",\"month_chain_ratio\":\"-0.81%\",\"week_index\":1935,\"month_index\":1950}","area":["\u5168\u56fd","\u5317\u4eac","\u4e0a\u6d77","\u6c5f\u82cf"],"url":"index.haosou.com\/"}}
            if (content.Contains("\"status\":0,"))
            {
                // The overview is a JSON string nested in the response, so it is cut out by
                // braces: the fourth '{' segment, up to its first '}', is unescaped and wrapped
                // back in braces before it is deserialized.
                string block = "{"+content.Split('{')[3].Split('}')[0].Replace("\\\"", "\"")+"}";
                try
                {
                    // Json.NET maps the matching keys onto IndexResult and ignores extra ones such
                    // as success and date. A block that is not valid JSON is caught and turned
                    // into null.
                    return JsonConvert.DeserializeObject<IndexResult>(block);
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }
        /// <summary>
        /// 格式化抓取时间
        /// </summary>
        /// <param name="snapShotString"></param>
        /// <returns></returns>
        private string GetSnapshotTime(string snapShotString)
        {
            // With a " - " separator, only the part after the first one is kept. For "host - a b",
            // that leaves "a b", and the second token "b" is returned.
            if (snapShotString.Contains(" - ")) // contain release time
            {
                snapShotString = snapShotString.Replace(" - ", "^");
                snapShotString = snapShotString.Split('^')[1];
            }
            char match = '\xa0';
            char match1 = ' ';

            // Non-breaking spaces are tried first. Plain spaces are used only when no non-breaking
            // space splits the text.
            string[] str = snapShotString.Split(match);
            if (str.Length == 1)
            {
                str = snapShotString.Split(match1);
            }
            // Returns the second token, and null when there are fewer than two.
            if (str.Length >= 2)
            {
                return str[1];
            }
            return null;
        }
        /// <summary>
        /// 收录数量查询
        /// </summary>
        /// <param name="linkDomain"></param>
        /// <returns></returns>
        public override SiteResult GetSite(string linkDomain)
        {
            // The domain goes in unencoded after "site%3A", which is the URL-encoded form of
            // "site:".
            string url = string.Format(@"http://www.haosou.com/s?q=site%3A{0}",linkDomain);
            SiteResult result = null;
            string error = string.Empty;
            string content = SearchEngine.GetResponseContent(url, out error, true, 0);
            if (error != string.Empty)
            {
                return null;
            }
            TextReader reader = new StringReader(content);
            IHtmlDocument document = LoadDocument(reader, null);
            IHtmlElement contentnumElement = document.FindFirst(".ws-total");
            if (contentnumElement != null && contentnumElement.InnerText() != string.Empty)
            {
                // The count stays a string once the surrounding text and thousands separators are
                // removed, such as "1,230" becoming "1230".
                string numstring = contentnumElement.InnerText().Replace("找到相关结果约", "").Replace("个", "").Replace(",", "");
                IHtmlElement linkelement = document.FindFirst(".res-list");
                //^1.判断第一位置是否是主键词
                if (linkelement != null && linkelement.Attribute("id") != null && linkelement.Attribute("id").AttributeValue == "first")
                {
                    //^2.判断是否属于域名本身
                    IHtmlElement linkValueElement = linkelement.FindSingle("h3 > a");
                    // IsDomainInFirst records whether that first result's link matches the queried
                    // domain under IsEqualDomain.
                    bool isdomaininfirst = IsEqualDomain(linkValueElement.Attribute("href").AttributeValue, linkDomain);
                    result = new SiteResult();
                    result.SiteNum = numstring;
                    result.Domain = linkDomain;
                    result.Engine = "360";
                    result.IsDomainInFirst = isdomaininfirst;
                }
            }
            return result;
        }
    }
}
