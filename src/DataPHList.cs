/*
 * Produces report text and images for a phase analysis data list: per-phase colour, name and area
 * tables; histograms of one element's map values; composited phase maps; and the background images
 * drawn under them. Report callers first ask GetAvailableTypes and MatchesType which report
 * entries apply, then call GetText or the drawing methods. DrawHistogramImage and
 * DrawPhaseMapImage can run on a worker thread. They raise progress events and poll a cancel flag
 * that the Cancel methods set under a lock on this object. The coordinate converters reuse the
 * same plot-bounds helpers as the drawing code, so a screen position maps back onto the rectangle
 * that was actually drawn.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Types;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Service;
using Calvetix.XB.Epma.Props;

using Calvetix.XB.Epma.Properties;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// このライブラリの機能を示します。
    /// </summary>
    public partial class DataPHList : DataList
    {
        /// <summary>
        /// Builds the comma-joined axis element names of one phase map, e.g. "Fe,Ni" for the
        /// two-axis assignment or "Fe,Ni,Cr" for three axes; an index at or past the end of the map
        /// list gives an empty string.
        /// </summary>
        string GetElementList(int phaseIndex, bool twoAxis)
        {
            string ret = string.Empty;
            DataPHListProp prop = DataListProp as DataPHListProp;
            if (phaseIndex < prop.PhaseMapList.Count)
            {
                PhaseMapProp phaseMap = prop.PhaseMapList[phaseIndex] as PhaseMapProp;
                CombinationProp comb = null;
                if (twoAxis)
                {
                    comb = phaseMap.TwoAxisAssigned;
                    ret = comb.Name1 + "," + comb.Name2;
                }
                else
                {
                    comb = phaseMap.ThreeAxisAssigned;
                    ret = comb.Name1 + "," + comb.Name2 + "," + comb.Name3;
                }
            }

            return ret;
        }

        /// <summary>
        /// Draws the intensity unit label so that its right edge sits one pixel left of posX and
        /// its top one pixel below posY. The label is the counts unit unless the data holds
        /// concentrations; in that case the configured quantity unit chooses between the weight and
        /// mass labels.
        /// </summary>
        void DrawUnit(Graphics graphics, int posY, int posX, float fontSize)
        {
            DataPHListProp prop = DataListProp as DataPHListProp;

            using (Font font = new Font(Resources.DrawingFontName, fontSize))
            {
                string unit = Resources.IntensityUnitCounts;

                if (prop.IntensityUnit == ChemCompoundType.Concentration)
                {
                    if (ServiceBase<ConfigService>.Provider.SysEnv.Application.QNUnit == QuantityUnit.WtOrMol)
                    {
                        unit = Resources.IntensityUnitWt;
                    }
                    else
                    {
                        unit = Resources.IntensityUnitMass;
                    }
                }

                SizeF unitSize = graphics.MeasureString(unit, font);
                graphics.DrawString(unit, font, Brushes.Black, new PointF(posX - ((int)(unitSize.Width) + 1), posY + 1));
            }
        }

        /// <summary>
        /// Returns the first MA image's name, or an empty string when there are no MA images.
        /// </summary>
        string GetFirstHistElementName()
        {
            string name = string.Empty;

            DataPHListProp prop = DataListProp as DataPHListProp;
            if (prop.MAImages.Count > 0)
            {
                name = prop.MAImages[0].Name;
            }
            return name;
        }

        /// <summary>
        /// Wraps GetPhaseInfoText for printing by turning the colour row into real colours plus a
        /// mark glyph. Both outputs start empty, so an index past the end of the map list yields
        /// empty arrays.
        /// </summary>
        void GetPhaseInfoTextforReport(int mapNo, out string[,] textArray, out Color[] colorArray)
        {
            colorArray = new Color[0];
            textArray = new string[0, 0];

            DataPHListProp prop = DataListProp as DataPHListProp;

            if (mapNo >= prop.PhaseMapList.Count)
            {
                return;
            }
            PhaseMapProp phaseMap = prop.PhaseMapList[mapNo] as PhaseMapProp;
            GetPhaseInfoText(mapNo, out textArray);
            // Sized by all phases, but only the first (columns - 1) entries are filled, one per
            // phase that has an area; e.g. 3 phases with 2 having areas fills entries 0 and 1 and
            // leaves entry 2 as the default colour.
            colorArray = new Color[phaseMap.PhaseList.Count];
            
            // Replace color by mark string
            for (int i = 0; i < textArray.GetLength(1) - 1; i++)
            {
                // Row 0 holds ARGB integers written by GetPhaseInfoText, so parsing them restores
                // the exact colour before the cell text is replaced.
                colorArray[i] = Color.FromArgb(int.Parse(textArray[0, i + 1]));
                textArray[0, i + 1] = "■";
            }            
        }
        
        /// <summary>
        /// Fills a 3-row table, with rows for colour, name and area percentage, whose column 0
        /// holds the row headers. Each later column is a phase that has at least one area, in list
        /// order. Any index outside the map list gives an empty 0x0 array.
        /// </summary>
        public void GetPhaseInfoText(int mapNo, out string[,] textArray)
        {
            DataPHListProp prop = DataListProp as DataPHListProp;

            if (mapNo < 0 || mapNo >= prop.PhaseMapList.Count)
            {
                textArray = new string[0, 0];
                return;
            }
            PhaseMapProp phaseMap = prop.PhaseMapList[mapNo] as PhaseMapProp;
            // Starts at 1 for the header column; e.g. 4 phases of which 3 have areas gives 4
            // columns.
            int size = 1;
            foreach (PhaseProp phase in phaseMap.PhaseList)
            {
                if (phase.AreaList.Count >= 1)
                {
                    size++;
                }
            }
            textArray = new string[3, size];
            textArray[0, 0] = Resources.PhaseColor;
            textArray[1, 0] = Resources.Name;
            textArray[2, 0] = Resources.PercentageArea;

            int j = 1;
            for (int i = 0; i < phaseMap.PhaseList.Count; i++)
            {
                PhaseProp phase = phaseMap.PhaseList[i] as PhaseProp;
                if (phase.AreaList.Count >= 1)
                {
                    // Stored as the signed ARGB integer text so GetPhaseInfoTextforReport can
                    // parse it back with int.Parse.
                    textArray[0, j] = phase.Color.ToArgb().ToString();
                    textArray[1, j] = phase.Name;
                    // Two decimals, e.g. 12.3456 becomes "12.35".
                    textArray[2, j] = phase.AreaRatio.ToString("F2");
                    j++;
                }
            }
        }

        /// <summary>
        /// 印刷用データを取得します。
        /// </summary>
        /// <param name="type">種類</param>
        /// <param name="textArray">文字列</param>
        /// <param name="formatArray">書式</param>
        /// <returns>取得した場合は true、そうでない場合は false が設定されます。</returns>
        public override bool GetText(ReportDataTypeBase type, out string[,] textArray, out ReportGridCellFormat[,] formatArray)
        {
            // Report types handled by the base class take priority; only when it declines does the
            // phase-specific table get built.
            if(base.GetText(type, out textArray, out formatArray))
            {
                return true;
            }

            ReportDataTypePH specific = type as ReportDataTypePH;
            if (specific != null)
            {
                Color[] colorArray = null;
                GetPhaseInfoTextforReport(specific.PhaseIndex, out textArray, out colorArray);
                // One format per cell, with the same [row, column] shape as the text table.
                formatArray = new ReportGridCellFormat[textArray.GetLength(0), textArray.GetLength(1)];
                // Indexed by row: colour cells centred, names near-aligned, area values
                // far-aligned; header column 0 is always centred.
                StringAlignment[] alignments = new StringAlignment[] { StringAlignment.Center, StringAlignment.Near,  StringAlignment.Far};
                for (int i = 0; i < textArray.GetLength(1); i++)
                {
                    for (int j = 0; j < textArray.GetLength(0); j++)
                    {
                        // Colour cells outside the header column carry the colour of their phase;
                        // column i maps to colour entry i-1 because column 0 is the header.
                        if (j == 0 && i > 0)
                        {
                            // The second argument is true only for the name row (j == 1).
                            formatArray[j, i] = new ReportGridCellFormat((i == 0) ? StringAlignment.Center : alignments[j], (j == 1), false, colorArray[i-1]);
                        }
                        else
                        {
                            formatArray[j, i] = new ReportGridCellFormat((i == 0) ? StringAlignment.Center : alignments[j], (j == 1), false);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 印刷可能なデータ種類リストを取得します。
        /// </summary>
        /// <param name="baseType">データ種類</param>
        /// <returns>印刷可能なデータ種類リスト</returns>
        public override IList<ReportDataTypeBase> GetAvailableTypes(ReportDataTypeBase baseType)
        {
            // Expands the requested type into one concrete entry per phase map (Phases filter) or
            // per MA image (Histogram filter). A null filter, any other filter, or a missing phase
            // property gives an empty list.
            DataPHListProp prop = DataListProp as DataPHListProp;
            List<ReportDataTypeBase> ret = new List<ReportDataTypeBase>();
            if (prop != null)
            {
                ReportDataTypePH cType = baseType as ReportDataTypePH;
                if (cType.Filter != null)
                {
                    if (cType.Filter.Equals(ReportDataTypePH.FilterTypes.Phases))
                    {
                        for (int i = 0; i < prop.PhaseMapList.Count; i++)
                        {
                            ReportDataTypePH type = new ReportDataTypePH();
                            // Each entry starts as a copy of the base type, then gets only the map
                            // name and index (or element name) that tells it apart.
                            baseType.CopyTo(type);
                            type.PhaseName = prop.PhaseMapList[i].Name;
                            type.PhaseIndex = i;
                            ret.Add(type);

                        }
                    }
                    else if (cType.Filter.Equals(ReportDataTypePH.FilterTypes.Histogram))
                    {
                        for (int i = 0; i < prop.MAImages.Count; i++)
                        {
                            ReportDataTypePH type = new ReportDataTypePH();
                            baseType.CopyTo(type);
                            type.FilterElement = prop.MAImages[i].Name;
                            ret.Add(type);

                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定した印刷データ種類を処理できるかどうかを判定します。
        /// </summary>
        /// <param name="type">データ種類</param>
        /// <returns>処理できる場合は true、そうでない場合は falseを返します。</returns>
        public override bool MatchesType(ReportDataTypeBase type)
        {
            // Map images of the phase report type always match; histogram requests must also pass
            // CheckforMatch.
            if (type is ReportDataTypePH)
            {
                if (type.Type == ReportDataType.MapImage)
                {
                    return true;
                }
                if (CheckforMatch(type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts only histogram requests. With the Histogram filter, an empty element name is
        /// defaulted to the first MA image's name, which changes the passed type, and succeeds. A
        /// named element succeeds only if an MA image has exactly that name. Any non-null other
        /// filter succeeds, and a null filter fails.
        /// </summary>
        bool CheckforMatch(ReportDataTypeBase type)
        {
            ReportDataTypePH rType = type as ReportDataTypePH;
            DataPHListProp prop = DataListProp as DataPHListProp;
            if (type.Type == ReportDataType.Histogram)
            {
                if (rType.Filter == null)
                {
                    return false;
                }
                if (rType.Filter.Equals(ReportDataTypePH.FilterTypes.Histogram))
                {
                    if (string.IsNullOrEmpty(rType.FilterElement))
                    {
                        if (prop.MAImages.Count > 0)
                        {
                            rType.FilterElement = prop.MAImages[0].Name;
                            return true;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < prop.MAImages.Count; i++)
                        {
                            if (rType.FilterElement == prop.MAImages[i].Name)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 指定した印刷データ種類を初期化します。
        /// </summary>
        /// <param name="baseType">データ種類</param>
        /// <returns>初期化された印刷データ種類</returns>
        public override ReportDataTypeBase InitializeReportDataType(ReportDataTypeBase baseType)
        {
            // Points a new phase report entry at the currently selected map; a non-phase type
            // comes back as null and an unselected map leaves the entry unchanged.
            ReportDataTypePH type = baseType as ReportDataTypePH;
            if (type != null)
            {
                DataPHListProp prop = DataListProp as DataPHListProp;
                if (prop.SelectedMap != null)
                {
                    type.PhaseName = prop.SelectedMap.Name;
                    type.PhaseIndex = prop.SelectedMapNo;
                }
            }
            return type;
        }

        /// <summary>
        /// このライブラリのデータをクリアします。
        /// </summary>
        public override void ClearData()
        {
            // Base data is cleared before Close runs.
            base.ClearData();

            Close();
        }

        // ヒストグラムを作成する進むバーのイベント
        public event EventHandler<ReportProgressEventArgs> HistogramReportProgress;

        // ヒストグラムIメージを作成する
        public bool DrawHistogramImage(string name, Bitmap histogramImage, bool showElement)
        {
            // Clears any cancel request left over from an earlier run; CancelHistogramImage may
            // set it again while the loop below runs.
            lock (this)
            {
                _histogramCancel = false;
            }
            SolidBrush outsideBG = new SolidBrush(_dispSettingsProp.OutsideBGColor);
            DataPHListProp prop = DataListProp as DataPHListProp;

            MAImageProp ma = prop.GetMAImageProp(name);
            // With no MA image or no data for the name, the whole bitmap is filled with the
            // outside background and false tells the caller nothing was plotted.
            if (ma == null || ma.DataMA == null)
            {
                using (Graphics graph = Graphics.FromImage(histogramImage))
                {
                    graph.FillRectangle(outsideBG, 0, 0, histogramImage.Width, histogramImage.Height);
                }

                outsideBG.Dispose();
                return false;
            }

            bool isConc = prop.HasConcentration;
            double min;
            double max;
            GetHistogramViewBounds(name, out min, out max);

            // プロット領域画像作成
            Size plotRegionImageSize = new Size();
            // The plot is never wider than the data range in whole units, so a range of 120 on a
            // 500-pixel image gives 120 columns, which are stretched to the plot rectangle later.
            // It has at least 2 columns, so a range of one unit or less still has a column step.
            plotRegionImageSize.Width = Math.Max(2, Math.Min(histogramImage.Width, (int)Math.Ceiling(max - min)));
            // The plot keeps the full target height, so only columns are reduced; it is stretched
            // to the plot rectangle afterwards.
            plotRegionImageSize.Height = histogramImage.Height;
            Bitmap plotRegionImage = new Bitmap(plotRegionImageSize.Width, plotRegionImageSize.Height, PixelFormat.Format32bppArgb);


            // Width of one plot column in data units, e.g. min 0, max 1000, width 500 gives
            // 1000/499 ≈ 2.004. Width comes from histogramImage and max-min.
            float interval = (float)((max - min) / (plotRegionImageSize.Width - 1));
            // Bins are counted with the rounded-up step so each bin spans a whole number of data
            // units; with interval 2.004 the step is 3, and only the first third of the
            // distribution array receives counts. The step is at least 1, also when min equals max.
            int intervalCeiling = Math.Max(1, (int)Math.Ceiling(interval));

            // One bin per plot column, though with a rounded-up step not all bins are reached.
            int[] distribution = new int[plotRegionImageSize.Width];

            for (int i = 0; i < ma.DataSize.Height; i++)
            {
                for (int j = 0; j < ma.DataSize.Width; j++)
                {
                    // Reads concentration values when the data has them, otherwise the raw
                    // intensity, so bins and bounds use the same quantity.
                    float value = ma.GetDataAt(j, i, isConc);
                    if (min <= value && value <= max)
                    {
                        // With min 0, intervalCeiling 3 and value 1000, index is 333, inside a
                        // 500-bin array; values outside [min, max] are not counted.
                        int index = (int)((value - min) / intervalCeiling);
                        distribution[index]++;
                    }
                }
                // The cancel flag is checked once per data row; on cancel the loop stops and the
                // partly counted histogram is still drawn and true returned.
                lock (this)
                {
                    if (_histogramCancel)
                    {
                        break;
                    }
                }

                if (HistogramReportProgress != null)
                {
                    // Percent of rows done, e.g. row index 49 of 200 rows reports 25.
                    int p = (int)(((double)(i + 1) / (double)ma.DataSize.Height) * 100.0);
                    HistogramReportProgress(this, new ReportProgressEventArgs(p));
                }
            }

            int maxCount = 0;
            foreach (int c in distribution)
            {
                maxCount = Math.Max(c, maxCount);
            }
            // Adds 10% headroom so the tallest bar stops short of the top edge. If every bin is
            // empty, maxCount is 1, so every bar has height 0.
            maxCount = Math.Max(1, (int)(maxCount * 1.1));
            Pen pen = new Pen(_dispSettingsProp.ForeColor);
            using (Graphics graph = Graphics.FromImage(plotRegionImage))
            {
                // Fills the column image with a transparent brush, so bars are the only opaque
                // pixels when the image is laid over the inside background.
                graph.FillRectangle(Brushes.Transparent, 0, 0, plotRegionImageSize.Width, plotRegionImageSize.Height);
                for (int i = 0; i < distribution.Length; i++)
                {
                    // Maps the plot column back to its bin through the data value, e.g. with
                    // interval 2.004 and step 3, column 3 reads bin (int)(6.012/3) = 2, so
                    // neighbouring columns can share a bin.
                    int count = distribution[(int)(i * interval / intervalCeiling)];
                    // Scales the count to the image height with rounding, e.g. height 200, count
                    // 50, maxCount 110 gives (int)(199*0.4545+0.5) = 90.
                    int h = (int)((plotRegionImageSize.Height - 1) * (double)(count / (double)maxCount) + 0.5);
                    // Each bar runs from the bottom edge up h+1 pixels, so even an empty bin
                    // leaves a one-pixel baseline.
                    graph.DrawLine(pen, i, plotRegionImageSize.Height, i, plotRegionImageSize.Height - h - 1);
                }
            }

            SolidBrush insideBG = new SolidBrush(_dispSettingsProp.InsideBGColor);
            Pen gridPen = new Pen(_dispSettingsProp.GridColor);
            SolidBrush foreBrush = new SolidBrush(_dispSettingsProp.ForeColor);

            using (Graphics graph = Graphics.FromImage(histogramImage))
            {
                using (Font font =MakeDrawingFont())
                {
                    // The plot rectangle is computed before anything is painted, because margins
                    // depend on the font height and on whether the element name is shown.
                    Rectangle rect = GetHistogramPlotBounds(histogramImage, graph, font, showElement);

                    graph.FillRectangle(outsideBG, 0, 0, histogramImage.Width, histogramImage.Height);
                    graph.FillRectangle(insideBG, rect);
                    // The frame sits one pixel outside the plot rectangle so it does not cover the
                    // first or last column.
                    graph.DrawRectangle(pen, rect.Left - 1, rect.Top - 1, rect.Width + 1, rect.Height + 1);

                    // Divides the axis into 50 steps, giving 51 ticks from the left edge to the
                    // right edge.
                    float wStep = (rect.Width - 1) / 50F;
                    bool drawGrid = _dispSettingsProp.Grid;
                    gridPen.DashStyle = DashStyle.Dot;
                    for (int i = 0; i < 51; i++)
                    {
                        int x = (int)(rect.Left + i * wStep);
                        int y = rect.Bottom + 1;
                        // Every tenth tick is a 5-pixel major tick and the rest are 3 pixels;
                        // dotted grid lines appear only at the four inner major ticks, since the
                        // frame already marks both ends.
                        if (i % 10 == 0)
                        {
                            graph.DrawLine(pen, x, y, x, y + 5);
                            if (drawGrid)
                            {
                                if (i != 0 && i != 50)
                                {
                                    graph.DrawLine(gridPen, x, rect.Top, x, rect.Bottom);
                                }
                            }
                        }
                        else
                        {
                            graph.DrawLine(pen, x, y, x, y + 3);
                        }
                    }

                    graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                    // The axis labels round outward, min down and max up, and max is right-aligned
                    // to the plot edge so it stays inside the image.
                    string minText = string.Format("{0:F0}", Math.Floor(min));
                    SizeF minSize = graph.MeasureString(minText, font);
                    graph.DrawString(minText, font, foreBrush, rect.Left, rect.Bottom + 6);

                    string maxText = string.Format("{0:F0}", Math.Ceiling(max));
                    SizeF maxSize = graph.MeasureString(maxText, font);
                    graph.DrawString(maxText, font, foreBrush, rect.Right - maxSize.Width, rect.Bottom + 6);

                    if (showElement)
                    {
                        Brush brush = foreBrush;
                        PhaseMapProp map = prop.SelectedMap;
                        if (map != null)
                        {
                            // The element name turns red when the selected phase map uses that
                            // element on either its two-axis or three-axis assignment.
                            if (map.TwoAxisAssigned.Elements.Contains(ma.DisplayName) || map.ThreeAxisAssigned.Elements.Contains(ma.DisplayName))
                            {
                                brush = Brushes.Red;
                            }
                        }
                        graph.DrawString(ma.DisplayName, font, brush, rect.Right + 2, 0);
                    }

                    // Nearest-neighbour scaling with half-pixel offset keeps each column a sharp
                    // block when the narrow column image is stretched to the plot rectangle.
                    graph.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graph.PixelOffsetMode = PixelOffsetMode.Half;
                    graph.DrawImage(plotRegionImage, rect);

                    // Compound marks are drawn only when identification display is on, the data
                    // holds concentrations, and there is at least one identification.
                    if (_dispSettingsProp.Identify && prop.HasConcentration && prop.IdentificationList.Count > 0)
                    {
                        DrawHistogramCompounds(graph, rect, true, ma.Element, max, min);
                    }
                }
            }

            pen.Dispose();
            outsideBG.Dispose();
            insideBG.Dispose();
            gridPen.Dispose();
            foreBrush.Dispose();

            plotRegionImage.Dispose();
            
            return true;
        }

        // ヒストグラム作成をキャンセルする
        public void CancelHistogramImage()
        {
            // The lock pairs with the checks in DrawHistogramImage, which look at the flag once
            // per data row, so cancellation takes effect at the end of the current row.
            lock (this)
            {
                _histogramCancel = true;
            }
        }

        /// <summary>
        /// 指定したx座標を中心とするヒストグラムグラフ上の- ヒストグラムグラフのX 軸上に表示されるデータ値を取得します。
        /// </summary>
        /// <param name="imageX">Ｘ座標</param>
        /// <param name="name">定性要素</param>
        /// <param name="histogramImage">ヒストグラムグラフ</param>
        /// <returns>グラフのX 軸上に表示されるデータ値</returns>
        public float PointToHistogram(int imageX, string name, Bitmap histogramImage)
        {
            // Inverse of PointToHistogramScreen: maps a pixel x linearly onto [min, max] across
            // the plot width. E.g. left 10, width 441, range 0 to 1000 and x 230 gives
            // 220*1000/440 = 500. Returns -1 when the element has no data.
            DataPHListProp prop = DataListProp as DataPHListProp;
            MAImageProp ma = prop.GetMAImageProp(name);
            if (ma == null || ma.DataMA == null)
            {
                return -1F;
            }

            double min;
            double max;
            GetHistogramViewBounds(name, out min, out max);
            // This overload always lays out with the element-name margin, so it matches histograms
            // drawn with showElement true.
            Rectangle rect = GetHistogramPlotBounds(histogramImage);

            return (float)((imageX - rect.Left) * (max - min) / (rect.Width - 1) + min);
        }

        /// <summary>
        /// 指定したX データ値座標を中心とするヒストグラムグラフ上の- ヒストグラムグラフのX 軸上に表示されるデータ値を取得します。
        /// </summary>
        /// <param name="dataX">X データ値</param>
        /// <param name="name">定性要素</param>
        /// <param name="histogramImage">ヒストグラムグラフ</param>
        /// <returns>グラフのX 軸上に表示されるデータ値</returns>
        public int PointToHistogramScreen(float dataX, string name, Bitmap histogramImage)
        {
            // Maps a data value onto a pixel x, truncating toward zero; e.g. 500 in range 0 to
            // 1000 with left 10 and width 441 gives 500/1000*440+10 = 230. Returns -1 when the
            // element has no data.
            DataPHListProp prop = DataListProp as DataPHListProp;
            MAImageProp ma = prop.GetMAImageProp(name);
            if (ma == null || ma.DataMA == null)
            {
                return -1;
            }

            double min;
            double max;
            GetHistogramViewBounds(name, out min, out max);
            Rectangle rect = GetHistogramPlotBounds(histogramImage);

            return (int)((dataX - min) / (max - min) * (rect.Width - 1) + rect.Left);
        }

        // ヒストグラムの最大数値、最小数値を取得する
        public void GetHistogramViewBounds(string element, out double min, out double max)
        {
            // The bounds come from the element's stored histogram scale, so drawing and the
            // coordinate converters always share the same range.
            DataPHListProp prop = DataListProp as DataPHListProp;
            HistogramScale scale = prop.GetHistogramScale(element);
            min = scale.MinIntensity;
            max = scale.MaxIntensity;
        }

        /// <summary>
        /// ヒストグラムが描かれる矩形を取得します。
        /// </summary>
        /// <param name="image">ヒストグラム画像</param>
        public Rectangle GetHistogramPlotBounds(Bitmap image)
        {
            // Creates a temporary Graphics on the image only to measure the font, and always
            // reserves the element-name margin.
            using (Graphics graphics = Graphics.FromImage(image))
            {
                using (Font font =MakeDrawingFont())
                {
                    return GetHistogramPlotBounds(image, graphics, font, true);
                }
            }
        }
        /// <summary>
        /// Leaves a fixed 10-pixel margin left and top and a right margin of 10, or 50 to make room
        /// for the element name. The bottom margin is one digit's height plus 7 for ticks and
        /// labels. E.g. a 500x300 image with a digit 13.6 high and the name shown gives left 10,
        /// top 10, right 450, bottom 279.
        /// </summary>
        Rectangle GetHistogramPlotBounds(Bitmap image, Graphics g, Font f, bool showElement)
        {
            int right = 10;
            if (showElement)
            {
                right = 50;
            }

            SizeF numSize = g.MeasureString("9", f);
            int bottom = (int)Math.Ceiling(numSize.Height);
            return Rectangle.FromLTRB(10, 10, image.Width - right, image.Height - bottom - 7);
        }

        /// <summary>
        /// The max/min arguments come in that order, the reverse of the usual (min, max). When they
        /// are equal the range has no positions, and no mark is drawn.
        /// </summary>
        void DrawHistogramCompounds(Graphics g, Rectangle rect, bool hor, Element element, double max, double min)
        {
            double delta = (max - min);
            if (delta == 0)
            {
                return;
            }

            // Compounds with no concentration for this element are skipped; each mark image is
            // created and disposed per compound.
            foreach (IdentificationProp ip in (DataListProp as DataPHListProp).IdentificationList)
            {
                if (ip.ConcList.Count == 0 || !ip.ConcList.ContainsKey(element))
                {
                    continue;
                }

                double value = ip.ConcList[element];

                Image img = DataMAUtility.DrawMarkShape(ip.MarkShape, ip.MarkColor);
                // Only the size of this rectangle is kept; its position is overwritten below.
                Rectangle pt = CompoundRect(0, 0);

                if (hor)
                {
                    // Places the mark's top-left corner in proportion along the axis, e.g. width
                    // 440, range 0 to 1000 and value 250 gives X = rect.X + 110, at mid-height.
                    pt.X = rect.X + (int)((rect.Width / delta) * (value - min));
                    pt.Y = rect.Y + rect.Height / 2;
                }
                else // ver
                {
                    pt.X = rect.X + rect.Width / 2;
                    // In the vertical layout, larger values lie further down from the top of the
                    // rectangle.
                    pt.Y = rect.Y + (int)((rect.Height / delta) * (value - min));
                }
                g.DrawImage(img, pt);
                img.Dispose();
            }
        }

        // 相イメージリストを作成する進むバーのイベント
        public event EventHandler<ReportProgressEventArgs> PhaseMapReportProgress;

        /// <summary>
        /// 指定した相マップ画像をすべて描画して、結果を表示します。
        /// </summary>
        /// <param name="mapNo">相子マップ番号</param>
        /// <param name="mapImage">相マップ画像</param>
        public Rectangle DrawPhaseMapImage(int mapNo, Bitmap mapImage)
        {
            // Clears any earlier cancel request before compositing; CancelPhaseMapImage may set it
            // during the loop.
            lock (this)
            {
                _phaseMapCancel = false;
            }

            Rectangle maPos = new Rectangle();
            DataPHListProp prop = DataListProp as DataPHListProp;
            // Unlike GetPhaseInfoText, there is no range check, so mapNo must be a valid index.
            PhaseMapProp map = prop.PhaseMapList[mapNo];

            // The composite has the phase map's native pixel size and is scaled to the target only
            // once, after all layers are merged.
            Size size = new Size(prop.PhaseMapWidth, prop.PhaseMapHeight);

            // 相イメージリストを作成する
            Bitmap compositeImage = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics graph = Graphics.FromImage(compositeImage))
            {
                graph.FillRectangle(Brushes.Transparent, 0, 0, size.Width, size.Height);
                for (int i = 0; i < map.PhaseList.Count; i++)
                {
                    PhaseProp phase = map.PhaseList[i];
                    if (phase.PhaseImage != null)
                    {
                        // Each phase image is drawn while its own object is locked, so code that
                        // also locks that image cannot use it during the copy.
                        lock (phase.PhaseImage)
                        {
                            graph.DrawImage(phase.PhaseImage, 0, 0);
                        }
                    }

                    lock (this)
                    {
                        // On cancel the loop stops but the layers merged so far are still drawn
                        // onto the target.
                        if (_phaseMapCancel)
                        {
                            break;
                        }
                    }

                    if (PhaseMapReportProgress != null)
                    {
                        // Reports the upper half of the progress range, 50 to 100, e.g. the first
                        // of 4 phases reports 62.
                        int p = (int)(((double)(i+1) / (double)map.PhaseList.Count) * 50.0 + 50.0);
                        PhaseMapReportProgress(this, new ReportProgressEventArgs(p));
                    }
                }
            }


            using (Graphics graph = Graphics.FromImage(mapImage))
            {
                // The target bitmap is not cleared first; pixels outside the returned rectangle
                // keep whatever was there.
                maPos = GetPhaseMapPlotBounds(prop.PhaseMapWidth, prop.PhaseMapHeight, mapImage);

                graph.InterpolationMode = InterpolationMode.NearestNeighbor;
                graph.PixelOffsetMode = PixelOffsetMode.Half;
                graph.DrawImage(compositeImage, maPos);
            }
            compositeImage.Dispose();

            return maPos;
        }

        // 相マッピングイメージの作成をキャンセルする
        public void CancelPhaseMapImage()
        {
            lock (this)
            {
                _phaseMapCancel = true;
            }
        }
        
        /// <summary>
        /// Resolves the map's background image name and draws it; mapNo must be a valid index.
        /// </summary>
        public void DrawPhaseMapBGImage(int mapNo, Bitmap bgImage)
        {
            PhaseMapProp map = (DataListProp as DataPHListProp).PhaseMapList[mapNo];
            DrawPhaseMapBGImage(map.BGImageName, bgImage);
        }

        /// <summary>
        /// Draws a background chosen by name, from three sources: a plain image file, an analyzer
        /// data file, or an MA image. An empty name just fills the outside background. Whenever the
        /// needed image or data is missing, the method returns early and leaves the bitmap
        /// untouched.
        /// </summary>
        void DrawPhaseMapBGImage(string bgImageName, Bitmap bgImage)
        {
            if (string.IsNullOrEmpty(bgImageName))
            {
                using (Graphics graph = Graphics.FromImage(bgImage))
                {
                    graph.FillRectangle(_outsideBGBrush, 0, 0, bgImage.Width, bgImage.Height);
                }
                return;
            }

            DataPHListProp prop = DataListProp as DataPHListProp;

            Image img = null;
            DataMA dataMA = null;
            BGImageProp bg = prop.GetBGImageProp(bgImageName);
            // A background entry that is not an analyzer file is drawn as an ordinary picture
            // scaled into the fitted rectangle.
            if (bg != null && !DataFile.IsAnalyezerFile(bg.Path))
            {
                img = prop.GetBGImage(bg);
                if (img == null)
                {
                    return;
                }

                Rectangle rect = GetPhaseMapPlotBounds(img.Width, img.Height, bgImage);
                using (Graphics graph = Graphics.FromImage(bgImage))
                {
                    graph.FillRectangle(_outsideBGBrush, 0, 0, bgImage.Width, bgImage.Height);
                    graph.DrawImage(img, rect);
                }
            }
            else if (bg != null)
            {
                dataMA = prop.GetBGImageData(bg);
                if (dataMA == null)
                {
                    return;
                }

                // Analyzer-file backgrounds are rendered from data at exactly the fitted rectangle
                // size, without concentration values.
                Rectangle rect = GetPhaseMapPlotBounds(bg.DataSize.Width, bg.DataSize.Height, bgImage);
				// A null stream means nothing is drawn, and the bitmap keeps its previous
				// contents.
				MemoryStream ms = dataMA.MakePhaseMapBgImage(rect.Size, false);
				if (ms != null)
				{
					img = Image.FromStream(ms);

					using (Graphics graph = Graphics.FromImage(bgImage))
					{
						graph.FillRectangle(_outsideBGBrush, 0, 0, bgImage.Width, bgImage.Height);
						graph.DrawImage(img, rect);
					}
					img.Dispose();
					ms.Dispose();
				}
			}
            else
            {
                // A name that is not a background entry is looked up as an MA image.
                MAImageProp ma = prop.GetMAImageProp(bgImageName);
                if (ma == null)
                {
                    return;
                }
                dataMA = prop.GetMAImageData(ma);
                if (dataMA == null)
                {
                    return;
                }


                Rectangle rect = GetPhaseMapPlotBounds(ma.DataSize.Width, ma.DataSize.Height, bgImage);
				// MA backgrounds use concentration values whenever the data list has them.
				MemoryStream ms = dataMA.MakePhaseMapBgImage(rect.Size, prop.HasConcentration);
				if (ms != null)
				{
					img = Image.FromStream(ms);

					using (Graphics graph = Graphics.FromImage(bgImage))
					{
						graph.FillRectangle(_outsideBGBrush, 0, 0, bgImage.Width, bgImage.Height);
						graph.DrawImage(img, rect);
					}
					img.Dispose();
					ms.Dispose();
				}
			}
        }

        /// <summary>
        /// ライン分析の背景画像をビットマップに書き込みます。
        /// </summary>
        /// <param name="bgImage">背景イメージ</param>
        public void DrawPhaseMapBGImagePL(Bitmap bgImage)
        {
            // When the line map's background name equals a phase map's name, that phase map is
            // composited as the background, drawn after the bitmap is cleared. Otherwise the name
            // goes through the usual background lookup.
            DataPHListProp prop = DataListProp as DataPHListProp;
            string bgImageName = prop.LineMap.BGImageName;
            foreach (PhaseMapProp pm in prop.PhaseMapList)
            {
                if (pm.Name == bgImageName)
                {
                    using (Graphics graph = Graphics.FromImage(bgImage))
                    {
                        graph.FillRectangle(_outsideBGBrush, 0, 0, bgImage.Width, bgImage.Height);
                    }
                    // DrawPhaseMapImage does not clear outside its plot rectangle, hence the fill
                    // just before it.
                    DrawPhaseMapImage(prop.PhaseMapList.IndexOf(pm), bgImage);
                    return;
                }
            }            
            DrawPhaseMapBGImage(bgImageName, bgImage);
        }

        /// <summary>
        /// Converts the point specifed to screen coordinate to the corrsponding
        /// point inside of phase map. If the screen point specified is outside of
        /// phase map otherwise Point,empty is returned.
        /// </summary>
        /// <param name="p">Point to be converted.</param>
        /// <param name="image">Image the phase map is drawn on.</param>
        /// <returns>The corrsponding point inside of phase map.</returns>
        public Point PointToPhaseMap(Point p, Bitmap image)
        {
            // Maps a screen point into phase-map pixels with integer division; e.g. map width 256,
            // plot left 20 and width 512, x 120 gives 100*256/512 = 50. Rectangle.Contains
            // excludes the right and bottom edges, so results stay below the map size.
            DataPHListProp prop = DataListProp as DataPHListProp;
            Rectangle rect = GetPhaseMapPlotBounds(prop.PhaseMapWidth, prop.PhaseMapHeight, image);
            if (!rect.Contains(p))
            {
                return Point.Empty;
            }
            Point ip = new Point(p.X - rect.Left, p.Y - rect.Top);
            ip.X = ip.X * prop.PhaseMapWidth / rect.Width;
            ip.Y = ip.Y * prop.PhaseMapHeight / rect.Height;

            return ip;
        }

        /// <summary>
        /// Converts the point specifed to screen coordinate to the corrsponding
        /// point inside of phase map. If the screen point specified is outside of
        /// phase map otherwise Point,empty is returned.
        /// </summary>
        /// <param name="p">Point to be converted.</param>
        /// <param name="image">Image the phase map is drawn on.</param>
        /// <returns>The corrsponding point inside of phase map.</returns>
        public Point PointToPhaseMapDisplay(Point p, Bitmap image)
        {
            // Same conversion as PointToPhaseMap, but fitted and scaled to the MA image size
            // instead of the phase map size.
            DataPHListProp prop = DataListProp as DataPHListProp;
            Rectangle rect = GetPhaseMapPlotBounds(prop.MAImageWidth, prop.MAImageHeight, image);
            if (!rect.Contains(p))
            {
                return Point.Empty;
            }
            Point ip = new Point(p.X - rect.Left, p.Y - rect.Top);
            ip.X = ip.X * prop.MAImageWidth / rect.Width;
            ip.Y = ip.Y * prop.MAImageHeight / rect.Height;

            return ip;
        }        
    }
}
