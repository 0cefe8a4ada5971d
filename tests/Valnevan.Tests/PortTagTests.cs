/*
 * Checks that tags in a port's status text reach the port: [#HT] and [#LT] thresholds and a
 * {lat,lng} position. Predictions for tagged ports must match an untagged one except where a
 * height passes its threshold.
 */
using Melvovia;
using Xunit;

namespace Valnevan.Tests
{
    // Thresholds and positions written in index.dat's status text
    public class PortTagTests
    {
        [Fact]
        public void ThresholdsAndPositionsReachThePortAndItsHeights()
        {
            TestData data = new TestData().Reference()
                .Port("PLAIN", 1, 1, 0)
                .Port("HIGH CUT", 1, 1, 0, "Lock gates [#HT:8.60:8.60] {-33.8568,151.2153}")
                .Port("LOW CUT", 1, 1, 0, "Drying harbour [#LT:2.0:0.0]");
            CPort high = data.GetPort("HIGH CUT");
            CPort low = data.GetPort("LOW CUT");
            // Each tag gives the threshold type, the threshold and the height used in its place.
            Assert.Equal(('H', 8.60, 8.60), (high.ThresholdType, high.ThresholdVal, high.ThresholdSetTo));
            Assert.Equal(('L', 2.0, 0.0), (low.ThresholdType, low.ThresholdVal, low.ThresholdSetTo));
            Assert.Equal((33, 51, 'S', 151, 13, 'E'), (high.LatDeg, high.LatMin, high.LatNS, high.LngDeg, high.LngMin, high.LngEW));
            Assert.False(low.HasGeoLocation);

            CResults plain, cutHigh, cutLow;
            Assert.Equal(0, data.GetPort("PLAIN").Predict(EPredType.PRED_HLW, 1, 3, 2026, 2, 3, 2026, 15, out plain));
            Assert.Equal(0, high.Predict(EPredType.PRED_HLW, 1, 3, 2026, 2, 3, 2026, 15, out cutHigh));
            Assert.Equal(0, low.Predict(EPredType.PRED_HLW, 1, 3, 2026, 2, 3, 2026, 15, out cutLow));
            Assert.Equal(-33, cutHigh.META_latdeg * (cutHigh.META_latNS == 'S' ? -1 : 1));
            for (int i = 0; i < plain.HLWcount; i++)
            {
                double z = plain.HLWz[i];
                // Heights above 8.60 become 8.60 and heights below 2.0 become 0.0; all others are
                // unchanged.
                Assert.Equal(z > 8.60 ? 8.60 : z, cutHigh.HLWz[i]);
                Assert.Equal(z < 2.0 ? 0.0 : z, cutLow.HLWz[i]);
            }
            // These checks make sure the untagged prediction crosses both thresholds, so the
            // comparisons above really test the cut.
            Assert.Contains(plain.HLWz, z => z > 8.60);
            Assert.Contains(plain.HLWz, z => z < 2.0);
        }
    }
}
