/*
 * Matches calendar patterns against CSecTime values and searches backward or forward from a given
 * time for the nearest moment a pattern describes. Parse fills a ClockTime from letter-and-number
 * pairs. A field set to -1 matches anything, while Parse leaves an unspecified hour or minute at
 * 0. GetLastClockTime and GetNextClockTime split the reference time into calendar parts. They pick
 * one strategy from the first set field, in the order day of year, month, day of month, weekday,
 * and otherwise use a daily strategy. Candidates are built with MakeTime and accepted through the
 * == operator, which tests every pattern field. Loops stop ten years from the reference year.
 */
using System;

namespace OBBENOR
{
    public class ClockTime
    {
        /// <summary>
        /// Controls whether the reference minute itself may match. The open range shifts the
        /// reference time by 60 seconds, back for the previous search and forward for the next, so
        /// a match in the current minute is skipped. The closed range searches from the time as
        /// given.
        /// </summary>
        public enum EClockRange
        {
            CLOCK_OPEN_RANGE = -1,
            CLOCK_CLOSE_RANGE = 1
        }

        /// <summary>
        /// Each field uses the numbering the searches compare it with. Month and DayOfYear are
        /// 1-based, and Year is the full year. DayOfWeek uses whatever numbering
        /// CSecTime.GetAbsoluteDayOfWeek returns. A value of -1 lets any value match.
        /// </summary>
        public int Minute;
        public int Hour;

        public int Day;
        public int Month;
        public int DayOfWeek;
        public int DayOfYear;
        public int Year;

        /// <summary>
        /// Holds the days per month for a common year, indexed by month minus 1. February's leap
        /// day is added at each point of use through IsLeapYear.
        /// </summary>
        private readonly int[] sm_abtDays = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

        /// <summary>
        /// Only minute and hour are required; every date field defaults to -1 and so matches
        /// anything.
        /// </summary>
        public ClockTime(int cMinute, int cHour, int cDay = -1, int cMonth = -1, int cDayOfWeek = -1, int shDayOfYear = -1, int nYear = -1)
        {
            Minute = cMinute;
            Hour = cHour;
            Day = cDay;
            Month = cMonth;
            DayOfWeek = cDayOfWeek;
            DayOfYear = shDayOfYear;
            Year = nYear;
        }

        /// <summary>
        /// Reads the run of decimal digits starting at begin and returns its value, leaving end on
        /// the first non-digit or at the string's end. If begin is not on a digit, the result is 0
        /// and end equals begin, which Parse treats as an error. No overflow check is made, so
        /// under default unchecked arithmetic a very long digit run wraps.
        /// </summary>
        private static int GetNumber(String str, int begin, out int end)
        {
            int r = 0;

            for (end = begin; end < str.Length; ++end)
            {
                if (str[end] < '0' || str[end] > '9')
                    break;

                r = r * 10 + (str[end] - '0');
            }

            return r;
        }

        /// <summary>
        /// Reads pairs of a letter and a number: Y year, y day of year, M month, D day of month, W
        /// weekday, H hour, m minute. For example "W1H8m30" sets DayOfWeek 1, Hour 8 and Minute 30
        /// and leaves the rest at -1. Letters may come in any order, and a repeated letter keeps
        /// its last value. Null or empty input gives false, and on any failure clock still holds
        /// whatever was parsed so far.
        /// </summary>
        public static bool Parse(String time, out ClockTime clock)
        {
            clock = new ClockTime(0, 0);

            if (String.IsNullOrEmpty(time))
                return false;

            int index = 0;

            while (index < time.Length)
            {
                // The number starts right after the letter; GetNumber moves index past its digits,
                // so the next pass lands on the next letter.
                int preindex = index + 1;

                switch (time[index])
                {
                    case 'Y':
                        {
                            clock.Year = GetNumber(time, preindex, out index);
                            break;
                        }
                    case 'y':
                        {
                            clock.DayOfYear = GetNumber(time, preindex, out index);
                            break;
                        }
                    case 'M':
                        {
                            clock.Month = GetNumber(time, preindex, out index);
                            break;
                        }
                    case 'D':
                        {
                            clock.Day = GetNumber(time, preindex, out index);
                            break;
                        }
                    case 'W':
                        {
                            clock.DayOfWeek = GetNumber(time, preindex, out index);
                            break;
                        }
                    case 'H':
                        {
                            clock.Hour = GetNumber(time, preindex, out index);
                            break;
                        }
                    case 'm':
                        {
                            clock.Minute = GetNumber(time, preindex, out index);
                            break;
                        }
                    // Any character other than the seven letters, such as a space or a leading
                    // digit, rejects the whole string.
                    default:
                        {
                            return false;
                        }
                }

                // No digits followed the letter, as in "H" or "Hm5", so the pattern is rejected.
                if (index == preindex)
                    return false;
            }

            return true;
        }

        //判断是否为闰年
        public static bool IsLeapYear(int year)
        {
            // Applies the Gregorian rule: divisible by 4, except that century years must also be
            // divisible by 400. Because && binds tighter than ||, this reads as (year % 4 == 0 &&
            // year % 100 != 0) || year % 400 == 0.
            return year % 4 == 0 && year % 100 != 0 || year % 400 == 0;
        }

        /// <summary>
        /// Looks for the latest moment not after the reference time that the pattern describes, at
        /// minute precision with seconds 0. It returns false when a set Year is later than the
        /// reference year, when a candidate falls before Year, or when a scanning branch runs out
        /// of years. In that case poLastClockTime holds either a new CSecTime or the last rejected
        /// candidate.
        /// </summary>
        public bool GetLastClockTime(CSecTime roTime, out CSecTime poLastClockTime, EClockRange nRange)
        {
            //找上一个同时间，不包括当前时间
            poLastClockTime = new CSecTime();


            CSecTime tempTime;
            tempTime = roTime;

            // In the open range the search starts one minute earlier, so a match in the reference
            // minute is not returned.
            if (nRange == EClockRange.CLOCK_OPEN_RANGE)
                tempTime.SetTime((uint)tempTime.GetTimeSec() - 60u);

            //先获得进行判断条件
            int nDayOfYear;
            int nYear;
            int nMonth;
            int nDayOfMonth;
            int nDayOfWeek;
            int nHourOfDay;
            int nMinuteOfHour;

            // Puts the start time into the pattern's numbering. The + 1 on day of year and month
            // and the + 1900 on year line them up with DayOfYear, Month and Year. Day of month,
            // weekday, hour and minute are compared as returned.
            nDayOfYear = ((int)tempTime.GetAbsoluteDayOfYear() + 1);
            nYear = ((int)tempTime.GetAbsoluteYearFrom1900() + 1900);
            nMonth = ((int)tempTime.GetAbsoluteMonth() + 1);
            nDayOfMonth = ((int)tempTime.GetAbsoluteDayOfMonth());
            nDayOfWeek = ((int)tempTime.GetAbsoluteDayOfWeek());
            nHourOfDay = ((int)tempTime.GetAbsoluteHoursAfterDay());
            nMinuteOfHour = ((int)tempTime.GetAbsoluteMinutesAfterHour());

            // Candidate parts start from the reference date plus the pattern's hour and minute. A
            // set Month or Day replaces the reference month or day, and each branch below then
            // moves the year, month or day backward.
            int nDownYear = nYear;
            int nDownMonth = nMonth;
            int nDownDay = nDayOfMonth;
            int nDownHour = Hour;
            int nDownMinute = Minute;

            if (Month != -1)
                nDownMonth = Month;

            if (Day != -1)
                nDownDay = Day;

            //首先考虑年
            if (Year != -1 && nDownYear < Year)
            {
                // A set Year acts as the earliest allowed year; if the reference is already before
                // it, no earlier match can exist.
                return false;
            }

            //现在年合法了，再考虑 月， 日
            if (DayOfYear != -1)
            {
                //正常情况，一年至少一天
                if (nDayOfYear < DayOfYear)
                {
                    // Today's day of year has not yet reached DayOfYear, so the latest occurrence
                    // is last year. For example, DayOfYear 100 seen on day 50 starts at last
                    // year's day 100. An equal day stays in this year only if the reference time
                    // of day has reached Hour:Minute.
                    nDownYear--;
                }
                else if (nDayOfYear == DayOfYear)
                {
                    if (nHourOfDay < Hour || (nHourOfDay == Hour && nMinuteOfHour < Minute))
                    {
                        nDownYear--;
                    }
                }

                // Tries one candidate per year and stops once the candidate year reaches the
                // reference year minus 10. A candidate is accepted only when == finds every other
                // set field, such as Month or DayOfWeek, matching too.
                while (nDownYear > nYear - 10)
                {
                    // Day 366 exists only in leap years, so the candidate year first steps back to
                    // the nearest leap year.
                    if (DayOfYear == 366)
                    {
                        while (!IsLeapYear(nDownYear))
                        {
                            nDownYear--;
                        }
                    }

                    if (Year != -1 && nDownYear < Year)
                    {
                        return false;
                    }

                    poLastClockTime = MakeTime(nDownYear, DayOfYear, nDownHour, nDownMinute, 0);

                    // This uses the overloaded ==(ClockTime, CSecTime), not reference equality, so
                    // the candidate is tested against all pattern fields.
                    if (this == poLastClockTime)
                    {
                        return true;
                    }
                    nDownYear--;
                }
            }
            else if (Month != -1)
            {
                //首先修改年
                if (nMonth < Month)
                {
                    // The target month is later in the calendar than the reference month, so it
                    // last occurred in the previous year. With Day set, the same month and an
                    // earlier day also mean the previous year, as does the same day before
                    // Hour:Minute. With Day at -1 and the same month, the candidate is the
                    // reference day, or the day before it when Hour:Minute is still ahead.
                    nDownYear--;
                }
                else if (Day != -1 && nDayOfMonth < Day && nMonth == Month)
                {
                    nDownYear--;
                }
                else if (Day != -1 && nDayOfMonth == Day && nMonth == Month)
                {
                    if (nHourOfDay < Hour || (nHourOfDay == Hour && nMinuteOfHour < Minute))
                    {
                        nDownYear--;
                    }
                }
                else if (Day == -1 && nMonth == Month && (nHourOfDay < Hour || (nHourOfDay == Hour && nMinuteOfHour < Minute)))
                {
                    // Yesterday; from the 1st, the month's last day a year earlier (set below).
                    nDownDay--;
                    if (nDownDay == 0)
                    {
                        nDownYear--;
                    }
                }

                if (Year != -1 && nDownYear < Year)
                {
                    return false;
                }
                // Any month but the reference one is searched from its last day when Day is -1.
                if (Day == -1 && (nMonth != Month || nDownDay == 0))
                    nDownDay = DateTime.DaysInMonth(nDownYear, Month);

                poLastClockTime = MakeTime(nDownYear, nDownMonth, nDownDay, nDownHour, nDownMinute, 0);

                if (this == poLastClockTime)
                {
                    return true;
                }

                // Runs when the first candidate failed and moves to earlier years. With Day at -1,
                // nDownDay steps back one day, wrapping from 1 to the last day of Month. The inner
                // loop then tries the remaining days.
                while (nDownYear > nYear - 10)
                {
                    if (Day == -1)
                    {
                        if (nDownDay == 1)
                        {
                            nDownYear--;
                            int days = sm_abtDays[Month - 1];
                            if (IsLeapYear(nDownYear) == true && Month == 2)
                            {
                                days++;
                            }

                            nDownDay = days;
                        }
                        else
                        {
                            nDownDay--;
                        }
                    }
                    else
                    {
                        nDownYear--;
                    }

                    if (Year != -1 && nDownYear < Year)
                    {
                        return false;
                    }

                    // Builds each day from nDownDay down to 1 in the target month and tests it
                    // against the whole pattern; the first that passes is returned.
                    while (nDownDay >= 1)
                    {
                        poLastClockTime = MakeTime(nDownYear, nDownMonth, nDownDay, nDownHour, nDownMinute, 0);
                        if (this == poLastClockTime)
                        {
                            return true;
                        }
                        nDownDay--;
                    }

                    // Back to Day, or to 1 so the next pass wraps to the last day a year earlier.
                    nDownDay = Day != -1 ? Day : 1;
                }

            }
            else if (Day != -1)
            {
                //首先修改年
                if (nDayOfMonth < Day)
                {
                    // The target day of month has not been reached this month, so the candidate
                    // moves to the previous month, with January wrapping to December of the year
                    // before. Month is -1 in this branch, so nDownMonth still equals the reference
                    // month here.
                    if (nMonth == 1)
                    {
                        nDownMonth = 12;
                        nDownYear--;
                    }
                    else
                    {
                        nDownMonth--;
                    }
                }
                else if (nDayOfMonth == Day)
                {
                    if (nHourOfDay < Hour || (nHourOfDay == Hour && nMinuteOfHour < Minute))
                    {
                        if (nMonth == 1)
                        {
                            nDownMonth = 12;
                            nDownYear--;
                        }
                        else
                        {
                            nDownMonth--;
                        }
                    }
                }

                if (Year != -1 && nDownYear < Year)
                {
                    return false;
                }

                poLastClockTime = MakeTime(nDownYear, nDownMonth, nDownDay, nDownHour, nDownMinute, 0);

                if (this == poLastClockTime)
                {
                    return true;
                }

                //找到了之后前移一个月
                if (nDownMonth == 1)
                {
                    // After a failed candidate, the search moves back one month, again wrapping
                    // January to December of the previous year.
                    nDownMonth = 12;
                    nDownYear--;
                }
                else
                {
                    nDownMonth--;
                }

                while (nDownYear > nYear - 10)
                {
                    if (Year != -1 && nDownYear < Year)
                    {
                        return false;
                    }

                    // Tries the same day in each earlier month of the year, then continues from
                    // December of the year before.
                    while (nDownMonth >= 1)
                    {
                        if (Year != -1 && nDownYear < Year)
                        {
                            return false;
                        }

                        poLastClockTime = MakeTime(nDownYear, nDownMonth, nDownDay, nDownHour, nDownMinute, 0);
                        if (this == poLastClockTime)
                        {
                            return true;
                        }
                        nDownMonth--;
                    }

                    nDownMonth = 12;
                    nDownYear--;
                }
            }
            else if (DayOfWeek != -1)
            {
                int anOffset;
                anOffset = 0;

                // Counts the days back to the latest matching weekday. Reference weekday 3 with
                // target 1 gives 3 - 1 = 2 days; reference 1 with target 3 gives 7 - (3 - 1) = 5.
                // The same weekday gives 0 if Hour:Minute has been reached today, otherwise a full
                // week of 7.
                if (nDayOfWeek < DayOfWeek)
                {
                    anOffset = 0 + (7 - (DayOfWeek - nDayOfWeek));
                }
                else if (nDayOfWeek > DayOfWeek)
                {
                    anOffset = 0 + (nDayOfWeek - DayOfWeek);
                }
                else if (nHourOfDay < Hour || (nHourOfDay == Hour && nMinuteOfHour < Minute))
                {
                    anOffset = 0 + 7;
                }

                // Going back anOffset days crosses into the previous month when the offset is at
                // least the day of month. For day 2, offset 5 and a previous month of 31 days, the
                // result is 31 - (5 - 2) = 28. An offset equal to the day, such as day 5 with
                // offset 5, lands on the previous month's last day.
                if (nDownDay <= anOffset)
                {
                    if (nDownMonth == 1)
                    {
                        nDownMonth = 12;
                        nDownYear--;
                    }
                    else
                    {
                        nDownMonth--;
                    }

                    int nDays = sm_abtDays[nDownMonth - 1];
                    if (nDownMonth == 2 && IsLeapYear(nDownYear))
                    {
                        nDays++;
                    }

                    nDownDay = nDays - (anOffset - nDownDay);
                }
                else
                {
                    nDownDay -= anOffset;
                }

                if (Year != -1 && nDownYear < Year)
                {
                    return false;
                }

                // Only DayOfWeek, Year, Hour and Minute can be set in this branch, and all are
                // already applied, so the computed date is returned without a further check.
                poLastClockTime = MakeTime(nDownYear, nDownMonth, nDownDay, nDownHour, nDownMinute, 0);
                return true;
            }
            else
            {
                // Daily pattern, where only Year, Hour and Minute can be set. If Hour:Minute has
                // not come yet today, the answer is yesterday at that time; otherwise it is today.
                // For example, reference 08:00 with pattern 10:30 gives yesterday at 10:30.
                if (nHourOfDay < Hour || (nHourOfDay == Hour && nMinuteOfHour < Minute))
                {
                    if (nDownDay == 1)
                    {
                        if (nMonth == 1)
                        {
                            nDownMonth = 12;
                            nDownYear--;
                        }
                        else
                        {
                            nDownMonth--;
                        }

                        // Yesterday from the 1st is the previous month's last day, and February
                        // gets 29 days when the adjusted year is a leap year.
                        nDownDay = sm_abtDays[nDownMonth - 1];
                        if (nDownMonth == 2 && IsLeapYear(nDownYear))
                        {
                            nDownDay++;
                        }
                    }
                    else
                    {
                        nDownDay--;
                    }

                    if (Year != -1 && nDownYear < Year)
                    {
                        return false;
                    }

                    poLastClockTime = MakeTime(nDownYear, nDownMonth, nDownDay, nDownHour, nDownMinute, 0);
                    return true;
                }
                else
                {
                    poLastClockTime = MakeTime(nDownYear, nDownMonth, nDownDay, nDownHour, nDownMinute, 0);
                    return true;
                }
            }

            // Reached only when a scanning branch runs out of years without a match.
            return false;
        }


        /// <summary>
        /// Mirrors GetLastClockTime: it looks for the earliest moment not before the reference
        /// time, with the same branch order and ten-year window. A set Year here is the latest
        /// allowed year. A candidate moves on only when the reference time of day is strictly past
        /// Hour:Minute, so an equal minute counts as a match.
        /// </summary>
        public bool GetNextClockTime(CSecTime roTime, out CSecTime poNextClockTime, EClockRange nRange)
        {
            poNextClockTime = new CSecTime();
            CSecTime tempTime = new CSecTime();
            tempTime = roTime;

            // In the open range the search starts one minute later, so the reference minute itself
            // cannot be returned.
            if (nRange == EClockRange.CLOCK_OPEN_RANGE)
                tempTime.SetTime((uint)tempTime.GetTimeSec() + 60u);

            //先获得进行判断条件
            int cnDayOfYear = (int)tempTime.GetAbsoluteDayOfYear() + 1;
            int cnYear = (int)tempTime.GetAbsoluteYearFrom1900() + 1900;
            int cnMonth = (int)tempTime.GetAbsoluteMonth() + 1;
            int cnDayOfMonth = (int)tempTime.GetAbsoluteDayOfMonth();
            int cnDayOfWeek = (int)tempTime.GetAbsoluteDayOfWeek();
            int cnHourOfDay = (int)tempTime.GetAbsoluteHoursAfterDay();
            int cnMinuteOfHour = (int)tempTime.GetAbsoluteMinutesAfterHour();

            int nUpYear = cnYear;
            int nUpMonth = cnMonth;
            int nUpDay = cnDayOfMonth;
            int nUpHour = Hour;
            int nUpMinute = Minute;

            //先根据配置的间隔，把不应该存在的情况给纠正了

            if (Month != -1)
                nUpMonth = Month;

            if (Day != -1)
                nUpDay = Day;

            //首先考虑年
            if (Year != -1 && nUpYear > Year)
            {
                return false;
            }

            //现在年合法了，再考虑 月， 日
            //现在考虑按天
            if (DayOfYear != -1)
            {
                //正常情况，一年至少一天
                if (cnDayOfYear > DayOfYear)
                {
                    // DayOfYear has already passed this year, or it is today and Hour:Minute has
                    // gone by, so the first occurrence is next year.
                    nUpYear++;
                }
                else if (cnDayOfYear == DayOfYear)
                {
                    if (cnHourOfDay > Hour || (cnHourOfDay == Hour && cnMinuteOfHour > Minute))
                    {
                        nUpYear++;
                    }
                }

                if (Year != -1 && nUpYear > Year)
                {
                    return false;
                }

                // Tries one candidate per year until the candidate year reaches the reference year
                // plus 10. Day 366 first moves forward to the next leap year.
                while (nUpYear < cnYear + 10)
                {
                    if (DayOfYear == 366)
                    {
                        while (!IsLeapYear(nUpYear))
                        {
                            nUpYear++;
                        }
                    }

                    if (Year != -1 && nUpYear > Year)
                    {
                        return false;
                    }

                    poNextClockTime = MakeTime(nUpYear, DayOfYear, nUpHour, nUpMinute, 0);

                    if (this == poNextClockTime)
                    {
                        return true;
                    }
                    nUpYear++;
                }
            }
            //按月
            else if (Month != -1)
            {
                //首先修改年
                if (cnMonth > Month)
                {
                    // The target month is earlier in the calendar than the reference month, so its
                    // next occurrence is in the following year. With Day set, a passed day, or a
                    // passed time on that day, does the same.
                    nUpYear++;
                }
                else if (Day != -1 && cnDayOfMonth > Day && cnMonth == Month)
                {
                    nUpYear++;
                }
                else if (Day != -1 && cnDayOfMonth == Day && cnMonth == Month)
                {
                    if (cnHourOfDay > Hour || (cnHourOfDay == Hour && cnMinuteOfHour > Minute))
                    {
                        nUpYear++;
                    }
                }
                else if (Day == -1 && cnMonth == Month && (cnHourOfDay > Hour || (cnHourOfDay == Hour && cnMinuteOfHour > Minute)))
                {
                    // Tomorrow; after the month's last day, the 1st a year later.
                    nUpDay++;
                    if (nUpDay > DateTime.DaysInMonth(nUpYear, Month))
                    {
                        nUpDay = 1;
                        nUpYear++;
                    }
                }

                if (Year != -1 && nUpYear > Year)
                {
                    return false;
                }
                // Any month but the reference one is searched from its 1st when Day is -1.
                if (Day == -1 && cnMonth != Month)
                    nUpDay = 1;

                poNextClockTime = MakeTime(nUpYear, nUpMonth, nUpDay, nUpHour, nUpMinute, 0);

                if (this == poNextClockTime)
                {
                    return true;
                }

                // Runs after a failed first candidate. With Day at -1, the following days of the
                // target month are tried, and then the search continues in later years.
                while (nUpYear < cnYear + 10)
                {
                    if (Day == -1)
                    {
                        int days = sm_abtDays[Month - 1];
                        if (IsLeapYear(nUpYear) == true && Month == 2)
                        {
                            days++;
                        }

                        nUpDay++;
                        while (nUpDay <= days)
                        {
                            poNextClockTime = MakeTime(nUpYear, nUpMonth, nUpDay, nUpHour, nUpMinute, 0);
                            if (this == poNextClockTime)
                            {
                                return true;
                            }
                            nUpDay++;
                        }
                    }

                    if (Day == -1)
                        nUpDay = 1;

                    nUpYear++;
                    if (Year != -1 && nUpYear > Year)
                    {
                        return false;
                    }
                    poNextClockTime = MakeTime(nUpYear, nUpMonth, nUpDay, nUpHour, nUpMinute, 0);
                    if (this == poNextClockTime)
                    {
                        return true;
                    }
                }
            }
            //按月日
            else if (Day != -1)
            {
                //首先修改年
                if (cnDayOfMonth > Day)
                {
                    // The target day has already passed this month, so the candidate moves to next
                    // month, with December wrapping to January of the next year. The same happens
                    // below when it is today but Hour:Minute has passed.
                    if (cnMonth == 12)
                    {
                        nUpMonth = 1;
                        nUpYear++;
                    }
                    else
                    {
                        nUpMonth++;
                    }
                }
                else if (cnDayOfMonth == Day)
                {
                    if (cnHourOfDay > Hour || (cnHourOfDay == Hour && cnMinuteOfHour > Minute))
                    {
                        if (cnMonth == 12)
                        {
                            nUpMonth = 1;
                            nUpYear++;
                        }
                        else
                        {
                            nUpMonth++;
                        }
                    }
                }

                if (Year != -1 && nUpYear > Year)
                {
                    return false;
                }
                poNextClockTime = MakeTime(nUpYear, nUpMonth, nUpDay, nUpHour, nUpMinute, 0);

                if (this == poNextClockTime)
                {
                    return true;
                }

                // After a failed candidate, steps forward one month, then scans months upward,
                // moving to January of the next year after December.
                nUpMonth++;
                if (nUpMonth > 12)
                {
                    nUpMonth = 1;
                    nUpYear++;
                }

                while (nUpYear < cnYear + 10)
                {
                    if (Year != -1 && nUpYear > Year)
                    {
                        return false;
                    }

                    while (nUpMonth <= 12)
                    {
                        if (Year != -1 && nUpYear > Year)
                        {
                            return false;
                        }

                        poNextClockTime = MakeTime(nUpYear, nUpMonth, nUpDay, nUpHour, nUpMinute, 0);
                        if (this == poNextClockTime)
                        {
                            return true;
                        }
                        nUpMonth++;
                    }

                    nUpMonth = 1;
                    nUpYear++;
                }
            }
            //按周
            else if (DayOfWeek != -1)
            {
                int anOffset;
                anOffset = 0;

                // Counts the days forward to the next matching weekday. Reference 5 with target 1
                // gives 7 - (5 - 1) = 3; reference 1 with target 3 gives 2. The same weekday gives
                // 0 if Hour:Minute is now or still ahead, otherwise 7.
                if (cnDayOfWeek > DayOfWeek)
                {
                    anOffset = 0 + (7 - (cnDayOfWeek - DayOfWeek));
                }
                else if (cnDayOfWeek < DayOfWeek)
                {
                    anOffset = 0 + (DayOfWeek - cnDayOfWeek);
                }
                else if (cnHourOfDay > Hour || (cnHourOfDay == Hour && cnMinuteOfHour > Minute))
                {
                    anOffset = 0 + 7;
                }

                // Adds the offset and carries into the next month once the day passes the month's
                // length. Day 30 of a 31-day month plus 3 is 33, which gives day 2 of the next
                // month. December carries into January of the next year, and February uses 29 or
                // 28 days and carries into March.
                nUpDay += anOffset;
                if (nUpMonth != 2)
                {
                    if (nUpDay > sm_abtDays[nUpMonth - 1])
                    {
                        nUpDay -= sm_abtDays[nUpMonth - 1];
                        nUpMonth++;

                        if (nUpMonth > 12)
                        {
                            nUpMonth = 1;
                            nUpYear++;
                        }
                    }
                }
                else
                {
                    if (nUpDay > 29 || (IsLeapYear(nUpYear) != true && nUpDay > 28))
                    {
                        int alMonth;
                        alMonth = (IsLeapYear(nUpYear) == true ? 29 : 28);
                        nUpDay -= alMonth;
                        nUpMonth++;
                    }
                }


                if (Year != -1 && nUpYear > Year)
                {
                    return false;
                }
                poNextClockTime = MakeTime(nUpYear, nUpMonth, nUpDay, nUpHour, nUpMinute, 0);
                return true;
            }
            //按天
            else
            {
                // Daily pattern: tomorrow when today's Hour:Minute has passed, otherwise today.
                if (cnHourOfDay > Hour || (cnHourOfDay == Hour && cnMinuteOfHour > Minute))
                {
                    nUpDay++;

                    if (nUpDay > sm_abtDays[nUpMonth - 1])
                    {
                        // The table holds 28 for February, so a leap year's day 29 is kept:
                        // February 28 in a leap year becomes February 29. Any other overflow
                        // resets to day 1 of the next month.
                        if (nUpMonth != 2 || IsLeapYear(nUpYear) != true || nUpDay > 29)
                        {
                            nUpDay = 1;
                            nUpMonth++;

                            if (nUpMonth > 12)
                            {
                                nUpYear++;
                                nUpMonth = 1;
                            }
                        }
                    }

                    if (Year != -1 && nUpYear > Year)
                    {
                        return false;
                    }
                    poNextClockTime = MakeTime(nUpYear, nUpMonth, nUpDay, nUpHour, nUpMinute, 0);
                }
                else
                {
                    poNextClockTime = MakeTime(nUpYear, nUpMonth, nUpDay, nUpHour, nUpMinute, 0);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when every set date field equals the matching part of time; fields at -1 are
        /// skipped, and hour and minute are not considered. Month and day of year get + 1 and the
        /// year gets + 1900 to line up with the pattern's numbering.
        /// </summary>
        public bool IsSameDay(CSecTime time)
        {
            return ((Day == -1 || Day == time.GetAbsoluteDayOfMonth()) &&
                    (DayOfWeek == -1 || DayOfWeek == time.GetAbsoluteDayOfWeek()) &&
                    (Month == -1 || Month == time.GetAbsoluteMonth() + 1) &&
                    (DayOfYear == -1 || DayOfYear == time.GetAbsoluteDayOfYear() + 1) &&
                    (Year == -1 || Year == time.GetAbsoluteYearFrom1900() + 1900)
                   );
        }

        /// <summary>
        /// Turns a 1-based day of year into a month and day by subtracting whole month lengths. In
        /// a common year, day 32 passes January's 31, and 31 + 28 exceeds 32, so it becomes
        /// February 1. Day 31 makes nAddDay equal 31 exactly and becomes January 31. The result is
        /// built through the month-and-day overload.
        /// </summary>
        private CSecTime MakeTime(int year, int dayOfYear, int hour, int minute, int second)
        {
            //将一年之中第几天转换成月初
            int nAddDay = 0;
            int nMonth = 1;
            int nDay = 1;

            bool lbLeapYear = IsLeapYear(year);

            for (; nMonth <= 12; ++nMonth)
            {
                int nDays = sm_abtDays[nMonth - 1];
                if (nMonth == 2 & lbLeapYear)
                {
                    nDays++;
                }

                if ((nAddDay + nDays) > dayOfYear)
                {
                    break;
                }

                nAddDay += nDays;

                if (nAddDay == dayOfYear)
                {
                    break;
                }
            }

            // A day of year beyond the year's length runs the loop past December, so the month is
            // held at 12.
            if (nMonth > 12)
            {
                nMonth = 12;
            }

            // An exact month total means the last day of that month, not day 0 of the next.
            if (nAddDay == dayOfYear)
            {
                nDay = sm_abtDays[nMonth - 1];
                if (nMonth == 2 & lbLeapYear)
                {
                    nDay++;
                }
            }
            else
            {
                nDay = dayOfYear - nAddDay;
            }

            return MakeTime(year, nMonth, nDay, hour, minute, second);
        }

        private CSecTime MakeTime(int year, int month, int day, int hour, int minute, int second)
        {
            CSecTime time = new CSecTime();
            // An impossible date such as February 30 comes only from a set Month other than January
            // or a set Day above 28. January 1st matches neither, so the search passes over it.
            if (day > DateTime.DaysInMonth(year, month))
                day = month = 1;
            time.SetTime(year, month, day, hour, minute, second);
            return time;
        }

        //时间比较判断是否相等
        public static bool operator ==(ClockTime clock, CSecTime time)
        {
            // Compares a pattern with a concrete time. Two nulls are equal and one null is not.
            // Otherwise IsSameDay checks the date fields, and Hour and Minute must match unless
            // they are -1. Seconds are ignored, so any second within the minute matches.
            if (clock is null)
                return (object)time == null;


            if ((object)time == null)
                return false;

            if (!clock.IsSameDay(time))
                return false;

            if (clock.Hour != -1 && time.GetAbsoluteHoursAfterDay() != clock.Hour)
                return false;

            if (clock.Minute != -1 && time.GetAbsoluteMinutesAfterHour() != clock.Minute)
                return false;

            return true;
        }

        public static bool operator !=(ClockTime clock, CSecTime time)
        {
            return !(clock == time);
        }

        public override bool Equals(object obj)
        {
            // Two patterns are equal when all seven fields are equal; any other object falls back
            // to object.Equals.
            if (obj is ClockTime)
            {
                ClockTime clock;
                clock = obj as ClockTime;

                if ((Year != clock.Year) ||
                  (Month != clock.Month) ||
                  (Day != clock.Day) ||
                  (DayOfWeek != clock.DayOfWeek) ||
                  (DayOfYear != clock.DayOfYear) ||
                  (Hour != clock.Hour) ||
                  (Minute != clock.Minute))
                {
                    return false;
                }

                return true;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
