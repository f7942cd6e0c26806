/*
 * Exercises the static DataMAUtility helpers against the map files and property data of a
 * SampleMaps object, which each test creates in a using block and disposes at its end. The tests
 * open map files and read their pixel size, scan area and element channel. They also build
 * background images, take sampled plot data, fit plot sizes and format composition names.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Condition;
using Calvetix.XB.Epma.Data;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Properties;
using Calvetix.XB.Epma.Types;
using Xunit;

namespace PhaseAnalysis.Tests
{
    public class MapFileUtilityTests
    {
        [Fact]
        public void MapFileGivesItsPositionAndElement()
        {
            using (SampleMaps s = new SampleMaps())
            {
                // A path with no file behind it gives null rather than an exception.
                Assert.Null(DataMAUtility.OpenDataFile(Path.Combine(s.Folder, "missing.emap")));

                DataFile fe = DataMAUtility.OpenDataFile(Path.Combine(s.Folder, "Fe.emap"));
                // The file is opened before its position and condition are read, in this order.
                fe.Open();
                Size picture;
                double areaX, areaY;
                // The 40 × 30 picture covers a 400 × 300 area, so each pixel spans 400 / 40 = 10
                // units across and 300 / 30 = 10 units down.
                DataMAUtility.GetPositionDetails(fe, out picture, out areaX, out areaY);
                Assert.Equal(new Size(40, 30), picture);
                Assert.Equal(400.0, areaX);
                Assert.Equal(300.0, areaY);

                Element element;
                ChannelType type;
                // Condition is cast to CondMAProp because GetElementDetail takes that type; the Fe
                // map reports no channel type, the Si map an EDS channel.
                DataMAUtility.GetElementDetail((CondMAProp)fe.Condition, out element, out type);
                Assert.Equal(Element.Fe, element);
                Assert.Equal(ChannelType.None, type);

                DataFile si = DataMAUtility.OpenDataFile(Path.Combine(s.Folder, "Si.emap"));
                si.Open();
                DataMAUtility.GetElementDetail((CondMAProp)si.Condition, out element, out type);
                Assert.Equal(Element.Si, element);
                Assert.Equal(ChannelType.TYPE_EDS, type);
            }
        }

        [Fact]
        public void UnmeasuredEdsChannelGivesNoElement()
        {
            // A condition built in memory whose single EDS channel has only its element set is
            // expected to give Element.Non and a WDS type, not Al and EDS.
            CondMAProp condition = new CondMAProp();
            CondEdsProp eds = new CondEdsProp();
            eds.Element = Element.Al;
            condition.EdsChannels.Add(eds);
            Element element;
            ChannelType type;
            DataMAUtility.GetElementDetail(condition, out element, out type);
            Assert.Equal(Element.Non, element);
            Assert.Equal(ChannelType.TYPE_WDS, type);
        }

        [Fact]
        public void BackgroundDetailOfAMapFileAndOfPictures()
        {
            using (SampleMaps s = new SampleMaps())
            {
                Image image;
                string name;
                // For a map file the requested 20 × 20 size is not applied: the image keeps the
                // map's 40 × 30 pixels, and the name is the file name without extension. Only the
                // order of two red values is asserted, not exact colours.
                DataMAUtility.GetBGImageDetail(Path.Combine(s.Folder, "Si.emap"), out image, out name, new Size(20, 20));
                Assert.Equal("Si", name);
                Assert.Equal(new Size(40, 30), image.Size);
                Assert.True(((Bitmap)image).GetPixel(35, 5).R > ((Bitmap)image).GetPixel(5, 5).R);

                string grey = Path.Combine(s.Folder, "grey.png");
                string colour = Path.Combine(s.Folder, "colour.bmp");
                // One 30 × 20 grey picture is saved twice, first as a PNG and then, after one
                // orange pixel is set, as a BMP.
                using (Bitmap picture = new Bitmap(30, 20))
                {
                    using (Graphics g = Graphics.FromImage(picture))
                    {
                        g.Clear(Color.Gray);
                    }
                    picture.Save(grey, ImageFormat.Png);
                    picture.SetPixel(3, 3, Color.Orange);
                    picture.Save(colour, ImageFormat.Bmp);
                }
                // The grey PNG is named after its file and scaled to the requested 15 × 10; the
                // BMP, which differs in format and in that one pixel, gets the resource name
                // instead.
                DataMAUtility.GetBGImageDetail(grey, out image, out name, new Size(15, 10));
                Assert.Equal("grey", name);
                Assert.Equal(new Size(15, 10), image.Size);
                DataMAUtility.GetBGImageDetail(colour, out image, out name, new Size(15, 10));
                Assert.Equal(Resources.PropDataOmImage, name);

                // Neither check passes for another extension, nor for a file that does not exist.
                foreach (string other in new[] { "notes.txt", "missing.emap", "missing.png" })
                {
                    DataMAUtility.GetBGImageDetail(Path.Combine(s.Folder, other), out image, out name, new Size(15, 10));
                    Assert.Null(image);
                    Assert.Equal(string.Empty, name);
                }
            }
        }

        [Fact]
        public void PlotDataAndPlotSize()
        {
            using (SampleMaps s = new SampleMaps())
            {
                float max;
                System.Collections.Generic.List<float> data;
                // The 40 × 30 Si map comes back as 20 × 15 = 300 values, one for every second
                // pixel each way: entry 1 × 20 + 18 is sampled row 1, column 18, which holds the
                // counts of pixel (36, 2).
                DataMAUtility.GetThreeDPlotData(s.Prop, "Si", 20, 20, out max, out data);
                Assert.Equal(108f, max);
                Assert.Equal(20 * 15, data.Count);
                Assert.Equal((float)SampleMaps.SiCounts(36, 2), data[1 * 20 + 18]);
                DataMAUtility.GetThreeDPlotData(s.Prop, "Cu", 20, 20, out max, out data);
                Assert.Null(data);

                // GetPlotSize shrinks to the limit keeping the aspect ratio: 1024 × 512 is divided
                // by 4 to 256 × 128, the tall case mirrors it, and 100 × 80, already inside 256 ×
                // 256, is not enlarged.
                Assert.Equal(new Size(256, 128), DataMAUtility.GetPlotSize(new Size(1024, 512), new Size(256, 256)));
                Assert.Equal(new Size(128, 256), DataMAUtility.GetPlotSize(new Size(512, 1024), new Size(256, 256)));
                Assert.Equal(new Size(100, 80), DataMAUtility.GetPlotSize(new Size(100, 80), new Size(256, 256)));
            }
        }

        [Fact]
        public void CompositionNames()
        {
            PropsList<ElementProp> oxide = Composition(Element.Fe, 2, Element.O, 3);
            // With Valence the values print as bare integers; with Concentration each value is
            // bracketed with one decimal.
            Assert.Equal("Fe2O3", DataMAUtility.GetCompositionName(oxide, ElementUnit.Valence));
            Assert.Equal("Fe(2.0)O(3.0)", DataMAUtility.GetCompositionName(oxide, ElementUnit.Concentration));

            PropsList<ElementProp> spinel = Composition(Element.Fe, 1.5, Element.O, 1);
            // The map with element Fe carries the composition Fe2O3, so in the spinel name the Fe
            // entry is written as that composition in brackets followed by its value 1.5.
            PropsList<MAImageProp> maps = new PropsList<MAImageProp>();
            MAImageProp ironOxide = new MAImageProp();
            ironOxide.Name = "Fe";
            ironOxide.Element = Element.Fe;
            foreach (ElementProp e in Composition(Element.Fe, 2, Element.O, 3))
            {
                ironOxide.CompositionList.Add(e);
            }
            maps.Add(ironOxide);
            Assert.Equal("(Fe2O3)1.5O", DataMAUtility.GetCompositionName(spinel, ElementUnit.Valence, maps));
        }

        /// <summary>
        /// Builds a two-entry composition in the given order, which is the order the elements
        /// appear in a formatted name.
        /// </summary>
        internal static PropsList<ElementProp> Composition(Element a, double va, Element b, double vb)
        {
            PropsList<ElementProp> list = new PropsList<ElementProp>();
            ElementProp first = new ElementProp();
            first.Element = a;
            first.Value = va;
            list.Add(first);
            ElementProp second = new ElementProp();
            second.Element = b;
            second.Value = vb;
            list.Add(second);
            return list;
        }
    }
}
