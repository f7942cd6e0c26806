/*
 * Tests that loading the phase library creates its file under config\system when the file is
 * absent. A library filled with a phase map, phases, an identification and an image must come back
 * from a save and reload as a new instance with equal values, including edge values such as -1,
 * double.MaxValue, Color.Empty and null.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Types;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void LoadLibraryCreatesTheFileAndASavedLibraryComesBackEqual()
        {
            using (SampleMaps s = new SampleMaps())
            {
                string file = Path.Combine(s.Folder, "config", "system", "PHLib.szph");
                Assert.False(File.Exists(file));
                DataPHListProp library = DataPHListProp.LoadLibrary();
                Assert.True(File.Exists(file));
                Assert.Empty(library.PhaseMapList);
                // LoadLibrary also sets the static LibraryProp, which SaveLibrary writes below.
                Assert.Same(library, DataPHListProp.LibraryProp);

                library.IntensityUnit = ChemCompoundType.Concentration;
                // Values such as -1 and 0.1 check that numbers come back exactly after the text
                // round trip.
                library.SelectedMapNo = -1;
                library.MAAnalysisAreaWidth = 0.1;
                // The comma-separated text is expected back as the list Fe, O.
                library.MatrixElement = "Fe,O";
                PhaseMapProp map = new PhaseMapProp();
                map.Name = "Library map";
                map.AnalyzeMode = AnalyzeMode.PartialArea;
                map.TwoAxisAssigned = new CombinationProp("Fe", "Si", null);
                PhaseProp phase = new PhaseProp();
                phase.Name = "Magnetite";
                // This color has no name, so it is stored as hex with its alpha of 200.
                phase.Color = Color.FromArgb(200, 10, 20, 30);
                phase.Selection = PhaseSelection.And;
                phase.AreaRatio = 12.5f;
                // RangeMax is pushed to double.MaxValue to test the largest double through the
                // save.
                SampleMaps.AddTwoAxisArea(phase, 0.1f, 2, 30.25f, 40).RangeMax = double.MaxValue;
                map.PhaseList.Add(phase);
                // A phase left at its defaults is saved too; its color comes back as Color.Empty.
                map.PhaseList.Add(new PhaseProp());
                library.PhaseMapList.Add(map);
                library.LineMap.Name = "line";
                IdentificationProp id = new IdentificationProp();
                id.MarkColor = Color.Magenta;
                id.MarkShape = MarkShape.CrossBox;
                foreach (ElementProp e in MapFileUtilityTests.Composition(Element.Fe, 3, Element.O, 4))
                {
                    id.Elements.Add(e);
                }
                library.IdentificationList.Add(id);
                MAImageProp image = new MAImageProp();
                image.Name = "Mn";
                image.Element = Element.Mn;
                image.Quantitized = true;
                image.ChannelType = ChannelType.TYPE_EDS;
                library.MAImages.Add(image);

                // SaveLibrary takes no argument and saves the static library, so the edits above
                // are what gets written.
                DataPHListProp.SaveLibrary();
                DataPHListProp loaded = DataPHListProp.LoadLibrary();

                Assert.NotSame(library, loaded);
                Assert.Equal(ChemCompoundType.Concentration, loaded.IntensityUnit);
                Assert.Equal(-1, loaded.SelectedMapNo);
                Assert.Equal(0.1, loaded.MAAnalysisAreaWidth);
                Assert.Equal("line", loaded.LineMap.Name);
                Assert.Null(loaded.LineMap.BGImageName);
                PhaseMapProp loadedMap = loaded.PhaseMapList[0];
                Assert.Equal(AnalyzeMode.PartialArea, loadedMap.AnalyzeMode);
                Assert.True(loadedMap.TwoAxisAssigned.Equals(map.TwoAxisAssigned));
                PhaseProp loadedPhase = loadedMap.PhaseList[0];
                Assert.Equal(phase.Color, loadedPhase.Color);
                Assert.Equal(PhaseSelection.And, loadedPhase.Selection);
                Assert.Equal(12.5f, loadedPhase.AreaRatio);
                // The point indices pick corners of the area AddTwoAxisArea built: point 2 pairs
                // 30.25 with 2, and point 1 starts at X = 0.1.
                Assert.Equal(new PointF(30.25f, 2), loadedPhase.AreaList[0].GetPointXY(2));
                Assert.Equal(0.1f, loadedPhase.AreaList[0].GetPointXY(1).X);
                Assert.Equal(double.MaxValue, loadedPhase.AreaList[0].RangeMax);
                Assert.Equal(Color.Empty, loadedMap.PhaseList[1].Color);
                Assert.True(id.Equals(loaded.IdentificationList[0]));
                // MaxScale was not set before saving, and the reload expects -1.
                Assert.Equal(-1f, loaded.MAImages[0].MaxScale);
                Assert.True(loaded.MAImages[0].Quantitized);
                Assert.Equal(ChannelType.TYPE_EDS, loaded.MAImages[0].ChannelType);
                Assert.Equal(new List<string> { "Fe", "O" }, loaded.MatrixElementList);
            }
        }
    }
}
