/*
 * Parses a text map file in one pass. Blank lines and lines starting with # are skipped, lines
 * before the first Counts or Concentration marker become header entries, and numbers after a
 * marker go to that marker's grid. The header then supplies the picture size, analysis area,
 * element and channel, which build a map-analysis condition with one position and one EDS or X-ray
 * channel. The grids become a DataMA, and both go to DataFile.SetMap with a display name. A
 * missing required key or a malformed number surfaces as an exception from the dictionary lookup
 * or the parse call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Calvetix.XB.Epma.Condition;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// 分析装置のマップファイル（テキスト形式）を読み込みます。
    /// 形式は README の「Map files」にあります。
    /// </summary>
    internal static class MapFileReader
    {
        /// <summary>
        /// マップファイルを読み込み、条件とデータをデータファイルに設定します。
        /// </summary>
        internal static void Read(DataFile dataFile, string path)
        {
            // Header keys match case-insensitively, so pictureSize and PictureSize are the same
            // key. A repeated key keeps its last value.
            Dictionary<string, string> header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<double> counts = new List<double>();
            // Stays null unless a Concentration marker appears, which is how an unquantified map
            // is told apart.
            List<double> concentrations = null;
            // Null until the first marker; while it is null, each line is read as a header entry.
            List<double> target = null;

            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                // A marker must be the whole trimmed line and is matched case-insensitively. A
                // second Counts marker appends to the same list.
                if (string.Equals(line, "Counts", StringComparison.OrdinalIgnoreCase))
                {
                    target = counts;
                    continue;
                }
                if (string.Equals(line, "Concentration", StringComparison.OrdinalIgnoreCase))
                {
                    // Each Concentration marker starts a new list, so only the values after the
                    // last one are kept.
                    concentrations = new List<double>();
                    target = concentrations;
                    continue;
                }
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (target == null)
                {
                    // The first word is the key, and the rest are rejoined with single spaces.
                    // Tabs or runs of spaces inside a value therefore become one space, which the
                    // later Split(' ') relies on.
                    header[words[0]] = string.Join(" ", words, 1, words.Length - 1);
                    continue;
                }
                foreach (string word in words)
                {
                    // The invariant culture makes 1.5 parse the same under any locale. A word that
                    // is not a number throws FormatException.
                    target.Add(double.Parse(word, CultureInfo.InvariantCulture));
                }
            }

            // Both keys hold two space-separated numbers. For example, PictureSize 256 128 gives a
            // grid 256 wide and 128 high.
            string[] picture = header["PictureSize"].Split(' ');
            string[] area = header["AnalysisArea"].Split(' ');
            Size size = new Size(int.Parse(picture[0], CultureInfo.InvariantCulture), int.Parse(picture[1], CultureInfo.InvariantCulture));
            // Example: a 256x128 picture needs 32768 counts. A concentration grid, if present,
            // must hold exactly as many values as the counts.
            if (counts.Count != size.Width * size.Height || (concentrations != null && concentrations.Count != counts.Count))
            {
                throw new InvalidDataException(path + ": the grids do not hold PictureSize values.");
            }

            CondMAProp condition = new CondMAProp();
            CondMAPositionProp position = new CondMAPositionProp();
            position.PictureSizeX = size.Width;
            position.PictureSizeY = size.Height;
            position.AnalysisAreaX = double.Parse(area[0], CultureInfo.InvariantCulture);
            position.AnalysisAreaY = double.Parse(area[1], CultureInfo.InvariantCulture);
            condition.Positions.Add(position);
            // The single position is also copied into the condition's PositionCondition.
            position.CopyTo(condition.PositionCondition);

            // The header value must name an Element member exactly, case included.
            Element element = (Element)Enum.Parse(typeof(Element), header["Element"]);
            // Without a Channel key the map is treated as WDS, and any value other than EDS takes
            // the X-ray branch.
            string channel = header.ContainsKey("Channel") ? header["Channel"] : "WDS";
            if (string.Equals(channel, "EDS", StringComparison.OrdinalIgnoreCase))
            {
                CondEdsProp eds = new CondEdsProp();
                eds.Element = element;
                // Measure defaults to true when the key is absent; otherwise bool.Parse reads the
                // value.
                eds.Measure = !header.ContainsKey("Measure") || bool.Parse(header["Measure"]);
                condition.EdsChannels.Add(eds);
            }
            else
            {
                CondXRayProp xray = new CondXRayProp();
                xray.Element = element;
                condition.XRays.Add(xray);
            }

            // Example: with Name Sample, channel EDS and a 256x128 grid, the label passed to
            // SetMap is Sample EDS 256x128.
            string name = header.ContainsKey("Name") ? header["Name"] : element.ToString();
            DataMA dataMA = new DataMA(dataFile, size, counts.ToArray(), (concentrations != null) ? concentrations.ToArray() : null);
            dataFile.SetMap(condition, dataMA, name + " " + channel + " " + size.Width + "x" + size.Height);
        }
    }
}
