/*
 * Plain holder pairing an engine and domain with a page count kept as text and a time.
 */
namespace HtmlService.SearchEngine
{
    public class SiteResult
    {
        public string Engine { get; set; }
        public string Domain { get; set; }
        /// <summary>
        ///百度收录360收录
        /// </summary>
        public string SiteNum { get; set; }
        public bool IsDomainInFirst { get; set; }
        public string SiteTime { get; set; }
    }
}
