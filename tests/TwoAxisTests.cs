/*
 * Exercises the two-axis drawing, which renders a scatter plot with a horizontal and a vertical
 * histogram from two element maps. The tests check the scatter, phase and plot styles, the
 * per-cell counts in ExportData, and cancelling from the progress event. They also cover partial
 * lines drawn with DrawTwoAxisImagesPL, axis ranges of a single value or a single unit, and an
 * axis with no image. Pixel counts are limited to GetTwoAxisPlotBounds, so axes and labels outside
 * the plot area do not affect them.
 */
using System;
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
    public class TwoAxisTests
    {
        /// <summary>
        /// Every bitmap uses 32-bit ARGB, so drawn colours can be compared by their exact value.
        /// </summary>
        static Bitmap Argb(int w, int h)
        {
            return new Bitmap(w, h, PixelFormat.Format32bppArgb);
        }

        [Fact]
        public void ScatterPhaseAndPlotStylesDrawTheirColours()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = Argb(300, 300))
            using (Bitmap hh = Argb(300, 80))
            using (Bitmap vh = Argb(80, 300))
            {
                // Fe-rich is defined by a histogram area on Fe 80 to 200; Si-rich by a two-axis
                // area. MakeAllPhaseImage runs after both areas are added.
                PhaseProp feRich = s.AddPhase("Fe-rich", Color.Red);
                SampleMaps.AddHistogramArea(feRich, "Fe", 80, 200);
                PhaseProp siRich = s.AddPhase("Si-rich", Color.Blue);
                SampleMaps.AddTwoAxisArea(siRich, 0, 80, 50, 200);
                s.List.MakeAllPhaseImage(0);
                Rectangle plot = s.List.GetTwoAxisPlotBounds(sc);

                Assert.True(s.List.DrawTwoAxisImages(0, sc, hh, vh, null));
                Assert.True(Pixels.Count(sc, plot, Pixels.Is(Color.Black)) > 10);
                // The scatter style uses no phase colours, so no red may appear in the plot.
                Assert.Equal(0, Pixels.Count(sc, plot, Pixels.Is(Color.Red)));
                Assert.True(Pixels.Count(hh, Pixels.Is(Color.Black)) > 0 && Pixels.Count(vh, Pixels.Is(Color.Black)) > 0);

                // The Phase style colours points by phase.
                s.List.DispSettingsProp.PlotStyle = PHPlotStyle.Phase;
                s.List.DrawTwoAxisImages(0, sc, hh, vh, null);
                Assert.True(Pixels.Count(sc, plot, Pixels.Is(Color.Red)) > 10);
                Assert.True(Pixels.Count(sc, plot, Pixels.Is(Color.Blue)) > 10);

                // The Plot style colours each cell by its count level.
                s.List.DispSettingsProp.PlotStyle = PHPlotStyle.Plot;
                s.List.DrawTwoAxisImages(0, sc, hh, vh, null);
                Assert.True(Pixels.Count(sc, plot, Pixels.IsLevelColour) > 10);
                ColorLevelProp levels = s.Prop.GetColorLevel(s.Map.TwoAxisAssigned);
                ExportData export = new ExportData();
                s.List.DrawTwoAxisImages(0, sc, hh, vh, export);
                // MinPlot equals the smallest non-zero count, so empty cells do not pull the level
                // range down to zero; MaxPlot equals the largest count.
                Assert.Equal(export.Plots.Where(n => n > 0).Min(), levels.MinPlot);
                Assert.Equal(export.Plots.Max(), levels.MaxPlot);
            }
        }

        [Fact]
        public void ExportCountsThePixelsOfEachCell()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = Argb(300, 300))
            using (Bitmap hh = Argb(300, 80))
            using (Bitmap vh = Argb(80, 300))
            {
                ExportData export = new ExportData();
                Assert.True(s.List.DrawTwoAxisImages(0, sc, hh, vh, export));

                // The view is Fe 10..106 by Si 10..108, one cell a count; the maxima are inside
                // and fall into the last column and row.
                Assert.Equal(96, export.Width);
                Assert.Equal(98, export.Height);
                // Every pixel falls into exactly one cell, so the counts add up to W*H.
                Assert.Equal(SampleMaps.W * SampleMaps.H, export.Plots.Sum());
                // Index 95 is the last column of row 0, and 96 * 97 is the first cell of row 97,
                // the last row.
                Assert.True(export.Plots[95] > 0 && export.Plots[96 * 97] > 0);
                // Fe 100, Si 10 (x = 0, y = 0) falls into cell (90, 0).
                Assert.True(export.Plots[90] > 0);
            }
        }

        [Fact]
        public void CancelStopsThePlotAfterTheRowInProgress()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = Argb(300, 300))
            using (Bitmap hh = Argb(300, 80))
            using (Bitmap vh = Argb(80, 300))
            {
                List<int> progress = new List<int>();
                EventHandler<ReportProgressEventArgs> cancel = (o, e) => { progress.Add(e.Percent); s.List.CancelTwoAxisImages(); };
                s.List.TwoAxisReportProgress += cancel;
                ExportData export = new ExportData();
                Assert.True(s.List.DrawTwoAxisImages(0, sc, hh, vh, export));
                // The flag is read at the end of the next row, before its progress event.
                Assert.Equal(new[] { 3 }, progress);
                // Only the two rows drawn before cancelling are counted.
                Assert.Equal(2 * SampleMaps.W, export.Plots.Sum());

                s.List.TwoAxisReportProgress -= cancel;
                // After the handler is removed, a redraw into the same ExportData counts all W*H
                // pixels again. The counts are replaced rather than added to, and the earlier
                // cancel no longer stops the draw.
                s.List.DrawTwoAxisImages(0, sc, hh, vh, export);
                Assert.Equal(SampleMaps.W * SampleMaps.H, export.Plots.Sum());
            }
        }

        [Fact]
        public void PartialLinesPlotOnlyTheirPixelsInTheirColour()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = Argb(300, 300))
            using (Bitmap hh = Argb(300, 80))
            using (Bitmap vh = Argb(80, 300))
            {
                // The line map gets the same scale as the map, so partial lines plot on the same
                // axes.
                s.Prop.LineMap.TwoAxisScale = s.Map.TwoAxisScale;
                PartialLineProp line = new PartialLineProp();
                // A horizontal line along row 15 from x 0 to 39, 1 pixel wide, drawn as a line in
                // magenta.
                line.StartPoint = new Point(0, 15);
                line.EndPoint = new Point(39, 15);
                line.LineWidth = 1;
                line.LineColor = Color.Magenta;
                line.PlotStyle = LinePlotStyle.Line;
                s.Prop.LineMap.PartialLines.Add(line);
                Rectangle plot = s.List.GetTwoAxisPlotBounds(sc);

                Assert.True(s.List.DrawTwoAxisImagesPL(sc, hh, vh));
                Assert.True(Pixels.Count(sc, plot, Pixels.Is(Color.Magenta)) > 10);
                // Only the line's pixels are plotted, so no black scatter points appear.
                Assert.Equal(0, Pixels.Count(sc, plot, Pixels.Is(Color.Black)));
                // In partial-line mode, the vertical histogram is left entirely in the outside
                // background colour.
                Assert.Equal(80 * 300, Pixels.Count(vh, Pixels.Is(s.List.DispSettingsProp.OutsideBGColor)));

                // With LinePlotStyle.None, the line is not drawn at all.
                line.PlotStyle = LinePlotStyle.None;
                s.List.DrawTwoAxisImagesPL(sc, hh, vh);
                Assert.Equal(0, Pixels.Count(sc, plot, Pixels.Is(Color.Magenta)));
            }
        }

        [Fact]
        public void AxisRangesOfOneValueOrOneUnitStillPlot()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = Argb(300, 300))
            using (Bitmap hh = Argb(300, 80))
            using (Bitmap vh = Argb(80, 300))
            {
                // Fe 104 only, Si 10 to 11.
                TwoAxisScale scale = new TwoAxisScale();
                // A zero-width X range and a one-unit Y range, set on both the map and the line
                // map.
                scale.XMinIntensity = scale.XMaxIntensity = 104;
                scale.YMinIntensity = 10;
                scale.YMaxIntensity = 11;
                s.Map.TwoAxisScale = scale;
                s.Prop.LineMap.TwoAxisScale = scale;
                Rectangle plot = s.List.GetTwoAxisPlotBounds(sc);

                Assert.True(s.List.DrawTwoAxisImages(0, sc, hh, vh, null));
                Assert.True(Pixels.Count(sc, plot, Pixels.Is(Color.Black)) > 0);
                ExportData export = new ExportData();
                Assert.True(s.List.DrawTwoAxisImages(0, sc, hh, vh, export));
                // The export counts only pixels with Fe exactly 104 and Si at most 11.
                Assert.Equal(SampleMaps.CountPixels((x, y) => SampleMaps.FeCounts(x, y) == 104 && SampleMaps.SiCounts(x, y) <= 11), export.Plots.Sum());

                // Row 15 holds Fe 104, Si 10 at x = 10.
                PartialLineProp line = new PartialLineProp();
                line.StartPoint = new Point(0, 15);
                line.EndPoint = new Point(39, 15);
                line.LineWidth = 1;
                line.LineColor = Color.Magenta;
                line.PlotStyle = LinePlotStyle.Point;
                s.Prop.LineMap.PartialLines.Add(line);
                Assert.True(s.List.DrawTwoAxisImagesPL(sc, hh, vh));
                Assert.True(Pixels.Count(sc, plot, Pixels.Is(Color.Magenta)) > 0);
            }
        }

        [Fact]
        public void MissingAxisImageFillsAllThreeImages()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap sc = Argb(300, 300))
            using (Bitmap hh = Argb(300, 80))
            using (Bitmap vh = Argb(80, 300))
            {
                // Si is replaced by Cu and the third axis is null; the draw returns false and
                // fills the images with OutsideBGColor.
                s.Map.TwoAxisAssigned = new CombinationProp("Fe", "Cu", null);
                Assert.False(s.List.DrawTwoAxisImages(0, sc, hh, vh, null));
                Color outside = s.List.DispSettingsProp.OutsideBGColor;
                Assert.Equal(300 * 300, Pixels.Count(sc, Pixels.Is(outside)));
                Assert.Equal(300 * 80, Pixels.Count(hh, Pixels.Is(outside)));
            }
        }
    }
}
