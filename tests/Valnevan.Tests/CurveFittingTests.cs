/*
 * Checks CPredict.ApplyCurveFitting, which turns a secondary port's high and low waters into a
 * 15-minute height series. A five-day prediction yields the middle three days, passing through
 * each turning point and never overshooting between neighbours. A two-day span or interval results
 * are refused.
 */
using System;
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    public class CurveFittingTests
    {
        /// <summary>
        /// Builds a reference port and a type 2 port worked from it by the given difference line.
        /// It then predicts high and low waters and trims the days outside the range.
        /// </summary>
        private static CResults Secondary(int sdd, int edd)
        {
            CPort port = new TestData().Port("REFERENCE", 1, 1, 0).Port("KING'S LYNN", 2, 1, 1).Reference()
                .Diffs("-2.70 0.0 0000 ODN 0000 0600 0100 0700 9.20 7.20 3.20 1.20 0030 0100 -0015 0010 0.40 0.20 -0.10 -0.30")
                .GetPort("KING'S LYNN");
            CResults r;
            Assert.Equal(0, port.Predict(EPredType.PRED_HLW, sdd, 3, 2026, edd, 3, 2026, 15, out r));
            r.RemoveExtraDays(sdd, 3, 2026, edd, 3, 2026);
            return r;
        }

        [Fact]
        public void FittedSeriesFollowsTheTurningPoints()
        {
            CResults res = Secondary(1, 5);
            CResults fitted;
            Assert.Equal(0, CPredict.ApplyCurveFitting(ref res, out fitted));

            Assert.Equal(EPredType.PRED_INT, fitted.stored);
            // The first and last days are dropped, so a 1–5 March run starts at 00:00 on 2 March
            // and holds 3 days of 96 quarter hours.
            Assert.Equal(new[] { 2, 3, 2026, 0, 0, 15 }, new[] { fitted.IVLdd, fitted.IVLmm, fitted.IVLyy, fitted.IVLhr, fitted.IVLmn, fitted.IVLinterval });
            Assert.Equal(3 * 96, fitted.IVLcount);
            Assert.Equal("KING'S LYNN", fitted.META_portname);

            for (int i = 0; i < res.HLWcount - 1; i++)
            {
                // Turns each tide time into a fractional index: hours since 2 March 00:00 times
                // four, e.g. 03:10 on 2 March gives 12.67.
                double from = CPredict.HoursInInterval(2, 3, 2026, 0, 0, res.HLWdd[i], res.HLWmm[i], res.HLWyy[i], res.HLWhr[i], res.HLWmn[i]) * 4.0;
                double to = CPredict.HoursInInterval(2, 3, 2026, 0, 0, res.HLWdd[i + 1], res.HLWmm[i + 1], res.HLWyy[i + 1], res.HLWhr[i + 1], res.HLWmn[i + 1]) * 4.0;
                int nearest = (int)Math.Round(from);
                if (nearest >= 0 && nearest < fitted.IVLcount)
                {
                    Assert.InRange(fitted.IVLz[nearest], res.HLWz[i] - 0.01, res.HLWz[i] + 0.01);
                }
                for (int j = Math.Max(0, (int)Math.Ceiling(from)); j <= to && j < fitted.IVLcount; j++)
                {
                    // Between two turning points, no fitted value may lie outside their two
                    // heights.
                    Assert.InRange(fitted.IVLz[j], Math.Min(res.HLWz[i], res.HLWz[i + 1]) - 1e-9, Math.Max(res.HLWz[i], res.HLWz[i + 1]) + 1e-9);
                }
            }
        }

        [Fact]
        public void FewerThanThreeDaysOrNoTurningPointsAreRefused()
        {
            CResults res = Secondary(1, 2);
            int count = res.HLWcount;
            CResults fitted;
            Assert.NotEqual(0, CPredict.ApplyCurveFitting(ref res, out fitted));
            Assert.Null(fitted);
            // A refusal leaves the input results untouched, still holding high and low waters.
            Assert.Equal(count, res.HLWcount);
            Assert.Equal(EPredType.PRED_HLW, res.stored);

            CResults intervals = new CResults(EPredType.PRED_INT, 96) { stored = EPredType.PRED_INT };
            Assert.NotEqual(0, CPredict.ApplyCurveFitting(ref intervals, out fitted));
        }
    }
}
