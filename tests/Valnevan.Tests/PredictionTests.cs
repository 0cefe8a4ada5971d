/*
 * Tests for tide predictions, run against ports built by TestData from a known set of harmonic
 * constants. Each test builds a CPortList folder, fetches a port by name, calls Predict or
 * ComputeStats with a date range and interval, and checks the integer return code and the filled
 * CResults or CStats. Expected times and heights come from a prediction of the same constants.
 * Times are compared within two minutes and heights within a centimetre, because the port computes
 * its extremes on its own time grid.
 */
using System;
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    public class PredictionTests
    {
        private static CPort HarmonicPort()
        {
            // Builds a single type-1 port whose record 1 is the reference constant set, so every
            // test using it predicts the same tides.
            return new TestData().Port("HARMONIC", 1, 1, 0).Reference().GetPort("HARMONIC");
        }

        private static void AssertTide(CResults r, int i, int dd, int hr, int mn, double z)
        {
            // The expected time is always in March 2026 and is compared with the result's own
            // date, so the check works across midnight; the sign of the difference is dropped.
            double minutes = CPredict.HoursInInterval(dd, 3, 2026, hr, mn, r.HLWdd[i], r.HLWmm[i], r.HLWyy[i], r.HLWhr[i], r.HLWmn[i]) * 60.0;
            Assert.True(Math.Abs(minutes) <= 2.0, $"tide {i}: {r.HLWdd[i]} {r.HLWhr[i]:00}:{r.HLWmn[i]:00}, expected {dd} {hr:00}:{mn:00}");
            Assert.InRange(r.HLWz[i], z - 0.01, z + 0.01);
        }

        [Fact]
        public void HighAndLowWatersMatchTheReferencePrediction()
        {
            CResults r;
            // Returns 0 on success, and `r.stored` records which kind of result the arrays hold.
            Assert.Equal(0, HarmonicPort().Predict(EPredType.PRED_HLW, 1, 3, 2026, 2, 3, 2026, 15, out r));
            Assert.Equal(EPredType.PRED_HLW, r.stored);

            // from the day before the start to the day after the end
            Assert.Equal(28, r.HLWdd[0]);
            Assert.Equal(2, r.HLWmm[0]);
            Assert.Equal(3, r.HLWdd[r.HLWcount - 1]);

            int i = Array.FindIndex(r.HLWdd, d => d == 1);
            AssertTide(r, i, 1, 3, 37, 2.292);
            AssertTide(r, i + 1, 1, 9, 33, 8.509);
            AssertTide(r, i + 2, 1, 16, 7, 1.622);
            AssertTide(r, i + 3, 1, 22, 4, 8.536);
            AssertTide(r, i + 4, 2, 4, 27, 1.760);
            AssertTide(r, i + 5, 2, 10, 20, 9.021);
            AssertTide(r, i + 6, 2, 16, 53, 1.112);
            AssertTide(r, i + 7, 2, 22, 47, 8.952);
            for (int j = 1; j < r.HLWcount; j++)
            {
                // At j = 1 the right side is false, so the second extreme must be higher than the
                // first, which means the list must start with a low water; after that each rise
                // must follow a fall and each fall a rise.
                Assert.True((r.HLWz[j] > r.HLWz[j - 1]) != (j > 1 && r.HLWz[j - 1] > r.HLWz[j - 2]), "highs and lows alternate");
            }
        }

        [Fact]
        public void IntervalHeightsStartAtMidnightOfTheStartDay()
        {
            CResults r;
            Assert.Equal(0, HarmonicPort().Predict(EPredType.PRED_INT, 1, 3, 2026, 2, 3, 2026, 10, out r));
            Assert.Equal(EPredType.PRED_INT, r.stored);
            // Two days at a 10-minute step give 1440 / 10 = 144 heights per day, 288 in all.
            Assert.Equal(2 * 144, r.IVLcount);
            Assert.Equal(new[] { 1, 3, 2026, 0, 0, 10 }, new[] { r.IVLdd, r.IVLmm, r.IVLyy, r.IVLhr, r.IVLmn, r.IVLinterval });
            Assert.InRange(r.IVLz[0], 5.774 - 0.01, 5.774 + 0.01);
        }

        /// <summary>
        /// Returns the first extreme on that day and hour, or -1; passing -1 to AssertTide makes
        /// the array access throw.
        /// </summary>
        private static int Find(CResults r, int dd, int hr)
        {
            for (int i = 0; i < r.HLWcount; i++)
            {
                if (r.HLWdd[i] == dd && r.HLWhr[i] == hr) return i;
            }
            return -1;
        }

        [Fact]
        public void HighWatersOnlyAsMainWindowReducesThem()
        {
            CResults r;
            Assert.Equal(0, HarmonicPort().Predict(EPredType.PRED_HW, 1, 3, 2026, 2, 3, 2026, 15, out r));
            // Asking for high waters alone still stores a full high-and-low list with the extra
            // days until the two calls below reduce it.
            Assert.Equal(EPredType.PRED_HLW, r.stored);
            r.RemoveExtraDays(1, 3, 2026, 2, 3, 2026);
            // After the extra days are trimmed and the lows are dropped, only the two highs of 1
            // March and the two of 2 March remain, at 09:33, 22:04, 10:20 and 22:47.
            r.RemoveHighsOrLows(EPredType.PRED_HW);

            Assert.Equal(EPredType.PRED_HW, r.stored);
            Assert.Equal(4, r.HLWcount);
            AssertTide(r, 0, 1, 9, 33, 8.509);
            AssertTide(r, 3, 2, 22, 47, 8.952);
        }

        [Fact]
        public void SecondaryPortMovesTheReferenceTidesByTheInterpolatedDifferences()
        {
            CPort port = new TestData().Port("REFERENCE", 1, 1, 0).Port("SECONDARY", 2, 1, 1).Reference()
                .Diffs("-2.70 0.0 0000 ODN 0000 0600 0100 0700 9.20 7.20 3.20 1.20 0030 0100 -0015 0010 0.40 0.20 -0.10 -0.30")
                .GetPort("SECONDARY");
            // A secondary port reports every term except the 1 that the harmonic port in the
            // shallow-water test also reports.
            Assert.Equal(16 + 8 + 4 + 2, port.PredTypesAvailable());

            CResults r;
            Assert.Equal(0, port.Predict(EPredType.PRED_HLW, 1, 3, 2026, 1, 3, 2026, 15, out r));
            Assert.Equal(EPredType.PRED_HLW, r.stored);

            // reference HW 09:33 8.509: +30 min at 00:00 and +60 at 06:00, so +42 at 09:33 (back towards +30 at 12:00);
            // height +0.20 at 7.20 and +0.40 at 9.20, so +0.33 at 8.509
            AssertTide(r, Find(r, 1, 10), 1, 10, 15, 8.840);
            // reference LW 03:37 2.292: -15 min at 01:00 and +10 at 07:00, so -4; -0.10 at 3.20 and -0.30 at 1.20, so -0.19
            AssertTide(r, Find(r, 1, 3), 1, 3, 33, 2.101);
        }

        [Fact]
        public void ShallowWaterCorrectionsMoveHighAndLowWaters()
        {
            // M2 alone: at each high water its phase is G = 320, so with an M2 phase of 230 for the
            // corrections the angle is 90 degrees at high water and 270 at low water
            double[] h = { 2.0 }, g = { 320.0 };
            int[] k = { 31 };
            TestData data = new TestData().Port("PLAIN", 1, 1, 0).Port("SHALLOW", 1, 2, 0)
                .Constants(5.0, 0.0, h, g, k)
                .Constants(5.0, 0.0, h, g, k, 230.0,
                    new TypeSWC { rt1 = 20.0f, rt2 = -10.0f, k = 0 },
                    new TypeSWC { rh1 = 0.5f, xh1 = 0.3f, xh2 = 0.2f, k = 1 });
            CPort plain = data.GetPort("PLAIN");
            CPort shallow = data.GetPort("SHALLOW");
            Assert.Equal(16 + 8 + 4 + 2 + 1, plain.PredTypesAvailable());
            Assert.Equal(8 + 4 + 2, shallow.PredTypesAvailable());

            CResults before, after;
            Assert.Equal(0, plain.Predict(EPredType.PRED_HLW, 1, 3, 2026, 1, 3, 2026, 15, out before));
            Assert.Equal(0, shallow.Predict(EPredType.PRED_HLW, 1, 3, 2026, 1, 3, 2026, 15, out after));
            Assert.Equal(before.HLWcount, after.HLWcount);
            for (int i = 0; i < before.HLWcount; i++)
            {
                // M2 alone swings by 2.0 around Z0 5.0, so any extreme above 5.0 is a high water.
                bool high = before.HLWz[i] > 5.0;
                double moved = CPredict.HoursInInterval(before.HLWdd[i], before.HLWmm[i], before.HLWyy[i], before.HLWhr[i], before.HLWmn[i],
                    after.HLWdd[i], after.HLWmm[i], after.HLWyy[i], after.HLWhr[i], after.HLWmn[i]) * 60.0;
                // Exact equality: the correction must move each high by exactly +20 minutes and
                // each low by exactly -10.
                Assert.Equal(high ? 20.0 : -10.0, moved);
                Assert.Equal(before.HLWz[i] + (high ? 0.3 : -0.2), after.HLWz[i], 3);
            }

            // The port with shallow-water corrections refuses interval heights with code 9 and
            // gives no results.
            Assert.Equal(9, shallow.Predict(EPredType.PRED_INT, 1, 3, 2026, 1, 3, 2026, 15, out after));
            Assert.Null(after);
        }

        [Fact]
        public void ErrorCodesAsMainWindowReadsThem()
        {
            CPort port = HarmonicPort();
            CResults r;
            Assert.Equal(901, port.Predict(EPredType.PRED_STAT, 1, 3, 2026, 2, 3, 2026, 15, out r));
            Assert.Equal(5, port.Predict(EPredType.UNDEFINED, 1, 3, 2026, 2, 3, 2026, 15, out r));
            // 29 February 2026 does not exist, since 2026 is not a leap year.
            Assert.Equal(1, port.Predict(EPredType.PRED_HLW, 29, 2, 2026, 2, 3, 2026, 15, out r));
            Assert.Equal(2, port.Predict(EPredType.PRED_HLW, 2, 3, 2026, 1, 3, 2026, 15, out r));
            Assert.Equal(3, port.Predict(EPredType.PRED_INT, 1, 3, 2026, 2, 3, 2026, 7, out r));
            // A failing call leaves the out parameter null.
            Assert.Null(r);

            CPort empty = new TestData().Port("EMPTY", 1, 1, 0).Constants(5.0, 0.0, new double[0], new double[0], new int[0]).GetPort("EMPTY");
            // A record with no constituents is rejected with code 12.
            Assert.Equal(12, empty.Predict(EPredType.PRED_HLW, 1, 3, 2026, 2, 3, 2026, 15, out r));

            CPort highsOnly = new TestData().Port("REFERENCE", 1, 1, 0).Port("SECONDARY", 2, 1, 1).Reference()
                .Diffs("0.0 0.0 0000 ODN 0000 0600 -9999 -9999 9.20 7.20 -999 -999 0030 0100 -9999 -9999 0.40 0.20 -999 -999")
                .GetPort("SECONDARY");
            // With the low-water fields left at -9999 and -999, a full high-and-low prediction
            // fails with 11, while high waters alone succeed.
            Assert.Equal(11, highsOnly.Predict(EPredType.PRED_HLW, 1, 3, 2026, 2, 3, 2026, 15, out r));
            Assert.Equal(0, highsOnly.Predict(EPredType.PRED_HW, 1, 3, 2026, 2, 3, 2026, 15, out r));
            Assert.Equal(EPredType.PRED_HW, r.stored);
        }

        [Fact]
        public void OwnHarmonicsWithOneCorrectionReadFromUsercon()
        {
            CPort port = new TestData().Port("OWN", 4, 1, 0).Text("usercon.dat",
                "1 1\nOWN\n5.0 \"Chart Datum\"\n-2.5 ODN\n2.0 320.0 31\n230.0\n0 0 20 0 0 0 0 0 0\n").GetPort("OWN");
            // The user file gives one constituent and one correction for a type-4 port.
            Assert.Equal(4, port.PredTypesAvailable());       // high waters only

            CResults r;
            Assert.Equal(11, port.Predict(EPredType.PRED_HLW, 1, 3, 2026, 1, 3, 2026, 15, out r));
        }

        [Fact]
        public void StatisticsOfTheReferenceConstants()
        {
            CStats stats = new CStats(1, 1, 2026, 31, 12, 2026);
            Assert.Equal(0, HarmonicPort().ComputeStats(EPredType.PRED_STAT, 1, 1, 2026, 31, 12, 2026, ref stats));
            // Spring highs and lows are Z0 plus or minus the first two amplitudes: 5.20 ± 4.00
            // gives 9.20 and 1.20.
            Assert.Equal(5.20 + 3.00 + 1.00, stats.MHWS, 3);
            Assert.Equal(5.20 - 3.00 - 1.00, stats.MLWS, 3);
            // HAT and LAT must lie beyond the spring levels and at least as far out as the
            // extremes over the requested year.
            Assert.True(stats.HAT > stats.MHWS && stats.HAT >= stats.HATperiod);
            Assert.True(stats.LAT < stats.MLWS && stats.LAT <= stats.LATperiod);
        }
    }
}
