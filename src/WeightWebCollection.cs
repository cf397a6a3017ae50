/*
 * A list of weighted domains whose constructor seeds one entry with weight zero, and
 * GetTotalWeight sums the Weight of every entry in it.
 */
using System.Collections.Generic;

namespace HtmlService.SearchEngine
{
    public class WeightWeb
    {
        public string Domain { get; set; }
        public int Weight { get; set; }
        public string Remark { get; set; }
    }
    public class WeightWebCollection : List<WeightWeb>
    {
        private void LoadCollection()
        {
            var v = new WeightWeb();
            v.Domain = "baidu.com";
            v.Weight = 0;
            v.Remark = "";
            this.Add(v);
        }

        public WeightWebCollection()
        {
            LoadCollection();
        }
        /// <summary>
        /// 获取总权重
        /// </summary>
        public int GetTotalWeight()
        {
            // An empty list gives 0, and with only the seeded entry the total is also 0.
            if (this == null || this.Count == 0) return 0;
            int weight = 0;
            foreach (var item in this)
            {
                weight += item.Weight;
            }
            return weight;
        }
    }
}
