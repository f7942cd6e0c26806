/*
 * Checks how DataPHList turns phases into a coloured phase map and how it maps screen points onto
 * that map. MakeAllPhaseImage builds each phase's image and reports the first half of the
 * progress; DrawPhaseMapImage then layers those images into a bitmap and reports the second half,
 * so it needs MakeAllPhaseImage to run first. DrawPhaseMapImageDT draws at the element maps' own
 * 40 x 30 resolution. Background images come from named pictures, map files, element maps or other
 * phase maps, and the coordinate methods letterbox the map into the screen.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Calvetix.XB.Epma.Data;
using Calvetix.XB.Epma.Data.PHProps;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class PhaseMapTests
    {
        /// <summary>
        /// The Fe-rich histogram area spans Fe 80 to 200, which holds the left half's Fe counts
        /// (100 to 106) but not the right's (10 to 14). The Si-rich rectangle spans Fe 0 to 50 and
        /// Si 80 to 200, which holds the right half (Fe 10 to 14, Si 100 to 108) but not the left,
        /// where Si is only 10 to 14.
        /// </summary>
        static SampleMaps TwoPhases(out PhaseProp feRich, out PhaseProp siRich)
        {
            SampleMaps s = new SampleMaps();
            feRich = s.AddPhase("Fe-rich", Color.Red);
            SampleMaps.AddHistogramArea(feRich, "Fe", 80, 200);
            siRich = s.AddPhase("Si-rich", Color.Blue);
            SampleMaps.AddTwoAxisArea(siRich, 0, 80, 50, 200);
            return s;
        }

        [Fact]
        public void PhaseMapLayersThePhaseImagesAndReportsTheSecondHalfOfProgress()
        {
            PhaseProp feRich, siRich;
            using (SampleMaps s = TwoPhases(out feRich, out siRich))
            using (Bitmap image = new Bitmap(200, 150, PixelFormat.Format32bppArgb))
            {
                List<int> progress = new List<int>();
                s.List.PhaseMapReportProgress += (o, e) => progress.Add(e.Percent);
                s.List.MakeAllPhaseImage(0);
                // Each of the two phases advances the first half by a quarter: 25, then 50.
                Assert.Equal(new[] { 25, 50 }, progress);

                progress.Clear();
                Rectangle drawn = s.List.DrawPhaseMapImage(0, image);

                // 200 x 150 has the same 4:3 ratio as the 40 x 30 maps, so the drawn rectangle
                // fills the whole image.
                Assert.Equal(new Rectangle(0, 0, 200, 150), drawn);
                Assert.Equal(new[] { 75, 100 }, progress);
                // Column 25 lies in the map's Fe-rich left half and column 175 in the Si-rich
                // right half.
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(25, 75).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(175, 75).ToArgb());
            }
        }

        [Fact]
        public void CancelFromTheProgressEventStopsLayering()
        {
            PhaseProp feRich, siRich;
            using (SampleMaps s = TwoPhases(out feRich, out siRich))
            using (Bitmap image = new Bitmap(200, 150, PixelFormat.Format32bppArgb))
            {
                s.AddPhase("third", Color.Green);
                s.List.MakeAllPhaseImage(0);
                int events = 0;
                // With three phases the layering would report three times; cancelling from the
                // first report stops it after one.
                s.List.PhaseMapReportProgress += (o, e) => { events++; s.List.CancelPhaseMapImage(); };
                s.List.DrawPhaseMapImage(0, image);
                Assert.Equal(1, events);
            }
        }

        [Fact]
        public void FullResolutionPhaseMapColoursEveryMeasuredPixel()
        {
            PhaseProp feRich, siRich;
            using (SampleMaps s = TwoPhases(out feRich, out siRich))
            using (Bitmap image = new Bitmap(SampleMaps.W, SampleMaps.H, PixelFormat.Format32bppArgb))
            {
                // An And phase with no areas yet takes no pixel, though it is tried first.
                s.AddPhase("no areas", Color.Green, PhaseSelection.And);
                s.List.DrawPhaseMapImageDT(0, image);
                // At full resolution (5, 5) lies in the Fe-rich half and (30, 25) in the Si-rich
                // half.
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(30, 25).ToArgb());
            }
        }

        [Fact]
        public void BackgroundComesFromAPictureAMapFileOrAnElementMap()
        {
            using (SampleMaps s = new SampleMaps())
            using (Bitmap bg = new Bitmap(200, 150, PixelFormat.Format32bppArgb))
            {
                // SampleMaps points the configuration folder at Folder/config, and the picture is
                // placed in its common subfolder.
                string common = Path.Combine(s.Folder, "config", "common");
                Directory.CreateDirectory(common);
                using (Bitmap photo = new Bitmap(40, 30))
                {
                    using (Graphics g = Graphics.FromImage(photo))
                    {
                        g.FillRectangle(Brushes.Red, 0, 0, 20, 30);
                        g.FillRectangle(Brushes.Lime, 20, 0, 20, 30);
                    }
                    photo.Save(Path.Combine(common, "photo.png"), ImageFormat.Png);
                }
                // The picture exists only under config/common, not at the path stored here, yet
                // the checks below still see its red and lime halves.
                s.Prop.BGImages.Add(new BGImageProp("photo", @"D:\pictures\photo.png"));
                s.Prop.BGImages.Add(new BGImageProp("FeFile", Path.Combine(s.Folder, "Fe.emap")));

                // BGImageName is matched against the names of the BGImages entries.
                s.Map.BGImageName = "photo";
                s.List.DrawPhaseMapBGImage(0, bg);
                Assert.Equal(Color.Red.ToArgb(), bg.GetPixel(25, 75).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), bg.GetPixel(175, 75).ToArgb());

                s.Map.BGImageName = "FeFile";
                s.List.DrawPhaseMapBGImage(0, bg);
                // A map file as background is bright where that element is high: Fe in the left
                // half.
                Assert.True(bg.GetPixel(25, 75).R > 200 && bg.GetPixel(175, 75).R < 50);

                // "Si" names no BGImages entry; the Si element map is used instead, bright in the
                // right half.
                s.Map.BGImageName = "Si";
                s.List.DrawPhaseMapBGImage(0, bg);
                Assert.True(bg.GetPixel(25, 75).R < 50 && bg.GetPixel(175, 75).R > 200);

                s.Map.BGImageName = null;
                s.List.DrawPhaseMapBGImage(0, bg);
                // With no name the background is plain outside colour.
                Assert.Equal(s.List.DispSettingsProp.OutsideBGColor.ToArgb(), bg.GetPixel(100, 75).ToArgb());
            }
        }

        [Fact]
        public void LineMapBackgroundMayNameAPhaseMap()
        {
            PhaseProp feRich, siRich;
            using (SampleMaps s = TwoPhases(out feRich, out siRich))
            using (Bitmap bg = new Bitmap(200, 150, PixelFormat.Format32bppArgb))
            {
                s.List.MakeAllPhaseImage(0);
                // "Map1" is the name of the phase map, so the line map's background takes that
                // map's phase colours.
                s.Prop.LineMap.BGImageName = "Map1";
                s.List.DrawPhaseMapBGImagePL(bg);
                Assert.Equal(Color.Red.ToArgb(), bg.GetPixel(25, 75).ToArgb());

                s.Prop.LineMap.BGImageName = "O";
                s.List.DrawPhaseMapBGImagePL(bg);
                // An element background is grey, with equal red and blue, so it can no longer
                // match the red phase colour.
                Assert.Equal(bg.GetPixel(25, 75).R, bg.GetPixel(25, 75).B);
                Assert.NotEqual(Color.Red.ToArgb(), bg.GetPixel(25, 75).ToArgb());
            }
        }

        [Fact]
        public void PhaseMapCoordinatesRoundTripThroughTheLetterbox()
        {
            using (SampleMaps s = new SampleMaps(maxPlot: 20))
            using (Bitmap screen = new Bitmap(400, 400))
            {
                // maxPlot 20 scales the 40 x 30 maps down to 20 x 15.
                Assert.Equal(20, s.Prop.PhaseMapWidth);
                Assert.Equal(15, s.Prop.PhaseMapHeight);
                // 20 x 15 in a 400 x 400 screen scales by 20, giving 300 rows centred from 50 to
                // 350. A 30 x 40 map gets 300 columns from 50 to 350 instead.
                Assert.Equal(Rectangle.FromLTRB(0, 50, 400, 350), s.List.GetPhaseMapPlotBounds(s.Prop.PhaseMapWidth, s.Prop.PhaseMapHeight, screen));
                Assert.Equal(Rectangle.FromLTRB(50, 0, 350, 400), s.List.GetPhaseMapPlotBounds(30, 40, screen));

                // x = 200 * 20 / 400 = 10; y = (200 - 50) * 15 / 300 = 7.5, which becomes 7.
                Assert.Equal(new Point(10, 7), s.List.PointToPhaseMap(new Point(200, 200), screen));
                // The display form maps onto the 40 x 30 element grid: 200 * 40 / 400 = 20 and 150
                // * 30 / 300 = 15.
                Assert.Equal(new Point(20, 15), s.List.PointToPhaseMapDisplay(new Point(200, 200), screen));
                // Back to the screen: 10 * 20 = 200 and 50 + 7 * 20 = 190.
                Assert.Equal(new Point(200, 190), s.List.PointToPhaseMapScreen(new Point(10, 7), screen));
                // y 20 lies in the band above the plot, which begins at 50, so the answer is
                // Point.Empty.
                Assert.Equal(Point.Empty, s.List.PointToPhaseMap(new Point(200, 20), screen));
            }
        }
    }
}
