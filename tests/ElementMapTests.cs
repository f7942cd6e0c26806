/*
 * Tests reading element maps and background data from the sample map files. The cases cover counts
 * versus concentrations, sampling down to the maximum plot size, finding a moved map file, reading
 * backgrounds and pictures on first use, closing files through ClearData, and the display name of
 * an oxide composition. Each test builds SampleMaps and disposes it at the end.
 */
using System.Drawing;
using System.IO;
using Calvetix.XB.Epma.Data;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Types;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class ElementMapTests
    {
        [Fact]
        public void ReadDataMATakesCountsOrConcentrationsFromTheMapFile()
        {
            using (SampleMaps counts = new SampleMaps())
            using (SampleMaps conc = new SampleMaps(concentration: true))
            {
                MAImageProp fe = counts.Prop.GetMAImageProp("Fe");
                // The count map is 40 × 30 with intensities from 10 to 106.
                Assert.Equal(new Size(40, 30), fe.DataSize);
                Assert.Equal(10.0, fe.MinIntensity);
                Assert.Equal(106.0, fe.MaxIntensity);
                Assert.Equal(10f, fe.MinScale);
                // The step is 1 for the count map and 10 for the concentration map of the same
                // sample.
                Assert.Equal(1f, fe.StepC);
                Assert.Equal(SampleMaps.FeCounts(30, 7), fe.DataMA.GetRawData(30, 7));
                // The data already read is handed back, not read a second time.
                Assert.Same(fe.DataMA, counts.Prop.GetMAImageData(fe));

                MAImageProp feConc = conc.Prop.GetMAImageProp("Fe");
                Assert.Equal(72.0, feConc.MaxIntensity);
                Assert.Equal(10f, feConc.StepC);
                // Concentration maps are read through GetWTRawData rather than GetRawData.
                Assert.Equal(SampleMaps.FeConc(2, 1), feConc.DataMA.GetWTRawData(2, 1));

                float min, max;
                // The flag picks the range: true gives the concentration range 5 to 72, false the
                // count range 10 to 106.
                feConc.GetMinMaxDT(true, out min, out max);
                Assert.Equal(5f, min);
                Assert.Equal(72f, max);
                fe.GetMinMaxDT(false, out min, out max);
                Assert.Equal(10f, min);
                Assert.Equal(106f, max);
            }
        }

        [Fact]
        public void LargeMapsAreSampledDownToMaxPlotSize()
        {
            using (SampleMaps s = new SampleMaps(maxPlot: 20))
            {
                MAImageProp fe = s.Prop.GetMAImageProp("Fe");
                // With maxPlot 20, the 40 × 30 map is halved on both axes to 20 × 15.
                Assert.Equal(new Size(20, 15), fe.DataSize);
                float max;
                System.Collections.Generic.List<float> data;
                DataMAUtility.GetThreeDPlotData(s.Prop, "Fe", 40, 40, out max, out data);
                Assert.Equal(20 * 15, data.Count);
                // Index 4 × 20 + 7 is row 4, column 7 of the sampled grid, which holds the full
                // map's value at (14, 8), each coordinate doubled.
                Assert.Equal((float)SampleMaps.FeCounts(14, 8), data[4 * 20 + 7]);
                // A map that was sampled down leaves DetailPlot set.
                Assert.True(s.Prop.DetailPlot);
            }
        }

        [Fact]
        public void AMovedMapIsFoundInTheParentFolder()
        {
            using (SampleMaps s = new SampleMaps())
            {
                MAImageProp moved = new MAImageProp();
                moved.Name = "Fe2";
                moved.Element = Element.Fe;
                // The stored path points into a subfolder without the file, so reading has to fall
                // back to the parent folder.
                moved.Path = Path.Combine(s.Folder, "old", "Fe.emap");
                moved.ParentFolder = s.Folder;
                moved.CompositionList.Add(s.Prop.MAImages[0].CompositionList[0]);
                Assert.True(s.Prop.ReadDataMA(moved));
                // The path is rewritten to the folder where the file was found; the expected value
                // is joined with a backslash, so this check assumes Windows paths.
                Assert.Equal(s.Folder + @"\Fe.emap", moved.Path);

                MAImageProp lost = new MAImageProp();
                lost.Path = Path.Combine(s.Folder, "nowhere.emap");
                lost.ParentFolder = Path.Combine(s.Folder, "elsewhere");
                // When neither the path nor the parent folder has the file, or when no map has the
                // given name, reading reports false.
                Assert.False(s.Prop.ReadDataMA(lost));
                Assert.False(s.Prop.ReadDataMA("no such map"));
            }
        }

        [Fact]
        public void BackgroundDataAndPicturesAreReadOnFirstUse()
        {
            using (SampleMaps s = new SampleMaps())
            {
                // The picture's relative path is looked up under config\common in the sample
                // folder, which the test creates and fills first.
                string common = Path.Combine(s.Folder, "config", "common");
                Directory.CreateDirectory(common);
                using (Bitmap photo = new Bitmap(16, 12))
                {
                    photo.Save(Path.Combine(common, "photo.png"), System.Drawing.Imaging.ImageFormat.Png);
                }
                BGImageProp map = new BGImageProp("map", Path.Combine(s.Folder, "O.emap"));
                BGImageProp picture = new BGImageProp("photo", "photo.png");

                // The first call reads the map file and sets the background's DataSize; the second
                // call returns the same object.
                DataMA data = s.Prop.GetBGImageData(map);
                Assert.Equal(SampleMaps.OCounts(3, 2), data.GetRawData(3, 2));
                Assert.Equal(new Size(40, 30), map.DataSize);
                Assert.Same(data, s.Prop.GetBGImageData(map));
                Assert.Equal(new Size(16, 12), s.Prop.GetBGImage(picture).Size);
                // A missing picture and a null background both give null instead of an exception.
                Assert.Null(s.Prop.GetBGImage(new BGImageProp("gone", "gone.png")));
                Assert.Null(s.Prop.GetBGImageData(null));
            }
        }

        [Fact]
        public void ClearDataClosesTheFilesBehindMapsAndBackgrounds()
        {
            using (SampleMaps s = new SampleMaps())
            {
                BGImageProp background = new BGImageProp("bg", Path.Combine(s.Folder, "Si.emap"));
                // The background is added to BGImages so that ClearData reaches its file as well.
                s.Prop.BGImages.Add(background);
                DataFile bgFile = s.Prop.GetBGImageData(background).DataFile;
                DataFile feFile = s.Prop.MAImages[0].DataMA.DataFile;
                Assert.Single(feFile.DataList);

                // ClearData must empty the data lists of both files and reset the map file's
                // Condition.
                s.List.ClearData();

                Assert.Empty(feFile.DataList);
                Assert.Null(feFile.Condition);
                Assert.Empty(bgFile.DataList);
            }
        }

        [Fact]
        public void DisplayNameShowsAnOxideComposition()
        {
            using (SampleMaps s = new SampleMaps())
            {
                MAImageProp fe = s.Prop.GetMAImageProp("Fe");
                // With a single composition entry the display name follows Name, as the rename
                // shows.
                Assert.Equal("Fe", fe.DisplayName);
                fe.Name = "iron";
                Assert.Equal("iron", fe.DisplayName);
                fe.CompositionList[0].Value = 2;
                ElementProp oxygen = new ElementProp();
                oxygen.Element = Element.O;
                oxygen.Value = 3;
                fe.CompositionList.Add(oxygen);
                // Once the composition holds Fe × 2 and O × 3, the display name is the formula and
                // Name is no longer shown.
                Assert.Equal("Fe2O3", fe.DisplayName);
            }
        }
    }
}
