/*
 * Keeps a process-wide clock as whole seconds counted from 1970-01-01 shifted by a zone offset,
 * and wraps one such second count in a value type that turns it into calendar fields, day and week
 * boundaries and ISO week codes. Init records a base second value and a tick reading taken from
 * IRealTime, or from Environment.TickCount64 when none is given. GetCurTimeSec, GetCurTimeMilliSec
 * and GetSec then add the milliseconds elapsed since that reading. Every instance shares the
 * static fields, so Init has to run first: before it, m_oStartDataTime is DateTime's default and
 * the tick base is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBBENOR
{

    /// <summary>
    /// Holds one instant as m_dwTimeSec, the seconds since m_oStartDataTime. The default value 0
    /// maps back to m_oStartDataTime itself, for example 1970-01-01 08:00 with the default offset
    /// of 28800.
    /// </summary>
    public struct CSecTime
    {
        //--------------fields-------------
        public static int m_nUtcOffsetSecond = 8 * 3600;
        /// <summary>
        /// Init only passes this on to RealTime.OnTimeSpeedChange; none of the elapsed-time
        /// arithmetic below multiplies by it.
        /// </summary>
        public static double m_dSpeed = 1.0f;

        /// <summary>
        /// Epoch plus m_nUtcOffsetSecond, built by Init. Conversions add seconds to it or subtract
        /// it, so a UTC epoch second count comes out as the wall-clock time in that zone.
        /// </summary>
        public static DateTime m_oStartDataTime;

        //Environment.tickCount的开始单位
        static ulong m_qwStartTickCount;

        /// <summary>
        /// Optional tick source read as milliseconds, as the divisions by 1000 below assume; when
        /// it is null, every reading falls back to Environment.TickCount64.
        /// </summary>
        public static IRealTime RealTime;

        //second 秒
        private uint m_dwTimeSec;

        //记录本进程工作开始时刻的time
        public static uint m_dwStartTime;

        /// <summary>
        /// Base second value set by the longer Init overload; the single-argument Init leaves it
        /// unchanged.
        /// </summary>
        public static uint StartTime
        {
            get { return m_dwStartTime; }
        }

        //--------------static method

        //dwSecTime时间记录从1970年1月1日经过的秒数
        public static DateTime ToDateTime(uint dwSecTime)
        {
            // Goes through a temporary instance so the static form uses the same offset as the
            // instance ToDateTime.
            CSecTime oTemp = new CSecTime();
            oTemp.SetTime(dwSecTime);
            return oTemp.ToDateTime();
        }

        /*-------------
        Init 标准函数
        
        需要在进程启动时调用一次
        //--------------*/
        public static void Init(IRealTime oRealTime)
        {
            // This form keeps m_nUtcOffsetSecond, m_dwStartTime and m_dSpeed as they are and only
            // rebuilds the epoch and re-bases the tick reading, so current time counts again from
            // the existing m_dwStartTime.
            RealTime = oRealTime;

            m_oStartDataTime = new DateTime(1970, 1, 1);
            m_oStartDataTime = m_oStartDataTime.AddSeconds(m_nUtcOffsetSecond);

            // The tick reading taken here is the zero point for every later elapsed-time
            // calculation, so it must come from the same source that later readings use.
            if (RealTime != null)
            {
                m_qwStartTickCount = RealTime.GetRealTime();
            }
            else
            {
                m_qwStartTickCount = (ulong)System.Environment.TickCount64;
            }
        }

        public static void Init(IRealTime oRealTime, uint dwStartTime, int nZoneSeconds, double dSpeed = 0.0f)
        {
            RealTime = oRealTime;

            // Sets the shared offset before m_oStartDataTime is rebuilt from it; for example,
            // nZoneSeconds 3600 gives an epoch of 1970-01-01 01:00.
            m_nUtcOffsetSecond = nZoneSeconds;
            m_oStartDataTime = new DateTime(1970, 1, 1);
            m_oStartDataTime = m_oStartDataTime.AddSeconds(m_nUtcOffsetSecond);

            m_dwStartTime = dwStartTime;

            // Speed changes only for a positive value that differs from the current one, so the
            // default 0 keeps it; RealTime is told only when it actually changes.
            if (dSpeed > 0.0f && dSpeed != m_dSpeed)
            {
                m_dSpeed = dSpeed;

                if (RealTime != null)
                {
                    RealTime.OnTimeSpeedChange(dSpeed);
                }
            }

            //记录开始时刻相对TickCount的值
            if (RealTime != null)
            {
                m_qwStartTickCount = RealTime.GetRealTime();
            }
            else
            {
                m_qwStartTickCount = (ulong)System.Environment.TickCount64;
            }
        }

        public static CSecTime GetCurTime()
        {
            // Built from GetCurTimeSec, so the result carries whole seconds only.
            CSecTime oCurTime = new CSecTime();
            oCurTime.SetTime(GetCurTimeSec());

            return oCurTime;
        }

        public static uint GetCurTimeSec()
        {
            uint dwUsedTimeSecond = 0;
            ulong qwRealTime = 0;
            if (RealTime != null)
            {
                qwRealTime = RealTime.GetRealTime();
            }
            else
            {
                qwRealTime = (ulong)System.Environment.TickCount64;
            }
            // A reading at or before the base counts as zero elapsed instead of wrapping the
            // unsigned subtraction.
            if (qwRealTime > m_qwStartTickCount)
            {
                // Integer division drops the fraction: 12,999 ms since Init adds 12 seconds, so
                // with m_dwStartTime 1000 the result is 1012.
                dwUsedTimeSecond = (uint)((qwRealTime - m_qwStartTickCount) / 1000);
            }

            return m_dwStartTime + dwUsedTimeSecond;
        }
 
        public static ulong GetCurTimeMilliSec()
        {
            ulong qwUsedTimeMilliSec = 0;
            ulong qwRealTime = 0;
            if (RealTime != null)
            {
                qwRealTime = RealTime.GetRealTime();
            }
            else
            {
                qwRealTime = (ulong)System.Environment.TickCount64;
            }
            if (qwRealTime > m_qwStartTickCount)
            {
                qwUsedTimeMilliSec = qwRealTime - m_qwStartTickCount;
            }

            // The base is widened to ulong before multiplying by 1000, because any uint above
            // 4,294,967 would overflow 32 bits; for example, base 1000 with 12,999 ms elapsed
            // gives 1,012,999.
            return (ulong)m_dwStartTime * 1000 + qwUsedTimeMilliSec;
        }

        /// <summary>
        /// Same calculation as GetCurTimeSec.
        /// </summary>
        public static uint GetSec()
        {
            uint dwUsedTimeSecond = 0;
            ulong qwRealTime = 0;

            if (RealTime != null)
            {
                qwRealTime = RealTime.GetRealTime();
            }
            else
            {
                qwRealTime = (ulong)System.Environment.TickCount64;
            }

            if (qwRealTime > m_qwStartTickCount)
            {
                dwUsedTimeSecond = (uint)((qwRealTime - m_qwStartTickCount) / 1000);
            }

            return m_dwStartTime + dwUsedTimeSecond;
        }


        //--------------public methods-------------

        public CSecTime(uint time)
        {
            // Assigning the field first satisfies the struct constructor's definite-assignment
            // rule before SetTime is called on this.
            m_dwTimeSec = 0;
            SetTime(time);
        }

        /*-----------------------------
        ToDateTime 标准函数
        //------------------------------*/
        public DateTime ToDateTime()
        {
            // With offset 28800, a stored 86400 gives 1970-01-02 08:00.
            return m_oStartDataTime.AddSeconds(m_dwTimeSec);
        }

        /*-----------------
        getXXX 标准函数
        计算自己记录的时间距1900年1月1日的年
        等数值
        //-----------------*/
        //获取从1900年开始经过的整年数
        public uint GetAbsoluteYearFrom1900()
        {
            // Each getter rebuilds the same local DateTime from m_oStartDataTime plus the stored
            // seconds; here 2006 returns 106.
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            dt = dt.AddSeconds(m_dwTimeSec);

            return (uint)(dt.Year - 1900);
        }

        //获取本年度的月份
        public uint GetAbsoluteMonth()
        {
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            dt = dt.AddSeconds(m_dwTimeSec);

            //wMonthAfterYear 域当前年的月份，取整数 0-11。
            return (uint)(dt.Month - 1);
        }

        //获取本月第几天
        public uint GetAbsoluteDayOfMonth()
        {
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            dt = dt.AddSeconds(m_dwTimeSec);

            //wDayAfterMonth 域当月的天数，取整数 1-31。
            return (uint)(dt.Day);
        }

        //获取本周第几天 星期0(日) 到星期六(6)
        public uint GetAbsoluteDayOfWeek()
        {
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            dt = dt.AddSeconds(m_dwTimeSec);

            return (uint)(dt.DayOfWeek);
        }

        //获取本年度的第几天
        public uint GetAbsoluteDayOfYear()
        {
            // DayOfYear is 1-based, so 1 February returns 31.
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            dt = dt.AddSeconds(m_dwTimeSec);

            //wDayAfterYear 年度中的天数，取整数 0-365。
            return (uint)(dt.DayOfYear - 1);
        }

        //获取天里的第几个小时
        public uint GetAbsoluteHoursAfterDay()
        {
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            dt = dt.AddSeconds(m_dwTimeSec);

            //wHourAfterDay 当天的小时数，取整数 0-23。
            return (uint)(dt.Hour);
        }

        //获取小时里的第几分钟
        public uint GetAbsoluteMinutesAfterHour()
        {
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            dt = dt.AddSeconds(m_dwTimeSec);

            //wMinuteAfterHour 当前小时中的分钟数，取整数 0-59。
            return (uint)(dt.Minute);
        }

        //获取分钟内第几秒
        public uint GetAbsoluteSecondsAfterMinute()
        {
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            dt = dt.AddSeconds(m_dwTimeSec);

            //wSecondAfterMinute 当前分钟的秒数，取整数 0-59。
            return (uint)dt.Second;
        }

        //与GetCurTime/SetTime,ToDateTime不同
        //本函数返回一个以一个任意时间为起点记录了多少秒的整数
        public uint GetTimeSec()
        {
            return m_dwTimeSec;
        }

        //获得时间模天，返回当天0点0分0秒的时间
        public uint GetTimeModDay()
        {
            // Rebuilds the local date at 00:00:00 and converts it back through SetTime, so the
            // result stays in the same second scale. With offset 28800, 86400 (1970-01-02 08:00)
            // gives 57600 (1970-01-02 00:00).
            CSecTime dt = new CSecTime();
            dt.SetTime((int)(this.GetAbsoluteYearFrom1900() + 1900),
                (int)(this.GetAbsoluteMonth() + 1),
                (int)(this.GetAbsoluteDayOfMonth()),
                0,
                0,
                0);
            return dt.GetTimeSec();
        }

        public uint GetTimeModDay5AM()
        {
            DateTime dt = new DateTime(m_oStartDataTime.Ticks);
            // Shifting back five hours before taking the date makes times before 05:00 count as
            // the previous day. The return value is that day's midnight, not 05:00; for example,
            // 03:00 on the 2nd gives 00:00 on the 1st.
            dt = dt.AddSeconds(m_dwTimeSec - 5 * 3600);

            int wYear = dt.Year;
            int wMon = dt.Month;
            int wDay = dt.Day;

            CSecTime oTime = new CSecTime();
            oTime.SetTime(wYear, wMon, wDay, 0, 0, 0);
            return oTime.GetTimeSec();
        }

        public uint GetTimeModDay2()
        {
            // Finds local midnight with modulo arithmetic instead of DateTime; the loops bring the
            // offset into 0..86400.
            int nMod = m_nUtcOffsetSecond;
            while (nMod < 0)
            {
                nMod += 24 * 60 * 60;
            }
            while (nMod > 24 * 60 * 60)
            {
                nMod -= 24 * 60 * 60;
            }

            uint dwVal = m_dwTimeSec % (24 * 60 * 60);
            // dwVal is the second within the UTC day. If local midnight falls inside this UTC day
            // it lies 86400 - nMod seconds in; otherwise it lies nMod seconds before the UTC day's
            // start. For example, with offset 28800 and 232800: dwVal 60000 ≥ 57600, so the result
            // is 172800 + 57600 = 230400, and 230400 + 28800 is a whole number of days.
            if (dwVal >= (24 * 60 * 60) - nMod)
            {
                return m_dwTimeSec - dwVal + (uint)(24 * 60 * 60 - nMod);
            }
            return m_dwTimeSec - dwVal - (uint)nMod;
        }

        //获得时间模周，返回本周周一0点0分0秒的时间
        public uint GetTimeModWeek()
        {
            uint dwNow = GetTimeModDay();
            uint dwWeekday = GetAbsoluteDayOfWeek();
            // Sunday moves from 0 to 7 so the week runs Monday to Sunday. A Wednesday (3)
            // subtracts two days from its midnight, and a Sunday subtracts six.
            if (dwWeekday == 0)
            {
                dwWeekday = 7;
            }
            
            return dwNow - (dwWeekday - 1) * 24 * 60 * 60;
        }


        //--------------------
        //SetTime method
        //nYear指的是实际年份，例如2006年
        //nMon的范围为可以取1-12

        /*-----------------
        setXXX 标准函数
        通过绝对值设定表示的时刻
        //-----------------*/

        /*
         * nHour小时，取整数 0-23
         * nMin分钟，取整数 0-59
         * nSec秒钟，取整数 0-59
         */
        public bool SetTime(int nYear, int nMon, int nDay, int nHour = 0, int nMin = 0, int nSec = 0)
        {
            //nYear指的是实际年份，例如2006年
            //nMon的范围为可以取1-12
            DateTime dt = new DateTime(nYear, nMon, nDay, nHour, nMin, nSec);

            // The DateTime constructor above throws ArgumentOutOfRangeException for parts such as
            // month 13, and nothing here catches it, so true only means no exception occurred.
            m_dwTimeSec = (uint)((dt - m_oStartDataTime).TotalSeconds);

            return true;
        }

        public bool SetTime(DateTime dateTime)
        {
            // Keeps whole seconds only and drops milliseconds and Kind; the fields are read as
            // wall-clock values for the configured offset.
            return SetTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        /// <summary>
        /// Stores the raw count with no range check, the same as SetTimeByUINT.
        /// </summary>
        public void SetTime(uint dwTimeSec)
        {
            m_dwTimeSec = dwTimeSec;
        }

        public void SetTimeByUINT(uint dwTimeSec)
        {
            m_dwTimeSec = dwTimeSec;
        }

        /*
         *strTime 是 Year:Mon:Day 或 Year:Mon:Day:Hour 或 Year:Mno:Day:Hour:Minute 或 Year:Mno:Day:Hour:Minute:Seconds都可以 其中满足 Year:Mon:Day    
         * 支持'/'和':'两种间隔符
         */
        public bool SetTime(string strTime)
        {
            //nYear指的是实际年份，例如2006年
            //nMon的范围为可以取1-12
            List<string> v = new List<string>();

            // ':' is checked first, so it is the separator whenever present. A string with neither
            // separator leaves v empty and fails the count check.
            if (strTime.Contains(':'))
            {
                StringUtility.ToArray(strTime, ':', v);
            }
            else if (strTime.Contains('/'))
            {
                StringUtility.ToArray(strTime, '/', v);
            }

            // Year, month and day are required. Missing hour, minute and second stay 0, so
            // "2006:5:1:8" means 08:00:00, and any parts after the sixth are ignored.
            if (v.Count < 3)
            {
                return false;
            }

            int nYear = 0;
            int nMon = 0;
            int nDay = 0;
            int nHour = 0;
            int nMin = 0;
            int nSec = 0;

            try
            {
                // Any field that fails int.Parse returns false before SetTime runs, leaving the
                // stored time unchanged.
                nYear = int.Parse(v[0]);
            }
            catch (System.Exception)
            {
                return false;
            }

            try
            {
                nMon = int.Parse(v[1]);
            }
            catch (System.Exception)
            {
                return false;
            }

            try
            {
                nDay = int.Parse(v[2]);
            }
            catch (System.Exception)
            {
                return false;
            }

            if (v.Count > 3)
            {
                try
                {
                    nHour = int.Parse(v[3]);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            if (v.Count > 4)
            {
                try
                {
                    nMin = int.Parse(v[4]);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            if (v.Count > 5)
            {
                try
                {
                    nSec = int.Parse(v[5]);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }

            // A date that parses but is invalid, such as 2006/2/30, reaches the DateTime
            // constructor and throws instead of returning false.
            return SetTime(nYear, nMon, nDay, nHour, nMin, nSec);
        }

        public uint GetAbsoluteWeekOfYear()
        {
            return GetAbsoluteWeekOfYear(this.ToDateTime());
        }

        public uint GetISOWeekDate()
        {
            // Encodes the date as year*1000 + week*10 + weekday, with Monday 1 through Sunday 7;
            // for example, 2024-12-30 becomes 2025011.
            DateTime date = this.ToDateTime();
            int dayOfWeek = (int)date.DayOfWeek;
            if (dayOfWeek == 0) dayOfWeek = 7;

            uint week = GetAbsoluteWeekOfYear(date);
            if (week == 0)
            {
                // Week 0 belongs to the last week of the previous year, so the date moves to 31
                // December of that year and the week is recomputed. dayOfWeek was taken before the
                // move and stays that of the original date.
                date = date.AddYears(-1);
                date = date.AddMonths(12 - date.Month);
                date = date.AddDays(31 - date.Day);
                week = GetAbsoluteWeekOfYear(date);
            }
            else if (week == 53)
            {
                // Week 53 stands only if 1 January of the next year is not in week 1. 2024-12-30
                // gives (365 - 1 + 10) / 7 = 53, but 2025-01-01, a Wednesday, gives week 1, so the
                // result is 2025 week 1.
                date = date.AddYears(1);
                date = date.AddMonths(1 - date.Month);
                date = date.AddDays(1 - date.Day);
                uint week2 = GetAbsoluteWeekOfYear(date);
                if (week2 == 1) 
                {
                    week = 1;
                }
                else
                {
                    // Steps back to the original year so the encoded year matches week 53.
                    date = date.AddYears(-1);
                }
            }
            return (uint) (date.Year * 1000 + week * 10 + dayOfWeek);
        }

        public uint  FromISOWeekDate(uint weekDate)
        {
            // Values above int.MaxValue turn negative in the cast and, like 0, return 0.
            int week = (int)weekDate;
            if (week <= 0)
            {
                return 0;
            }
            // 获取年度
            int year = week / 1000;
            // 获取周
            int weekOfYear = (week / 10) % 100;
            // 获取星期
            int weekday = week % 10;

            // 获取第一周的星期一的ISO周日期
            DateTime date = new DateTime(year, 1, 4);
            // 4 January always lies in ISO week 1, so the 1-based day of year is week*7 + weekday
            // minus (that day's weekday + 3).
            int firstWeekday = (int)date.DayOfWeek;
            // 调整为标准值
            if (firstWeekday == 0) firstWeekday = 7;
            // 调整为再加上3天
            firstWeekday = firstWeekday + 3;

            // 获取在年里的天数
            int dayOfYear = weekOfYear * 7 + weekday - firstWeekday;
            // Results outside the year move to the neighbouring year. For 2025011, 4 January 2025
            // is a Saturday (6), so 7 + 1 - 9 = -1, which becomes day 365 of 2024, that is 30
            // December 2024.
            if (dayOfYear < 1)
            {
                // 年度开始
                year--;
                dayOfYear += DaysInYear(year);
            }
            else if (dayOfYear > DaysInYear(year))
            {
                // 年度结束
                dayOfYear -= DaysInYear(year);
                year++;
            }

            // FromDayOfYear expects a 0-based day, and it also overwrites this instance's stored
            // time.
            return this.FromDayOfYear(year, dayOfYear - 1);
        }

        public uint FromDayOfYear(int year, int dayOfYear)
        {
            int leap = IsLeapYear(year) ? 1 : 0;
            int day = dayOfYear;
            int m = 0;
            // Subtracts month lengths from the 0-based day until it fits. For 2024 and day 59: 59
            // - 31 = 28, which is below February's 29, so m is 1 and the date is 29 February.
            for (; (m < 12) && (day >= CSecTime.daysInMonth[leap,m]); day -= CSecTime.daysInMonth[leap , m], m++);

            // A day past the year's end leaves m at 12 and returns 0 without touching the stored
            // time.
            if (m == 12)
            {
                // 不正确的日期
                return 0;
            }
            this.SetTime(year, m + 1, day + 1, 0, 0, 0);
            return this.m_dwTimeSec;
        }

        public static uint GetAbsoluteWeekOfYear(DateTime date)
        {
            int dayOfWeek = (int)date.DayOfWeek;
            // Sunday becomes 7 for ISO numbering. The result is 0 for days in the previous year's
            // last week, as for 2021-01-01, a Friday: (1 - 5 + 10) / 7 = 0. It can be 53 near the
            // year's end.
            if (dayOfWeek == 0) dayOfWeek = 7;
            //day_of_year + 10 - first_weekday
            return (uint)(date.DayOfYear - dayOfWeek + 10) / 7;
        }
        public static DateTime GetDateTimeByTimeSec(uint timeSec)
        {
            CSecTime time = new CSecTime(timeSec);
            return time.ToDateTime();
        }

        public static bool IsLeapYear(int year)
        {
            // Gregorian rule: 1900 is not a leap year, 2000 is.
            if (year % 4 == 0 && year % 100 != 0)
            {
                return true;
            }
            if (year % 400 == 0)
            {
                return true;
            }
            return false;
        }

        public static int DaysInYear(int year)
        {
            return IsLeapYear(year) ? 366 : 365;
        }

        /// <summary>
        /// Row 0 holds common years and row 1 leap years, indexed by IsLeapYear as 0 or 1.
        /// </summary>
        public static readonly int[ , ] daysInMonth =    {{31,28,31,30,31,30,31,31,30,31,30,31},
                                                            {31,29,31,30,31,30,31,31,30,31,30,31}};

        //operator相关的方法
        public static uint operator -(CSecTime lhs, CSecTime rhs)
        {
            // Clamps to 0 when lhs is earlier, because the unsigned subtraction would otherwise
            // wrap to a huge value.
            if (lhs < rhs)
            {
                return 0;
            }
            return lhs.m_dwTimeSec - rhs.m_dwTimeSec;
        }
        /// <summary>
        /// Comparisons look only at the stored seconds.
        /// </summary>
        public static bool operator <(CSecTime lhs, CSecTime rhs)
        {
            return (lhs.m_dwTimeSec < rhs.m_dwTimeSec);
        }
        public static bool operator >(CSecTime lhs, CSecTime rhs)
        {
            return (lhs.m_dwTimeSec > rhs.m_dwTimeSec);
        }
        public static bool operator <=( CSecTime lhs, CSecTime rhs )
        {
            return ( lhs.m_dwTimeSec <= rhs.m_dwTimeSec ) ;
        }
        public static bool operator >=( CSecTime lhs, CSecTime rhs )
        {
            return ( lhs.m_dwTimeSec >= rhs.m_dwTimeSec ) ;
        }

        //-------------operator提供函数方式------------
        public static bool IsBiggerOrEqual(CSecTime lhs, CSecTime rhs)
        {
            return (lhs >= rhs);
        }

        public static bool IsLessOrEqual(CSecTime lhs, CSecTime rhs)
        {
            return (lhs <= rhs);
        }

        public static bool IsBigger(CSecTime lhs, CSecTime rhs)
        {
            return (lhs > rhs);
        }

        public static bool IsLess(CSecTime lhs, CSecTime rhs)
        {
            return (lhs < rhs);
        }

        public static bool IsDuringTime(string startTimeStr, string endTimeStr)
        {
            CSecTime curTime = new CSecTime();
            CSecTime startTime = new CSecTime();
            CSecTime endTime = new CSecTime();

            // Both bounds are inclusive. SetTime results are ignored, so an unparseable string
            // leaves that bound at 0: a bad start always passes, and a bad end fails unless the
            // current time is also 0.
            endTime.SetTime(endTimeStr);
            startTime.SetTime(startTimeStr);

            curTime = CSecTime.GetCurTime();
            if (startTime <= curTime && curTime <= endTime)
            {
                return true;
            }

            return false;
        }
        public static bool IsBiggerTime(string timeStr)
        {
            CSecTime curTime = new CSecTime();
            CSecTime time = new CSecTime();
            // An unparseable string leaves time at 0, which makes the result true.
            time.SetTime(timeStr);
            curTime = GetCurTime();
            if (curTime >= time)
            {
                return true;
            }
            return false;
        }

        public static uint CalcDaysPassed(CSecTime end, CSecTime begin, ClockTime dayPassedClock)
        {
            CSecTime tempEnd = new CSecTime();
            // Both ends first go through dayPassedClock.GetLastClockTime with CLOCK_CLOSE_RANGE,
            // and only those results are compared.
            dayPassedClock.GetLastClockTime(end, out tempEnd, ClockTime.EClockRange.CLOCK_CLOSE_RANGE);

            CSecTime tempBegin = new CSecTime();
            dayPassedClock.GetLastClockTime(begin, out tempBegin, ClockTime.EClockRange.CLOCK_CLOSE_RANGE);
            if (tempEnd > tempBegin)
            {
                // Whole days by integer division: a gap of 176400 seconds (two days and one hour)
                // returns 2.
                return (tempEnd - tempBegin) / 24 / 3600;
            }
            // Also returns 0 when the mapped end is not after the mapped begin.
            return 0;
        }
    }
}
