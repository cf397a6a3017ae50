/*
 * Checks a domain's rank on Sogou for a keyword, and reads how many pages Sogou reports for a
 * domain. The rank lookup fetches a single page of 50 results and matches each result's displayed
 * address against the domain. For a match it takes the rank from the element id, saves a snapshot,
 * reads a time from the address line and collects related-search words. State-taking overloads run
 * either lookup from a state object, store the result and then set the state's event.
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
    public class SogouEngine : SearchEngine
    {
        public SogouEngine()
        {
            EngineType = EngineType.Sougo;
        }

        /// <summary>
        /// {1} is filled with a fixed 50, not EngineManager's limit, so only the first 50 results
        /// are scanned. The method returns null on the base check, a failed request, an empty or
        /// small snapshot, or no match.
        /// </summary>
        public override SearchResult Overshot(string keyword, string shorturl, string urlTemplate = @"https://www.sogou.com/sogou?query={0}&ie=utf8&_ast=&_asf=null&w=01029901&pid=&duppid=1&cid=&cid=&num={1}")
        {
            SearchResult result = null;
            int recordCount = 0;
            if (base.Overshot(keyword, shorturl, urlTemplate) != null) return null;
            string url = string.Format(urlTemplate, Uri.EscapeDataString(keyword), 50);
            string exceptionString = string.Empty;
            string responseResult = GetResponseContent(url, out exceptionString);
            if (exceptionString != string.Empty)
            {
                return null;
            }
            TextReader reader = new StringReader(responseResult);
            IHtmlDocument doc = LoadDocument(reader);
            // The count comes from the resnum element under .mun with commas removed. If that
            // element is missing or unparsable, the count stays 0.
            var resnum = doc.FindSingle(".mun > resnum");
            if (resnum != null)
            {
                int.TryParse(resnum.InnerText().Replace(",", ""), out recordCount);
            }
            var linkElements = doc.Find(".rb");
            foreach (var ele in linkElements)
            {
                string singleLink = "";
                int index = 0;
                var da = ele.FindFirst("h3 > a");
                // The match uses the cite text under .fb, not the title link's href.
                var cite = ele.FindSingle(".fb > cite");
                if (cite != null)
                {
                    singleLink =  cite.InnerText();
                }
                if (IsContainDomain(singleLink, shorturl))
                {
                    string title = "";
                    string shotTime = "";
                    string shotAddress = "";
                    // The rank is the number after "rb_" plus one, so the id "rb_4" gives rank 5.
                    // An id without "rb_" leaves the rank at 0, and a suffix that is not a number
                    // makes int.Parse throw.
                    if (ele.Attribute("id") != null && ele.Attribute("id").AttributeValue.Contains("rb_"))
                    {
                        index = int.Parse(ele.Attribute("id").AttributeValue.Replace("rb_", "")) + 1;
                    }
                    title = da.InnerText();
                    // The snapshot is saved before anything is checked, and the time is then read
                    // from the same cite text that was used for matching.
                    SavawithShotSection(shorturl, keyword, index, responseResult, out shotAddress);
                    if (cite != null)
                    {
                        shotTime = GetSnapshotTime(cite.InnerText());
                    }
                    // As in the other engines, an empty path or a file under 3072 bytes ends the
                    // lookup with null.
                    if (shotAddress == string.Empty) return null;
                    FileInfo f = new FileInfo(shotAddress);
                    if(f.Length < 3 * 1024) return null;
                    // Recommended words are the anchors in the table cells of .hint. If there is
                    // no .hint, the list is empty.
                    var relatedSearchEle = doc.FindSingle(".hint");
                    List<string> recommendWords = new List<string>();
                    if (relatedSearchEle != null)
                    {
                        var recommendWordsEles = relatedSearchEle.Find("td > a");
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
                    }
                    result = new SearchResult();
                    result.KeyWord = keyword;
                    result.Rank = index;
                    result.Title = title;
                    result.ShotTime = shotTime;
                    result.ShotAddress = shotAddress;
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

        public override void Overshot(object state)
        {
            OvershotState currentState = (OvershotState)state;
            try
            {
                if (currentState.urlTemplate == string.Empty)
                {
                    currentState.searchResult = Overshot(currentState.keyword, currentState.linkdomain, @"https://www.sogou.com/sogou?query={0}&ie=utf8&_ast=&_asf=null&w=01029901&pid=&duppid=1&cid=&cid=&num={1}");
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
        /// No-break spaces become plain spaces, and then the text after the last " - " is returned.
        /// For example, "a.com - b - c" returns "c". Text without " - " returns an empty string.
        /// </summary>
        private string GetSnapshotTime(string snapShotString)
        {
            char splitString = '\u00A0';
            snapShotString = snapShotString.Replace(Convert.ToString(splitString), " ");
            if (snapShotString.Contains(" - "))
            {
                snapShotString = snapShotString.Replace(" - ", "^");
                string[] result = snapShotString.Split('^');
                snapShotString = result[snapShotString.Split('^').Length - 1];
                return snapShotString;
            }
            return string.Empty;
        }

        /// <summary>
        /// The method needs non-empty text in the first paragraph of .tips-box and a title link in
        /// the first .rb result; otherwise it returns null. The count text has its fixed wording
        /// and commas removed but stays a string.
        /// </summary>
        public override SiteResult GetSite(string linkDomain)
        {
            string url = string.Format(@"http://www.sogou.com/web?query=site%3A{0}", linkDomain);
            SiteResult result = null;
            string exceptionString = string.Empty;
            string responseResult = GetResponseContent(url, out exceptionString);
            if (exceptionString != string.Empty)
            {
                return null;
            }
            TextReader reader = new StringReader(responseResult);
            IHtmlDocument doc = LoadDocument(reader);
            var ele = doc.FindFirst(".tips-box > p");
            if (ele != null && ele.InnerText() != string.Empty)
            {
                string siteNum = ele.InnerText().Replace("找到约 ", "").Replace(" 条结果", "").Replace(",", "").Replace("到站长平台分析索引量>>", "");
                var ele1 = doc.FindFirst(".rb > .pt > a");
                if (ele1 != null)
                {
                    bool inFirst = IsEqualDomain(ele1.Attribute("href").AttributeValue, linkDomain);
                    result = new SiteResult();
                    result.SiteNum = siteNum;
                    result.Domain = linkDomain;
                    result.Engine = "sogou";
                    result.IsDomainInFirst = inFirst;
                }
            }

            return result;
        }


    }
}
