/*
 * Loads daylight-saving periods from a DSTDATES.DAT text file into an in-memory table. It then
 * uses that table to describe one year's DST dates and to shift the event times held in a CResults
 * object. The constructor fills data, numdates, FirstTick and LastTick, and the three public
 * methods only read them. The file path is held in a static field, so the file search runs once
 * per process and later instances reuse its outcome. Any load failure leaves numdates at zero,
 * which every method treats as having no DST data.
 */
using System;
using System.IO;
using System.Windows;

namespace Melvovia {
    /// <summary>
    /// One row of the DST file: a period from a start moment to an end moment, during which local
    /// times are moved by shift hours.
    /// </summary>
    internal class CDstDate {
        /// <summary>
        /// Start of the period as year, month, day, hour and minute; seconds are always taken as
        /// zero.
        /// </summary>
        public int syy, smm, sdd, shr, smn;
        public int eyy, emm, edd, ehr, emn;
        /// <summary>
        /// Hours added to times inside the period, so 1.0 moves 14:30 to 15:30 and 0.5 moves it to
        /// 15:00.
        /// </summary>
        public double shift;
        /// <summary>
        /// Start and end moments as DateTime ticks, computed once at load so comparisons need no
        /// date rebuilding.
        /// </summary>
        public long sticks, eticks;
        public CDstDate() { }
    }

    internal class CDstDates {
        private const int MAXNUM = 100;
        /// <summary>
        /// Count of valid rows in data; entries at or beyond this index are ignored even if a
        /// failed load left objects there.
        /// </summary>
        public int numdates;
        public CDstDate[] data = new CDstDate[MAXNUM];
        private static string DST_filename;
        /// <summary>
        /// Start of the first row and end of the last row, in file order; both are zero when
        /// nothing loaded.
        /// </summary>
        public long FirstTick;
        public long LastTick;

        /// <summary>
        /// Both folder arguments are concatenated directly with the file name, so they need a
        /// trailing path separator to name a file inside the folder.
        /// </summary>
        public CDstDates(string _ProgDataFolder = "", string _ProgramPath = "") {
            // static-like behavior for filename check
            if (DST_filename == null) {
                // The program-data folder is tried first and the program folder second.
                DST_filename = _ProgDataFolder + "DSTDATES.DAT";
                if (!File.Exists(DST_filename)) {
                    DST_filename = _ProgramPath + "DSTDATES.DAT";
                    if (!File.Exists(DST_filename)) {
                        MessageBox.Show("No Daylight Saving Time file found.  This option will not be available.", "Valnevan Message");
                        // The empty path makes every later instance fail the File.Exists check
                        // below, so they load nothing without repeating this message.
                        DST_filename = "";
                        numdates = 0;
                        return;
                    }
                }
            }

            // Also covers the case where the file found by an earlier instance has since been
            // removed.
            if (!File.Exists(DST_filename)) {
                numdates = 0;
                return;
            }

            StreamReader inFile = new StreamReader(DST_filename);
            numdates = 0;

            while (!inFile.EndOfStream) {
                // Reaching 100 stored rows while lines remain ends the whole process rather than
                // dropping rows.
                if (numdates >= MAXNUM) {
                    MessageBox.Show("Daylight Saving data file too many lines", "Critical Error");
                    Environment.Exit(1);
                }

                string[] cols;
                try {
                    var line = inFile.ReadLine();
                    cols = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch {
                    MessageBox.Show("Problem reading the daylight savings time file therefore DST will not be available.  If you have manually edited this file, please check the format carefully.", "Critical Error");
                    numdates = 0;
                    inFile.Close();
                    return;
                }

                // Blank or space-only lines are skipped and do not count toward the limit.
                if (cols.Length == 0) continue;

                // Each line needs exactly 11 space-separated fields: start year, month, day, hour,
                // minute, then the same five for the end, then the shift, as in 2023 3 26 1 0 2023
                // 10 29 1 0 1.
                if (cols.Length != 11) {
                    MessageBox.Show("Problem reading the daylight savings time file therefore DST will not be available.  If you have manually edited this file, please check the format carefully.", "Critical Error");
                    numdates = 0;
                    inFile.Close();
                    return;
                }

                data[numdates] = new CDstDate();
                try {
                    data[numdates].syy = Convert.ToInt32(cols[0]);
                    data[numdates].smm = Convert.ToInt32(cols[1]);
                    data[numdates].sdd = Convert.ToInt32(cols[2]);
                    data[numdates].shr = Convert.ToInt32(cols[3]);
                    data[numdates].smn = Convert.ToInt32(cols[4]);
                    data[numdates].eyy = Convert.ToInt32(cols[5]);
                    data[numdates].emm = Convert.ToInt32(cols[6]);
                    data[numdates].edd = Convert.ToInt32(cols[7]);
                    data[numdates].ehr = Convert.ToInt32(cols[8]);
                    data[numdates].emn = Convert.ToInt32(cols[9]);
                    data[numdates].shift = Convert.ToDouble(cols[10]);

                    // An impossible date such as month 13 or day 31 in April makes the DateTime
                    // constructor throw, which the catch below turns into the same empty table as
                    // a bad number.
                    data[numdates].sticks = new DateTime(data[numdates].syy, data[numdates].smm, data[numdates].sdd, data[numdates].shr, data[numdates].smn, 0).Ticks;
                    data[numdates].eticks = new DateTime(data[numdates].eyy, data[numdates].emm, data[numdates].edd, data[numdates].ehr, data[numdates].emn, 0).Ticks;
                    numdates++;
                }
                catch {
                    MessageBox.Show("Problem reading the daylight savings time file therefore DST will not be available.  If you have manually edited this file, please check the format carefully.", "Critical Error");
                    numdates = 0;
                    inFile.Close();
                    return;
                }
            }

            if (numdates > 0) {
                FirstTick = data[0].sticks;
                // The covered range assumes the file lists periods in time order; AdjustResults
                // relies on it.
                LastTick = data[numdates-1].eticks;
            } else {
                FirstTick = 0;
                LastTick = 0;
            }

            inFile.Close();
        }

        /// <summary>
        /// Returns an empty string when nothing loaded. A year that matches no row reaches the
        /// complex-rules message, because matches stays 0.
        /// </summary>
        public string CreateDstStatement(int _yy, int option, bool dataAdjust) {
            if (numdates == 0) return "";

            // Indexed directly by day of month 1 to 31, so 22 gives nd; index 0 is only a filler.
            string[] suffix = { "xx", "st", "nd", "rd", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "st", "nd", "rd", "th", "th", "th", "th", "th", "th", "th", "st" };
            string[] months = { "xx", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

            // Option 0 selects the British Summer Time wording and any other value the generic
            // wording.
            string header = option == 0 ? "British Summer Time Dates for " : "Daylight Saving Time Dates for ";

            // Start matches count 1, end matches count 2; exactly one of each is required
            int matches = 0;

            int rs = -1;
            int re = -1;

            // A northern period such as 2023-03-26 to 2023-10-29 adds 1 and 2 on the same row, so
            // rs equals re. A southern year such as 2023 gets 2 from a row ending in April 2023
            // and 1 from a row starting in October 2023, so rs and re differ.
            for (int i=0; i<numdates; i++) {
                if (_yy == data[i].syy) {
                    rs = i;
                    matches++;
                }
                if (_yy == data[i].eyy) {
                    re = i;
                    matches += 2;
                }
            }

            if (matches != 3) {
                 return String.Format("Complex Daylight Saving Time rules exist for the year {0}", _yy);
            }

            string yearTenPart = String.Format("{0} : ", _yy);
            string suffixStr = dataAdjust ? " (data has been adjusted)" : " (for information only - data not adjusted)";

            string dsDate = "";
            // One row covers the whole period; otherwise the year starts inside the row re, which
            // ends it, and a new period opens at row rs and runs past 31st December.
            if (rs == re) {
                dsDate = String.Format("{0}{1} {2} to {3}{4} {5}",
                    data[rs].sdd, suffix[data[rs].sdd], months[data[rs].smm],
                    data[rs].edd, suffix[data[rs].edd], months[data[rs].emm]);
            } else {
                 dsDate = String.Format("1st January to {0}{1} {2} and {3}{4} {5} to 31st December",
                    data[re].edd, suffix[data[re].edd], months[data[re].emm],
                    data[rs].sdd, suffix[data[rs].sdd], months[data[rs].smm]);
            }

            return header + yearTenPart + dsDate + suffixStr;
        }

        /// <summary>
        /// Describes the first row whose start year equals _yy, returning an empty string if there
        /// is none. Years found by end year alone are not reported.
        /// </summary>
        public string CreateDstStatementOLD(int _yy, int option, bool dataAdjust) {
            string[] suffix = { "xx", "st", "nd", "rd", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "th", "st", "nd", "rd", "th", "th", "th", "th", "th", "th", "th", "st" };
            string[] months = { "xx", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

            string result = "";
            string header = option == 0 ? "British Summer Time Dates for " : "Daylight Saving Time Dates for ";

            bool foundIt = false;
            int i;
            int syear = 0;
            int eyear = 0;

            // Loop logic to find IF this year is handled by DST
            for (i = 0; i < numdates; i++) {
                if (_yy == data[i].syy) {
                    foundIt = true;
                    syear = data[i].syy;
                    eyear = data[i].eyy;
                    break;
                }
            }

            if (!foundIt) return result;

            string yearTenPart;
            // A period crossing the new year is labelled with both years, as in 2023/2024 : .
            if (syear == eyear) {
                yearTenPart = String.Format("{0} : ", syear);
            } else {
                yearTenPart = String.Format("{0}/{1} : ", syear, eyear);
            }

            // i still indexes the matching row, because the loop exited with break before
            // incrementing it.
            string dsDate = String.Format("{0}{1} {2} to {3}{4} {5}",
                data[i].sdd, suffix[data[i].sdd], months[data[i].smm],
                data[i].edd, suffix[data[i].edd], months[data[i].emm]);

            string suffixStr = dataAdjust ? " (data has been adjusted)" : " (for information only - data not adjusted)";

            result = header + yearTenPart + dsDate + suffixStr;
            return result;
        }

        /// <summary>
        /// Rewrites times in place and returns 0. It returns -1 for other prediction types, -2 with
        /// no DST data, and -3 or -4 when the first or last HLW entry lies outside FirstTick to
        /// LastTick.
        /// </summary>
        public int AdjustResults(ref CResults results) {
            if (results.stored != EPredType.PRED_HLW && results.stored != EPredType.PRED_HW && results.stored != EPredType.PRED_LW) return -1;
            if (numdates == 0) return -2;

            // check within allowable range
            long ticks;
            int N;

            N = 0;
            ticks = new DateTime(results.HLWyy[N], results.HLWmm[N], results.HLWdd[N], results.HLWhr[N], results.HLWmn[N], 0).Ticks;
            // Only the first and last entries are range-checked, which covers the rest only if the
            // entries are in time order.
            if (ticks < FirstTick || ticks > LastTick) return -3;

            DateTime dt;
            N = results.HLWcount - 1;
            ticks = new DateTime(results.HLWyy[N], results.HLWmm[N], results.HLWdd[N], results.HLWhr[N], results.HLWmn[N], 0).Ticks;
            if (ticks < FirstTick || ticks > LastTick) return -4;

            // NOW DO THE ADJUSTMENT
            N = 0;
            for (int i = 0; i < results.HLWcount; i++) {
                ticks = new DateTime(results.HLWyy[i], results.HLWmm[i], results.HLWdd[i], results.HLWhr[i], results.HLWmn[i], 0).Ticks;
                // Searching starts from the row matched for the previous entry, so entries must be
                // in ascending time for later periods to be found. The strict comparisons leave a
                // time exactly at a period's start or end unshifted.
                for (int j = N; j < numdates; j++) {
                    if (ticks > data[j].sticks && ticks < data[j].eticks) {
                        N = j;
                        // Year, month and day are rewritten from the shifted ticks, so 23:30 plus
                        // one hour becomes 00:30 of the next day.
                        ticks += (long)(data[j].shift * TimeSpan.TicksPerHour);
                        dt = new DateTime(ticks);

                        results.HLWyy[i] = dt.Year;
                        results.HLWmm[i] = dt.Month;
                        results.HLWdd[i] = dt.Day;
                        results.HLWhr[i] = dt.Hour;
                        results.HLWmn[i] = dt.Minute;
                        break;
                    }
                }
            }

            N = 0;
            // The allHLW arrays get the same shift in a separate pass with a fresh search
            // position. They are not range-checked, so entries outside every period are left
            // unchanged.
            for (int i = 0; i < results.allHLWcount; i++) {
                ticks = new DateTime(results.allHLWyy[i], results.allHLWmm[i], results.allHLWdd[i], results.allHLWhr[i], results.allHLWmn[i], 0).Ticks;
                for (int j = N; j < numdates; j++) {
                    if (ticks > data[j].sticks && ticks < data[j].eticks) {
                        N = j;
                        ticks += (long)(data[j].shift * TimeSpan.TicksPerHour);
                        dt = new DateTime(ticks);
                        results.allHLWyy[i] = dt.Year;
                        results.allHLWmm[i] = dt.Month;
                        results.allHLWdd[i] = dt.Day;
                        results.allHLWhr[i] = dt.Hour;
                        results.allHLWmn[i] = dt.Minute;
                        break;
                    }
                }
            }

            return 0; // 0 OK
        }
    }
}
