/*
 * Builds a port whose second harmonic splits every low water in two, then runs the CResults
 * clean-up chain. It checks that at most five alternating tides a day remain. It also checks that
 * each kept tide maps back to an unflagged entry in the all-tides arrays, and that SwapTwoTides
 * trades a kept tide for a flagged one.
 */
using System.Linq;
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    // MainWindow.OnClickPredictTides' removal of extra tides, and GraphWindow's swap of a kept and a removed tide
    public class ComplexTideTests
    {
        // M2 with a strong M4: every low water is double, up to 8 turning points a day
        private static CResults Predict(int complexity)
        {
            CPort port = new TestData().Port("DOUBLE LOW", 1, 1, complexity)
                .Constants(3.0, 0.0, new[] { 1.0, 0.45 }, new[] { 0.0, 0.0 }, new[] { 31, 48 }).GetPort("DOUBLE LOW");
            CResults r;
            Assert.Equal(0, port.Predict(EPredType.PRED_HLW, 1, 3, 2026, 8, 3, 2026, 15, out r));
            r.CountMaxPerDay();
            Assert.True(r.HLWmaxperday > 5);

            // Complexity 1 takes AnalysePrediction and any other value takes AnalysePrediction2,
            // so the theory covers both.
            int code = (complexity == 1) ? r.AnalysePrediction(port.Z0) : r.AnalysePrediction2(port.Z0);
            Assert.Equal(0, code);
            // CopyIntoAllArrays comes before the removals, so the all-tides arrays still hold
            // every turning point that the deleted flags and HLWallidx refer to.
            r.CopyIntoAllArrays();
            r.RemoveNullPreds();
            r.RemoveExtraDays(1, 3, 2026, 8, 3, 2026);
            r.RemoveHighsOrLows(EPredType.PRED_HLW);
            r.FillIndexSyncArray();
            r.CountMaxPerDay();
            return r;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void ExtraTidesAreRemovedAndMarked(int complexity)
        {
            CResults r = Predict(complexity);
            Assert.InRange(r.HLWmaxperday, 3, 5);
            Assert.Equal(r.HLWcount, r.allHLWdel.Take(r.allHLWcount).Count(d => !d));
            for (int i = 0; i < r.HLWcount; i++)
            {
                int a = r.HLWallidx[i];
                Assert.False(r.allHLWdel[a]);
                Assert.Equal((r.allHLWdd[a], r.allHLWhr[a], r.allHLWmn[a], r.allHLWz[a]), (r.HLWdd[i], r.HLWhr[i], r.HLWmn[i], r.HLWz[i]));
                // With a 3.0 mean level, highs lie above it and lows below, so consecutive kept
                // heights must fall on opposite sides.
                if (i > 0) Assert.True((r.HLWz[i] > 3.0) != (r.HLWz[i - 1] > 3.0), "kept tides alternate");
            }
        }

        [Fact]
        public void SwapTwoTidesSwapsAKeptAndARemovedTide()
        {
            CResults r = Predict(0);
            r.ComputeHLWhours();
            int kept = r.HLWallidx[1];
            // Picks the first flagged tide lying between the kept tides on either side of index 1,
            // so the new tide has the same neighbours.
            int removed = Enumerable.Range(r.HLWallidx[0] + 1, r.HLWallidx[2] - r.HLWallidx[0] - 1).First(a => r.allHLWdel[a]);

            r.SwapTwoTides(1, removed);
            Assert.True(r.allHLWdel[kept]);
            Assert.False(r.allHLWdel[removed]);
            Assert.Equal(removed, r.HLWallidx[1]);
            Assert.Equal((r.allHLWdd[removed], r.allHLWhr[removed], r.allHLWmn[removed], r.allHLWz[removed]), (r.HLWdd[1], r.HLWhr[1], r.HLWmn[1], r.HLWz[1]));
            // The swap must also refresh HLWhours: hours from 00:00 on the first kept tide's day,
            // all in March 2026, compared to six places.
            Assert.Equal(CPredict.HoursInInterval(r.HLWdd[0], 3, 2026, 0, 0, r.HLWdd[1], 3, 2026, r.HLWhr[1], r.HLWmn[1]), r.HLWhours[1], 6);
        }
    }
}
