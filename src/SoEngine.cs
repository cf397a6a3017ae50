/*
 * Checks a domain's rank on the 360 search site, reads the number of pages it reports for a
 * domain, and fetches keyword index figures from a JSON endpoint. The rank lookup requests pages
 * of ten results in turn and stops at the first result whose displayed address matches the domain.
 * Unlike the other engines in this document, it saves no snapshot and fills only the rank, link
 * and count fields. State-taking overloads run either lookup from a state object, store the result
 * there and then set the state's event.
 */
using System;
using System.Linq;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HtmlService.SearchEngine
{
    public class SoEngine : SearchEngine
    {
        public SoEngine()
        {
            EngineType = EngineType.So360;
        }

        /// <summary>
        /// Here {1} is the page number. Because result is created up front, a keyword with no match
        /// returns a SearchResult holding only RecordCount rather than null. Null comes only from
        /// the base check or a failed request. For example, an item limit of 50 gives maxPage 5. A
        /// limit under 10 gives 0 pages, so no request is sent and the count stays 0.
        /// </summary>
        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate = @"https://www.haosou.com/s?q={0}&pn={1}")
        {
            SearchResult result = new SearchResult();
            int recordCount = 0;
            if (base.Overshot(keyword, shorturl, urlTemplate) != null) return null;
            int maxPage = EngineManager.GetDefaultItemMaxNo() / 10;
            for (int m = 1; m <= maxPage; m++)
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
                // Only page 1 supplies the count, taken from .nums after the fixed wording and
                // commas are removed. If the parse fails, recordCount stays 0 and later pages
                // write 0 again.
                if (recordCount == 0)
                {
                    if (m == 1)
                    {
                        var ele1 = doc.FindSingle(".nums");
                        if (ele1 != null) int.TryParse(ele1.InnerText().Replace("找到相关结果约", "").Replace("个", "").Replace(",", ""), out recordCount);
                    }
                    result.RecordCount = recordCount;
                }


                var linkElements = doc.Find(".res-list");
                // searchNo restarts on each page, so earlier pages add ten each. For example, the
                // 3rd match on page 2 gives 3 + 10 = 13.
                int searchNo = 0;
                foreach (var ele in linkElements)
                {
                    searchNo++;
                    string singleLink = "";
                    int index = 0;
                    // The address compared is the cite's raw inner HTML, and IsContainDomain1 does
                    // the match.
                    var da = ele.Find(".res-linkinfo > cite").SingleOrDefault();
                    if (da != null)
                    {
                        singleLink = da.InnerHtml();
                    }
                    if (IsContainDomain1(singleLink, shorturl))
                    {
                        // The rank is set only when a cite exists; without one, Rank stays 0.
                        if (da != null)
                        {
                            index = searchNo + (m - 1) * 10;
                        }
                        result.KeyWord = keyword;
                        result.Rank = index;
                        result.SearchEngine = Enum.GetName(typeof(EngineType), EngineType);
                        result.LinkUrl = singleLink;
                        result.Area = "WuXi";
                        return result;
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
                if (currentState.urlTemplate == string.Empty)
                {
                    currentState.searchResult = Overshot(currentState.keyword, currentState.linkdomain, @"https://www.haosou.com/s?q={0}&pn={1}");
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

        /// <summary>
        /// The area goes into the query as given, so it has to arrive already percent-encoded, as
        /// the default does. The method returns null if the request fails, the status is not 0, or
        /// the JSON cannot be read.
        /// </summary>
        public override IndexResult GetIndexRate(string keyword, int dayNumber = 30,string area = "%E5%85%A8%E5%9B%BD")
        { 
            string url = string.Format(@"http://index.haosou.com/index.php?a=overviewJson&q={0}&area={1}", Uri.EscapeDataString(keyword), area);
            string exceptionString = string.Empty;
            string responseResult = GetResponseContent(url, out exceptionString);
            if (exceptionString != string.Empty)
            {
                return null;
            }
            // Only a response carrying a zero status is parsed.
            if (responseResult.Contains("\"status\":0,"))
            {
                // The object taken is the body between the third "{" and the next "}", unescaped
                // because the overview is a JSON string. This relies on a fixed nesting in the
                // response and on that object containing no nested braces.
                string json = "{" + responseResult.Split('{')[3].Split('}')[0].Replace("\\\"", "\"") + "}";

                try
                {
                    // A malformed object produces null here instead of an exception.
                    return JsonConvert.DeserializeObject<IndexResult>(json);
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// If the text contains " - ", only the segment after the first one is kept. That segment
        /// is split on no-break spaces, or on plain spaces if it has no no-break space, and the
        /// second piece is returned. For example, "a.com - p q" returns "q". Fewer than two pieces
        /// returns null.
        /// </summary>
        private string GetSnapshotTime(string snapShotString)
        {
            if (snapShotString.Contains(" - "))
            {
                snapShotString = snapShotString.Replace(" - ", "^");
                snapShotString = snapShotString.Split('^')[1];
            }
            char splitString = '\u00A0';
            char splitString2 = ' ';
            string[] result = snapShotString.Split(splitString);
            if (result.Length == 1)
            {
                result = snapShotString.Split(splitString2);
            }
            if (result.Length >= 2)
            {
                return result[1];
            }
            return null;
        }

        /// <summary>
        /// The method needs both a non-empty .ws-total and a first .res-list whose id is "first";
        /// otherwise it returns null. SiteNum keeps the stripped text as a string and does not
        /// parse it.
        /// </summary>
        public override SiteResult GetSite(string linkDomain)
        {
            string url = string.Format(@"http://www.haosou.com/s?q=site%3A{0}", linkDomain);
            SiteResult result = null;
            string exceptionString = string.Empty;
            string responseResult = GetResponseContent(url, out exceptionString);
            if (exceptionString != string.Empty)
            {
                return null;
            }
            TextReader reader = new StringReader(responseResult);
            IHtmlDocument doc = LoadDocument(reader);
            var ele = doc.FindFirst(".ws-total");
            if (ele != null && ele.InnerText() != string.Empty)
            {
                string siteNum = ele.InnerText().Replace("找到相关结果约", "").Replace("个", "").Replace(",", "");
                var ele1 = doc.FindFirst(".res-list");
                if (ele1 != null && ele1.Attribute("id") != null && ele1.Attribute("id").AttributeValue == "first")
                {
                    // The h3 link inside that first block supplies the href that decides
                    // IsDomainInFirst.
                    var ele2 = ele1.FindSingle("h3 > a");
                    bool inFirst = IsEqualDomain(ele2.Attribute("href").AttributeValue, linkDomain);
                    result = new SiteResult();
                    result.SiteNum = siteNum;
                    result.Domain = linkDomain;
                    result.Engine = "360";
                    result.IsDomainInFirst = inFirst;
                }
            }
            return result;
        }
    }
}
