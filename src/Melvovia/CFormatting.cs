/*
 * Turns computed tide predictions, port details, tidal statistics and licence details into
 * plain-text report bodies, each paired with a one-line title, both handed back through out or ref
 * strings. HLWToString and IntervalToString are the entry points for prediction results. Layout 2
 * hands off to a one-row-per-day builder, layout 3 to the top-20 extremes (high/low water only),
 * and other layouts produce one line per value, either padded columns (0) or comma-separated (1).
 * Every prediction formatter converts a stored height as unit factor times (height plus datum
 * shift) and builds the same Location/Datum/T-Zone/Units title. The int return is 0 on normal
 * output, 1 when a report cannot be produced, and 9 when the daily table carries am/pm warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Melvovia
{
    internal static class CFormatting
    {
        /// <summary>
        /// Month abbreviations indexed directly by month number 1 to 12, so slot 0 is an empty
        /// placeholder and results.HLWmm or IVLmm values can be used without subtracting one.
        /// </summary>
        public static readonly string[] mthShort = { "", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        /// <summary>
        /// Builds a report of the 20 highest and 20 lowest high/low water heights with their date
        /// and time. It selects them by repeated linear scans over a copy of the heights: each pass
        /// takes the current extreme, records its index and overwrites that copy entry with a
        /// sentinel so the next pass finds the next one. Returns 1 with an explanatory message when
        /// there are too few entries, otherwise 0.
        /// </summary>
        public static int TopTurningPoints(CResults results, ref string resultsString, ref string titleString, int dateformat = 0)
        {
            string precision;
            double tunit, secondaryDatumShift, value;
            string datestr, timestr;
            string shortdatumname, unitstr, tzName;
            int index, indmax, indmin;

            // Each of the two selections takes 20 entries, so the guard asks for 40 entries in
            // all. Below that only a short title and a message are returned, with no datum or unit
            // details.
            if (results.HLWcount < 40)
            {
                titleString = "Location: " + results.META_portname;
                resultsString = "Compute a longer period of data (at least a month) to extract the highest and lowest tides";
                return 1;
            }

            int waterCount = results.HLWcount;

            // Create the results string
            resultsString = "";
            // FMTunits 1 keeps metres; any other value multiplies by 3.2808399 feet per metre. For
            // example, 2.5 m becomes about 8.202 ft.
            if (results.FMTunits == 1)
                tunit = 1.0;        // Metres
            else
                tunit = 3.2808399;  // Feet

            // The datum shift is added before the unit factor is applied. With a height of 3.0, a
            // shift of 0.5 and feet selected, the printed value is 3.5 * 3.2808399, about 11.483.
            if (results.FMTdatum == 2)
                secondaryDatumShift = results.META_secondaryDatumValue;
            else
                secondaryDatumShift = 0.0;

            if (results.META_haslocation)
                resultsString = resultsString + "Geographic Location: " + results.META_location + "\n";

            if (results.stored == EPredType.PRED_HW)
                resultsString = resultsString + "High Water Data only\n";
            if (results.stored == EPredType.PRED_LW)
                resultsString = resultsString + "Low Water Data only\n";

            // copy the water data across a local set of doubles
            // We'll mark off the max's as we find them by changing
            // the value to artificial high or low values once used.
            double[] copyWaters = new double[waterCount];
            // Slots 0-19 hold indices of the highest waters in descending order, and slots 20-39
            // hold the lowest in ascending order. The print loop below relies on this layout.
            int[] maxIndex = new int[2 * 20];

            for (int i = 0; i < waterCount; i++)
            {
                // The working copy takes the sentinel overwrites, so results.HLWz itself is left
                // untouched for the print step, which reads real heights through the stored
                // indices.
                copyWaters[i] = results.HLWz[i];
            }

            // 20 highest waters.
            // If 20 is to be changed then the search loops also need changing.
            indmax = -1;
            for (int j = 0; j < 20; j++)
            {
                // Starts below any realistic height so the first entry examined always becomes the
                // candidate.
                value = -9.9999999e+6;
                for (int i = 0; i < results.HLWcount; i++)
                {
                    // The strict comparison means that among equal heights the earliest index
                    // wins, and its later twins are picked on following passes.
                    if (copyWaters[i] > value)
                    {
                        value = copyWaters[i];
                        indmax = i;
                    }
                }
                maxIndex[j] = indmax;
                // Marking the chosen entry with the low sentinel removes it from later passes, so
                // the 20 indices are distinct.
                copyWaters[indmax] = -9.9999999e+6;
            }

            // Now do the same for the lowest.
            for (int i = 0; i < waterCount; i++)
            {
                // The copy is refreshed because the high pass left 20 entries at the low sentinel,
                // and those would otherwise be picked first as the lowest waters.
                copyWaters[i] = results.HLWz[i];
            }

            indmin = -1;
            for (int j = 20; j < 40; j++)
            {
                value = 9.9999999e+6;

                for (int i = 0; i < waterCount; i++)
                {
                    if (copyWaters[i] < value)
                    {
                        value = copyWaters[i];
                        indmin = i;
                    }
                }
                maxIndex[j] = indmin;
                // The high sentinel excludes the chosen low water from the remaining passes.
                copyWaters[indmin] = 9.9999999e+6;
            }

            string[] tidetitles = { "Highest", "Lowest" };

            // j = 0 prints the highest block and j = 1 the lowest block; tidetitles supplies the
            // matching heading.
            for (int j = 0; j < 2; j++)
            {
                resultsString = resultsString + "\nTop 20 " + tidetitles[j] + " Tides in the predicted period" + "\n";

                for (int i = 0; i < 20; i++)
                {
                    // j * 20 + i maps the block and its row to maxIndex, so row 3 of the lowest
                    // block reads slot 23.
                    index = maxIndex[j * 20 + i];
                    value = tunit * (results.HLWz[index] + secondaryDatumShift);

                    // Precision 1 and 2 use widths 6 and 7; every other value falls to 3 decimals
                    // in width 8, keeping columns aligned. For example, 8.2021 with precision 2
                    // prints as "   8.20".
                    if (results.FMTprecision == 1)
                        precision = String.Format("{0,6:f1}", value);
                    else if (results.FMTprecision == 2)
                        precision = String.Format("{0,7:f2}", value);
                    else
                        precision = String.Format("{0,8:f3}", value);

                    // Date styles: 0 is dd/mm/yyyy, 1 is dd-Mon-yyyy, 2 is mm/dd/yyyy, 3 is "Mon
                    // dd, yyyy", and any other value is yyyy/mm/dd. Day 5 of month 3 prints as
                    // "05/03/yyyy" in style 0 and "05-Mar-yyyy" in style 1.
                    if (dateformat == 0)
                        datestr = String.Format("{0:d2}/{1:d2}/{2:d4}", results.HLWdd[index], results.HLWmm[index], results.HLWyy[index]);
                    else if (dateformat == 1)
                        datestr = String.Format("{0:d2}-{1}-{2:d4}", results.HLWdd[index], mthShort[results.HLWmm[index]], results.HLWyy[index]);
                    else if (dateformat == 2)
                        datestr = String.Format("{0:d2}/{1:d2}/{2:d4}", results.HLWmm[index], results.HLWdd[index], results.HLWyy[index]);
                    else if (dateformat == 3)
                        datestr = String.Format("{0} {1:d2}, {2:d4}", mthShort[results.HLWmm[index]], results.HLWdd[index], results.HLWyy[index]);
                    else //(dateformat == 4)
                        datestr = String.Format("{0:d4}/{1:d2}/{2:d2}", results.HLWyy[index], results.HLWmm[index], results.HLWdd[index]);

                    // Hour and minute are zero-padded to two digits, so 7:05 prints as "07:05".
                    timestr = String.Format("{0:d2}:{1:d2}", results.HLWhr[index], results.HLWmn[index]);
                    // Each row is a leading space, the date, two spaces, the time, two spaces and
                    // the padded height.
                    resultsString = resultsString + " " + datestr + "  " + timestr + "  " + precision + "\n";
                }
            }

            // Now the full title string
            if (results.FMTdatum == 1)
                shortdatumname = results.META_primaryDatumName;
            else
                shortdatumname = results.META_secondaryDatumName;

            // The title names the primary datum only when FMTdatum is 1; any other value names the
            // secondary datum.
            if (results.FMTunits == 1)
                unitstr = "Metres";
            else
                unitstr = "Feet";

            // The full time zone name is used in the title, whereas the statistics report uses
            // META_timeZoneName.
            tzName = results.META_timeZoneNameFull;

            // Title for the results
            titleString = "Location: " + results.META_portname + " ; Datum: " + shortdatumname + " ; T-Zone: " + tzName + " ; Units: " + unitstr;

            return 0;
        }

        /// <summary>
        /// Writes equal-interval data as one comma-separated row per day: the date, an optional
        /// moon code, then every value for that day. The start date comes from IVLdd/IVLmm/IVLyy
        /// and advances one day per row. The row width is fixed by the interval, so the number of
        /// values read per row is always perline, independent of count.
        /// </summary>
        public static int IntervalToString2(CResults results, ref string resultsString, ref string titleString, int dateformat = 0, bool showmoons = false)
        {
            int day, month, year, hour, minute, count, interval;
            double tunit, secondaryDatumShift;
            int perline;

            day = results.IVLdd; month = results.IVLmm; year = results.IVLyy;
            hour = results.IVLhr; minute = results.IVLmn;
            count = results.IVLcount;
            interval = results.IVLinterval;

            // Integer division gives values per day. An interval of 30 gives 48 values, 10 gives
            // 144, and 7 gives 205, dropping the remainder. The interval must be positive or this
            // line divides by zero.
            perline = 24 * 60 / interval;

            // A single CMoonPhase instance serves every row; it is only asked for a phase code per
            // date.
            CMoonPhase mp = new CMoonPhase();
            int moonphase = -1;
            string moonstring = "";
            if (results.FMTunits == 1)
                tunit = 1.0;        // Metres
            else
                tunit = 3.2808399;  // Feet

            if (results.FMTdatum == 2)
                secondaryDatumShift = results.META_secondaryDatumValue;
            else
                secondaryDatumShift = 0.0;

            string precision;
            string datestr;
            List<string> lst = new List<string>();  // List of strings to be built and then concatenated

            // Create the results string
            resultsString = "";
            if (results.META_haslocation)
                lst.Add("Geographic Location: " + results.META_location + "\n");
            if (showmoons)
                lst.Add("Moon's Phase: NM=New Moon, FQ=First Quarter, FM=Full Moon, LQ=Last Quarter, NO=Not a primary phase\n");

            // Unlike the other layouts, this one states the interval and the per-line count in a
            // header line.
            lst.Add(string.Format("Data interval is {0} minutes, therefore {1} data values per line\n", interval, perline));

            // The loop has no increment clause: i moves forward by perline at the bottom of each
            // iteration, one day's worth of samples.
            for (int i = 0; i < count;)
            {
                string str = "";
                if (dateformat == 0)
                    datestr = String.Format("{0:d2}/{1:d2}/{2:d4}", day, month, year);
                else if (dateformat == 1)
                    datestr = String.Format("{0:d2}-{1}-{2:d4}", day, mthShort[month], year);
                else if (dateformat == 2)
                    datestr = String.Format("{0:d2}/{1:d2}/{2:d4}", month, day, year);  // US date style
                else if (dateformat == 3)
                    datestr = String.Format("{0} {1:d2}, {2:d4}", mthShort[month], day, year);
                else
                    datestr = String.Format("{0:d4}/{1:d2}/{2:d2}", year, month, day);

                if (showmoons)
                {
                    // MoonPhaseCheck codes 0-4 map to NO, NM, FQ, FM and LQ, matching the legend
                    // added above. In this layout, code 0 is written as NO rather than left blank.
                    moonphase = mp.MoonPhaseCheck(day, month, year);
                    if (moonphase == 0) moonstring = ",NO";
                    if (moonphase == 1) moonstring = ",NM";
                    if (moonphase == 2) moonstring = ",FQ";
                    if (moonphase == 3) moonstring = ",FM";
                    if (moonphase == 4) moonstring = ",LQ";
                }

                str = datestr + moonstring;
                // Reads IVLz[i] through IVLz[i + perline - 1], so with 48 values per line, row two
                // covers indices 48 to 95.
                for (int j = i; j < i + perline; j++)
                {
                    double val = tunit * (results.IVLz[j] + secondaryDatumShift);

                    if (results.FMTprecision == 1)
                        precision = String.Format("{0:F1}", val);
                    else if (results.FMTprecision == 2)
                        precision = String.Format("{0:F2}", val);
                    else
                        precision = String.Format("{0:F3}", val);

                    // No padding is used here; values are bare numbers separated by commas for
                    // spreadsheet-style output.
                    str = str + "," + precision;
                }
                str += "\n";

                lst.Add(str);
                // Adding 1440 minutes moves the date counters forward exactly one day. Hour and
                // minute are passed by ref as well but are never printed in this layout.
                CPredict.IncrementDayCounters(ref year, ref month, ref day, ref hour, ref minute, 24 * 60);
                i = i + perline;
            }
            // Joining the collected pieces once at the end avoids rebuilding the growing string on
            // every row.
            resultsString = string.Concat(lst);

            // Now the full title string
            string shortdatumname;
            string unitstr;
            if (results.FMTdatum == 1)
                shortdatumname = results.META_primaryDatumName;
            else
                shortdatumname = results.META_secondaryDatumName;

            if (results.FMTunits == 1)
                unitstr = "Metres";
            else
                unitstr = "Feet";

            string tzName = results.META_timeZoneNameFull;

            // Title for the results
            titleString = "Location: " + results.META_portname + " ; Datum: " + shortdatumname + " ; T-Zone: " + tzName + " ; Units: " + unitstr;

            return 0;
        }

        /// <summary>
        /// Entry point for equal-interval predictions. Layout 2 delegates to the daily-row builder,
        /// and layout 3 returns 1 with a message because the top-20 report needs high/low water
        /// data. Layouts 0 and 1 write one line per sample, with the time advancing by IVLinterval
        /// minutes per line from the stored start time.
        /// </summary>
        public static int IntervalToString(CResults results, out string resultsString, out string titleString, int layout = 0, int dateformat = 0, bool showmoons = false)
        {
            int day, month, year, hour, minute, count, interval;
            double tunit, secondaryDatumShift;
            string shortdatumname, unitstr, tzName;
            string precision;
            string datestr;

            // The out parameters are assigned up front because the delegating path passes them on
            // as ref arguments, which must already be assigned.
            resultsString = "";
            titleString = "";

            if (layout == 2)
                return IntervalToString2(results, ref resultsString, ref titleString, dateformat, showmoons);
            if (layout == 3)
            {
                titleString = "Location: " + results.META_portname;
                resultsString = "Top 20 highest and lowest tides not abailable for equal interval data.\n\nCompute high and low waters, or select a different layout by clicking on Format Text Output.";
                return 1;
            }

            // Local copies of the start date and time are stepped forward, so the stored start
            // values in results stay as they were.
            day = results.IVLdd; month = results.IVLmm; year = results.IVLyy;
            hour = results.IVLhr; minute = results.IVLmn;
            count = results.IVLcount;
            interval = results.IVLinterval;

            CMoonPhase mp = new CMoonPhase();
            int moonphase = -1;
            string moonstring = "";
            if (results.FMTunits == 1)
                tunit = 1.0;        // Metres
            else
                tunit = 3.2808399;  // Feet

            if (results.FMTdatum == 2)
                secondaryDatumShift = results.META_secondaryDatumValue;
            else
                secondaryDatumShift = 0.0;

            // Create the results string
            List<string> lst = new List<string>();  // List of strings to be built and then concatenated
            if (results.META_haslocation)
                lst.Add("Geographic Location: " + results.META_location + "\n");
            if (showmoons)
                lst.Add("Moon's Phase: NM=New Moon, FQ=First Quarter, FM=Full Moon, LQ=Last Quarter\n");

            // Each sample produces one line. The date and time printed for sample i are the start
            // time plus i times the interval.
            for (int i = 0; i < count; i++)
            {
                double val = tunit * (results.IVLz[i] + secondaryDatumShift);

                // Layout 0 pads numbers to widths 6, 7 or 8 for aligned columns; layout 1 writes
                // them bare because commas separate the fields.
                if (layout == 0)
                {
                    if (results.FMTprecision == 1)
                        precision = String.Format("{0,6:f1}", val);
                    else if (results.FMTprecision == 2)
                        precision = String.Format("{0,7:f2}", val);
                    else
                        precision = String.Format("{0,8:f3}", val);
                }
                else
                {
                    if (results.FMTprecision == 1)
                        precision = String.Format("{0:f1}", val);
                    else if (results.FMTprecision == 2)
                        precision = String.Format("{0:f2}", val);
                    else
                        precision = String.Format("{0:f3}", val);
                }

                if (dateformat == 0)
                    datestr = String.Format("{0:d2}/{1:d2}/{2:d4}", day, month, year);
                else if (dateformat == 1)
                    datestr = String.Format("{0:d2}-{1}-{2:d4}", day, mthShort[month], year);
                else if (dateformat == 2)
                    datestr = String.Format("{0:d2}/{1:d2}/{2:d4}", month, day, year);
                else if (dateformat == 3)
                    datestr = String.Format("{0} {1:d2}, {2:d4}", mthShort[month], day, year);
                else
                    datestr = String.Format("{0:d4}/{1:d2}/{2:d2}", year, month, day);

                if (showmoons)
                {
                    moonphase = mp.MoonPhaseCheck(day, month, year);
                    // Phase 0 clears the marker so non-primary days carry no code. The other codes
                    // get three spaces in the padded layout or a leading comma in the
                    // comma-separated layout.
                    if (moonphase == 0) moonstring = "";
                    if (moonphase == 1) moonstring = layout == 0 ? "   NM" : ",NM";
                    if (moonphase == 2) moonstring = layout == 0 ? "   FQ" : ",FQ";
                    if (moonphase == 3) moonstring = layout == 0 ? "   FM" : ",FM";
                    if (moonphase == 4) moonstring = layout == 0 ? "   LQ" : ",LQ";
                }

                // The moon marker, when present, is appended after the height, so the first four
                // fields keep the same positions with or without moons.
                if (showmoons)
                {
                    if (layout == 0)
                        lst.Add(String.Format("{0}  {1:d2}:{2:d2} {3}{4}\n", datestr, hour, minute, precision, moonstring));
                    else if (layout == 1)
                        lst.Add(String.Format("{0},{1:d2}:{2:d2},{3}{4}\n", datestr, hour, minute, precision, moonstring));
                }
                else
                {
                    if (layout == 0)
                        lst.Add(String.Format("{0}  {1:d2}:{2:d2} {3}\n", datestr, hour, minute, precision));
                    else if (layout == 1)
                        lst.Add(String.Format("{0},{1:d2}:{2:d2},{3}\n", datestr, hour, minute, precision));
                }

                // Steps the local date and time by one interval after the line is written, rolling
                // over hours, days and months inside CPredict.
                CPredict.IncrementDayCounters(ref year, ref month, ref day, ref hour, ref minute, interval);
            }

            resultsString = string.Concat(lst);

            // Now the full title string
            if (results.FMTdatum == 1)
                shortdatumname = results.META_primaryDatumName;
            else
                shortdatumname = results.META_secondaryDatumName;

            if (results.FMTunits == 1)
                unitstr = "Metres";
            else
                unitstr = "Feet";

            tzName = results.META_timeZoneNameFull;

            // Title for the results
            titleString = "Location: " + results.META_portname + " ; Datum: " + shortdatumname + " ; T-Zone: " + tzName + " ; Units: " + unitstr;

            return 0;
        }

        /// <summary>
        /// Builds one comma-separated row per day from high/low water data: date, moon code, then a
        /// time,height pair for each tide that day. For high-water-only or low-water-only data, it
        /// then revisits each day row and pads single tides into morning or afternoon column
        /// positions, or appends warnings. Returns 9 if any warning was added, otherwise 0.
        /// </summary>
        public static int HLWToStringLayout2(CResults results, ref string resultsString, ref string titleString, int dateformat, bool showmoons)
        {
            int waterCount = results.HLWcount;
            double tunit, secondaryDatumShift;
            string precision, timestr, datestr = "", shortdatumname, unitstr;
            int highLowCounter = 0;

            CMoonPhase mp = new CMoonPhase();
            int moonphase = -1;
            string moonstring = "";
            if (results.FMTunits == 1)
                tunit = 1.0;        // Metres
            else
                tunit = 3.2808399;  // Feet

            if (results.FMTdatum == 2)
                secondaryDatumShift = results.META_secondaryDatumValue;
            else
                secondaryDatumShift = 0.0;

            // Create the results string
            List<string> lst = new List<string>();  // List of strings to be built and then concatenated
            // odx counts the header lines added before the day rows, so day row i is list entry i
            // + odx in the padding pass below. Any new header line must increment it.
            int odx = 0;
            if (results.META_haslocation)
            {
                lst.Add("Geographic Location: " + results.META_location + "\n"); 
                odx++;
            }

            if (showmoons)
            {
                lst.Add("Moon's Phase: NM=New Moon, FQ=First Quarter, FM=Full Moon, LQ=Last Quarter, NO=Not a primary phase\n");
                odx++;
            }
            if (results.stored == EPredType.PRED_HW)
            {
                lst.Add("High Water Data only\n");
                odx++;
            }
            if (results.stored == EPredType.PRED_LW)
            {
                lst.Add("Low Water Data only\n");
                odx++;
            }

            string str = "";
            int morningWaters = 0;
            int afternoonWaters = 0;

            // save morn/aftern water counts in the body of the table
            int[] seria = new int[366 * 5];
            int[] serib = new int[366 * 5];
            int serindex = 0;

            int lastDate = -1;
            for (int i = 0; i < waterCount; i++)
            {
                // A new row starts whenever the day of month differs from the previous entry's, so
                // consecutive entries on the same day share one row.
                if (results.HLWdd[i] != lastDate)
                {
                    lastDate = results.HLWdd[i];
                    str = "";
                    morningWaters = 0;
                    afternoonWaters = 0;

                    if (showmoons)
                    {
                        moonphase = mp.MoonPhaseCheck(results.HLWdd[i], results.HLWmm[i], results.HLWyy[i]);
                        if (moonphase == 0) moonstring = "NO";
                        if (moonphase == 1) moonstring = "NM";
                        if (moonphase == 2) moonstring = "FQ";
                        if (moonphase == 3) moonstring = "FM";
                        if (moonphase == 4) moonstring = "LQ";
                    }

                    if (dateformat == 0)
                        datestr = string.Format("{0:d2}/{1:d2}/{2:d4}", results.HLWdd[i], results.HLWmm[i], results.HLWyy[i]);
                    else if (dateformat == 1)
                        datestr = string.Format("{0:d2}-{1}-{2:d4}", results.HLWdd[i], mthShort[results.HLWmm[i]], results.HLWyy[i]);
                    else if (dateformat == 2)
                        datestr = string.Format("{0:d2}/{1:d2}/{2:d4}", results.HLWmm[i], results.HLWdd[i], results.HLWyy[i]);
                    else if (dateformat == 3)
                        datestr = string.Format("{0} {1:d2}, {2:d4}", mthShort[results.HLWmm[i]], results.HLWdd[i], results.HLWyy[i]);
                    else
                        datestr = string.Format("{0:d4}/{1:d2}/{2:d2}", results.HLWyy[i], results.HLWmm[i], results.HLWdd[i]);

                    // The row prefix always has the moon field, left empty when moons are off, so
                    // the time columns start at the same field position either way.
                    str = datestr + "," + moonstring + ",";
                }
                double val = tunit * (results.HLWz[i] + secondaryDatumShift);

                if (results.FMTprecision == 1)
                    precision = string.Format("{0:F1}", val);
                else if (results.FMTprecision == 2)
                    precision = string.Format("{0:F2}", val);
                else
                    precision = string.Format("{0:F3}", val);

                timestr = String.Format("{0:d2}:{1:d2}", results.HLWhr[i], results.HLWmn[i]);
                // Hours 0-11 count as morning and 12-23 as afternoon for the padding and warning
                // checks.
                if (results.HLWhr[i] < 12)
                    morningWaters++;
                else
                    afternoonWaters++;

                str = str + timestr + "," + precision;
                // Checking i against the last index first keeps HLWdd[i + 1] inside the array. The
                // row is closed and stored when the next entry is on a different day or there is
                // none.
                if (i != waterCount - 1 && results.HLWdd[i + 1] == results.HLWdd[i])
                {
                    str = str + ",";
                }
                else
                {
                    str = str + "\n";
                    lst.Add(str);
                    seria[serindex] = morningWaters;
                    serib[serindex] = afternoonWaters;
                    serindex++;

                }
            }

            // Now go back through and add in warnings and adjust the list by
            // adding in the extra commas required.
            if (results.stored == EPredType.PRED_HW || results.stored == EPredType.PRED_LW)
            {
                // CountMaxPerDay is called here, before HLWmaxperday is read for the warning
                // below.
                results.CountMaxPerDay();

                if (results.HLWmaxperday > 2)
                {
                    MessageBox.Show("One or more days has over 2 tides on it.  No am/pm checking has been done.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // serindex equals the number of day rows added, so this pass visits each day row
                // once.
                for (int i = 0; i < serindex; i++)
                {

                    int listindex = i + odx;
                    // A lone morning tide gets two empty cells before the newline, filling the
                    // afternoon slot: "d,m,t,v\n" becomes "d,m,t,v,,\n".
                    if (seria[i] == 1 && serib[i] == 0)
                    {
                        int len = lst[listindex].Length;
                        lst[listindex] = lst[listindex].Insert(len - 1, ",,");
                    }
                    if (seria[i] == 0 && serib[i] == 1)
                    {
                        // A lone afternoon tide gets two empty cells before its time. The first
                        // search finds the comma after the date, the second the comma after the
                        // moon code, and inserting there turns "d,m,t,v\n" into "d,m,,,t,v\n".
                        int com = lst[listindex].IndexOf(',', datestr.Length);
                        com = lst[listindex].IndexOf(',', com + 1);
                        lst[listindex] = lst[listindex].Insert(com, (",,"));
                    }

                    // Warnings are inserted at length - 1 so they sit just before the newline and
                    // each row still ends with "\n".
                    if (seria[i] == 2 && serib[i] == 0)
                    {
                        int len = lst[listindex].Length;
                        lst[listindex] = lst[listindex].Insert(len - 1, ",WARNING - Both tides are morning tides");
                        highLowCounter = 9;
                    }

                    if (seria[i] == 0 && serib[i] == 2)
                    {
                        int len = lst[listindex].Length;
                        lst[listindex] = lst[listindex].Insert(len - 1, ",WARNING - Both tides are afternoon tides");
                        highLowCounter = 9;
                    }

                    // This check is independent of the two above, so a day with three tides gets
                    // this warning in addition to any other that applies.
                    if (seria[i] + serib[i] > 2)
                    {
                        int len = lst[listindex].Length;
                        lst[listindex] = lst[listindex].Insert(len - 1, ",WARNING - More than 2 tides on this day");
                        highLowCounter = 9;
                    }
                }
            }

            resultsString = string.Concat(lst);

            // Now the full title string
            if (results.FMTdatum == 1)
                shortdatumname = results.META_primaryDatumName;
            else
                shortdatumname = results.META_secondaryDatumName;

            if (results.FMTunits == 1)
                unitstr = "Metres";
            else
                unitstr = "Feet";

            string tzName = results.META_timeZoneNameFull;

            // Title for the results
            titleString = "Location: " + results.META_portname + " ; Datum: " + shortdatumname + " ; T-Zone: " + tzName + " ; Units: " + unitstr;


            // 9 signals to the caller that at least one day row carries a warning; otherwise 0.
            return highLowCounter;
        }

        /// <summary>
        /// Entry point for high/low water predictions. Layout 2 goes to the daily-row table and
        /// layout 3 to the top-20 extremes, and their return codes are passed straight back.
        /// Layouts 0 and 1 write one line per tide with date, time, height and an optional moon
        /// code.
        /// </summary>
        public static int HLWToString(CResults results, out string resultsString, out string titleString, int layout = 0, int dateformat = 0, bool showmoons = false)
        {
            int waterCount = results.HLWcount;
            double tunit, secondaryDatumShift;
            string shortdatumname, unitstr, tzName;
            string precision, datestr;

            CMoonPhase mp = new CMoonPhase();
            int moonphase = -1;
            string moonstring = "";

            resultsString = "";
            titleString = "";

            // The delegating paths return before the unit and datum settings below are read; each
            // helper works these out for itself.
            if (layout == 2)
                return HLWToStringLayout2(results, ref resultsString, ref titleString, dateformat, showmoons);

            if (layout == 3)  // Top 20 highest and lowest
                return TopTurningPoints(results, ref resultsString, ref titleString, dateformat);

            if (results.FMTunits == 1)
                tunit = 1.0;        // Metres
            else
                tunit = 3.2808399;  // Feet

            if (results.FMTdatum == 2)
                secondaryDatumShift = results.META_secondaryDatumValue;
            else
                secondaryDatumShift = 0.0;

            // Create the results string
            List<string> lst = new List<string>();  // List of strings to be built and then concatenated
            if (results.META_haslocation)
                lst.Add("Geographic Location: " + results.META_location + "\n");

            if (showmoons)
                lst.Add("Moon's Phase: NM=New Moon, FQ=First Quarter, FM=Full Moon, LQ=Last Quarter\n");

            if (results.stored == EPredType.PRED_HW)
                lst.Add("High Water Data only\n");
            if (results.stored == EPredType.PRED_LW)
                lst.Add("Low Water Data only\n");

            // Only one advisory is added: the more-than-5-tides note takes precedence over the
            // am/pm slot note when both apply.
            if (results.HLWmaxperday > 5)
                lst.Add("\nSome days have more than 5 tides so tide tables will not show all tides\n\n");
            else if (results.slotIssueIndex.Count > 0)
                lst.Add("\nSome days have two morning or two afternoon tides of the same type.\n Selecting an am/pm style tide table will ask if you want data adjusted.\n\n");

            for (int i = 0; i < waterCount; i++)
            {
                // Same conversion as the other formatters: the datum shift is added first, then
                // the unit factor is applied.
                double val = tunit * (results.HLWz[i] + secondaryDatumShift);

                if (layout == 0)
                {
                    if (results.FMTprecision == 1)
                        precision = String.Format("{0,6:f1}", val);
                    else if (results.FMTprecision == 2)
                        precision = String.Format("{0,7:f2}", val);
                    else
                        precision = String.Format("{0,8:f3}", val);
                }
                else
                {
                    if (results.FMTprecision == 1)
                        precision = String.Format("{0:f1}", val);
                    else if (results.FMTprecision == 2)
                        precision = String.Format("{0:f2}", val);
                    else
                        precision = String.Format("{0:f3}", val);
                }

                if (showmoons)
                {
                    moonphase = mp.MoonPhaseCheck(results.HLWdd[i], results.HLWmm[i], results.HLWyy[i]);
                    // Moon phase is looked up per tide from that tide's own date, so every line of
                    // the same day gets the same code.
                    if (moonphase == 0) moonstring = "";
                    if (moonphase == 1) moonstring = layout == 0 ? "   NM" : ",NM";
                    if (moonphase == 2) moonstring = layout == 0 ? "   FQ" : ",FQ";
                    if (moonphase == 3) moonstring = layout == 0 ? "   FM" : ",FM";
                    if (moonphase == 4) moonstring = layout == 0 ? "   LQ" : ",LQ";

                }

                if (dateformat == 0)
                    datestr = String.Format("{0:d2}/{1:d2}/{2:d4}", results.HLWdd[i], results.HLWmm[i], results.HLWyy[i]);
                else if (dateformat == 1)
                    datestr = String.Format("{0:d2}-{1}-{2:d4}", results.HLWdd[i], mthShort[results.HLWmm[i]], results.HLWyy[i]);
                else if (dateformat == 2)
                    datestr = String.Format("{0:d2}/{1:d2}/{2:d4}", results.HLWmm[i], results.HLWdd[i], results.HLWyy[i]);
                else if (dateformat == 3)
                    datestr = string.Format("{0} {1:d2}, {2:d4}", mthShort[results.HLWmm[i]], results.HLWdd[i], results.HLWyy[i]);
                else
                    datestr = string.Format("{0:d4}/{1:d2}/{2:d2}", results.HLWyy[i], results.HLWmm[i], results.HLWdd[i]);

                if (showmoons)
                {
                    if (layout == 0)
                        lst.Add(String.Format("{0}  {1:d2}:{2:d2} {3}{4}\n", datestr, results.HLWhr[i], results.HLWmn[i], precision, moonstring));
                    else if (layout == 1)
                        lst.Add(String.Format("{0},{1:d2}:{2:d2},{3}{4}\n", datestr, results.HLWhr[i], results.HLWmn[i], precision, moonstring));
                }
                else
                {
                    if (layout == 0)
                        lst.Add(String.Format("{0}  {1:d2}:{2:d2} {3}\n", datestr, results.HLWhr[i], results.HLWmn[i], precision));
                    else if (layout == 1)
                        lst.Add(String.Format("{0},{1:d2}:{2:d2},{3}\n", datestr, results.HLWhr[i], results.HLWmn[i], precision));
                }
            }


            resultsString = string.Concat(lst);

            // Now the full title string
            if (results.FMTdatum == 1)
                shortdatumname = results.META_primaryDatumName;
            else
                shortdatumname = results.META_secondaryDatumName;

            if (results.FMTunits == 1)
                unitstr = "Metres";
            else
                unitstr = "Feet";

            tzName = results.META_timeZoneNameFull;

            // Title for the results
            titleString = "Location: " + results.META_portname + " ; Datum: " + shortdatumname + " ; T-Zone: " + tzName + " ; Units: " + unitstr;


            return 0;
        }

        /// <summary>
        /// Describes a port in text: its type and harmonics source, position, time zone, datums,
        /// the prediction types available, status text, optional long name and notes on complex
        /// tides. The title is always set from PortName.
        /// </summary>
        public static void PortInformation(CPort port, out string resultsString, out string titleString)
        {
            string str = "Not set";
            resultsString = "";

            titleString = "Information for location: " + port.PortName;

            // PortType 1 is a standard port, 2 a secondary port and 4 user defined; any other
            // value leaves the type text as "Not set". nswc > 0 adds the shallow water corrections
            // note.
            if (port.PortType == 1)    // Direct port
            {
                if (port.nswc > 0)
                    str = "Type of port:  Standard port\nHarmonics:     Integrated (with Shallow Water Corrections)\n\n";
                else
                    str = "Type of port:  Standard port\nHarmonics:     Integrated\n\n";
            }
            else if (port.PortType == 2)    // Secondary port
            {
                str = "Type of port:  Secondary port\nData based on: " + port.RefPortName + "\n\n";

            }
            else if (port.PortType == 4)    // User defined port
            {
                if (port.nswc > 0)
                    str = "Type of port:  Standard port\nHarmonics:     User Defined (with Shallow Water Corrections)\n\n";
                else
                    str = "Type of port:  Standard port\nHarmonics:     User Defined\n\n";
            }
            resultsString = resultsString + str;


            if (port.HasGeoLocation)
            {
                // Degrees are padded to three digits and minutes to two, so 5 degrees 3 minutes
                // north prints as "005° 03' N".
                str = string.Format("Latitude:      {0:d3}° {1:d2}' {2}\n" + "Longitude:     {3:d3}° {4:d2}' {5}\n",
                    port.LatDeg, port.LatMin, port.LatNS, port.LngDeg, port.LngMin, port.LngEW);
            }
            else
            {
                str = "Latitude:      No geo-location information available\n" +
                        "Longitude:     No geo-location information available\n\n";
            }
            resultsString = resultsString + str;

            string tzstr = port.TZoneString();
            string tzline;
            // The explanatory note on sign convention is added for any zone string other than
            // "UTC".
            if (tzstr == "UTC")
               tzline = "Time Zone:     " + tzstr + "\n\n";
            else
                tzline = "Time Zone:     " + tzstr + "\n\n" + "* Time zone is given in the standard tide table convention. "+
                    "For example a time zone of -0100 means the location is UTC+1hr and you subtract 1 hour to get "+
                    "tidal data back into UTC.\n\n";

            resultsString = resultsString + tzline;

            str = "Primary Datum:   " + port.MainDatumName + "\n";
            resultsString = resultsString + str;

            string full;
            // Known abbreviations are expanded to full names; any other secondary datum name is
            // printed as given.
            if (port.SecondaryDatumName == "ODN")
                full = "Ordnance Datum (Newlyn)";
            else if (port.SecondaryDatumName == "ODB")
                full = "Ordnance Datum (Belfast)";
            else if (port.SecondaryDatumName == "ODD")
                full = "Ordnance Datum (Dublin)";
            else if (port.SecondaryDatumName == "ODL")
                full = "Ordnance Datum (Local)";
            else if (port.SecondaryDatumName == "XXX")
                full = "No secondary datum available";
            else if (port.SecondaryDatumName == "SEC")
                full = "THIS SHOULD NEVER HAPPEN.  IF SEC, THEN SHOULD CONTAIN FULL NAME";
            else
                full = port.SecondaryDatumName;
                
            str = "Secondary Datum: " + full + "\n";
            resultsString = resultsString + str;

            // A positive value is written as that distance below the main datum, and a negative
            // one as its absolute value above: -0.25 prints "0.25 metres above".
            if (port.SecondaryDatumValue >= 0.0)
                str = string.Format("                 {0:f2} metres below {1}\n\n", port.SecondaryDatumValue, port.MainDatumName);
            else
                str = string.Format("                 {0:f2} metres above {1}\n\n", Math.Abs(port.SecondaryDatumValue), port.MainDatumName);

            // The offset line is dropped when the value is within 0.0001 of 999.99 or the datum
            // name is "XXX", leaving a blank line instead.
            if (Math.Abs(port.SecondaryDatumValue - 999.99) < 0.0001 ||
                port.SecondaryDatumName == "XXX")
                resultsString = resultsString + "\n";
            else
                resultsString = resultsString + str;

            // PredTypesAvailable returns bit flags, read here as 8 high and low water, 1 equal
            // interval, 4 high water only, 2 low water only and 16 statistics.
            int available = port.PredTypesAvailable();
            resultsString = resultsString + "Tidal prediction types available:\n";
            resultsString = resultsString + "   High and Low Water Levels: " + ( (available & 8) > 0 ? "Yes\n" : "No\n");
            resultsString = resultsString + "   Equal Time Interval:       " + ( (available & 1) > 0 ? "Yes\n" : "No\n");
            resultsString = resultsString + "   High Water Levels Only:    " + ( (available & 4) > 0 ? "Yes\n" : "No\n");
            resultsString = resultsString + "   Low Water Levels Only:     " + ( (available & 2) > 0 ? "Yes\n" : "No\n");
            resultsString = resultsString + "   General Statistics:        " + ( (available & 16) > 0 ? "Yes\n" : "No\n");

            str = "\nPort Status Text: " + port.portStatusText + "\n";
            resultsString = resultsString + str;

            // The long name line appears only when portLongName is non-empty; a null value would
            // also pass this test.
            if (port.portLongName != "")
            {
                str = "\nPort Long Name:   " + port.portLongName + "\n";
                resultsString = resultsString + str;

            }

            // Add a comment string about complex tidal behaviour

            if (port.PortType == 1 || port.PortType == 4)
            {
                // The complex-tide notes apply only to standard or user-defined ports. PortRef 1
                // and 9 select the two notes, and any other value adds nothing.
                if (port.PortRef == 1)
                {
                    resultsString = resultsString + "\nThis port can exhibit complex tidal behaviour.  In situations where " +
                        "more than five days per day are computed, the software will attempt to pick out the primary " +
                        "tides. The algorithm used will identify the first high water and/or first low water. Note " +
                        "that this may not always be the highest high water or lowest low water in that tidal cycle.\n";
                }

                if (port.PortRef == 9)
                {
                    resultsString = resultsString + "\nThis port can exhibit very complex tidal behaviour.  The software is unable " +
                        "to identify the principle high and low waters and therefore many of the tide tables will not be " +
                        "available for this location.\n";
                }
            }
        }

        /// <summary>
        /// Writes a statistics report in the chosen units and datum. It prints header details,
        /// extreme levels for the period and overall, mean spring/neap and mean high/low levels,
        /// ranges and tide parameters. Values at or below -999.8 are treated as absent and their
        /// lines skipped, and high-only or low-only ports omit the levels they cannot supply.
        /// </summary>
        public static void StatsToString(CStats stats, out string resultsString, out string titleString)
        {
            // Do conversions
            double tmp1, tmp2, tmp3, tmp4;

            // Avoid a few magic numbers here
            double multiplier = 1.0;
            string unitstr = "m";
            // Only FMT_units 2 switches to feet. The factor here is 3.28084 rather than the
            // 3.2808399 used by the tide formatters, so feet values can differ in later decimals.
            if (stats.FMT_units == 2)
            {
                multiplier = 3.28084;
                unitstr = "ft";
            }

            double secondaryDatumShift = 0.0;
            string primaryDatumName = stats.META_primaryDatumName;

            // Unlike the tide formatters, this one also swaps the datum name shown in the header
            // when the secondary datum is selected.
            if (stats.FMT_datum == 2)
            {
                secondaryDatumShift = stats.META_secondaryDatumShift;
                primaryDatumName = stats.META_secondaryDatumName;
            }

            resultsString = "";
            titleString = "Statistics for location: " + stats.portname;

            if (stats.strLocation == "")
                resultsString = resultsString + "Geo-Location:          Not known" + "\n";
            else
                resultsString = resultsString + "Geo-Location:          " + stats.strLocation + "\n";

            resultsString = resultsString + "Selected Period:       " + stats.strPeriod + "\n";
            resultsString = resultsString + "Status Information:    " + stats.META_statusInfo + "\n";
            resultsString = resultsString + "Datum of information:  " + primaryDatumName + "\n";
            resultsString = resultsString + "Additional Datum Info: " + stats.META_longDatumString + "\n";
            resultsString = resultsString + "Time Zone for Data:    " + stats.META_timeZoneName + "\n\n";

            // HW only or LW only applies when high/low water predictions are not available.
            bool hwonly = false;
            bool lwonly = false;
            // HW-only or LW-only is inferred only when bit 8 (high and low waters) is clear. A
            // port with bit 8 set prints both sides even if bits 4 or 2 are also set.
            if ((stats.PredTypesAvail & 8) == 0)
            {
                if ((stats.PredTypesAvail & 4) > 0)
                    hwonly = true;
                if ((stats.PredTypesAvail & 2) > 0)
                    lwonly = true;
            }

            string predstring = ((stats.PredTypesAvail & 8) > 0 ? "High/Low Waters   " : "") +
                                ((stats.PredTypesAvail & 1) > 0 ? "Fixed Interval   " : "") +
                                ((stats.PredTypesAvail & 4) > 0 ? "HW only   " : "") +
                                ((stats.PredTypesAvail & 2) > 0 ? "LW only   " : "");

            resultsString = resultsString + "Prediction Types:      " + predstring + "\n\n";

            // Shift is added before the unit factor. A HAT of 5.2 with shift 0.3 in feet gives 5.5
            // * 3.28084, about 18.04.
            tmp1 = (stats.HATperiod + secondaryDatumShift) * multiplier;
            tmp2 = (stats.LATperiod + secondaryDatumShift) * multiplier;
            tmp3 = (stats.HAT + secondaryDatumShift) * multiplier;
            tmp4 = (stats.LAT + secondaryDatumShift) * multiplier;

            // FMT_dps chooses 1 or 2 decimals; any other value gives 3. The 1-decimal branch alone
            // ends its last line with a blank line.
            if (stats.FMT_dps == 1)
            {
                if (!lwonly)
                    resultsString = resultsString + string.Format("Highest Tide in period:  {0,6:f1}", tmp1) + unitstr + " on " + stats.HATperiodDate + "\n";
                if (!hwonly)
                    resultsString = resultsString + string.Format("Lowest Tide in period:   {0,6:f1}", tmp2) + unitstr + " on " + stats.LATperiodDate + "\n";
                if (!lwonly)
                    resultsString = resultsString + string.Format("Highest Tide Possible:   {0,6:f1}", tmp3) + unitstr + " on " + stats.HATDate + "\n";
                if (!hwonly)
                    resultsString = resultsString + string.Format("Lowest Tide Possible:    {0,6:f1}", tmp4) + unitstr + " on " + stats.LATDate + "\n\n";
            }
            else if (stats.FMT_dps == 2)
            {
                if (!lwonly)
                    resultsString = resultsString + string.Format("Highest Tide in period:  {0,6:f2}", tmp1) + unitstr + " on " + stats.HATperiodDate + "\n";
                if (!hwonly)
                    resultsString = resultsString + string.Format("Lowest Tide in period:   {0,6:f2}", tmp2) + unitstr + " on " + stats.LATperiodDate + "\n";
                if (!lwonly)
                    resultsString = resultsString + string.Format("Highest Tide Possible:   {0,6:f2}", tmp3) + unitstr + " on " + stats.HATDate + "\n";
                if (!hwonly)
                    resultsString = resultsString + string.Format("Lowest Tide Possible:    {0,6:f2}", tmp4) + unitstr + " on " + stats.LATDate + "\n";
            }
            else  // 3 decimal places
            {
                if (!lwonly)
                    resultsString = resultsString + string.Format("Highest Tide in period:  {0,6:f3}", tmp1) + unitstr + " on " + stats.HATperiodDate + "\n";
                if (!hwonly)
                    resultsString = resultsString + string.Format("Lowest Tide in period:   {0,6:f3}", tmp2) + unitstr + " on " + stats.LATperiodDate + "\n";
                if (!lwonly)
                    resultsString = resultsString + string.Format("Highest Tide Possible:   {0,6:f3}", tmp3) + unitstr + " on " + stats.HATDate + "\n";
                if (!hwonly)
                    resultsString = resultsString + string.Format("Lowest Tide Possible:    {0,6:f3}", tmp4) + unitstr + " on " + stats.LATDate + "\n";
            }

            // Mean Springs Range tides
            resultsString = resultsString + "\n";
            // Sentinel values of -999.8 or lower fall below 0.25, so an absent influence value
            // never triggers this note.
            if (stats.ShallowWaterInfluence > 0.25)
                resultsString = resultsString + "The accuracy of the following statistics may be reduced due to the influence of" +
                    " shallow water effects which can create some unusual tidal characteristics.\n\n";

            tmp1 = (stats.MHWS + secondaryDatumShift) * multiplier;
            tmp2 = (stats.MHWN + secondaryDatumShift) * multiplier;
            tmp3 = (stats.MLWN + secondaryDatumShift) * multiplier;
            tmp4 = (stats.MLWS + secondaryDatumShift) * multiplier;

            // Mean levels always print with one decimal, whatever FMT_dps says.
            if (!lwonly)
                resultsString = resultsString + string.Format("Mean High Water Springs: {0,6:f1}" + unitstr + "\n", tmp1) +
                    string.Format("Mean High Water Neaps:   {0,6:f1}" + unitstr + "\n", tmp2);
            if (!hwonly)
                resultsString = resultsString + string.Format("Mean Low Water Neaps:    {0,6:f1}" + unitstr + "\n", tmp3) +
                    string.Format("Mean Low Water Springs:  {0,6:f1}" + unitstr + "\n", tmp4);

            // Mean high and low waters
            resultsString = resultsString + "\n";
            // Both means must be present; if either is at or below -999.8, neither line is
            // printed.
            if (stats.MHW > -999.8 && stats.MLW > -999.8)
            {
                tmp1 = (stats.MHW + secondaryDatumShift) * multiplier;
                tmp2 = (stats.MLW + secondaryDatumShift) * multiplier;
                resultsString = resultsString + string.Format("Mean High water:         {0,6:f1}" + unitstr + "\n", tmp1) +
                    string.Format("Mean Low Water:          {0,6:f1}" + unitstr + "\n\n", tmp2);
            }

            // Mean ranges
            if (!hwonly && !lwonly)
            {
                // Ranges are differences between two levels, so the datum shift cancels out and
                // only the unit factor is applied.
                tmp1 = stats.MeanRange * multiplier;
                tmp2 = stats.MeanSpringRange * multiplier;
                tmp3 = stats.MeanNeapRange * multiplier;

                // Only the mean range is checked against the sentinel; the spring and neap ranges
                // always print in this branch.
                if (stats.MeanRange > -999.8)
                    resultsString = resultsString + string.Format("Mean Range:              {0,6:f1}" + unitstr + "\n", tmp1);
                resultsString = resultsString + string.Format("Mean Spring Range:       {0,6:f1}" + unitstr + "\n", tmp2) +
                    string.Format("Mean Neap Range:         {0,6:f1}" + unitstr + "\n\n", tmp3);
            }

            // Tide parameters
            if (stats.TideType > -999.8)
                resultsString = resultsString + string.Format("Tide type:               {0,6:f3} ({1})\n", stats.TideType, stats.TideTypeString);
            if (stats.ShallowWaterInfluence > -999.8)
                resultsString = resultsString + string.Format("Shallow Water Influence: {0,6:f3} ({1})\n", stats.ShallowWaterInfluence, stats.SwiString);

            // Interval and age figures are printed only when the data time zone is exactly "UTC".
            if (stats.META_timeZoneName == "UTC")
            {
                if (stats.MHWI > -999.8)
                    resultsString = resultsString + string.Format("Mean High Water Interval:{0,6:F2} hours\n", stats.MHWI);
                if (stats.AgeOfTide > -999.8)
                    resultsString = resultsString + string.Format("Age of the tide:         {0,6:F2} hours\n", stats.AgeOfTide);
                // The diurnal age line also needs TideType above 1.5 as well as a present value.
                if (stats.AgeOfDiurnalTide > -999.8 && stats.TideType > 1.5)
                    resultsString = resultsString + string.Format("Age of diurnal tide:     {0,6:F2} hours\n", stats.AgeOfDiurnalTide);
            }



        }

        /// <summary>
        /// Appends licence details to whatever resultsString already holds, since it is passed by
        /// ref, and sets the title. Each licence field is used directly as an array index: type and
        /// network need 0-3, and the other fields need 0 or 1. Any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void LicenceInformation(CLicence lic, ref string resultsString, ref string titleString)
        {
            titleString = "Welcome to Valnevan-4 Tidal Calculation Software";
            string[] lt = { "Standard", "Custom/Publish", "UserData", "RALDAVEX Internal" };
            string[] net = { "None", "Up to 3 users", "Up to 5 users", "Unlimited within organisation" };
            string[] avail = { "Not available (contact RALDAVEX if required)", "Available" };
            string[] fd = { "Full version", "Demo version only" };
            string[] lp = { "No - all ports available", "Yes" };

            resultsString = resultsString + "LICENCE INFORMATION...\n\n" +
                "Software licenced to:  " + lic.LIC_CompanyName + "\n" +
               string.Format("Licence duration:      {0} to {1}\n", lic.LIC_StartYear, lic.LIC_EndYear) +
                "Licence type:          " + lt[lic.LIC_LicenceType] + "\n" +
                "Full / Demo:           " + fd[lic.LIC_Demo] + "\n" +
                "Network licence:       " + net[lic.LIC_Network] + "\n" +
                "Custom tide tables:    " + avail[lic.LIC_CustomTT] + "\n" +
                "Use own harmonics:     " + avail[lic.LIC_HC] + "\n" +
                "Limited ports:         " + lp[lic.LIC_LimitedPorts] + "\n";
            // The licensed port names are listed only when LimitedPorts is 1. LIC_NumPorts must
            // not exceed the length of LIC_Ports.
            if (lic.LIC_LimitedPorts == 1)
            {
                for (int i = 0; i < lic.LIC_NumPorts; i++)
                    resultsString = resultsString + "  > " + lic.LIC_Ports[i] + "\n";
            }
            // The demo caution is appended only when LIC_Demo is 1, matching the "Demo version
            // only" label chosen above.
            if (lic.LIC_Demo == 1)
                resultsString = resultsString + "\nThis is a demo version of Valnevan-4.  The software may reduce the "+
                    "accuracy of the predicted data.  Therefore it should not be used for any purpose other than to evaluate "+
                    "the functionality of the software.\n";

        }

    }

}
