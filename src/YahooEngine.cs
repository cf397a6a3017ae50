/*
 * Checks a domain's rank in Yahoo results for a keyword by scanning two requests of fifty
 * positions each. It stops at the first result whose displayed address contains the domain as a
 * plain substring. A match gets a saved snapshot and a SearchResult with a fixed ShotTime and no
 * recommended words. The state-taking overloads run the lookups from a state object, store the
 * result and set the state's event. GetIndexRate returns null for this engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HtmlService.SearchEngine
{
    public class YahooEngine : SearchEngine
    {
        public YahooEngine()
        {
            EngineType = EngineType.Yahoo;
        }

        /// <summary>
        /// Here {1} is the starting offset. The method returns null on the base check, a failed
        /// request or an empty snapshot path. Because result starts as null, it also returns null
        /// when nothing matches.
        /// </summary>
        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate = @"https://search.yahoo.com/search?p={0}&fp=1&ei=UTF-8&fr=yfp-t-901&save=0&&b={1}&pz=100")
        {
            SearchResult result = null;
            int recordCount = 0;
            if (base.Overshot(keyword, shorturl, urlTemplate) != null) return null;
            int maxPage = EngineManager.GetDefaultItemMaxNo() / 10;
            // m takes the values 1 and then 51, so at most two requests are made. (m - 1) * 50
            // then adds 0 or 50 to the position within the page.
            for (int m = 1; m <= 100; m = m + 50)
            {
                string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword), m);
                string exceptionString = string.Empty;
                string responseResult = GetResponseContent(url, out exceptionString);
                if (exceptionString != string.Empty)
                {
                    return null;
                }
                TextReader reader = new StringReader(responseResult);
                IHtmlDocument doc = LoadDocument(reader);

                if (m == 1)
                {
                    // The count is the last span of the pagination block, with " results" and
                    // commas removed, and it is read only from the first request.
                    var ele1 = doc.FindSingle(".compPagination").FindLast("span");
                    if (ele1 != null) int.TryParse(ele1.InnerText().Replace(" results", "").Replace(",", ""), out recordCount);
                }



                // The .first item's id without its last character is the prefix shared by the item
                // ids. Removing that prefix from an item's id leaves its position. For example, if
                // .first is "r1" the prefix is "r", and item "r7" in the second request ranks 7 +
                // 50 = 57.
                var linkEle = doc.FindSingle("#web > ol");
                var firstEle = linkEle.FindFirst(".first");
                string fstEleId = firstEle.Attribute("id").AttributeValue;
                string id = fstEleId.Substring(0, fstEleId.Length - 1);
                var linkElements = linkEle.Elements();
                foreach (var ele in linkElements)
                {
                    string singleLink = "";
                    int index = 0;
                    string title = "";
                    string shotTime = "";
                    string shotAddress = "";
                    var da = ele.FindFirst("div > div > div > span");
                    if (da != null)
                    {
                        singleLink = da.InnerText();
                    }
                    // This is a case-sensitive substring test on the displayed address, not the
                    // shared domain helpers used by the other engines.
                    if (singleLink.Contains(shorturl))
                    {
                        index = int.Parse(ele.Attribute("id").AttributeValue.Replace(id, "")) + (m - 1) * 50;
                        var titleEle = ele.FindFirst("div > div > h3 > a");
                        if (titleEle != null)
                        {
                            title = titleEle.InnerText();
                        }
                        // ShotTime is the short date of DateTime.MaxValue in the current culture,
                        // not a value read from the page.
                        DateTime dt = DateTime.MaxValue.Date;
                        shotTime = dt.ToShortDateString();
                        // Only an empty path is rejected here; no file-size check follows, unlike
                        // in the other engines.
                        SavawithShotSection(shorturl, keyword, index, responseResult, out shotAddress);
                        if (shotAddress == string.Empty) return null;
                        result = new SearchResult();
                        result.KeyWord = keyword;
                        result.Rank = index;
                        result.Title = title;
                        result.ShotTime = shotTime;
                        result.ShotAddress = shotAddress;
                        result.SearchEngine = Enum.GetName(typeof(EngineType), EngineType);
                        result.RecordCount = recordCount;
                        result.LinkUrl = singleLink;
                        result.RecommendWords = new List<string>();
                        result.Area = "WuXi";
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An empty urlTemplate in the state selects the default Yahoo template. The event is set
        /// after the attempt whether or not it succeeded.
        /// </summary>
        public override void Overshot(object state)
        {
            OvershotState currentState = (OvershotState)state;
            try
            {
                if (currentState.urlTemplate == string.Empty)
                {
                    currentState.searchResult = Overshot(currentState.keyword, currentState.linkdomain, @"https://search.yahoo.com/search?p={0}&fp=1&ei=UTF-8&fr=yfp-t-901&save=0&&b={1}&pz=100");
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

        public override IndexResult GetIndexRate(string keyword, int dayNumber = 30, string area = "%E5%85%A8%E5%9B%BD")
        {
            return null;
        }
    }
}
