/*
 * Checks CDstDates.AdjustResults on predictions for a harmonic test port. Tides from the start of
 * summer time on move one hour later with unchanged heights. Results before the first listed year,
 * or with no daylight-saving file, give error codes.
 */
using System.Windows;
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    public class DaylightSavingTests
    {
        private static CResults Predict(int sdd, int smm, int syy, int edd, int emm, int eyy)
        {
            CResults r;
            Assert.Equal(0, new TestData().Port("HARMONIC", 1, 1, 0).Reference().GetPort("HARMONIC").Predict(EPredType.PRED_HLW, sdd, smm, syy, edd, emm, eyy, 15, out r));
            return r;
        }

        [Fact]
        public void SummerTimeMovesOnlyTheTidesInsideItsPeriod()
        {
            CDstDates dst = DataFilesTests.ReadDstDates(new TestData().Folder, DataFilesTests.ProgramFolder);
            CResults before = Predict(28, 3, 2026, 30, 3, 2026);        // summer time begins 29 March 01:00
            // A second, identical prediction, so each adjusted tide can be compared with its
            // unadjusted twin by index.
            CResults after = Predict(28, 3, 2026, 30, 3, 2026);
            Assert.Equal(0, dst.AdjustResults(ref after));

            for (int i = 0; i < before.HLWcount; i++)
            {
                // Inside means at or after 01:00 on 29 March; the window ends on 30 March, before
                // summer time ends.
                bool inside = before.HLWdd[i] > 29 || before.HLWmm[i] > 3 || (before.HLWdd[i] == 29 && before.HLWhr[i] >= 1);
                double moved = CPredict.HoursInInterval(before.HLWdd[i], before.HLWmm[i], before.HLWyy[i], before.HLWhr[i], before.HLWmn[i],
                    after.HLWdd[i], after.HLWmm[i], after.HLWyy[i], after.HLWhr[i], after.HLWmn[i]);
                Assert.Equal(inside ? 1.0 : 0.0, moved);
                Assert.Equal(before.HLWz[i], after.HLWz[i]);
            }
        }

        [Fact]
        public void ResultsBeforeTheFirstPeriodOrNoFile()
        {
            CDstDates dst = DataFilesTests.ReadDstDates(new TestData().Folder, DataFilesTests.ProgramFolder);
            CResults r = Predict(1, 6, 1995, 2, 6, 1995);
            // June 1995 falls before the file's first year, 1996, so -3 comes back.
            Assert.Equal(-3, dst.AdjustResults(ref r));

            MessageBox.Shown.Clear();
            TestData empty = new TestData();
            // Both search folders are empty, so no file is found, a message is shown, and the
            // later adjustment returns -2.
            dst = DataFilesTests.ReadDstDates(empty.Folder, empty.Folder);
            Assert.Equal(0, dst.numdates);
            Assert.Contains(MessageBox.Shown, m => m.Contains("No Daylight Saving Time file found."));
            Assert.Equal(-2, dst.AdjustResults(ref r));
        }
    }
}
