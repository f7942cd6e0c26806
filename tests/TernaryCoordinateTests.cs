/*
 * Checks the coordinate conversions of the three-axis plot and the sum histogram against bitmaps
 * of known size. GetThreeAxisPlotBounds gives the triangle for a bitmap. The other conversions map
 * ratio triples, zoom scales and sum values to screen points and back within that space.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Calvetix.XB.Epma.Data.PHProps;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class TernaryCoordinateTests
    {
        [Fact]
        public void TernaryPointsRoundTripAndFollowTheZoom()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap scatter = new Bitmap(500, 500))
            {
                // A 500 × 500 bitmap gives a triangle with a 50-pixel margin: the base runs from x
                // 50 to 450, so the side is 400, and the height 396 − 50 = 346 ≈ 400 × √3 / 2.
                Point[] plot = s.List.GetThreeAxisPlotBounds(scatter.Size);
                Assert.Equal(new[] { new Point(250, 50), new Point(450, 396), new Point(50, 396) }, plot);

                // Pure A lands one pixel from the apex, so the round-trip checks below allow a
                // pixel either way.
                Point apex = s.List.PointToThreeAxisScreen(new float[] { 1f, 0f, 0f }, s.Map, scatter);
                Assert.Equal(new Point(249, 51), apex);
                float[] ratio = s.List.PointToThreeAxisScatter(new Point(250, 300), s.Map, scatter);
                Point back = s.List.PointToThreeAxisScreen(ratio, s.Map, scatter);
                Assert.InRange(back.X, 249, 251);
                Assert.InRange(back.Y, 299, 301);
                Assert.Equal(1f, ratio[0] + ratio[1] + ratio[2], 4);

                // Zoomed to A from 0 to 50 %, the point A = 50 % is at the apex of the view.
                s.Map.ThreeAxisScale = new ThreeAxisScale(0f, 50f, 0f);
                Point half = s.List.PointToThreeAxisScreen(new float[] { 0.5f, 0f, 0.5f }, s.Map, scatter);
                Assert.InRange(half.X, 249, 251);
                Assert.InRange(half.Y, 49, 53);
            }
        }

        [Fact]
        public void ViewBoundsGiveTheAxisRangesOfTheScale()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap scatter = new Bitmap(500, 500))
            {
                Point[] plot = s.List.GetThreeAxisPlotBounds(scatter.Size);
                Point[] whole = s.List.GetThreeAxisViewBounds(new ThreeAxisScale(0f, 100f, 0f), plot);
                // The full-range view matches the plot triangle except for one pixel at the right
                // corner.
                Assert.Equal(new[] { new Point(250, 50), new Point(449, 396), new Point(50, 396) }, whole);

                Point[] zoom = s.List.GetThreeAxisViewBounds(new ThreeAxisScale(20f, 60f, 10f), plot);
                float aMin, aMax, bMin, bMax, cMin, cMax;
                // Reading the zoomed view back gives the scale's ranges, 20 to 60 for A and from
                // 10 for B, within one percent.
                s.List.GetThreeAxisViewBounds(scatter, zoom, out aMin, out aMax, out bMin, out bMax, out cMin, out cMax);
                Assert.InRange(aMin, 19f, 21f);
                Assert.InRange(aMax, 59f, 61f);
                Assert.InRange(bMin, 9f, 11f);
            }
        }

        [Fact]
        public void SumHistogramCoordinatesSpanTheSumRange()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap scatter = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            using (Bitmap sum = new Bitmap(301, 100, PixelFormat.Format32bppArgb))
            {
                // The sum range is read only after drawing, and the 301-pixel width maps x 0 to
                // the floored minimum and x 300 to the ceiled maximum.
                s.List.DrawThreeAxisImages(0, scatter, sum, null);
                int min = (int)System.Math.Floor(s.Map.MinSumIntensity);
                int max = (int)System.Math.Ceiling(s.Map.MaxSumIntensity);

                Assert.Equal(min, s.List.PointToSumHistogram(0, s.Map, sum));
                Assert.Equal(max, s.List.PointToSumHistogram(300, s.Map, sum));
                // Beyond the width the value clamps to the maximum, while a sum above the range
                // has no screen position and gives -1.
                Assert.Equal(max, s.List.PointToSumHistogram(400, s.Map, sum));
                Assert.Equal(0, s.List.PointToSumHistogramScreen(min, s.Map, sum));
                Assert.Equal(300, s.List.PointToSumHistogramScreen(max, s.Map, sum));
                Assert.Equal(-1, s.List.PointToSumHistogramScreen(max + 50, s.Map, sum));
            }
        }

        [Fact]
        public void GraphAreaDrawsTheFrameAndTheElementNames()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap scatter = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            {
                Point[] plot = s.List.GetThreeAxisPlotBounds(scatter.Size);
                s.List.DrawThreeAxisGraphArea(scatter, plot, s.Prop.MAImages[0], s.Prop.MAImages[1], s.Prop.MAImages[2], s.Map.ThreeAxisScale);
                // The bottom-left plot corner is opaque after drawing, and some visible pixels
                // above the apex show that text is drawn there.
                Assert.Equal(255, scatter.GetPixel(50, 396).A);
                Assert.True(Pixels.Count(scatter, new Rectangle(230, 20, 40, 25), c => c.A > 0) > 5);
            }
        }
    }
}
