/*
 * Checks the text CFormatting builds from predictions for a harmonic test port that has a position
 * in its status text. It covers high and low waters and equal intervals in each layout and date
 * style, plus the monthly top-20 list, statistics and port information. The helper sets datum,
 * units and precision on the results before formatting, and the assertions pin exact heights,
 * times and titles.
 */
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    // Text output as MainWindow.RefreshTextOutput makes it
    public class FormattingTests
    {
        private static CPort Port()
        {
            return new TestData().Port("HARMONIC", 1, 1, 0, "Sample {-33.8568,151.2153}").Reference().GetPort("HARMONIC");
        }

        /// <summary>
        /// Sets datum, units and two decimals on the results, then trims them to the requested days
        /// and counts the tides per day.
        /// </summary>
        private static CResults Predict(EPredType type, int edd, int units, int datum, int interval = 60)
        {
            CResults r;
            Assert.Equal(0, Port().Predict(type, 1, 3, 2026, edd, 3, 2026, interval, out r));
            r.FMTdatum = datum;
            r.FMTunits = units;
            r.FMTprecision = 2;
            r.RemoveExtraDays(1, 3, 2026, edd, 3, 2026);
            r.CountMaxPerDay();
            return r;
        }

        [Fact]
        public void HighAndLowWatersInEachLayout()
        {
            string text, title;
            CResults r = Predict(EPredType.PRED_HLW, 1, 1, 1);
            // Layout 0 with date style 1 gives one tide per line, and the position from the status
            // text is the first line.
            Assert.Equal(0, CFormatting.HLWToString(r, out text, out title, 0, 1));
            Assert.StartsWith("Geographic Location: 33° 51' S ; 151° 13' E\n", text);
            Assert.Contains("01-Mar-2026  09:33    8.51\n", text);
            Assert.Equal("Location: HARMONIC ; Datum: Chart Datum ; T-Zone: UTC ; Units: Metres", title);

            Assert.Equal(0, CFormatting.HLWToString(r, out text, out title, 1, 3));
            Assert.Contains("Mar 01, 2026,09:33,8.51\n", text);

            Assert.Equal(0, CFormatting.HLWToString(r, out text, out title, 2, 4));
            // Layout 2 puts a whole day on one row: the date, an empty field, then time and height
            // pairs in order.
            Assert.Matches(@"\n2026/03/01,,0\d:\d\d,2\.29,09:33,8\.51,16:0\d,1\.62,22:04,8\.54\n", text);

            // The top-20 layout needs at least a month of results and returns 1 for a single day.
            Assert.Equal(1, CFormatting.HLWToString(r, out text, out title, 3));
            Assert.Contains("at least a month", text);

            r = Predict(EPredType.PRED_HLW, 31, 2, 1);                 // feet, a month: the top 20
            Assert.Equal(0, CFormatting.HLWToString(r, out text, out title, 3, 2));
            Assert.Contains("Top 20 Highest Tides in the predicted period", text);
            // The first line after the heading is the highest tide, converted at 3.2808399 feet
            // per metre and padded to seven characters.
            Assert.Matches(@"period\n 03/\d\d/2026  \d\d:\d\d  " + string.Format("{0,7:f2}", 3.2808399 * System.Linq.Enumerable.Max(r.HLWz)) + "\n", text);
            Assert.EndsWith("Units: Feet", title);

            r = Predict(EPredType.PRED_HLW, 1, 1, 2);                  // secondary datum
            Assert.Equal(0, CFormatting.HLWToString(r, out text, out title, 0, 0));
            // Datum 2 subtracts the 4.93 m offset: 8.51 - 4.93 = 3.58.
            Assert.Contains("01/03/2026  09:33    3.58\n", text);
            Assert.Contains("Datum: Ordnance Datum (Newlyn)", title);
        }

        [Fact]
        public void HighWatersOnlyTableMarksTheMissingSlots()
        {
            string text, title;
            CResults r = Predict(EPredType.PRED_HLW, 2, 1, 1);
            r.RemoveHighsOrLows(EPredType.PRED_HW);
            Assert.Equal(0, CFormatting.HLWToString(r, out text, out title, 2, 0));
            Assert.Contains("High Water Data only\n", text);
            // With lows removed, the day row lists only the two highs.
            Assert.Contains("01/03/2026,,09:33,8.51,22:04,8.54\n", text);

            r = Predict(EPredType.PRED_HLW, 13, 1, 1);                 // a date with a comma, moons shown
            r.RemoveHighsOrLows(EPredType.PRED_LW);
            // The last argument fills the field after the date with a moon mark, and a missing
            // morning tide leaves empty time and height fields.
            Assert.Equal(0, CFormatting.HLWToString(r, out text, out title, 2, 3, true));
            Assert.Contains("Mar 13, 2026,NO,,,12:56,4.03\n", text);   // the only low water is in the afternoon
        }

        [Fact]
        public void IntervalsInEachLayout()
        {
            string text, title;
            CResults r = Predict(EPredType.PRED_INT, 1, 1, 1);
            Assert.Equal(0, CFormatting.IntervalToString(r, out text, out title, 0, 1));
            // Hourly values start at 00:00 and, after trimming, the day ends with 23:00.
            Assert.Contains("01-Mar-2026  00:00    5.77\n", text);
            Assert.Contains("01-Mar-2026  23:00 ", text);

            Assert.Equal(0, CFormatting.IntervalToString(r, out text, out title, 1, 0));
            Assert.Contains("01/03/2026,00:00,5.77\n", text);

            r = Predict(EPredType.PRED_INT, 2, 2, 2);
            Assert.Equal(0, CFormatting.IntervalToString(r, out text, out title, 2, 0));
            Assert.Contains("Data interval is 60 minutes, therefore 24 data values per line\n", text);
            // In feet above the secondary datum: (5.774 - 4.93) x 3.2808 = 2.77.
            Assert.Contains("\n01/03/2026,2.77,", text);                 // (5.774 - 4.93) m in feet
            Assert.Contains("\n02/03/2026,", text);
            Assert.Equal(1, CFormatting.IntervalToString(r, out text, out title, 3));
        }

        [Fact]
        public void StatisticsAndPortInformation()
        {
            CPort port = Port();
            CStats stats = new CStats(1, 1, 2026, 31, 12, 2026);
            stats.FMT_datum = 1;
            stats.FMT_units = 2;
            stats.FMT_dps = 2;
            // A full year of statistics, in feet above chart datum, to two decimals.
            Assert.Equal(0, port.ComputeStats(EPredType.PRED_STAT, 1, 1, 2026, 31, 12, 2026, ref stats));

            string text, title;
            CFormatting.StatsToString(stats, out text, out title);
            Assert.Equal("Statistics for location: HARMONIC", title);
            Assert.Contains("Mean High Water Springs:   30.2ft\n", text);
            // 4.93 m x 3.2808 = 16.17 ft between the two datums.
            Assert.Contains("Additional Datum Info: Chart Datum is 16.17 feet below Ordnance Datum (Newlyn)\n", text);
            Assert.Matches(@"Highest Tide Possible:    3\d\.\d\dft on \d\d-[A-Z][a-z]{2}-(199[7-9]|20[01]\d)\n", text);

            CFormatting.PortInformation(port, out text, out title);
            Assert.Contains("Latitude:      033° 51' S\nLongitude:     151° 13' E\n", text);
            Assert.Contains("Primary Datum:   Chart Datum\nSecondary Datum: Ordnance Datum (Newlyn)\n                 4.93 metres above Chart Datum\n", text);
            Assert.Contains("   Equal Time Interval:       Yes\n", text);

            port = new TestData().Port("NOWHERE", 1, 1, 0).Reference().GetPort("NOWHERE");
            CFormatting.PortInformation(port, out text, out title);
            // Without a position in the status text, the port says so in place of a latitude.
            Assert.Contains("Latitude:      No geo-location information available\n", text);
        }
    }
}
