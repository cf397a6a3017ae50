/*
 * Holds keyword index figures that Json.NET deserializes from the overview block in
 * YoudaoEngine.GetIndexRate. The property names match the JSON keys exactly, and the ratios are
 * kept as strings with their percent sign, such as "-18.41%".
 */
using Newtonsoft.Json;

namespace HtmlService.SearchEngine
{
    /// <summary>
    /// 关键词指数类
    /// </summary>
    [JsonObject]
    public class IndexResult
    {
        private string _week_year_ratio;
        private string _month_year_ratio;
        private string _week_chain_ratio;
        private string _month_chain_ratio;
        private int _week_index;
        private int _month_index;

        public string week_year_ratio { get { return _week_year_ratio; } set { _week_year_ratio = value; } }
        public string month_year_ratio { get { return _month_year_ratio; } set { _month_year_ratio = value; } }
        public string week_chain_ratio { get { return _week_chain_ratio; } set { _week_chain_ratio = value; } }
        public string month_chain_ratio { get { return _month_chain_ratio; } set { _month_chain_ratio = value; } }

        /// <summary>
        /// Both indexes stay 0 when their key is absent from the JSON.
        /// </summary>
        public int week_index { get { return _week_index; } set { _week_index = value; } }
        public int month_index { get { return _month_index; } set { _month_index = value; } }
    }
}
