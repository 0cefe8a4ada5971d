/*
 * Checks CPredict's static calendar and position helpers against hand-worked cases. The cases are
 * minute offsets rolling over month, year and leap-day ends in both directions, hour counts,
 * hour-only wrapping, weekday names, and decimal degrees split into degrees, minutes and
 * hemisphere.
 */
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    public class CalendarTests
    {
        /// <summary>
        /// Works on copies of the fields and returns them as year, month, day, hour, minute, so a
        /// whole result is compared in one assertion.
        /// </summary>
        private static int[] Add(int yy, int mm, int dd, int hr, int mn, long minutes)
        {
            CPredict.IncrementDayCounters(ref yy, ref mm, ref dd, ref hr, ref mn, minutes);
            return new[] { yy, mm, dd, hr, mn };
        }

        [Fact]
        public void IncrementDayCountersRollsMonthsYearsAndLeapDays()
        {
            Assert.Equal(new[] { 2026, 2, 1, 0, 30 }, Add(2026, 1, 31, 23, 30, 60));          // month end
            Assert.Equal(new[] { 2027, 1, 1, 0, 5 }, Add(2026, 12, 31, 23, 55, 10));          // year end
            Assert.Equal(new[] { 2024, 2, 29, 12, 0 }, Add(2024, 2, 28, 12, 0, 1440));        // leap year
            Assert.Equal(new[] { 2023, 3, 1, 12, 0 }, Add(2023, 2, 28, 12, 0, 1440));
            // Minus one minute from 1 January 00:00 borrows back across the year end.
            Assert.Equal(new[] { 2025, 12, 31, 23, 59 }, Add(2026, 1, 1, 0, 0, -1));          // negative minutes
            Assert.Equal(new[] { 2024, 2, 29, 6, 0 }, Add(2024, 3, 1, 6, 0, -1440));

            int y = 2100, m = 2, d = 28;
            CPredict.IncrementDateByOne(ref y, ref m, ref d);
            // 2100 divides by 100 but not by 400, so it has no 29 February.
            Assert.Equal(new[] { 2100, 3, 1 }, new[] { y, m, d });                            // not a leap year
            Assert.True(CPredict.IsLeapYear(2000));
            Assert.False(CPredict.IsLeapYear(1900));
        }

        [Fact]
        public void IntervalsCountHoursAndBothEndDays()
        {
            // A single day gives 24, so both end days count in full.
            Assert.Equal(24, CPredict.NumHoursInInterval(5, 3, 2026, 5, 3, 2026));
            Assert.Equal(24 * 366, CPredict.NumHoursInInterval(1, 1, 2024, 31, 12, 2024));
            // Reversed order gives a negative result: from 00:30 on 1 March back to 23:00 on 28
            // February is 1.5 hours.
            Assert.Equal(-1.5, CPredict.HoursInInterval(1, 3, 2026, 0, 30, 28, 2, 2026, 23, 0));
        }

        [Fact]
        public void IncrementHourOnlyWrapsBothWays()
        {
            int hr = 22;
            // 22 + 3 wraps to 1, then 1 - 6 wraps to 19.
            CPredict.IncrementHourOnly(ref hr, 3);
            Assert.Equal(1, hr);
            CPredict.IncrementHourOnly(ref hr, -6);
            Assert.Equal(19, hr);
        }

        [Fact]
        public void DayOfTheWeekAndPositions()
        {
            string day = "";
            CPredict.DayOfTheWeek(10, 12, 2026, ref day);
            Assert.Equal("Th", day);
            CPredict.DayOfTheWeek(1, 3, 2026, ref day);
            Assert.Equal("Su", day);

            int deg = 0, min = 0;
            char c = ' ';
            // 0.8568 of a degree is 51.4 minutes, kept as 51, and the minus sign becomes S.
            CPredict.DecLat2DMC(-33.8568, ref deg, ref min, ref c);
            Assert.Equal((33, 51, 'S'), (deg, min, c));
            CPredict.DecLng2DMC(-4.25, ref deg, ref min, ref c);
            Assert.Equal((4, 15, 'W'), (deg, min, c));
        }
    }
}
