/*
 * Reads the sample port list and daylight-saving file shipped with the program. It checks port
 * names, port types and prediction-type masks, the status text, a one-day prediction from each
 * port, and the span of the daylight-saving dates.
 */
using System;
using System.Linq;
using System.Reflection;
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    // The sample data files as the build copies them next to Valnevan.exe
    public class DataFilesTests
    {
        /// <summary>
        /// The program folder comes from the ProgramFolder metadata entry on the test assembly;
        /// First throws if there is none.
        /// </summary>
        public static readonly string ProgramFolder = typeof(DataFilesTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "ProgramFolder").Value;

        // CDstDates remembers the file it found first in a static field
        internal static CDstDates ReadDstDates(string dataFolder, string programFolder)
        {
            // Clearing the private static field makes the constructor search the given folders
            // again instead of reusing a file found by an earlier test.
            typeof(CDstDates).GetField("DST_filename", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return new CDstDates(dataFolder, programFolder);
        }

        [Fact]
        public void ShippedPortsGiveTheirPredictionTypes()
        {
            CPortList list = new CPortList(1, ProgramFolder, new TestData().Folder, true);
            Assert.Equal(new[] { "SAMPLE HARMONIC PORT", "SAMPLE SHALLOW WATER PORT", "KING'S LYNN" }, list.PortName.Take(list.NumPorts));
            Assert.Equal(new[] { 1, 1, 2 }, list.PortType.Take(list.NumPorts));

            // Masks summed from the flags each port offers: 31, 14 and 30.
            int[] expected = { 16 + 8 + 4 + 2 + 1, 8 + 4 + 2, 16 + 8 + 4 + 2 };
            for (int i = 0; i < list.NumPorts; i++)
            {
                CPort port;
                Assert.Equal(0, list.GetPort(i, out port));
                Assert.Equal(expected[i], port.PredTypesAvailable());
                Assert.Contains("not for navigation", port.portStatusText);

                CResults r;
                Assert.Equal(0, port.Predict(EPredType.PRED_HLW, 1, 3, 2026, 1, 3, 2026, 15, out r));
                Assert.InRange(r.HLWcount, 10, 14);
            }
        }

        [Fact]
        public void ShippedDaylightSavingDatesAreRead()
        {
            CDstDates dst = ReadDstDates(new TestData().Folder, ProgramFolder);
            // One entry per year from 1996 to 2040, 45 in all.
            Assert.Equal(2040 - 1996 + 1, dst.numdates);
            Assert.Equal(new DateTime(1996, 3, 31, 1, 0, 0).Ticks, dst.FirstTick);
            Assert.Equal(new DateTime(2040, 10, 28, 1, 0, 0).Ticks, dst.LastTick);
        }
    }
}
