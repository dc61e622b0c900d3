using System;
using Xunit;

namespace Common.Tests
{
    public class ChineseCalendarTests
    {
        [Theory]
        [InlineData(1984, 2, 2, "农历一九八四年正月初一")]
        [InlineData(2020, 1, 25, "农历二零二零年正月初一")]
        [InlineData(2023, 1, 22, "农历二零二三年正月初一")]
        [InlineData(2024, 2, 10, "农历二零二四年正月初一")]
        [InlineData(2020, 5, 23, "农历二零二零年闰四月初一")]
        [InlineData(2023, 4, 19, "农历二零二三年闰二月廿九")]
        public void GregorianToLunar(int y, int m, int d, string expected)
        {
            Assert.Equal(expected, new ChineseCalendar(new DateTime(y, m, d)).ChineseDateString);
        }

        [Fact]
        public void LunarToGregorianAndBack()
        {
            var leap = new ChineseCalendar(2023, 2, 1, true);
            Assert.Equal(new DateTime(2023, 3, 22), leap.Date);
            var plain = new ChineseCalendar(2023, 2, 1, false);
            Assert.Equal(new DateTime(2023, 2, 20), plain.Date);
            var back = new ChineseCalendar(leap.Date);
            Assert.True(back.IsChineseLeapMonth);
            Assert.Equal(2, back.ChineseMonth);
            Assert.Equal(1, back.ChineseDay);
            Assert.Equal(new DateTime(2024, 2, 10), new ChineseCalendar(2024, 1, 1, false).Date);
        }

        [Fact]
        public void NextAndPreviousDay()
        {
            var newYearsEve = new ChineseCalendar(new DateTime(2024, 2, 9));
            Assert.Equal("农历二零二三年腊月三十", newYearsEve.ChineseDateString);
            Assert.Equal("农历二零二四年正月初一", newYearsEve.NextDay().ChineseDateString);
            var monthEnd = new ChineseCalendar(new DateTime(2024, 3, 9));
            Assert.Equal("正月廿九", monthEnd.ChineseMonthString + monthEnd.ChineseDayString);
            Assert.Equal("二月初一", monthEnd.NextDay().ChineseMonthString + monthEnd.NextDay().ChineseDayString);
            Assert.Equal("农历二零二三年腊月三十", new ChineseCalendar(new DateTime(2024, 2, 10)).PervDay().ChineseDateString);
        }

        [Fact]
        public void TextsOfOneDay()
        {
            var day = new ChineseCalendar(new DateTime(2024, 2, 10));
            Assert.Equal("甲辰年丙寅月甲辰日", day.GanZhiDateString);
            Assert.Equal("龙", day.AnimalString);
            Assert.Equal("水瓶座", day.Constellation);
            Assert.Equal("角木蛟", new ChineseCalendar(new DateTime(2012, 7, 19)).ChineseConstellation);
            Assert.Equal("亢金龙", new ChineseCalendar(new DateTime(2012, 7, 20)).ChineseConstellation);
            Assert.Equal("轸水蚓", new ChineseCalendar(new DateTime(2012, 7, 18)).ChineseConstellation);
            Assert.Equal("立春", new ChineseCalendar(new DateTime(2024, 2, 4)).ChineseTwentyFourDay);
            Assert.Equal("", day.ChineseTwentyFourDay);
        }

        [Fact]
        public void BadDatesThrow()
        {
            Assert.Throws<ChineseCalendarException>(() => new ChineseCalendar(new DateTime(2050, 1, 1)));
            Assert.Throws<ChineseCalendarException>(() => new ChineseCalendar(new DateTime(1899, 12, 31)));
            Assert.Throws<ChineseCalendarException>(() => new ChineseCalendar(2024, 1, 30, false));
            Assert.Throws<ChineseCalendarException>(() => new ChineseCalendar(2023, 2, 30, true));
            Assert.Throws<ChineseCalendarException>(() => new ChineseCalendar(2024, 2, 1, true));
            Assert.Throws<ChineseCalendarException>(() => new ChineseCalendar(2023, 3, 1, true));
            Assert.Throws<ChineseCalendarException>(() => new ChineseCalendar(2023, 13, 1, false));
        }
    }
}
