/*
 * Tests the report side of the phase list: which report data types it offers, the text and cell
 * formats of a phase table, whether a type matches, and how a new type is initialised. TwoMaps
 * builds a SampleMaps object with two phase maps and their images, and every test disposes it
 * through using.
 */
using System.Collections.Generic;
using System.Drawing;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Props;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Map 0 holds an Fe-rich phase with a histogram area and a green phase with no areas; a
        /// second map named Map2 with an Fe and Si two-axis assignment holds an Si-rich phase. Both
        /// maps' images are built before the object is returned, and the caller owns it.
        /// </summary>
        static SampleMaps TwoMaps()
        {
            SampleMaps s = new SampleMaps();
            SampleMaps.AddHistogramArea(s.AddPhase("Fe-rich", Color.Red), "Fe", 80, 200);
            s.AddPhase("no areas", Color.Green);
            PhaseMapProp second = new PhaseMapProp();
            second.Name = "Map2";
            second.TwoAxisAssigned = new CombinationProp("Fe", "Si", null);
            PhaseProp siRich = new PhaseProp();
            siRich.Name = "Si-rich";
            siRich.Color = Color.Blue;
            SampleMaps.AddTwoAxisArea(siRich, 0, 80, 50, 200);
            second.PhaseList.Add(siRich);
            s.Prop.PhaseMapList.Add(second);
            s.List.MakeAllPhaseImage(0);
            s.List.MakeAllPhaseImage(1);
            return s;
        }

        [Fact]
        public void EachListedPhaseTypePrintsItsOwnMap()
        {
            using (SampleMaps s = TwoMaps())
            {
                ReportDataTypePH phases = new ReportDataTypePH();
                phases.Type = ReportDataType.MapImage;
                phases.Filter = ReportDataTypePH.FilterTypes.Phases;
                // With the Phases filter there is one type per phase map, in map order, each
                // carrying that map's name.
                IList<ReportDataTypeBase> types = s.List.GetAvailableTypes(phases);
                Assert.Equal(2, types.Count);
                Assert.Equal("Map2", ((ReportDataTypePH)types[1]).PhaseName);
                Assert.Equal(ReportDataType.MapImage, types[1].Type);

                string[,] text;
                ReportGridCellFormat[,] format;
                Assert.True(s.List.GetText(types[0], out text, out format));
                // The table has a label column and one column per phase; the green phase without
                // areas is absent, and the ratio prints with two decimals.
                Assert.Equal(new[,] { { "Color", "■" }, { "Name", "Fe-rich" }, { "Area (%)", "50.00" } }, text);
                // Format cells line up with text cells: the colour cell takes the phase colour,
                // labels are centred, the value is right-aligned and the name cell wraps.
                Assert.Equal(Color.Red.ToArgb(), format[0, 1].Color.ToArgb());
                Assert.Equal(StringAlignment.Center, format[2, 0].Alignment);
                Assert.Equal(StringAlignment.Far, format[2, 1].Alignment);
                Assert.True(format[1, 1].WordWrap);

                Assert.True(s.List.GetText(types[1], out text, out format));
                Assert.Equal("Si-rich", text[1, 1]);
                Assert.Equal(Color.Blue.ToArgb(), format[0, 1].Color.ToArgb());
            }
        }

        [Fact]
        public void PhaseTableOfAMissingMapIsEmpty()
        {
            using (SampleMaps s = TwoMaps())
            {
                string[,] text;
                // Map indexes past either end give an empty table rather than an exception.
                s.List.GetPhaseInfoText(2, out text);
                Assert.Empty(text);
                s.List.GetPhaseInfoText(-1, out text);
                Assert.Empty(text);

                ReportDataTypePH missing = new ReportDataTypePH();
                missing.PhaseIndex = 5;
                ReportGridCellFormat[,] format;
                // GetText still reports success for a missing map, with empty text and format
                // arrays.
                Assert.True(s.List.GetText(missing, out text, out format));
                Assert.Empty(text);
                Assert.Empty(format);
            }
        }

        [Fact]
        public void HistogramTypesMatchOnlyAnElementWithAMap()
        {
            using (SampleMaps s = TwoMaps())
            {
                ReportDataTypePH histogram = new ReportDataTypePH();
                histogram.Type = ReportDataType.Histogram;
                histogram.Filter = ReportDataTypePH.FilterTypes.Histogram;
                Assert.Equal(new[] { "Fe", "Si", "O" }, ListedElements(s.List.GetAvailableTypes(histogram)));

                // MatchesType fills in a missing element: the type had none set and afterwards
                // names the first listed element, Fe.
                Assert.True(s.List.MatchesType(histogram));
                Assert.Equal("Fe", histogram.FilterElement);
                histogram.FilterElement = "O";
                Assert.True(s.List.MatchesType(histogram));
                histogram.FilterElement = "Cu";
                Assert.False(s.List.MatchesType(histogram));
                // Without a filter nothing matches, while the Phases filter ignores the element
                // and matches even with Cu set.
                histogram.Filter = null;
                Assert.False(s.List.MatchesType(histogram));
                histogram.Filter = ReportDataTypePH.FilterTypes.Phases;
                Assert.True(s.List.MatchesType(histogram));

                ReportDataTypeBase other = new ReportDataTypeBase();
                other.Type = ReportDataType.MapImage;
                // A plain base type, not a phase report type, does not match.
                Assert.False(s.List.MatchesType(other));
            }
        }

        [Fact]
        public void InitializedTypeTakesTheSelectedMap()
        {
            using (SampleMaps s = TwoMaps())
            {
                s.Prop.SelectedMapNo = 1;
                // Initialisation takes the name and index from the map selected in the property
                // data.
                ReportDataTypePH type = (ReportDataTypePH)s.List.InitializeReportDataType(new ReportDataTypePH());
                Assert.Equal("Map2", type.PhaseName);
                Assert.Equal(1, type.PhaseIndex);
            }
        }

        /// <summary>
        /// Each type is cast to ReportDataTypePH, so a type of another class would throw.
        /// </summary>
        static List<string> ListedElements(IList<ReportDataTypeBase> types)
        {
            List<string> names = new List<string>();
            foreach (ReportDataTypePH type in types)
            {
                names.Add(type.FilterElement);
            }
            return names;
        }
    }
}
