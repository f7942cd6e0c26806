/*
 * Draws three-element ternary plots: each pixel's A, B and C values become fractions of their sum
 * and are placed in a triangular scatter image, and the per-pixel sums feed a histogram bitmap.
 * DrawThreeAxisImages handles a whole or masked area of a phase map, with dot, color-composition
 * or count-histogram styles and an optional export of the counts. DrawThreeAxisImagesPL plots only
 * pixels on partial lines. The remaining methods convert between fractions and screen points
 * through the same plot bounds, zoomed view triangle, offset and rate factors. Both draw methods
 * clear _threeAxisCancel under lock(this), check it after each image row and raise
 * ThreeAxisReportProgress per row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Types;
using Calvetix.XB.Epma.Props;
using Calvetix.XB.Epma.Text;
using Calvetix.XB.Epma.Data.PHProps;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// ”_—Ìƒf[ƒ^‚ð•Û‚·‚éƒNƒ‰ƒX
    /// </summary>
    public partial class DataPHList : DataList
    {

        #region 3ŽŽƒ‰ƒCƒ“ƒŠƒXƒgƒf[ƒ^

        /// <summary>
        /// ‚RŽŽ‚‚t‚kŽæ“¾s‚Q‚UƒŒƒ|[ƒg§—p
        /// </summary>
        public void CancelThreeAxisImages()
        {
            // The flag is written under lock(this), and the draw loops read it under the same lock
            // once per row. Both draw methods set it back to false when they start, so a cancel
            // sent before a draw begins is lost.
            lock (this)
            {
                _threeAxisCancel = true;
            }
        }

        #region ‚RŽŽƒvƒƒbƒg‚Ì‘€ì

        /// <summary>
        /// ‚RŽŽ‚Ì•Ð•ûŒŒ‚¨‚æ‚ÑŽU•z}‚Sg•`‰æ
        /// </summary>
        /// <param name="mapNo">‘I‘ð‚³‚ê‚Ä‚¢‚é”_—Ìƒ}ƒbƒv</param>
        /// <param name="scatter">ŽU•z}•`‰æ—p‚Ì‰æ‘œ</param>
        /// <param name="histogram">—~Ï“x‚r‚t‚l•`‰æ—p‚Ì‰æ‘œ</param>
        /// <param name="export">æ“¾‚µ‚½pŒÊƒf[ƒ^‚Ìo—ÍæiƒGƒNƒXƒ|[ƒgŽžiŠO•”–Ú“I‚É‚à—˜—p‰Âj@System.Drawing.Image‚É‚Ù‚©‚È‚ç‚È‚¢B@other: —LŒø‚È’l</param>
        /// <returns>true: ³Œ³Iˆ—Ipat-trueA/Bins-false \cell-true</returns>
        public bool DrawThreeAxisImages(int mapNo, Bitmap scatter, Bitmap histogram, ExportData export)
        {
            // Clears any earlier cancel so that only a cancel sent during this call stops the row
            // loop.
            lock (this)
            {
                _threeAxisCancel = false;
            }
            DataPHListProp dataPHProp = base.DataListProp as DataPHListProp;
            PhaseMapProp map = dataPHProp.PhaseMapList[mapNo];

            MAImageProp imageA;
            MAImageProp imageB;
            MAImageProp imageC;
            // If the three assigned images can't be resolved, both bitmaps get only the outside
            // background and false is returned. In that case the map's sum-intensity range is left
            // unchanged.
            if (!dataPHProp.GetThreeAxisImages(map.ThreeAxisAssigned, out imageA, out imageB, out imageC))
            {
                using (Graphics g = Graphics.FromImage(scatter))
                using (Graphics g2 = Graphics.FromImage(histogram))
                {
                    g.FillRectangle(_outsideBGBrush, 0, 0, scatter.Width, scatter.Height);
                    g2.FillRectangle(_outsideBGBrush, 0, 0, histogram.Width, histogram.Height);
                }
                return false;
            }

            // The analyzing-area path is used only in PartialArea mode. It is painted into a mask
            // bitmap and tested per pixel below.
            GraphicsPath analyzingArea = GetAnalyzingArea(dataPHProp, map);
            // From how the indices are used, plotBounds[0] is the top apex, [1] the bottom-right
            // corner and [2] the bottom-left corner of the triangle.
            Point[] plotBounds = GetThreeAxisPlotBounds(scatter);
            int nWidth = plotBounds[1].X - plotBounds[2].X;
            int nHeight = plotBounds[1].Y - plotBounds[0].Y;
            // fSlope is how far the left edge moves right for each pixel row up, which is half the
            // width over the height. With nWidth 200 and nHeight 173 it is about 0.578.
            float fSlope = nWidth / (2 * (float)nHeight);
            Rectangle scatterRect = new Rectangle(0, 0, scatter.Width, scatter.Height);
            // The view triangle is the zoomed part of the full triangle set by map.ThreeAxisScale.
            // offset and rateX/rateY stretch that part back over plotBounds. For an unzoomed
            // scale, offset is (0,0) and both rates are about 1.
            Point[] viewBounds = GetThreeAxisViewBounds(map, plotBounds);
            GraphicsPath viewPath = new GraphicsPath();
            viewPath.AddPolygon(viewBounds);
            Point offset = new Point(plotBounds[2].X - viewBounds[2].X, plotBounds[0].Y - viewBounds[0].Y);
            double rateX = (double)(plotBounds[2].X - plotBounds[1].X - 1) / (double)(viewBounds[2].X - viewBounds[1].X - 1);
            double rateY = (double)(plotBounds[1].Y - plotBounds[0].Y - 1) / (double)(viewBounds[1].Y - viewBounds[0].Y - 1);
            // These start at opposite extremes so that the first accepted sum sets both bounds.
            double maxSumIntensity = Double.MinValue;
            double minSumIntensity = Double.MaxValue;
            List<double> sumIntensities = new List<double>();

            double dRangeMin = map.RangeMin;
            double dRangeMax = map.RangeMax;
            bool hasConcentration = dataPHProp.HasConcentration;

            // The previous assignment is compared and then replaced before drawing. The next call
            // therefore compares against this one, even if this one is cancelled.
            bool sameAssignment = _threePrevElements.Equals(map.ThreeAxisAssigned, true);
            _threePrevElements = map.ThreeAxisAssigned;

            // •`‰æ”Í‰ÍC + •`‰æ”Í‰ÍˆÈŠOC + •`‰æŽž ’iŠK
            double progressRate = (_dispSettingsProp.PlotStyle == PHPlotStyle.Histogram) ? 50.0 : 100.0;

            // “Iˆ—Ah—pˆêŽž”z—ñ
            int[] plots = new int[scatterRect.Width * scatterRect.Height];

            bool bExportGraph = (export != null);
            // An export always gathers counts in Histogram style and uses the whole 0–100 progress
            // range, whatever the display style is.
            PHPlotStyle plotStyle = (bExportGraph) ? PHPlotStyle.Histogram : _dispSettingsProp.PlotStyle;
            progressRate = (bExportGraph) ? 100.0 : progressRate;

            // The background is painted before LockBits, so the direct pixel writes below land on
            // top of it.
            using (Graphics g = Graphics.FromImage(scatter))
            {
                g.FillRectangle(_outsideBGBrush, scatterRect);
                g.FillPolygon(_insideBGBrush, plotBounds);
            }

            // The bitmap stays locked through the whole row loop. SetPixel writes straight into
            // this buffer.
            BitmapData scatterData = scatter.LockBits(scatterRect, ImageLockMode.ReadWrite, scatter.PixelFormat);

            // The mask has the phase map's size. Pixels covered by the white analyzing-area path
            // are the ones PixelIsVisible accepts.
            Bitmap tempImage = new Bitmap(dataPHProp.PhaseMapWidth, dataPHProp.PhaseMapHeight, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(tempImage))
            {
                g.FillPath(Brushes.White, analyzingArea);
            }
            BitmapData tempData =
                tempImage.LockBits(new Rectangle(new Point(0, 0), tempImage.Size), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // •`‰æ”Í‰Í
            for (int y = 0; y < imageA.DataSize.Height; ++y)
            {
                for (int x = 0; x < imageA.DataSize.Width; ++x)
                {
                    // In PartialArea mode, pixels outside the mask are skipped before their values
                    // are read.
                    if (map.AnalyzeMode == AnalyzeMode.PartialArea && !PixelIsVisible(tempData, x, y))
                        // ˆêŒˆŒ`”Í‰Í‚Ì‚Æ‚«A”Í‰Íˆ—‚µ‚È‚¢
                        continue;

                    float aValue = imageA.GetDataAt(x, y, hasConcentration);
                    float bValue = imageB.GetDataAt(x, y, hasConcentration);
                    float cValue = imageC.GetDataAt(x, y, hasConcentration);
                    double dSum = aValue + bValue + cValue;
                    // A pixel with a zero or negative sum has no defined fractions, so it adds
                    // nothing to either the plot or the histogram.
                    if (dSum < Double.Epsilon) // max(dSum) = 0
                        continue;

                    // The sum is recorded before the range check below. The sum histogram and
                    // min/max therefore include pixels that the range filter hides from the
                    // scatter.
                    sumIntensities.Add(dSum);
                    maxSumIntensity = Math.Max(dSum, maxSumIntensity);
                    minSumIntensity = Math.Min(dSum, minSumIntensity);

                    // The RangeMin/RangeMax filter applies only when the element assignment
                    // matches the previous call. The first draw after an assignment change plots
                    // every pixel.
                    if (sameAssignment)
                    {
                        // Œ³‚Æ‚È‚éƒ}ƒbƒv‚ðxŠC•ÏX‚µ‚½ê‡‚É‚Í‰ÍˆÍ‚É“ü‚Á‚Ä‚¢‚éŽž‚¾‚¯M†‚ðXV
                        if (dSum < dRangeMin || dRangeMax < dSum)
                            continue;
                    }

                    // The A fraction sets the height: A=1 gives the top, A=0 the bottom row.
                    // Example with nWidth 200, nHeight 173 and equal thirds: aYPos is about
                    // bottom−57.3. The B term adds 199/3≈66.3 and the slope adds about 33.1, so
                    // the point lands near the middle. The result is then mapped through offset
                    // and rateX/rateY into the zoomed view; the int casts truncate.
                    float aYPos = (float)(plotBounds[1].Y - (nHeight - 1f) * aValue / dSum);
                    int bXPos =
                        (int)(((float)(plotBounds[2].X + fSlope * (plotBounds[1].Y - aYPos) + (nWidth - 1f) * bValue / dSum) - plotBounds[2].X + offset.X) * rateX + plotBounds[2].X);
                    int bYPos = (int)((aYPos - plotBounds[0].Y + offset.Y) * rateY + plotBounds[0].Y);

                    // The view transform can push points outside the triangle, so rows above the
                    // apex or below the base are dropped.
                    if (bYPos < plotBounds[0].Y || plotBounds[1].Y < bYPos)
                    // xŽ²ŠO
                        continue;

                    // r is the triangle's half-width at this row, measured from the apex column
                    // plotBounds[0].X. With nHeight 173, the bottom row gives 173/√3+1≈100.9, so r
                    // is 100, matching a half-width of 100.
                    int r = (int)((bYPos - plotBounds[0].Y) / Math.Sqrt(3) + 1);
                    if (bXPos < plotBounds[0].X - r || plotBounds[0].X + r < bXPos)
                    // yŽ²ŠO
                        continue;

                    // Histogram style only counts hits here. The colors are chosen after all rows
                    // are done.
                    if (plotStyle == PHPlotStyle.Histogram)
                        // Œ‹‰Ê‘ÎÛ’Ê’m
                        plots[scatterRect.Width * bYPos + bXPos] += 1;

                    else if (plotStyle == PHPlotStyle.ColorComposition)
                    {
                        // CƒCƒ[ƒW‘S‘Ì‚ðæ“¾
                        Color color = _forePen.Color;
                        // Phases are checked in list order and each one with a non-transparent
                        // pixel at (x, y) replaces the color, so the last such phase wins. If none
                        // match, the foreground pen color stays.
                        foreach (PhaseProp phase in map.PhaseList)
                        {
                            if (phase.PhaseImage == null)
                                continue;
                            // ŠîŠ¡‚É‚È‚éƒCƒ[ƒW‚Ì”Ô†­`öÙ‚È‚¢
                            // (‚Po‚Q, P AND Q)‚Æ‚¢‚Á‚½•ûŽ®‚Å•\Œ»‚·‚é
                            lock (phase.PhaseImage)
                            {
                                // Reads of a phase image are done while holding that image's own
                                // lock, so they are serialized with other code that locks the same
                                // image.
                                Color phasePixelData = phase.PhaseImage.GetPixel(x, y);
                                if (phasePixelData.A == 0)
                                    continue;
                                else
                                    color = phasePixelData;
                            }
                        }
                        SetPixel(scatterData, bXPos, bYPos, color);
                    }
                    else
                        SetPixel(scatterData, bXPos, bYPos, _forePen.Color);
                }

                // Cancellation ends only the row loop. The steps below still run on the rows
                // gathered so far.
                lock (this)
                {
                    if (_threeAxisCancel)
                        break;
                }

                if (this.ThreeAxisReportProgress != null)
                {
                    // In Histogram display this pass reports 0–50 and the color pass reports
                    // 50–100. Otherwise it reports 0–100.
                    int nProgress = (int)(((double)y + 1) / (double)imageA.DataSize.Height * progressRate);

                    // iŠK‚²‚Æ‚ÖifŽæ“¾‹y‚Ñ•`‰æj
                    this.ThreeAxisReportProgress(this, new ReportProgressEventArgs(nProgress));
                }
            }

            // The scatter must be unlocked before Graphics draws on it below.
            scatter.UnlockBits(scatterData);
            tempImage.UnlockBits(tempData);
            tempImage.Dispose();

            if (bExportGraph)
            {
                // ‚¨‚¨‚æ‚»ƒvƒƒbƒgˆÊ’u‚ðŒvŽZ‚·‚é
                export.Width = plotBounds[1].X - plotBounds[2].X + 1;
                export.Height = plotBounds[1].Y - plotBounds[0].Y + 1;

                int[] exportPlots = new int[export.Width * export.Height];
                int exportPlotIndex = 0;
                for (int y = plotBounds[0].Y; y <= plotBounds[1].Y; ++y)
                {
                    int xoffset = (int)((y - plotBounds[0].Y) / Math.Sqrt(3) + 1);
                    for (int x = plotBounds[2].X; x <= plotBounds[1].X; ++x)
                    {
                        // ”Í‰Í‚ÉŠÜ‚Ü‚ê‚È‚¢ê‡‹­§“I‚É-1‚ðŒˆ’è“I’lŒ‹‰Ê‚Æ‚·‚é
                        if (x < plotBounds[0].X - xoffset || plotBounds[0].X + xoffset < x)
                            exportPlots[exportPlotIndex] = -1;
                        else
                            exportPlots[exportPlotIndex] = plots[scatterRect.Width * y + x];
                        ++exportPlotIndex;
                    }
                }
                export.Plots = exportPlots;
                // An export returns here, so compounds, axes, the sum histogram and the map's sum
                // range are not drawn or updated.
                return true;
            }

            if (_dispSettingsProp.PlotStyle == PHPlotStyle.Histogram)
            {
                int plotMin = 0;
                int plotMax = -1;
                ColorLevelProp colorLevelProp = dataPHProp.GetColorLevel(map.ThreeAxisAssigned);
                if (colorLevelProp != null)
                {
                    // A stored color level with more than one slice keeps only its first and last
                    // counts as the bounds. Its slice list is cleared and saved, and the slices
                    // are built again below with Create.
                    if (colorLevelProp.ColorList != null && colorLevelProp.ColorList.Count > 1)
                    {
                        // “h‚è‚Â‚Ô‚µ‹ï‡‚Å‚n‚j
                        colorLevelProp.MinPlot = colorLevelProp.ColorList[0].Count;
                        colorLevelProp.MaxPlot = colorLevelProp.ColorList[colorLevelProp.ColorList.Count - 1].Count;
                        colorLevelProp.ColorList.Clear();
                        dataPHProp.SetColorLevel(colorLevelProp);
                    }

                    plotMin = colorLevelProp.MinPlot;
                    plotMax = colorLevelProp.MaxPlot;
                }

                else
                {
                    // ’l‚ªŽè“ü—Í‚³‚ê‚Ä‚¢‚È‚¢iComputing or ï•új
                    colorLevelProp = new ColorLevelProp();
                    map.ThreeAxisAssigned.CopyTo(colorLevelProp.Elements);
                }

                // If no maximum is set yet (new, or stored as zero or less), the bounds are found
                // from the counts and saved for the next draw.
                if (plotMax <= 0)
                {
                    // ’l‚ª‚È‚¢‚Ì‚ÅŒŸõ‚·‚é
                    GetLevelMinMax(plots, out plotMin, out plotMax);
                    colorLevelProp.MinPlot = plotMin;
                    colorLevelProp.MaxPlot = plotMax;
                    dataPHProp.SetColorLevel(colorLevelProp);
                }

                // ƒŠƒ}ƒbƒs‚³‚ê‚éF‚Í‚RŒŽÅV‚Â
                colorLevelProp = ColorLevelProp.Create(plotMin, plotMax, 160, _dispSettingsProp.InsideBGColor, _dispSettingsProp.ColorLevelAdjust);

                // lineImage starts as a copy of the scatter at the same size. Every pixel of it is
                // then overwritten with a count color.
                using (Bitmap lineImage = new Bitmap(scatter, scatterRect.Width, scatterRect.Height))
                {
                    BitmapData lineData = lineImage.LockBits(scatterRect, ImageLockMode.ReadWrite, lineImage.PixelFormat);

                    int nSlices = colorLevelProp.ColorList.Count;
                    int lineMinCnt = colorLevelProp.ColorList[0].Count;
                    int lineMaxCnt = colorLevelProp.ColorList[nSlices - 1].Count;

                    int nLevel = 0;
                    // A lookup table maps each count from lineMinCnt to lineMaxCnt to a color. For
                    // each count, nLevel moves to the first slice whose start is above that count,
                    // and the slice before it supplies the color. Because slice 0 starts at
                    // lineMinCnt, nLevel is at least 1 by then. Counts at or above the last start
                    // use the last slice.
                    Color[] lineColors = new Color[lineMaxCnt - lineMinCnt + 1];
                    for (int countOffset = 0; countOffset < lineMaxCnt - lineMinCnt + 1; ++countOffset)
                    {
                        while (nLevel < nSlices)
                        {
                            if (colorLevelProp.ColorList[nLevel].Count > countOffset + lineMinCnt)
                                break;
                            ++nLevel;
                        }
                        lineColors[countOffset] = colorLevelProp.ColorList[nLevel - 1].Color;
                    }

                    for (int y = 0; y < scatterRect.Height; ++y)
                    {
                        for (int x = 0; x < scatterRect.Width; ++x)
                        {
                            // Counts below the minimum, including empty pixels when the minimum is
                            // above zero, keep the inside background. Counts at or above the
                            // maximum are clamped to the top color.
                            Color pixelColor = _dispSettingsProp.InsideBGColor;
                            int nPixelLevel = plots[scatterRect.Width * y + x] - lineMinCnt;
                            if (0 <= nPixelLevel && nPixelLevel < lineMaxCnt - lineMinCnt)
                            {
                                pixelColor = lineColors[nPixelLevel];
                            }
                            else if (lineMaxCnt - lineMinCnt <= nPixelLevel)
                            {
                                pixelColor = lineColors[lineMaxCnt - lineMinCnt];
                            }
                            SetPixel(lineData, x, y, pixelColor);
                        }

                        lock (this)
                        {
                            if (_threeAxisCancel)
                                break;
                        }

                        if (this.ThreeAxisReportProgress != null)
                        {
                            // This pass reports progress from 50 to 100, after the gathering pass
                            // that reported up to 50.
                            int nProgress = (int)(((double)y + 1) / (double)scatterRect.Height * 50.0 + 50.0);
                            // iŠK‚²‚Æ‚ÖifŽæ“¾‹y‚Ñ•`‰æj
                            this.ThreeAxisReportProgress(this, new ReportProgressEventArgs(nProgress));
                        }
                    }

                    lineImage.UnlockBits(lineData);

                    // The scatter is repainted and the count image is drawn clipped to the
                    // triangle. Nearest-neighbor interpolation keeps each count pixel's color
                    // exact.
                    using (Graphics g = Graphics.FromImage(scatter))
                    {
                        g.FillRectangle(_outsideBGBrush, scatterRect);
                        g.FillPolygon(_insideBGBrush, plotBounds);

                        GraphicsPath plotRange = new GraphicsPath();
                        plotRange.AddPolygon(plotBounds);
                        g.SetClip(plotRange);
                        g.InterpolationMode = InterpolationMode.NearestNeighbor;
                        g.DrawImage(lineImage, 0, 0);
                    }
                }
            }

            // Compound marks need concentration data, because they are placed from the
            // identification's concentrations.
            if ((_dispSettingsProp.Identify && hasConcentration) && (dataPHProp.IdentificationList.Count > 0))
                // ‰Šú‚ÌŠÃŽš‚ð•`‰æ‚·‚é
                DrawThreeAxisCompounds(scatter, imageA, imageB, imageC, plotBounds, fSlope, nWidth, nHeight, offset, viewPath, rateX, rateY);

            // The axes and graph area are drawn after the points and marks, so they sit on top of
            // them.
            DrawThreeAxisGraphArea(scatter, plotBounds, imageA, imageB, imageC, map.ThreeAxisScale);


            // “Iˆ—Ahistogram¶¬
            Rectangle histogramRect = GetSumHistogramPlotBounds(histogram);
            // scale is the sum range per histogram column and binsSize is its ceiling, at least 1.
            // Example: sums from 10 to 60 with 101 columns give scale 0.5 and binsSize 1. Sum 60
            // falls in bin 50, and column 100 reads bin (int)(100*0.5/1)=50, so the range
            // stretches across the width.
            float scale = (float)((maxSumIntensity - minSumIntensity) / (histogramRect.Width - 1));
            int binsSize = Math.Max(1, (int)Math.Ceiling((double)scale));

            int[] binCounts = new int[histogramRect.Width];
            foreach (double sumIntensity in sumIntensities)
            {
                // Rounded to the nearest bin; with binsSize at least scale this stays below
                // binCounts.Length.
                int index = (int)((sumIntensity - minSumIntensity) / binsSize + 0.5);
                binCounts[index]++;
            }
            int scaleMax = 0;
            foreach (int count in binCounts)
                scaleMax = Math.Max(count, scaleMax);
            // The tallest bin is raised by 10% so the peak stays below the top edge.
            scaleMax = (int)(scaleMax * 1.1);

            using (Graphics g = Graphics.FromImage(histogram))
            {
                g.FillRectangle(_insideBGBrush, 0, 0, histogramRect.Width, histogramRect.Height);

                // With no counted sums, scaleMax stays 0 and only the background fill is drawn.
                if (0 < scaleMax)
                {
                    for (int i = 0; i < binCounts.Length; i++)
                    {
                        int iPlot = binCounts[(int)(i * scale / binsSize)];
                        // Each column's bar height is its count over scaleMax, rounded to whole
                        // pixels. The bar is drawn up from the bottom row.
                        int y = (int)((histogramRect.Height - 1) * iPlot / scaleMax + 0.5);
                        g.DrawLine(_forePen, i, histogramRect.Height - 1, i, histogramRect.Height - y - 1);
                    }
                }
            }
            // With no accepted pixels, the sentinel extremes are replaced by 0 before they are
            // stored on the map.
            if (sumIntensities.Count == 0)
            {
                maxSumIntensity = minSumIntensity = 0;
            }
            map.MaxSumIntensity = maxSumIntensity;
            map.MinSumIntensity = minSumIntensity;

            return true;
        }

        /// <summary>
        /// Places one mark per identification whose concentrations include all three elements. The
        /// position uses the same fraction formula as the main loop, without the int rounding. A
        /// mark is skipped if its unscaled point lies outside the view triangle. Otherwise it is
        /// mapped through offset and rateX/rateY to the screen and drawn in the rectangle from
        /// CompoundRect.
        /// </summary>
        void DrawThreeAxisCompounds(Bitmap scatter, MAImageProp imageA, MAImageProp imageB, MAImageProp imageC, Point[] vertexes, float fSlope, int nWidthT, int nHeightT, Point offset, GraphicsPath viewPath, double rateX, double rateY)
        {
            using (Graphics g = Graphics.FromImage(scatter))
            {
                foreach (IdentificationProp identification in (base.DataListProp as DataPHListProp).IdentificationList)
                {
                    if (identification.ConcList.Count == 0 ||
                        !identification.ConcList.ContainsKey(imageA.Element) ||
                        !identification.ConcList.ContainsKey(imageB.Element) ||
                        !identification.ConcList.ContainsKey(imageC.Element))
                        continue;

                    double a = identification.ConcList[imageA.Element];
                    double b = identification.ConcList[imageB.Element];
                    double c = identification.ConcList[imageC.Element];
                    double sum = a + b + c;
                    Image imgCompound = DataMAUtility.DrawMarkShape(identification.MarkShape, identification.MarkColor);
                    float yTPos = (float)(vertexes[1].Y - (nHeightT - 1.0) * a / sum);
                    float xTPos = (float)(vertexes[2].X + fSlope * (vertexes[1].Y - yTPos) + (nWidthT - 1.0) * b / sum);

                    if (!viewPath.IsVisible(xTPos, yTPos))
                        continue;

                    Rectangle rectCompound = CompoundRect((int)((xTPos - vertexes[2].X + offset.X) * rateX + vertexes[2].X),
                                                            (int)((yTPos - vertexes[0].Y + offset.Y) * rateY + vertexes[0].Y));
                    g.DrawImage(imgCompound, rectCompound);
                }
            }
        }


        /// <summary>
        /// ‚RŽŽ‚Ì•Ð•ûŒŒ‚¨‚æ‚ÑŽU•z}•`‰æiƒ‰ƒCƒ“Žæ‚èj
        /// </summary>
        /// <param name="scatter">ŽU•z}•`‰æ—p‚Ì‰æ‘œ</param>
        /// <param name="histogram">—~Ï“x‚r‚t‚l•`‰æ—p‚Ì‰æ‘œ</param>
        /// <returns>true: ³Œ³Iˆ—Ipat-trueA/Bins-false \cell-true</returns>
        public bool DrawThreeAxisImagesPL(Bitmap scatter, Bitmap histogram)
        {
            // Clears any earlier cancel, the same as in DrawThreeAxisImages.
            lock (this)
            {
                _threeAxisCancel = false;
            }
            DataPHListProp dataPHProp = base.DataListProp as DataPHListProp;
            // The line map is always used here, and only its partial lines decide which pixels are
            // plotted.
            PhaseMapProp map = dataPHProp.LineMap;

            // The histogram gets only the outside background in this mode. No sum histogram is
            // built.
            using (Graphics g = Graphics.FromImage(histogram))
            {
                g.FillRectangle(_outsideBGBrush, 0, 0, histogram.Width, histogram.Height);
            }

            MAImageProp imageA;
            MAImageProp imageB;
            MAImageProp imageC;
            if (!dataPHProp.GetThreeAxisImages(map.ThreeAxisAssigned, out imageA, out imageB, out imageC))
            {
                using (Graphics g = Graphics.FromImage(scatter))
                {
                    g.FillRectangle(_outsideBGBrush, 0, 0, scatter.Width, scatter.Height);
                }
                return false;
            }

            Point[] plotBounds = GetThreeAxisPlotBounds(scatter);
            int nWidth = plotBounds[1].X - plotBounds[2].X;
            int nHeight = plotBounds[1].Y - plotBounds[0].Y;
            float fSlope = nWidth / (2 * (float)nHeight);
            Rectangle scatterRect = new Rectangle(0, 0, scatter.Width, scatter.Height);

            using (Graphics g = Graphics.FromImage(scatter))
            {
                g.FillRectangle(_outsideBGBrush, scatterRect);
                g.FillPolygon(_insideBGBrush, plotBounds);
            }

            Point[] viewBounds = GetThreeAxisViewBounds(map, plotBounds);
            GraphicsPath viewPath = new GraphicsPath();
            viewPath.AddPolygon(viewBounds);
            Point offset = new Point(plotBounds[2].X - viewBounds[2].X, plotBounds[0].Y - viewBounds[0].Y);
            double rateX = (double)(plotBounds[2].X - plotBounds[1].X - 1) / (double)(viewBounds[2].X - viewBounds[1].X - 1);
            double rateY = (double)(plotBounds[1].Y - plotBounds[0].Y - 1) / (double)(viewBounds[1].Y - viewBounds[0].Y - 1);

            List<PartialLinePlots> everyLinePlots = new List<PartialLinePlots>();
            bool hasConcentration = dataPHProp.HasConcentration;

            // ŽU•z}‚Ì•`‰æ
            BitmapData scatterData = scatter.LockBits(scatterRect, ImageLockMode.ReadWrite, scatter.PixelFormat);
            for (int y = 0; y < imageA.DataSize.Height; y++)
            {
                for (int x = 0; x < imageA.DataSize.Width; x++)
                {
                    PartialLineProp lp = null;
                    // The first partial line in list order whose style isn't None and whose
                    // outline contains the pixel owns it. Later lines never get a pixel an earlier
                    // line already covers.
                    foreach (PartialLineProp l in map.PartialLines)
                    {
                        if (l.PlotStyle != LinePlotStyle.None &&
                            PixelIsOutlineVisible(l, x, y))
                        {
                            lp = l;
                            break;
                        }
                    }
                    if (lp != null)
                    {
                        float aValue = imageA.GetDataAt(x, y, hasConcentration);
                        float bValue = imageB.GetDataAt(x, y, hasConcentration);
                        float cValue = imageC.GetDataAt(x, y, hasConcentration);

                        double dSum = aValue + bValue + cValue;
                        if (dSum < Double.Epsilon) // max(dSum) = 0
                            continue;

                        // The rounding differs from DrawThreeAxisImages: this uses nHeight and
                        // nWidth instead of the size minus 1, adds 0.5, and truncates to int
                        // before the view transform and again after it. The same fractions can
                        // therefore land a pixel or so away from the other method.
                        int bYPos = (int)(plotBounds[1].Y - nHeight * aValue / dSum + 0.5);
                        int bXPos = (int)(plotBounds[2].X + fSlope * (plotBounds[1].Y - bYPos) + nWidth * bValue / dSum + 0.5);
                        bXPos = (int)((bXPos - plotBounds[2].X + offset.X) * rateX + plotBounds[2].X);
                        bYPos = (int)((bYPos - plotBounds[0].Y + offset.Y) * rateY + plotBounds[0].Y);

                        if (bYPos < plotBounds[0].Y || plotBounds[1].Y < bYPos)
                        // xŽ²ŠO
                            continue;

                        int r = (int)((bYPos - plotBounds[0].Y) / Math.Sqrt(3) + 1);
                        if (bXPos < plotBounds[0].X - r || plotBounds[0].X + r < bXPos)
                        // yŽ²ŠO
                            continue;

                        SetPixel(scatterData, bXPos, bYPos, lp.LineColor);

                        // Line-style pixels are stored in row-by-row scan order. The polyline
                        // drawn later joins consecutive points in that order.
                        if (lp.PlotStyle == LinePlotStyle.Line)
                        {
                            // Mö‰æ‘f‚¾‚¯‚Å‚È‚­AŽU•z}‚Ì•`‰æ‚Í•K—v‚È‚Ì‚Å‚±‚±‚Å”’l‚ðŽæ‚Á‚Ä‚¨‚«‚½‚¢
                            PartialLinePlots plotStock = null;
                            // A linear search finds this line's existing collector, and a new
                            // collector is made the first time the line is seen.
                            foreach (PartialLinePlots l in everyLinePlots)
                            {
                                if (l.lineProp == lp)
                                {
                                    plotStock = l;
                                    break;
                                }
                            }
                            if (plotStock == null)
                            {
                                plotStock = new PartialLinePlots();
                                plotStock.lineProp = lp;
                                everyLinePlots.Add(plotStock);
                            }

                            plotStock.imagePoints.Add(new Point(x, y));
                            plotStock.plotPoints.Add(new Point(bXPos, bYPos));
                        }
                    }
                }

                // Same per-row cancel check as the main method. The steps after the loop still
                // run.
                lock (this)
                {
                    if (_threeAxisCancel)
                        break;
                }

                if (this.ThreeAxisReportProgress != null)
                {
                    // This method has a single pass, so progress runs from 0 to 100.
                    int nProgress = (int)(((double)y + 1) / (double)imageA.DataSize.Height * 100.0);
                    // iŠK‚²‚Æ‚ÖifŽæ“¾‹y‚Ñ•`‰æj
                    this.ThreeAxisReportProgress(this, new ReportProgressEventArgs(nProgress));
                }
            }
            scatter.UnlockBits(scatterData);

            // •`‰æŒã
            if ((_dispSettingsProp.Identify && hasConcentration) && (dataPHProp.IdentificationList.Count > 0))     // ‰Šú‚ÌŠÃŽš‚ð•`‰æ‚·‚é
                DrawThreeAxisCompounds(scatter, imageA, imageB, imageC, plotBounds, fSlope, nWidth, nHeight, offset, viewPath, rateX, rateY);

            DrawThreeAxisGraphArea(scatter, plotBounds, imageA, imageB, imageC, map.ThreeAxisScale);

            // The connecting segments are drawn after the axes so they stay visible on top. A line
            // with fewer than two points gets no segment.
            using (Graphics g = Graphics.FromImage(scatter))
            {
                foreach (PartialLinePlots pls in everyLinePlots)
                {
                    using (Pen pen = new Pen(pls.lineProp.LineColor))
                    {
                        for (int i = 0; i < pls.plotPoints.Count - 1; i++)
                        {
                            g.DrawLine(pen, pls.plotPoints[i], pls.plotPoints[i + 1]);
                        }
                    }
                }
            }

            return true;
        }


        #endregion

        #region ‚RŽŽ‚ÉŠÖ‚·‚éÀ•W•ÏŠ·—pƒƒ\ƒbƒh

        /// <summary>
        /// xyÀ•W‚ðŽU•z}‚Ì‚p‚rŽ²Àã‚Ì•ƒˆÊ’u‚É•ÏŠ·
        /// </summary>
        /// <param name="p">ŽU•z}ã‚Ìƒ}ƒEƒXÀ•W</param>
        /// <param name="map"></param>
        /// <param name="scatter">ŽU•z}</param>
        /// <returns>0-A1-B2-C‚Ì•ƒ”ä—¦</returns>
        public float[] PointToThreeAxisScatter(Point p, PhaseMapProp map, Bitmap scatter)
        {
            // Reverses PointToThreeAxisScreen. It first undoes the view transform (divide by the
            // rate, remove the offset), then solves the fraction formulas for A and B. C is set to
            // 1 minus the other two, so the three always sum to 1. A point outside the triangle
            // gives values outside 0–1. Since only the int-truncated screen point is reversed, the
            // result matches the input fractions only approximately.
            Point[] plotBounds = GetThreeAxisPlotBounds(scatter);
            int nWidth = plotBounds[1].X - plotBounds[2].X;
            int nHeight = plotBounds[1].Y - plotBounds[0].Y;
            float fSlope = nWidth / (2 * (float)nHeight);
            Point[] viewBounds = GetThreeAxisViewBounds(map, plotBounds);
            Point offset = new Point(plotBounds[2].X - viewBounds[2].X, plotBounds[0].Y - viewBounds[0].Y);
            double rateX = (double)(plotBounds[2].X - plotBounds[1].X - 1) / (double)(viewBounds[2].X - viewBounds[1].X - 1);
            double rateY = (double)(plotBounds[1].Y - plotBounds[0].Y - 1) / (double)(viewBounds[1].Y - viewBounds[0].Y - 1);
            float x = (float)((p.X - plotBounds[2].X) / rateX + plotBounds[2].X - offset.X);      // Am‚P‚UˆÚ“®‚·‚éÛ‚Ì•âê
            float y = (float)((p.Y - plotBounds[0].Y) / rateY + plotBounds[0].Y - offset.Y);      // Am‚P‚UˆÚ“®‚·‚éÛ‚Ì•âê
            float[] wRatio = new float[3];
            wRatio[0] = (plotBounds[1].Y - y) / (nHeight - 1);
            wRatio[1] = (x - plotBounds[2].X - fSlope * (plotBounds[1].Y - y)) / (nWidth - 1);
            wRatio[2] = 1 - wRatio[0] - wRatio[1];
            return wRatio;
        }

        /// <summary>
        /// 3è®ˆÊ’u‚ðŽU•z}ã‚Ì”ä—¦‚ÉŠÛ‚ß‚é
        /// ˆÓ}‚µ‚È‚¢—m“x‚ÅŠÛ‚ß‚ç‚ê‚éB
        /// ”ä—¦‚Í‚ÌŠÛ‚ßŒë·‚Ì•ª‚¾‚¯“_‚ª“®‚­‚Ì‚ÌŒŸØ—p
        /// </summary>
        /// <param name="p">ŽU•z}ã‚Ìƒ}ƒEƒXÀ•W</param>
        /// <param name="map">”_—Ìƒ}ƒbƒv</param>
        /// <param name="scatter">ŽU•z}</param>
        /// <returns>0-A1-B2-C‚Ì•ƒ”ä—¦</returns>
        public Point PointToThreeAxisScreen(float[] p, PhaseMapProp map, Bitmap scatter)
        {
            return PointToThreeAxisScreen(p, map, scatter.Size);
        }

        /// <summary>
        /// 3è®ˆÊ’u‚ðŽU•z}ã‚Ì”ä—¦‚ÉŠÛ‚ß‚é
        /// ˆÓ}‚µ‚È‚¢—m“x‚ÅŠÛ‚ß‚ç‚ê‚éB
        /// ”ä—¦‚Í‚ÌŠÛ‚ßŒë·‚Ì•ª‚¾‚¯“_‚ª“®‚­‚Ì‚ÌŒŸØ—p
        /// iPointToThreeAxisScreen‚ÌŠÖ‘—pj
        /// </summary>
        /// <param name="p">ŽU•z}ã‚Ìƒ}ƒEƒXÀ•W</param>
        /// <param name="map">”_—Ìƒ}ƒbƒv</param>
        /// <param name="size">ŽU•z}‚ÌƒTƒCƒY</param>
        /// <returns>0-A1-B2-C‚Ì•ƒ”ä—¦</returns>
        public Point PointToThreeAxisScreen(float[] p, PhaseMapProp map, Size size)
        {
            Point[] plotBounds = GetThreeAxisPlotBounds(size);
            int nWidth = plotBounds[1].X - plotBounds[2].X;
            int nHeight = plotBounds[1].Y - plotBounds[0].Y;
            float fSlope = nWidth / (2 * (float)nHeight);
            Point[] viewBounds = GetThreeAxisViewBounds(map, plotBounds);
            Point offset = new Point(plotBounds[2].X - viewBounds[2].X, plotBounds[0].Y - viewBounds[0].Y);
            double rateX = (double)(plotBounds[2].X - plotBounds[1].X - 1) / (double)(viewBounds[2].X - viewBounds[1].X - 1);
            double rateY = (double)(plotBounds[1].Y - plotBounds[0].Y - 1) / (double)(viewBounds[1].Y - viewBounds[0].Y - 1);
            // Only p[0] (A) and p[1] (B) are read. C is implied by the other two. Example: p = {1,
            // 0, 0} gives yTPos = bottom − (nHeight−1), one row below the apex. The point is then
            // scaled into the current zoom, and the int casts truncate.
            float yTPos = (float)(plotBounds[1].Y - (nHeight - 1.0) * p[0]);
            float xTPos = (float)(plotBounds[2].X + fSlope * (plotBounds[1].Y - yTPos) + (nWidth - 1.0) * p[1]);
            return new Point((int)((xTPos - plotBounds[2].X + offset.X) * rateX + plotBounds[2].X),
                                (int)((yTPos - plotBounds[0].Y + offset.Y) * rateY + plotBounds[0].Y));
        }

        /// <summary>
        /// Uses the map's scale so that drawing and point conversion share the same view triangle.
        /// </summary>
        private Point[] GetThreeAxisViewBounds(PhaseMapProp phaseMap, Point[] plotBounds)
        {
            return GetThreeAxisViewBounds(phaseMap.ThreeAxisScale, plotBounds);
        }

        /// <summary>
        /// The scale values are percentages. [0] is the view's top vertex at AMax, [2] its
        /// bottom-left vertex at AMin, and both move right by BMin of the width. [1] mirrors [2]
        /// about [0].X on the same row. Example: AMax 100, AMin 0 and BMin 0 give the full
        /// triangle. AMax 50 gives a triangle half as high with its apex at width/4, which
        /// rateX/rateY then stretch by about 2.
        /// </summary>
        public Point[] GetThreeAxisViewBounds(ThreeAxisScale scale, Point[] plotBounds)
        {
            Point[] viewBounds = new Point[3];
            double aMax = scale.AMaxIntensity / 100f;
            double aMin = scale.AMinIntensity / 100f;
            double bMin = scale.BMinIntensity / 100f;
            int left = plotBounds[2].X;
            int top = plotBounds[0].Y;
            int width = plotBounds[1].X - plotBounds[2].X;
            int height = plotBounds[1].Y - plotBounds[0].Y;
            viewBounds[0].X = (int)(left + width * aMax / 2.0 + width * bMin);
            viewBounds[0].Y = (int)(top + height * (1.0 - aMax));
            viewBounds[2].X = (int)(left + width * aMin / 2.0 + width * bMin);
            viewBounds[2].Y = (int)(top + height * (1.0 - aMin));
            viewBounds[1].X = viewBounds[0].X + (viewBounds[0].X - viewBounds[2].X - 1);
            viewBounds[1].Y = viewBounds[2].Y;
            return viewBounds;
        }

        /// <summary>
        /// Computes the plot bounds for this bitmap and passes them, with the given view bounds, to
        /// the overload that fills the min/max outputs.
        /// </summary>
        public void GetThreeAxisViewBounds(Bitmap scatter, Point[] viewBounds, out float aMin, out float aMax, out float bMin, out float bMax, out float cMin, out float cMax)
        {
            Point[] plotBounds = GetThreeAxisPlotBounds(scatter);
            GetThreeAxisViewBounds(plotBounds, viewBounds, out aMin, out aMax, out bMin, out bMax, out cMin, out cMax);
        }

        #endregion

        /// <summary>
        /// 3ŽŽƒ‰ƒCƒ“ŽæXFƒ‰ƒCƒ“Žæ“¾—p
        /// </summary>
        private class PartialLinePlots
        {
            // ƒvƒƒbƒg’læ“¾“_‚ÌŒãˆ——p
            public PartialLineProp lineProp;
            /// <summary>
            /// plotPoints and imagePoints grow together, so index i of each describes the same
            /// pixel: its screen point and its image coordinate.
            /// </summary>
            public List<Point> plotPoints = new List<Point>();

            // ‚¨‚¨‚æ‚»‚Ì’l•\Ž¦—p
            public List<Point> imagePoints = new List<Point>();
        }

        /// <summary>
        /// 3»Ž²ƒ}ƒbƒv‚ð•`‰æ‚·‚é
        /// </summary>
        /// <param name="r">•`‰æ—̈æ</param>
        /// <param name="map">•`‰æ‚·‚é”_—Ìƒ}ƒbƒv</param>
        /// <param name="no">•ƒ‚Ì”</param>
        /// <returns>•`‰æ‚³‚ê‚½Image</returns>
        public Image MakeThreeAxisMiniatureImage(Rectangle r, PhaseMapProp map, int no)
        {
            // Indices 0, 1 and 2 pick the first, second or third assigned element name. Any other
            // value leaves the name empty.
            String name = String.Empty;
            switch (no)
            {
                case 0:
                    name = map.ThreeAxisAssigned.Name1;
                    break;
                case 1:
                    name = map.ThreeAxisAssigned.Name2;
                    break;
                case 2:
                    name = map.ThreeAxisAssigned.Name3;
                    break;
            }

            // A new bitmap of the rectangle's size is returned, and the caller is responsible for
            // disposing it.
            Bitmap im = new Bitmap(r.Width, r.Height);
            using (Graphics g = Graphics.FromImage(im))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;

                DrawMiniatureImage(g, r, name);
            }

            return im;
        }

        #endregion      // 3”_—Ìƒf[ƒ^

    }
}
