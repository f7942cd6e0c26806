/*
 * Builds a two-axis scatter image from the two element images assigned to a phase map, along with
 * horizontal and vertical histograms of the same values. DrawTwoAxisImages scans every data pixel
 * and keeps those inside the view bounds, and inside the analysis area when that mode is set. It
 * maps each kept pixel to a cell of a small temporary bitmap, where the cell is either painted or
 * counted, and also bins the pixel for the histograms. The temporary bitmaps are then scaled into
 * the caller's images with ticks, labels and optional compound marks. With export data, the method
 * returns the raw count grid instead of drawing. DrawTwoAxisImagesPL does the same for pixels on
 * partial analysis lines, and both methods share _twoAxisCancel, which is reset at the start, set
 * by CancelTwoAxisImages and checked under lock(this) after each scanned row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Props;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// 定性分析用データリストクラスです。
    /// </summary>
    public partial class DataPHList : DataList
    {
        #region メソッド
        
        #region 2軸分布図画像の生成
        
        /// <summary>
        /// Cancels the two-axis plot being drawn; the draw stops after the current row.
        /// </summary>
        public void CancelTwoAxisImages()
        {
            // The flag is read by the drawing loop after each row, possibly on another thread, so
            // every read and write of it goes through the same lock on this instance.
            lock (this)
            {
                _twoAxisCancel = true;
            }
        }

        /// <summary>
        /// 指定した元素マップの第一軸と第二軸の元素データから、2軸分布図の画像を作成します。
        /// </summary>
        /// <param name="mapNo">元素マップのインデックス</param>
        /// <param name="scImage">プロット領域以外の背景画像</param>
        /// <param name="hhImage">水平ヒストグラム画像</param>
        /// <param name="vhImage">垂直ヒストグラム画像</param>
        /// <param name="export">出力書き出し用データ</param>
        public bool DrawTwoAxisImages(int mapNo, Bitmap scImage, Bitmap hhImage, Bitmap vhImage, ExportData export)
        {
            // Clears any earlier cancel so that a request made before this call does not stop the
            // new draw.
            lock (this)
            {
                _twoAxisCancel = false;
            }
            bool exporting = export != null;
            // Export always uses the Plot style, because only that style fills the per-cell count
            // grid that is handed back in export.Plots.
            PHPlotStyle plotStyle = (exporting ? PHPlotStyle.Plot : _dispSettingsProp.PlotStyle);
            var dataPHProp = this.DataListProp as DataPHListProp;
            var map = dataPHProp.PhaseMapList[mapNo];
            MAImageProp image1;
            MAImageProp image2;
            // When the images for the assigned axes cannot be obtained, all three target images
            // are filled with the outside background and the method returns false without
            // scanning.
            if (dataPHProp.GetTwoAxisImages(map.TwoAxisAssigned, out image1, out image2) == false)
            {
                using (Graphics gr = Graphics.FromImage(scImage))
                using (Graphics he = Graphics.FromImage(hhImage))
                using (Graphics ve = Graphics.FromImage(vhImage))
                {
                    gr.FillRectangle(_outsideBGBrush, 0, 0, scImage.Width, scImage.Height);
                    he.FillRectangle(_outsideBGBrush, 0, 0, hhImage.Width, hhImage.Height);
                    ve.FillRectangle(_outsideBGBrush, 0, 0, vhImage.Width, vhImage.Height);
                    return false;
                }
            }

            // The path is used only below, as a mask for the PartialArea analyze mode.
            System.Drawing.Drawing2D.GraphicsPath path = GetAnalyzingArea(dataPHProp, map);
            RectangleF bounds = GetTwoAxisViewBounds(map);
            // Passed to GetDataAt for every pixel, and it also decides below whether the output
            // size follows StepC or whole data units.
            bool hasConc = dataPHProp.HasConcentration;

            // データ出力時のサイズを決定する。
            Size outSize = new Size();
            if (plotStyle == PHPlotStyle.Plot)
            {
                // In Plot style the grid is at most 200 by 200 cells, one cell per StepC-scaled
                // unit, rounded. Example: StepC 0.5 and a bounds width of 300 give 150.5, which
                // becomes 150 columns.
                outSize.Width = Math.Min(200, (int)(image1.StepC * bounds.Width + 0.5));
                outSize.Height = Math.Min(200, (int)(image2.StepC * bounds.Height + 0.5));
            }
            else
            {
                if (hasConc)
                {
                    // With concentrations, the size follows StepC as in Plot style, but it is
                    // capped by the scatter image size instead of 200.
                    outSize.Width = Math.Min(scImage.Width, (int)(image1.StepC * bounds.Width + 0.5));
                    outSize.Height = Math.Min(scImage.Height, (int)(image2.StepC * bounds.Height + 0.5));
                }
                else
                {
                    // Without concentrations, each whole data unit gets one cell, rounded up and
                    // capped by the scatter image. Example: a width of 99.2 gives 100 columns.
                    outSize.Width = Math.Min(scImage.Width, (int)Math.Ceiling(bounds.Width));
                    outSize.Height = Math.Min(scImage.Height, (int)Math.Ceiling(bounds.Height));
                }
            }
            // At least 2 cells each way, so a range of one unit or less still has a cell step.
            outSize.Width = Math.Max(2, outSize.Width);
            outSize.Height = Math.Max(2, outSize.Height);

            // The scatter is drawn at output resolution first and scaled into the plot area later.
            // The histogram temporaries share its column count or row count, so one bar matches
            // one scatter column or row.
            Bitmap scTemp = new Bitmap(outSize.Width, outSize.Height, PixelFormat.Format32bppArgb);
            Bitmap heTemp = new Bitmap(outSize.Width, hhImage.Height, PixelFormat.Format32bppArgb);
            Bitmap veTemp = new Bitmap(vhImage.Width, outSize.Height, PixelFormat.Format32bppArgb);

            Rectangle scBounds = new Rectangle(0, 0, outSize.Width, outSize.Height);
            // Histogram bins, one per output column for the first axis and one per output row for
            // the second. The bin index below never exceeds the cell index, so these lengths are
            // enough.
            int[] hPlots = new int[scBounds.Width];
            int[] vPlots = new int[scBounds.Height];

            // Data units per output pixel. The divisor is Width - 1 so that a value at the far
            // edge maps to the last column. Example: bounds width 1000 and 200 columns give about
            // 5.03, and a value of 995 lands in column 197. A range of no width is taken as one
            // unit, so its values all land in the first column.
            double cr1 = (0 < bounds.Width ? bounds.Width : 1) / (scBounds.Width - 1);
            // Same divisor rule as cr1, for the second axis and output rows.
            double cr2 = (0 < bounds.Height ? bounds.Height : 1) / (scBounds.Height - 1);
            // Histogram bin width in whole data steps, rounded up so one bin never spans less than
            // one output pixel. The bin index is computed in the scan below, and the bins are
            // spread back over columns when the histograms are drawn.
            int binWidth1 = (int)Math.Ceiling(image1.StepC * cr1);
            // Example: StepC 1 and cr1 of about 5.03 give a bin width of 6 steps.
            int binWidth2 = (int)Math.Ceiling(image2.StepC * cr2);

            using (Graphics temp = Graphics.FromImage(scTemp))
            {
                temp.FillRectangle(Brushes.Transparent, scBounds);
            }
            // Per-cell hit counts in row-major order, index = width * row + column. They are
            // filled only in Plot style.
            int[] plots = new int[scBounds.Width * scBounds.Height];
            // Stays locked through the whole scan and the color pass, because SetPixel writes
            // straight into these bits. It is unlocked before any Graphics draws scTemp.
            BitmapData scData = scTemp.LockBits(scBounds, ImageLockMode.ReadWrite, scTemp.PixelFormat);
            // A mask the size of the phase map: the analysis path is filled white, and
            // PixelIsVisible reads it through the locked bits for each pixel.
            Bitmap inPath = new Bitmap(dataPHProp.PhaseMapWidth, dataPHProp.PhaseMapHeight, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(inPath))
            {
                g.FillPath(Brushes.White, path);
            }
            BitmapData inData = inPath.LockBits(new Rectangle(new Point(0, 0), inPath.Size), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // Both images are read at the same (x, y). The loop extent comes from the first image
            // only.
            for (int y = 0; y < image1.DataSize.Height; y++)
            {
                for (int x = 0; x < image1.DataSize.Width; x++)
                {
                    // In PartialArea mode, pixels outside the analysis path are skipped before any
                    // value is read.
                    if (map.AnalyzeMode == AnalyzeMode.PartialArea && !(PixelIsVisible(inData, x, y)))
                        continue;

                    float value1 = image1.GetDataAt(x, y, hasConc);
                    float value2 = image2.GetDataAt(x, y, hasConc);
                    // Bounds are inclusive on all four sides. A pixel with either value outside
                    // them is dropped from both the scatter and the histograms.
                    if (bounds.Left <= value1 && value1 <= bounds.Right && bounds.Top <= value2 && value2 <= bounds.Bottom)
                    {
                        int ix;
                        int iy;

                        // Truncation, which is safe here because the value is at least
                        // bounds.Left. A value equal to bounds.Right lands in the last column
                        // because of the Width - 1 divisor.
                        ix = (int)((value1 - bounds.Left) / cr1);
                        iy = (int)((value2 - bounds.Top) / cr2);
                        if (plotStyle != PHPlotStyle.Plot)
                        {
                            // Any style other than Plot and Phase paints every hit cell in the
                            // foreground color. Several pixels in one cell still make one painted
                            // pixel.
                            if (plotStyle != PHPlotStyle.Phase)
                            {
                                SetPixel(scData, ix, iy, _forePen.Color);
                            }
                            else
                            {
                                var c = _forePen.Color;
                                // Phases are searched from the last to the first. The first phase
                                // whose image is opaque at this data pixel gives the color, and
                                // the foreground color stays when none is. Later pixels in the
                                // same cell overwrite earlier ones.
                                for (int i = map.PhaseList.Count - 1; -1 < i; i--)
                                {
                                    PhaseProp ph = map.PhaseList[i];
                                    if (ph.PhaseImage != null)
                                    {
                                        // Each phase image is locked while it is read, since the
                                        // same Bitmap can be used elsewhere.
                                        lock (ph.PhaseImage)
                                        {
                                            var c2 = ph.PhaseImage.GetPixel(x, y);
                                            if (c2.A != 0)
                                            {
                                                c = c2;
                                                break;
                                            }
                                        }
                                    }
                                }
                                SetPixel(scData, ix, iy, c);
                            }
                        }
                        else
                        {
                            // Plot style only counts hits here. Colors are chosen from the counts
                            // after the scan.
                            plots[scBounds.Width * iy + ix]++;
                        }

                        // The bin is the offset in data steps divided by the bin width. Example:
                        // StepC 1, bin width 6 and an offset of 995 give bin 165 of 200.
                        ix = (int)(image1.StepC * (value1 - bounds.Left) / binWidth1);
                        iy = (int)(image2.StepC * (value2 - bounds.Top) / binWidth2);
                        hPlots[ix]++;
                        vPlots[iy]++;
                    }
                }

                // Cancel is checked only between rows. Breaking keeps the data scanned so far, and
                // the method still draws it and returns true.
                lock (this)
                {
                    if (_twoAxisCancel)
                        break;
                }
                if (this.TwoAxisReportProgress != null)
                {
                    // Reports rows done as a whole percent. Example: row index 49 of 100 rows
                    // reports 50.
                    int percent = (int)((y + 1) / (double)image1.DataSize.Height * 100);
                    this.TwoAxisReportProgress(this, new ReportProgressEventArgs(percent));
                }
            }
            // The mask is no longer needed once the scan ends.
            inPath.UnlockBits(inData);
            inPath.Dispose();

            // Phase Map Image表示でデータをクリアしたものは表示の都合上、
            // Plots.Count > LevelList.Max()となっている可能性もある
            if (plotStyle == PHPlotStyle.Plot && !exporting)
            {
                // Color levels are applied only to the on-screen Plot style. For other styles,
                // scTemp already holds painted pixels, and export needs only the counts.
                int min = 0;
                int max = -1;
                // max starts at -1, so unless a stored level gives a positive maximum, the range
                // is computed from this scan's counts.
                ColorLevelProp colorLevelProp = dataPHProp.GetColorLevel(map.TwoAxisAssigned);
                if (colorLevelProp != null)
                {
                    // A stored level with more than one color entry is reduced to its range: the
                    // first and last entry counts become MinPlot and MaxPlot, the list is cleared
                    // and the level is stored back.
                    if (colorLevelProp.ColorList != null && colorLevelProp.ColorList.Count > 1)
                    {
                        colorLevelProp.MinPlot = colorLevelProp.ColorList[0].Count;
                        colorLevelProp.MaxPlot = colorLevelProp.ColorList[colorLevelProp.ColorList.Count - 1].Count;
                        colorLevelProp.ColorList.Clear();
                        dataPHProp.SetColorLevel(colorLevelProp);
                    }
                    min = colorLevelProp.MinPlot;
                    max = colorLevelProp.MaxPlot;
                }
                else
                {
                    // Without a stored level, a new one is made for the assigned elements. It is
                    // stored only if a range is computed below.
                    colorLevelProp = new ColorLevelProp();
                    map.TwoAxisAssigned.CopyTo(colorLevelProp.Elements);
                }
                // A maximum of zero or less means no usable stored range, so min and max come from
                // the counts and are saved for the next draw.
                if (max <= 0)
                {
                    GetLevelMinMax(plots, out min, out max);
                    colorLevelProp.MinPlot = min;
                    colorLevelProp.MaxPlot = max;
                    dataPHProp.SetColorLevel(colorLevelProp);
                }

                // Builds a table of 160 levels over min..max. Here only each entry's Count
                // threshold and Color are used.
                colorLevelProp = ColorLevelProp.Create(min, max, 160, _dispSettingsProp.InsideBGColor, _dispSettingsProp.ColorLevelAdjust);
                int lvCnt = colorLevelProp.ColorList.Count;
                int clvMin = colorLevelProp.ColorList[0].Count;
                int clvMax = colorLevelProp.ColorList[lvCnt - 1].Count;
                int clvIdx = 0;

                // A lookup indexed by count - clvMin. Each entry takes the color of the last level
                // whose Count is at or below that count. Example: thresholds 0, 5 and 10 with
                // clvMin 0 map count 3 to the first color and count 7 to the second.
                Color[] plotColors = new Color[clvMax - clvMin + 1];
                for (int i = 0; i < plotColors.Length; i++)
                {
                    while (clvIdx < lvCnt && colorLevelProp.ColorList[clvIdx].Count <= i + clvMin)
                    {
                        clvIdx++;
                    }
                    plotColors[i] = colorLevelProp.ColorList[clvIdx - 1].Color;
                }
                for (int y = 0; y < scBounds.Height; y++)
                {
                    for (int x = 0; x < scBounds.Width; x++)
                    {
                        Color color = _dispSettingsProp.InsideBGColor;
                        // Cells with counts below clvMin keep the inside background. Counts at or
                        // above clvMax take the last table entry.
                        int i = plots[scBounds.Width * y + x] - clvMin;
                        if (0 <= i && i < clvMax - clvMin)
                        {
                            color = plotColors[i];
                        }
                        else if (clvMax - clvMin <= i)
                        {
                            color = plotColors[clvMax - clvMin];
                        }
                        SetPixel(scData, x, y, color);
                    }
                }
            }
            // Must come before scTemp is drawn into the scatter image or disposed.
            scTemp.UnlockBits(scData);

            // The count grid and its size go to the caller, the temporaries are released, and the
            // three target images are left unchanged.
            if (exporting)
            {
                export.Plots = plots;
                export.Width = scBounds.Width;
                export.Height = scBounds.Height;
                scTemp.Dispose();
                heTemp.Dispose();
                veTemp.Dispose();
                return true;
            }

            // プロット領域内のビットマップデータをScatter画像に反映する。
            Rectangle plotBounds = GetTwoAxisPlotBounds(scImage);
            // The whole image is cleared to the outside background, and then the plot area is
            // filled with the inside background under the scaled scatter.
            using (Graphics gr = Graphics.FromImage(scImage))
            using (Font font = MakeDrawingFont())
            {
                gr.FillRectangle(_outsideBGBrush, 0, 0, scImage.Width, scImage.Height);
                gr.FillRectangle(_insideBGBrush, plotBounds);

                // The state is saved so that nearest-neighbor sampling with half-pixel offset
                // applies only to this scaling. Each cell is enlarged into a sharp block rather
                // than blended with its neighbors.
                var graphicsState = gr.Save();
                gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                gr.DrawImage(scTemp, plotBounds);
                gr.Restore(graphicsState);

                // The frame sits one pixel outside the plot area, so it never covers plotted
                // cells.
                gr.DrawRectangle(_forePen, plotBounds.Left - 1, plotBounds.Top - 1, plotBounds.Width + 1, plotBounds.Height + 1);
                bool grid = _dispSettingsProp.Grid;
                _gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                // The edge is split into 50 intervals with 51 ticks. Every tenth tick is 5 pixels
                // long and the others are 3. Example: a plot width of 401 gives a tick every 8
                // pixels.
                float stepX = (plotBounds.Width - 1) / 50.0f;
                float stepY = (plotBounds.Height - 1) / 50.0f;
                for (int i = 0; i < 51; i++)
                {
                    int x = (int)(plotBounds.Left + i * stepX);
                    int y = plotBounds.Top - 2;
                    if (i % 10 == 0)
                    {
                        gr.DrawLine(_forePen, x, y, x, y - 5);
                        // Grid lines are drawn only at the inner long ticks, since the frame
                        // already marks both ends.
                        if (grid && i != 0 && i != 50)
                        {
                            gr.DrawLine(_gridPen, x, plotBounds.Top, x, plotBounds.Bottom);
                        }
                    }
                    else
                    {
                        gr.DrawLine(_forePen, x, y, x, y - 3);
                    }

                    x = plotBounds.Left - 2;
                    y = (int)(plotBounds.Top + i * stepY);
                    if (i % 10 == 0)
                    {
                        gr.DrawLine(_forePen, x, y, x - 5, y);
                        if (grid && i != 0 && i != 50)
                        {
                            gr.DrawLine(_gridPen, plotBounds.Left, y, plotBounds.Right, y);
                        }
                    }
                    else
                    {
                        gr.DrawLine(_forePen, x, y, x - 3, y);
                    }
                }

                // Axis labels are the scale's minimum and maximum, floored and shown without
                // decimals. The X labels sit above the plot, with the minimum at the left and the
                // maximum right-aligned.
                gr.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                TwoAxisScale scale = map.TwoAxisScale;
                string text = string.Format("{0:F0}", Math.Floor(scale.XMinIntensity));
                SizeF textSize = gr.MeasureString(text, font);
                gr.DrawString(text, font, _foreBrush, plotBounds.Left, (int)Math.Floor(plotBounds.Top - textSize.Height - 5.0f));
                text = string.Format("{0:F0}", Math.Floor(scale.XMaxIntensity));
                SizeF textSize2 = gr.MeasureString(text, font);
                gr.DrawString(text, font, _foreBrush, (int)Math.Floor(plotBounds.Right - textSize2.Width), (int)Math.Floor(plotBounds.Top - textSize2.Height - 5.0f));

                text = string.Format("{0:F0}", Math.Floor(scale.YMinIntensity));
                textSize = gr.MeasureString(text, font);
                string text2 = string.Format("{0:F0}", Math.Floor(scale.YMaxIntensity));
                textSize2 = gr.MeasureString(text2, font);
                // The Y labels are drawn on an axis translated to the left of the plot's bottom
                // and rotated 270 degrees, so the text runs upward. The minimum label ends at the
                // top of the plot and the maximum label starts at its bottom.
                graphicsState = gr.Save();
                gr.TranslateTransform((int)Math.Floor(plotBounds.Left - textSize.Height - 5.0f), plotBounds.Bottom);
                gr.RotateTransform(270.0f);
                gr.DrawString(text, font, _foreBrush, (int)Math.Floor(plotBounds.Height - textSize.Width), 0.0f);
                gr.DrawString(text2, font, _foreBrush, 0.0f, 0.0f);
                gr.Restore(graphicsState);

                // Compound marks are drawn only when identification is switched on, concentrations
                // exist and the identification list is not empty.
                if (_dispSettingsProp.Identify && hasConc && dataPHProp.IdentificationList.Count > 0)
                {
                    DrawTwoAxisCompounds(gr, image1, image2, plotBounds, scale);
                }
            }

            // From here cr1 and cr2 are in data steps per output pixel. This matches the units of
            // binWidth1 and binWidth2 for mapping columns to bins in the histograms below.
            cr1 = image1.StepC * cr1;
            cr2 = image2.StepC * cr2;

            // The tallest bin plus 10% sets the bar scale, leaving headroom. Example: a peak of
            // 200 becomes 220.
            int maxX = 0;
            foreach (int p in hPlots)
            {
                maxX = Math.Max(p, maxX);
            }
            maxX = (int)(maxX * 1.10);
            using (Graphics gr = Graphics.FromImage(heTemp))
            {
                gr.FillRectangle(Brushes.Transparent, 0, 0, heTemp.Width, heTemp.Height);
                if (0 < maxX)
                {
                    // Pixels per count. Each bar rises from the bottom edge by its rounded height
                    // plus one pixel.
                    double step = (heTemp.Height - 1) / (double)maxX;
                    for (int i = 0; i < hPlots.Length; i++)
                    {
                        // Column i reads bin i * cr1 / binWidth1. Example: cr1 of 5.03 steps and a
                        // bin width of 6 map column 100 to bin 83, so neighboring columns can
                        // repeat a bin.
                        int x = (int)(hPlots[(int)(i * cr1 / binWidth1)] * step + 0.5);
                        gr.DrawLine(_forePen, i, heTemp.Height, i, heTemp.Height - x - 1);
                    }
                }
            }
            // The histogram strip has its ticks below the bottom edge, spaced by the scatter
            // plot's width, and its bars are scaled into the horizontal plot bounds.
            using (Graphics gr = Graphics.FromImage(hhImage))
            using (Font font = MakeDrawingFont())
            {
                Rectangle hPlotBounds = GetHorizontalPlotBounds(hhImage, plotBounds);
                gr.FillRectangle(_outsideBGBrush, 0, 0, hhImage.Width, hhImage.Height);
                gr.FillRectangle(_insideBGBrush, hPlotBounds);
                gr.DrawRectangle(_forePen, hPlotBounds.Left - 1, hPlotBounds.Top - 1, hPlotBounds.Width + 1, hPlotBounds.Height + 1);
                bool grid = _dispSettingsProp.Grid;
                // _gridPen is shared with the scatter drawing, so its dash style is set again for
                // each image.
                _gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                float step = (plotBounds.Width - 1) / 50.0f;
                for (int i = 0; i < 51; i++)
                {
                    int x = (int)(hPlotBounds.Left + i * step);
                    int y = hPlotBounds.Bottom + 1;
                    if (i % 10 == 0)
                    {
                        gr.DrawLine(_forePen, x, y, x, y + 5);
                        if (grid && i != 0 && i != 50)
                        {
                            gr.DrawLine(_gridPen, x, hPlotBounds.Top, x, hPlotBounds.Bottom);
                        }
                    }
                    else
                    {
                        gr.DrawLine(_forePen, x, y, x, y + 3);
                    }
                }

                // Nearest-neighbor sampling keeps each bar as a sharp column when the strip is
                // scaled.
                gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                gr.DrawImage(heTemp, hPlotBounds);

                if (_dispSettingsProp.Identify && hasConc && dataPHProp.IdentificationList.Count > 0)
                {
                    // The range is passed as maximum, then minimum, from the map's X scale.
                    DrawHistogramCompounds(gr, hPlotBounds, true, image1.Element, map.TwoAxisScale.XMaxIntensity, map.TwoAxisScale.XMinIntensity);
                }
            }

            int maxY = 0;
            foreach (int p in vPlots)
            {
                maxY = Math.Max(p, maxY);
            }
            // Same scaling as the horizontal histogram, using the second-axis bins.
            maxY = (int)(maxY * 1.10);
            using (Graphics gr = Graphics.FromImage(veTemp))
            {
                gr.FillRectangle(Brushes.Transparent, 0, 0, veTemp.Width, veTemp.Height);
                if (0 < maxY)
                {
                    double step = (veTemp.Width - 1) / (double)maxY;
                    for (int i = 0; i < vPlots.Length; i++)
                    {
                        // Row i reads bin i * cr2 / binWidth2. Bars grow leftward from the right
                        // edge.
                        int x = (int)(vPlots[(int)(i * cr2 / binWidth2)] * step + 0.5);
                        gr.DrawLine(_forePen, veTemp.Width, i, veTemp.Width - x - 1, i);
                    }
                }
            }
            using (Graphics gr = Graphics.FromImage(vhImage))
            using (Font font = MakeDrawingFont())
            {
                // The vertical strip has its ticks to the right of its plot bounds and its bars
                // scaled into those bounds.
                Rectangle vPlotBounds = GetVerticalPlotBounds(vhImage, plotBounds);
                gr.FillRectangle(_outsideBGBrush, 0, 0, vhImage.Width, vhImage.Height);
                gr.FillRectangle(_insideBGBrush, vPlotBounds);
                gr.DrawRectangle(_forePen, vPlotBounds.Left - 1, vPlotBounds.Top - 1, vPlotBounds.Width + 1, vPlotBounds.Height + 1);
                bool grid = _dispSettingsProp.Grid;
                _gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                float step = (plotBounds.Height - 1) / 50.0f;
                for (int i = 0; i < 51; i++)
                {
                    int x = vPlotBounds.Right + 1;
                    int y = (int)(vPlotBounds.Top + i * step);
                    if (i % 10 == 0)
                    {
                        gr.DrawLine(_forePen, x, y, x + 5, y);
                        if (grid && i != 0 && i != 50)
                        {
                            gr.DrawLine(_gridPen, vPlotBounds.Left, y, vPlotBounds.Right, y);
                        }
                    }
                    else
                    {
                        gr.DrawLine(_forePen, x, y, x + 3, y);
                    }
                }

                gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                gr.DrawImage(veTemp, vPlotBounds);

                if (_dispSettingsProp.Identify && hasConc && dataPHProp.IdentificationList.Count > 0)
                {
                    // Uses the second image's element and the map's Y scale, passed as maximum,
                    // then minimum.
                    DrawHistogramCompounds(gr, vPlotBounds, false, image2.Element, map.TwoAxisScale.YMaxIntensity, map.TwoAxisScale.YMinIntensity);
                }
            }

            // The caller's images now hold the results, so the temporaries are released before
            // success is returned.
            scTemp.Dispose();
            heTemp.Dispose();
            veTemp.Dispose();

            return true;
        }
        
        #endregion
        
        #region 2軸部分分析線画像の生成
        /// <summary>
        /// 指定した元素マップの第一軸と第二軸の元素データと部分分析線データ情報から、2軸部分分析線画像を作成します。
        /// </summary>
        /// <param name="scImage">プロット領域以外の背景画像</param>
        /// <param name="hhImage">水平ヒストグラム画像</param>
        /// <param name="vhImage">垂直ヒストグラム画像</param>
        public bool DrawTwoAxisImagesPL(Bitmap scImage, Bitmap hhImage, Bitmap vhImage)
        {
            // The same cancel reset as the area method, so an earlier cancel does not stop this
            // draw.
            lock (this)
            {
                _twoAxisCancel = false;
            }
            var dataPHProp = this.DataListProp as DataPHListProp;
            PhaseMapProp lineMap = dataPHProp.LineMap;
            // The histograms are only cleared here, before the axis check, so they are blank even
            // when the method returns false.
            using (Graphics he = Graphics.FromImage(hhImage))
            using (Graphics ve = Graphics.FromImage(vhImage))
            {
                he.FillRectangle(_outsideBGBrush, 0, 0, hhImage.Width, hhImage.Height);
                ve.FillRectangle(_outsideBGBrush, 0, 0, vhImage.Width, vhImage.Height);
                //この2つは背景色で塗りつぶすが、ほかは描画しない。
            }
            MAImageProp image1;
            MAImageProp image2;
            // Without the two axis images, only the scatter image is cleared and false is
            // returned.
            if (dataPHProp.GetTwoAxisImages(lineMap.TwoAxisAssigned, out image1, out image2) == false)
            {
                using (Graphics gr = Graphics.FromImage(scImage))
                {
                    gr.FillRectangle(_outsideBGBrush, 0, 0, scImage.Width, scImage.Height);
                }
                return false;
            }

            // The view bounds come from the line map, not from an indexed phase map.
            RectangleF bounds = GetTwoAxisViewBounds(lineMap);
            Size plotSize = new Size(scImage.Width, scImage.Height);
            // At least one pixel, for a range of no width.
            plotSize.Width = Math.Min(plotSize.Width, Math.Max(1, (int)Math.Ceiling(bounds.Width)));
            // One pixel per whole data unit, rounded up and capped by the scatter image.
            plotSize.Height = Math.Min(plotSize.Height, Math.Max(1, (int)Math.Ceiling(bounds.Height)));

            Bitmap scTemp = new Bitmap(plotSize.Width, plotSize.Height, PixelFormat.Format32bppArgb);

            using (Graphics temp = Graphics.FromImage(scTemp))
            {
                temp.FillRectangle(Brushes.Transparent, 0, 0, plotSize.Width, plotSize.Height);
            }

            // Holds one entry per partial line drawn with the Line style, collecting its points in
            // scan order.
            List<PartialLinePlots> plotList = new List<PartialLinePlots>();
            bool hasConc = dataPHProp.HasConcentration;
            Rectangle scBounds = new Rectangle(0, 0, plotSize.Width, plotSize.Height);
            // Unlike the area method, these factors are pixels per data unit, and positions are
            // rounded to the nearest pixel. A range of no width is taken as one unit.
            double cr1 = (scBounds.Width - 1) / (0 < bounds.Width ? bounds.Width : 1);
            // Example: a bounds width of 100 gives 100 columns and cr1 = 99 / 100 = 0.99. A value
            // at bounds.Right maps to 99.5 before truncation, which is the last column. A single
            // column gives cr1 = 0, putting every value in column 0.
            double cr2 = (scBounds.Height - 1) / (0 < bounds.Height ? bounds.Height : 1);
            BitmapData scData = scTemp.LockBits(scBounds, ImageLockMode.ReadWrite, scTemp.PixelFormat);
            for (int y = 0; y < image1.DataSize.Height; y++)
            {
                for (int x = 0; x < image1.DataSize.Width; x++)
                {
                    PartialLineProp pl = null;
                    // The first line in list order whose style is not None and whose outline
                    // contains the pixel wins, so an overlapping later line never claims it.
                    foreach (PartialLineProp l in lineMap.PartialLines)
                    {
                        if (l.PlotStyle == LinePlotStyle.None || !PixelIsOutlineVisible(l, x, y))
                            continue;
                        pl = l;
                        break;
                    }
                    // Pixels on no visible line are skipped entirely.
                    if (pl == null)
                        continue;

                    float value1 = image1.GetDataAt(x, y, hasConc);
                    float value2 = image2.GetDataAt(x, y, hasConc);
                    if (bounds.Left <= value1 && value1 <= bounds.Right && bounds.Top <= value2 && value2 <= bounds.Bottom)
                    {
                        int ix;
                        int iy;

                        // Adding 0.5 before truncation rounds to the nearest pixel. Values are
                        // already within bounds, so the result is never negative.
                        ix = (int)((value1 - bounds.Left) * cr1 + 0.5);
                        iy = (int)((value2 - bounds.Top) * cr2 + 0.5);
                        // Every pixel on a line is plotted in that line's color, whatever its
                        // style. The Line style additionally records points to be joined.
                        SetPixel(scData, ix, iy, pl.LineColor);
                        if (pl.PlotStyle == LinePlotStyle.Line)
                        {
                            PartialLinePlots plt = null;
                            // Looks up the entry by reference to the line property, and creates
                            // one the first time a line is seen.
                            foreach (PartialLinePlots p in plotList)
                            {
                                if (p.lineProp == pl)
                                {
                                    plt = p;
                                    break;
                                }
                            }
                            if (plt == null)
                            {
                                plt = new PartialLinePlots();
                                plt.lineProp = pl;
                                plotList.Add(plt);
                            }
                            plt.imagePoints.Add(new Point(x, y));
                            plt.plotPoints.Add(new Point(ix, iy));
                        }
                    }
                }

                // Cancel is checked between rows. After a break, the points collected so far are
                // still drawn and true is returned.
                lock (this)
                {
                    if (_twoAxisCancel)
                        break;
                }
                if (this.TwoAxisReportProgress != null)
                {
                    int percent = (int)((y + 1) / (double)image1.DataSize.Height * 100);
                    this.TwoAxisReportProgress(this, new ReportProgressEventArgs(percent));
                }
            }
            // Unlocked before a Graphics draws the joining lines onto the same bitmap.
            scTemp.UnlockBits(scData);
            using (Graphics gr = Graphics.FromImage(scTemp))
            {
                // Consecutive recorded points are joined in scan order, that is, row by row
                // through the image, not by position along the line.
                foreach (PartialLinePlots plt in plotList)
                {
                    using (Pen pen = new Pen(plt.lineProp.LineColor))
                    {
                        for (int i = 0; i < plt.plotPoints.Count - 1; i++)
                        {
                            gr.DrawLine(pen, plt.plotPoints[i], plt.plotPoints[i + 1]);
                        }
                    }
                }
            }

            // プロット領域内のビットマップデータをScatter画像に反映する。
            Rectangle plotBounds = GetTwoAxisPlotBounds(scImage);
            // Same layout as the area method: both backgrounds, a nearest-neighbor scaled plot, a
            // frame, ticks and grid.
            using (Graphics gr = Graphics.FromImage(scImage))
            using (Font font = MakeDrawingFont())
            {
                gr.FillRectangle(_outsideBGBrush, 0, 0, scImage.Width, scImage.Height);
                gr.FillRectangle(_insideBGBrush, plotBounds);

                var graphicsState = gr.Save();
                gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                gr.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                gr.DrawImage(scTemp, plotBounds);
                gr.Restore(graphicsState);

                gr.DrawRectangle(_forePen, plotBounds.Left - 1, plotBounds.Top - 1, plotBounds.Width + 1, plotBounds.Height + 1);
                bool grid = _dispSettingsProp.Grid;
                _gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                float stepX = (plotBounds.Width - 1) / 50.0f;
                float stepY = (plotBounds.Height - 1) / 50.0f;
                // 51 ticks over 50 intervals, with a long tick and optional grid line at every
                // tenth one, as in the area method.
                for (int i = 0; i < 51; i++)
                {
                    int x = (int)(plotBounds.Left + i * stepX);
                    int y = plotBounds.Top - 2;
                    if (i % 10 == 0)
                    {
                        gr.DrawLine(_forePen, x, y, x, y - 5);
                        if (grid && i != 0 && i != 50)
                        {
                            gr.DrawLine(_gridPen, x, plotBounds.Top, x, plotBounds.Bottom);
                        }
                    }
                    else
                    {
                        gr.DrawLine(_forePen, x, y, x, y - 3);
                    }

                    x = plotBounds.Left - 2;
                    y = (int)(plotBounds.Top + i * stepY);
                    if (i % 10 == 0)
                    {
                        gr.DrawLine(_forePen, x, y, x - 5, y);
                        if (grid && i != 0 && i != 50)
                        {
                            gr.DrawLine(_gridPen, plotBounds.Left, y, plotBounds.Right, y);
                        }
                    }
                    else
                    {
                        gr.DrawLine(_forePen, x, y, x - 3, y);
                    }
                }

                // Labels come from the line map's scale, floored to whole numbers, and are placed
                // as in the area method.
                gr.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                TwoAxisScale scale = lineMap.TwoAxisScale;
                string text = string.Format("{0:F0}", Math.Floor(scale.XMinIntensity));
                SizeF textSize = gr.MeasureString(text, font);
                gr.DrawString(text, font, _foreBrush, plotBounds.Left, (int)Math.Floor(plotBounds.Top - textSize.Height - 5.0f));
                text = string.Format("{0:F0}", Math.Floor(scale.XMaxIntensity));
                SizeF textSize2 = gr.MeasureString(text, font);
                gr.DrawString(text, font, _foreBrush, (int)Math.Floor(plotBounds.Right - textSize2.Width), (int)Math.Floor(plotBounds.Top - textSize2.Height - 5.0f));

                text = string.Format("{0:F0}", Math.Floor(scale.YMinIntensity));
                textSize = gr.MeasureString(text, font);
                string text2 = string.Format("{0:F0}", Math.Floor(scale.YMaxIntensity));
                textSize2 = gr.MeasureString(text2, font);
                graphicsState = gr.Save();
                gr.TranslateTransform((int)Math.Floor(plotBounds.Left - textSize.Height - 5.0f), plotBounds.Bottom);
                gr.RotateTransform(270.0f);
                gr.DrawString(text, font, _foreBrush, (int)Math.Floor(plotBounds.Height - textSize.Width), 0.0f);
                gr.DrawString(text2, font, _foreBrush, 0.0f, 0.0f);
                gr.Restore(graphicsState);

                // Compound marks use the same three conditions as the area method.
                if (_dispSettingsProp.Identify && hasConc && dataPHProp.IdentificationList.Count > 0)
                {
                    DrawTwoAxisCompounds(gr, image1, image2, plotBounds, scale);
                }
            }
            // Only scTemp needs releasing here. Success is returned even if the scan was cancelled
            // part way.
            scTemp.Dispose();

            return true;
        }
        #endregion
        
        #endregion
    }
}
