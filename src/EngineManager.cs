/*
 * Picks search-engine objects by lowercase name and spreads lookups over the thread pool.
 * GetAEngine builds a new object on each call, while GetDefaultEngine keeps one per name in static
 * fields, and the fan-out methods use that one. Overshot, GetSite and MutiOvershotOnlyBaidu each
 * pair one unsignaled ManualResetEvent with one state object per job and queue the engine's
 * object-taking method. They then block until every event is set and read each result back from
 * its state by index, so output order follows input order. GetMultiKeyWordSearchResult nests this
 * by running Overshot for each keyword on a pool thread through MultiOvershot.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace HtmlService.SearchEngine
{
    public class EngineManager
    {
        /// <summary>
        /// Instances cached by GetDefaultEngine, one per engine name, created on first request and
        /// then shared by every caller and thread in the process.
        /// </summary>
        private static IEngine _baiduEngine = null;
        private static IEngine _gEngine = null;
        private static IEngine _bingEngine = null;
        private static IEngine _soEngine = null;
        private static IEngine _sogouEngine = null;

        /// <summary>
        /// Reads the MaxNo appSettings entry. A missing key makes the indexer return null, so
        /// ToString throws, and non-numeric text makes int.Parse throw. YoudaoEngine divides this
        /// value by ten to get its page count, so 50 means five pages.
        /// </summary>
        public static int GetDefaultItemMaxNo()
        {
            string maxno = System.Configuration.ConfigurationSettings.AppSettings["MaxNo"].ToString();
            return int.Parse(maxno);
        }

        /// <summary>
        /// Matches the name case-insensitively through ToLower and returns a new instance on every
        /// call. An unknown name returns null, and a null name throws on ToLower.
        /// </summary>
        public static IEngine GetAEngine(string engine)
        {
            IEngine iengine = null;
            switch (engine.ToLower())
            {
                case "baidu":
                    iengine = new BaiduEngine();
                    break;
                case "google":
                    iengine = new GEngine();
                    break;
                case "bing":
                    iengine = new BingEngine();
                    break;
                case "360":
                    iengine = new SoEngine();
                    break;
                case "sogou":
                    iengine = new SogouEngine();
                    break;
            }
            return iengine;
        }

        /// <summary>
        /// 返回的是全局静态引擎，类似单例模式
        /// </summary>
        /// <param name="engine"></param>
        /// <returns></returns>
        public static IEngine GetDefaultEngine(string engine)
        {
            // Uses the same name mapping as GetAEngine, but the first instance built for a name is
            // stored and returned on every later call. Any state an engine keeps is therefore
            // shared by all users of that name. Unknown names return null.
            IEngine iengine = null;
            switch (engine.ToLower())
            {
                case "baidu":
                    if (_baiduEngine == null)
                    {
                        _baiduEngine = new BaiduEngine();
                    }
                    iengine = _baiduEngine;
                    break;
                case "google":
                    if (_gEngine == null)
                    {
                        _gEngine = new GEngine();
                    }
                    iengine = _gEngine;
                    break;
                case "bing":
                    if (_bingEngine == null)
                    {
                        _bingEngine = new BingEngine();
                    }
                    iengine = _bingEngine;
                    break;
                case "360":
                    if (_soEngine == null)
                    {
                        _soEngine = new SoEngine();
                    }
                    iengine = _soEngine;
                    break;
                case "sogou":
                    if (_sogouEngine == null)
                    {
                        _sogouEngine = new SogouEngine();
                    }
                    iengine = _sogouEngine;
                    break;
            }

            return iengine;
        }

        public static void SetWebProxy(string ipAddress, int port)
        {
            // Replaces the static proxy field on SearchEngine, so the setting is shared by every
            // engine instance rather than held per engine.
            SearchEngine.OvershotProxy = new WebProxy(ipAddress, port);
        }

        public static void ClearWebProxy()
        {
            // Sets the shared proxy field back to null.
            SearchEngine.OvershotProxy = null;
        }
        /// <summary>
        /// 获取单个关键词的结果,暂不开放不同的域名url模板
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="linkdomain"></param>
        /// <returns></returns>
        public static Dictionary<string, SearchResult> Overshot(string keyword, string linkdomain)
        {
            // Only these four engines are queried, with "google" left out, unlike GetSite. The
            // same strings become the keys of the returned dictionary.
            List<string> engines = new List<string>();
            engines.Add("baidu");
            engines.Add("360");
            engines.Add("sogou");
            engines.Add("bing");


            Dictionary<string, SearchResult> searchdict = new Dictionary<string, SearchResult>();
            // Event i and state i belong to engine i. The engine's Overshot(object) writes
            // state.searchResult and then sets that event. The empty urlTemplate tells
            // YoudaoEngine to use its default search URL.
            ManualResetEvent[] manualevents = new ManualResetEvent[engines.Count];
            List<OvershotState> states = new List<OvershotState>();

            for (int i = 0; i < engines.Count; i++)
            {
                manualevents[i] = new ManualResetEvent(false);
                states.Add(new OvershotState(keyword, linkdomain, string.Empty, manualevents[i]));
            }

            for (int i = 0; i < engines.Count; i++)
            {
                // GetDefaultEngine hands back the cached instance, so concurrent calls to this
                // method for the same engine all run on one shared object.
                ThreadPool.QueueUserWorkItem(new WaitCallback(GetDefaultEngine(engines[i]).Overshot), states[i]);
            }
            // Each event is waited on in turn; the engines set it even when their lookup throws.
            foreach (ManualResetEvent manualevent in manualevents) using (manualevent) manualevent.WaitOne();
            // This runs only after every event has been waited on, so each searchResult is final.
            // A lookup that failed or threw leaves null, which is stored under its engine name as
            // is.
            for (int i = 0; i < engines.Count; i++)
            {
                searchdict.Add(engines[i], states[i].searchResult);
            }
            return searchdict;
        }

        /// <summary>
        /// 这个不应该被公开
        /// </summary>
        /// <param name="state"></param>
        public static void MultiOvershot(object state)
        {
            // Runs the whole four-engine Overshot on this pool thread. That call queues four more
            // work items and blocks on them before this state's event is set.
            MultiThreadOvershotState currentState = (MultiThreadOvershotState)state;
            currentState.SearchResultList = EngineManager.Overshot(currentState.keyword, currentState.domain);
            currentState.manualEvent.Set();
        }

        /// <summary>
        /// Runs one Baidu lookup per keyword on the single cached Baidu instance, pairing
        /// keycollection[i] with domaincollection[i]. domaincollection needs at least as many items
        /// as keycollection, or the setup loop throws ArgumentOutOfRangeException. The returned
        /// list follows keycollection order and holds null where a lookup produced no result.
        /// </summary>
        public static List<SearchResult> MutiOvershotOnlyBaidu(List<string> keycollection, List<string> domaincollection)
        {
            List<SearchResult> searchdict = new List<SearchResult>();
            ManualResetEvent[] manualevents = new ManualResetEvent[keycollection.Count];
            List<OvershotState> states = new List<OvershotState>();

            for (int i = 0; i < keycollection.Count; i++)
            {
                manualevents[i] = new ManualResetEvent(false);
                states.Add(new OvershotState(keycollection[i], domaincollection[i], string.Empty, manualevents[i]));
            }

            for (int i = 0; i < keycollection.Count; i++)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(GetDefaultEngine("baidu").Overshot), states[i]);
            }
            // Each event is waited on in turn, since WaitAll takes at most 64 handles.
            foreach (ManualResetEvent manualevent in manualevents) using (manualevent) manualevent.WaitOne();
            for (int i = 0; i < keycollection.Count; i++)
            {
                searchdict.Add(states[i].searchResult);
            }
            return searchdict;
        }

        public static Dictionary<string, SiteResult> GetSite(string linkdomain)
        {
            // All five engines are asked here, including "google", and each name becomes a key in
            // the returned dictionary.
            List<string> engines = new List<string>();
            engines.Add("baidu");
            engines.Add("google");
            engines.Add("360");
            engines.Add("sogou");
            engines.Add("bing");

            Dictionary<string, SiteResult> sitedict = new Dictionary<string, SiteResult>();
            ManualResetEvent[] manualevents = new ManualResetEvent[engines.Count];
            List<SiteState> states = new List<SiteState>();

            for (int i = 0; i < engines.Count; i++)
            {
                manualevents[i] = new ManualResetEvent(false);
                // SiteState carries only the domain and the event. Each engine's GetSite(object)
                // writes siteResult before setting the event.
                states.Add(new SiteState(linkdomain, manualevents[i]));
            }

            for (int i = 0; i < engines.Count; i++)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(GetDefaultEngine(engines[i]).GetSite), states[i]);
            }
            foreach (ManualResetEvent manualevent in manualevents) using (manualevent) manualevent.WaitOne();
            for (int i = 0; i < engines.Count; i++)
            {
                // siteResult is null for any engine whose lookup returned nothing or threw. In
                // YoudaoEngine, that includes any page whose first result is not marked "first".
                sitedict.Add(engines[i], states[i].siteResult);
            }
            return sitedict;
        }
        /// <summary>
        /// 获取多个关键词的结果,返回顺序与词组顺序一致
        /// </summary>
        /// <param name="keywordCollection"></param>
        /// <param name="domainCollection"></param>
        /// <returns></returns>
        public static List<Dictionary<string, SearchResult>> GetMultiKeyWordSearchResult(List<string> keywordCollection, List<string> domainCollection)
        {
            // Uses two levels of pool work: each keyword gets one MultiOvershot item, which queues
            // four engine items of its own. With 3 keywords, that is 3 outer items blocked while
            // 12 engine items run. domainCollection needs at least as many items as
            // keywordCollection.
            List<Dictionary<string, SearchResult>> result = new List<Dictionary<string, SearchResult>>();
            ManualResetEvent[] manualevents = new ManualResetEvent[keywordCollection.Count];
            List<MultiThreadOvershotState> states = new List<MultiThreadOvershotState>();

            for (int i = 0; i < keywordCollection.Count; i++)
            {
                manualevents[i] = new ManualResetEvent(false);
                states.Add(new MultiThreadOvershotState(keywordCollection[i], domainCollection[i], manualevents[i]));
            }

            for (int i = 0; i < keywordCollection.Count; i++)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(MultiOvershot), states[i]);
            }
            foreach (ManualResetEvent manualevent in manualevents) using (manualevent) manualevent.WaitOne();
            //保证返回的顺序和保存的词剧的顺序一致
            for (int i = 0; i < states.Count; i++)
            {
                // Each entry is the per-engine dictionary that Overshot built for that keyword,
                // keyed by engine name.
                result.Add(states[i].SearchResultList);
            }
            return result;
        }
    }

    /// <summary>
    /// Carries one keyword and domain pair into MultiOvershot and brings its per-engine dictionary
    /// back. manualEvent is set only after SearchResultList has been written.
    /// </summary>
    public class MultiThreadOvershotState
    {
        /// <summary>
        /// param
        /// </summary>
        public string keyword;
        public string domain;
        /// <summary>
        /// 信号量
        /// </summary>
        public ManualResetEvent manualEvent;

        public Dictionary<string, SearchResult> SearchResultList;
        public MultiThreadOvershotState(string keyword, string domain, ManualResetEvent manualEvent)
        {
            this.keyword = keyword;
            this.domain = domain;
            this.manualEvent = manualEvent;
        }
    }

    /// <summary>
    /// Input and output for one engine's GetSite(object): linkdomain goes in, siteResult comes back
    /// and stays null on failure, and manualEvent is set when the engine has finished.
    /// </summary>
    public class SiteState
    {
        public string linkdomain;
        public ManualResetEvent manualEvent;
        public SiteResult siteResult;
        public SiteState(string linkdomain, ManualResetEvent manualEvent)
        {
            this.linkdomain = linkdomain;
            this.manualEvent = manualEvent;
        }
    }

    /// <summary>
    /// Input and output for one engine's Overshot(object). An empty urlTemplate means the engine's
    /// default URL in YoudaoEngine, and searchResult stays null when the lookup returns null or
    /// throws.
    /// </summary>
    public class OvershotState
    {
        public string keyword;
        public string linkdomain;
        public ManualResetEvent manualEvent;
        public string urlTemplate;

        public SearchResult searchResult;

        public OvershotState(string keyword, string linkdomain, string urlTemplate, ManualResetEvent manualEvent)
        {
            this.keyword = keyword;
            this.linkdomain = linkdomain;
            this.manualEvent = manualEvent;
            this.urlTemplate = urlTemplate;
        }
    }


}
