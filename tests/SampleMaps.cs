/*
 * Builds a complete, disposable setup for the phase analysis tests. The constructor writes Fe, Si
 * and O maps as text files in a temporary folder, registers each through ReadDataMA, takes the
 * picture size and analysis area from the Fe file, then sets the map size, assignments, scales,
 * ranges and histogram scales in that order before wrapping the result in a DataPHList. The static
 * helpers give each test phase areas and pixel counts built on the same 40 x 30 grid. Dispose
 * clears the list's data, resets the configuration-folder variable and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Condition;
using Calvetix.XB.Epma.Data;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Manager;
using Calvetix.XB.Epma.Types;

namespace PhaseAnalysis.Tests
{
    /// <summary>
    /// Writes three element maps (Fe, Si, O; 40 x 30) to map files in a folder of its own and
    /// reads them into a DataPHListProp as the calling program does. The left half is Fe-rich,
    /// the right half Si-rich.
    /// </summary>
    internal sealed class SampleMaps : IDisposable
    {
        /// <summary>
        /// Every map and every pixel loop in these tests uses this 40 x 30 grid.
        /// </summary>
        public const int W = 40, H = 30;

        /// <summary>
        /// Counts: Fe is 100 to 106 for x &lt; 20 and 10 to 14 otherwise, while Si is 10 to 14 on
        /// the left and 100 to 108 on the right. O stays at 50 to 53 or 60 to 65, so it is never
        /// the highest.
        /// </summary>
        public static double FeCounts(int x, int y) { return x < 20 ? 100 + (x + y) % 7 : 10 + (x * y) % 5; }
        public static double SiCounts(int x, int y) { return x < 20 ? 10 + (x + 2 * y) % 5 : 100 + (x + y) % 9; }
        public static double OCounts(int x, int y) { return x < 20 ? 50 + y % 4 : 60 + x % 6; }
        public static double FeConc(int x, int y) { return x < 20 ? 70 + x % 3 : 5 + y % 2; }
        public static double SiConc(int x, int y) { return x < 20 ? 2 + y % 2 : 45 + x % 3; }
        /// <summary>
        /// O's concentration is what remains of 99 after Fe and Si, plus 0 to 2 by position.
        /// </summary>
        public static double OConc(int x, int y) { return 99 - FeConc(x, y) - SiConc(x, y) + (x + y) % 3; }

        public readonly string Folder;
        public readonly DataPHListProp Prop = new DataPHListProp();
        public readonly DataPHList List;
        public readonly PhaseMapProp Map = new PhaseMapProp();

        public SampleMaps(bool concentration = false, int maxPlot = 256)
        {
            // A fresh folder per instance keeps parallel tests from sharing map or configuration
            // files.
            Folder = Path.Combine(Path.GetTempPath(), "phtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // FileMan reads the configuration folder from this variable; Dispose sets it back to
            // null.
            Environment.SetEnvironmentVariable(FileMan.ConfigFolderVariable, Path.Combine(Folder, "config"));

            Prop.IntensityUnit = concentration ? ChemCompoundType.Concentration : ChemCompoundType.Counts;
            Prop.MaxPlotSize = new Size(maxPlot, maxPlot);
            AddMap("Fe", Element.Fe, "WDS", FeCounts, FeConc);
            AddMap("Si", Element.Si, "EDS", SiCounts, SiConc);
            AddMap("O", Element.O, "WDS", OCounts, OConc);

            Size picSize;
            double areaX, areaY;
            // The picture size and analysis area come from the written Fe file rather than the
            // constants, so they are whatever the reader reports.
            DataFile file = DataMAUtility.OpenDataFile(Path.Combine(Folder, "Fe.emap"));
            file.Open();
            DataMAUtility.GetPositionDetails(file, out picSize, out areaX, out areaY);
            file.Close();
            Prop.MAImageWidth = picSize.Width;
            Prop.MAImageHeight = picSize.Height;
            Prop.MAAnalysisAreaWidth = areaX;
            Prop.MAAnalysisAreaHeight = areaY;
            // Must follow the four size assignments above, from which the phase map size is
            // derived.
            Prop.InitializePhaseMapSize();

            Map.Name = "Map1";
            Map.TwoAxisAssigned = new CombinationProp("Fe", "Si", null);
            Map.ThreeAxisAssigned = new CombinationProp("Fe", "Si", "O");
            Prop.PhaseMapList.Add(Map);
            Prop.LineMap.TwoAxisAssigned = new CombinationProp("Fe", "Si", null);
            Prop.LineMap.ThreeAxisAssigned = new CombinationProp("Fe", "Si", "O");
            // Scales, ranges and histogram scales are computed from maps already read and
            // assignments already set, so these calls come last but one.
            Prop.InitializeScale();
            Prop.InitializeRange();
            Prop.InitializeHistogramScale(new List<string> { "Fe", "Si", "O" });
            // The list is built over the fully prepared Prop.
            List = new DataPHList(Prop);
        }

        public static string WriteMap(string folder, string name, string element, string channel,
            Func<int, int, double> counts, Func<int, int, double> conc)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Name " + name).AppendLine("Element " + element).AppendLine("Channel " + channel);
            // Each file has a header of name, element, channel, picture size and analysis area,
            // followed by the Counts grid and, optionally, the Concentration grid.
            text.AppendLine("PictureSize " + W + " " + H).AppendLine("AnalysisArea 400 300");
            AppendGrid(text.AppendLine("Counts"), counts);
            if (conc != null)
            {
                AppendGrid(text.AppendLine("Concentration"), conc);
            }
            string path = Path.Combine(folder, name + ".emap");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        static void AppendGrid(StringBuilder text, Func<int, int, double> value)
        {
            for (int y = 0; y < H; y++)
            {
                for (int x = 0; x < W; x++)
                {
                    // InvariantCulture keeps a dot as the decimal separator on any locale; values
                    // are space-separated and each row ends with "\n".
                    text.Append(value(x, y).ToString(CultureInfo.InvariantCulture)).Append(x + 1 < W ? " " : "\n");
                }
            }
        }

        public void AddMap(string name, Element element, string channel, Func<int, int, double> counts, Func<int, int, double> conc)
        {
            MAImageProp ma = new MAImageProp();
            ma.Name = name;
            ma.Element = element;
            ma.Path = WriteMap(Folder, name, element.ToString(), channel, counts, conc);
            ElementProp own = new ElementProp();
            own.Element = element;
            // Each map's composition holds only its own element, with value 1.
            own.Value = 1;
            ma.CompositionList.Add(own);
            Prop.MAImages.Add(ma);
            // A map that cannot be read stops the setup at once instead of leaving a partial Prop.
            if (!Prop.ReadDataMA(ma))
            {
                throw new InvalidOperationException("ReadDataMA failed for " + name);
            }
        }

        public PhaseProp AddPhase(string name, Color color, PhaseSelection selection = PhaseSelection.Or)
        {
            PhaseProp phase = new PhaseProp();
            phase.Name = name;
            phase.Color = color;
            phase.Selection = selection;
            // Phases are added only to Map, never to the line map.
            Map.PhaseList.Add(phase);
            return phase;
        }

        /// <summary>A histogram area: the lower bound in point 1 and the upper in point 2.</summary>
        public static PhaseAreaProp AddHistogramArea(PhaseProp phase, string element, float min, float max)
        {
            PhaseAreaProp area = phase.AddPhaseArea(new CombinationProp(element, null, null), new List<PointF> { new PointF(min, 0), new PointF(max, 0) });
            // AddPhaseArea reports a Count of 4 for a two-point list, so the histogram area sets 2
            // itself.
            area.Count = 2;
            return area;
        }

        /// <summary>A two-axis rectangle on Fe (x) and Si (y).</summary>
        public static PhaseAreaProp AddTwoAxisArea(PhaseProp phase, float x0, float y0, float x1, float y1)
        {
            // Points go round the rectangle: (x0, y0), (x1, y0), (x1, y1), (x0, y1).
            return phase.AddPhaseArea(new CombinationProp("Fe", "Si", null),
                new List<PointF> { new PointF(x0, y0), new PointF(x1, y0), new PointF(x1, y1), new PointF(x0, y1) });
        }

        /// <summary>A three-axis area on Fe-Si-O: the top of the triangle where Fe's share is at least half.</summary>
        public static PhaseAreaProp AddFeRichThreeAxisArea(PhaseProp phase)
        {
            PhaseAreaProp area = phase.AddPhaseArea(new CombinationProp("Fe", "Si", "O"), new List<float[]>
            {
                new float[] { 1f, 0f, 0f }, new float[] { 0.5f, 0.5f, 0f }, new float[] { 0.5f, 0.25f, 0.25f }, new float[] { 0.5f, 0f, 0.5f },
            });
            // double.MaxValue matches the unlimited RangeMax a map starts with.
            area.RangeMax = double.MaxValue;
            return area;
        }

        /// <summary>
        /// Calls the test once for every grid pixel, row by row, and returns how many passed.
        /// </summary>
        public static int CountPixels(Func<int, int, bool> test)
        {
            int n = 0;
            for (int y = 0; y < H; y++)
            {
                for (int x = 0; x < W; x++)
                {
                    if (test(x, y)) n++;
                }
            }
            return n;
        }

        public void Dispose()
        {
            List.ClearData();
            Environment.SetEnvironmentVariable(FileMan.ConfigFolderVariable, null);
            // Deleting the folder is best effort: an IOException from a file still in use is
            // ignored.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
