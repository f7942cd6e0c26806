/*
 * Checks how DataPHList draws an element's intensity histogram into a bitmap and converts between
 * intensity values and histogram pixel columns. Each test builds a SampleMaps fixture of three 40
 * x 30 element maps, sometimes adjusts the stored HistogramScale through s.Prop, and then draws or
 * converts through s.List. The list reads scales from the shared Prop, so a SetHistogramScale call
 * must come before the draw it should affect. Pixels are judged by counting colours inside regions
 * taken from GetHistogramPlotBounds.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Types;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class HistogramTests
    {
        [Fact]
        public void HistogramDrawsBarsAndTheAssignedElementInRed()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap image = new Bitmap(300, 200, PixelFormat.Format32bppArgb))
            {
                Assert.True(s.List.DrawHistogramImage("Fe", image, true));
                Rectangle plot = s.List.GetHistogramPlotBounds(image);
                // For a 300 x 200 image the plot runs from x 10 to 250 and starts at y 10. The
                // bottom is taken from the result, so only the other three edges are pinned.
                Assert.Equal(Rectangle.FromLTRB(10, 10, 250, plot.Bottom), plot);
                // The tallest bar nearly reaches the top of the plot.
                Assert.True(Pixels.Count(image, new Rectangle(plot.Left, plot.Top, plot.Width, 30), Pixels.Is(Color.Black)) > 0);
                // The strip right of the plot in the top 20 rows must hold a reddish pixel (R over
                // 150, G under 100) when the drawn element is assigned.
                Assert.True(Pixels.Count(image, Rectangle.FromLTRB(plot.Right + 2, 0, 300, 20), c => c.R > 150 && c.G < 100) > 0);

                using (Bitmap plain = new Bitmap(300, 200, PixelFormat.Format32bppArgb))
                {
                    // The two-axis assignment is Fe-Si, so once the three-axis one becomes
                    // Fe-Si-Fe, O is in neither assignment and its histogram has no red in the
                    // strip.
                    s.Map.ThreeAxisAssigned = new Calvetix.XB.Epma.Data.PHProps.CombinationProp("Fe", "Si", "Fe");
                    Assert.True(s.List.DrawHistogramImage("O", plain, true));
                    Assert.Equal(0, Pixels.Count(plain, Rectangle.FromLTRB(plot.Right + 2, 0, 300, 20), c => c.R > 150 && c.G < 100));
                }
            }
        }

        [Fact]
        public void IdentificationMarksFollowTheHistogramScale()
        {
            using (SampleMaps s = new SampleMaps(concentration: true))
            using (Bitmap image = new Bitmap(300, 200, PixelFormat.Format32bppArgb))
            {
                IdentificationProp id = ConcentrationTests.AddSquareMark(s, MapFileUtilityTests.Composition(Element.Fe, 40, Element.Si, 60));
                // The zoom runs from 30 to 60 intensity units. The mark's Fe concentration is read
                // back from ConcList below rather than assumed.
                HistogramScale zoom = new HistogramScale();
                zoom.MinIntensity = 30;
                zoom.MaxIntensity = 60;
                s.Prop.SetHistogramScale("Fe", zoom);

                Assert.True(s.List.DrawHistogramImage("Fe", image, true));
                // Scans columns from the left and keeps the first one that holds any magenta
                // pixel. This is the left edge of the drawn mark.
                int markLeft = Enumerable.Range(0, image.Width).First(x => Pixels.Count(image, new Rectangle(x, 0, 1, image.Height), Pixels.Is(Color.Magenta)) > 0);
                // Allows one pixel either way between the drawn mark and the computed screen
                // column, to absorb rounding.
                Assert.InRange(markLeft - s.List.PointToHistogramScreen((float)id.ConcList[Element.Fe], "Fe", image), -1, 1);

                // A scale of one value has no positions for marks.
                zoom.MinIntensity = zoom.MaxIntensity = 70;
                s.Prop.SetHistogramScale("Fe", zoom);
                Assert.True(s.List.DrawHistogramImage("Fe", image, true));
                Assert.Equal(0, Pixels.Count(image, Pixels.Is(Color.Magenta)));
            }
        }

        [Fact]
        public void ARangeOfOneValueOrWithoutDataStillDraws()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap image = new Bitmap(300, 200, PixelFormat.Format32bppArgb))
            {
                Rectangle plot = s.List.GetHistogramPlotBounds(image);
                HistogramScale scale = new HistogramScale();
                // A range of one value still draws bars; the tallest one reaches the top 30 rows
                // of the plot.
                scale.MinIntensity = scale.MaxIntensity = 104;
                s.Prop.SetHistogramScale("Fe", scale);
                Assert.True(s.List.DrawHistogramImage("Fe", image, false));
                Assert.True(Pixels.Count(image, new Rectangle(plot.Left, plot.Top, plot.Width, 30), Pixels.Is(Color.Black)) > 0);

                // Fe counts top out at 106, so a 200 to 300 range holds no pixel at all.
                scale.MinIntensity = 200;
                scale.MaxIntensity = 300;
                s.Prop.SetHistogramScale("Fe", scale);
                Assert.True(s.List.DrawHistogramImage("Fe", image, false));
                // Every bin is empty: each column draws only the baseline of an empty bar.
                Assert.Equal(0, Pixels.Count(image, new Rectangle(plot.Left, plot.Top, plot.Width, plot.Height - 1), Pixels.Is(Color.Black)));
                Assert.Equal(plot.Width, Pixels.Count(image, new Rectangle(plot.Left, plot.Bottom - 1, plot.Width, 1), Pixels.Is(Color.Black)));
            }
        }

        [Fact]
        public void UnknownElementFillsTheOutsideColourAndAnswersFalse()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap image = new Bitmap(300, 200, PixelFormat.Format32bppArgb))
            {
                Assert.False(s.List.DrawHistogramImage("Cu", image, true));
                // 300 * 200 means every pixel of the image carries the outside background colour.
                Assert.Equal(300 * 200, Pixels.Count(image, Pixels.Is(s.List.DispSettingsProp.OutsideBGColor)));
                // Both conversions answer -1 for an element that has no map.
                Assert.Equal(-1f, s.List.PointToHistogram(100, "Cu", image));
                Assert.Equal(-1, s.List.PointToHistogramScreen(50f, "Cu", image));
            }
        }

        [Fact]
        public void CancelStopsCountingAfterTheRowInProgress()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap image = new Bitmap(300, 200, PixelFormat.Format32bppArgb))
            {
                List<int> progress = new List<int>();
                // The handler cancels on the first report it receives, from inside the drawing
                // call.
                s.List.HistogramReportProgress += (o, e) => { progress.Add(e.Percent); s.List.CancelHistogramImage(); };
                Assert.True(s.List.DrawHistogramImage("Fe", image, false));
                // Only the 3 percent report arrives before counting stops, yet the call still
                // returns true.
                Assert.Equal(new[] { 3 }, progress);
            }
        }

        [Fact]
        public void HistogramCoordinatesMapTheScaleOntoThePlot()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap image = new Bitmap(300, 200))
            {
                double min, max;
                // The Fe counts in SampleMaps run from 10 (right half) to 106 (left half).
                s.List.GetHistogramViewBounds("Fe", out min, out max);
                Assert.Equal(10.0, min);
                Assert.Equal(106.0, max);

                Rectangle plot = s.List.GetHistogramPlotBounds(image);
                // The minimum lands on the plot's first column and the maximum on its last column,
                // Right - 1.
                Assert.Equal(plot.Left, s.List.PointToHistogramScreen(10f, "Fe", image));
                Assert.Equal(plot.Right - 1, s.List.PointToHistogramScreen(106f, "Fe", image));
                Assert.Equal(10f, s.List.PointToHistogram(plot.Left, "Fe", image), 3);
                // Middle column: (10 + 106) / 2 = 58, compared to zero decimal places.
                Assert.Equal(58f, s.List.PointToHistogram(plot.Left + (plot.Width - 1) / 2, "Fe", image), 0);
            }
        }
    }
}
