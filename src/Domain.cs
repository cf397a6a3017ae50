/*
 * Looks up a domain's WHOIS page over HTTP, parses it with the Jumony HTML parser and turns the
 * expiry row into a Domain holding the expiry date and a readable countdown. GetDomainInfo fetches
 * through SearchEngine.GetResponseContent, passes the text to LoadDocument, then walks the list
 * items under #sh_info.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Ivony.Html;
using Ivony.Html.Parser;
using Newtonsoft.Json;

namespace HtmlService.SearchEngine
{
	/// <summary>
	/// Data holder serialized with Newtonsoft.Json; GetDomainInfo fills only DomainName,
	/// ExpiresTime and ExpiresPeriod, leaving CreateTime and UpdateTime null.
	/// </summary>
	[JsonObject]

	public class Domain
	{
		//
        // 摘要:
        //     域名的注册时间
        public string CreateTime { get; set; }
        //
        // 摘要:
        //     域名的到期期时间
        public string ExpiresTime { get; set; }
        //
        // 摘要:
        //     域名的更新时间
        public string UpdateTime { get; set; }
        //
        // 摘要:
        //     域名的名字
        public string DomainName { get; set; }
        //
        // 摘要:
        //     域名的到期时间 例如：还有XX天到期，或者已经过期XX天
        public string ExpiresPeriod { get; set; }
        /// <summary>
        /// 获取域名信息
        /// </summary>
        /// <param name="linkdomain">域名地址</param>
        /// <returns>返回域名</returns>
        public static Domain GetDomainInfo(string linkdomain)
        {
            string strerr = "";
            string link = string.Format("http://whois.chinaz.com/{0}", linkdomain.Replace("www.", "").Replace("http://", "").Replace("/", ""));
            string strText = SearchEngine.GetResponseContent(link, out strerr);
            // Any network or HTTP failure arrives as a non-empty error message and yields null
            // rather than an exception.
            if (strerr != string.Empty)
            {
                return null;
            }
            TextReader txtrd = new StringReader(strText);
            IHtmlDocument doc = LoadDocument(txtrd, null);

            IHtmlElement expireElement = null;
            IHtmlElement shElement = doc.FindFirst("#sh_info");
            if (shElement == null)
                return null;
            var lis = shElement.Find("li");
            foreach (IHtmlElement li in lis)
            {
                IHtmlElement divElement = li.FindFirst("div");
                if (divElement == null)
                    continue;
                string label = divElement.InnerText();
                // Exact text match, so a label with extra whitespace is passed over and the method
                // ends up returning null.
                if (label == "过期时间")
                {
                    expireElement = li.FindFirst("div > span");
                    break;
                }
            }
            if (expireElement != null)
            {
                string strexpiretime = expireElement.InnerText();
                Domain domain = new Domain();
                domain.DomainName = linkdomain;
                domain.ExpiresTime = strexpiretime;
                // Parsed with the current culture; text that is not a date throws out of this
                // method, since nothing here catches it.
                DateTime dtexpiretime = DateTime.Parse(domain.ExpiresTime);
                TimeSpan timeSpan = (dtexpiretime - DateTime.Now.Date);
                // Days truncates toward zero: an expiry twelve hours before today's midnight gives
                // 0 and reads as 0 days left, while three days before gives -3 and the else branch
                // prints 3.
                if (timeSpan.Days >= 0)
                {
                    domain.ExpiresPeriod = string.Format("还有{0}天过期", timeSpan.Days);
                }
               else
                {
                    domain.ExpiresPeriod = string.Format("已经过期{0}天", -timeSpan.Days);
                }
                return domain;
            }
            return null;
        }
        /// <summary>
        /// 加载网页内容
        /// </summary>
        /// <param name="txtRd">读取网页的输入流</param>
        /// <param name="uri">网页的URI地址</param>
        /// <returns>网页对象</returns>
        protected static IHtmlDocument LoadDocument(TextReader txtRd, Uri uri)
        {
            return new JumonyParser().LoadDocument(txtRd, uri);
        }




	}
}
