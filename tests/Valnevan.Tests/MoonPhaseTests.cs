/*
 * Checks CMoonPhase.MoonPhaseCheck on known 2024 dates: 1 marks a new moon, 3 a full moon, and 0 a
 * day with neither.
 */
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    public class MoonPhaseTests
    {
        [Fact]
        public void MoonPhasesFallOnTheirDates()
        {
            CMoonPhase mp = new CMoonPhase();
            Assert.Equal(1, mp.MoonPhaseCheck(11, 1, 2024));    // new moons (UT)
            Assert.Equal(1, mp.MoonPhaseCheck(9, 2, 2024));
            Assert.Equal(1, mp.MoonPhaseCheck(10, 3, 2024));
            Assert.Equal(3, mp.MoonPhaseCheck(25, 1, 2024));    // full moon
            Assert.Equal(0, mp.MoonPhaseCheck(15, 2, 2024));
        }
    }
}
