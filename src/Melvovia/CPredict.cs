/*
 * Predicts tides for one port from its harmonic constants, which are held in static fields that
 * the caller sets before calling DoPrediction. DoPrediction checks the request and returns a
 * numeric code. On success it fills a CResults either with heights at a fixed interval, taken
 * straight from Level, or with high and low water times and heights. Those come from
 * TurningPoints, which samples Level every five minutes, refines each extreme on a parabola and
 * adds shallow water corrections; for secondary ports SecondaryTurningPoints then shifts the
 * reference port's turns by interpolated differences. Level sums the constituents using a per-day
 * cache of nodal factors and equilibrium arguments, built from a constituent table parsed once
 * when the class loads, while ApplyCurveFitting turns a stored high and low water result into a 15
 * minute series.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Melvovia
{
    // The tide engine. CPort.Predict fills the fields below and calls DoPrediction; the calendar
    // helpers serve CResults, the formatters and the windows. Heights are metres above the primary
    // datum (Z0 included); times are the port's clock, at which the equilibrium arguments are taken.
    public static class CPredict
    {
        /// <summary>
        /// A value of 2 selects the secondary-port path in DoPrediction, the method of differences
        /// applied to the reference port's turning points; any other value predicts directly from
        /// the harmonic constants. Interval predictions are refused with code 9 when it is 2.
        /// </summary>
        public static int PortType;
        /// <summary>
        /// Start and end dates of the request as day, month and year; each must pass ValidDate, and
        /// the end may not fall before the start.
        /// </summary>
        public static int sdd, smm, syy, edd, emm, eyy;
        /// <summary>
        /// Minutes between heights for PRED_INT; only 5, 6, 10, 12, 15, 20, 30 or 60 pass
        /// DoPrediction.
        /// </summary>
        public static int interval;
        public static EPredType ptype;
        public static string portname;
        /// <summary>
        /// Number of constituents in use: entries 0..ndc-1 of H, G and K are read, and zero gives
        /// code 12.
        /// </summary>
        public static int ndc;
        /// <summary>
        /// Number of shallow water corrections, stored in SWC[1]..SWC[nswc]; SWC[0] is never read.
        /// SWC[1] alone decides whether highs or lows can be corrected at all.
        /// </summary>
        public static int nswc;
        /// <summary>
        /// Mean level above the primary datum, the constant that every height from Level starts
        /// from.
        /// </summary>
        public static double z0;
        public static double SecondaryDatumValue;
        public static string SecondaryDatumName;
        /// <summary>
        /// Subtracted, in degrees, from the M2 argument before the harmonics of the shallow water
        /// corrections are taken.
        /// </summary>
        public static double SWCM2phase;
        /// <summary>
        /// Subtracted from every secondary-port height after its height difference has been added.
        /// </summary>
        public static double SecportSpecialDatum;

        /// <summary>
        /// Harmonic constants, one constituent per index j &lt; ndc: amplitude H, phase lag G in
        /// degrees, and K, the constituent's row number in the table below. They are sized like the
        /// day cache arrays that Level fills from them.
        /// </summary>
        public static double[] H = new double[250];
        public static double[] G = new double[250];
        public static int[] K = new int[250];
        public static TypeSWC[] SWC = new TypeSWC[31];
        /// <summary>
        /// Secondary-port data read by SecondaryTurningPoints and DiffsGiven, with indices 1,2 for
        /// high water, 3,4 for low water, and index 0 unused. tm holds the reference port's two
        /// times in hhmm and tmdif the time differences at them, while ht holds the reference
        /// heights and htdif the height differences there.
        /// </summary>
        public static int[] tm = new int[5];
        public static int[] tmdif = new int[5];
        public static double[] ht = new double[5];
        public static double[] htdif = new double[5];

        private const double RAD = Math.PI / 180.0;
        /// <summary>
        /// Turning points are only bracketed on this grid and then placed by a parabola, so their
        /// times do not fall on multiples of it.
        /// </summary>
        private const int STEP = 5;                 // minutes between the points searched for turning points

        /// <summary>
        /// Zeroes every request and port field, clearing the arrays in place. It leaves the
        /// constituent table and the day cache alone; DoPrediction drops that cache itself.
        /// </summary>
        public static void reset()
        {
            PortType = 0;
            sdd = smm = syy = edd = emm = eyy = 0;
            interval = 0;
            ptype = EPredType.UNDEFINED;
            portname = "";
            ndc = 0;
            nswc = 0;
            z0 = 0.0;
            SecondaryDatumValue = 0.0;
            SecondaryDatumName = "";
            SWCM2phase = 0.0;
            SecportSpecialDatum = 0.0;
            Array.Clear(H, 0, H.Length);
            Array.Clear(G, 0, G.Length);
            Array.Clear(K, 0, K.Length);
            Array.Clear(SWC, 0, SWC.Length);
            Array.Clear(tm, 0, tm.Length);
            Array.Clear(tmdif, 0, tmdif.Length);
            Array.Clear(ht, 0, ht.Length);
            Array.Clear(htdif, 0, htdif.Length);
        }

        //--------------------------------------------------------------
        // Section: Calendar helpers
        //--------------------------------------------------------------

        // Days since 1 January 1970 (proleptic Gregorian); plain arithmetic, so any day or month number is accepted
        private static long DayNumber(int dd, int mm, int yy)
        {
            // The year is counted from March, so January and February belong to the previous year
            // and the leap day is the year's last day. Trace 1 January 1970: y = 1969, era 4, yoe
            // 369, doy 306, doe 135080, and 4 x 146097 + 135080 - 719468 = 0.
            long y = yy - (mm <= 2 ? 1 : 0);
            // Floors the 400-year era toward negative infinity, so years before 0 still get a yoe
            // in 0..399.
            long era = (y >= 0 ? y : y - 399) / 400;
            long yoe = y - era * 400;
            long doy = (153 * (mm + (mm > 2 ? -3 : 9)) + 2) / 5 + dd - 1;
            long doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
            // 719468 is the day count from 1 March of year 0 to 1 January 1970; subtracting it
            // moves the origin to 1970.
            return era * 146097 + doe - 719468;
        }

        /// <summary>
        /// Inverse of DayNumber: day 0 gives 1 January 1970 and day -1 gives 31 December 1969. The
        /// steps undo the era, the year of the era and the March-based month arithmetic in turn.
        /// </summary>
        private static void DateOfDayNumber(long z, out int yy, out int mm, out int dd)
        {
            z += 719468;
            long era = (z >= 0 ? z : z - 146096) / 146097;
            long doe = z - era * 146097;
            // Takes out the leap days of the era before dividing by 365, so the last day of a leap
            // year stays in its own year.
            long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
            long doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
            long mp = (5 * doy + 2) / 153;
            dd = (int)(doy - (153 * mp + 2) / 5 + 1);
            // Values 0..9 of mp are March to December and 10, 11 are January and February, which
            // is why those two add one to the year below.
            mm = (int)(mp < 10 ? mp + 3 : mp - 9);
            yy = (int)(yoe + era * 400 + (mm <= 2 ? 1 : 0));
        }

        /// <summary>
        /// Takes the difference in minutes between two date-times and divides it by 60; the result
        /// is negative when the second is earlier. Example: 1/1/2024 00:00 to 2/1/2024 06:30 is
        /// 1440 + 390 = 1830 minutes, or 30.5 hours.
        /// </summary>
        public static double HoursInInterval(int d1, int m1, int y1, int h1, int n1, int d2, int m2, int y2, int h2, int n2)
        {
            long minutes = (DayNumber(d2, m2, y2) - DayNumber(d1, m1, y1)) * 1440 + (h2 * 60 + n2) - (h1 * 60 + n1);
            return minutes / 60.0;
        }

        // 24 x the number of days, counting both ends (the same day gives 24)
        public static int NumHoursInInterval(int d1, int m1, int y1, int d2, int m2, int y2)
        {
            // Example: 1 to 3 March gives 24 x (2 + 1) = 72.
            return (int)(24 * (DayNumber(d2, m2, y2) - DayNumber(d1, m1, y1) + 1));
        }

        /// <summary>
        /// Works in absolute minutes since 1970, so a 'minutes' of any sign or size carries through
        /// hours, days, months and years. Example: 31/12/2023 23:50 plus 20 gives 1/1/2024 00:10,
        /// and minus 1440 steps back one day.
        /// </summary>
        public static void IncrementDayCounters(ref int yy, ref int mm, ref int dd, ref int hr, ref int mn, long minutes)
        {
            long total = DayNumber(dd, mm, yy) * 1440 + hr * 60 + mn + minutes;
            // Math.Floor rather than integer division keeps the rest in 0..1439 when the total is
            // negative, that is before 1970.
            long day = (long)Math.Floor(total / 1440.0);
            long rest = total - day * 1440;
            hr = (int)(rest / 60);
            mn = (int)(rest % 60);
            DateOfDayNumber(day, out yy, out mm, out dd);
        }

        public static void IncrementDateByOne(ref int yy, ref int mm, ref int dd)
        {
            DateOfDayNumber(DayNumber(dd, mm, yy) + 1, out yy, out mm, out dd);
        }

        public static void IncrementHourOnly(ref int hr, int n)
        {
            // Wraps into 0..23 without touching any date, also for negative n: 22 + 5 gives 3, and
            // 1 - 3 gives 22.
            hr = ((hr + n) % 24 + 24) % 24;
        }

        public static bool IsLeapYear(int yy)
        {
            // Gregorian rule: 2000 is a leap year and 1900 is not.
            return (yy % 4 == 0 && yy % 100 != 0) || yy % 400 == 0;
        }

        public static void DayOfTheWeek(int dd, int mm, int yy, ref string day)
        {
            string[] names = { "Th", "Fr", "Sa", "Su", "Mo", "Tu", "We" };     // 1 January 1970 was a Thursday
            // The double modulo keeps the index in 0..6 for dates before 1970, whose day numbers
            // are negative. Example: 4 January 1970 is day 3, "Su".
            day = names[(int)(((DayNumber(dd, mm, yy) % 7) + 7) % 7)];
        }

        public static void DecLat2DMC(double lat, ref int deg, ref int min, ref char NS)
        {
            // The hemisphere comes from the sign alone; only the magnitude reaches
            // DecimalToDegMin, so degrees and minutes are never negative.
            NS = (lat < 0.0) ? 'S' : 'N';
            DecimalToDegMin(lat, ref deg, ref min);
        }

        public static void DecLng2DMC(double lng, ref int deg, ref int min, ref char EW)
        {
            EW = (lng < 0.0) ? 'W' : 'E';
            DecimalToDegMin(lng, ref deg, ref min);
        }

        private static void DecimalToDegMin(double value, ref int deg, ref int min)
        {
            // Rounds to whole minutes before splitting, so 51.9999 becomes 3120 minutes, 52° 00',
            // rather than 51° 60'.
            int minutes = (int)Math.Round(Math.Abs(value) * 60.0);
            deg = minutes / 60;
            min = minutes % 60;
        }

        private static bool ValidDate(int dd, int mm, int yy)
        {
            int[] dayspermonth = { 0, 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            // Years are limited to 1..9998 and days to at least 1; the upper bound on the day
            // depends on the month and, for February, on IsLeapYear.
            if (yy < 1 || yy > 9998 || mm < 1 || mm > 12 || dd < 1) return false;
            return dd <= dayspermonth[mm] + ((mm == 2 && IsLeapYear(yy)) ? 1 : 0);
        }

        //--------------------------------------------------------------
        // Section: Predictions
        //--------------------------------------------------------------

        public static int DoPrediction(out CResults results)
        {
            // results stays null on every non-zero return.
            results = null;
            // Level's day cache is keyed on the day alone, so it is dropped here; otherwise
            // constants changed since the last call could be reused for a day already cached.
            cachedDay = long.MinValue;

            // Return codes: 901 for PRED_STAT, 5 for any other type not handled, 1 bad start date,
            // 2 bad end date or end before start, 3 interval not allowed, 12 no constituents or no
            // kind of turning point available, 4 counts out of range, 6 z0 not finite, 8 unknown
            // constituent number, 7 negative or NaN amplitude, 9 intervals for a corrected or
            // secondary port, and 11 or 10 when lows or highs are missing.
            if (ptype == EPredType.PRED_STAT) return 901;
            if (ptype != EPredType.PRED_HLW && ptype != EPredType.PRED_HW && ptype != EPredType.PRED_LW && ptype != EPredType.PRED_INT) return 5;
            if (!ValidDate(sdd, smm, syy)) return 1;
            if (!ValidDate(edd, emm, eyy) || DayNumber(edd, emm, eyy) < DayNumber(sdd, smm, syy)) return 2;
            if (ptype == EPredType.PRED_INT && Array.IndexOf(new int[] { 5, 6, 10, 12, 15, 20, 30, 60 }, interval) < 0) return 3;
            if (ndc == 0) return 12;
            // ndc may be at most H.Length, and nswc must leave room for SWC[nswc], because SWC is
            // read from index 1.
            if (ndc < 0 || ndc > H.Length || nswc < 0 || nswc >= SWC.Length) return 4;
            if (double.IsNaN(z0) || double.IsInfinity(z0)) return 6;
            for (int j = 0; j < ndc; j++)
            {
                // Row 0 and rows 116 to 120 are not in the constituent table, so those numbers
                // give code 8 like any number past 240.
                if (K[j] < 1 || K[j] >= Table.Length || Table[K[j]] == null) return 8;
                if (H[j] < 0.0 || double.IsNaN(H[j])) return 7;
            }

            if (ptype == EPredType.PRED_INT)
            {
                // Interval heights come straight from Level, which applies neither shallow water
                // corrections nor secondary-port differences, so such ports are refused here.
                if (nswc > 0 || PortType == 2) return 9;
                return Intervals(out results);
            }

            bool hw = true;
            bool lw = true;
            // hw and lw say which kinds of turning point this port can give. With corrections
            // present, a kind counts only if at least one of SWC[1]'s four height and time terms
            // for it is non-zero.
            if (nswc > 0)
            {
                hw = SWC[1].rh1 != 0.0f || SWC[1].rt1 != 0.0f || SWC[1].xh1 != 0.0f || SWC[1].xt1 != 0.0f;
                lw = SWC[1].rh2 != 0.0f || SWC[1].rt2 != 0.0f || SWC[1].xh2 != 0.0f || SWC[1].xt2 != 0.0f;
            }
            // A secondary port also needs both ends of the time and height differences for each
            // kind: pair 1,2 for high water and pair 3,4 for low water.
            if (PortType == 2)
            {
                hw = hw && DiffsGiven(1);
                lw = lw && DiffsGiven(3);
            }
            // PRED_HLW needs both kinds, while a PRED_HW request needs only highs and a PRED_LW
            // request only lows.
            if (!hw && !lw) return 12;
            if (!lw && ptype != EPredType.PRED_HW) return 11;
            if (!hw && ptype != EPredType.PRED_LW) return 10;

            // from the day before the start date to the day after the end date
            long first = DayNumber(sdd, smm, syy) - 1;
            long last = DayNumber(edd, emm, eyy) + 1;
            // Turns found on the extra days are kept in the results as well, because the filter
            // below drops only those outside the widened range.
            List<CTurn> turns = (PortType == 2) ? SecondaryTurningPoints(first, last) : TurningPoints(first, last);

            // The stored type follows what the port can give, not the request: a PRED_HW request
            // for a port with both kinds still yields PRED_HLW with highs and lows, since the
            // filter below skips only kinds the port lacks.
            EPredType type = (hw && lw) ? EPredType.PRED_HLW : (hw ? EPredType.PRED_HW : EPredType.PRED_LW);
            int fy, fm, fd;
            DateOfDayNumber(first, out fy, out fm, out fd);
            int ly, lm, ld;
            DateOfDayNumber(last, out ly, out lm, out ld);
            // The size is the larger of the turn count and CResults.SpaceNeeded for the widened
            // range, so no kept turn can overrun the arrays.
            results = new CResults(type, Math.Max(turns.Count, CResults.SpaceNeeded(type, fd, fm, fy, ld, lm, ly)));

            int n = 0;
            foreach (CTurn turn in turns)
            {
                // Times are rounded to the minute. Turns of an unavailable kind are skipped, as
                // are turns before 00:00 of the widened first day or at or after 00:00 of the day
                // after the last.
                long minute = (long)Math.Round(turn.minutes);
                if ((turn.high ? !hw : !lw) || minute < 0 || minute >= (last - first + 1) * 1440) continue;

                // Each entry is dated from 00:00 of the widened first day; minute 1500, for
                // example, becomes 01:00 of the next day.
                int yy = fy, mm = fm, dd = fd, hr = 0, mn = 0;
                IncrementDayCounters(ref yy, ref mm, ref dd, ref hr, ref mn, minute);
                results.HLWyy[n] = yy;
                results.HLWmm[n] = mm;
                results.HLWdd[n] = dd;
                results.HLWhr[n] = hr;
                results.HLWmn[n] = mn;
                results.HLWz[n] = turn.z;
                n++;
            }
            // Because of the skips, HLWcount can be smaller than the allocated size.
            results.HLWcount = n;
            results.stored = type;
            return 0;
        }

        // Heights every 'interval' minutes from 00:00 of the start date to the end of the end date
        private static int Intervals(out CResults results)
        {
            // The number of points comes from CResults.SpaceNeeded for the request.
            int count = CResults.SpaceNeeded(EPredType.PRED_INT, sdd, smm, syy, edd, emm, eyy, interval);
            long first = DayNumber(sdd, smm, syy);

            results = new CResults(EPredType.PRED_INT, count);
            for (int i = 0; i < count; i++)
            {
                // Point i lies i x interval minutes after 00:00 of the start day. Level rebuilds
                // its day cache only when a point crosses into a new day, so with a 15 minute
                // interval the 96 points of a day share one set of factors.
                results.IVLz[i] = Level(first, (double)i * interval);
            }
            results.IVLcount = count;
            results.IVLinterval = interval;
            results.IVLdd = sdd;
            results.IVLmm = smm;
            results.IVLyy = syy;
            results.IVLhr = 0;
            results.IVLmn = 0;
            results.stored = EPredType.PRED_INT;
            return 0;
        }

        /// <summary>
        /// One turning point while it is being found and corrected; its time stays fractional until
        /// DoPrediction rounds it, and high is false for a low water.
        /// </summary>
        private class CTurn
        {
            public double minutes;      // since 00:00 of the first day
            public double z;
            public bool high;
        }

        // Turning points from 00:00 of the first day to 24:00 of the last, highs and lows alternating,
        // with the shallow water corrections where the port has them
        private static List<CTurn> TurningPoints(long first, long last)
        {
            List<CTurn> turns = new List<CTurn>();
            // Minutes from 00:00 of the first day to 24:00 of the last.
            long end = (last - first + 1) * 1440;
            // y0, y1 and y2 are the levels at t - STEP, t and t + STEP; starting y0 at -STEP lets
            // a turning point at exactly 00:00 be seen.
            double y0 = Level(first, -STEP);
            double y1 = Level(first, 0.0);

            for (long t = 0; t < end; t += STEP)
            {
                double y2 = Level(first, t + STEP);
                // The left comparison is strict and the right one is not, so a flat top or bottom
                // over two equal samples gives one turning point, at the first of them.
                bool high = y1 > y0 && y1 >= y2;
                bool low = y1 < y0 && y1 <= y2;
                if (high || low)
                {
                    // vertex of the parabola through the three points
                    double denom = y0 - 2.0 * y1 + y2;
                    // The vertex lies within STEP/2 of t whenever y1 is the extreme sample.
                    // Example: y0 = 1.0, y1 = 1.2, y2 = 1.1 gives denom -0.3 and an offset of 2.5
                    // x (-0.1) / (-0.3) = 0.83 minutes. A zero denom, with no curvature, keeps t.
                    double at = t + ((denom != 0.0) ? 0.5 * STEP * (y0 - y2) / denom : 0.0);
                    // The height comes from the harmonic sum at the refined time, not from the
                    // parabola.
                    CTurn turn = new CTurn { minutes = at, z = Level(first, at), high = high };
                    CTurn previous = (turns.Count > 0) ? turns[turns.Count - 1] : null;
                    // Keeps highs and lows alternating. A turn of the same kind as the last one
                    // replaces it only if it is higher (for a high) or not higher (for a low);
                    // otherwise the new turn is dropped.
                    if (previous == null || previous.high != high)
                    {
                        turns.Add(turn);
                    }
                    else if (high == (turn.z > previous.z))
                    {
                        turns[turns.Count - 1] = turn;      // two of a kind: keep the more extreme
                    }
                }
                y0 = y1;
                y1 = y2;
            }

            // Corrections come after the alternation, so they cannot change which turns are kept.
            // They can move a turn across a day boundary, which DoPrediction's range filter then
            // deals with.
            if (nswc > 0)
            {
                foreach (CTurn turn in turns)
                {
                    double tau, s, h, p, N, p1;
                    // Splits the refined time into a day and the hours within it, as Level does.
                    long day = first + (long)Math.Floor(turn.minutes / 1440.0);
                    Astro(day, (turn.minutes - (day - first) * 1440.0) / 60.0, out tau, out s, out h, out p, out N, out p1);
                    OwnNodal(N * RAD, p * RAD);         // only the day cache's building reads ownF and ownU otherwise
                    // theta is the M2 argument in degrees at the turn: twice the lunar time tau,
                    // plus the M2 nodal u from OWN slot "M2", less SWCM2phase.
                    double theta = 2.0 * tau + ownU[Array.IndexOf(OWN, "M2")] - SWCM2phase;
                    for (int i = 1; i <= nswc; i++)
                    {
                        // Each correction i adds a harmonic of order SWC[i].k in theta to both
                        // height and time, using set 1 (rh1, xh1 for height; rt1, xt1 for time)
                        // for highs and set 2 for lows. The time terms are added to 'minutes', so
                        // they are in minutes.
                        double c = Math.Cos(SWC[i].k * theta * RAD);
                        double sn = Math.Sin(SWC[i].k * theta * RAD);
                        if (turn.high)
                        {
                            turn.z += SWC[i].rh1 * c + SWC[i].xh1 * sn;
                            turn.minutes += SWC[i].rt1 * c + SWC[i].xt1 * sn;
                        }
                        else
                        {
                            turn.z += SWC[i].rh2 * c + SWC[i].xh2 * sn;
                            turn.minutes += SWC[i].rt2 * c + SWC[i].xt2 * sn;
                        }
                    }
                }
            }
            return turns;
        }

        // Admiralty method of differences: the reference port's turning points moved by the differences
        // interpolated at their time of day (12 hour cycle) and height. Index 1,2 high water, 3,4 low water.
        private static List<CTurn> SecondaryTurningPoints(long first, long last)
        {
            // The reference port's turning points are taken one day wider on each side than asked,
            // so that shifted times can still reach the edges. Their minutes count from 00:00 of
            // first - 1.
            List<CTurn> turns = TurningPoints(first - 1, last + 1);
            foreach (CTurn turn in turns)
            {
                // a picks the pair of entries for this kind: 1,2 for high water or 3,4 for low
                // water.
                int a = turn.high ? 1 : 3;

                // t1 and span place the two reference times on a 12-hour circle, and x is the
                // turn's time of day on the same circle, measured from t1.
                double t1 = Mod720(Hhmm(tm[a]));
                double span = Mod720(Hhmm(tm[a + 1]) - t1);
                double d1 = Hhmm(tmdif[a]);
                double d2 = Hhmm(tmdif[a + 1]);
                double x = Mod720(turn.minutes - t1);
                double dt;
                // The time difference runs linearly from d1 at t1 to d2 at t1 + span, then back to
                // d1 over the rest of the 12 hours. Example: times 0000 and 0600 with differences
                // -0020 and -0010 give -15 minutes both at 03:00 and at 09:00, the latter as -10 +
                // (-10) x 180 / 360. Equal times, with span 0, use d1.
                if (span == 0.0) dt = d1;
                else if (x <= span) dt = d1 + (d2 - d1) * x / span;
                else dt = d2 + (d1 - d2) * (x - span) / (720.0 - span);

                double dz = htdif[a];
                // The height difference is interpolated, or extrapolated, linearly in the
                // reference height between (ht[a+1], htdif[a+1]) and (ht[a], htdif[a]). Example:
                // heights 5.0 and 3.5 with differences 0.6 and 0.3 give a reference height of 4.0
                // the value 0.3 + 0.5 x 0.3 / 1.5 = 0.4. Reference heights within 1e-6 of each
                // other use htdif[a].
                if (Math.Abs(ht[a] - ht[a + 1]) > 1e-6)
                {
                    dz = htdif[a + 1] + (turn.z - ht[a + 1]) * (htdif[a] - htdif[a + 1]) / (ht[a] - ht[a + 1]);
                }

                // Subtracting 1440 rebases the time to 00:00 of 'first', the origin from which
                // DoPrediction dates the turns.
                turn.minutes += dt - 1440.0;
                turn.z += dz - SecportSpecialDatum;
            }
            return turns;
        }

        /// <summary>
        /// True only when both times, both time differences, both reference heights and both height
        /// differences of the pair are given; -9999 marks a missing time and anything below -99 a
        /// missing height.
        /// </summary>
        private static bool DiffsGiven(int a)
        {
            return tm[a] != -9999 && tm[a + 1] != -9999 && tmdif[a] != -9999 && tmdif[a + 1] != -9999 &&
                   ht[a] >= -99.0 && ht[a + 1] >= -99.0 && htdif[a] >= -99.0 && htdif[a + 1] >= -99.0;
        }

        // hhmm as in the tide tables (-0115 = minus 1 h 15 min) to minutes
        private static double Hhmm(int v)
        {
            // Splits the magnitude into hours and minutes and restores the sign, so -115 gives
            // -(60 + 15) = -75 and 130 gives 90.
            int a = Math.Abs(v);
            return Math.Sign(v) * (a / 100 * 60 + a % 100);
        }

        private static double Mod720(double v)
        {
            // The second modulo maps negative input into 0..720: -30 gives 690.
            return ((v % 720.0) + 720.0) % 720.0;
        }

        //--------------------------------------------------------------
        // Section: King's Lynn curve fitting
        //--------------------------------------------------------------

        // A 15 minute series that follows a half cosine between each pair of consecutive turning points,
        // from 00:00 of the second day to the end of the last-but-one day
        public static int ApplyCurveFitting(ref CResults res, out CResults fitted)
        {
            // Returns 1 when res is missing, is not a high and low water result, has fewer than
            // two turns, or has its first and last turns on days less than two apart. It returns 2
            // when a point falls outside the turns; fitted stays null in both cases.
            fitted = null;
            if (res == null || res.stored != EPredType.PRED_HLW || res.HLWcount < 2) return 1;

            int n = res.HLWcount;
            long first = DayNumber(res.HLWdd[0], res.HLWmm[0], res.HLWyy[0]);
            long last = DayNumber(res.HLWdd[n - 1], res.HLWmm[n - 1], res.HLWyy[n - 1]);
            if (last - first < 2) return 1;

            // t[i] is the i-th turn's time in minutes from 00:00 of the first turn's day. The
            // turns are taken to be in time order, as the forward-only search for k below needs.
            double[] t = new double[n];
            for (int i = 0; i < n; i++)
            {
                t[i] = 60.0 * HoursInInterval(res.HLWdd[0], res.HLWmm[0], res.HLWyy[0], 0, 0, res.HLWdd[i], res.HLWmm[i], res.HLWyy[i], res.HLWhr[i], res.HLWmn[i]);
            }

            // There are 96 quarter hours in each day strictly between the first and last turns'
            // days. Example: turns from day D to D+3 give 2 x 96 = 192 points, running from 00:00
            // of D+1 to 23:45 of D+2.
            int count = (int)(last - first - 1) * 96;
            // tres is built from res with room for count values.
            CResults tres = new CResults(res, count);
            int k = 0;
            for (int i = 0; i < count; i++)
            {
                // Point i lies 1440 + 15i minutes after 00:00 of the first day, so the series
                // starts on the second day.
                double at = 1440.0 + 15.0 * i;
                while (k + 2 < n && t[k + 1] <= at) k++;
                // k only moves forward and stops at n - 2, so t[k] and t[k+1] bracket the point
                // whenever the turns cover it. A point before the first turn or after the last
                // makes the whole fit fail with 2.
                if (t[k] > at || t[k + 1] < at) return 2;
                // The half-cosine weight is 0 at t[k], 1 at t[k+1] and 0.5 halfway, with zero
                // slope at both turns. Example: a low of 0.5 and a high of 4.5 give 2.5 halfway
                // and 0.5 + 4 x (1 - cos 45°) / 2 ≈ 1.09 a quarter of the way.
                double w = (1.0 - Math.Cos(Math.PI * (at - t[k]) / (t[k + 1] - t[k]))) / 2.0;
                tres.IVLz[i] = res.HLWz[k] + (res.HLWz[k + 1] - res.HLWz[k]) * w;
            }

            // The series is dated from 00:00 of the day after the first turn's day.
            DateOfDayNumber(first + 1, out tres.IVLyy, out tres.IVLmm, out tres.IVLdd);
            tres.IVLcount = count;
            tres.IVLinterval = 15;
            tres.stored = EPredType.PRED_INT;
            fitted = tres;
            return 0;
        }

        //--------------------------------------------------------------
        // Section: Constituent table (shared/constituents.tsv): K, speed (degrees an hour), name,
        // Doodson numbers of tau s h p N p1, phase (x 90 degrees), nodal factors
        //--------------------------------------------------------------

        private static readonly string[] CONSTITUENTS =
        {
            "1 0.0410686 Sa 0,0,1,0,0,0 0 own",
            "2 0.0821373 Ssa 0,0,2,0,0,0 0 own",
            "3 0.5443747 Mm 0,1,0,-1,0,0 0 own",
            "4 1.0158958 MSf 0,2,-2,0,0,0 0 -1*M2",
            "5 1.0980331 Mf 0,2,0,0,0,0 0 own",
            "6 12.8542862 2Q1 1,-3,0,2,0,0 1 1*O1",
            "7 12.9271398 sigma1 1,-3,2,0,0,0 1 1*O1",
            "8 13.3986609 Q1 1,-2,0,1,0,0 1 1*O1",
            "9 13.4715145 rho1 1,-2,2,-1,0,0 1 1*O1",
            "10 13.9430356 O1 1,-1,0,0,0,0 1 own",
            "11 14.0251729 MP1 1,-1,2,0,0,0 0 1*M2",
            "12 14.4920521 M1C 1,0,0,0,0,0 0 own",
            "13 14.5695476 chi1 1,0,2,-1,0,0 -1 1*J1",
            "14 14.9178647 pi1 1,1,-3,0,0,1 1 own",
            "15 14.9589314 P1 1,1,-2,0,0,0 1 own",
            "16 15 S1 1,1,-1,0,0,0 0 own",
            "17 15.0410686 K1 1,1,0,0,0,0 -1 own",
            "18 15.0821353 psi1 1,1,1,0,0,-1 -1 own",
            "19 15.1232059 phi1 1,1,2,0,0,0 -1 1*J1",
            "20 15.5125897 theta1 1,2,-2,1,0,0 -1 1*J1",
            "21 15.5854433 J1 1,2,0,-1,0,0 -1 own",
            "22 16.0569644 SO1 1,3,-2,0,0,0 -1 1*S2 -1*O1",
            "23 16.1391017 OO1 1,3,0,0,0,0 -1 1*K2 -1*Q1",
            "24 27.3416965 OQ2 2,-3,0,1,0,0 -2 1*O1 1*Q1",
            "25 27.4238337 MNS2 2,-3,2,1,0,0 0 1*M2 1*N2 -1*S2",
            "26 27.8953548 2N2 2,-2,0,2,0,0 0 1*M2",
            "27 27.9682084 mu2 2,-2,2,0,0,0 0 1*M2",
            "28 28.4397295 N2 2,-1,0,1,0,0 0 1*M2",
            "29 28.5125831 nu2 2,-1,2,-1,0,0 0 1*M2",
            "30 28.9019669 OP2 2,0,-2,0,0,0 -2 1*O1 1*P1",
            "31 28.9841042 M2 2,0,0,0,0,0 0 own",
            "32 29.0662415 MKS2 2,0,2,0,0,0 0 1*M2 1*K2 -1*S2",
            "33 29.4556253 lambda2 2,1,-2,1,0,0 -2 1*M2",
            "34 29.5284789 L2 2,1,0,-1,0,0 -2 own",
            "35 29.9589333 T2 2,2,-3,0,0,1 0 own",
            "36 30 S2 2,2,-2,0,0,0 0 own",
            "37 30.0410667 R2 2,2,-1,0,0,-1 -2 own",
            "38 30.0821373 K2 2,2,0,0,0,0 0 own",
            "39 30.5443747 MSN2 2,3,-2,-1,0,0 0 1*M2 1*S2 -1*N2",
            "40 30.626512 KJ2 2,3,0,-1,0,0 -2 1*K1 1*J1",
            "41 31.0158958 2SM2 2,4,-4,0,0,0 0 2*S2 -1*M2",
            "42 42.9271398 MO3 3,-1,0,0,0,0 1 1*M2 1*O1",
            "43 43.4761563 M3 3,0,0,0,0,0 -2 1.5*M2",
            "44 43.9430356 SO3 3,1,-2,0,0,0 1 1*S2 1*O1",
            "45 44.0251729 MK3 3,1,0,0,0,0 -1 1*M2 1*K1",
            "46 45.0410686 SK3 3,3,-2,0,0,0 -1 1*S2 1*K1",
            "47 57.4238337 MN4 4,-1,0,1,0,0 0 1*M2 1*N2",
            "48 57.9682084 M4 4,0,0,0,0,0 0 2*M2",
            "49 58.4397295 SN4 4,1,-2,1,0,0 0 1*S2 1*N2",
            "50 58.9841042 MS4 4,2,-2,0,0,0 0 1*M2 1*S2",
            "51 59.0662415 MK4 4,2,0,0,0,0 0 1*M2 1*K2",
            "52 60 S4 4,4,-4,0,0,0 0 2*S2",
            "53 60.0821373 SK4 4,4,-2,0,0,0 0 1*S2 1*K2",
            "54 86.407938 2MN6 6,-1,0,1,0,0 0 2*M2 1*N2",
            "55 86.9523127 M6 6,0,0,0,0,0 0 3*M2",
            "56 87.4238337 MSN6 6,1,-2,1,0,0 0 1*M2 1*S2 1*N2",
            "57 87.9682084 2MS6 6,2,-2,0,0,0 0 2*M2 1*S2",
            "58 88.0503457 2MK6 6,2,0,0,0,0 0 2*M2 1*K2",
            "59 88.9841042 2SM6 6,4,-4,0,0,0 0 2*S2 1*M2",
            "60 89.0662415 MSK6 6,4,-2,0,0,0 0 1*M2 1*S2 1*K2",
            "61 26.4079379 2MN2S2 2,-5,4,1,0,0 0 2*M2 1*N2 -2*S2",
            "62 26.8701754 3M(SK)2 2,-4,2,0,0,0 0 3*M2 -1*S2 -1*K2",
            "63 26.9523127 3MS2 2,-4,4,0,0,0 0 3*M2 -2*S2",
            "64 27.505971 MNK2S2 2,-3,4,1,0,0 0 1*M2 1*N2 1*K2 -2*S2",
            "65 28.3575922 SNK2 2,-1,-2,1,0,0 0 1*S2 1*N2 -1*K2",
            "66 29.9178627 2SK2 2,2,-4,0,0,0 0 2*S2 -1*K2",
            "67 31.0887494 2MS2N2 2,4,-2,-2,0,0 0 2*M2 1*S2 -2*N2",
            "68 42.3827651 MQ3 3,-2,0,1,0,0 1 1*M2 1*Q1",
            "69 43.009277 2MP3 3,-1,2,0,0,0 -1 2*M2 -1*P1",
            "70 44.5695475 2MQ3 3,2,0,-1,0,0 -1 2*M2 -1*Q1",
            "71 56.8701754 3MK4 4,-2,0,0,0,0 0 3*M2 -1*K2",
            "72 56.9523127 3MS4 4,-2,2,0,0,0 0 3*M2 -1*S2",
            "73 57.8860711 2MSK4 4,0,-2,0,0,0 0 2*M2 1*S2 -1*K2",
            "74 71.9112441 2MO5 5,-1,0,0,0,0 1 2*M2 1*O1",
            "75 72.4602605 M5 5,0,0,0,0,0 -1 2.5*M2",
            "76 73.0092771 3MO5 5,1,0,0,0,0 -1 3*M2 -1*O1",
            "77 84.8476674 2(MN)S6 6,-4,2,2,0,0 0 2*M2 2*N2 -1*S2",
            "78 85.3920422 3MNS6 6,-3,2,1,0,0 0 3*M2 1*N2 -1*S2",
            "79 85.8542795 4MK6 6,-2,0,0,0,0 0 4*M2 -1*K2",
            "80 85.9364168 4MS6 6,-2,2,0,0,0 0 4*M2 -1*S2",
            "81 86.3258006 2MSNK6 6,-1,-2,1,0,0 0 2*M2 1*S2 1*N2 -1*K2",
            "82 86.4807915 2Mnu6 6,-1,2,-1,0,0 0 2*M2 1*nu2",
            "83 86.8701754 3MSK6 6,0,-2,0,0,0 0 3*M2 1*S2 -1*K2",
            "84 87.4966873 2ML6 6,1,0,-1,0,0 -2 2*M2 1*L2",
            "85 88.5125832 MSL6 6,3,-2,-1,0,0 -2 1*M2 1*S2 1*L2",
            "86 88.5947204 3MKN6 6,3,0,-1,0,0 0 3*M2 1*K2 -1*N2",
            "87 114.8476674 2(MN)8 8,-2,0,2,0,0 0 2*M2 2*N2",
            "88 115.3920422 3MN8 8,-1,0,1,0,0 0 3*M2 1*N2",
            "89 115.9364168 M8 8,0,0,0,0,0 0 4*M2",
            "90 116.4079379 2MSN8 8,1,-2,1,0,0 0 2*M2 1*S2 1*N2",
            "91 116.9523127 3MS8 8,2,-2,0,0,0 0 3*M2 1*S2",
            "92 117.03445 3MK8 8,2,0,0,0,0 0 3*M2 1*K2",
            "93 117.505971 MSNK8 8,3,-2,1,0,0 0 1*M2 1*S2 1*N2 1*K2",
            "94 117.9682084 2(MS)8 8,4,-4,0,0,0 0 2*M2 2*S2",
            "95 118.0503457 2MSK8 8,4,-2,0,0,0 0 2*M2 1*S2 1*K2",
            "96 145.9364168 4MS10 10,2,-2,0,0,0 0 4*M2 1*S2",
            "97 146.9523127 3M2S10 10,4,-4,0,0,0 0 3*M2 2*S2",
            "98 174.3761463 4MSN12 12,1,-2,1,0,0 0 4*M2 1*S2 1*N2",
            "99 174.920521 5MS12 12,2,-2,0,0,0 0 5*M2 1*S2",
            "100 175.9364168 4M2S12 12,4,-4,0,0,0 0 4*M2 2*S2",
            "101 27.4966873 MnuS2 2,-3,4,-1,0,0 0 1*M2 1*nu2 -1*S2",
            "102 27.8860711 2MK2 2,-2,0,0,0,0 0 2*M2 -1*K2",
            "103 28.9430356 MPS2 2,0,-1,0,0,0 -1 1*M2",
            "104 29.0251728 MSP2 2,0,1,0,0,0 1 1*M2",
            "105 30.4715211 MSnu2 2,3,-4,1,0,0 0 1*M2 1*S2 -1*nu2",
            "106 31.0980331 SKM2 2,4,-2,0,0,0 0 1*S2 1*K2 -1*M2",
            "107 56.4079379 2MNS4 4,-3,2,1,0,0 0 2*M2 1*N2 -1*S2",
            "108 57.4966873 Mnu4 4,-1,2,-1,0,0 0 1*M2 1*nu2",
            "109 58.512583 3MN4 4,1,0,-1,0,0 0 3*M2 -1*N2",
            "110 59.5284789 SL4 4,3,-2,-1,0,0 -2 1*S2 1*L2",
            "111 28.3986609 NA2 2,-1,-1,1,0,0 0 1*M2",
            "112 28.4807981 NB2 2,-1,1,1,0,-1 0 1*M2",
            "113 72.9271398 MSO5 5,1,-2,0,0,0 1 1*M2 1*S2 1*O1",
            "114 74.0251728 MSK5 5,3,-2,0,0,0 0 1*M2 1*S2 1*K1",
            "115 29.5284789 L2 2,1,0,-1,0,0 -2 own",
            "121 0.4715211 MSm 0,1,-2,1,0,0 0 1*M2 -1*nu2",
            "122 13.9841042 MS1 1,-1,1,0,0,0 -2 1*M2",
            "123 14.496694 M1 1,0,0,1,0,0 -1 own",
            "124 15.9748271 2PO1 1,3,-4,0,0,0 1 2*P1 -1*O1",
            "125 16.6834764 ups1 1,4,0,-1,0,0 -1 1*K2 -1*Q1",
            "126 26.8794591 2NS2 2,-4,2,2,0,0 0 2*N2 -1*S2",
            "127 27.3416965 OQ2 2,-3,0,1,0,0 -2 1*O1 1*Q1",
            "128 27.8039339 2MS2K2 2,-2,-2,0,0,0 0 2*M2 1*S2 -2*K2",
            "129 28.6040041 2KN2S2 2,-1,4,1,0,0 0 2*K2 1*N2 -2*S2",
            "130 28.9019669 OP2 2,0,-2,0,0,0 -2 1*O1 1*P1",
            "131 28.9430356 MPS2 2,0,-1,0,0,0 -1 1*M2",
            "132 29.0251729 MSP2 2,0,1,0,0,0 1 1*M2",
            "133 29.1483788 M2(KS)2 2,0,4,0,0,0 0 1*M2 2*K2 -2*S2",
            "134 30.7086493 2KM(SN)2 2,3,2,-1,0,0 0 2*K2 1*M2 -1*S2 -1*N2",
            "135 31.4874169 2Snu2 2,5,-6,1,0,0 0 2*S2 -1*nu2",
            "136 31.6424078 SKN2 2,5,-2,-1,0,0 0 1*S2 1*K2 -1*N2",
            "137 42.9364235 2NKM3 3,-1,0,2,0,0 -1 2*N2 1*K1 -1*M2",
            "138 42.9682084 2MS3 3,-1,1,0,0,0 -2 2*M2",
            "139 43.4807982 NK3 3,0,0,1,0,0 -1 1*N2 1*K1",
            "140 43.9430356 SO3 3,1,-2,0,0,0 1 1*S2 1*O1",
            "141 43.9841042 MS3 3,1,-1,0,0,0 -2 1*M2",
            "142 44.9589314 T3 3,3,-4,0,0,0 0 1.5*T2",
            "143 45 S3 3,3,-3,0,0,0 -2 1.5*S2",
            "144 45.1232059 K3 3,3,0,0,0,0 -1 1.5*K2",
            "145 55.9364169 4MS4 4,-4,4,0,0,0 0 4*M2 -2*S2",
            "146 56.8794591 2N4 4,-2,0,2,0,0 0 2*N2",
            "147 56.9615963 2NKS4 4,-2,2,2,0,0 0 2*N2 1*K2 -1*S2",
            "148 57.3416965 MSNK4 4,-1,-2,1,0,0 0 1*M2 1*S2 1*N2 -1*K2",
            "149 57.505971 MNKS4 4,-1,2,1,0,0 0 1*M2 1*N2 1*K2 -1*S2",
            "150 57.9271398 MA4 4,0,-1,0,0,0 0 2*M2",
            "151 58.0092751 2MRS4 4,0,1,0,0,-1 -2 2*M2 1*R2 -1*S2",
            "152 58.0503457 2MKS4 4,0,2,0,0,0 0 2*M2 1*K2 -1*S2",
            "153 58.5218668 KN4 4,1,0,1,0,0 0 1*K2 1*N2",
            "154 58.9019669 2SMK4 4,2,-4,0,0,0 0 2*S2 1*M2 -1*K2",
            "155 58.9430375 MT4 4,2,-3,0,0,1 0 1*M2 1*T2",
            "156 59.0251709 MR4 4,2,-1,0,0,-1 -2 1*M2 1*R2",
            "157 59.4556253 2SNM4 4,3,-4,1,0,0 0 2*S2 1*N2 -1*M2",
            "158 61.0158958 3SM4 4,6,-6,0,0,0 0 3*S2 -1*M2",
            "159 61.0980331 2SKM4 4,6,-4,0,0,0 0 2*S2 1*K2 -1*M2",
            "160 71.3668693 MNO5 5,-2,0,1,0,0 1 1*M2 1*N2 1*O1",
            "161 71.4536484 2NKMS5 5,-2,2,2,0,0 -1 2*N2 1*K1 1*M2 -1*S2",
            "162 71.9205277 2NK5 5,-1,0,2,0,0 -1 2*N2 1*K1",
            "163 71.9523127 3MS5 5,-1,1,0,0,0 -2 3*M2",
            "164 71.9933813 3MP5 5,-1,2,0,0,0 -1 3*M2 -1*P1",
            "165 72.4649024 MNK5 5,0,0,1,0,0 -1 1*M2 1*N2 1*K1",
            "166 72.5013292 MB5 5,0,1,0,0,0 -1 2.5*M2",
            "167 72.9682084 2MS5 5,1,-1,0,0,0 -2 2*M2",
            "168 73.5536518 3MQ5 5,2,0,-1,0,0 -1 3*M2 -1*Q1",
            "169 85.8635633 M2N6 6,-2,0,2,0,0 0 1*M2 2*N2",
            "170 85.9457006 2NMKS6 6,-2,2,2,0,0 0 2*N2 1*M2 1*K2 -1*S2",
            "171 86.4900753 2MNKS6 6,-1,2,1,0,0 0 2*M2 1*N2 1*K2 -1*S2",
            "172 86.911244 MA6 6,0,-1,0,0,0 0 3*M2",
            "173 87.0344499 3MKS6 6,0,2,0,0,0 0 3*M2 1*K2 -1*S2",
            "174 87.505971 MKN6 6,1,0,1,0,0 0 1*M2 1*K2 1*N2",
            "175 87.8860712 2(MS)K6 6,2,-4,0,0,0 0 2*M2 2*S2 -1*K2",
            "176 87.9271418 2MT6 6,2,-3,0,0,1 0 2*M2 1*T2",
            "177 88.4397295 2SN6 6,3,-4,1,0,0 0 2*S2 1*N2",
            "178 90 S6 6,6,-6,0,0,0 0 3*S2",
            "179 100.3509736 2MNO7 7,-2,0,1,0,0 1 2*M2 1*N2 1*O1",
            "180 100.8953482 4MK7 7,-1,0,0,0,0 1 4*M2 -1*K1",
            "181 100.9046319 2NMK7 7,-1,0,2,0,0 -1 2*N2 1*M2 1*K1",
            "182 101.4443648 M7 7,0,0,0,0,0 -2 3.5*M2",
            "183 101.4490066 2MNK7 7,0,0,1,0,0 -1 2*M2 1*N2 1*K1",
            "184 101.911244 2MSO7 7,1,-2,0,0,0 1 2*M2 1*S2 1*O1",
            "185 103.0092771 MSKO7 7,3,-2,0,0,0 1 1*M2 1*S2 1*K2 1*O1",
            "186 114.8383838 5MK8 8,-2,0,0,0,0 0 5*M2 -1*K2",
            "187 114.9205211 5MS8 8,-2,2,0,0,0 0 5*M2 -1*S2",
            "188 114.9298048 2(MN)KS8 8,-2,2,2,0,0 0 2*M2 2*N2 1*K2 -1*S2",
            "189 115.4648958 3Mnu8 8,-1,2,-1,0,0 0 3*M2 1*nu2",
            "190 115.4741795 3MNKS8 8,-1,2,1,0,0 0 3*M2 1*N2 1*K2 -1*S2",
            "191 115.8542796 4MSK8 8,0,-2,0,0,0 0 4*M2 1*S2 -1*K2",
            "192 115.8953482 MA8 8,0,-1,0,0,0 0 4*M2",
            "193 116.4900753 2MNK8 8,1,0,1,0,0 0 2*M2 1*N2 1*K2",
            "194 117.4238338 2SNM8 8,3,-4,1,0,0 0 2*S2 1*N2 1*M2",
            "195 118.9841042 3SM8 8,6,-6,0,0,0 0 3*S2 1*M2",
            "196 119.0662415 2SMK8 8,6,-4,0,0,0 0 2*S2 1*M2 1*K2",
            "197 120 S8 8,8,-8,0,0,0 0 4*S2",
            "198 129.3350778 3MNO9 9,-2,0,1,0,0 1 3*M2 1*N2 1*O1",
            "199 129.8887361 2M2NK9 9,-1,0,2,0,0 -1 2*M2 2*N2 1*K1",
            "200 130.3874004 MA9 9,0,-1,0,0,0 0 4.5*M2",
            "201 130.4331108 3MNK9 9,0,0,1,0,0 -1 3*M2 1*N2 1*K1",
            "202 130.9774855 4MK9 9,1,0,0,0,0 -1 4*M2 1*K1",
            "203 131.9933813 3MSK9 9,3,-2,0,0,0 -1 3*M2 1*S2 1*K1",
            "204 143.8317717 3M2N10 10,-2,0,2,0,0 0 3*M2 2*N2",
            "205 143.9046253 6MS10 10,-2,2,0,0,0 0 6*M2 -1*S2",
            "206 143.913909 3M2NKS10 10,-2,2,2,0,0 0 3*M2 2*N2 1*K2 -1*S2",
            "207 144.2940091 4MSNK10 10,-1,-2,1,0,0 0 4*M2 1*S2 1*N2 -1*K2",
            "208 144.3761464 4MN10 10,-1,0,1,0,0 0 4*M2 1*N2",
            "209 144.449 4Mnu10 10,-1,2,-1,0,0 0 4*M2 1*nu2",
            "210 144.8383838 5MSK10 10,0,-2,0,0,0 0 5*M2 1*S2 -1*K2",
            "211 144.9205211 M10 10,0,0,0,0,0 0 5*M2",
            "212 145.3920422 3MSN10 10,1,-2,1,0,0 0 3*M2 1*S2 1*N2",
            "213 145.4648958 6MN10 10,1,0,-1,0,0 0 6*M2 -1*N2",
            "214 145.4741795 3MNK10 10,1,0,1,0,0 0 3*M2 1*N2 1*K2",
            "215 146.0185542 4MK10 10,2,0,0,0,0 0 4*M2 1*K2",
            "216 146.4900752 2MNSK10 10,3,-2,1,0,0 0 2*M2 1*N2 1*S2 1*K2",
            "217 160.9774855 4MSK11 11,3,-2,0,0,0 -1 4*M2 1*S2 1*K1",
            "218 172.8158759 4M2N12 12,-2,0,2,0,0 0 4*M2 2*N2",
            "219 172.8980132 4M2NKS12 12,-2,2,2,0,0 0 4*M2 2*N2 1*K2 -1*S2",
            "220 173.2781134 5MSNK12 12,-1,-2,1,0,0 0 5*M2 1*S2 1*N2 -1*K2",
            "221 173.3602506 5MN12 12,-1,0,1,0,0 0 5*M2 1*N2",
            "222 173.4331042 5Mnu12 12,-1,2,-1,0,0 0 5*M2 1*nu2",
            "223 173.822488 6MSK12 12,0,-2,0,0,0 0 6*M2 1*S2 -1*K2",
            "224 173.8635567 MA12 12,0,0,0,0,0 0 6*M2",
            "225 173.9046253 M12 12,0,0,0,0,0 0 6*M2",
            "226 175.0026584 5MK12 12,2,0,0,0,0 0 5*M2 1*K2",
            "227 175.4741795 3MNKS12 12,3,-2,1,0,0 0 3*M2 1*N2 1*K2 1*S2",
            "228 203.3602506 5MSN14 14,1,-2,1,0,0 0 5*M2 1*S2 1*N2",
            "229 203.4423879 5MNK14 14,1,0,1,0,0 0 5*M2 1*N2 1*K2",
            "230 203.9046253 6MS14 14,2,-2,0,0,0 0 6*M2 1*S2",
            "231 26.407938 2MN2S2 2,-5,4,1,0,0 0 2*M2 1*N2 -2*S2",
            "232 28.3986629 NA2 2,-1,-1,1,0,0 0 1*M2",
            "233 28.4807962 NB2 2,-1,1,1,0,-1 0 1*M2",
            "234 28.9430356 MPS2 2,0,-1,0,0,0 -1 1*M2",
            "235 29.0251729 MSP2 2,0,1,0,0,0 1 1*M2",
            "236 30.4715211 MSnu2 2,3,-4,1,0,0 0 1*M2 1*S2 -1*nu2",
            "237 58.5125831 3MN4 4,1,0,-1,0,0 0 3*M2 -1*N2",
            "238 16.1391017 OO1 1,3,0,0,0,0 -1 1*K2 -1*Q1"
        };

        /// <summary>
        /// One parsed row of CONSTITUENTS; own, fpower and ufactor are null until Resolve fills
        /// them.
        /// </summary>
        private class CConstituent
        {
            public double speed;
            public string name;
            /// <summary>
            /// Six multipliers of tau, s, h, p, N and p1 in the equilibrium argument V.
            /// </summary>
            public int[] doodson;
            /// <summary>
            /// Added to V as phase x 90 degrees.
            /// </summary>
            public int phase;
            /// <summary>
            /// Either "own" or space-separated terms of the form "n*NAME".
            /// </summary>
            public string nodal;
            public int[] own;           // the formulas (index into OWN) that f and u are made of
            /// <summary>
            /// fpower[i] is the exponent on ownF and ufactor[i] the multiplier on ownU for the slot
            /// own[i].
            /// </summary>
            public double[] fpower;
            public double[] ufactor;
        }

        // constituents with nodal formulas of their own; any other 'own' has f = 1, u = 0
        private static readonly string[] OWN = { "", "Mm", "Mf", "O1", "K1", "J1", "M2", "K2", "L2", "M1" };

        /// <summary>
        /// Static initialisers run in textual order, so CONSTITUENTS and OWN, which BuildTable
        /// reads, must stay declared above this line.
        /// </summary>
        private static readonly CConstituent[] Table = BuildTable();

        private static CConstituent[] BuildTable()
        {
            // Indexed by constituent number: 241 slots hold numbers up to 240, and numbers with no
            // row stay null.
            CConstituent[] table = new CConstituent[241];
            foreach (string row in CONSTITUENTS)
            {
                // Columns are separated by single spaces. Fields from the sixth on are joined back
                // into the nodal recipe, which may hold several terms.
                string[] f = row.Split(' ');
                CConstituent c = new CConstituent();
                // The invariant culture makes the decimal point parse the same under any locale.
                c.speed = double.Parse(f[1], CultureInfo.InvariantCulture);
                c.name = f[2];
                c.doodson = Array.ConvertAll(f[3].Split(','), int.Parse);
                c.phase = int.Parse(f[4]);
                c.nodal = string.Join(" ", f, 5, f.Length - 5);
                // Names repeat under different numbers, for example OQ2 at 24 and 127 and L2 at 34
                // and 115, so the table is indexed by number rather than by name.
                table[int.Parse(f[0])] = c;
            }
            foreach (CConstituent c in table)
            {
                // Each row is resolved once; rows already resolved as members of others return at
                // Resolve's first check.
                if (c != null) Resolve(table, c);
            }
            return table;
        }

        // f = product of the members' f to the power |n|, u = sum of n x the members' u
        private static void Resolve(CConstituent[] table, CConstituent c)
        {
            // Memoised: own is set only when resolution has finished, so a member used by many
            // rows is worked out once.
            if (c.own != null) return;

            List<int> own = new List<int>();
            List<double> fpower = new List<double>();
            List<double> ufactor = new List<double>();
            // An "own" row points at its slot in OWN, with M1C sharing the M1 formula. Names not
            // in OWN, such as Sa, S2 and P1, fall to slot 0, which gives f = 1 and u = 0.
            if (c.nodal == "own")
            {
                own.Add(Math.Max(0, Array.IndexOf(OWN, c.name == "M1C" ? "M1" : c.name)));
                fpower.Add(1.0);
                ufactor.Add(1.0);
            }
            else
            {
                foreach (string term in c.nodal.Split(' '))
                {
                    int star = term.IndexOf('*');
                    double n = double.Parse(term.Substring(0, star), CultureInfo.InvariantCulture);
                    string name = term.Substring(star + 1);
                    // Array.Find returns the lowest-numbered row with the name, so a term naming a
                    // repeated constituent uses its first row.
                    CConstituent member = Array.Find(table, x => x != null && x.name == name);
                    Resolve(table, member);
                    // The member's terms are folded in scaled by n: exponents by |n| and u
                    // multipliers by n. Example: 2N4 is "2*N2" and N2 is "1*M2", giving f =
                    // f(M2)^2 and u = 2 u(M2); MSf's "-1*M2" gives f(M2) and -u(M2), and M3's
                    // "1.5*M2" gives f(M2)^1.5.
                    for (int i = 0; i < member.own.Length; i++)
                    {
                        own.Add(member.own[i]);
                        fpower.Add(Math.Abs(n) * member.fpower[i]);
                        ufactor.Add(n * member.ufactor[i]);
                    }
                }
            }
            c.own = own.ToArray();
            c.fpower = fpower.ToArray();
            c.ufactor = ufactor.ToArray();
        }

        //--------------------------------------------------------------
        // Section: Harmonic method
        //--------------------------------------------------------------

        private static long cachedDay = long.MinValue;
        /// <summary>
        /// Per-day cache filled by Level for entries 0..ndc-1: f x H, V + u - G at 00:00, and the
        /// speed. It is valid only for cachedDay and for the constants in place when it was built.
        /// </summary>
        private static readonly double[] dayAmp = new double[250];
        private static readonly double[] dayPhase = new double[250];
        private static readonly double[] daySpeed = new double[250];
        /// <summary>
        /// f and u for each OWN slot, overwritten by every OwnNodal call.
        /// </summary>
        private static readonly double[] ownF = new double[OWN.Length];
        private static readonly double[] ownU = new double[OWN.Length];

        // Height at 'minutes' after 00:00 of day 'first': Z0 + sum of f H cos(V + u - G),
        // with f, u and V taken at 00:00 of the day and V advanced by the speed within it
        private static double Level(long first, double minutes)
        {
            // Negative or large minutes reach other days. Example: -5 minutes is day first - 1 at
            // 23.917 hours, and 1500 is day first + 1 at 1.0 hours.
            long day = first + (long)Math.Floor(minutes / 1440.0);
            double hours = (minutes - (day - first) * 1440.0) / 60.0;
            // Astro, OwnNodal and the loop over constituents run only when the day changes, so
            // most calls in a sweep only sum cosines.
            if (day != cachedDay)
            {
                double tau, s, h, p, N, p1;
                Astro(day, 0.0, out tau, out s, out h, out p, out N, out p1);
                OwnNodal(N * RAD, p * RAD);
                for (int j = 0; j < ndc; j++)
                {
                    CConstituent c = Table[K[j]];
                    int[] d = c.doodson;
                    // V is in degrees, from the Doodson numbers and the arguments at 00:00 plus
                    // the 90-degree phase multiple. It needs no reduction to 0..360 because only
                    // its cosine is used.
                    double V = d[0] * tau + d[1] * s + d[2] * h + d[3] * p + d[4] * N + d[5] * p1 + 90.0 * c.phase;
                    double f = 1.0;
                    double u = 0.0;
                    // f is the product of ownF[slot]^fpower and u the sum of ufactor x ownU[slot]
                    // over the resolved recipe.
                    for (int i = 0; i < c.own.Length; i++)
                    {
                        f *= Math.Pow(ownF[c.own[i]], c.fpower[i]);
                        u += c.ufactor[i] * ownU[c.own[i]];
                    }
                    dayAmp[j] = f * H[j];
                    dayPhase[j] = V + u - G[j];
                    daySpeed[j] = c.speed;
                }
                cachedDay = day;
            }

            double z = z0;
            for (int j = 0; j < ndc; j++)
            {
                // Each term's phase advances by its speed, in degrees an hour, times the hours
                // since 00:00.
                z += dayAmp[j] * Math.Cos((dayPhase[j] + daySpeed[j] * hours) * RAD);
            }
            return z;
        }

        // Astronomical arguments in degrees at 'hours' after 00:00 of 'day' (T in Julian centuries from 2000-01-01 12:00)
        private static void Astro(long day, double hours, out double tau, out double s, out double h, out double p, out double N, out double p1)
        {
            // The -0.5 day moves the origin from 00:00 to 12:00. s, h, p, N and p1 are the mean
            // longitudes of the Moon, the Sun, the lunar perigee, the lunar node and the solar
            // perigee, linear in T and not reduced to 0..360.
            double T = (day - DayNumber(1, 1, 2000) + hours / 24.0 - 0.5) / 36525.0;
            s = 218.3164591 + 481267.88134236 * T;
            h = 280.46645 + 36000.76983 * T;
            p = 83.353243 + 4069.0137111 * T;
            N = 125.044555 - 1934.1361849 * T;
            p1 = 282.94 + 1.7192 * T;
            // 15 x hours + 180 is the mean Sun's hour angle, 180 at 00:00, and adding h - s turns
            // it into the Moon's.
            tau = 15.0 * hours + 180.0 + h - s;
        }

        // Nodal factors f and u (degrees) of the constituents that have formulas of their own (N and p in radians)
        private static void OwnNodal(double N, double p)
        {
            // Slot 0 is the neutral factor for constituents without a formula of their own. Slots
            // 1 to 7 (Mm, Mf, O1, K1, J1, M2, K2) are series in N alone, with N in radians.
            ownF[0] = 1.0;
            ownU[0] = 0.0;
            ownF[1] = 1.000 - 0.130 * Math.Cos(N) + 0.0013 * Math.Cos(2 * N);
            ownU[1] = 0.0;
            ownF[2] = 1.043 + 0.414 * Math.Cos(N);
            ownU[2] = -23.7 * Math.Sin(N) + 2.7 * Math.Sin(2 * N) - 0.4 * Math.Sin(3 * N);
            ownF[3] = 1.009 + 0.187 * Math.Cos(N) - 0.015 * Math.Cos(2 * N);
            ownU[3] = 10.8 * Math.Sin(N) - 1.3 * Math.Sin(2 * N) + 0.2 * Math.Sin(3 * N);
            ownF[4] = 1.006 + 0.115 * Math.Cos(N) - 0.009 * Math.Cos(2 * N);
            ownU[4] = -8.9 * Math.Sin(N) + 0.7 * Math.Sin(2 * N);
            ownF[5] = 1.013 + 0.168 * Math.Cos(N) - 0.017 * Math.Cos(2 * N);
            ownU[5] = -12.9 * Math.Sin(N) + 1.3 * Math.Sin(2 * N);
            ownF[6] = 1.000 - 0.037 * Math.Cos(N);
            ownU[6] = -2.1 * Math.Sin(N);
            ownF[7] = 1.024 + 0.286 * Math.Cos(N) + 0.008 * Math.Cos(2 * N);
            ownU[7] = -17.7 * Math.Sin(N) + 0.7 * Math.Sin(2 * N);

            // L2 in slot 8 also depends on the perigee p: f and u are the length and angle of a
            // vector sum, and Atan2 gives u in degrees within -180..180.
            double fc = 1.0 - 0.2505 * Math.Cos(2 * p) - 0.1102 * Math.Cos(2 * p - N) - 0.0156 * Math.Cos(2 * p - 2 * N) - 0.037 * Math.Cos(N);
            double fs = -0.2505 * Math.Sin(2 * p) - 0.1102 * Math.Sin(2 * p - N) - 0.0156 * Math.Sin(2 * p - 2 * N) - 0.037 * Math.Sin(N);
            ownF[8] = Math.Sqrt(fc * fc + fs * fs);
            ownU[8] = Math.Atan2(fs, fc) / RAD;

            // M1 in slot 9 is formed the same way, from p and p - N.
            fc = 2.0 * Math.Cos(p) + 0.4 * Math.Cos(p - N);
            fs = Math.Sin(p) + 0.2 * Math.Sin(p - N);
            ownF[9] = Math.Sqrt(fc * fc + fs * fs);
            ownU[9] = Math.Atan2(fs, fc) / RAD;
        }
    }
}
