/*
 * Exercises the three-axis plot drawing on sample element maps. Each test builds a SampleMaps
 * fixture, draws into a scatter bitmap and a sum-histogram bitmap, and then checks pixel colours,
 * the recorded sum range or the per-cell counts returned through ExportData. Changing
 * DispSettingsProp.PlotStyle between draws of the same fixture selects the scatter,
 * colour-composition, histogram and level-slice renderings. Other tests cover cancelling from the
 * progress event, partial lines drawn with DrawThreeAxisImagesPL, an axis without an image that
 * makes the draw fail, the full-resolution DrawThreeAxisImageDT, and the per-axis miniature.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Calvetix.XB.Epma.Data;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Types;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class ThreeAxisTests
    {
        /// <summary>
        /// Total of the three element counts at one pixel. The tests use it to predict
        /// MinSumIntensity and MaxSumIntensity, and to work out which pixels a sum range keeps.
        /// </summary>
        static double Sum(int x, int y)
        {
            return SampleMaps.FeCounts(x, y) + SampleMaps.SiCounts(x, y) + SampleMaps.OCounts(x, y);
        }

        /// <summary>
        /// Builds a fixture with two phases: Fe-rich from a three-axis area and Si-rich from a
        /// two-axis area with the given bounds. MakeAllPhaseImage(0) runs after both areas are
        /// added, so the phase image reflects them.
        /// </summary>
        static SampleMaps WithPhases()
        {
            SampleMaps s = new SampleMaps();
            SampleMaps.AddFeRichThreeAxisArea(s.AddPhase("Fe-rich", Color.Red));
            SampleMaps.AddTwoAxisArea(s.AddPhase("Si-rich", Color.Blue), 0, 80, 50, 200);
            s.List.MakeAllPhaseImage(0);
            return s;
        }

        [Fact]
        public void TernaryPlotInEachStyleAndItsSumHistogram()
        {
            using (SampleMaps s = WithPhases())
            using (Bitmap sc = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            using (Bitmap hist = new Bitmap(300, 100, PixelFormat.Format32bppArgb))
            {
                // With the fixture's default plot style, points are drawn black in the scatter and
                // bars black in the histogram.
                Assert.True(s.List.DrawThreeAxisImages(0, sc, hist, null));
                // The Fe-rich half (Fe 0.63, Si 0.06 of the sum) plots near (199, 180).
                Assert.True(Pixels.Count(sc, Rectangle.FromLTRB(185, 165, 215, 195), Pixels.Is(Color.Black)) > 5);
                Assert.True(Pixels.Count(hist, Pixels.Is(Color.Black)) > 0);
                // Walks index i over all W*H pixels in row order, so x = i % W and y = i / W; for
                // example i = W + 2 gives pixel (2, 1).
                double[] sums = Enumerable.Range(0, SampleMaps.W * SampleMaps.H).Select(i => Sum(i % SampleMaps.W, i / SampleMaps.W)).ToArray();
                Assert.Equal(sums.Min(), s.Map.MinSumIntensity);
                Assert.Equal(sums.Max(), s.Map.MaxSumIntensity);

                // ColorComposition colours each point by its phase, so both phase colours must
                // show up.
                s.List.DispSettingsProp.PlotStyle = PHPlotStyle.ColorComposition;
                s.List.DrawThreeAxisImages(0, sc, hist, null);
                Assert.True(Pixels.Count(sc, Pixels.Is(Color.Red)) > 10);
                Assert.True(Pixels.Count(sc, Pixels.Is(Color.Blue)) > 10);

                s.List.DispSettingsProp.PlotStyle = PHPlotStyle.Histogram;
                // The first draw fills counts and the second renders without export, so the level
                // range can be compared against the counts.
                ExportData counts = new ExportData();
                s.List.DrawThreeAxisImages(0, sc, hist, counts);
                s.List.DrawThreeAxisImages(0, sc, hist, null);
                Assert.True(Pixels.Count(sc, Pixels.IsLevelColour) > 10);
                // The colour level stored for the assigned element combination must have a MaxPlot
                // equal to the largest cell count.
                ColorLevelProp level = s.Prop.GetColorLevel(s.Map.ThreeAxisAssigned);
                Assert.Equal(counts.Plots.Max(), level.MaxPlot);
                // The cell with the most hits takes the top colour.
                Point[] bounds = s.List.GetThreeAxisPlotBounds(sc.Size);
                // First cell holding the largest count; Plots is row-major with counts.Width cells
                // per row.
                int most = System.Array.IndexOf(counts.Plots, level.MaxPlot);
                // Rebuilds the 160-step colour scale from the same min, max, background and
                // adjustment; index 159 is the last, highest step.
                Color top = ColorLevelProp.Create(level.MinPlot, level.MaxPlot, 160, s.List.DispSettingsProp.InsideBGColor, s.List.DispSettingsProp.ColorLevelAdjust).ColorList[159].Color;
                // Export cell (most % Width, most / Width) sits one pixel per cell from the left
                // edge bounds[2].X and the top bounds[0].Y. For example, with Width 401 and most
                // 803, the cell is column 1 of row 2.
                Assert.Equal(top.ToArgb(), sc.GetPixel(bounds[2].X + most % counts.Width, bounds[0].Y + most / counts.Width).ToArgb());
            }
        }

        [Fact]
        public void SumHistogramOfEqualSumsIsOneBin()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            using (Bitmap hist = new Bitmap(300, 100, PixelFormat.Format32bppArgb))
            {
                // A third map that makes every pixel's sum 300, as normalised data would.
                s.AddMap("Rest", Element.Al, "WDS", (x, y) => 300 - SampleMaps.FeCounts(x, y) - SampleMaps.SiCounts(x, y), null);
                // Puts Fe, Si and the added Rest map on the three axes, so every pixel's sum is
                // the same.
                s.Map.ThreeAxisAssigned = new CombinationProp("Fe", "Si", "Rest");
                Assert.True(s.List.DrawThreeAxisImages(0, sc, hist, null));
                // With the minimum equal to the maximum, the histogram must still draw a bar in a
                // single bin instead of drawing nothing.
                Assert.Equal(300, s.Map.MinSumIntensity);
                Assert.Equal(300, s.Map.MaxSumIntensity);
                Assert.True(Pixels.Count(hist, Pixels.Is(Color.Black)) > 0);
            }
        }

        [Fact]
        public void ExportCountsEveryPixelInsideTheTriangle()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            using (Bitmap hist = new Bitmap(300, 100, PixelFormat.Format32bppArgb))
            {
                ExportData export = new ExportData();
                // The export grid is asserted to be 401 by 347 cells, and the positive cells must
                // add up to the pixel count, so every pixel lands inside the triangle.
                Assert.True(s.List.DrawThreeAxisImages(0, sc, hist, export));
                Assert.Equal(401, export.Width);
                Assert.Equal(347, export.Height);
                Assert.Equal(SampleMaps.W * SampleMaps.H, export.Plots.Where(n => n > 0).Sum());
                // Cells outside the triangle are marked -1: the top row holds only the apex.
                Assert.Equal(-1, export.Plots[0]);
                // Index 200 is the middle of the 401-cell top row (0 to 400), the apex cell, which
                // is not marked -1.
                Assert.NotEqual(-1, export.Plots[200]);
            }
        }

        [Fact]
        public void SecondDrawOfTheSameElementsKeepsToTheSumRange()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            using (Bitmap hist = new Bitmap(300, 100, PixelFormat.Format32bppArgb))
            {
                // Sets a sum range of 0 to 170. The first draw still counts every pixel, while the
                // second counts only pixels whose sum is at most 170, so the range applies once
                // the same elements are drawn again.
                s.Map.RangeMin = 0;
                s.Map.RangeMax = 170;
                ExportData first = new ExportData();
                s.List.DrawThreeAxisImages(0, sc, hist, first);
                ExportData second = new ExportData();
                s.List.DrawThreeAxisImages(0, sc, hist, second);
                Assert.Equal(SampleMaps.W * SampleMaps.H, first.Plots.Where(n => n > 0).Sum());
                Assert.Equal(SampleMaps.CountPixels((x, y) => Sum(x, y) <= 170), second.Plots.Where(n => n > 0).Sum());
            }
        }

        [Fact]
        public void CancelFromTheProgressEventStopsAtTheNextRow()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            using (Bitmap hist = new Bitmap(300, 100, PixelFormat.Format32bppArgb))
            {
                List<int> progress = new List<int>();
                // The handler records each percentage and cancels at once; only one event, at 3
                // percent, is seen.
                s.List.ThreeAxisReportProgress += (o, e) => { progress.Add(e.Percent); s.List.CancelThreeAxisImages(); };
                ExportData export = new ExportData();
                s.List.DrawThreeAxisImages(0, sc, hist, export);
                Assert.Equal(new[] { 3 }, progress);
                // The row after the event is still drawn; the check before the next one stops.
                Assert.Equal(2 * SampleMaps.W, export.Plots.Where(n => n > 0).Sum());
            }
        }

        [Fact]
        public void PartialLinesAndMissingImages()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = new Bitmap(500, 500, PixelFormat.Format32bppArgb))
            using (Bitmap hist = new Bitmap(300, 100, PixelFormat.Format32bppArgb))
            {
                // Partial lines are placed with the line map's own scale, copied here from the map
                // so both use the same axes.
                s.Prop.LineMap.ThreeAxisScale = s.Map.ThreeAxisScale;
                PartialLineProp line = new PartialLineProp();
                // A vertical line at x 5 from y 0 to 29, 3 pixels wide, drawn as points in
                // magenta.
                line.StartPoint = new Point(5, 0);
                line.EndPoint = new Point(5, 29);
                line.LineWidth = 3;
                line.LineColor = Color.Magenta;
                line.PlotStyle = LinePlotStyle.Point;
                s.Prop.LineMap.PartialLines.Add(line);
                Assert.True(s.List.DrawThreeAxisImagesPL(sc, hist));
                Assert.True(Pixels.Count(sc, Pixels.Is(Color.Magenta)) > 5);

                // With an axis naming Cu, for which the draw finds no image, the draw returns
                // false and fills the whole scatter bitmap with OutsideBGColor.
                s.Map.ThreeAxisAssigned = new CombinationProp("Fe", "Si", "Cu");
                Assert.False(s.List.DrawThreeAxisImages(0, sc, hist, null));
                Assert.Equal(500 * 500, Pixels.Count(sc, Pixels.Is(s.List.DispSettingsProp.OutsideBGColor)));
            }
        }

        /// <summary>
        /// Region of the 702 by 610 full-resolution plot that holds the Fe-rich cluster; (264, 229)
        /// lies inside 250..280 by 215..240.
        /// </summary>
        static readonly Rectangle FeRichCluster = Rectangle.FromLTRB(250, 215, 280, 240);

        [Fact]
        public void FullResolutionTernaryPlotInEachStyle()
        {
            using (SampleMaps s = WithPhases())
            {
                // DrawThreeAxisImageDT sizes and returns its own bitmap, which the caller
                // disposes.
                using (Bitmap scatter = s.List.DrawThreeAxisImageDT(0))
                {
                    Assert.Equal(new Size(702, 610), scatter.Size);
                    // The Fe-rich half (Fe 0.63, Si 0.06 of the sum) plots near (264, 229).
                    Assert.True(Pixels.Count(scatter, FeRichCluster, Pixels.Is(Color.Black)) > 5);
                }
                // LevelSlice colours points by density level rather than black.
                s.List.DispSettingsProp.PlotStyle = PHPlotStyle.LevelSlice;
                using (Bitmap levels = s.List.DrawThreeAxisImageDT(0))
                {
                    Assert.True(Pixels.Count(levels, FeRichCluster, Pixels.IsLevelColour) > 5);
                }
                // Scatter_and_LevelSlice shows the phase colours, so red must appear in the
                // Fe-rich cluster and blue elsewhere.
                s.List.DispSettingsProp.PlotStyle = PHPlotStyle.Scatter_and_LevelSlice;
                using (Bitmap phases = s.List.DrawThreeAxisImageDT(0))
                {
                    Assert.True(Pixels.Count(phases, FeRichCluster, Pixels.Is(Color.Red)) > 5);
                    Assert.True(Pixels.Count(phases, Pixels.Is(Color.Blue)) > 10);
                }
            }
        }

        [Fact]
        public void MiniatureShowsTheElementMapOfTheAxis()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap fe = (Bitmap)s.List.MakeThreeAxisMiniatureImage(new Rectangle(0, 0, 80, 60), s.Map, 0))
            using (Bitmap si = (Bitmap)s.List.MakeThreeAxisMiniatureImage(new Rectangle(0, 0, 80, 60), s.Map, 1))
            {
                Assert.Equal(new Size(80, 60), fe.Size);
                Assert.True(fe.GetPixel(20, 40).R > 200 && fe.GetPixel(60, 40).R < 50);
                Assert.True(si.GetPixel(20, 40).R < 50 && si.GetPixel(60, 40).R > 200);
            }
        }
    }
}
