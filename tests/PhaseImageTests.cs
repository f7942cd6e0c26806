/*
 * Checks how a phase list turns the areas of each phase into a phase image and an area ratio for
 * the maps of a SampleMaps object. Phases are added with a name and colour, and areas are attached
 * through its helpers. MakeAllPhaseImage then builds every phase of a map, or UpdatePhaseImage
 * builds one. Each result is read back from PhaseImage and AreaRatio, a percentage of all map
 * pixels. The assembly attribute below switches off parallel runs for every test class in the
 * assembly, not only this one.
 */
using System.Drawing;
using Calvetix.XB.Epma.Data.PHProps;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhaseAnalysis.Tests
{
    public class PhaseImageTests
    {
        /// <summary>
        /// Each area in the first test selects half of the map, so its ratio is 50 percent.
        /// </summary>
        const float Half = 50f;

        [Fact]
        public void HistogramTwoAxisAndThreeAxisAreasEachSelectTheirHalf()
        {
            using (SampleMaps s = new SampleMaps())
            {
                PhaseProp feRich = s.AddPhase("Fe-rich", Color.Red);
                SampleMaps.AddHistogramArea(feRich, "Fe", 80, 200);
                PhaseProp siRich = s.AddPhase("Si-rich", Color.Blue);
                SampleMaps.AddTwoAxisArea(siRich, 0, 80, 50, 200);
                PhaseProp ternary = s.AddPhase("Fe share", Color.Green);
                SampleMaps.AddFeRichThreeAxisArea(ternary);

                s.List.MakeAllPhaseImage(0);

                Assert.Equal(Half, feRich.AreaRatio, 3);
                Assert.Equal(Half, siRich.AreaRatio, 3);
                Assert.Equal(Half, ternary.AreaRatio, 3);
                // Selected pixels carry the phase colour and the rest stay fully transparent, so
                // column 5 belongs to the Fe-rich half and column 30 to the Si-rich half.
                Assert.Equal(Color.Red.ToArgb(), feRich.PhaseImage.GetPixel(5, 5).ToArgb());
                Assert.Equal(0, feRich.PhaseImage.GetPixel(30, 5).A);
                Assert.Equal(Color.Blue.ToArgb(), siRich.PhaseImage.GetPixel(30, 5).ToArgb());
                Assert.Equal(Color.Green.ToArgb(), ternary.PhaseImage.GetPixel(10, 20).ToArgb());
            }
        }

        [Fact]
        public void OrJoinsAndAndIntersectsTheAreas()
        {
            using (SampleMaps s = new SampleMaps())
            {
                PhaseProp or = s.AddPhase("or", Color.Red, PhaseSelection.Or);
                SampleMaps.AddHistogramArea(or, "Fe", 80, 200);
                SampleMaps.AddHistogramArea(or, "O", 52, 61);
                PhaseProp and = s.AddPhase("and", Color.Blue, PhaseSelection.And);
                SampleMaps.AddHistogramArea(and, "Fe", 80, 200);
                SampleMaps.AddTwoAxisArea(and, 0, 12, 200, 50);
                PhaseProp andHistograms = s.AddPhase("and histograms", Color.Green, PhaseSelection.And);
                SampleMaps.AddHistogramArea(andHistograms, "Fe", 80, 200);
                SampleMaps.AddHistogramArea(andHistograms, "Si", 12, 200);

                s.List.UpdatePhaseImage(0, or);
                s.List.UpdatePhaseImage(0, and);
                s.List.UpdatePhaseImage(0, andHistograms);

                // Expected ratios are recomputed from the count functions of SampleMaps, as count
                // / total × 100; for example 600 pixels of a 1200-pixel map give 50.
                float total = SampleMaps.W * SampleMaps.H;
                int orCount = SampleMaps.CountPixels((x, y) => SampleMaps.FeCounts(x, y) >= 80
                    || (SampleMaps.OCounts(x, y) >= 52 && SampleMaps.OCounts(x, y) <= 61));
                int andCount = SampleMaps.CountPixels((x, y) => SampleMaps.FeCounts(x, y) >= 80 && SampleMaps.SiCounts(x, y) >= 12);
                Assert.Equal(orCount / total * 100, or.AreaRatio, 3);
                Assert.Equal(andCount / total * 100, and.AreaRatio, 3);
                // A pixel that a later histogram area misses is cleared as well as uncounted.
                Assert.Equal(andCount / total * 100, andHistograms.AreaRatio, 3);
                Assert.Equal(andCount, Pixels.Count(andHistograms.PhaseImage, c => c.A != 0));
                // The bound 600 is the Fe area alone at 50 percent of a 40 × 30 map; Or must add
                // pixels to it and And must remove some.
                Assert.True(andCount < 600 && 600 < orCount);
            }
        }

        [Fact]
        public void PartialAreaCountsOnlyPixelsInsideThePolygon()
        {
            using (SampleMaps s = new SampleMaps())
            {
                PhaseProp feRich = s.AddPhase("Fe-rich", Color.Red);
                SampleMaps.AddHistogramArea(feRich, "Fe", 80, 200);
                s.Map.AnalyzeMode = AnalyzeMode.PartialArea;
                foreach (Point p in new[] { new Point(10, 0), new Point(30, 0), new Point(30, 30), new Point(10, 30) })
                {
                    PartialAreaProp corner = new PartialAreaProp();
                    corner.Point = p;
                    s.Map.PartialAreas.Add(corner);
                }

                // The ratio stays relative to the whole map, not to the polygon: 10 columns of 30
                // rows in a 40 × 30 map are 300 / 1200 = 25 percent, where the polygon's own share
                // would be 50.
                s.List.UpdatePhaseImage(0, feRich);

                // Only columns 10 to 19 of the Fe-rich half lie inside.
                Assert.Equal(25f, feRich.AreaRatio, 3);
                Assert.Equal(0, feRich.PhaseImage.GetPixel(5, 5).A);
                Assert.Equal(Color.Red.ToArgb(), feRich.PhaseImage.GetPixel(15, 5).ToArgb());
            }
        }

        [Fact]
        public void APhaseWithoutAreasHasNoImage()
        {
            using (SampleMaps s = new SampleMaps())
            {
                PhaseProp empty = s.AddPhase("empty", Color.Red);
                // The preset ratio of 12 checks that an update without areas resets the ratio to 0
                // and leaves no image.
                empty.AreaRatio = 12f;
                s.List.UpdatePhaseImage(0, empty);
                Assert.Null(empty.PhaseImage);
                Assert.Equal(0f, empty.AreaRatio);
            }
        }
    }
}
