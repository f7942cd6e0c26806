/*
 * Builds a two-phase analysis from three element maps and renders it. Each map file is opened only
 * long enough to read its element, channel and pixel size, then registered on a DataPHListProp and
 * loaded with ReadDataMA. Sizes and scales are initialized once all maps and the phase map are in
 * place. One phase is defined by a polygon on the Fe–Si plot and one by a bounded range on the Fe
 * histogram. DataPHList then computes the phase image, each view is drawn into a fresh bitmap and
 * saved, and the phase table is printed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Calvetix.XB.Epma.Condition;
using Calvetix.XB.Epma.Data;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Types;

namespace PhaseExample
{
    /// <summary>
    /// Reads three element maps, defines two phases, and writes the phase map, the two-axis and
    /// three-axis plots and the Fe histogram to PNG files in ./phase-output.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Input maps are looked up beside the executable, while the output folder is relative
            // to the current working directory; CreateDirectory does nothing if the folder already
            // exists.
            string maps = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "maps");
            string output = Directory.CreateDirectory("phase-output").FullName;
            // These names serve both as file stems and as the axis keys in the CombinationProp and
            // histogram calls below, so the spellings must match exactly.
            List<string> names = new List<string> { "Fe", "Si", "O" };

            DataPHListProp prop = new DataPHListProp();
            prop.MaxPlotSize = new Size(256, 256);
            foreach (string name in names)
            {
                string path = Path.Combine(maps, name + ".emap");
                DataFile file = DataMAUtility.OpenDataFile(path);
                file.Open();
                Element element;
                ChannelType channel;
                // Element and pixel size are read before Close, because Close clears the file's
                // condition and data once its reference count is 0.
                DataMAUtility.GetElementDetail((CondMAProp)file.Condition, out element, out channel);
                Size picture;
                double areaX, areaY;
                DataMAUtility.GetPositionDetails(file, out picture, out areaX, out areaY);
                file.Close();
                // Every pass overwrites these, so the pixel size that remains is the one from the
                // last map read.
                prop.MAImageWidth = picture.Width;
                prop.MAImageHeight = picture.Height;

                MAImageProp map = new MAImageProp { Name = name, Element = element, Path = path, ChannelType = channel };
                // Each map's composition is its own element with value 1.
                map.CompositionList.Add(new ElementProp { Element = element, Value = 1 });
                prop.MAImages.Add(map);
                prop.ReadDataMA(map);
            }
            // Runs only after all three maps have been read and added.
            prop.InitializePhaseMapSize();

            PhaseMapProp phaseMap = new PhaseMapProp { Name = "Inclusion" };
            phaseMap.TwoAxisAssigned = new CombinationProp("Fe", "Si", null);
            phaseMap.ThreeAxisAssigned = new CombinationProp("Fe", "Si", "O");
            prop.PhaseMapList.Add(phaseMap);
            // Scales are initialized only after the phase map is in PhaseMapList, and the
            // histogram scale covers the same three names.
            prop.InitializeScale();
            prop.InitializeHistogramScale(names);

            // The inclusion: a two-axis area of low Fe and high Si counts.
            PhaseProp inclusion = new PhaseProp { Name = "Si-rich inclusion", Color = Color.RoyalBlue };
            // The four corners, taken in order, close a rectangle spanning 0 to 60 on the first
            // axis and 100 to 140 on the second.
            inclusion.AddPhaseArea(new CombinationProp("Fe", "Si", null), new List<PointF>
            {
                new PointF(0, 100), new PointF(60, 100), new PointF(60, 140), new PointF(0, 140),
            });
            // The matrix: a histogram area of high Fe counts (lower bound in point 1, upper in point 2).
            PhaseProp matrix = new PhaseProp { Name = "Fe-rich matrix", Color = Color.OrangeRed };
            // Naming only Fe makes this a one-axis area, keyed the same as the histogram drawn
            // later; both points have y 0, and the returned area's Count is set to 2.
            matrix.AddPhaseArea(new CombinationProp("Fe", null, null), new List<PointF> { new PointF(120, 0), new PointF(160, 0) }).Count = 2;
            phaseMap.PhaseList.Add(inclusion);
            phaseMap.PhaseList.Add(matrix);

            DataPHList list = new DataPHList(prop);
            // Phase images for phase map index 0, the only one added, are built here, before any
            // Draw call uses that index.
            list.MakeAllPhaseImage(0);

            Save(output, "phase-map.png", 320, 240, image => list.DrawPhaseMapImage(0, image));
            // The 400 by 80 and 80 by 400 bitmaps match the sides of the 400 by 400 plot; they are
            // passed to the draw call but disposed without being saved.
            using (Bitmap hh = new Bitmap(400, 80, PixelFormat.Format32bppArgb))
            using (Bitmap vh = new Bitmap(80, 400, PixelFormat.Format32bppArgb))
            {
                Save(output, "two-axis.png", 400, 400, image => list.DrawTwoAxisImages(0, image, hh, vh, null));
            }
            using (Bitmap sum = new Bitmap(400, 100, PixelFormat.Format32bppArgb))
            {
                // Only the 500 by 500 plot is saved; the 400 by 100 bitmap is disposed unsaved.
                Save(output, "three-axis.png", 500, 500, image => list.DrawThreeAxisImages(0, image, sum, null));
            }
            Save(output, "histogram-Fe.png", 400, 200, image => list.DrawHistogramImage("Fe", image, true));

            string[,] table;
            list.GetPhaseInfoText(0, out table);
            for (int row = 0; row < table.GetLength(0); row++)
            {
                string line = string.Empty;
                for (int column = 0; column < table.GetLength(1); column++)
                {
                    // Header cells after the first are parsed as ARGB integers, and int.Parse
                    // throws if one is not an integer; Color.FromArgb never yields a known color,
                    // so Name gives eight hex digits rather than a color word. Each cell is padded
                    // to 20 characters.
                    line += (row == 0 && column > 0 ? Color.FromArgb(int.Parse(table[row, column])).Name : table[row, column]).PadRight(20);
                }
                Console.WriteLine(line.TrimEnd());
            }
            Console.WriteLine("Images written to " + output);
            // Data held by the list is released once every image and the table are written.
            list.ClearData();
        }

        /// <summary>
        /// Creates a 32-bit ARGB bitmap of the given size, lets the callback draw on it, writes it
        /// as PNG into the folder, overwriting any file of that name, and then disposes it.
        /// </summary>
        private static void Save(string folder, string file, int width, int height, Action<Bitmap> draw)
        {
            using (Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                draw(image);
                image.Save(Path.Combine(folder, file), ImageFormat.Png);
            }
        }
    }
}
