/*
 * Names seven search engines; with no explicit values, the members number 0 (Baidu) to 6 (Youdao).
 */
namespace HtmlService.SearchEngine
{
    /// <summary>
    /// 搜索引擎类型（名称用作快照目录名和SearchResult.SearchEngine）
    /// </summary>
    public enum EngineType
    {
        Baidu,
        Google,
        Bing,
        So360,
        Sougo,
        Yahoo,
        Youdao
    }
}
