/*
 * Finds where a domain ranks in Baidu results for a keyword, and counts the pages Baidu holds for
 * a domain. Both work by fetching result pages as text, parsing them with the Ivony HTML parser
 * and walking the result blocks. A block counts only when its id parses as an integer and it has
 * an "h3 > a" heading. Its display-URL text is split into a link part and a date part by the
 * private split helpers, and the link is tested as a bare host by IsHomePageByBaidu. The
 * object-state overloads run these lookups on worker threads and set the state's manualEvent when
 * done. A request error or a verification form ends each lookup early, with an empty result, null
 * or a fallback, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Ivony.Html;
using Ivony.Html.Parser;
using System.Net;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Threading;
using Newtonsoft.Json;

namespace HtmlService.SearchEngine
{
    public class BaiduEngine : SearchEngine
    {
        /// <summary>
        /// Read once, when the type is first used. The key must exist, or the type initializer
        /// throws. Overshot converts the value with Convert.ToInt32 and passes it to
        /// GetResponseContent, so it must hold an integer string. The other requests pass 0.
        /// </summary>
        public static readonly string ProxyType = ConfigurationSettings.AppSettings["ProxyType"].ToString();
        public BaiduEngine()
        {
            // Results name the engine through Enum.GetName on this value, giving "Baidu".
            EngineType = EngineType.Baidu;
        }

        /// <summary>
        /// 网站检测器（超快速排名为50名时调用）
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <param name="shorturl">域名</param>
        /// <param name="urlTemplate">URL模版({0}为Keyword)</param>
        /// <returns></returns>
        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate = "https://www.baidu.com/s?wd={0}&&rn=50")
        {
            // The result count is recovered by stripping the fixed prefix from the template. For
            // the default template "...&&rn=50" this leaves "50". A template that does not start
            // with exactly that prefix leaves text that int.Parse rejects with an exception.
            SearchResult sResult = new SearchResult();
            //如果设定检测500条
            int maxItemCount = int.Parse(urlTemplate.Replace("https://www.baidu.com/s?wd={0}&&rn=", ""));
            if (maxItemCount > 50){
                // For example, "...&&rn=100" gives 100, which is above 50. The two-page scan then
                // fetches 50 results at pn=0 and pn=50. Its fallback calls back with rn=50, which
                // lands in the else branch, so the two methods cannot call each other in a loop.
                return Overshot100(keyword,shorturl,"https://www.baidu.com/s?wd={0}&&rn=50");
            }else{
                shorturl = shorturl.Replace("www.","").Replace("http://","").Replace("/","").Trim();
                // A non-null answer from the base check ends the lookup with null, before any
                // request is made.
                if (base.Overshot(keyword, shorturl, urlTemplate) != null)
                    return null;

                int totalcount = 0;

                string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword));
                string error = string.Empty;
                string content = GetResponseContent(url, out error, true, Convert.ToInt32(ProxyType));

                // A failed request returns the still-empty result with Rank 0, not null. Callers
                // can therefore not tell a failure apart from "not found" by nullness.
                if (error != string.Empty)
                {
                    return sResult;
                }

                TextReader textReader = new StringReader(content);

                IHtmlDocument doc = LoadDocument(textReader);
                // A form whose action points at the verification address means Baidu served a
                // verification page instead of results. The empty result is returned here as well.
                IHtmlAttribute metaAttrib = doc.FindFirst("form").Attribute("action");
                if (metaAttrib != null && metaAttrib.AttributeValue.Contains("verify.baidu.com/verify"))
                {
                    return sResult;
                }
                // The result blocks sit at this fixed depth of nested divs. Other divs at the same
                // depth are filtered out below by their id.
                IEnumerable<IHtmlElement> eles = doc.Find("body > div > div > div > div > div");

                WeightWebCollection webLinks = new WeightWebCollection();
                foreach (IHtmlElement ele in eles)
                {
                    IHtmlAttribute idpos = ele.Attribute("id");
                    int intid = -1;

                    // The id attribute is Baidu's own position number. Blocks without a numeric id
                    // are not results and are skipped.
                    if (idpos == null || !int.TryParse(idpos.AttributeValue, out intid))
                        continue;

                    string snapShotTime = string.Empty;
                    IHtmlElement linkTop = ele.FindFirst("h3 > a");//-获取链接头
                    if (linkTop == null)
                    {
                        continue;
                    }
                    IHtmlElement lnks = null;
                    // Any exception from FindSingle skips the whole block, not just its display
                    // link.
                    try
                    {
                        lnks = ele.FindSingle(".f13 > .c-showurl");
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    string realLink = "";
                    if (lnks != null)
                    {
                        string snapShotLinkString = lnks.InnerText();
                        // realLink is the text before the first separator, and snapShotTime is the
                        // text after it. When the display text has no separator, both become null.
                        realLink = GetBaiduDirectLink(snapShotLinkString);
                        snapShotTime = GetSnapshotTime(snapShotLinkString, out _);
                    }

                    // The total is read when the first qualifying block is reached. If parsing
                    // fails, totalcount stays 0 and the next block retries. For example,
                    // "百度为您找到相关结果约1,230,000个" is stripped to "1230000".
                    if (totalcount == 0)
                    {
                        IHtmlElement textEle = doc.FindFirst(".nums");

                        if (textEle != null)
                            int.TryParse(textEle.InnerText().Replace("百度为您找到相关结果约", "").Replace("搜索工具", "").Replace("个", "").Replace(",", ""), out totalcount);
                    }
                    // Counts each result whose display link is a bare host and that IsWeightSite
                    // does not reject against webLinks.
                    if (IsHomePageByBaidu(realLink) && !IsWeightSite(realLink,webLinks))
                    {
                        sResult.TopCount+=1;
                    }
                    //判断搜索结果是否出现在首页
                    if (sResult.Rank == 0)
                    {
                        // Only the first matching block sets Rank, because later blocks see a
                        // non-zero Rank. A later block from the same domain does not move it.
                        if (IsContainDomain(realLink, shorturl))
                        {
                            // The related-searches block is a sibling three levels up, marked by
                            // id="rs". Its "th > a" texts become RecommendWords. Only the first
                            // such block is read, because the loop breaks after it.
                            IEnumerable<IHtmlElement> testEl = ele.Parent().Parent().Parent().Elements();
                            List<string> words = new List<string>();

                            foreach (IHtmlElement item in testEl)
                            {
                                if (item.Attribute("id") != null && item.Attribute("id").AttributeValue=="rs")
                                {
                                    IEnumerable<IHtmlElement> list = item.Find("table > tr > th > a");
                                    foreach (var _item in list)
                                    {
                                        words.Add(_item.InnerText());
                                    }
                                    break;
                                }

                            }
                           // Rank is Baidu's id value, not a count kept by this loop.
                           sResult.Rank = int.Parse(idpos.AttributeValue);
                            sResult.ShotTime = snapShotTime;
                            sResult.RecordCount = totalcount;
                            sResult.RecommendWords = words;
                        }
                    }

                }
                sResult.KeyWord = keyword;
                sResult.LinkUrl = shorturl;
                sResult.Area = "WuXi";
                // Set again here so the record count is reported even when the domain was not
                // found.
                sResult.RecordCount = totalcount;
                sResult.SearchEngine = Enum.GetName(typeof(EngineType), EngineType);
                return sResult;
            }
           

        }
        /// <summary>
        /// 网站检测器（超快速排名为50名时调用）
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <param name="urlTemplate">URL模版({0}为Keyword)</param>
        /// <returns></returns>
        public SearchResult Overshot(string keyword, string urlTemplate = "https://www.baidu.com/s?wd={0}&&rn=50")
        {
            // Scans the first 100 results for a keyword without a target domain. It counts
            // bare-host results into Top30, Top50 and Top100, sums site weights into
            // TopWeightCount, and clears Available for crowded keywords. Any request error or
            // verification page returns null.
            SearchResult sResult = new SearchResult();

            string ourl = string.Empty;

            string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword));
            ourl = url;
            string error = string.Empty;
            int totalcount = 0;//最后返回相关记录数
            sResult.TopWeightCount = 0;
            List<string> words = new List<string>();//推荐词数组

            WeightWebCollection webLinks = new WeightWebCollection();//存储检测所有权重网站--不重复
            // Runs exactly twice, with currentPage 50 then 100. That gives page offsets 0 and 50.
            for (int currentPage = 50; currentPage <= 100; currentPage = currentPage + 50)
            {

                // The offset is appended to the unchanged base URL each time, so offsets never
                // pile up. For example, the second pass requests ourl + "&&pn=50".
                url = ourl + "&&pn=" + (currentPage - 50).ToString();
                string content = GetResponseContent(url, out error, true, 0);


                if (error != string.Empty)
                {
                    // A failed request or verification page ends the scan with null.
                    return null;
                }

                TextReader textReader = new StringReader(content);

                IHtmlDocument doc = LoadDocument(textReader);
                IHtmlAttribute metaAttrib = doc.FindFirst("form").Attribute("action");
                if (metaAttrib != null && metaAttrib.AttributeValue.Contains("verify.baidu.com/verify"))
                {
                    return null;
                }
                IEnumerable<IHtmlElement> eles = doc.Find("body > div > div > div > div > div");
                // nRank is the absolute position, starting at the page offset. It rises for every
                // block the selector returns, before the id and heading checks, so skipped blocks
                // still take a position.
                int nRank = currentPage - 50;

                // The record count and the related words are taken from the first page only.
                if (nRank == 0)
                {

                    var countEle = doc.FindSingle(".nums");
                    if (countEle != null)
                        int.TryParse(countEle.InnerText().Replace("百度为您找到相关结果约", "").Replace("搜索工具", "").Replace("个", "").Replace(",", ""), out totalcount);

                    // Unlike the single-domain check, the related words are looked up by id
                    // anywhere in the document.
                    IHtmlElement rsEle = doc.FindFirst("div#rs");
                    if (rsEle != null)
                    {
                        foreach (IHtmlElement item in rsEle.Find("table > tr > th > a"))
                        {
                            words.Add(item.InnerText());
                        }
                    }
                }


                foreach (IHtmlElement ele in eles)
                {

                    nRank += 1;
                    IHtmlAttribute idpos = ele.Attribute("id");
                    int intid = -1;

                    if (idpos == null || !int.TryParse(idpos.AttributeValue, out intid))
                        continue;

                    IHtmlElement linkTop = ele.FindFirst("h3 > a");//-获取链接头
                    if (linkTop == null)
                    {
                        continue;
                    }
                    IHtmlElement lnks = null;
                    try
                    {
                        lnks = ele.FindSingle(".f13 > .c-showurl");
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    string realLink = "";
                    if (lnks != null)
                    {

                        string snapShotLinkString = lnks.InnerText();
                        realLink = GetBaiduDirectLink(snapShotLinkString);
                    }

                    // Buckets are cumulative. For example, a qualifying result at nRank 25 adds to
                    // Top50, Top100 and TopCount, but not to Top30.
                    if (IsHomePageByBaidu(realLink) && !IsWeightSite(realLink, webLinks))
                    {
                        //top30
                        if (nRank <= 30)
                        {
                            sResult.Top30Count += 1;
                        }
                        //top50
                        if (nRank <= 50)
                        {
                            sResult.Top50Count += 1;
                        }
                        //top100
                        if (nRank <= 100)
                        {
                            sResult.Top100Count += 1;
                        }
                        sResult.TopCount+=1;
                    }else
                    {
                        // Marks the keyword unavailable when past position 20 no qualifying result
                        // has been seen yet and the total is at least 1,000,000. Nothing later
                        // sets Available back.
                        if (nRank > 20 && sResult.Top100Count == 0 && totalcount >= 1000000)
                        {
                            sResult.Available = false;
                            Console.WriteLine("大于20还没有独立网站并且收录数大100万，不能做");
                        }
                    }
                    // Every processed link, qualifying or not, goes to GetSiteWeight together with
                    // the shared webLinks. IsWeightSite consults that same collection for later
                    // results.
                    GetSiteWeight(realLink,webLinks);
                }
                // This prints 0 on both pages, because the collection's total is added only after
                // the loop.
                Console.WriteLine("Total Weight"+sResult.TopWeightCount);
            }
               sResult.KeyWord = keyword;
               sResult.SearchEngine = Enum.GetName(typeof(EngineType), EngineType);
               sResult.RecordCount = totalcount;
               sResult.Area = "WuXi";
               sResult.RecommendWords = words;
               // The summed weight of both pages is added once, here.
               sResult.TopWeightCount += webLinks.GetTotalWeight();
               webLinks = null;
            return sResult;
        }
        /// <summary>
        /// 网站检测器（超快速排名为50名时调用）
        /// </summary>
        /// <param name="keyword">关键字</param>
        /// <param name="shorturl">域名</param>
        /// <param name="urlTemplate">URL模版({0}为Keyword)</param>
        /// <returns></returns>
        public SearchResult Overshot100(string keyword,string shorturl, string urlTemplate = "https://www.baidu.com/s?wd={0}&&rn=50")
        {
            // Scans up to two pages of 50 for the first result whose display link contains the
            // domain and is a bare host. Rank comes from that block's id. Request errors and
            // verification pages fall back to the single-page rank check.
            SearchResult sResult = new SearchResult();

            string ourl = string.Empty;

            string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword));
            ourl = url;
            string error = string.Empty;
            int totalcount = 0;//最后返回相关记录数
            sResult.TopWeightCount = 0;
            for (int currentPage = 50; currentPage <= 100; currentPage = currentPage + 50)
            {
                // The inner break leaves only the block loop. This check stops the second page
                // from being fetched once Rank is set.
                if (sResult.Rank > 0)
                {
                    break;
                }
                url = ourl + "&&pn=" + (currentPage - 50).ToString();
                string content = GetResponseContent(url, out error, true, 0);


                if (error != string.Empty)
                {
                    // On failure this falls back to the rank check of the first 50 results.
                    return Overshot(keyword, shorturl, "https://www.baidu.com/s?wd={0}&&rn=50");
                }

                TextReader textReader = new StringReader(content);

                IHtmlDocument doc = LoadDocument(textReader);
                IHtmlAttribute metaAttrib = doc.FindFirst("form").Attribute("action");
                if (metaAttrib != null && metaAttrib.AttributeValue.Contains("verify.baidu.com/verify"))
                {
                    return Overshot(keyword, shorturl, "https://www.baidu.com/s?wd={0}&&rn=50");
                }
                IEnumerable<IHtmlElement> eles = doc.Find("body > div > div > div > div > div");
                int nRank = currentPage - 50;
                // The total is parsed on the first page only, so a fallback or an early stop still
                // reports it.
                if (nRank == 0)
                {
                    IHtmlElement textEle = doc.FindFirst(".nums");
                    if (textEle != null)
                        int.TryParse(textEle.InnerText().Replace("百度为您找到相关结果约", "").Replace("搜索工具", "").Replace("个", "").Replace(",", ""), out totalcount);
                }
                
                foreach (IHtmlElement ele in eles)
                {
                    nRank += 1;
                    IHtmlAttribute idpos = ele.Attribute("id");
                    int intid = -1;

                    if (idpos == null || !int.TryParse(idpos.AttributeValue, out intid))
                        continue;

                    IHtmlElement linkTop = ele.FindFirst("h3 > a");//-获取链接头
                    if (linkTop == null)
                    {
                        continue;
                    }
                    IHtmlElement lnks = null;
                    try
                    {
                        lnks = ele.FindSingle(".f13 > .c-showurl");
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    string realLink = "";
                    if (lnks != null)
                    {
                        string snapShotLinkString = lnks.InnerText();
                        realLink = GetBaiduDirectLink(snapShotLinkString);
                    }
                    // Stricter than the single-page check: the matching link must also be a bare
                    // host. A deep page of the domain does not set Rank.
                    if (IsContainDomain(realLink, shorturl))
                    {
                        if (IsHomePageByBaidu(realLink))
                        {
                            sResult.Rank = int.Parse(idpos.AttributeValue);
                            break;
                        }
                    }
                 }
             }
               sResult.KeyWord = keyword;
               sResult.SearchEngine = Enum.GetName(typeof(EngineType), EngineType);
               // totalcount is read from the first page.
               sResult.RecordCount = totalcount;
               sResult.LinkUrl = shorturl;
               sResult.Area = "WuXi";
            return sResult;
        }

        private void DoFirst50(string linkurl, SearchResult sResult, WeightWebCollection webcollection)
        {
        }
        private void DoSecond50(string linkurl, SearchResult sResult, WeightWebCollection webcollection)
        {
        }

        private bool IsHomePageByBaidu(string linkurl)
        {
            if (string.IsNullOrEmpty(linkurl))
                return false;
            if (!linkurl.Contains(".."))
            {
                string[] tempStr = linkurl.Trim().Split(new char[] { '/' });
                return tempStr.Length == 2 && String.IsNullOrEmpty(tempStr[1]);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decides from the display link when possible. More than two parts with a non-empty second
        /// means not a home page. A trailing "/" with exactly two parts means a home page.
        /// Otherwise, such as for "abc.com/b", it resolves baiduLinkurl through GetRedirectUrl and
        /// defers to SearchEngine.IsHomePage.
        /// </summary>
        private bool IsHomePageByBaidu(string linkurl,string baiduLinkurl, out string realLink)
        {
            if (!string.IsNullOrEmpty(linkurl))
            {
                if (linkurl.Trim().Split(new char[] { '/' }).Length > 2 && linkurl.Trim().Split(new char[] { '/' })[1] != "")
                {
                    realLink = linkurl;
                    return false;
                }
                if (linkurl.EndsWith("/") && linkurl.Split(new char[] { '/' }).Length == 2 && linkurl.Split(new char[] { '/' })[1] == "")
                {
                    realLink =linkurl;
                    return true;
                }
            }
            linkurl = GetRedirectUrl(baiduLinkurl);
            realLink = linkurl;
            return SearchEngine.IsHomePage(linkurl);
        }

        /// <summary>
        /// Returns the Location header of the first response, with redirects turned off and a 2
        /// second timeout. Any exception, including a missing Location header or an error status,
        /// returns the normalized input instead.
        /// </summary>
        private string GetRedirectUrl(string linkurl)
        {
            string returnResult = string.Empty;
            linkurl ="http://"+ linkurl.Replace("//","").Replace("http:","");
            try
            {
                HttpWebRequest htreq = (HttpWebRequest)WebRequest.Create(linkurl);
                htreq.Timeout = 2000;
                htreq.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/35.0.1916";
                htreq.AllowAutoRedirect = false;
                using (WebResponse wp = htreq.GetResponse())
                {
                    string url = wp.Headers.GetValues("Location")[0];
                    returnResult = url;
                }
            }catch
            {
                returnResult = linkurl; 
            }
            return returnResult;
        }

        private string GetSnapshotTime(string snapShotString, out string reallink)
        {
            reallink = "";
            char lineSplitChar = '\u00A0';
            char snapShotChar = ' ';
            string[] parts = snapShotString.Split(new char[] { lineSplitChar });
            if (parts.Length == 1)
            {
                parts = snapShotString.Split(new char[] { snapShotChar });
            }
            if (parts.Length < 2)
            {
                return null;
            }
            else
            {
                if (parts[0].EndsWith("/"))
                    reallink = parts[0].Trim(new char[] { '/' });
                return parts[1];
            }
        }

        /// <summary>
        /// Uses the same split as GetSnapshotTime but returns the first part. It returns null when
        /// there is no separator, so callers may pass null on to IsHomePageByBaidu.
        /// </summary>
        private string GetBaiduDirectLink(string snapShotString)
        {
            char lineSplitChar = '\u00A0';
            char snapShotChar = ' ';
            string[] parts = snapShotString.Split(new char[] { lineSplitChar });
            if (parts.Length == 1)
            {
                parts = snapShotString.Split(new char[] { snapShotChar });
            }
            if (parts.Length < 2)
            {
                return null;
            }
            else
            {
                return parts[0];
            }
        }

        /// <summary>
        /// Like GetSnapshotTime, except that reallink is the untrimmed first part. It is set only
        /// when that part contains '/' and no "...".
        /// </summary>
        private string GetSnapshotTimeByRank(string snapShotString, out string reallink)
        {
            reallink = "";
            char lineSplitChar = '\u00A0';
            char snapShotChar = ' ';
            string[] parts = snapShotString.Split(new char[] { lineSplitChar });
            if (parts.Length == 1)
            {
                parts = snapShotString.Split(new char[] { snapShotChar });
            }
            if (parts.Length < 2)
            {
                return null;
            }
            else
            {
                if (parts[0].Contains("/") && !parts[0].Contains("..."))
                {
                    reallink = parts[0];
                }
                return parts[1];
            }
        }



        /// <summary>
        /// A null result from the rank check, which comes from the base check, yields an empty
        /// string.
        /// </summary>
        public string GetDomainShotTime(string linkdomain)
        {
            // Searches for the domain itself with the rank check, which reads ShotTime from the
            // display text beside the domain's result.
            SearchResult result = Overshot(linkdomain, linkdomain, "https://www.baidu.com/s?wd={0}&&rn=50");
            if (result != null)
            {
                return result.ShotTime;
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取网站收录
        /// </summary>
        /// <param name="linkDomain">域名</param>
        /// <returns></returns>
        public override SiteResult GetSite(string linkDomain)
        {
            string url = string.Format("http://www.baidu.com/s?wd=site%3A{0}", linkDomain.Replace("http://", "").Trim().TrimEnd(new char[] { '/' }));
            string error = string.Empty;
            SiteResult result = null;
            string content = GetResponseContent(url, out error, true, 0);

            if (error != string.Empty)
            {
                // Errors and verification pages end the count with null.
                return null;
            }

            TextReader textReader = new StringReader(content);

            IHtmlDocument doc = LoadDocument(textReader);
            IHtmlAttribute metaAttrib = doc.FindFirst("form").Attribute("action");
            // This check looks for a leading slash before the verification host, unlike the rank
            // checks.
            if (metaAttrib != null && metaAttrib.AttributeValue.Contains("/verify.baidu.com/verify"))
            {
                return null;
            }
            // The count is read from the site box title first, with "p>b" inside content_left as
            // the fallback. The method returns null when neither container exists.
            IHtmlElement ele = doc.FindFirst(".op_site_box_title > span > b");
            if (ele == null)
            {
                IHtmlElement ele1 = doc.FindFirst("div#content_left");
                if (ele1 == null)
                    return null;
                ele = ele1.FindFirst("p>b");

            }
            if (ele != null && !ele.InnerText().Equals(string.Empty))
            {
                // SiteNum stays a string. For example, "找到相关结果数约12,345个" becomes "12345", and any
                // other wording passes through unchanged.
                string sitenum = ele.InnerText().Replace(",", "")
                .Replace("找到相关结果数约", "").Replace("个", "");
                IHtmlElement eleIsrFirst = doc.FindFirst(".t");
                bool isDomainInFirst = false;
                if (eleIsrFirst != null)
                {
                    IHtmlElement lnkIsrFirst = eleIsrFirst.FindSingle("a");
                    // The first result's href is resolved through GetRedirectUrl before the
                    // domains are compared.
                    isDomainInFirst = IsEqualDomain(GetRedirectUrl(lnkIsrFirst.Attribute("href").AttributeValue), linkDomain);
                }
                IHtmlElement isNewUrl = doc.FindFirst(".f13 > .c-showurl");
                // The site time is the date beside the first display URL, or the placeholder date
                // when there is none.
                string strTime = "1900-01-01";
                string realurl = "";
                // GetSnapshotTime returns null when the text has no separator. In that case
                // SiteTime becomes null rather than the placeholder date.
                if (isNewUrl != null) strTime = GetSnapshotTime(isNewUrl.InnerText(), out realurl);
                result = new SiteResult();
                result.SiteNum = sitenum;
                result.Domain = linkDomain;
                result.Engine = "baidu";
                result.IsDomainInFirst = isDomainInFirst;
                result.SiteTime = strTime;
            }
            // The result is null when no count element with text was found.
            return result;
        }

        /// <summary>
        /// 重载百度关键字搜索方法
        /// </summary>
        /// <param name="state">状态（用于线程操作）</param>
        public override void Overshot(object state)
        {
            OvershotState os = (OvershotState)state;
            try
            {
                // Only an exactly empty template selects the default. Any other template must keep
                // the "rn=" form that Overshot parses.
                if (os.urlTemplate == string.Empty)
                {
                    os.searchResult = Overshot(os.keyword, os.linkdomain, "https://www.baidu.com/s?wd={0}&&rn=50");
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
        /// 重载百度获取收录方法
        /// </summary>
        /// <param name="state">状态（用于线程操作）</param>
        public override void GetSite(object state)
        {
            // The state is filled and the event is always set, so a waiting thread resumes even
            // after a failure.
            SiteState ss = (SiteState)state;
            try
            {
                ss.siteResult = GetSite(ss.linkdomain);
            }
            catch (Exception)
            {
                // A lookup that throws leaves the result null, and the event is still set.
            }
            // 通知主线程,我完成了 
            ss.manualEvent.Set();
        }

        /// <summary>
        /// Posts to the login endpoint with redirects off. It reads the response and discards it,
        /// and returns true whenever no exception is thrown.
        /// </summary>
        private bool Login(string userName, string password)
        {
            string url = "https://passport.baidu.com/v2/api/login";

            HttpWebRequest wp = (HttpWebRequest)HttpWebRequest.Create(url);
            wp.Method = "Post";

            wp.ContentType = "application/x-www-form-urlencoded";
            wp.AllowAutoRedirect = false;
            byte[] postdatabytes = Encoding.Default.GetBytes("username=" + userName);
            wp.ContentLength = postdatabytes.Length;

            WebResponse hr = wp.GetResponse();
            Stream s = hr.GetResponseStream();
            StreamReader reader = new StreamReader(s);
            string responseText = reader.ReadToEnd();
            reader.Close();
            return true;
        }

    }
}
