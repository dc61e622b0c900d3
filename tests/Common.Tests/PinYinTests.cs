/*
 * Checks that PinYinConverter turns Chinese characters into capitalised pinyin syllables with Get
 * and into initial letters with GetFirst, and that NewC.GetProvinces maps a few municipality names
 * to pinyin. Other characters, full-width punctuation included, pass through unchanged, and empty
 * or null input gives an empty string.
 */
using Xunit;

namespace Common.Tests
{
    public class PinYinTests
    {
        [Fact]
        public void LevelOneCharacters()
        {
            Assert.Equal("ZhongGuo", PinYinConverter.Get("中国"));
            Assert.Equal("BJ", PinYinConverter.GetFirst("北京"));
            Assert.Equal("A", PinYinConverter.Get("啊"));
            Assert.Equal("Zuo", PinYinConverter.Get("座"));
            // 绿 comes out as Lv, with v written in place of ü.
            Assert.Equal("LvSe", PinYinConverter.Get("绿色"));
        }

        [Fact]
        public void LevelTwoCharacters()
        {
            Assert.Equal("Hao", PinYinConverter.Get("灏"));
            Assert.Equal("Xin", PinYinConverter.Get("鑫"));
            Assert.Equal("X", PinYinConverter.GetFirst("鑫"));
        }

        [Fact]
        public void OtherCharactersPassThrough()
        {
            Assert.Equal("abc 123,.!", PinYinConverter.Get("abc 123,.!"));
            Assert.Equal("Zhong，Wen。", PinYinConverter.Get("中，文。"));
            Assert.Equal("", PinYinConverter.Get(""));
            Assert.Equal("", PinYinConverter.GetFirst(null));
        }

        [Fact]
        public void Provinces()
        {
            Assert.Equal("BeiJing", NewC.GetProvinces("北京市"));
            Assert.Equal("ShangHai", NewC.GetProvinces("上海"));
            Assert.Equal("TianJin", NewC.GetProvinces("天津市"));
            Assert.Equal("", NewC.GetProvinces("广州"));
        }
    }
}
