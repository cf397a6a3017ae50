/*
 * Checks where a domain ranks in Google results for a keyword, and how many pages Google reports
 * for a domain. Each lookup fetches one results page, strips the doctype, parses it with the Ivony
 * HTML parser and reads fixed CSS selectors. The keyword lookup walks the results in page order
 * and stops at the first link that matches the domain. It then saves a snapshot of the page and
 * returns a single SearchResult. The object-taking overloads run either lookup from a state
 * object, store the result in that state and then set its event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HtmlService.SearchEngine
{
    public class GEngine : SearchEngine
    {
        /// <summary>
        /// EngineType is what Overshot later turns into the SearchEngine name on each result.
        /// </summary>
        public GEngine()
        {
            EngineType = EngineType.Google;
        }

        /// <summary>
        /// {0} receives the escaped keyword and {1} the item count from EngineManager, so one
        /// request covers every result to be scanned. The method returns null when the base check
        /// objects, the request fails, or the snapshot is empty or small. Because result starts as
        /// null, it also returns null when nothing matches.
        /// </summary>
        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate = @"https://www.google.com.hk/search?ie=UTF-8&safe=strict&num={1}&q={0}")
        {
            SearchResult result = null;
            int recordCount = 0;
            // A non-null value from the base overload ends the lookup with null before any request
            // is made.
            if (base.Overshot(keyword, shorturl, urlTemplate) != null) return null;
            string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword), EngineManager.GetDefaultItemMaxNo());
            string exceptionString = string.Empty;
            string responseResult = GetResponseContent(url, out exceptionString);
            responseResult = responseResult.Replace(@"<!doctype html>", "");
            if (exceptionString != string.Empty)
            {
                return null;
            }
            TextReader reader = new StringReader(responseResult);
            IHtmlDocument doc = LoadDocument(reader);
            // The count is the second space-separated word of the stats text with commas removed.
            // For example, "About 1,230,000 results" gives 1230000. Text with fewer than three
            // words, or a word that is not a number, leaves recordCount at 0.
            var ele1 = doc.FindSingle("div#resultStats");
            if (ele1 != null && ele1.InnerText().Split(' ').Length > 2)
            {
                int.TryParse(ele1.InnerText().Split(' ')[1].Replace(",", ""), out recordCount);
            }
            // Each .rc directly under a .g is one result. searchNo numbers these results from 1 in
            // page order.
            var linkElements = doc.Find(".g  > .rc");
            int searchNo = 0;
            foreach (var ele in linkElements)
            {
                string singleLink = "";
                int index = 0;
                var da = ele.FindFirst("h3 > a");
                if (da != null)
                {
                    singleLink = da.Attribute("href").AttributeValue;
                }
                // The rank advances for every result block, including a block with no h3 link, so
                // it keeps the block's position on the page.
                index = ++searchNo;
                if (IsContainDomain(singleLink, shorturl))
                {
                    string title = "";
                    string shotTime = "";
                    string shotAddress = "";
                    title = da.InnerText();
                    // The response text and the rank go along with the snapshot request, and the
                    // file path comes back in shotAddress. An empty path, or a file under 3 KB
                    // (3072 bytes), ends the lookup with null.
                    SavawithShotSection(shorturl, keyword, index, responseResult, out shotAddress);
                    if (shotAddress == string.Empty) return null;
                    FileInfo f = new FileInfo(shotAddress);
                    if(f.Length < 3 * 1024) return null;
                    // Every anchor on the whole page adds its text to the recommended words, not
                    // just a related-search area.
                    var recommendWordsEles = doc.Find("a");
                    List<string> recommendWords = new List<string>();
                    if (recommendWordsEles != null)
                    {
                        foreach (var wordsEle in recommendWordsEles)
                        {
                            if (wordsEle != null)
                            {
                                recommendWords.Add(wordsEle.InnerText());
                            }
                        }
                    }
                    result = new SearchResult();
                    result.KeyWord = keyword;
                    result.Rank = index;
                    result.Title = title;
                    result.ShotTime = shotTime;
                    result.ShotAddress = shotAddress;
                    // SearchEngine holds the enum member's name, for example "Google".
                    result.SearchEngine = Enum.GetName(typeof(EngineType), EngineType);
                    result.RecordCount = recordCount;
                    result.LinkUrl = singleLink;
                    result.RecommendWords = recommendWords;
                    result.Area = "WuXi";
                    return result;
                }


            }
            return result;
        }

        /// <summary>
        /// An empty urlTemplate in the state falls back to the default Google template. The event
        /// is set after the try block, so a waiting caller is released whether the lookup found,
        /// missed or threw.
        /// </summary>
        public override void Overshot(object state)
        {
            OvershotState currentState = (OvershotState)state;
            try
            {
                if (currentState.urlTemplate == string.Empty)
                {
                    currentState.searchResult = Overshot(currentState.keyword, currentState.linkdomain, @"https://www.google.com.hk/search?ie=UTF-8&safe=strict&num={1}&q={0}");
                }
                else
                {
                    currentState.searchResult = Overshot(currentState.keyword, currentState.linkdomain, currentState.urlTemplate);
                }
            }
            catch (Exception)
            {
                // A lookup that throws leaves the result null, and the event is still set.
            }
            currentState.manualEvent.Set();
        }

        /// <summary>
        /// Same pattern as the state overload of Overshot, applied to the site: lookup.
        /// </summary>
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
            currentState.manualEvent.Set();
        }


        /// <summary>
        /// This reads the count the same way as Overshot and keeps it as a string. With no first
        /// result it returns null, even if a count was found.
        /// </summary>
        public override SiteResult GetSite(string linkDomain)
        {
            string url = string.Format(@"https://www.google.com.hk/search?ie=UTF-8&safe=strict&q=site:{0}", linkDomain);
            SiteResult result = null;
            string exceptionString = string.Empty;
            string responseResult = GetResponseContent(url, out exceptionString);
            responseResult = responseResult.Replace(@"<!doctype html>", "");
            if (exceptionString != string.Empty)
            {
                return null;
            }
            TextReader reader = new StringReader(responseResult);
            IHtmlDocument doc = LoadDocument(reader);
            int siteNum = 0;

            var ele1 = doc.FindSingle("div#resultStats");
            if (ele1 != null && ele1.InnerText().Split(' ').Length > 2)
            {
                int.TryParse(ele1.InnerText().Split(' ')[1].Replace(",", ""), out siteNum);
            }

            var ele = doc.FindFirst(".g > .rc > .r > a");
            if (ele != null)
            {
                // IsDomainInFirst records whether the top result's href matches linkDomain
                // according to IsEqualDomain.
                bool inFirst = IsEqualDomain(ele.Attribute("href").AttributeValue, linkDomain);
                result = new SiteResult();
                result.SiteNum = siteNum.ToString();
                result.Domain = linkDomain;
                result.Engine = "google";
                result.IsDomainInFirst = inFirst;
            }
            return result;
        }
    }
}
