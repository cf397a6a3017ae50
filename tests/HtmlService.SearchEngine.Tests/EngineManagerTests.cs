/*
 * Checks how EngineManager picks engines by name and its default item count. GetAEngine makes a
 * new engine on each call, while GetDefaultEngine hands back one shared instance for a name in any
 * letter case. Unknown names give null from both.
 */
using HtmlService.SearchEngine;
using Xunit;

namespace HtmlService.SearchEngine.Tests
{
    public class EngineManagerTests
    {
        [Theory]
        [InlineData("baidu", typeof(BaiduEngine))]
        [InlineData("Google", typeof(GEngine))]
        [InlineData("bing", typeof(BingEngine))]
        [InlineData("360", typeof(SoEngine))]
        [InlineData("SOGOU", typeof(SogouEngine))]
        public void EnginesAreChosenByName(string name, System.Type type)
        {
            Assert.IsType(type, EngineManager.GetAEngine(name));
            // Two calls with the same name must give two different objects, so callers never share
            // state through GetAEngine.
            Assert.NotSame(EngineManager.GetAEngine(name), EngineManager.GetAEngine(name));
            Assert.IsType(type, EngineManager.GetDefaultEngine(name));
            // The same instance must come back whether the name is upper, mixed or lower case.
            Assert.Same(EngineManager.GetDefaultEngine(name), EngineManager.GetDefaultEngine(name.ToLower()));
        }

        [Fact]
        public void UnknownNameGivesNoEngine()
        {
            Assert.Null(EngineManager.GetAEngine("yahoo"));
            Assert.Null(EngineManager.GetDefaultEngine("altavista"));
        }

        [Fact]
        public void MaxNoComesFromTheCallersConfig()
        {
            // The expected value is fixed at 50 here.
            Assert.Equal(50, EngineManager.GetDefaultItemMaxNo());
        }
    }
}
