/*
 * Converts a Gregorian date within MinDay..MaxDay into a lunar year, month, day and leap flags, or
 * a lunar date back into its Gregorian date, and derives Chinese text from the result: stem-branch
 * year, month, day and hour, zodiac animal, lunar mansion, Western sign, solar terms and holiday
 * names. Both constructors walk day counts from MinDay through LunarDateArray, whose per-year
 * entries the private helpers read as packed bits for month lengths, the leap month and its
 * length. The lunar fields are set once in the constructors, and the public properties compute
 * their strings on demand from those fields, Date, _datetime and the static tables. NextDay and
 * PervDay step by building new instances rather than changing this one.
 */
using System;

namespace Common
{
    /// <summary>
    /// The readonly lunar fields are filled by the two constructors; every other member derives its
    /// value from them, from Date and _datetime, or from the static tables.
    /// </summary>
    public class ChineseCalendar
    {
        // 构造时传入的完整时间
        private readonly DateTime _datetime;
        // 支持的最早日期
        private static DateTime MinDay = new DateTime(1900, 1, 30);
        // 支持的最晚日期
        private static readonly DateTime MaxDay = new DateTime(2049, 12, 31);
        // 干支纪日的起始日
        private static readonly DateTime GanZhiStartDay = new DateTime(1899, 12, 22);
        // 二十八宿的参照日
        private static readonly DateTime ChineseConstellationReferDay = new DateTime(2012, 7, 19, 7, 16, 0);
        // 农历数据
        private static readonly int[] LunarDateArray = new int[] { 0x4bd8, 0x4ae0, 0xa570, 0x54d5, 0xd260, 0xd950, 0x16554, 0x56a0, 0x9ad0, 0x55d2, 0x4ae0, 0xa5b6, 0xa4d0, 0xd250, 0x1d255, 0xb540, 0xd6a0, 0xada2, 0x95b0, 0x14977, 0x4970, 0xa4b0, 0xb4b5, 0x6a50, 0x6d40, 0x1ab54, 0x2b60, 0x9570, 0x52f2, 0x4970, 0x6566, 0xd4a0, 0xea50, 0x16a95, 0x5ad0, 0x2b60, 0x186e3, 0x92e0, 0x1c8d7, 0xc950, 0xd4a0, 0x1d8a6, 0xb550, 0x56a0, 0x1a5b4, 0x25d0, 0x92d0, 0xd2b2, 0xa950, 0xb557, 0x6ca0, 0xb550, 0x15355, 0x4da0, 0xa5b0, 0x14573, 0x52b0, 0xa9a8, 0xe950, 0x6aa0, 0xaea6, 0xab50, 0x4b60, 0xaae4, 0xa570, 0x5260, 0xf263, 0xd950, 0x5b57, 0x56a0, 0x96d0, 0x4dd5, 0x4ad0, 0xa4d0, 0xd4d4, 0xd250, 0xd558, 0xb540, 0xb6a0, 0x195a6, 0x95b0, 0x49b0, 0xa974, 0xa4b0, 0xb27a, 0x6a50, 0x6d40, 0xaf46, 0xab60, 0x9570, 0x4af5, 0x4970, 0x64b0, 0x74a3, 0xea50, 0x6b58, 0x5ac0, 0xab60, 0x96d5, 0x92e0, 0xc960, 0xd954, 0xd4a0, 0xda50, 0x7552, 0x56a0, 0xabb7, 0x25d0, 0x92d0, 0xcab5, 0xa950, 0xb4a0, 0xbaa4, 0xad50, 0x55d9, 0x4ba0, 0xa5b0, 0x15176, 0x52b0, 0xa930, 0x7954, 0x6aa0, 0xad50, 0x5b52, 0x4b60, 0xa6e6, 0xa4e0, 0xd260, 0xea65, 0xd530, 0x5aa0, 0x76a3, 0x96d0, 0x4afb, 0x4ad0, 0xa4d0, 0x1d0b6, 0xd250, 0xd520, 0xdd45, 0xb5a0, 0x56d0, 0x55b2, 0x49b0, 0xa577, 0xa4b0, 0xaa50, 0x1b255, 0x6d20, 0xada0, 0x14b63, 0x9370, 0x49f8, 0x4970, 0x64b0, 0x168a6, 0xea50, 0x6b20, 0x1a6c4, 0xaae0, 0x92e0, 0xd2e3, 0xc960, 0xd557, 0xd4a0, 0xda50, 0x5d55, 0x56a0, 0xa6d0, 0x55d4, 0x52d0, 0xa9b8, 0xa950, 0xb4a0, 0xb6a6, 0xad50, 0x55a0, 0xaba4, 0xa5b0, 0x52b0, 0xb273, 0x6930, 0x7337, 0x6aa0, 0xad50, 0x14b55, 0x4b60, 0xa570, 0x54e4, 0xd160, 0xe968, 0xd520, 0xdaa0, 0x16aa6, 0x56d0, 0x4ae0, 0xa9d4, 0xa2d0, 0xd150, 0xf252, 0xd520 };
        // 星座名数组
        private static readonly string[] ConstellationName = new string[] { "白羊座", "金牛座", "双子座", "巨蟹座", "狮子座", "处女座", "天秤座", "天蝎座", "射手座", "摩羯座", "水瓶座", "双鱼座" };
        // 天干数组
        private static readonly string[] GanArray = new string[] { "甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸" };
        // 二十八宿名数组
        private static readonly string[] ChineseConstellationName = new string[] { "角木蛟", "亢金龙", "氐土貉", "房日兔", "心月狐", "尾火虎", "箕水豹", "斗木獬", "牛金牛", "女土蝠", "虚日鼠", "危月燕", "室火猪", "壁水貐", "奎木狼", "娄金狗", "胃土雉", "昴日鸡", "毕月乌", "觜火猴", "参水猿", "井木犴", "鬼金羊", "柳土獐", "星日马", "张月鹿", "翼火蛇", "轸水蚓" };
        // 节气名数组
        private static readonly string[] SolarTerm = new string[] { "小寒", "大寒", "立春", "雨水", "惊蛰", "春分", "清明", "谷雨", "立夏", "小满", "芒种", "夏至", "小暑", "大暑", "立秋", "处暑",  "白露", "秋分", "寒露", "霜降", "立冬", "小雪", "大雪", "冬至" };
        // 节气数据
        private static readonly int[] SolarTermInfo = new int[] { 0, 21208, 42467, 63836, 85337, 107014, 128867, 150921, 173149, 195551, 218072, 240693, 263343, 285989, 308563, 331033, 353350, 375494, 397447, 419210, 440795, 462224, 483532, 504758 };
        // 天干
        private static readonly string GanStr = "甲乙丙丁戊己庚辛壬癸";
        // 地支
        private static readonly string ZhiStr = "子丑寅卯辰巳午未申酉戌亥";
        // 属相
        private static readonly string AnimalStr = "鼠牛虎兔龙蛇马羊猴鸡狗猪";
        // 农历日的个位
        private static readonly string DayStr1 = "日一二三四五六七八九";
        // 农历日的十位
        private static readonly string DayStr2 = "初十廿卅";
        // 月份数组
        private static readonly string[] MonthString = new string[] {
    "出错", "正月", "二月", "三月", "四月", "五月", "六月", "七月", "八月", "九月", "十月", "冬月", "腊月" };
        // 公历节假日数据
        private static readonly SolarHolidayInfo[] SolarHolidays = new SolarHolidayInfo[]
        {
    new SolarHolidayInfo(1, 1, 11, "元旦"),
    new SolarHolidayInfo(1, 3, 2, "魔力伊为川幸情"),
    new SolarHolidayInfo(1, 3, 28, "之渴牡蛎癞因"),
    new SolarHolidayInfo(1, 3, 29, "扇贝困气网法"),
    new SolarHolidayInfo(1, 3, 30, "所得人怎粑饼"),
    new SolarHolidayInfo(1, 3, 31, "妮妮卿落豆宿"),
    new SolarHolidayInfo(1, 5, 7, "共悲梦名功最"),
    new SolarHolidayInfo(1, 7, 3, "蝶豁热法牙冰"),
    new SolarHolidayInfo(1, 7, 11, "含着化焓鹅面赛单"),
    new SolarHolidayInfo(1, 7, 12, "二百四十部死为"),
    new SolarHolidayInfo(1, 7, 13, "冰梦是急"),
    new SolarHolidayInfo(1, 7, 14, "事皓多堕而"),
    new SolarHolidayInfo(1, 7, 15, "直蚕这纽如此"),
    new SolarHolidayInfo(1, 7, 16, "治鸠者力福字"),
    new SolarHolidayInfo(1, 7, 17, "三妄"),
    new SolarHolidayInfo(1, 7, 18, "买匣采傲"),
    new SolarHolidayInfo(1, 7, 19, "若冰成地撤走"),
    new SolarHolidayInfo(1, 7, 20, "钟条哦主覆计"),
    new SolarHolidayInfo(1, 7, 21, "厚转篱术着拉五球"),
    new SolarHolidayInfo(1, 7, 22, "圾拭借砂"),
    new SolarHolidayInfo(1, 7, 23, "启序贰揍刑别"),
    new SolarHolidayInfo(1, 7, 24, "人姜亏高理程"),
    new SolarHolidayInfo(1, 7, 25, "喧龋晶"),
    new SolarHolidayInfo(1, 7, 26, "密晋承姆沽杯黑"),
    new SolarHolidayInfo(1, 7, 27, "解"),
    new SolarHolidayInfo(1, 7, 28, "喇星呢产船不七"),
    new SolarHolidayInfo(1, 7, 29, "告六慰航"),
    new SolarHolidayInfo(1, 7, 30, "顾判肌返闭持十"),
    new SolarHolidayInfo(1, 8, 31, "晦饿郎夯侠"),
    new SolarHolidayInfo(1, 9, 3, "怨是名"),
    new SolarHolidayInfo(1, 9, 5, "低涩冲物暖干骨"),
    new SolarHolidayInfo(1, 9, 8, "兹国简宿荆"),
    new SolarHolidayInfo(1, 9, 9, "话系正爽弹"),
    new SolarHolidayInfo(1, 9, 10, "毁奄上图"),
    new SolarHolidayInfo(1, 9, 12, "掘九"),
    new SolarHolidayInfo(1, 9, 15, "荡焰二魂远仁丑"),
    new SolarHolidayInfo(1, 9, 17, "销"),
    new SolarHolidayInfo(1, 9, 18, "九尿"),
    new SolarHolidayInfo(1, 9, 20, "没忧芥凸"),
    new SolarHolidayInfo(1, 9, 22, "挡众"),
    new SolarHolidayInfo(1, 9, 25, "剖此"),
    new SolarHolidayInfo(1, 10, 15, "午一箩串五贮"),
    new SolarHolidayInfo(1, 10, 25, "椒牙"),
    new SolarHolidayInfo(1, 10, 26, "道九二三楬愿肃"),
    new SolarHolidayInfo(1, 10, 27, "气惧六十保鼻"),
    new SolarHolidayInfo(1, 10, 28, "叶九小"),
    new SolarHolidayInfo(1, 10, 30, "１１三。喂１１九背压徽响茅非"),
    new SolarHolidayInfo(1, 11, 2, "叔断地醛隋"),
    new SolarHolidayInfo(1, 11, 4, "感读蒂"),
    new SolarHolidayInfo(1, 11, 5, "隆法川佩"),
    new SolarHolidayInfo(1, 11, 7, "久０。滥赏后揉"),
    new SolarHolidayInfo(1, 11, 8, "写。。伟序园主８。"),
    new SolarHolidayInfo(1, 11, 14, "７。限杆钳派啡"),
    new SolarHolidayInfo(1, 11, 17, "终栈汤"),
    new SolarHolidayInfo(1, 11, 24, "友会菩扇拌煞"),
    new SolarHolidayInfo(1, 11, 27, "刺"),
    new SolarHolidayInfo(1, 12, 3, "荡鬼沂学盆"),
    new SolarHolidayInfo(1, 12, 7, "契。宠与订吻３０炎顾关"),
    new SolarHolidayInfo(1, 12, 8, "篓百血简追虐钙"),
    new SolarHolidayInfo(1, 12, 9, "籍净了岸燃秃冬"),
    new SolarHolidayInfo(1, 12, 14, "李彦功后多"),
    new SolarHolidayInfo(1, 12, 17, "腊乳肩主课茶史"),
    new SolarHolidayInfo(1, 12, 20, "值饰署晓"),
    new SolarHolidayInfo(1, 12, 24, "彰漓赞口显恨妆"),
    new SolarHolidayInfo(1, 12, 26, "澄型忽必已"),
    new SolarHolidayInfo(1, 12, 28, "剪光庞持牲"),
    new SolarHolidayInfo(1, 12, 31, "时徐痔户木墨需"),
    new SolarHolidayInfo(2, 2, 28, "落夕肯荡真骏在"),
    new SolarHolidayInfo(2, 12, 21, "翔银啥奴镐")
        };
        // 农历节假日数据
        private static readonly LunarHolidayInfo[] LunarHolidays = new LunarHolidayInfo[]
        {
    new LunarHolidayInfo(1, 1, 0, "春节"),
    new LunarHolidayInfo(1, 4, 0, "劳动节"),
    new LunarHolidayInfo(1, 8, 1, "彗诱"),
    new LunarHolidayInfo(1, 8, 4, "抹％"),
    new LunarHolidayInfo(1, 8, 7, "公凹"),
    new LunarHolidayInfo(1, 8, 10, "帛坷"),
    new LunarHolidayInfo(1, 8, 13, "校晋"),
    new LunarHolidayInfo(1, 8, 16, "掖如"),
    new LunarHolidayInfo(1, 8, 19, "操"),
    new LunarHolidayInfo(1, 8, 22, "溧吻"),
    new LunarHolidayInfo(1, 8, 25, "战垛"),
    new LunarHolidayInfo(1, 8, 28, "压后"),
    new LunarHolidayInfo(1, 8, 30, "水"),
    new LunarHolidayInfo(1, 9, 2, "吹允问"),
    new LunarHolidayInfo(1, 9, 5, "靴"),
    new LunarHolidayInfo(1, 9, 8, "剔无"),
    new LunarHolidayInfo(1, 9, 11, "及"),
    new LunarHolidayInfo(1, 9, 14, "添袜钠"),
    new LunarHolidayInfo(1, 9, 17, "踞着"),
    new LunarHolidayInfo(1, 9, 20, "绵"),
    new LunarHolidayInfo(1, 9, 23, "姓脑"),
    new LunarHolidayInfo(1, 9, 26, "烤草"),
    new LunarHolidayInfo(1, 9, 29, "醒氛"),
    new LunarHolidayInfo(2, 1, 0, "域荣垮")
        };
        // 按月中第几个星期几计算的节日数据
        private static readonly WeekHolidayInfo[] WeekHolidays = new WeekHolidayInfo[]
        {
    new WeekHolidayInfo(5, 5, 0, "不和"),
    new WeekHolidayInfo(5, 8, 2, "赔盖"),
    new WeekHolidayInfo(5, 9, 0, "囚胞"),
    new WeekHolidayInfo(5, 9, 2, "篇碟桅凳"),
    new WeekHolidayInfo(5, 9, 4, "碍户炊媳"),
    new WeekHolidayInfo(11, 5, 0, "仓脆顺脓"),
    new WeekHolidayInfo(11, 5, 4, "筷议拖"),
    new WeekHolidayInfo(11, 8, 3, "赌啥"),
    new WeekHolidayInfo(11, 9, 4, "姚蔑"),
    new WeekHolidayInfo(11, 11, 4, "陋凑抄碌")
        };
        // 公历日期
        private DateTime _date;
        // 农历月是否闰月
        private readonly bool _cIsLeapMonth;
        // 农历年是否有闰月
        private readonly bool _cIsLeapYear;
        // 农历日
        private readonly int _cDay;
        // 农历月
        private readonly int _cMonth;
        // 农历年
        private readonly int _cYear;

        #region 构造方法

        // 使用DateTime类型参数的构造函数，将公历时间转变为农历对年月日时
        public ChineseCalendar(DateTime dt)
        {
            // The result comes from peeling whole lunar years off the day count since MinDay, then
            // whole months, with the leap month inserted after the regular month it follows; what
            // remains is the lunar day. The day after MinDay becomes day 1 of month 1 of 1900, the
            // same mapping the lunar-date constructor uses in reverse.
            int i;
            int leap;
            int temp = 0;
            // Runs before any table lookup, so later steps see only dates from MinDay to MaxDay;
            // the comparison uses the full DateTime, time of day included.
            CheckDateLimit(dt);
            // Date keeps only the calendar day for the day arithmetic below, while _datetime keeps
            // the hour and minute that ChineseHour needs.
            this.Date = dt.Date;
            this._datetime = dt;
            leap = 0;
            // Whole days since MinDay: MinDay itself gives 0 and the next day gives 1.
            TimeSpan timeSpan = this.Date - MinDay;
            int offset = timeSpan.Days;
            i = 1900;
            // A year's length is subtracted only while more than a whole year remains, so after
            // the loop offset is the 1-based day inside lunar year i (0 only for MinDay itself).
            // Example: if year i has 384 days, an offset of 384 stays in that year as its last
            // day, while 385 moves to the next year with offset 1.
            while (i <= 2050)
            {
                temp = GetChineseYearDays(i);
                if (offset - temp < 1)
                {
                    break;
                }
                offset -= temp;
                i++;
            }
            this._cYear = i;
            // leap is the number of the month the leap month follows, or 0 when the year has none.
            leap = GetChineseLeapMonth(this.ChineseYear);
            this._cIsLeapYear = leap > 0;
            this._cIsLeapMonth = false;
            // Months are consumed in calendar order until the remaining days fit inside one; i
            // ends as the month number and _cIsLeapMonth tells whether that month was the leap
            // copy.
            for (i = 1; i <= 12; i++)
            {
                // The first time i reaches leap+1, the leap month is consumed instead: the flag is
                // set and i is stepped back, so the reported month is leap. On the next pass i
                // returns to leap+1 with the flag already true, and the regular month is taken.
                // Example with leap 4: passes go 1, 2, 3, 4, leap 4, 5, 6 and so on.
                if (leap > 0 && i == leap + 1 && !this.IsChineseLeapMonth)
                {
                    this._cIsLeapMonth = true;
                    i--;
                    temp = GetChineseLeapMonthDays(this.ChineseYear);
                }
                else
                {
                    // The reset is needed because the flag set on the leap pass would otherwise
                    // carry into the following regular months.
                    this._cIsLeapMonth = false;
                    temp = GetChineseMonthDays(this.ChineseYear, i);
                }
                offset -= temp;
                // The loop stops in the month where the remaining days run out, leaving offset at
                // zero or below.
                if (offset <= 0)
                {
                    break;
                }
            }
            // Adding back the last month's length turns the overshoot into the day within that
            // month. Example: offset 35 with a 30-day month 1 and a 29-day month 2 gives 35-30=5,
            // then 5-29=-24, then -24+29=5, which is month 2, day 5.
            offset += temp;
            this._cMonth = i;
            this._cDay = offset;
        }

        // 使用农历年月日对生成农历日历类
        public ChineseCalendar(int cy, int cm, int cd, bool leapMonthFlag)
        {
            // The Gregorian date comes from summing lunar year lengths from 1900 through cy-1,
            // then the month lengths before the target month inside cy, then cd, and adding that
            // total to MinDay. Lunar 1900, month 1, day 1 therefore maps to the day after MinDay,
            // matching the DateTime constructor.
            int i;
            int leap;
            int offset;
            // Coarse range checks and the leap-flag rules run before any field is set. The exact
            // check of cd against a 29- or 30-day month happens further down.
            CheckChineseDateLimit(cy, cm, cd, leapMonthFlag);
            this._cYear = cy;
            this._cMonth = cm;
            this._cDay = cd;
            //求出和1900年1月1日相差的天数
            offset = 0;
            for (i = 1900; i < cy; i++)
            {
                offset += GetChineseYearDays(i);
            }
            leap = GetChineseLeapMonth(cy);
            this._cIsLeapYear = leap != 0;
            // Because of the check above, a true flag can only reach here when cm equals leap, so
            // _cIsLeapMonth is true only for the leap copy of that month.
            if (cm != leap)
            {
                this._cIsLeapMonth = false;
            }
            else
            {
                this._cIsLeapMonth = leapMonthFlag;
            }
            // With no leap month at or before cm, only the regular months 1..cm-1 come before the
            // date.
            if (!this.IsChineseLeapYear || cm < leap)
            {
                for (i = 1; i < cm; i++)
                {
                    offset += GetChineseMonthDays(cy, i);
                }
                // cd has so far been checked only against 30; this compares it with the month's
                // real length.
                if (cd > GetChineseMonthDays(cy, cm))
                {
                    throw new ChineseCalendarException("农历只支持1900-2050年，你输入的是");
                }
                offset += cd;
            }
            else
            {
                for (i = 1; i < cm; i++)
                {
                    offset += GetChineseMonthDays(cy, i);
                }
                // A leap month that comes earlier in the year (leap < cm) adds its own length
                // ahead of month cm.
                if (cm > leap)
                {
                    offset += GetChineseLeapMonthDays(cy);
                    if (cd > GetChineseMonthDays(cy, cm))
                    {
                        throw new ChineseCalendarException("农历只支持1900-2050年，你输入的是");
                    }
                    offset += cd;
                }
                else
                {
                    // When cm equals leap, the leap month follows the regular month with the same
                    // number. The full regular month cm is therefore added, and cd is checked
                    // against the leap month's length. Example with leap 4, cm 4 and the flag set:
                    // months 1 to 3, then regular month 4, then cd days.
                    if (this.IsChineseLeapMonth)
                    {
                        offset += GetChineseMonthDays(cy, cm);
                        if (cd > GetChineseLeapMonthDays(cy))
                        {
                            throw new ChineseCalendarException("农历只支持1900-2050年，你输入的是");
                        }
                    }
                    else if (cd > GetChineseMonthDays(cy, cm))
                    {
                        throw new ChineseCalendarException("农历只支持1900-2050年，你输入的是");
                    }
                    offset += cd;
                }
            }
            // _datetime is not assigned in this constructor, so it keeps DateTime's default of
            // midnight, and ChineseHour reports the first hour of Date's day.
            this.Date = MinDay.AddDays(offset);
        }

        #endregion

        #region private 方法
        ///
		///传回农历 y年m月的总天数
		///
        private int GetChineseMonthDays(int year, int month)
        {
            // Month 1 tests bit 15 (0x8000) and month 12 tests bit 4 (0x10); a set bit means 30
            // days and a clear bit means 29. The mask leaves out bit 16, which belongs to the leap
            // month. A month above 16 would give a negative position, and BitTest would throw.
            if (BitTest(LunarDateArray[year - 1900] & 0xFFFF, 16 - month))
            {
                return 30;
            }
            return 29;
        }

        ///
		///传回农历 y年闰哪个月 1-12 , 没闰传回 0
		///
        private int GetChineseLeapMonth(int year)
        {
            // The low four bits give a value from 0 to 15. Callers treat 0 as no leap month and
            // any other value as the number of the month the leap month follows.
            return LunarDateArray[year - 1900] & 15;
        }

        ///
		///传回农历 y年闰月的天数
		///
        private int GetChineseLeapMonthDays(int year)
        {
            int result;
            if (GetChineseLeapMonth(year) == 0)
            {
                result = 0;
            }
            else
            {
                // Bit 16 (0x10000) lies outside the 0xFFFF mask used for regular months and
                // chooses 30 over 29 days for the leap month. It is read only when a leap month
                // exists, so a year without one contributes 0.
                if ((LunarDateArray[year - 1900] & 0x10000) != 0)
                {
                    result = 30;
                }
                else
                {
                    result = 29;
                }
            }
            return result;
        }

        ///
		///传回农历 y年的总天数
		///
        private int GetChineseYearDays(int year)
        {
            // The count starts from twelve 29-day months (348) and adds one for each set bit from
            // bit 15 down to bit 4, meaning each 30-day regular month. bit starts at 1<<15 and is
            // shifted right twelve times. Example: seven set bits and no leap month give 355 days;
            // a 30-day leap month would raise that to 385.
            int sumDay = 348;
            int info = LunarDateArray[year - 1900] & 0xFFFF;
            int bit = 32768;
            for (int i = 0; i < 12; i++)
            {
                if ((info & bit) != 0)
                {
                    sumDay++;
                }
                bit >>= 1;
            }
            return sumDay + GetChineseLeapMonthDays(year);
        }

        ///
		///获得当前时间的时辰
		///
        private string GetChineseHour(DateTime dt)
        {
            // Any nonzero minute rounds the hour up before halving. So 13:00 gives 13/2=6 (午),
            // while 13:30 gives 14/2=7 (未). From 23:01 on, the hour becomes 24, gives 12 and wraps
            // to 0 (子).
            int hour = dt.Hour;
            int minute = dt.Minute;
            if (minute != 0)
            {
                hour++;
            }
            int offset = hour / 2;
            if (offset >= 12)
            {
                offset = 0;
            }
            // The hour's stem comes from the day's stem. The day index (days since GanZhiStartDay,
            // modulo 60) gives a starting stem indexGan, and GanStr is rotated from there into a
            // string that lines up with ZhiStr. indexGan can only be 0, 2, 4, 6 or 8, so
            // indexGan+2 never exceeds 10 and the rotated string is always 12 characters long.
            // Example: a day index ending in 2 gives ((2+1)*2-1)%10-1 = 4, so that day's 子 hour
            // takes 戊.
            TimeSpan timeSpan = this.Date - GanZhiStartDay;
            int dayIndex = timeSpan.Days % 60;
            int indexGan = ((dayIndex % 10 + 1) * 2 - 1) % 10 - 1;
            string ganStr = GanStr.Substring(indexGan) + GanStr.Substring(0, indexGan + 2);
            return ganStr[offset].ToString() + ZhiStr[offset].ToString();
        }

        ///
		///最小时间和最大时间限制的提示
		///
        private void CheckDateLimit(DateTime dt)
        {
            // Because the time of day is compared too, any time after midnight on MaxDay's date is
            // rejected, while MinDay at midnight is accepted.
            if (dt < MinDay || dt > MaxDay)
            {
                throw new ChineseCalendarException("超出了农历的范围[1902年,2049年]");
            }
        }

        ///
		///检查农历日期是否合理
		///
        private void CheckChineseDateLimit(int year, int month, int day, bool leapMonth)
        {
            // Only coarse bounds are checked here; day 30 in a 29-day month passes and is caught
            // later by the constructor's month-length checks.
            if (year < 1900 || year > 2050)
            {
                throw new ChineseCalendarException("农历只支持1900-2050");
            }
            if (month < 1 || month > 12)
            {
                throw new ChineseCalendarException("月份应该在1-12之间");
            }
            if (day < 1 || day > 30)
            {
                throw new ChineseCalendarException("天数应该在1-30之间");
            }
            int leap = GetChineseLeapMonth(year);
            // A true leap flag needs the year to have a leap month and must name exactly that
            // month; a false flag is accepted for any month.
            if (leapMonth)
            {
                if (leap == 0)
                {
                    throw new ChineseCalendarException("没有农历闰月");
                }
                if (month != leap)
                {
                    throw new ChineseCalendarException("在农历" + year + "年,月份为" + leap + "有闰月");
                }
            }
        }

        ///
		///将0-9转成汉字形式
		///
        private string ConvertNumChar(char c)
        {
            // Characters that are not digits become an empty string; each digit maps to a single
            // numeral, with '0' becoming 零.
            if (c < '0' || c > '9')
            {
                return "";
            }
            string text = "";
            switch (c)
            {
                case '0':
                    text = "零";
                    break;
                case '1':
                    text = "一";
                    break;
                case '2':
                    text = "二";
                    break;
                case '3':
                    text = "三";
                    break;
                case '4':
                    text = "四";
                    break;
                case '5':
                    text = "五";
                    break;
                case '6':
                    text = "六";
                    break;
                case '7':
                    text = "七";
                    break;
                case '8':
                    text = "八";
                    break;
                case '9':
                    text = "九";
                    break;
            }
            return text;
        }

        ///
		///测试某位是否为真
		///
        private bool BitTest(int num, int bitPosition)
        {
            // The range check matters because C# shifts of an int use only the low five bits of
            // the count, so a larger position would otherwise wrap silently.
            if (bitPosition > 31 || bitPosition < 0)
            {
                throw new Exception("month (1~12) parameter error:" + bitPosition.ToString());
            }
            int bit = 1 << bitPosition;
            return (num & bit) != 0;
        }

        ///
        ///将星期几转成数字表示,星期日为1
        ///
        private int ConvertDayOfWeek(DayOfWeek dayOfWeek)
        {
            // Sunday is 1 through Saturday 7, the numbering CompareWeekDayHoliday expects for its
            // day argument; a value outside the enum gives 0.
            int result;
            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    result = 1;
                    break;
                case DayOfWeek.Monday:
                    result = 2;
                    break;
                case DayOfWeek.Tuesday:
                    result = 3;
                    break;
                case DayOfWeek.Wednesday:
                    result = 4;
                    break;
                case DayOfWeek.Thursday:
                    result = 5;
                    break;
                case DayOfWeek.Friday:
                    result = 6;
                    break;
                case DayOfWeek.Saturday:
                    result = 7;
                    break;
                default:
                    result = 0;
                    break;
            }
            return result;
        }

        ///
		///比较当天是不是指定的第周几
		///
        private bool CompareWeekDayHoliday(DateTime date, int month, int week, int day)
        {
            // Returns true when date lies in month, falls on weekday day (1 = Sunday), and is that
            // weekday's week-th occurrence in the month. firstWeekDays counts the days from the
            // 1st through the first Saturday, which is 8 - firstDayOfWeek.
            bool result = false;
            if (date.Month == month)
            {
                if (ConvertDayOfWeek(date.DayOfWeek) == day)
                {
                    DateTime firstDay = new DateTime(date.Year, date.Month, 1);
                    int firstDayOfWeek = ConvertDayOfWeek(firstDay.DayOfWeek);
                    int firstWeekDays = 7 - firstDayOfWeek + 1;
                    // When the month starts later in the Sunday-first week than the requested
                    // weekday, that weekday's first occurrence falls in the second week, at
                    // firstWeekDays + day. Example: a month starting on Wednesday (4) has
                    // firstWeekDays 4, so its first Monday (2) is the 6th and its second Monday
                    // the 13th.
                    if (firstDayOfWeek > day)
                    {
                        if ((week - 1) * 7 + day + firstWeekDays == date.Day)
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        // Otherwise the first occurrence falls in the first week, at day +
                        // firstWeekDays - 7, which this formula gives for week 1. Example: with
                        // the same Wednesday start, the first Friday (6) is 6+4-7, the 3rd.
                        if (day + firstWeekDays + (week - 2) * 7 == date.Day)
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }
        #endregion

        #region public 属性

        ///
		///阴历节假日
		///
        public string ChineseCalendarHoliday
        {
            get
            {
                string text = "";
                // A date in a leap month never matches, so it returns an empty string even when
                // its month and day equal an entry. Otherwise entries are compared with
                // ChineseMonth and ChineseDay, and the first match wins.
                if (!this.IsChineseLeapMonth)
                {
                    LunarHolidayInfo[] array = LunarHolidays;
                    for (int i = 0; i < array.Length; i++)
                    {
                        LunarHolidayInfo info = array[i];
                        if (info.Month == this.ChineseMonth && info.Day == this.ChineseDay)
                        {
                            text = info.HolidayName;
                            break;
                        }
                    }
                    // The length of month 12 is read from the table, so 年三十 is returned on day 29
                    // or day 30, whichever is the month's last day, and it replaces any entry
                    // matched above.
                    if (this.ChineseMonth == 12)
                    {
                        int daysPerChineseMonth = GetChineseMonthDays(this.ChineseYear, 12);
                        if (this.ChineseDay == daysPerChineseMonth)
                        {
                            text = "年三十";
                        }
                    }
                }
                return text;
            }
        }

        ///
		///公历节假日
		///
        public string DateHoliday
        {
            get
            {
                // The first entry whose Month and Day (the first two constructor arguments) equal
                // the Gregorian month and day wins; the year is ignored, and no match gives an
                // empty string.
                string text = "";
                SolarHolidayInfo[] array = SolarHolidays;
                for (int i = 0; i < array.Length; i++)
                {
                    SolarHolidayInfo info = array[i];
                    if (info.Month == this.Date.Month && info.Day == this.Date.Day)
                    {
                        text = info.HolidayName;
                        break;
                    }
                }
                return text;
            }
        }

        ///
		///公历时间
		///
        public DateTime Date
        {
            get => this._date;
            // Assigning here changes only _date: the lunar fields and _datetime keep their
            // constructed values, while the Gregorian-based properties read the new date.
            set => this._date = value;
        }

        ///
		///星期
		///
        public DayOfWeek WeekDay
        {
            get
            {
                return this.Date.DayOfWeek;
            }
        }

        ///
		///星期字符串表示
		///
        public string WeekDayStr
        {
            get
            {
                string text = "";
                DayOfWeek dayOfWeek = this.Date.DayOfWeek;
                switch (dayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        {
                            text = "星期日";
                            break;
                        }
                    case DayOfWeek.Monday:
                        {
                            text = "星期一";
                            break;
                        }
                    case DayOfWeek.Tuesday:
                        {
                            text = "星期二";
                            break;
                        }
                    case DayOfWeek.Wednesday:
                        {
                            text = "星期三";
                            break;
                        }
                    case DayOfWeek.Thursday:
                        {
                            text = "星期四";
                            break;
                        }
                    case DayOfWeek.Friday:
                        {
                            text = "星期五";
                            break;
                        }
                    case DayOfWeek.Saturday:
                        {
                            text = "星期六";
                            break;
                        }
                }
                return text;
            }
        }

        ///
		///公历日期的文字表示
		///
        public string DateString
        {
            get
            {
                // ToLongDateString formats with the current thread culture, so the text after 公历
                // varies with culture settings.
                return "公历" + this.Date.ToLongDateString();
            }
        }

        ///
		///公历是否闰年
		///
        public bool IsLeapYear
        {
            get
            {
                // This checks the Gregorian year of Date and is independent of IsChineseLeapYear,
                // which refers to the lunar leap month.
                return DateTime.IsLeapYear(this.Date.Year);
            }
        }

        ///
		///二十八宿
		///
        public string ChineseConstellation
        {
            get
            {
                // Whole days from the reference day, which has index 0.
                TimeSpan timeSpan = this.Date - ChineseConstellationReferDay.Date;
                // Date is at midnight and the reference is cut to its date, so the span is whole
                // days; days before the reference give negative offsets.
                int offset = timeSpan.Days;
                // C#'s % keeps the dividend's sign, so a negative offset gives -27..0, and adding
                // 28 brings it into 0..27. Example: 30 days before the reference gives -30 % 28 =
                // -2, which is index 26 (翼火蛇); -28 gives 0 and takes the first branch.
                int modStarDay = offset % 28;
                if (modStarDay >= 0)
                {
                    return ChineseConstellationName[modStarDay];
                }
                return ChineseConstellationName[28 + modStarDay];
            }
        }

        ///
		///时辰的干支表示
		///
        public string ChineseHour
        {
            get
            {
                // The hour and minute come from _datetime, while GetChineseHour takes the day's
                // stem from Date.
                return GetChineseHour(this._datetime);
            }
        }

        ///
		///农历月是否闰月
		///
        public bool IsChineseLeapMonth
        {
            get => this._cIsLeapMonth;
        }

        ///
		///农历年是否有闰月
		///
        public bool IsChineseLeapYear
        {
            get => this._cIsLeapYear;
        }

        ///
		///农历日
		///
        public int ChineseDay
        {
            get => this._cDay;
        }

        ///
		///农历日的文字表示
		///
        public string ChineseDayString
        {
            get
            {
                // Day 0 gives an empty string. Days 10, 20 and 30 are spelled out because the
                // general rule would give 十日, 廿日 and 卅日. Other days pick 初, 十 or 廿 from the tens
                // digit and the numeral from the units digit: 3 gives 初三, 15 gives 十五 and 21 gives
                // 廿一.
                switch (this.ChineseDay)
                {
                    case 0:
                        return "";
                    case 10:
                        return "初十";
                    case 20:
                        return "二十";
                    case 30:
                        return "三十";
                    default:
                        return DayStr2[this.ChineseDay / 10].ToString() + DayStr1[this.ChineseDay % 10].ToString();
                }
            }
        }

        ///
		///农历月
		///
        public int ChineseMonth
        {
            get => this._cMonth;
        }

        ///
		///农历月的文字表示
		///
        public string ChineseMonthString
        {
            get
            {
                // MonthString[0] is a placeholder entry; the constructors produce months 1 to 12,
                // which index the named months, with 11 and 12 giving 冬月 and 腊月.
                return MonthString[this.ChineseMonth];
            }
        }

        ///
		///农历年
		///
        public int ChineseYear
        {
            get => this._cYear;
        }

        ///
		///农历年的文字表示
		///
        public string ChineseYearString
        {
            get
            {
                string text = "";
                // Exactly four characters are read, which suits the four-digit years in range.
                // Each digit is spelled on its own, so digits 1, 9, 0, 0 become 一九零零年.
                string year = this.ChineseYear.ToString();
                for (int i = 0; i < 4; i++)
                {
                    text = text + ConvertNumChar(year[i]);
                }
                return text + "年";
            }
        }

        ///
		///农历完整表示
		///
        public string ChineseDateString
        {
            get
            {
                // A leap month gets 闰 in front of the same month name its regular month uses.
                if (!this.IsChineseLeapMonth)
                {
                    return "农历" + this.ChineseYearString + this.ChineseMonthString + this.ChineseDayString;
                }
                return "农历" + this.ChineseYearString + "闰" + this.ChineseMonthString + this.ChineseDayString;
            }
        }

        ///
		///当天的节气名,如果传回为空值表示不是节气日
		///
        public string ChineseTwentyFourDay
        {
            get
            {
                // Each term's moment is the base time plus 525948.76 minutes for every year since
                // 1900, plus that term's SolarTermInfo value in minutes. Only DayOfYear is
                // compared, not the year, and the first of the 24 terms that lands on Date's
                // ordinal day is returned.
                DateTime baseDateAndTime = new DateTime(1900, 1, 6, 2, 5, 0);
                string text = "";
                int year = this.Date.Year;
                for (int i = 1; i <= 24; i++)
                {
                    double num = 525948.76 * (year - 1900) + SolarTermInfo[i - 1];
                    DateTime newDate = baseDateAndTime.AddMinutes(num);
                    if (newDate.DayOfYear == this.Date.DayOfYear)
                    {
                        text = SolarTerm[i - 1];
                        break;
                    }
                }
                return text;
            }
        }

        ///
		///传回当年上一个节气的文字表示,如果传回为空值表示没有
		///
        public string ChineseTwentyFourPrevDay
        {
            get
            {
                DateTime baseDateAndTime = new DateTime(1900, 1, 6, 2, 5, 0);
                string text = "";
                int year = this.Date.Year;
                // Scanning backwards makes the latest term before today's day of year win. On or
                // before the day of the year's first term nothing qualifies and the result is
                // empty, because only terms of Date's Gregorian year are computed. A term that
                // falls on today is skipped by the strict comparison.
                for (int i = 24; i >= 1; i--)
                {
                    double num = 525948.76 * (year - 1900) + SolarTermInfo[i - 1];
                    DateTime newDate = baseDateAndTime.AddMinutes(num);
                    if (newDate.DayOfYear < this.Date.DayOfYear)
                    {
                        text = string.Format("{0}{1}", SolarTerm[i - 1], newDate.ToString("MM月dd日 HH时mm分"));
                        break;
                    }
                }
                return text;
            }
        }

        ///
		///传回当年下一个节气的文字表示,如果传回为空值表示没有
		///
        public string ChineseTwentyFourNextDay
        {
            get
            {
                DateTime baseDateAndTime = new DateTime(1900, 1, 6, 2, 5, 0);
                string text = "";
                int year = this.Date.Year;
                // The first term whose day of year is after today's wins. After the year's last
                // term the result is empty, since terms of the following year are not computed. A
                // term falling on today is skipped here as well.
                for (int i = 1; i <= 24; i++)
                {
                    double num = 525948.76 * (year - 1900) + SolarTermInfo[i - 1];
                    DateTime newDate = baseDateAndTime.AddMinutes(num);
                    if (newDate.DayOfYear > this.Date.DayOfYear)
                    {
                        text = string.Format("{0}{1}", SolarTerm[i - 1], newDate.ToString("MM月dd日 HH时mm分"));
                        break;
                    }
                }
                return text;
            }
        }

        ///
		///星座
		///
        public string Constellation
        {
            get
            {
                int index;
                int month = this.Date.Month;
                int day = this.Date.Day;
                // Month and day are packed as month*100 + day, so month 3 day 21 becomes 321. The
                // 摩羯座 range crosses the year end, which is why its test uses || rather than &&.
                int monthDay = month * 100 + day;
                if (monthDay >= 321 && monthDay <= 419)
                {
                    index = 0;
                }
                else if (monthDay >= 420 && monthDay <= 520)
                {
                    index = 1;
                }
                else if (monthDay >= 521 && monthDay <= 620)
                {
                    index = 2;
                }
                else if (monthDay >= 621 && monthDay <= 722)
                {
                    index = 3;
                }
                else if (monthDay >= 723 && monthDay <= 822)
                {
                    index = 4;
                }
                else if (monthDay >= 823 && monthDay <= 922)
                {
                    index = 5;
                }
                else if (monthDay >= 923 && monthDay <= 1022)
                {
                    index = 6;
                }
                else if (monthDay >= 1023 && monthDay <= 1121)
                {
                    index = 7;
                }
                else if (monthDay >= 1122 && monthDay <= 1221)
                {
                    index = 8;
                }
                else if (monthDay >= 1222 || monthDay <= 119)
                {
                    index = 9;
                }
                else if (monthDay >= 120 && monthDay <= 218)
                {
                    index = 10;
                }
                else if (monthDay >= 219 && monthDay <= 320)
                {
                    index = 11;
                }
                else
                {
                    index = 0;
                }
                return ConstellationName[index];
            }
        }

        ///
		///生肖序号
		///
        public int Animal
        {
            get
            {
                // The animal follows the Gregorian Date.Year, not ChineseYear, so it changes on 1
                // January rather than at the lunar new year. offset % 12 + 1 gives 1..12 and
                // matches the AnimalStr index offset % 12 used by AnimalString; dates never come
                // before 1900, so offset is non-negative.
                int offset = this.Date.Year - 1900;
                return offset % 12 + 1;
            }
        }

        ///
		///生肖
		///
        public string AnimalString
        {
            get
            {
                int offset = this.Date.Year - 1900;
                return AnimalStr[offset % 12].ToString();
            }
        }

        ///
		///年的干支表示
		///
        public string GanZhiYearString
        {
            get
            {
                // Uses ChineseYear, with index 0 giving 甲子; stems repeat every 10 and branches
                // every 12. Example: index 40 gives GanStr[0] 甲 and ZhiStr[4] 辰, so 甲辰年.
                int index = (this.ChineseYear - 1864) % 60;
                return GanStr[index % 10].ToString() + ZhiStr[index % 12].ToString() + "年";
            }
        }

        ///
		///月的干支表示
		///
        public string GanZhiMonthString
        {
            get
            {
                int zhiIndex;
                // Month 1 gives zhiIndex 3, which is ZhiStr[2] 寅, and month 10 gives 12, which is
                // 亥. Months 11 and 12 wrap to 1 and 2 (子 and 丑). The leap flag is not checked, so
                // a leap month gets the same stem and branch as its regular month.
                if (this.ChineseMonth > 10)
                {
                    zhiIndex = this.ChineseMonth - 10;
                }
                else
                {
                    zhiIndex = this.ChineseMonth + 2;
                }
                string zhi = ZhiStr[zhiIndex - 1].ToString();
                int ganIndex = 1;
                int yearIndex = (this.ChineseYear - 1864) % 60;
                // ganIndex is the 1-based stem of month 1, chosen from the year's stem (yearIndex
                // % 10); each later month moves one stem forward. Example: a year stem of 0 gives
                // ganIndex 3, so month 1 takes GanStr[(3+1-2)%10] = 丙, which makes 丙寅月.
                switch (yearIndex % 10)
                {
                    case 0:
                    case 5:
                        ganIndex = 3;
                        break;
                    case 1:
                    case 6:
                        ganIndex = 5;
                        break;
                    case 2:
                    case 7:
                        ganIndex = 7;
                        break;
                    case 3:
                    case 8:
                        ganIndex = 9;
                        break;
                    case 4:
                    case 9:
                        ganIndex = 1;
                        break;
                }
                string gan = GanStr[(ganIndex + this.ChineseMonth - 2) % 10].ToString();
                return gan + zhi + "月";
            }
        }

        ///
		///日的干支表示
		///
        public string GanZhiDayString
        {
            get
            {
                // GanZhiStartDay is index 0 (甲子), and Date is never earlier than MinDay, which
                // falls after it, so the span is non-negative. Example: 12 days after the start
                // gives GanStr[2] 丙 and ZhiStr[0] 子, so 丙子日.
                TimeSpan timeSpan = this.Date - GanZhiStartDay;
                int index = timeSpan.Days % 60;
                return GanStr[index % 10].ToString() + ZhiStr[index % 12].ToString() + "日";
            }
        }

        ///
		///干支完整串
		///
        public string GanZhiDateString
        {
            get
            {
                return this.GanZhiYearString + this.GanZhiMonthString + this.GanZhiDayString;
            }
        }
        #endregion

        #region public 方法

        ///
		///传回当天的下一天
		///
        public ChineseCalendar NextDay()
        {
            // The new instance is built from Date at midnight, so its _datetime has no time of
            // day; the constructor throws ChineseCalendarException beyond MaxDay.
            DateTime nextDay = this.Date.AddDays(1.0);
            return new ChineseCalendar(nextDay);
        }

        ///
		///传回当天的上一天
		///
        public ChineseCalendar PervDay()
        {
            // Built from Date at midnight just like NextDay; the constructor throws
            // ChineseCalendarException for a day before MinDay.
            DateTime prevDay = this.Date.AddDays(-1.0);
            return new ChineseCalendar(prevDay);
        }
        #endregion

        /// <summary>
        /// An entry that DateHoliday matches on Month and Day; the constructor takes month, day,
        /// recess and name in that order.
        /// </summary>
        private struct SolarHolidayInfo
        {
            public int Month;
            public int Day;
            public int Recess;
            public string HolidayName;

            public SolarHolidayInfo(int month, int day, int recess, string name)
            {
                this.Month = month;
                this.Day = day;
                this.Recess = recess;
                this.HolidayName = name;
            }
        }

        /// <summary>
        /// An entry that ChineseCalendarHoliday matches against ChineseMonth and ChineseDay, for
        /// non-leap months only.
        /// </summary>
        private struct LunarHolidayInfo
        {
            public int Month;
            public int Day;
            public int Recess;
            public string HolidayName;

            public LunarHolidayInfo(int month, int day, int recess, string name)
            {
                this.Month = month;
                this.Day = day;
                this.Recess = recess;
                this.HolidayName = name;
            }
        }

        /// <summary>
        /// A value holder whose constructor stores its four arguments in declaration order.
        /// </summary>
        private struct WeekHolidayInfo
        {
            public int Month;
            public int WeekAtMonth;
            public int WeekDay;
            public string HolidayName;

            public WeekHolidayInfo(int month, int weekAtMonth, int weekDay, string name)
            {
                this.Month = month;
                this.WeekAtMonth = weekAtMonth;
                this.WeekDay = weekDay;
                this.HolidayName = name;
            }
        }
    }
}
