/*
 * Provides static helpers for EPMA data files, used one call at a time with no shared state. They
 * open data files with an extra reference, read position and element settings from a file's
 * measurement condition, and downsample a named map image into a flat list of values for a 3D
 * plot, sized by GetPlotSize. They also load background thumbnails and close the data files held
 * by a process property. Finally, they draw small mark glyphs and build composition strings from
 * element lists. Files opened through OpenDataFile are closed by the caller, as GetBGImageDetail
 * does.
 */
using System;
using System.Collections.Generic;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Service;
using Calvetix.XB.Epma.Types;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Condition;
using Calvetix.XB.Epma.Properties;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace Calvetix.XB.Epma.Data
{
    public static class DataMAUtility
    {
        /// <summary>
        /// Creates the data file through the data service provider and, if creation succeeded, adds
        /// a reference before returning it. A null result is passed straight back, so callers must
        /// check for it.
        /// </summary>
        public static DataFile OpenDataFile(string path)
        {
            DataFile dataFile = DataService.Provider.Create(FileLocation.FilePath, FileType.Normal, path, true);
            if (dataFile != null)
            {
                dataFile.AddRef();
            }
            return dataFile;
        }

        public static void GetPositionDetails(DataFile dataFile, out Size picSize, out double areaX, out double areaY)
        {
            CondMAProp condProp = dataFile.Condition as CondMAProp;
            CondMAPositionProp posProp = null;
            // Uses the first recorded position when the condition holds any; otherwise it falls
            // back to the condition's single position setting.
            if (0 < condProp.Positions.Count)
            {
                posProp = condProp.Positions[0];
            }
            else
            {
                posProp = condProp.PositionCondition;
            }

            picSize = new Size(posProp.PictureSizeX, posProp.PictureSizeY);
            areaX = posProp.AnalysisAreaX;
            areaY = posProp.AnalysisAreaY;
        }
 
        /// <summary>
        /// Downsamples the named map image to fit within maxWidth by maxHeight and returns the
        /// values row by row in data. Each row holds plotSize.Width entries, and concentration
        /// values are read instead of raw ones when the property has concentration. If the name is
        /// not found, max is 0 and data is null.
        /// </summary>
        public static void GetThreeDPlotData(DataPHListProp prop, string name, int maxWidth, int maxHeight, out float max, out List<float> data)
        {
            MAImageProp mapProp = prop.GetMAImageProp(name);
            if (mapProp == null)
            {
                max = 0;
                data = null;
                return;
            }
            max = (float)mapProp.MaxIntensity;
            data = new List<float>();

            Size mapSize = mapProp.DataSize;
            Size plotSize = GetPlotSize(mapSize, new Size(maxWidth, maxHeight));

            // These are sampling steps in source pixels per plot pixel; for example, a 512 by 256
            // map plotted at 200 by 100 gives dx = dy = 2.56.
            double dx = (double)mapSize.Width / (double)plotSize.Width;
            double dy = (double)mapSize.Height / (double)plotSize.Height;

            bool isConcentration = prop.HasConcentration;

            for (int y = 0; y < plotSize.Height; y++)
            {
                for (int x = 0; x < plotSize.Width; x++)
                {
                    // Takes the nearest source pixel by truncation; with dx 2.56, plot column 199
                    // reads source column 509, so the index stays below the map width.
                    int xx = (int)(x * dx);
                    int yy = (int)(y * dy);
                    data.Add(mapProp.GetDataAt(xx, yy, isConcentration));
                }
            }
        }

        /// <summary>
        /// Scales dataSize down so that its longer side fits the matching side of maxSize, keeping
        /// the aspect ratio, and returns dataSize unchanged when it already fits. For example, data
        /// 512 by 256 with max 200 by 200 gives 200 by 100.
        /// </summary>
        public static Size GetPlotSize(Size dataSize, Size maxSize)
        {
            Size plotSize = Size.Empty;
            // Only the longer side is compared with the limit; square data goes to the height
            // branch.
            if (dataSize.Height < dataSize.Width)
            {
                if (maxSize.Width < dataSize.Width)
                {
                    plotSize.Width = maxSize.Width;
                    plotSize.Height = (int)((double)dataSize.Height * maxSize.Width / dataSize.Width);
                }
                else
                {
                    plotSize = dataSize;
                }
            }
            else
            {
                if (maxSize.Height < dataSize.Height)
                {
                    plotSize.Width = (int)((double)dataSize.Width * maxSize.Height / dataSize.Height);
                    plotSize.Height = maxSize.Height;
                }
                else
                {
                    plotSize = dataSize;
                }
            }
            return plotSize;
        }
 
        /// <summary>
        /// Picks the element to show for a condition. The first X-ray entry wins; otherwise the
        /// first EDS channel marked for measurement is used, with type EDS.
        /// </summary>
        public static void GetElementDetail(CondMAProp condMAProp, out Element element, out ChannelType type)
        {
            type = ChannelType.None;
            element = Element.Non;
            if (0 < condMAProp.XRays.Count)
            {
                // Returns at once, so type keeps the None value set above.
                element = condMAProp.XRays[0].Element;
                return;
            }
            else if (0 < condMAProp.EdsChannels.Count)
            {
                foreach (CondEdsProp eds in condMAProp.EdsChannels)
                {
                    if (eds.Measure)
                    {
                        element = eds.Element;
                        type = ChannelType.TYPE_EDS;
                        return;
                    }
                }

            }
            // Reached when there are no X-ray entries and no EDS channel is measured; element
            // stays Non and type becomes WDS.
            type = ChannelType.TYPE_WDS;
            return;
        }
 
        /// <summary>
        /// Fills image and name for a background candidate. An analyser data file gives its first
        /// page thumbnail, and an image file gives a thumbnail scaled to s. Any other path leaves
        /// image null and name empty.
        /// </summary>
        public static void GetBGImageDetail(string path, out Image image, out string name, Size s)
        {
            image = null;
            name = string.Empty;
            if (DataFile.IsAnalyezerFile(path))
            {
                DataFile dataFile = OpenDataFile(path);
                if (dataFile == null)
                {
                    return;
                }
                image = dataFile.ThumbNail.GetPageImage(0);
                // Keeps only the text before the first space of the thumbnail label.
                name = dataFile.Props.ThumbnailLabel2.Split(' ')[0];
                dataFile.Close();
            }
            else if (ImgFile.IsImgFile(path))
            {
                ImgFile imgFile = new ImgFile(FileLocation.FilePath, FileType.Normal, path);
                // GetThumbnailImage requires an abort callback, and this one always returns false.
                image = imgFile.Bmp.GetThumbnailImage(s.Width, s.Height, () => false, IntPtr.Zero);
                if (imgFile.Props.DataType == MeasureDataType.MDTYPEOMCOLORIMG)
                {
                    name = Resources.PropDataOmImage;
                }
                else
                {
                    name = Path.GetFileNameWithoutExtension(path);
                }
            }
        }

        /// <summary>
        /// Closes the data file behind every map image and background image of the process
        /// property, skipping entries with no data or no file.
        /// </summary>
        public static void CloseDataMA(DataPHListProp processProp)
        {
            foreach (MAImageProp mapProp in processProp.MAImages)
            {
                DataMA data = mapProp.DataMA;
                if (data != null && data.DataFile != null)
                {
                    data.DataFile.Close();
                }
            }

            foreach (BGImageProp backgroundProp in processProp.BGImages)
            {
                DataMA data = backgroundProp.DataMA;
                if (data != null && data.DataFile != null)
                {
                    data.DataFile.Close();
                }
            }
        }
        
        /// <summary>
        /// Draws one mark glyph on a transparent bitmap the size of one compound cell. The caller
        /// owns the returned bitmap.
        /// </summary>
        internal static Image DrawMarkShape(MarkShape markShape, Color color)
        {
            Size unitSize = DataPHList.CompoundRect(0, 0).Size;
            Bitmap bitmap = new Bitmap(unitSize.Width, unitSize.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The rectangle is one pixel smaller so that its right and bottom edges fall inside
            // the bitmap.
            Rectangle rt = new Rectangle(0, 0, unitSize.Width - 1, unitSize.Height - 1);
            Pen pen = new Pen(color, 1f);
            switch (markShape)
            {
                case MarkShape.Cross:
                    pen.Width = 2f;
                    graphics.DrawLine(pen, rt.Left, rt.Top, rt.Right, rt.Bottom);
                    graphics.DrawLine(pen, rt.Right, rt.Top, rt.Left, rt.Bottom);
                    break;
                case MarkShape.Circle:
                    graphics.DrawEllipse(pen, rt);
                    break;
                case MarkShape.Square:
                    graphics.DrawRectangle(pen, rt);
                    break;
                case MarkShape.Triangle:
                    // Fills a triangle with its base along the top and its apex at the bottom
                    // centre.
                    Point[] pts = new Point[3];
                    pts[1] = new Point(rt.Left, rt.Top);
                    pts[2] = new Point(rt.Right, rt.Top);
                    pts[0] = new Point(unitSize.Width / 2, rt.Bottom);
                    using (SolidBrush brush = new SolidBrush(color))
                    {
                        graphics.FillPolygon(brush, pts);
                    }
                    break;
                case MarkShape.CrossBox:
                    graphics.DrawRectangle(pen, rt);
                    graphics.DrawLine(pen, rt.Left, rt.Top, rt.Right, rt.Bottom);
                    graphics.DrawLine(pen, rt.Right, rt.Top, rt.Left, rt.Bottom);
                    break;
            }
            pen.Dispose();
            graphics.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Joins element symbols with values. Concentration gives one decimal in brackets, such as
        /// Fe(12.3). Other units give whole numbers appended, with the value omitted when it is
        /// exactly 1, so Fe 2 and O 3 give Fe2O3.
        /// </summary>
        public static string GetCompositionName(PropsList<ElementProp> elements, ElementUnit elementUnit)
        {
            string rst = string.Empty;
            string format = (elementUnit == ElementUnit.Concentration) ? "F1" : "F0";
            for (int i = 0; i < elements.Count; i++)
            {
                if (elementUnit == ElementUnit.Concentration)
                {
                    rst += elements[i].Element.ToString() + "(" + elements[i].Value.ToString(format) + ")";
                }
                else
                {
                    string valueStr = (elements[i].Value == 1) ? String.Empty : elements[i].Value.ToString(format);
                    rst += elements[i].Element.ToString() + valueStr;
                }
            }
            return rst;
        }

        /// <summary>
        /// Works like the two-argument overload, but other units use the general format, so 1.5
        /// stays 1.5. The element symbol is also replaced by a renamed map image's display name.
        /// </summary>
        public static string GetCompositionName(PropsList<ElementProp> elements, ElementUnit elementUnit, PropsList<MAImageProp> maImages)
        {
            string rst = string.Empty;
            string format = (elementUnit == ElementUnit.Concentration) ? "F1" : "G";
            for (int i = 0; i < elements.Count; i++)
            {
                Element element = elements[i].Element;
                string baseElement = element.ToString();
                foreach (MAImageProp mapProp in maImages)
                {
                    if (mapProp.Element == element)
                    {
                        // Uses the display name in brackets only when it differs from the image
                        // name; if several images match the element, the last one wins.
                        if (mapProp.Name != mapProp.DisplayName)
                        {
                            baseElement = "(" + mapProp.DisplayName + ")";
                        }
                    }
                }

                if (elementUnit == ElementUnit.Concentration)
                {
                    rst += baseElement + "(" + elements[i].Value.ToString(format) + ")";
                }
                else
                {
                    string valueStr = (elements[i].Value == 1) ? String.Empty : elements[i].Value.ToString(format);
                    rst += baseElement + valueStr;
                }
            }
            return rst;
        }
    }
}
