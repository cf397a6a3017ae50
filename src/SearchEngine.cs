/*
 * Shared base for search-engine scrapers: it fetches pages over HTTP, parses them, compares
 * domains, keeps per-domain weights and writes snapshot HTML files to disk. The virtual query
 * methods return null or do nothing at this level. GetResponseContent is static and is also called
 * by Domain; each successful fetch is handed to the static two-argument SavawithShotSection. The
 * instance snapshot overloads build a folder from a configured or default base directory, the date
 * and the EngineType name, and confirm the final path with IsFileInFolder before writing.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Configuration;
using Ivony.Html;
using Ivony.Html.Parser;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Ivony.Html.Css;

namespace HtmlService.SearchEngine
{
    public  class SearchEngine:IEngine
    {
        /// <summary>
        /// Static, so one proxy is shared by every engine instance and by Domain lookups;
        /// GetResponseContent uses it only when the caller passes a non-zero ProxyType.
        /// </summary>
        static WebProxy OvershotWebProxy = null;
        public static WebProxy OvershotProxy { get { return OvershotWebProxy; } set { OvershotWebProxy = value; } }
        /// <summary>
        /// Base versions here return null or do nothing, so a caller holding a type that does not
        /// override them gets no result.
        /// </summary>
        public virtual SearchResult Overshot(string keyword, string shorturl, string urlTemplate = "")
        {
            return null;
        }

        public virtual void Overshot(object state)
        {
            
        }

        public virtual void GetSite(object state)
        {
            
        }
        
        public virtual SiteResult GetSite(string linkurl)
        {
            return null;
        }

        public virtual IndexResult GetIndexRate(string keyword,int dayNumber=30,string area="%E5%85%A8%E5%9B%BD")
        {
            return null;
        }
        /// <summary>
        /// 搜索引擎类型
        /// </summary>
        public EngineType EngineType { get; set; }
        /// <summary>
        /// 加载网页内容
        /// </summary>
        /// <param name="txtRd">读取网页的输入流</param>
        /// <param name="uri">网页的URI地址</param>
        /// <returns>网页对象</returns>
        protected static IHtmlDocument LoadDocument(TextReader txtRd, Uri uri = null)
        {
            return new JumonyParser().LoadDocument(txtRd, uri);
        }
        /// <summary>
        /// 普通连接
        /// </summary>
        /// <param name="linkurl">连接地址</param>
        /// <param name="allowAutoRedirect">是否支持301转向</param>
        /// <returns></returns>
        public static string GetResponseContent(string linkurl, out string error, bool allowAutoRedirect = true, int ProxyType = 0)
        {
            // On success the body is returned and error is ""; on any exception, such as a timeout
            // after 3000 ms or a WebException for an error status, it returns "" and error holds
            // the exception message, which is what callers test.
            string content = string.Empty;
            error = "";
            try
            {
                HttpWebRequest httpWebReq = (HttpWebRequest)WebRequest.Create(linkurl);

                httpWebReq.Timeout = 3000;
                httpWebReq.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/35.0.1916";
                httpWebReq.AllowAutoRedirect = allowAutoRedirect;
                // A non-zero ProxyType has no effect while OvershotProxy is null; the request then
                // keeps its default proxy settings.
                if (ProxyType != 0 && OvershotProxy != null) httpWebReq.Proxy = OvershotProxy;
                using (WebResponse httpResp = httpWebReq.GetResponse())
                {
                    Stream respStream;
                    respStream = httpResp.GetResponseStream();
                    StreamReader streamRd = new System.IO.StreamReader(respStream);
                    content = streamRd.ReadToEnd();
                    // Every fetched body also goes to the static snapshot writer; that writer
                    // catches its own errors, so a failed write does not change this method's
                    // result.
                    SavawithShotSection(linkurl, content);
                    streamRd.Close();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return string.Empty;
            }
            return content;
        }

        /// <summary>
        /// 是不是搜索引擎首页
        /// </summary>
        /// <param name="linkurl">连接地址</param>
        /// <returns></returns>
        protected static bool IsHomePage(string linkurl)
        {
            linkurl = linkurl.Replace("http://", "");
            if ((linkurl.Trim().Split('/').Length <= 2) || (linkurl.Trim().Split('/')[1] == ""))
            {

            }
            else
            {
                return false;
            }

            // Together the checks accept only a host followed by exactly one trailing slash:
            // "site.com/" is true, while "site.com", "site.com/a" and "site.com/a/" are false.
            if (linkurl.EndsWith("/"))
            {
                if (linkurl.Split('/').Length == 2 && linkurl.Split('/')[1] == "")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raises the weight of the first entry whose domain occurs in the URL, capped at 5 for
        /// baidu.com and 1 for other domains, then stops; an entry already at its cap also stops
        /// the loop. Entries are changed in place, so the collection carries counts across calls.
        /// </summary>
        protected void GetSiteWeight(string realUrlString, WeightWebCollection myCollection)
        {
            foreach (WeightWeb myModel in myCollection)
            {
                if (realUrlString.ToLower().Trim().Contains(myModel.Domain.ToLower().Trim()))
                {

                    // Example: a non-baidu entry at 0 becomes 1 on its first match and stays 1
                    // afterwards; a non-baidu entry at 2 meets none of the branches and the loop
                    // moves on to the next entry.
                    if (myModel.Domain.ToLower() == "baidu.com" && myModel.Weight == 5)
                    {
                        break;
                    }
                    else if (myModel.Domain.ToLower() != "baidu.com" && myModel.Weight == 1)
                    {
                        break;
                    }

                    if (myModel.Domain.ToLower() == "baidu.com" && myModel.Weight < 5)
                    {
                        myModel.Weight += 1;
                        break;
                    }
                    else if (myModel.Domain.ToLower() != "baidu.com" && myModel.Weight < 1)
                    {
                        myModel.Weight += 1;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring test, so "site.com" also matches "mysite.com.cn"; an
        /// exception such as from a null URL or domain is swallowed and gives false.
        /// </summary>
        public bool IsWeightSite(string realUrlString, WeightWebCollection myCollection)
        {
            try
            {
                foreach (WeightWeb myModel in myCollection)
                {
                    if (realUrlString.ToLower().Trim().Contains(myModel.Domain.ToLower().Trim()))
                    {
                        return true;
                    }
                }
                return false;

            }
            catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// 获取重定向响应流
        /// </summary>
        /// <param name="linkUrl">重定向Url</param>
        /// <returns>响应流</returns>
        protected string GetRediectResponese(string linkUrl)
        {
            return string.Empty;

        }
        /// <summary>
        /// 保存快照
        /// </summary>
        /// <param name="htmlcontent">目标信息</param>
        /// <param name="shotFileName">快照保存获取快照保存的地址</param>
        /// <param name="domainName">目标域名</param>
        /// <returns></returns>
        protected int SavawithShotSection(string domainName, string keyword, int portIndex, string htmlcontent, out string shotFileName)
        {
            // Returns 0 after writing and -1 for empty content, a rejected path or any exception;
            // shotFileName keeps the path once the path check has passed.
            shotFileName = string.Empty;
            if (htmlcontent == string.Empty) return -1;
            try
            {
                string appendShotDetail = @"<html><head>   <meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" /> <title></title>    <script type=""text/javascript"">    </script></head><body>  <div style=""border-bottom-width:thick;border-color:blue"">   <p>搜索关键字:{0}；目标域名位置：{1}</p><p>站点位置：{3}</p>   <p>快照时间:{2}</p>  </div></body></html>";
                // Placeholders are {0} keyword, {1} domain, {2} current local time and {3}
                // portIndex; the header page is written in front of the fetched page.
                string appendHead = string.Format(appendShotDetail, keyword, domainName,DateTime.Now.ToString(),portIndex);
                string all_content = appendHead+htmlcontent;
                byte[] bytearr = System.Text.Encoding.UTF8.GetBytes(all_content);
                string dirSeries = System.Enum.GetName(typeof(EngineType), EngineType);
                string dir = System.Environment.CurrentDirectory + "\\snapshot";
                // The "Snapshot" app setting, when present, replaces the default folder under the
                // current working directory.
                if (System.Configuration.ConfigurationSettings.AppSettings["Snapshot"] != null)
                {
                    dir = System.Configuration.ConfigurationSettings.AppSettings["Snapshot"].ToString();
                }
                // Layout is base\date\engine, where date is the current culture's short date with
                // "/" turned into "-" and engine is the EngineType name.
                string shotFolder = string.Format("{2}\\{0}\\{1}", DateTime.Today.ToShortDateString().Replace("/", "-"), dirSeries, dir);
                if (!System.IO.Directory.Exists(shotFolder))
                    System.IO.Directory.CreateDirectory(shotFolder);
                shotFileName = string.Format(@"{4}\{0}\{1}\{2}-{3}.html", DateTime.Today.ToShortDateString().Replace("/", "-"), dirSeries, domainName.Replace("http://", "").Replace("/", "").Replace("www.", ""), keyword, dir);
                // Keyword and domain go straight into the file name; if either holds a path
                // separator or "..", the file resolves outside shotFolder, the check fails and
                // nothing is written.
                if (!IsFileInFolder(shotFolder, shotFileName))
                {
                    shotFileName = string.Empty;
                    return -1;
                }
                System.IO.File.WriteAllBytes(shotFileName, bytearr);
            }
            catch
            {
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// 将网页保存到本机
        /// </summary>
        /// <param name="document">网页文档对象</param>
        /// <param name="shotFileName">目标文件名称，完整名称</param>
        /// <returns></returns>
        protected int SavawithShotSection(string domainName, string keyword, int portIndex, IHtmlDocument document, out string shotFileName)
        {
            // The passed document is edited in place before any path check, so the caller's
            // document keeps the added script and banner even when this returns -1.
            shotFileName = string.Empty;
            if (document == null) return -1;
            try
            {
                // A missing head or div#wrapper element ends in an exception, which the catch
                // turns into -1.
                IHtmlElement headElement = document.FindFirst("head");

                // Doubled braces are literal braces for string.Format; on load the script gives
                // the element whose id equals portIndex a red border through a jQuery-style $
                // call.
                string appendShotDetail = headElement.InnerHtml() + string.Format("<script type=\"application/javascript\">window.onload = function(){{$(\"#{0}\").css({{'border':'2px solid red','color':'blue'}});}}</script>" + "</head> ", portIndex);
                headElement.InnerHtml(appendShotDetail);

                string appendBanner = @"<div id=""bd_snap_head"">         <div class=""clear""></div>        </div>        <div class=""bd_snap_info"" style=""color: #666;line-height:25px;	font-size:18px;	text-indent:10pt;	padding:10px 0px 10px 0px;""><span style=""color:#666;font-weight:400;	padding-left:20px;"">您查询的关键词：<i style=""font-style:normal;font-weight:bold;"">{0}</i></span><span  style=""color:#666;font-weight:400;	padding-left:20px;"">&nbsp;域名：<i   style=""font-style:normal;font-weight:bold;"">{1}</i></span><span>&nbsp;排名：<i  style=""font-style:normal;font-weight:bold;"">{3}</i></span><span  style=""color:#666;font-weight:400;	padding-left:20px;"">&nbsp;查询时间：<i  style=""font-style:normal;font-weight:bold;"">{2}</i></span></div>";
                string banner = string.Format(appendBanner, keyword, domainName, DateTime.Now.ToString(), portIndex);
                // The banner div becomes the first child of div#wrapper, ahead of the page
                // content.
                IHtmlElement div = document.FindFirst("div#wrapper").AddElement(0, "div");
                div.AddAttribute("id", "bd_snap");
                div.AddAttribute("style", "border-bottom:1px solid #d9d9d9;");
                div.InnerHtml(banner);
                string dirSeries = System.Enum.GetName(typeof(EngineType), EngineType);
                string dir = System.Environment.CurrentDirectory + "\\snapshot";
                if (System.Configuration.ConfigurationSettings.AppSettings["Snapshot"] != null)
                {
                    dir = System.Configuration.ConfigurationSettings.AppSettings["Snapshot"].ToString();
                }
                string shotFolder = string.Format("{2}\\{0}\\{1}", DateTime.Today.ToShortDateString().Replace("/", "-"), dirSeries, dir);
                if (!System.IO.Directory.Exists(shotFolder))
                    System.IO.Directory.CreateDirectory(shotFolder);
                // Hours from 12 on count as "pm", so 12:30 is "pm" and 11:59 "am". Each half-day
                // keeps one file per domain and keyword, and a later save overwrites it.
                shotFileName = string.Format(@"{4}\{0}\{1}\{5}-{2}-{3}.html",
                    DateTime.Today.ToShortDateString().Replace("/", "-"), 
                    dirSeries, domainName.Replace("http://", "").Replace("/", "").Replace("www.", ""), 
                    keyword, 
                    dir,
                    DateTime.Now.Hour >= 12 ? "pm" : "am");
                if (!IsFileInFolder(shotFolder, shotFileName))
                {
                    shotFileName = string.Empty;
                    return -1;
                }
                System.IO.File.WriteAllText(shotFileName, document.InnerHtml(), System.Text.Encoding.UTF8);
            }
            catch
            {
                return -1;
            }
            return
                0;
        }


        protected static int SavawithShotSection(string domainName, string htmlcontent)
        {
            // Writes each non-empty body under a fresh GUID name, then deletes it unless its UTF-8
            // size is 400 to 20480 bytes inclusive; a 300-byte body is written and removed, yet
            // the method still returns 0.
            if (htmlcontent == string.Empty) return -1;
            try
            {
                byte[] bytearr = System.Text.Encoding.UTF8.GetBytes(htmlcontent);
                string shotFileName = string.Format(@"D:\456\{0}.html", Guid.NewGuid().ToString());
                System.IO.File.WriteAllBytes(shotFileName, bytearr);
                System.IO.FileInfo fi = new System.IO.FileInfo(shotFileName);
                if (fi.Length > 20480 || fi.Length < 400)
                {
                    System.IO.File.Delete(shotFileName);
                }
            }
            catch
            {
                return -1;
            }
            return
                0;
        }
        /// <summary>
        /// True only when the file's own directory equals the folder after both are made absolute,
        /// with ".." resolved and case ignored; a file one level deeper, such as folder\a\b.html,
        /// gives false.
        /// </summary>
        private static bool IsFileInFolder(string folder, string fileName)
        {
            // Trailing separators are trimmed because GetDirectoryName returns the parent without
            // one, so "x\" and "x" compare equal.
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string parent = Path.GetDirectoryName(Path.GetFullPath(fileName));
            return string.Equals(fullFolder, parent, StringComparison.OrdinalIgnoreCase);
        }

        // callback used to validate the certificate in an SSL conversation
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts a server certificate only when the SSL policy check reported no errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }


        public static string GetSnapshotUrl(string shotAddress)
        {
            return "";
          
        }




        /// <summary>
        /// 判断两个域名是否相同
        /// </summary>
        /// <param name="doaminsrc"></param>
        /// <param name="domainobj"></param>
        /// <returns></returns>
        public bool IsEqualDomain(string doaminsrc, string domainobj)
        {
            return doaminsrc.Replace("https://", "").Replace("http://", "").Replace("www.", "").Replace("/","").Trim().ToLower() == domainobj.Replace("http://", "").Replace("www.", "").Replace("/", "").Trim().ToLower();
        }

        /// <summary>
        /// Appending "/" makes this a host-prefix test: "site.com/page" matches "site.com", while
        /// "site.com.cn/page" does not, because it lacks "site.com/".
        /// </summary>
        public bool IsContainDomain(string doaminsrc, string domainobj)
        {
            if (!domainobj.EndsWith("/"))
            {
                domainobj += "/";
            }
            return doaminsrc.Replace("https://", "").Replace("http://", "").Replace("www.", "").Trim().ToLower().StartsWith(domainobj.Replace("http://", "").Replace("www.", "").Trim().ToLower());
        }

        public bool IsContainDomain1(string doaminsrc, string domainobj)
        {
            // Looser than IsContainDomain: once all slashes are removed it is a plain substring
            // test, so "site.com.cn" does contain "site.com".
            return doaminsrc.Replace("http://", "").Replace("www.", "").Replace("/", "").Trim().ToLower().Contains(domainobj.Replace("http://", "").Replace("www.", "").Replace("/", "").Trim().ToLower());
        }
    }
}
