/*
 * Tests for CSecTime and ClockTime: the server clock runs from a start time by the elapsed time of
 * a hand-driven real-time source and splits into calendar parts and ISO week dates, and clock
 * patterns find the next and last matching moments across short months, leap years and weekday
 * limits.
 */
using System;
using Xunit;

namespace OBBENOR.Tests
{
    // CSecTime keeps its clock in static fields, so every test that sets it lives in this class.
    public class ClockTests
    {
        /// <summary>
        /// GetRealTime returns whatever m_dwNow holds, so raising it stands for elapsed
        /// milliseconds; speed changes are ignored.
        /// </summary>
        private sealed class CManualRealTime : IRealTime
        {
            public uint m_dwNow;

            public uint GetRealTime()
            {
                return m_dwNow;
            }

            public void OnTimeSpeedChange(double dSpeed)
            {
            }
        }

        private const int ZONE_SECONDS = 8 * 3600;

        /// <summary>
        /// Resets the clock with no real-time source and start 0 under the same zone, then sets a
        /// local time with seconds at 0.
        /// </summary>
        private static CSecTime _Time(int nYear, int nMonth, int nDay, int nHour, int nMinute)
        {
            CSecTime.Init(null, 0, ZONE_SECONDS);
            CSecTime oTime = new CSecTime();
            oTime.SetTime(nYear, nMonth, nDay, nHour, nMinute, 0);
            return oTime;
        }

        [Fact]
        public void ServerTimeRunsFromItsStartAndSplitsIntoCalendarParts()
        {
            var oRealTime = new CManualRealTime { m_dwNow = 5000 };
            CSecTime.Init(oRealTime, 0, ZONE_SECONDS);
            CSecTime oStart = new CSecTime();
            Assert.True(oStart.SetTime("2024:03:15:08:30:05"));
            // Re-inits with the parsed moment as start, so GetCurTime counts from it; the 90500
            // added next gives exactly 90 more seconds, the 500 remainder dropped.
            CSecTime.Init(oRealTime, oStart.GetTimeSec(), ZONE_SECONDS);
            oRealTime.m_dwNow += 90500;

            CSecTime oNow = CSecTime.GetCurTime();
            Assert.Equal(oStart.GetTimeSec() + 90, oNow.GetTimeSec());
            Assert.Equal(new DateTime(2024, 3, 15, 8, 31, 35), oNow.ToDateTime());
            // Year counts from 1900 (124), month from 0 (2 is March), weekday from Sunday as 0 (5
            // is Friday), and day of year from 0: 31 + 29 + 15 - 1 = 74 in leap 2024.
            Assert.Equal(new uint[] { 124, 2, 15, 5, 74, 8, 31, 35 }, new[] { oNow.GetAbsoluteYearFrom1900(), oNow.GetAbsoluteMonth(), oNow.GetAbsoluteDayOfMonth(), oNow.GetAbsoluteDayOfWeek(), oNow.GetAbsoluteDayOfYear(), oNow.GetAbsoluteHoursAfterDay(), oNow.GetAbsoluteMinutesAfterHour(), oNow.GetAbsoluteSecondsAfterMinute() });
            CSecTime oDay = new CSecTime();
            Assert.True(oDay.SetTime("2024/3/15"));
            // GetTimeModDay drops the time of day, giving the same midnight that a date-only
            // string parses to.
            Assert.Equal(oNow.GetTimeModDay(), oDay.GetTimeSec());

            // 2021-01-01 is the Friday of ISO week 53 of 2020.
            CSecTime oNewYear = new CSecTime();
            oNewYear.SetTime(new DateTime(2021, 1, 1));
            // Packed as year * 1000 + week * 10 + weekday: 2020, week 53, Friday 5 gives 2020535.
            Assert.Equal(2020535u, oNewYear.GetISOWeekDate());
            Assert.Equal(oNewYear.GetTimeSec(), new CSecTime().FromISOWeekDate(2020535));
        }

        [Fact]
        public void ClockPatternFindsTheNextAndLastMoments()
        {
            ClockTime oClock;
            // W is the weekday (1 is Monday), H the hour, m the minute; fields the pattern leaves
            // out read -1.
            Assert.True(ClockTime.Parse("W1H8m30", out oClock));
            Assert.Equal(new[] { 1, 8, 30, -1, -1, -1, -1 }, new[] { oClock.DayOfWeek, oClock.Hour, oClock.Minute, oClock.Day, oClock.Month, oClock.DayOfYear, oClock.Year });

            CSecTime oWednesday = _Time(2024, 3, 13, 12, 0);
            CSecTime oFound;
            Assert.True(oClock.GetNextClockTime(oWednesday, out oFound, ClockTime.EClockRange.CLOCK_CLOSE_RANGE));
            Assert.Equal(new DateTime(2024, 3, 18, 8, 30, 0), oFound.ToDateTime());
            Assert.True(oClock.GetLastClockTime(oWednesday, out oFound, ClockTime.EClockRange.CLOCK_CLOSE_RANGE));
            Assert.Equal(new DateTime(2024, 3, 11, 8, 30, 0), oFound.ToDateTime());
        }

        /// <summary>
        /// M2 alone matches any February day, so looking back from March 31 lands on the 29th; D31
        /// skips 30-day months; Feb 29 jumps to leap years 2028 or 2024; weekday limits can push
        /// into another year; nHour 7 puts the start before 08:00, ruling out its own day.
        /// </summary>
        [Theory]
        [InlineData("M2H8m0", false, 2024, 3, 31, "2024-02-29")]
        [InlineData("D31H8m0", false, 2024, 5, 15, "2024-03-31")]
        [InlineData("D31H8m0", true, 2024, 4, 15, "2024-05-31")]
        [InlineData("M2D29H8m0", true, 2025, 3, 1, "2028-02-29")]
        [InlineData("M2D29H8m0", false, 2026, 3, 1, "2024-02-29")]
        [InlineData("M2W1H8m0", false, 2024, 2, 4, "2023-02-27")]
        [InlineData("M2H8m0", true, 2024, 3, 15, "2025-02-01")]
        [InlineData("M2H8m0", false, 2024, 3, 15, "2024-02-29")]
        [InlineData("M2H8m0", false, 2024, 2, 10, "2024-02-09", 7)]
        [InlineData("M2H8m0", false, 2024, 2, 1, "2023-02-28", 7)]
        [InlineData("M2H8m0", true, 2024, 2, 10, "2024-02-11")]
        [InlineData("M1H8m0", true, 2024, 1, 31, "2025-01-01")]
        [InlineData("M2W4H8m0", false, 2025, 2, 1, "2024-02-29")]
        public void ClockPatternSearchPassesOverImpossibleDatesToTheRightMoment(string strPattern, bool bNext, int nYear, int nMonth, int nDay, string strExpected, int nHour = 12)
        {
            ClockTime oClock;
            Assert.True(ClockTime.Parse(strPattern, out oClock));
            CSecTime oFrom = _Time(nYear, nMonth, nDay, nHour, 0);

            CSecTime oFound;
            Assert.True(bNext ? oClock.GetNextClockTime(oFrom, out oFound, ClockTime.EClockRange.CLOCK_CLOSE_RANGE)
                : oClock.GetLastClockTime(oFrom, out oFound, ClockTime.EClockRange.CLOCK_CLOSE_RANGE));
            // Expected strings are dates only; AddHours(8) gives 08:00 on them, the H8m0 every
            // pattern here carries.
            Assert.Equal(DateTime.Parse(strExpected).AddHours(8), oFound.ToDateTime());
        }
    }
}
