/*
 * Both methods take a single object state, which matches the thread pool's WaitCallback delegate.
 */
namespace HtmlService.SearchEngine
{
    /// <summary>
    /// 搜索引擎接口（EngineManager通过线程池调用）
    /// </summary>
    public interface IEngine
    {
        void Overshot(object state);

        void GetSite(object state);
    }
}
