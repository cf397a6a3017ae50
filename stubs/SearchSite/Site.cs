// Part of SearchSite, the stand-in for the search engines and web services the library reads: the data file and
// the pages rendered from it, one method per service.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SearchSite
{
    /// <summary>
    /// Every service answers from the same substring search over the data file. Hits are listed in
    /// file order with exact counts, whereas the live engines rank results by relevance and report
    /// estimated counts.
    /// </summary>
    public class Answer
    {
        public string Status = "200 OK";
        public string ContentType = "text/html";
        public string Location;
        public string Body = "";
    }

    public class Page
    {
        public string Url, Title, Date, Text;
        public string[] Keywords;
        public string Host { get { return new Uri(Url).Host; } }
        public string Display { get { return Url.Replace("http://", "").Replace("https://", ""); } }
    }

    public class Site
    {
        const string Nbsp = "\u00A0";
        const string Style = "body{margin:0;font:13px/1.54 arial,sans-serif;color:#333;background:#fff}a{color:#1a0dab;text-decoration:none}"
            + "a:hover{text-decoration:underline}h2,h3{margin:0;font-size:16px;font-weight:normal}cite{font-style:normal;color:#006621}"
            + "#head,#b_header,.header{height:56px;padding:8px 16px;border-bottom:1px solid #e5e5e5;background:#f8f8f8}"
            + "input[type=text]{width:520px;height:28px;padding:2px 8px;border:1px solid #b8b8b8;font-size:15px}"
            + ".nums,.sb_count,#resultStats,.ws-total,.tips-box,.num-tips{padding:6px 0;color:#999;font-size:12px}"
            + ".result,.res-list,.b_algo,.g,.rb,.article,.g-card,li{margin:0 0 18px;list-style:none;max-width:640px;word-wrap:break-word}"
            + ".c-abstract,.res-desc,.ft,.compText,.st,p{margin:4px 0;color:#545454;line-height:1.6}"
            + ".f13,.fb,.b_attribution,.res-linkinfo,.other,.res-source,.citeurl,.c-showurl{color:#008000;font-size:13px}"
            + "#rs,.hint,.mod-relation,.b_vList{margin:20px 0;padding:10px 0;border-top:1px solid #ebebeb}#rs th,.hint td{padding:2px 16px 2px 0;text-align:left}"
            + "#foot,.footer{margin-top:24px;padding:12px 16px;color:#999;font-size:12px;border-top:1px solid #e5e5e5;background:#f8f8f8}";

        readonly List<Page> pages = new List<Page>();
        readonly Dictionary<string, string[]> whois = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string[]> index = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public Site(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                string[] f = line.Split('\t');
                if (f[0] == "page")
                    pages.Add(new Page { Url = f[1], Title = f[2], Date = f[3], Keywords = f[4].Split(',', StringSplitOptions.RemoveEmptyEntries), Text = f[5] });
                else if (f[0] == "whois")
                    whois[f[1]] = f;
                else if (f[0] == "index")
                    index[f[1]] = f;
            }
        }

        public Answer Answer(Uri url)
        {
            Dictionary<string, string> q = Query(url);
            // A request that lacks the query parameter its case reads, such as wd for Baidu,
            // throws KeyNotFoundException here and gets no HTTP reply, because Serve only logs the
            // error. The live engines answer such a request with a page.
            switch (url.Host + url.AbsolutePath)
            {
                case "www.baidu.com/s": return Html(Baidu(q["wd"], Number(q, "rn", 10), Number(q, "pn", 0)));
                // The url parameter is treated as the target itself and redirected to directly,
                // whereas on the live Baidu the url parameter of a link carries an opaque token.
                case "www.baidu.com/link": return new Answer { Status = "302 Found", Location = q["url"] };
                case "cn.bing.com/search": return Html(Bing(q["q"], Number(q, "first", 1)));
                case "www.google.com.hk/search": return Html(Google(q["q"], Number(q, "num", 10)));
                case "www.haosou.com/s": return Html(So(q["q"], Number(q, "pn", 1)));
                case "www.sogou.com/sogou":
                case "www.sogou.com/web": return Html(Sogou(q["query"], Number(q, "num", 10)));
                case "search.yahoo.com/search": return Html(Yahoo(q["p"], Number(q, "b", 1), Number(q, "pz", 10)));
                case "www.youdao.com/search": return Html(Youdao(q["q"], Number(q, "start", 0)));
                case "index.haosou.com/index.php": return new Answer { ContentType = "application/json", Body = IndexJson(q["q"]) };
                case "m.so.com/s": return Html(Mobile(q["q"], (Number(q, "pn", 1) - 1) * 10, MobileSo));
                case "m.baidu.com/s": return Html(Mobile(q["word"], Number(q, "pn", 0), MobileBaidu));
                case "wap.sogou.com/web/searchList.jsp": return Html(Mobile(q["keyword"], (Number(q, "p", 1) - 1) * 10, MobileSogou));
                case "m.sm.cn/s": return Html(MobileUC(q["q"], Number(q, "page", 1)));
                case "seo.chinaz.com/": return Html(Seo(q["host"]));
            }
            if (url.Host == "whois.chinaz.com")
                return Html(Whois(url.AbsolutePath.Trim('/')));
            return new Answer { Status = "404 Not Found", Body = Document("Not found", "<p>Not found</p>") };
        }

        static Answer Html(string body)
        {
            return new Answer { Body = body };
        }

        static Dictionary<string, string> Query(Uri url)
        {
            Dictionary<string, string> q = new Dictionary<string, string>();
            foreach (string part in url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = part.Split('=', 2);
                q[kv[0]] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            return q;
        }

        static int Number(Dictionary<string, string> q, string name, int otherwise)
        {
            string text;
            int value;
            return q.TryGetValue(name, out text) && int.TryParse(text, out value) ? value : otherwise;
        }

        /// <summary>The pages whose URL, title or text holds the query, in file order; "site:d" gives the pages of host d.</summary>
        List<Page> Search(string query)
        {
            if (query.StartsWith("site:"))
            {
                string domain = Bare(query.Substring(5));
                return pages.Where(p => Bare(p.Host) == domain || p.Host.EndsWith("." + domain)).ToList();
            }
            return pages.Where(p => p.Url.Contains(query, StringComparison.OrdinalIgnoreCase) || p.Title.Contains(query, StringComparison.OrdinalIgnoreCase)
                || p.Text.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        static string Bare(string host)
        {
            host = host.Replace("http://", "").Trim('/');
            return host.StartsWith("www.") ? host.Substring(4) : host;
        }

        /// <summary>Related searches, each a link in its own tag: the query with another word of the matching pages' titles.</summary>
        static string RelatedLinks(string query, List<Page> hits, string path, string tag)
        {
            return string.Concat(hits.SelectMany(p => Regex.Split(p.Title.ToLowerInvariant(), @"\W+")).Where(w => w.Length > 2 && !query.Contains(w, StringComparison.OrdinalIgnoreCase))
                .Distinct().Take(8).Select(w => query + " " + w).Select(w => "<" + tag + "><a href=\"" + path + Uri.EscapeDataString(w) + "\">" + Enc(w) + "</a></" + tag + ">"));
        }

        static string Enc(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        static string Count(int n)
        {
            return n.ToString("N0", CultureInfo.InvariantCulture);
        }

        static string Document(string title, string body)
        {
            return "<!doctype html>\n<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><title>" + Enc(title)
                + "</title><style>" + Style + "</style></head><body>" + body + "<div id=\"foot\">&copy; 2026</div></body></html>";
        }

        static string Form(string action, string name, string query)
        {
            return "<form action=\"" + action + "\" name=\"f\"><input type=\"text\" name=\"" + name + "\" value=\"" + Enc(query) + "\"><input type=\"submit\" value=\"Search\"></form>";
        }

        string Baidu(string wd, int rn, int pn)
        {
            List<Page> hits = Search(wd);
            StringBuilder b = new StringBuilder("<div id=\"wrapper\"><div id=\"head\">" + Form("/s", "wd", wd) + "</div><div id=\"container\">");
            b.Append("<div class=\"nums\"><span class=\"search_tool\">搜索工具</span>百度为您找到相关结果约" + Count(hits.Count) + "个</div><div id=\"content_left\">");
            if (wd.StartsWith("site:"))
                b.Append("<div class=\"op_site_box_title\"><span><b>找到相关结果数约" + Count(hits.Count) + "个</b></span></div>");
            b.Append("<div class=\"c-group\">");
            int pos = pn;
            foreach (Page p in hits.Skip(pn).Take(rn))
                b.Append("<div class=\"result c-container\" id=\"" + ++pos + "\"><h3 class=\"t\"><a href=\"http://www.baidu.com/link?url=" + Uri.EscapeDataString(p.Url)
                    + "\">" + Enc(p.Title) + "</a></h3><div class=\"c-abstract\">" + Enc(p.Text) + "</div><div class=\"f13\"><a class=\"c-showurl\">"
                    + Enc(p.Display) + Nbsp + p.Date + "</a> - <a class=\"m\">百度快照</a></div></div>");
            b.Append("</div></div><div id=\"rs\"><div class=\"tt\">相关搜索</div><table><tr>" + RelatedLinks(wd, hits, "/s?wd=", "th"));
            return Document(wd + "_百度搜索", b.Append("</tr></table></div></div></div>").ToString());
        }

        string Bing(string q, int first)
        {
            List<Page> hits = Search(q);
            StringBuilder b = new StringBuilder("<div id=\"b_header\">" + Form("/search", "q", q) + "</div><div id=\"b_content\"><ol id=\"b_results\">");
            b.Append("<li class=\"b_ans\"><span class=\"sb_count\">" + Count(hits.Count) + (q.StartsWith("site:") ? " 条结果" : "条结果") + "</span></li>");
            foreach (Page p in hits.Skip(first - 1).Take(10))
                b.Append("<li class=\"b_algo\"><h2><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title) + "</a></h2><div class=\"b_caption\"><div class=\"b_attribution\"><cite>"
                    + Enc(p.Display) + "</cite> " + p.Date + "</div><p>" + Enc(p.Text) + "</p></div></li>");
            b.Append("</ol><div id=\"b_context\"><ol class=\"b_vList\">" + RelatedLinks(q, hits, "/search?q=", "li"));
            return Document(q + " - 必应", b.Append("</ol></div></div>").ToString());
        }

        string Google(string q, int num)
        {
            List<Page> hits = Search(q);
            StringBuilder b = new StringBuilder("<div class=\"header\">" + Form("/search", "q", q) + "</div><div id=\"resultStats\">About " + Count(hits.Count) + " results</div><div id=\"search\">");
            // Results here always begin at the first hit, because no start offset is read; the
            // live Google pages through results with start.
            foreach (Page p in hits.Take(num))
                b.Append("<div class=\"g\"><div class=\"rc\"><h3 class=\"r\"><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title) + "</a></h3><div class=\"s\"><cite>"
                    + Enc(p.Display) + "</cite><span class=\"st\">" + Enc(p.Text) + "</span></div></div></div>");
            return Document(q + " - Google Search", b.Append("</div>").ToString());
        }

        string So(string q, int pn)
        {
            List<Page> hits = Search(q);
            StringBuilder b = new StringBuilder("<div class=\"header\">" + Form("/s", "q", q) + "</div>");
            b.Append("<div class=\"" + (q.StartsWith("site:") ? "ws-total" : "nums") + "\">找到相关结果约" + Count(hits.Count) + "个</div><ul class=\"result\">");
            int pos = (pn - 1) * 10;
            foreach (Page p in hits.Skip(pos).Take(10))
                b.Append("<li class=\"res-list\"" + (++pos == 1 ? " id=\"first\"" : "") + "><h3 class=\"res-title\"><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title)
                    + "</a></h3><p class=\"res-desc\">" + Enc(p.Text) + "</p><p class=\"res-linkinfo\"><cite>" + Enc(p.Display) + "</cite> " + p.Date + "</p></li>");
            return Document(q + "_360搜索", b.Append("</ul>").ToString());
        }

        string Sogou(string query, int num)
        {
            List<Page> hits = Search(query);
            StringBuilder b = new StringBuilder("<div class=\"header\">" + Form("/web", "query", query) + "</div>");
            if (query.StartsWith("site:"))
                b.Append("<div class=\"tips-box\"><p>找到约 " + Count(hits.Count) + " 条结果</p></div>");
            else
                b.Append("<div class=\"search-info\"><p class=\"num-tips\">搜狗已为您找到约<span class=\"mun\"><resnum id=\"scd_num\">" + Count(hits.Count) + "</resnum></span>条相关结果</p></div>");
            b.Append("<div class=\"results\">");
            int pos = 0;
            // Only num limits the list here: the live Sogou's page parameter is not read, so every
            // request lists results from the first hit.
            foreach (Page p in hits.Take(num))
                b.Append("<div class=\"rb\" id=\"rb_" + pos++ + "\"><h3 class=\"pt\"><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title) + "</a></h3><div class=\"ft\">"
                    + Enc(p.Text) + "</div><div class=\"fb\"><cite>" + Enc(p.Display) + " - " + p.Date + "</cite></div></div>");
            b.Append("</div><div class=\"hint\"><table><tr>" + RelatedLinks(query, hits, "/web?query=", "td"));
            return Document(query + " - 搜狗搜索", b.Append("</tr></table></div>").ToString());
        }

        string Yahoo(string p, int start, int size)
        {
            List<Page> hits = Search(p);
            StringBuilder b = new StringBuilder("<div class=\"header\">" + Form("/search", "p", p) + "</div><div id=\"results\"><div id=\"web\"><ol class=\"searchCenterMiddle\">");
            int place = 0;
            foreach (Page h in hits.Skip(start - 1).Take(size))
                b.Append("<li" + (++place == 1 ? " class=\"first\"" : "") + " id=\"w" + place + "\"><div class=\"dd algo\"><div class=\"compTitle\"><h3 class=\"title\"><a href=\""
                    + Enc(h.Url) + "\">" + Enc(h.Title) + "</a></h3><div><span class=\"fz-ms\">" + Enc(h.Display) + "</span></div></div><div class=\"compText\"><p>"
                    + Enc(h.Text) + "</p></div></div></li>");
            b.Append("</ol></div><div class=\"compPagination\"><strong>" + ((start - 1) / Math.Max(size, 1) + 1) + "</strong><span>" + Count(hits.Count) + " results</span></div></div>");
            return Document(p + " - Yahoo Search Results", b.ToString());
        }

        string Youdao(string q, int start)
        {
            List<Page> hits = Search(q);
            StringBuilder b = new StringBuilder("<div class=\"header\">" + Form("/search", "q", q) + "</div><div class=\"nums\">找到相关结果约" + Count(hits.Count) + "个</div><ul id=\"results\">");
            foreach (Page p in hits.Skip(start).Take(10))
                b.Append("<li class=\"res-list\"><h3><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title) + "</a></h3><p class=\"res-desc\">" + Enc(p.Text)
                    + "</p><div class=\"res-linkinfo\"><cite>" + Enc(p.Display) + " - 快照" + Nbsp + p.Date + "</cite></div></li>");
            b.Append("</ul><div class=\"mod-relation\"><div><table><tr>" + RelatedLinks(q, hits, "/search?q=", "th"));
            return Document(q + " - 有道搜索", b.Append("</tr></table></div></div>").ToString());
        }

        /// <summary>The 360 index overview: as the live service, the overview is a JSON string inside the JSON.</summary>
        string IndexJson(string keyword)
        {
            string[] f;
            if (!index.TryGetValue(keyword, out f))
                return "{\"status\":1,\"data\":[],\"msg\":\"no data\"}";
            string overview = string.Format("{{\"success\":1,\"date\":\"{0:yyyy-MM-dd}\",\"week_year_ratio\":\"{3}\",\"month_year_ratio\":\"{4}\",\"week_chain_ratio\":\"{5}\",\"month_chain_ratio\":\"{6}\",\"week_index\":{1},\"month_index\":{2}}}",
                DateTime.Today, f[2], f[3], f[4], f[5], f[6], f[7]);
            return "{\"status\":0,\"data\":{\"overview\":\"" + overview.Replace("\"", "\\\"") + "\",\"area\":[\"\\u5168\\u56fd\"],\"url\":\"index.haosou.com\\/\"}}";
        }

        static string MobileSo(Page p)
        {
            return "<div class=\"g-card\"><h3 class=\"res-title\"><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title) + "</a></h3><p class=\"res-summary\">" + Enc(p.Text)
                + "</p><span class=\"res-source\">" + Enc(p.Display) + "</span></div>";
        }

        static string MobileBaidu(Page p)
        {
            return "<div class=\"result c-result\"><h3 class=\"c-title\"><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title) + "</a></h3><p class=\"c-abstract\">" + Enc(p.Text)
                + "</p><span class=\"c-showurl\">" + Enc(p.Display) + "</span></div>";
        }

        static string MobileSogou(Page p)
        {
            return "<div class=\"result\"><h3><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title) + "</a></h3><p>" + Enc(p.Text) + "</p><div class=\"citeurl\">" + Enc(p.Display) + "</div></div>";
        }

        /// <summary>Ten results a page from the offset, each rendered in that mobile page's markup.</summary>
        string Mobile(string q, int offset, Func<Page, string> render)
        {
            string items = string.Concat(Search(q).Skip(offset).Take(10).Select(render));
            return Document(q, "<div class=\"header\">" + Form("/s", "q", q) + "</div><div class=\"r-results\">" + items + "</div>");
        }

        /// <summary>UC's mobile page opens page 1 with a summary row before the results.</summary>
        string MobileUC(string q, int page)
        {
            List<Page> hits = Search(q);
            StringBuilder b = new StringBuilder("<div class=\"header\">" + Form("/s", "q", q) + "</div><div class=\"results\">");
            if (page == 1)
                b.Append("<div class=\"article ali_row\"><p class=\"summary\">" + Enc(q) + "：约" + Count(hits.Count) + "条结果</p></div>");
            foreach (Page p in hits.Skip((page - 1) * 10).Take(10))
                b.Append("<div class=\"article ali_row\"><h2><a href=\"" + Enc(p.Url) + "\">" + Enc(p.Title) + "</a></h2><p>" + Enc(p.Text) + "</p><div class=\"other\">" + Enc(p.Display) + "</div></div>");
            return Document(q, b.Append("</div>").ToString());
        }

        string Whois(string domain)
        {
            string[] f;
            if (!whois.TryGetValue(Bare(domain), out f))
                return Document(domain + " whois", "<p class=\"no-record\">" + Enc(domain) + " 暂无注册信息</p>");
            StringBuilder b = new StringBuilder("<div id=\"sh_info\"><ul><li><div class=\"fl\">域名</div><div class=\"fr\"><span>" + Enc(domain) + "</span></div></li>");
            b.Append("<li><div class=\"fl\">创建时间</div><div class=\"fr\"><span>" + f[2] + "</span></div></li><li><div class=\"fl\">过期时间</div><div class=\"fr\"><span>" + f[3] + "</span></div></li>");
            return Document(domain + " whois", b.Append("</ul></div>").ToString());
        }

        /// <summary>Each keyword the site sets, with its frequency and density in the text of the site's pages.</summary>
        string Seo(string host)
        {
            List<Page> site = Search("site:" + host);
            string text = string.Join(" ", site.Select(p => p.Title + " " + p.Text));
            StringBuilder b = new StringBuilder("<table class=\"seo_table\"><tr><th>关键词</th><th>出现频率</th><th>密度</th><th>建议</th></tr>");
            foreach (string keyword in site.SelectMany(p => p.Keywords).Distinct())
            {
                int frequency = Regex.Matches(text, Regex.Escape(keyword), RegexOptions.IgnoreCase).Count;
                double density = text.Length == 0 ? 0 : 100.0 * frequency * keyword.Length / text.Length;
                b.Append("<tr class=\"seo_item\"><td ref=\"seokwname\">" + Enc(keyword) + "</td><td>" + frequency + "</td><td>" + density.ToString("0.00", CultureInfo.InvariantCulture)
                    + "%</td><td>2%≤密度≤8%</td></tr>");
            }
            return Document(host + " SEO", b.Append("</table>").ToString());
        }
    }
}
