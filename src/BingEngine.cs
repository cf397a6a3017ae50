/*
 * Finds a domain's rank in Bing results page by page, and counts Bing results for a site: query.
 * The rank check walks ".b_algo" blocks with an absolute position number. On the first match it
 * saves a capture through SavawithShotSection, rejects missing or tiny captures, and returns a
 * filled result. Request errors return null. The object-state overloads mirror the Baidu ones:
 * they store the result and always set the state's manualEvent.
 */
using System;
using System.Collections.Generic;
using Ivony.Html;
using Ivony.Html.Parser;
using System.IO;

namespace HtmlService.SearchEngine
{
    public class BingEngine :SearchEngine
    {
        public BingEngine()
        {
            EngineType = EngineType.Bing;

        }
        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate = "http://cn.bing.com/search?q={0}&first={1}&FORM=PERE4")
        {
            SearchResult sResult = new SearchResult();
            int recordCount = 0;
            if (base.Overshot(keyword, shorturl, urlTemplate) != null)
                return null;
            // Integer division sets the page count. For example, 50 gives 5 pages and 55 also
            // gives 5. A maximum below 10 gives no pages and an empty result.
            int totalPage = EngineManager.GetDefaultItemMaxNo() / 10;
            for (int i = 1; i <= totalPage; i++)
            {
                // The second placeholder is Bing's 1-based first-result index. For example, page 3
                // requests first=21.
                string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword), (i - 1) * 10 + 1);
                string error = string.Empty;
                string content = GetResponseContent(url, out error, true, 0);
                if (error != string.Empty)
                {
                    return null;
                }
                TextReader textReader = new StringReader(content);
                IHtmlDocument doc = LoadDocument(textReader);
                // The count is parsed on page 1 only. If parsing fails, RecordCount stays 0 on
                // every page.
                if (recordCount == 0)
                {
                    if (i == 1)
                    {
                        var element = doc.FindSingle(".sb_count");
                        if (element != null)
                            int.TryParse(element.InnerText().Replace("条结果", "").Replace(",", ""), out recordCount);
                    }
                    sResult.RecordCount = recordCount;
                }


                IEnumerable<IHtmlElement> eles = doc.Find(".b_algo");
                // num is the absolute position. For example, the first block on page 2 gets 11.
                // Every ".b_algo" block takes a position, whether or not it has a heading.
                int num = (i - 1) * 10;
                foreach (IHtmlElement ele in eles)
                {
                    string realLink = "";
                    num += 1;
                    IHtmlElement linkTop = ele.FindFirst("h2 > a");
                    if (linkTop != null)
                    {
                        // Without an "h2 > a" heading, realLink stays "" and is still passed to
                        // IsContainDomain.
                        realLink = linkTop.Attribute("href").AttributeValue;
                    }
                    //判断搜索结果是否出现在首页
                    if (IsContainDomain(realLink, shorturl))
                    {
                        string title = "";
                        string captureTime = "";
                        string captureAddress = "";
                        title = linkTop.InnerText();
                        // An empty captureAddress means no capture was saved, and the lookup then
                        // returns null below.
                        SavawithShotSection(shorturl, keyword, num, content, out captureAddress);
                        IHtmlElement linkDs = ele.FindSingle(".b_attribution");
                        if (linkDs != null)
                        {
                            // The cite element is removed first, so ShotTime holds the attribution
                            // text without it.
                            linkDs.FindSingle("cite")?.Remove();
                            captureTime = GetSnapshotTime(linkDs.InnerText());
                        }
                        if (captureAddress == string.Empty)
                            return null;
                        #region 排除截图过小的结果
                        System.IO.FileInfo finfo = new FileInfo(captureAddress);
                        // Captures under 3072 bytes (1024 * 3) end the lookup with null, even
                        // though the domain was found.
                        if (finfo.Length < (1024 * 3))
                            return null;
                        #endregion
                        #region 搜索相关词
                        IEnumerable<IHtmlElement> lists = doc.Find(".b_vList > li > a");
                        List<string> words = new List<string>();
                        if (lists != null)
                        {
                            foreach (var item in lists)
                            {
                                if (item != null)
                                {
                                    words.Add(item.InnerText());
                                }
                            }
                        }
                        #endregion
                        sResult.KeyWord = keyword;
                        sResult.Rank = num;
                        sResult.Title = title;
                        sResult.ShotTime = captureTime;
                        sResult.ShotAddress = captureAddress;
                        sResult.SearchEngine = Enum.GetName(typeof(EngineType), EngineType);
                        sResult.RecordCount = recordCount;
                        sResult.LinkUrl = realLink;
                        sResult.RecommendWords = words;
                        sResult.Area="WuXi";
                        return sResult;
                    }
                }
            }

            // When no page matches, only RecordCount is set, with Rank left at its default.
            return sResult;
        }


        /// <summary>
        /// 重载bing关键字搜索方法
        /// </summary>
        /// <param name="state">状态（用于线程操作）</param>
        public override void Overshot(object state)
        {
            OvershotState os = (OvershotState)state;
            try
            {
                if (os.urlTemplate == string.Empty)
                {
                    // The default template has two placeholders, the keyword and the first-result
                    // index. Any custom template must keep both.
                    os.searchResult = Overshot(os.keyword, os.linkdomain, "http://cn.bing.com/search?q={0}&first={1}&FORM=PERE4");
                }
                else
                {
                    os.searchResult = Overshot(os.keyword, os.linkdomain, os.urlTemplate);
                }
            }
            catch (Exception)
            {
                // A lookup that throws leaves the result null, and the event is still set.
            }
            // 通知主线程,我完成了 
            os.manualEvent.Set();
        }

        /// <summary>
        /// 重载bing获取收录方法
        /// </summary>
        /// <param name="state">状态（用于线程操作）</param>
        public override void GetSite(object state)
        {
            SiteState currentState = (SiteState)state;
            try
            {
                currentState.siteResult = GetSite(currentState.linkdomain);
            }
            catch (Exception)
            {
                // A lookup that throws leaves the result null, and the event is still set.
            }
            // 通知主线程,我完成了 
            currentState.manualEvent.Set();
        }

        /// <summary>
        /// Bing's attribution text is used as it is, only trimmed.
        /// </summary>
        private string GetSnapshotTime(string snapShotString)
        {
            return snapShotString.Trim();
        }

        /// <summary>
        /// 获取网站收录
        /// </summary>
        /// <param name="linkDomain">域名</param>
        /// <returns></returns>
        public override SiteResult GetSite(string linkDomain)
        {
            // Unlike Baidu's GetSite, the domain is inserted without any stripping.
            string url = string.Format("http://cn.bing.com/search?q=site%3A{0}", linkDomain);
            SiteResult result = null;
            string error = string.Empty;
            string content = GetResponseContent(url, out error, true, 0);
            if (error != string.Empty)
            {
                return null;
            }
            TextReader textReader = new StringReader(content);
            IHtmlDocument doc = LoadDocument(textReader);
            IHtmlElement ele = doc.FindFirst(".sb_count");
            if (ele != null && !ele.InnerText().Equals(string.Empty))
            {
                // Strips " 条结果" with its leading space and the commas. For example, "1,230 条结果"
                // becomes "1230".
                string sitenum = ele.InnerText().Replace(" 条结果", "").Replace(",", "");
                IHtmlElement eleIsrFirst = doc.FindFirst(".b_algo");
                if (eleIsrFirst != null)
                {
                    IHtmlElement lnkIsrFirst = eleIsrFirst.FindSingle("h2 > a");
                    // The first result's href is compared directly, without GetRedirectUrl. A
                    // missing heading gives false.
                    bool isDomainInFirst = lnkIsrFirst != null && IsEqualDomain(lnkIsrFirst.Attribute("href").AttributeValue, linkDomain);
                    result = new SiteResult();
                    result.SiteNum = sitenum;
                    result.Domain = linkDomain;
                    result.Engine = "bing";
                    result.IsDomainInFirst = isDomainInFirst;
                }
            }

            // The result is null when there is no count text or no ".b_algo" result.
            return result;
        }
    }
}
