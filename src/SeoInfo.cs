/*
 * Looks up keyword statistics for a domain on a remote SEO page, parses the returned HTML with the
 * Jumony parser and keeps, for each matching row, the keyword, frequency and density as text.
 * GetSeoInfoString flattens that list into one semicolon-separated line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;
using Newtonsoft.Json;

namespace HtmlService.SearchEngine
{
    [JsonObject]
    public class SeoInfo
    {
    
        public static string GetSeoInfoString(string linkdomain)
        {
            List<SeoData> list = GetSeoInfo(linkdomain);
            // Both a failed lookup (null) and a page without matching rows (empty list) end up as
            // an empty string.
            if (list == null || list.Count == 0)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (SeoData info in list)
            {
                sb.Append(string.Format("关键词：{0},出现频率:{1},密度:{2}; ", info.KeyWord, info.Frequency, info.Density));
            }
            return sb.ToString();
        }
        /// <summary>
        /// 关键词
        /// </summary>
        /// <param name="linkdomain"></param>
        /// <returns></returns>
        public static List<SeoData> GetSeoInfo(string linkdomain)
        {
            string err = "";
            string url = string.Format("http://seo.chinaz.com/?host={0}", linkdomain.Replace("http://", "").Replace("/", ""));
            string responseData =SearchEngine.GetResponseContent(url,out err, true, 0);
            List<SeoData> reslist = null;
            // Any non-empty error text from the fetch makes the method return null rather than an
            // empty list.
            if (err != string.Empty)
            {
                return null;
            }
            var txtRd = new StringReader(responseData);
            IHtmlDocument doc = LoadDocument(txtRd, null);
            var datalist = doc.Find(".seo_item");
            // Once the list is created, rows that fail the check below are skipped, so a page with
            // no keyword rows yields an empty list.
            if (datalist != null)
            {
                reslist = new List<SeoData>();
                foreach (var item in datalist)
                {

                    var links = item.Find("td");
                    // A row counts only when it has more than three cells and its first cell's ref
                    // attribute equals "seokwname"; the first three cells then supply keyword,
                    // frequency and density.
                    if (links != null && links.Count() > 3 && links.ElementAt(0).Attribute("ref") != null && links.ElementAt(0).Attribute("ref").AttributeValue == "seokwname")
                    {
                        SeoData data = new SeoData();
                        data.KeyWord = links.ElementAt(0).InnerText();
                        data.Frequency =links.ElementAt(1).InnerText();
                        data.Density = links.ElementAt(2).InnerText();
                        reslist.Add(data);
                    }
                    else continue;

                }
            }
            return reslist;
        }


        protected static IHtmlDocument LoadDocument(TextReader txtRd, Uri uri)
        {
            var jumonyParser = new JumonyParser();
            return jumonyParser.LoadDocument(txtRd, uri);
        }
        
    }

    [JsonObject]
    public class SeoData
    {
        public string KeyWord { get; set; }
        public string Frequency { get; set; }
        public string Density { get; set; }
    }
}
