/*
 * Holds one keyword's search-engine result, with each member marked [DataMember]. Most members are
 * plain stored values. Postion, DifficultyIndex and Available are computed on each read from Rank,
 * RecordCount and the Top*Count counters, so changing those counters changes what the computed
 * members report.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace HtmlService.SearchEngine
{
    public class SearchResult
    {
        [DataMember]
        public string KeyWord { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public int Rank { get; set; }
        [DataMember]
        public string ShotAddress { get; set; }
        [DataMember]
        public string ShotTime { get; set; }
        [DataMember]
        public string LinkUrl { get; set; }
        [DataMember]
        public string Area { get; set; }
        [DataMember]
        public List<string> RecommendWords { get; set; }
        [DataMember]
        public string SearchEngine { get; set; }
        [DataMember]
        public string Postion
        {
            get
            {
                // Maps a 1-based Rank onto ten results per page, giving page and slot; Rank 23
                // gives page 3, slot 3, and Rank 20 gives page 2, slot 10 because a multiple of
                // ten is the last slot of its page; Rank 0 gives page 0, slot 10.
                return string.Format("第{0}页第{1}个", Rank % 10 == 0 ? Rank / 10 : Rank / 10 + 1, Rank % 10 == 0 ? 10 : Rank % 10);
            }
        }
        [DataMember]
        public int RecordCount { get; set; }
        [DataMember]
        public int EcCount { get; set; }
        [DataMember]
        public int TopCount { get; set; }
        [DataMember]
        public int Top30Count { get; set; }
        [DataMember]
        public int Top50Count { get; set; }
        [DataMember]
        public int Top100Count { get; set; }
        [DataMember]
        public int TopWeightCount { get; set; }
        [DataMember]
        public int TopWeight30Count { get; set; }
        [DataMember]
        public int TopWeight50Count { get; set; }
        [DataMember]
        public int TopWeight100Count { get; set; }
        [DataMember]
        public int Index { get; set; }
        [DataMember]
        public double Price { get; set; }
        [DataMember]
        public int Limit { get; set; }
        /// <summary>
        /// Written by the DifficultyIndex setter, while the getter computes its value from
        /// RecordCount and Top100Count without reading this field.
        /// </summary>
        private int _difficultyIndex = 5; 
        [DataMember]
        public int DifficultyIndex
        {
            get
            {

                // Scores 1 to 5 from the record count first and then Top100Count; for example
                // RecordCount 20,000,000 with Top100Count 70 gives 4, and RecordCount 5,000,000
                // with Top100Count 10 gives 1.
                if (RecordCount > 50000000)
                {
                    return 5;
                }
                else
                {
                    // Both bounds are strict, so exactly 50,000,000, and any count from 10,000,000
                    // to 15,000,000 inclusive, skip this branch and the next and end in the final
                    // return of 3.
                    if (RecordCount > 15000000 && RecordCount < 50000000)
                    {
                        if (Top100Count > 80)
                        {
                            return 5;
                        }
                        else if (Top100Count > 60 && Top100Count <= 80)
                        {
                            return 4;
                        }
                        else
                        {
                            return 3;
                        }
                    }
                    else if (RecordCount < 10000000)
                    {
                        // Top100Count of exactly 20 fails both tests here and returns 3.
                        if (Top100Count < 20)
                        {
                            return 1;
                        }
                        else if (Top100Count > 20 && Top100Count <= 40)
                        {
                            return 2;
                        }
                        else
                        {
                            return 3;
                        }
                    }
                    else
                    {
                        return 3;
                    }
                }
            }
            set
            {
                _difficultyIndex = value;
            }
        }

        /// <summary>
        /// A false value set through Available overrides the computed check; a true value only lets
        /// the thresholds decide.
        /// </summary>
        private bool _available = true;
        [DataMember]
        public bool Available
        {
            get
            {
                if (_available)
                {

                    // Any single threshold is enough; Top30Count 24 makes the result false even
                    // with a low RecordCount and Top100Count.
                    if (RecordCount > 50000000 || Top100Count > 60 || Top50Count > 37 || Top30Count > 23)//难度系数
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            set
            {
                _available = value;
            }
        }
        [DataMember]
        public bool IsEdit { get; set; }
        [DataMember]
        public string Status { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public string HtmlContent { get; set; }
        [DataMember]
        public string Type { get; set; }
    }
}
