/*
 * Builds phase maps from element-map data. Each phase is a set of areas: a value range on one map,
 * a polygon in a two-map plot, or a polygon in a three-map triangle. A pixel belongs to a phase
 * when its values fall in any (Or) or all (And) of its areas. Each area polygon is first filled
 * white into a lookup bitmap, so testing a pixel means reading one lookup pixel at the pixel's
 * mapped data position. UpdatePhaseImage paints one phase in phase-map coordinates,
 * MakeAllPhaseImage runs it for every phase of a map, and the DT path paints all phases of a map
 * into a caller's bitmap in MA-image coordinates. Scans cover only the bounding box of the
 * analyzing area, poll a cancel flag under lock(this) after each row, and report progress through
 * handler delegates.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Calvetix.XB.Epma.Data.PHProps;

namespace Calvetix.XB.Epma.Data
{
    public partial class DataPHList : DataList
    {
        /// <summary>
        /// Maps a point in phase-map data coordinates into the centred plot rectangle of image. The
        /// multiply comes before the divide, and the integer division truncates: with a data width
        /// of 200 and a plot 300 wide starting at 0, p.X = 1 gives 300 / 200 = 1.
        /// </summary>
        public Point PointToPhaseMapScreen(Point p, Bitmap image)
        {
            DataPHListProp listProp = DataListProp as DataPHListProp;

            Rectangle bounds = GetPhaseMapPlotBounds(listProp.PhaseMapWidth, listProp.PhaseMapHeight, image);
            return new Point
            {
                X = p.X * bounds.Width / listProp.PhaseMapWidth + bounds.Left,
                Y = p.Y * bounds.Height / listProp.PhaseMapHeight + bounds.Top
            };
        }

        /// <summary>
        /// Returns the largest rectangle with the data's aspect ratio that fits inside the bitmap,
        /// centred, by computing letterbox or pillarbox margins in a Padding.
        /// </summary>
        public Rectangle GetPhaseMapPlotBounds(int dataWidth, int dataHeight, Bitmap phaseMap)
        {
            Padding bounds = new Padding();
            double aspectRatio = (double)dataWidth / dataHeight;
            // The bitmap is relatively narrower than the data, so the plot uses the full width
            // with margins above and below. For data 200x100 in a 300x300 bitmap: plotHeight 150,
            // Top 75, Bottom 75, giving (0,75)-(300,225).
            if ((double)phaseMap.Width / phaseMap.Height < aspectRatio)
            {
                int plotHeight = (int)((double)phaseMap.Width * dataHeight / dataWidth + 0.5);
                bounds.Top = (int)((phaseMap.Height - plotHeight) / 2.0 + 0.5);
                // Bottom is taken as the remainder rather than rounded on its own, so Top + plot +
                // Bottom always equals the bitmap height, even when the spare space is odd.
                bounds.Bottom = phaseMap.Height - (bounds.Top + plotHeight);
            }
            else
            {
                // Otherwise the plot uses the full height. For data 100x200 in a 300x300 bitmap:
                // plotWidth 150, with Left and Right margins of 75 each.
                int plotWidth = (int)((double)phaseMap.Height * dataWidth / dataHeight + 0.5);
                bounds.Left = (int)((phaseMap.Width - plotWidth) / 2.0 + 0.5);
                bounds.Right = phaseMap.Width - (bounds.Left + plotWidth);
            }
            return Rectangle.FromLTRB(bounds.Left, bounds.Top,
                            phaseMap.Width - bounds.Right, phaseMap.Height - bounds.Bottom);
        }

        /// <summary>
        /// Passes PhaseMapReportProgress so that per-row progress is raised.
        /// </summary>
        public void UpdatePhaseImage(int mapNo, PhaseProp phase)
        {
            UpdatePhaseImage(mapNo, phase, PhaseMapReportProgress);
        }

        /// <summary>
        /// Replaces phase.PhaseImage with a freshly painted 32bpp image of the whole phase map,
        /// disposing the old one first. It also sets phase.AreaRatio. Pixels are painted only
        /// inside the analyzing area of map mapNo, and only where the phase's areas match under its
        /// Or/And selection.
        /// </summary>
        public void UpdatePhaseImage(int mapNo, PhaseProp phase, EventHandler<ReportProgressEventArgs> reportHandler)
        {
            if (phase.PhaseImage != null)
            {
                phase.PhaseImage.Dispose();
                phase.PhaseImage = null;
            }
            // With no areas, the phase ends with a null PhaseImage and a ratio of 0, so readers of
            // PhaseImage must allow null.
            if (phase.AreaList.Count < 1)
            {
                phase.AreaRatio = 0f;
                return;
            }

            DataPHListProp listProp = DataListProp as DataPHListProp;
            PhaseMapProp phaseMap = listProp.PhaseMapList[mapNo];

            // 解析領域を得る
            GraphicsPath areaPath = GetAnalyzingArea(listProp, phaseMap);
            // Ceiling rounds the float bounds outward to whole pixels, so the scan covers every
            // pixel the path touches.
            Rectangle pathBounds = Rectangle.Ceiling(areaPath.GetBounds());

            PhaseSelection selection = phase.Selection;
            bool hasConcentration = listProp.HasConcentration;
            Color phaseColor = phase.Color;
            int areaCount = 0;

            // The image spans the whole map at 4 bytes per pixel, which is the layout PlotPixel
            // writes. Only pixels inside pathBounds are ever written here.
            Bitmap phaseImage = new Bitmap(listProp.PhaseMapWidth, listProp.PhaseMapHeight, PixelFormat.Format32bppArgb);
            // The data written covers pathBounds only, so Scan0 is the box's top-left pixel and not (0,0).
            BitmapData pImageLock = phaseImage.LockBits(new Rectangle(Point.Empty, phaseImage.Size), ImageLockMode.ReadWrite, phaseImage.PixelFormat);
            BitmapData pImageData = RegionOf(pImageLock, pathBounds);

            // Holds one lookup bitmap per area, index-aligned with AreaList. All of them stay
            // locked for the whole scan.
            Bitmap[] areaImage = new Bitmap[phase.AreaList.Count];
            BitmapData[] aImageData = new BitmapData[phase.AreaList.Count];
            for (int i = 0; i < phase.AreaList.Count; i++)
            {
                PhaseAreaProp area = phase.AreaList[i];
                CombinationProp elements = area.Elements;

                if (elements.IsHistogram)
                {
                    // A histogram area tests a value range directly and never reads its lookup.
                    // The 1x1 bitmap only keeps the slot filled for the lock and unlock steps.
                    areaImage[i] = new Bitmap(1, 1);
                }
                else if (elements.IsTwoAxis)
                {
                    MAImageProp mapX, mapY;
                    listProp.GetTwoAxisImages(elements, out mapX, out mapY);

                    GraphicsPath path = new GraphicsPath();
                    int w = 0, h = 0;
                    PointF[] points = new PointF[area.Count];
                    for (int j = 0; j < points.Length; j++)
                    {
                        // Area vertices are numbered from 1. Scaling by StepC matches the same
                        // StepC scaling that UpdateAreaImage applies to pixel values, and w and h
                        // track the largest vertex plus one so that every vertex lies inside the
                        // bitmap.
                        points[j] = area.GetPointXY(j + 1);

                        if (mapX != null && mapY != null)
                        {
                            points[j].X *= mapX.StepC;
                            points[j].Y *= mapY.StepC;
                        }
                        w = (int)Math.Max(w, 1 + points[j].X);
                        h = (int)Math.Max(h, 1 + points[j].Y);
                    }
                    path.AddPolygon(points);

                    // Limits the lookup to under 100,000,000 bytes of 24bpp pixels. A polygon
                    // reaching 6000 by 6000 would need 108,000,000, so it gets a 1x1 bitmap
                    // instead, and UpdateAreaImage then tests that area with
                    // GraphicsPath.IsVisible.
                    if (w * h * 3 < 100000000)
                    {
                        areaImage[i] = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                        using (Graphics g = Graphics.FromImage(areaImage[i]))
                        {
                            g.FillPath(Brushes.White, path);
                        }
                    }
                    else
                    {
                        areaImage[i] = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
                    }
                }
                else
                {
                    GraphicsPath path = new GraphicsPath();
                    ThreeAxisScale threeAxis = phaseMap.ThreeAxisScale;
                    phaseMap.ThreeAxisScale = new ThreeAxisScale(0f, 100f, 0f);    // dummy
                    PointF[] points = new PointF[area.Count];
                    for (int j = 0; j < points.Length; j++)
                    {
                        points[j] = PointToThreeAxisScreen(area.GetPointABC(j + 1), phaseMap, new Size(300, 300));
                    }
                    path.AddPolygon(points);
                    phaseMap.ThreeAxisScale = threeAxis;
                    areaImage[i] = new Bitmap(300, 300, PixelFormat.Format24bppRgb);
                    using (Graphics g = Graphics.FromImage(areaImage[i]))
                    {
                        g.FillPath(Brushes.White, path);
                    }
                }
                // Locked as 24bpp ReadWrite. Each lookup stays locked until after the scan and is
                // unlocked before it is disposed.
                aImageData[i] = areaImage[i].LockBits(
                            new Rectangle(0, 0, areaImage[i].Width, areaImage[i].Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            }

            // Builds a white mask of the analyzing area. In PartialArea mode, pixels inside the
            // bounding box but outside the polygon are skipped by reading this mask.
            Bitmap visibleImage = new Bitmap(listProp.PhaseMapWidth, listProp.PhaseMapHeight, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(visibleImage))
            {
                g.FillPath(Brushes.White, areaPath);
            }
            BitmapData vImageData = visibleImage.LockBits(new Rectangle(new Point(0, 0), visibleImage.Size),
                                                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // j is the row (y) and k the column (x). Pixels outside pathBounds are never written.
            for (int j = pathBounds.Top; j < pathBounds.Bottom; j++)
            {
                for (int k = pathBounds.Left; k < pathBounds.Right; k++)
                {
                    if (phaseMap.AnalyzeMode == AnalyzeMode.PartialArea && !PixelIsVisible(vImageData, k, j))
                    {
                        continue;
                    }
                    // Or: the first area containing the pixel paints it and counts it once. The
                    // break stops a pixel from being counted twice where areas overlap.
                    if (selection == PhaseSelection.Or)
                    {
                        for (int i = 0; i < phase.AreaList.Count; i++)
                        {
                            if (UpdateAreaImage(k, j, pImageData, pathBounds, phase.AreaList[i], listProp, hasConcentration,
                                                                aImageData[i], phaseColor, selection))
                            {
                                areaCount++;
                                break; // for (int i ...)
                            }
                        }
                    }
                    else
                    {
                        // And: the first area is tested with Or so it paints and counts. Each
                        // later area is then tested with And, and the first miss uncounts and
                        // clears the pixel and stops.
                        if (UpdateAreaImage(k, j, pImageData, pathBounds, phase.AreaList[0], listProp, hasConcentration,
                                                                aImageData[0], phaseColor, PhaseSelection.Or))
                        {
                            areaCount++;
                            for (int i = 1; i < phase.AreaList.Count; i++)
                            {
                                if (!UpdateAreaImage(k, j, pImageData, pathBounds, phase.AreaList[i], listProp, hasConcentration,
                                                                    aImageData[i], phaseColor, selection))
                                {
                                    areaCount--;
                                    // Histogram misses return false without touching the pixel, so
                                    // this clear is what removes the first area's colour in every
                                    // case. Two- and three-axis misses under And also clear the
                                    // pixel inside UpdateAreaImage.
                                    SetPixel(pImageData, k - pathBounds.Left, j - pathBounds.Top, Color.Transparent);
                                    break; // for (int i ...)
                                }
                            }
                        }
                    }
                }
                // The flag is read under the same lock used when it is reset. It is checked once
                // per row, so a cancel leaves the remaining rows unpainted, yet the partial image
                // and count are still stored below.
                lock (this)
                {
                    if (_phaseMapCancel)
                    {
                        break; // for (int j ...)
                    }
                }
                if (reportHandler != null)
                {
                    // Progress is measured against pathBounds.Bottom, not the box height. With Top
                    // 50 and Bottom 100, the first row reports 51 and the last reports 100.
                    int percent = (int)((j + 1) / (double)pathBounds.Bottom * 100);
                    reportHandler(this, new ReportProgressEventArgs(percent));
                }
            }
            // The image is unlocked before the lookups are released and before it is handed to the
            // phase.
            phaseImage.UnlockBits(pImageLock);

            for (int i = 0; i < phase.AreaList.Count; i++)
            {
                if (aImageData[i] != null)
                {
                    areaImage[i].UnlockBits(aImageData[i]);
                    aImageData[i] = null; // Disposeで開放されるとエラー発生するので、Disposeを見送って此処で開放。
                }
                areaImage[i].Dispose();
            }
            visibleImage.UnlockBits(vImageData);
            visibleImage.Dispose();
            areaPath.Dispose();

            phase.PhaseImage = phaseImage;
            // The ratio is a percentage of the whole map, not of the analyzing area: 2,500
            // matching pixels in a 100x100 map give 25.
            phase.AreaRatio = (float)areaCount / (phaseImage.Width * phaseImage.Height) * 100f;
        }

        /// <summary>
        /// Tests data pixel (x,y) against one area. On a match it paints phaseColor at (x -
        /// lockBounds.Left, y - lockBounds.Top) in imageData and returns true. It returns false
        /// when the needed maps are missing or the pixel lies outside the area. Under And, two- and
        /// three-axis misses also clear the pixel to transparent.
        /// </summary>
        private bool UpdateAreaImage(int x, int y,
                BitmapData imageData, Rectangle lockBounds, PhaseAreaProp area, DataPHListProp listProp, bool hasConcentration,
                BitmapData areaData, Color phaseColor, PhaseSelection selection)
        {
            bool plotted = false;

            CombinationProp elements = area.Elements;
            if (elements.IsHistogram)
            {
                // ヒストグラム解析
                MAImageProp mapR = listProp.GetMAImageProp(elements.Name1);
                if (mapR == null || mapR.DataMA == null)
                {
                    return false;
                }
                float v = mapR.GetDataAt(x, y, hasConcentration);
                // The range is inclusive at both ends: with bounds 10 and 20, the values 10 and 20
                // pass and 20.5 fails.
                if (v < area[1, Axis.X] || area[2, Axis.X] < v)
                {
                    return false;
                }
                SetPixel(imageData, x - lockBounds.Left, y - lockBounds.Top, phaseColor);
                plotted = true;
            }
            else if (elements.IsTwoAxis)
            {
                // 二次元解析
                MAImageProp mapX, mapY;
                if (!listProp.GetTwoAxisImages(elements, out mapX, out mapY))
                {
                    return false;
                }

                bool visible;
                // A real lookup bitmap has width + height above 2. The 1x1 bitmap from the size
                // limit gives exactly 2 and falls through to the polygon test.
                if (areaData.Width + areaData.Height > 2)
                {
                    // The value is scaled by StepC and rounded to the nearest lookup pixel, the
                    // same way the vertices were scaled when the bitmap was drawn: 12.3 with StepC
                    // 10 reads column 123.
                    int v1 = (int)(0.5 + mapX.GetDataAt(x, y, hasConcentration) * mapX.StepC);
                    int v2 = (int)(0.5 + mapY.GetDataAt(x, y, hasConcentration) * mapY.StepC);
                    visible = PixelIsVisible(areaData, v1, v2);
                }
                else
                {
                    // The fallback builds the polygon from unscaled vertices and tests the raw
                    // values, avoiding the large bitmap. The path is rebuilt for every pixel.
                    GraphicsPath path = new GraphicsPath();
                    PointF[] points = new PointF[area.Count];
                    for (int j = 0; j < points.Length; j++)
                    {
                        points[j] = area.GetPointXY(j + 1);
                    }
                    path.AddPolygon(points);
                    visible = path.IsVisible(mapX.GetDataAt(x, y, hasConcentration), mapY.GetDataAt(x, y, hasConcentration));
                }

                if (visible)
                {
                    if (PlotPixel(imageData, x - lockBounds.Left, y - lockBounds.Top, phaseColor, selection))
                    {
                        plotted = true;
                    }
                }
                else if (selection == PhaseSelection.And)
                {
                    SetPixel(imageData, x - lockBounds.Left, y - lockBounds.Top, Color.Transparent);
                }
            }
            else
            {
                // 三次元解析
                MAImageProp mapA, mapB, mapC;
                if (!listProp.GetThreeAxisImages(elements, out mapA, out mapB, out mapC))
                {
                    return false;
                }

                float a = mapA.GetDataAt(x, y, hasConcentration);
                float b = mapB.GetDataAt(x, y, hasConcentration);
                float c = mapC.GetDataAt(x, y, hasConcentration);
                double total = a + b + c;

                // Rejects totals at or near zero, which keeps the divisions below finite, and
                // totals outside [RangeMin, RangeMax].
                if (total < double.Epsilon || total < area.RangeMin || area.RangeMax < total)
                {
                    return false;
                }

                //                                A: 正三角形の頂点の座標(xa,ya)、B(xb,yb)、C(xc,yc) 
                Point[] bounds = GetThreeAxisPlotBounds(new Size(300, 300));
                // width and height are the triangle's base and height, and m is the horizontal
                // shift of its left edge per pixel of height.
                int width = bounds[1].X - bounds[2].X;
                int height = bounds[1].Y - bounds[0].Y;
                double m = width / (2.0 * height);

                // a's share sets the height above the base, b's share shifts the point right, and
                // c takes the rest. For a triangle 200 wide and 173 high: a = total gives the top
                // row and left + 100, which is the apex; b = total gives the base and left + 200;
                // c = total gives the left corner.
                int ya = (int)(bounds[1].Y - height * a / total + 0.5);
                int xa = (int)(bounds[2].X + m * (bounds[1].Y - ya) + width * b / total + 0.5);

                if (PixelIsVisible(areaData, xa, ya))
                {
                    if (PlotPixel(imageData, x - lockBounds.Left, y - lockBounds.Top, phaseColor, selection))
                    {
                        plotted = true;
                    }
                }
                else if (selection == PhaseSelection.And)
                {
                    SetPixel(imageData, x - lockBounds.Left, y - lockBounds.Top, Color.Transparent);
                }
            }
            return plotted;
        }

        /// <summary>
        /// Writes plotColor as B, G, R, A at 4 bytes per pixel, so bmpData must be 32bpp. x and y
        /// are relative to Scan0 and are not range-checked, so callers must keep them inside the
        /// locked region. selection is not read, and the result is always true.
        /// </summary>
        private unsafe bool PlotPixel(BitmapData bmpData, int x, int y, Color plotColor, PhaseSelection selection)
        {
            byte* fromPtr = (byte*)bmpData.Scan0;
            int fromIndex = x * 4 + bmpData.Stride * y;

            fromPtr[fromIndex] = plotColor.B;
            fromPtr[fromIndex + 1] = plotColor.G;
            fromPtr[fromIndex + 2] = plotColor.R;
            fromPtr[fromIndex + 3] = plotColor.A;
            return true;
        }

        /// <summary>
        /// 解析領域のImageを得る
        /// </summary>
        private GraphicsPath GetAnalyzingArea(DataPHListProp listProp, PhaseMapProp phaseMap)
        {
            // Builds the analyzing area in phase-map coordinates: the PartialAreas polygon when it
            // has at least three points, otherwise the whole map rectangle. The caller disposes
            // the path.
            GraphicsPath path = new GraphicsPath();

            if (phaseMap.AnalyzeMode == AnalyzeMode.PartialArea)
            {
                // 描画領域の設定
                int n = phaseMap.PartialAreas.Count;
                if (2 < n)
                {
                    Point[] address = new Point[n];
                    for (int i = 0; i < n; i++)
                    {
                        address[i] = phaseMap.PartialAreas[i].Point;
                    }
                    path.AddPolygon(address);
                }
                else
                {
                    path.AddRectangle(new Rectangle(0, 0, listProp.PhaseMapWidth, listProp.PhaseMapHeight));
                }
            }
            else
            {
                path.AddRectangle(new Rectangle(0, 0, listProp.PhaseMapWidth, listProp.PhaseMapHeight));
            }
            path.CloseAllFigures();
            return path;
        }

        /// <summary>
        /// TwoAxisの解析領域のImageを得る
        /// </summary>
        private GraphicsPath GetAnalyzingAreaDT(DataPHListProp listProp, PhaseMapProp phaseMap)
        {
            // Builds the analyzing area in MA-image coordinates, for the DT scan. Fewer than three
            // partial points, or any other mode, gives the whole MA image.
            GraphicsPath path = new GraphicsPath();

            if (phaseMap.AnalyzeMode == AnalyzeMode.PartialArea && 2 < phaseMap.PartialAreas.Count)
            {
                int n = phaseMap.PartialAreas.Count;
                Point[] address = new Point[n];
                // Length-1 の比の調整
                double scaleX = (double)(listProp.MAImageWidth - 1) / (listProp.PhaseMapWidth - 1);
                double scaleY = (double)(listProp.MAImageHeight - 1) / (listProp.PhaseMapHeight - 1);
                for (int i = 0; i < n; i++)
                {
                    Point p = phaseMap.PartialAreas[i].Point;
                    address[i].X = (int)Math.Floor(p.X * scaleX);
                    address[i].Y = (int)Math.Floor(p.Y * scaleY);
                }
                path.AddPolygon(address);
            }
            else
            {
                path.AddRectangle(new Rectangle(0, 0, listProp.MAImageWidth, listProp.MAImageHeight));
            }
            path.CloseAllFigures();
            return path;
        }

        /// <summary>
        /// Repaints every phase of map mapNo in list order after clearing the cancel flag. The
        /// phase images and ratios are left on each PhaseProp.
        /// </summary>
        public void MakeAllPhaseImage(int mapNo)
        {
            lock (this)
            {
                _phaseMapCancel = false;
            }

            PhaseMapProp phaseMap = (DataListProp as DataPHListProp).PhaseMapList[mapNo];
            int n = phaseMap.PhaseList.Count;

            for (int i = 0; i < n; i++)
            {
                PhaseProp phase = phaseMap.PhaseList[i];
                // A null handler suppresses the per-row progress inside UpdatePhaseImage, so this
                // loop reports its own coarser progress.
                UpdatePhaseImage(mapNo, phase, null);
                lock (this)
                {
                    // UpdatePhaseImage also polls the flag on each row, so a cancel stops the
                    // current phase partway and then this loop. Later phases keep their previous
                    // images.
                    if (_phaseMapCancel)
                    {
                        break;  // for
                    }
                }
                if (PhaseMapReportProgress != null)
                {
                    // Progress runs only up to 50. With 4 phases it reports 12, 25, 37 and 50.
                    int percent = (int)((i + 1) / (double)n * 50);
                    PhaseMapReportProgress(this, new ReportProgressEventArgs(percent));
                }
            }
        }

        #region DT

        /// <summary>
        /// 相状態像を描画する。
        /// </summary>
        /// <param name="mapNo">相マップの番号を指定する。</param>
        /// <param name="mapImage">描画する相状態像を指定する。</param>
        public void DrawPhaseMapImageDT(int mapNo, Bitmap mapImage)
        {
            // The reset is taken under lock(this) so that it is ordered with cancels made under
            // the same lock.
            lock (this)
            {
                _phaseMapCancel = false;
            }
            // _phaseMapCancel is passed by ref, so the per-row checks read the live field and see
            // a cancel set while drawing.
            DrawPhaseMapImageDT(mapNo, mapImage, 100, PhaseMapReportProgress, ref _phaseMapCancel);
        }

        public event EventHandler<ReportProgressEventArgs> ThreeAxisReportProgress;

        /// <summary>
        /// 相状態像を描画する。
        /// </summary>
        private void DrawPhaseMapImageDT(int mapNo, Bitmap mapImage, double maxPercent,
                            EventHandler<ReportProgressEventArgs> reportHandler, ref bool cancelFlag)
        {
            // Paints every phase of map mapNo into mapImage in MA-image coordinates, reading
            // values through GetDataAtDT. Each pixel in the scanned box gets the colour of the
            // matching phase, or Transparent when none matches. Progress is scaled up to
            // maxPercent, and the scan stops after any row at which cancelFlag is set.
            DataPHListProp listProp = DataListProp as DataPHListProp;
            bool hasConcentration = listProp.HasConcentration;
            PhaseMapProp phaseMap = listProp.PhaseMapList[mapNo];

            // 解析領域のパスを得る
            GraphicsPath areaPath = GetAnalyzingAreaDT(listProp, phaseMap);
            Rectangle pathBounds = Rectangle.Ceiling(areaPath.GetBounds());

            // Only pathBounds of mapImage is written. Pixels outside the box, and those skipped
            // in PartialArea mode, keep their previous contents.
            BitmapData pImageLock = mapImage.LockBits(new Rectangle(Point.Empty, mapImage.Size),
                                    ImageLockMode.ReadWrite, mapImage.PixelFormat);
            BitmapData pImageData = RegionOf(pImageLock, pathBounds);

            // Lookups are indexed [phase][area], matching PhaseList and each AreaList.
            Bitmap[][] areaImage = new Bitmap[phaseMap.PhaseList.Count][];
            BitmapData[][] aImageData = new BitmapData[phaseMap.PhaseList.Count][];
            for (int i = 0; i < phaseMap.PhaseList.Count; i++)
            {
                PhaseProp phase = phaseMap.PhaseList[i];
                areaImage[i] = new Bitmap[phase.AreaList.Count];
                aImageData[i] = new BitmapData[phase.AreaList.Count];
                for (int j = 0; j < phase.AreaList.Count; j++)
                {
                    PhaseAreaProp area = phase.AreaList[j];
                    CombinationProp elements = area.Elements;

                    int width, height;
                    GraphicsPath path = new GraphicsPath();
                    try
                    {
                        if (elements.IsHistogram)
                        {
                            width = height = 1;
                        }
                        else if (elements.IsTwoAxis)
                        {
                            // Vertices are used unscaled here, matching IsPlotArea, which reads
                            // GetDataAtDT values without StepC. This path has no size limit.
                            width = height = 0;
                            PointF[] points = new PointF[area.Count];
                            for (int k = 0; k < points.Length; k++)
                            {
                                points[k] = area.GetPointXY(k + 1);
                                width = (int)Math.Max(width, 1 + points[k].X);
                                height = (int)Math.Max(height, 1 + points[k].Y);
                            }
                            path.AddPolygon(points);
                        }
                        else
                        {
                            PointF[] points = new PointF[area.Count];
                            for (int k = 0; k < points.Length; k++)
                            {
                                points[k] = PointToThreeAxisScreen(area.GetPointABC(k + 1), phaseMap, new Size(300, 300));
                            }
                            path.AddPolygon(points);
                            width = height = 300;
                        }
                        // The polygon is filled in a temporary 24bpp bitmap and converted to the
                        // 1bpp copy kept for the scan, which stores one bit per pixel instead of
                        // three bytes. The 24bpp bitmap is disposed when the using ends.
                        using (Bitmap areaImageDT = new Bitmap(width, height, PixelFormat.Format24bppRgb))
                        {
                            if (path != null)
                            {
                                using (Graphics g = Graphics.FromImage(areaImageDT))
                                {
                                    g.FillPath(Brushes.White, path);
                                }
                            }

                            BitmapData aImageData24bpp = areaImageDT.LockBits(
                                                    new Rectangle(0, 0, areaImageDT.Width, areaImageDT.Height),
                                                    ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                            areaImage[i][j] = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
                            aImageData[i][j] = areaImage[i][j].LockBits(
                                            new Rectangle(0, 0, areaImageDT.Width, areaImageDT.Height),
                                            ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
                            Convert24bppTo1bppBitmapdata(aImageData24bpp, aImageData[i][j]);    // 1bppIndexedに変換
                            areaImageDT.UnlockBits(aImageData24bpp);
                        }
                    }
                    finally
                    {
                        if (path != null)
                        {
                            path.Dispose();
                        }
                    }
                }
            }

            Bitmap visibleImage;
            BitmapData vImageData;
            // The analyzing-area mask is sized to the MA image, because this scan runs in MA
            // coordinates.
            using (Bitmap visibleDT = new Bitmap(listProp.MAImageWidth, listProp.MAImageHeight, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(visibleDT))
                {
                    g.FillPath(Brushes.White, areaPath);
                }
                BitmapData vImageData24bpp = visibleDT.LockBits(new Rectangle(new Point(0, 0), visibleDT.Size),
                                                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                visibleImage = new Bitmap(visibleDT.Width, visibleDT.Height, PixelFormat.Format1bppIndexed);
                vImageData = visibleImage.LockBits(new Rectangle(new Point(0, 0), visibleDT.Size),
                                                ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
                Convert24bppTo1bppBitmapdata(vImageData24bpp, vImageData);  // 1bppIndexedに変換

                visibleDT.UnlockBits(vImageData24bpp);
            }

            for (int y = pathBounds.Top; y < pathBounds.Bottom; y++)
            {
                for (int x = pathBounds.Left; x < pathBounds.Right; x++)
                {

                    if (phaseMap.AnalyzeMode == AnalyzeMode.PartialArea && !Pixel1bitIsVisible(vImageData, x, y))
                    {
                        continue;
                    }

                    Color phaseColor = Color.Transparent;
                    // Phases are tried from last to first and the first match wins, so a later
                    // phase in PhaseList takes priority where phases overlap.
                    for (int i = phaseMap.PhaseList.Count - 1; i >= 0; i--)
                    {
                        bool plotted = false;
                        PhaseProp phase = phaseMap.PhaseList[i];
                        if (phase.Selection == PhaseSelection.Or)
                        {
                            for (int j2 = 0; j2 < phase.AreaList.Count; j2++)
                            {
                                PhaseAreaProp area = phase.AreaList[j2];
                                if (IsPlotArea(x, y, area, aImageData[i][j2], listProp, hasConcentration, phaseMap))
                                {
                                    plotted = true;
                                    break; // for (int j ...)
                                }
                            }
                        }
                        else
                        {
                            // Under And, a phase with an empty area list matches no pixel, as it
                            // gets no phase image in UpdatePhaseImage.
                            plotted = 0 < phase.AreaList.Count;
                            for (int j2 = 0; j2 < phase.AreaList.Count; j2++)
                            {
                                PhaseAreaProp area = phase.AreaList[j2];
                                if (!IsPlotArea(x, y, area, aImageData[i][j2], listProp, hasConcentration, phaseMap))
                                {
                                    plotted = false;
                                    break; // for (int j ...)
                                }
                            }
                        }
                        if (plotted)
                        {
                            phaseColor = phase.Color;
                            break; // phaseMap.PhaseList.Count ...
                        }
                    }
                    // Every pixel that is scanned and not skipped is overwritten, so earlier
                    // contents there are replaced even when no phase matches.
                    SetPixel(pImageData, x - pathBounds.Left, y - pathBounds.Top, phaseColor);
                }
                lock (this)
                {
                    // Read under the same lock used to reset the flag. A cancel leaves the rows
                    // below unchanged.
                    if (cancelFlag) { break; }
                }
                if (reportHandler != null)
                {
                    // Progress is measured against pathBounds.Bottom and scaled by maxPercent.
                    int percent = (int)((y + 1) / (double)pathBounds.Bottom * maxPercent);
                    reportHandler(this, new ReportProgressEventArgs(percent));
                }
            }

            // Unlocks the target and each lookup before disposing them, in the same order as
            // UpdatePhaseImage.
            mapImage.UnlockBits(pImageLock);
            for (int i = 0; i < phaseMap.PhaseList.Count; i++)
            {
                for (int j = 0; j < phaseMap.PhaseList[i].AreaList.Count; j++)
                {
                    if (aImageData[i][j] != null)
                    {
                        areaImage[i][j].UnlockBits(aImageData[i][j]);
                        aImageData[i][j] = null; // Disposeで開放されるとエラー発生するので、Disposeを見送って此処で開放。
                    }
                    areaImage[i][j].Dispose();
                }
            }
            visibleImage.UnlockBits(vImageData);
            visibleImage.Dispose();
            areaPath.Dispose();
        }

        /// <summary>
        /// Runs the same area tests as UpdateAreaImage without painting. It uses MA coordinates
        /// through GetDataAtDT and reads the 1bpp lookups through Pixel1bitIsVisible. There is no
        /// polygon fallback, because every lookup here is full size.
        /// </summary>
        private bool IsPlotArea(int x, int y, PhaseAreaProp area, BitmapData areaData,
                                        DataPHListProp listProp, bool hasConcentration, PhaseMapProp phaseMap)
        {
            bool plotted = false;

            CombinationProp elements = area.Elements;
            if (elements.IsHistogram)
            {
                // ヒストグラム解析
                MAImageProp mapR = listProp.GetMAImageProp(elements.Name1);
                if (mapR == null || mapR.DataMA == null)
                {
                    return false;
                }
                // Inclusive range as in UpdateAreaImage. areaData is not read for histogram areas.
                float v = mapR.GetDataAtDT(x, y, hasConcentration);
                if (v < area[1, Axis.X] || area[2, Axis.X] < v)
                {
                    return false;
                }
                plotted = true;
            }
            else if (elements.IsTwoAxis)
            {
                // 二次元解析
                MAImageProp mapX, mapY;
                if (!listProp.GetTwoAxisImages(elements, out mapX, out mapY))
                {
                    return false;
                }

                // Values are rounded to the nearest lookup pixel without StepC, matching the
                // unscaled vertices used when the 1bpp lookup was drawn.
                int v1 = (int)(0.5 + mapX.GetDataAtDT(x, y, hasConcentration));
                int v2 = (int)(0.5 + mapY.GetDataAtDT(x, y, hasConcentration));
                if (Pixel1bitIsVisible(areaData, v1, v2))
                {
                    plotted = true;
                }
            }
            else
            {
                // 三次元解析
                MAImageProp mapA, mapB, mapC;
                if (!listProp.GetThreeAxisImages(elements, out mapA, out mapB, out mapC))
                {
                    return false;
                }

                float a = mapA.GetDataAtDT(x, y, hasConcentration);
                float b = mapB.GetDataAtDT(x, y, hasConcentration);
                float c = mapC.GetDataAtDT(x, y, hasConcentration);
                double total = a + b + c;

                // Rejects totals at or near zero and totals outside [RangeMin, RangeMax] before
                // dividing.
                if (total < double.Epsilon || total < area.RangeMin || area.RangeMax < total)
                {
                    return false;
                }

                //                                A: 正三角形の頂点の座標(xa,ya)、B(xb,yb)、C(xc,yc) 
                Point[] bounds = GetThreeAxisPlotBounds(new Size(300, 300));
                int width = bounds[1].X - bounds[2].X;
                int height = bounds[1].Y - bounds[0].Y;
                double m = width / (2.0 * height);

                // Maps a, b and c into the 300x300 triangle with the same formula as
                // UpdateAreaImage, so the point lines up with the lookup drawn through
                // PointToThreeAxisScreen.
                int ya = (int)(bounds[1].Y - height * a / total + 0.5);
                int xa = (int)(bounds[2].X + m * (bounds[1].Y - ya) + width * b / total + 0.5);

                if (Pixel1bitIsVisible(areaData, xa, ya))
                {
                    plotted = true;
                }
            }
            return plotted;
        }
        #endregion
    }
}
