/*
 * Checks the data model that DataPHList works from: DataPHListProp with its scales, histogram
 * scales, colour levels, copy, undo history, matrix elements and selected map, plus PhaseProp,
 * PhaseAreaProp, UndoPhaseItem and CombinationProp. Most tests read the scales that SampleMaps
 * initialised from the Fe, Si and O maps and then change and read back one setting at a time. The
 * undo tests trace how capacity, UndoIndex and removal by type reshape the history. The copy test
 * confirms which parts the copy duplicates and which it shares with the source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Data;
using Calvetix.XB.Epma.Data.PHProps;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class PropsModelTests
    {
        [Fact]
        public void ScalesRangesAndHistogramScalesStartFromTheMaps()
        {
            using (SampleMaps s = new SampleMaps())
            {
                TwoAxisScale two = s.Map.TwoAxisScale;
                // Fe counts span 10 to 106 on X and Si counts 10 to 108 on Y.
                Assert.Equal(new TwoAxisScale(10f, 106f, 10f, 108f), two);
                Assert.Equal(new ThreeAxisScale(0f, 100f, 0f), s.Map.ThreeAxisScale);
                // Ranges start unlimited: RangeMax is double.MaxValue and Ranged is false.
                Assert.Equal(double.MaxValue, s.Map.RangeMax);
                Assert.False(s.Map.Ranged);

                s.Map.TwoAxisAssigned = new CombinationProp("O", "Fe", null);
                s.Prop.InitializeTwoAxisScale(s.Map, false);
                // With false both axes come out as 10 to 106 for the O-Fe pair.
                Assert.Equal(new TwoAxisScale(10f, 106f, 10f, 106f), s.Map.TwoAxisScale);
                s.Prop.InitializeTwoAxisScale(s.Map);
                // The default call gives the X axis O's own minimum of 50.
                Assert.Equal(50f, s.Map.TwoAxisScale.XMinIntensity);

                HistogramScale scale = s.Prop.GetHistogramScale("Si");
                // The histogram scale starts at the element's largest count: 108 for Si.
                Assert.Equal(108f, scale.MaxIntensity);
                scale.MaxIntensity = 60f;
                s.Prop.SetHistogramScale("Si", scale);
                Assert.Equal(60f, s.Prop.GetHistogramScale("Si").MaxIntensity);
                // An element without a map gets a scale whose maximum is 0.
                Assert.Equal(0f, s.Prop.GetHistogramScale("Cu").MaxIntensity);
                s.Prop.InitializeHistogramScale(new List<string> { "Fe", "Cu" });
                // Reinitialising with Fe and Cu drops the Si setting, which falls back to the zero
                // scale.
                Assert.Equal(0f, s.Prop.GetHistogramScale("Si").MaxIntensity);
            }
        }

        [Fact]
        public void ColorLevelsRunFromTheInsideColourThroughBlueToRed()
        {
            ColorLevelProp even = ColorLevelProp.Create(0, 10, 5, Color.White, false);
            // Entry 0 has count 0 in the inside colour; after it the counts rise evenly by 2 up to
            // the maximum of 10.
            Assert.Equal(new[] { 0, 4, 6, 8, 10 }, Counts(even));
            Assert.Equal(Color.White, even.ColorList[0].Color);

            // With the callers' 160 levels the hue runs from blue (160) down to red (0).
            ColorLevelProp levels = ColorLevelProp.Create(1, 50, 160, Color.White, false);
            Assert.Equal(160, levels.ColorList.Count);
            Color low = levels.ColorList[1].Color, middle = levels.ColorList[80].Color, high = levels.ColorList[159].Color;
            Assert.True(low.B > 200 && low.R < 50, low.ToString());
            Assert.True(middle.G > 200 && middle.R < 100 && middle.B < 100, middle.ToString());
            Assert.True(high.R > 200 && high.B < 50, high.ToString());

            ColorLevelProp adjusted = ColorLevelProp.Create(0, 10, 5, Color.White, true);
            // The adjusted spacing widens step by step: gaps of 1, 2, 3 and 4 still end at 10.
            Assert.Equal(new[] { 0, 1, 3, 6, 10 }, Counts(adjusted));

            using (SampleMaps s = new SampleMaps())
            {
                Assert.Null(s.Prop.GetColorLevel(s.Map.TwoAxisAssigned));
                ColorLevelProp stored = new ColorLevelProp();
                stored.Elements = new CombinationProp("Si", "Fe", null);
                stored.MaxPlot = 7;
                s.Prop.SetColorLevel(stored);
                // A level stored under Si-Fe is found when asking for Fe-Si, so element order does
                // not matter in this lookup.
                Assert.Equal(7, s.Prop.GetColorLevel(s.Map.TwoAxisAssigned).MaxPlot);
                stored.MaxPlot = 9;
                s.Prop.SetColorLevel(stored);
                // Storing the same elements again replaces the existing entry instead of adding a
                // second one.
                Assert.Single(s.Prop.ColorLevelList);
                Assert.Equal(9, s.Prop.ColorLevelList[0].MaxPlot);
                // The list holds its own copy, not the object passed in.
                Assert.NotSame(stored, s.Prop.ColorLevelList[0]);
            }
        }

        [Fact]
        public void CopyGivesAnIndependentCopyWithThePhaseImages()
        {
            using (SampleMaps s = new SampleMaps())
            {
                PhaseProp phase = s.AddPhase("Fe-rich", Color.Red);
                SampleMaps.AddHistogramArea(phase, "Fe", 80, 200);
                s.List.MakeAllPhaseImage(0);
                s.Prop.MatrixElement = "Fe,O";

                DataPHListProp copy = new DataPHListProp();
                s.Prop.CopyDataPHListProp(copy);

                PhaseProp copied = copy.PhaseMapList[0].PhaseList[0];
                Assert.NotSame(phase, copied);
                Assert.Equal("Fe-rich", copied.Name);
                // Point 1, X of the first area is the histogram lower bound of 80.
                Assert.Equal(80f, copied.AreaList[0][1, Axis.X]);
                Assert.Equal(Color.Red.ToArgb(), copied.PhaseImage.GetPixel(5, 5).ToArgb());
                // The phase image's pixels are carried over into a separate bitmap.
                Assert.NotSame(phase.PhaseImage, copied.PhaseImage);
                // Element map data is shared between the original and the copy, not duplicated.
                Assert.Same(s.Prop.MAImages[0].DataMA, copy.MAImages[0].DataMA);
                Assert.Equal(s.Map.TwoAxisScale, copy.PhaseMapList[0].TwoAxisScale);
                Assert.Equal(s.Prop.PhaseMapWidth, copy.PhaseMapWidth);
                HistogramScale zoom = copy.GetHistogramScale("Fe");
                Assert.Equal(s.Prop.GetHistogramScale("Fe"), zoom);
                zoom.MaxIntensity = 50;
                copy.SetHistogramScale("Fe", zoom);
                // A scale changed on the copy leaves the original at 106.
                Assert.Equal(106f, s.Prop.GetHistogramScale("Fe").MaxIntensity);
                new DataPHList(copy).MakeAllPhaseImage(0);
                // Rebuilding the images through a new DataPHList over the copy gives the same
                // AreaRatio to 3 decimals.
                Assert.Equal(phase.AreaRatio, copied.AreaRatio, 3);

                copied.AreaList[0].Elements.Name1 = "Si";
                copy.PhaseMapList[0].PhaseList[0].Name = "changed";
                // Changes to the copy's area elements and phase name do not reach the original.
                Assert.Equal("Fe", phase.AreaList[0].Elements.Name1);
                Assert.Equal("Fe-rich", phase.Name);
                Assert.Equal(new List<string> { "Fe", "O" }, copy.MatrixElementList);
            }
        }

        [Fact]
        public void StoredPhaseImageRestoresPixelForPixel()
        {
            PhaseProp phase = new PhaseProp();
            // A phase with no image stores nothing and returns null.
            Assert.Null(phase.StorePhaseImage());
            phase.PhaseImage = new Bitmap(4, 3, PixelFormat.Format32bppArgb);
            // Alpha 128 checks that transparency survives the round trip, not only the colour
            // channels.
            phase.PhaseImage.SetPixel(2, 1, Color.FromArgb(128, 10, 20, 30));
            using (System.IO.MemoryStream ms = phase.StorePhaseImage())
            {
                PhaseProp other = new PhaseProp();
                other.RestorePhaseImage(ms);
                Assert.Equal(Color.FromArgb(128, 10, 20, 30), other.PhaseImage.GetPixel(2, 1));
                // An untouched pixel of a new 32bppArgb bitmap stays fully transparent after
                // restoring.
                Assert.Equal(0, other.PhaseImage.GetPixel(0, 0).A);
            }
        }

        [Fact]
        public void UndoHistoryKeepsSixEntriesAndDropsTheRedoTail()
        {
            DataPHListProp prop = new DataPHListProp();
            PhaseMapProp map = new PhaseMapProp();
            int changed = 0;
            prop.UndoListChanged += (o, e) => changed++;
            for (int i = 0; i < 8; i++)
            {
                PartialAreaProp area = new PartialAreaProp();
                area.PointX = i;
                // Every addition raises UndoListChanged, giving 8 events for 8 additions.
                prop.AddToUndoList(area, map, i, UndoType.PartialArea, Calvetix.XB.Epma.Data.PHProps.Action.Remove);
            }
            Assert.Equal(6, prop.UndoList.Count);
            // The history holds at most six entries; the two oldest (PointX 0 and 1) are dropped,
            // so the first left has PointX 2. A single area is stored inside an ArrayList.
            Assert.Equal(2, ((PartialAreaProp)((System.Collections.ArrayList)prop.UndoList[0].Data)[0]).PointX);
            // After an addition UndoIndex points just past the last entry.
            Assert.Equal(6, prop.UndoIndex);
            Assert.Equal(8, changed);

            prop.UndoIndex = 4;
            PhaseProp phase = new PhaseProp();
            map.PhaseList.Add(phase);
            map.PhaseList.Remove(phase);
            // With UndoIndex at 4, adding discards entries 4 and 5 and appends the new one,
            // leaving 5.
            prop.AddToUndoList(phase, null, map.PhaseList, 0, Calvetix.XB.Epma.Data.PHProps.Action.Remove);
            Assert.Equal(5, prop.UndoList.Count);
            Assert.Equal(UndoType.Phase, prop.UndoList[4].Type);
            ((UndoPhaseItem)prop.UndoList[4].Data).AddPhasePropTo((PropsList)prop.UndoList[4].Props);
            Assert.Same(phase, map.PhaseList[0]);

            PropsList<PartialAreaProp> areas = new PropsList<PartialAreaProp>();
            areas.Add(new PartialAreaProp());
            areas.Add(new PartialAreaProp());
            prop.AddToUndoList(areas, map, 0, UndoType.PartialLine, Calvetix.XB.Epma.Data.PHProps.Action.Add);
            // The two areas are stored together as one entry whose ArrayList holds both.
            Assert.Equal(2, ((System.Collections.ArrayList)prop.UndoList[5].Data).Count);

            prop.UndoIndex = 5;
            prop.RemoveUNDOItems(UndoType.PartialArea);
            // Entries 0 to 3 are PartialArea and are removed, leaving Phase and PartialLine.
            // UndoIndex 5 drops by those four, to 1.
            Assert.Equal(2, prop.UndoList.Count);
            Assert.Equal(1, prop.UndoIndex);
            Assert.Equal(UndoType.Phase, prop.UndoList[0].Type);
        }

        [Fact]
        public void UndoPhaseItemRestoresTheSavedAreasAndRemovesThePhase()
        {
            PropsList<PhaseProp> list = new PropsList<PhaseProp>();
            PhaseProp phase = new PhaseProp();
            PhaseAreaProp first = SampleMaps.AddHistogramArea(phase, "Fe", 1, 2);
            UndoPhaseItem single = new UndoPhaseItem(phase, first);
            PhaseAreaProp second = SampleMaps.AddHistogramArea(phase, "Si", 3, 4);
            // Both items share the phase; single records only the first area and both the second.
            UndoPhaseItem both = new UndoPhaseItem(phase, second);

            Assert.Same(phase, single.AddPhasePropTo(list));
            // Adding again neither duplicates the phase in the list nor its area.
            Assert.Same(phase, single.AddPhasePropTo(list));
            Assert.Single(list);
            Assert.Single(phase.AreaList);

            Assert.Same(phase, both.AddPhasePropTo(list));
            Assert.Equal(2, phase.AreaList.Count);
            // Removing takes both's own area back off the phase, leaving only first, and returns
            // the phase.
            Assert.Same(phase, both.RemovePhasePropFrom(list));
            Assert.Equal(new[] { first }, phase.AreaList);

            Assert.Null(single.RemovePhasePropFrom(list));
            // The phase is no longer in the list, so the second removal answers null and the list
            // stays empty.
            Assert.Empty(list);
        }

        [Fact]
        public void AreasKeepTheirPointsAndACopyOfTheElements()
        {
            PhaseProp phase = new PhaseProp();
            CombinationProp elements = new CombinationProp("Fe", "Si", null);
            PhaseAreaProp area = phase.AddPhaseArea(elements, new List<PointF> { new PointF(1, 2), new PointF(3, 4) });
            elements.Name1 = "O";
            // AddPhaseArea keeps a copy of the elements, so renaming the original afterwards does
            // not reach the area.
            Assert.Equal("Fe", area.Elements.Name1);
            // Points are numbered from 1: point 2 is the second one given.
            Assert.Equal(new PointF(3, 4), area.GetPointXY(2));
            // Count reports 4 here even though only two points were given.
            Assert.Equal(4, area.Count);
            // An index past the stored points reads as 0.
            Assert.Equal(0f, area[10, Axis.X]);

            PhaseAreaProp ternary = phase.AddPhaseArea(new CombinationProp("Fe", "Si", "O"), new List<float[]> { new float[] { 0.2f, 0.3f }, null });
            // A two-value point gets 0 for its third share; a null point reads as all zeros, as
            // does any index past the list.
            Assert.Equal(new[] { 0.2f, 0.3f, 0f }, ternary.GetPointABC(1));
            Assert.Equal(new[] { 0f, 0f, 0f }, ternary.GetPointABC(2));
            Assert.Equal(2, phase.AreaList.Count);
        }

        [Fact]
        public void CombinationsParsePrintAndCompare()
        {
            CombinationProp three = CombinationProp.FromString("Fe - Si - O");
            Assert.True(three.IsThreeAxis);
            // ToString writes the elements joined by " - ", and FromString accepts both the spaced
            // and the unspaced separator.
            Assert.Equal("Fe - Si - O", three.ToString());
            Assert.Equal(new List<string> { "Fe", "Si", "O" }, three.Elements);
            CombinationProp two = CombinationProp.FromString("Fe-Si");
            // The number of named elements decides the kind: one means histogram, two means
            // two-axis, three means three-axis.
            Assert.True(two.IsTwoAxis && !two.IsHistogram && !two.IsThreeAxis);
            Assert.Equal(new List<string> { "Fe", "Si" }, two.Elements);
            CombinationProp one = new CombinationProp(new List<string> { "Fe" });
            Assert.True(one.IsHistogram);
            Assert.Equal("Fe", one.ToString());

            Assert.True(three.Equals(new CombinationProp("Fe", "Si", "O")));
            Assert.False(three.Equals(new CombinationProp("O", "Si", "Fe")));
            // The second argument true ignores order, but the same three elements are still
            // required.
            Assert.True(three.Equals(new CombinationProp("O", "Si", "Fe"), true));
            Assert.False(three.Equals(new CombinationProp("O", "Si", "Al"), true));
            // The == operator compares by content, as Equals does.
            Assert.True(three == CombinationProp.FromString("Fe-Si-O"));
            Assert.True(three != null);
        }

        [Fact]
        public void MatrixElementsAndTheSelectedMap()
        {
            DataPHListProp prop = new DataPHListProp();
            prop.MatrixElement = ",Fe,,Si,";
            // Empty parts between commas are dropped.
            Assert.Equal(new List<string> { "Fe", "Si" }, prop.MatrixElementList);
            prop.MatrixElementList = new List<string> { "O", "Al" };
            Assert.Equal("O,Al", prop.MatrixElement);
            prop.MatrixElementList = new List<string>();
            // An empty list gives an empty string.
            Assert.Equal(string.Empty, prop.MatrixElement);

            PhaseMapProp map = new PhaseMapProp();
            prop.PhaseMapList.Add(map);
            // SelectedMapNo starts at 0, which selects the first phase map.
            Assert.Same(map, prop.SelectedMap);
            prop.SelectedMapNo = -1;
            // -1 selects the line map and -2 selects nothing.
            Assert.Same(prop.LineMap, prop.SelectedMap);
            prop.SelectedMapNo = -2;
            Assert.Null(prop.SelectedMap);
            prop.SelectedMapNo = 1;
            // A number past the last map throws rather than answering null.
            Assert.Throws<ArgumentOutOfRangeException>(() => prop.SelectedMap);
        }

        /// <summary>
        /// Lists each colour level's Count in order, so a whole level can be compared in one
        /// assertion.
        /// </summary>
        static int[] Counts(ColorLevelProp level)
        {
            List<int> counts = new List<int>();
            foreach (ColorInformationProp c in level.ColorList)
            {
                counts.Add(c.Count);
            }
            return counts.ToArray();
        }
    }
}
