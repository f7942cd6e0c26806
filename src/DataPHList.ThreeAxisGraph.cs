/*
 * Draws a three-component triangle plot and converts between histogram pixels and sum intensities.
 * DrawThreeAxisImageDT places each analysed pixel's A, B and C values inside an equilateral
 * triangle. Depending on the plot style, it draws the point as a dot, colours it from a rendered
 * phase map, or counts it into a density array that is later coloured by levels. It then calls
 * DrawThreeAxisGraphAreaDT to add the grid and outline. DrawThreeAxisGraphArea draws names, ticks,
 * grid and axis values around a given triangle, and GetThreeAxisViewBounds supplies the percent
 * ranges for those values. Every triangle routine expects vertices in the order apex (A), bottom
 * right (B), bottom left (C), and the rendering loops poll _threeAxisCancel under lock(this).
 */
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Props;
using Calvetix.XB.Epma.Types;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Calvetix.XB.Epma.Data
{
    #region PHのデータ

    /// <summary>
    /// 相解析のデータクラス
    /// </summary>
    public partial class DataPHList : DataList
    {
        /// <summary>
        /// 三角グラフのビューのバウンドから軸の値を求める
        /// </summary>
        /// <param name="plotBounds"></param>
        /// <param name="viewBounds"></param>
        /// <param name="aMin"></param>
        /// <param name="aMax"></param>
        /// <param name="bMin"></param>
        /// <param name="bMax"></param>
        /// <param name="cMin"></param>
        /// <param name="cMax"></param>
        private void GetThreeAxisViewBounds(Point[] plotBounds, Point[] viewBounds,
            out float aMin, out float aMax, out float bMin, out float bMax, out float cMin, out float cMax)
        {
            // The out parameters must be assigned before use, and every one is recomputed below.
            aMin = bMin = cMin = 0;
            aMax = bMax = cMax = 1;

            // plotBounds holds the triangle vertices: [0] is the apex, [1] the bottom right and
            // [2] the bottom left. Widths and heights are taken minus one so that the last pixel
            // row or column maps to exactly 1.
            int leftMargin = plotBounds[2].X;
            int topMargin = plotBounds[0].Y;
            int maxWidth = plotBounds[1].X - plotBounds[2].X - 1;
            int maxHeight = plotBounds[1].Y - plotBounds[0].Y - 1;

            // A is the height fraction measured up from the base. With the 600-pixel triangle
            // (apex Y 5, maxHeight 599), a view Y of 604 gives aMin 0 and a view Y of 5 gives aMax
            // 1.
            aMin = 1 - ((float)(viewBounds[1].Y - topMargin) / maxHeight);
            aMax = 1 - ((float)(viewBounds[0].Y - topMargin) / maxHeight);
            // At height fraction aMin the triangle's left edge lies maxWidth*aMin/2 to the right
            // of the base corner, so that offset is removed before dividing. With aMin 0,
            // leftMargin 5 and maxWidth 691, a view X of 5 gives bMin 0 and a view X of 696 gives
            // bMax 1.
            bMin = (float)(viewBounds[2].X - leftMargin - maxWidth * aMin / 2) / maxWidth;
            bMax = (float)(viewBounds[1].X - leftMargin - maxWidth * aMin / 2) / maxWidth;
            // C is measured leftwards from the point half a row-width right of the apex column.
            // Because of this, cMin comes from the right view X and cMax from the left view X,
            // which is the reverse of B.
            cMin = (float)(plotBounds[0].X + maxWidth* (1 - aMin) / 2 - viewBounds[1].X) / maxWidth;
            cMax = (float)(plotBounds[0].X + maxWidth* (1 - aMin) / 2 - viewBounds[2].X) / maxWidth;

            // The fractions become percentages, so a full-range view yields about 0 to 100 on
            // every axis.
            aMin *= 100;
            aMax *= 100;
            bMin *= 100;
            bMax *= 100;
            cMin *= 100;
            cMax *= 100;
        }

        /// <summary>
        /// 三角グラフのプロット領域を取得
        /// </summary>
        /// <param name="scatter"></param>
        /// <returns></returns>
        private Point[] GetThreeAxisPlotBounds(Bitmap scatter)
        {
            // Only the bitmap's size matters here.
            return GetThreeAxisPlotBounds(scatter.Size);
        }

        /// <summary>
        /// 三角グラフのプロット領域を取得
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public Point[] GetThreeAxisPlotBounds(Size size)
        {
            // Leaves a 50-pixel margin on the left, right and top, and makes the triangle
            // equilateral by setting its height to the half-base times √3. For a width of 700, the
            // apex is (350, 50), the half-base is 300, and the height is 519.6, so both base
            // corners sit at Y 569, with X 650 and 50. The canvas height is not checked against
            // this.
            Point[] plotBounds = new Point[3];

            plotBounds[0].X = size.Width / 2;
            plotBounds[0].Y = 50;
            plotBounds[1].X = size.Width - 50;
            plotBounds[1].Y = (int)(((plotBounds[0].X - 50) * Math.Sqrt(3)) + 50);
            plotBounds[2].X = 50;
            plotBounds[2].Y = plotBounds[1].Y;

            return plotBounds;
        }

        /// <summary>
        /// ヒストグラムの位置からピクセル値を取得
        /// </summary>
        /// <param name="x"></param>
        /// <param name="map"></param>
        /// <param name="image"></param>
        /// <returns></returns>
        public int PointToSumHistogram(int x, PhaseMapProp map, Bitmap image)
        {
            // The plot area is the whole image, so pixel x maps linearly across its width.
            Rectangle bounds = GetSumHistogramPlotBounds(image);

            // Positions left of the image clamp to the floored minimum, and positions right of it
            // clamp to the ceiled maximum.
            if(x < bounds.Left)
            {
                return (int)Math.Floor(map.MinSumIntensity);
            }
            else if(bounds.Right < x)
            {
                return (int)Math.Ceiling(map.MaxSumIntensity);
            }
            else
            {
                // Linear map from 0..Width-1 onto floor(min)..ceil(max), truncated to int. For
                // example, with Width 256, min 10.3 and max 99.2 the range is 10..100, and x 128
                // gives 128*90/255+10 = 55.18, which becomes 55.
                return (int)((x * (Math.Ceiling(map.MaxSumIntensity) - Math.Floor(map.MinSumIntensity))) / (bounds.Width - 1) + Math.Floor(map.MinSumIntensity));
            }
        }

        /// <summary>
        /// ヒストグラムの画面上の位置を取得
        /// </summary>
        /// <param name="x"></param>
        /// <param name="map"></param>
        /// <param name="image"></param>
        /// <returns></returns>
        public int PointToSumHistogramScreen(float x, PhaseMapProp map, Bitmap image)
        {
            // This is the inverse of PointToSumHistogram on the same floor/ceil range. For
            // example, 55.18 maps back to 45.18*255/90 = 128 under the setup described there.
            Rectangle bounds = GetSumHistogramPlotBounds(image);

            int screenX = 
                (int)(((x - Math.Floor(map.MinSumIntensity)) * (bounds.Width - 1)) / (Math.Ceiling(map.MaxSumIntensity) - Math.Floor(map.MinSumIntensity)));
            
            // Values that fall outside the image return -1 instead of a clamped position, so
            // callers must check for it.
            if(screenX < bounds.Left || bounds.Right < screenX)
            {
                return -1;
            }

            return screenX;
        }

        /// <summary>
        /// ヒストグラムのプロット領域を取得
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public Rectangle GetSumHistogramPlotBounds(Bitmap image)
        {
            // There is no margin: the histogram fills the entire bitmap.
            return new Rectangle(0, 0, image.Width, image.Height);
        }

        /// <summary>
        /// 三角グラフの領域を描画
        /// </summary>
        /// <param name="scatter"></param>
        /// <param name="vertexes"></param>
        /// <param name="imageA"></param>
        /// <param name="imageB"></param>
        /// <param name="imageC"></param>
        /// <param name="scale"></param>
        public void DrawThreeAxisGraphArea(Bitmap scatter, Point[] vertexes, MAImageProp imageA, MAImageProp imageB, MAImageProp imageC, ThreeAxisScale scale)
        {
            // bRate is the horizontal run per unit of vertical drop along a slanted side. It is
            // about 0.577 for an equilateral triangle, for example 692/(2*600).
            int bWidth = vertexes[1].X - vertexes[2].X;
            int bHeight = vertexes[1].Y - vertexes[0].Y;
            float bRate = bWidth / (2 * (float)bHeight);

            using (Graphics graphics = Graphics.FromImage(scatter))
            using (Font textFont = MakeDrawingFont())
            {
                {
                    var textSize = graphics.MeasureString(imageA.DisplayName, textFont);
                    // Each vertex name sits outside its corner: A is centred 10 pixels above the
                    // apex, B is offset 7 pixels down-right of its corner, and C is right-aligned
                    // 7 pixels left of its corner.
                    graphics.DrawString(imageA.DisplayName, textFont, _foreBrush, (int)(vertexes[0].X - textSize.Width / 2), vertexes[0].Y - (textSize.Height + 10));
                }
                {
                    graphics.DrawString(imageB.DisplayName, textFont, _foreBrush, vertexes[1].X + 7, vertexes[1].Y + 7);
                }
                {
                    var textSize = graphics.MeasureString(imageC.DisplayName, textFont);
                    graphics.DrawString(imageC.DisplayName, textFont, _foreBrush, vertexes[2].X - textSize.Width - 7, vertexes[2].Y + 7);
                }

                {
                    // Each step moves bWidth/100 horizontally and bHeight/50 vertically along a
                    // side, so 50 steps run from the apex to a base corner. The base itself uses
                    // double the horizontal step. This first pass draws 3-pixel ticks every 2 %.
                    float drawX = 0;
                    float drawY = 0;
                    float bY = vertexes[1].Y;
                    float height = 3;

                    float xRate = bWidth / 100f;
                    float yRate = bHeight / 50f;

                    for(int i = 0; i <= 50; i++)
                    {
                        // A-C
                        drawX = vertexes[0].X - xRate * i;
                        drawY = vertexes[0].Y + yRate * i;
                        // Ticks on the left side point horizontally outward.
                        graphics.DrawLine(_forePen, drawX, drawY, drawX - height, drawY);

                        // A-B
                        drawX = vertexes[0].X + xRate * i;
                        // Ticks on the right side run up-right in direction (bRate, -1), which is
                        // parallel to the left side.
                        graphics.DrawLine(_forePen, drawX, drawY, drawX + height * bRate, drawY - height);

                        // B-C
                        drawX = vertexes[2].X + xRate * i * 2;
                        // Ticks on the base run down-right in direction (bRate, 1), which is
                        // parallel to the right side.
                        graphics.DrawLine(_forePen, drawX, bY, drawX + height * bRate, bY + height);
                    }

                    height = 6;

                    // Steps five times larger give 6-pixel ticks every 10 %.
                    xRate = xRate * 5;
                    yRate = yRate * 5;

                    for(int i = 0; i <= 10; i++)
                    {
                        // A-C
                        drawX = vertexes[0].X - xRate * i;
                        drawY = vertexes[0].Y + yRate * i;
                        graphics.DrawLine(_forePen, drawX, drawY, drawX - height, drawY);

                        // A-B
                        drawX = vertexes[0].X + xRate * i;
                        graphics.DrawLine(_forePen, drawX, drawY, drawX + height * bRate, drawY - height);

                        // B-C
                        drawX = vertexes[2].X + xRate * i * 2;
                        graphics.DrawLine(_forePen, drawX, bY, drawX + height * bRate, bY + height);
                    }

                    height = 10;
                    // Doubling again gives 10-pixel ticks every 20 %. The grid below reuses these
                    // 20 % step sizes, so the order of these rescalings matters.
                    xRate = xRate * 2;
                    yRate = yRate * 2;

                    for(int i = 0; i <= 5; i++)
                    {
                        // A-C
                        drawX = vertexes[0].X - xRate * i;
                        drawY = vertexes[0].Y + yRate * i;
                        graphics.DrawLine(_forePen, drawX, drawY, drawX - height, drawY);

                        // A-B
                        drawX = vertexes[0].X + xRate * i;
                        graphics.DrawLine(_forePen, drawX, drawY, drawX + height * bRate, drawY - height);

                        // B-C
                        drawX = vertexes[2].X + xRate * i * 2;
                        graphics.DrawLine(_forePen, drawX, bY, drawX + height * bRate, bY + height);
                    }

                    if(_dispSettingsProp.Grid)
                    {
                        // Sets the shared grid pen's dash style, so the change persists for later
                        // users of _gridPen.
                        _gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                        float x1 = 0;
                        float x2 = 0;

                        for(int i = 0; i <= 5; i++)
                        {
                            // A-C
                            drawX = vertexes[0].X - xRate * i;
                            drawY = vertexes[0].Y + yRate * i;
                            // x1 is the right-side point at the same height as drawY, and x2 is
                            // the base point 2*i steps from the bottom-left corner. The line
                            // joining them runs parallel to the left side.
                            x1 = vertexes[0].X + xRate * i;
                            x2 = vertexes[2].X + xRate * i * 2;

                            graphics.DrawLine(_gridPen, x1, drawY, x2, bY);

                            // B-C
                            x2 = vertexes[1].X - xRate * i * 2;
                            // This line starts at the left-side point and ends i steps in from the
                            // bottom-right corner, so it runs parallel to the right side. At i = 0
                            // the grid lines coincide with the triangle's own sides.
                            graphics.DrawLine(_gridPen, drawX, drawY, x2, bY);

                            // A-B
                            graphics.DrawLine(_gridPen, drawX, drawY, x1, drawY);
                        }
                    }

                    // 三角の輪郭
                    graphics.DrawPolygon(_forePen, vertexes);

                    // The x, y and z values receive the A, B and C percent ranges respectively.
                    float xMin, xMax, yMin, yMax, zMin, zMax;

                    // 軸の値
                    {
                        // The overload taking the scale supplies the points passed as viewBounds.
                        // The overload above then turns them into percentages relative to these
                        // vertices.
                        Point[] bounds = GetThreeAxisViewBounds(scale, vertexes);
                        GetThreeAxisViewBounds(vertexes, bounds, out xMin, out xMax, out yMin, out yMax, out zMin, out zMax);

                        // Base labels show the C range. The minimum is drawn at the bottom-right
                        // corner, right-aligned, and the maximum at the bottom-left corner,
                        // because C grows toward the C vertex.
                        string bMinData = string.Format("{0}", (int)Math.Round(zMin, MidpointRounding.AwayFromZero));
                        string bMaxData = string.Format("{0}", (int)Math.Round(zMax, MidpointRounding.AwayFromZero));
                        var bMinDataSize = graphics.MeasureString(bMinData, textFont);
                        var bMaxDataSize = graphics.MeasureString(bMaxData, textFont);

                        graphics.DrawString(bMinData, textFont, _foreBrush, vertexes[1].X - bMinDataSize.Width, vertexes[2].Y + 15);
                        graphics.DrawString(bMaxData, textFont, _foreBrush, vertexes[2].X, vertexes[2].Y + 15);
                    }
                    {
                        // The (int)(v + 0.5) form truncates toward zero, so it rounds differently
                        // from AwayFromZero for negative values.
                        string leftTextData = string.Format("{0}", (int)(scale.BMinIntensity + 0.5));
                        string rightTextData = string.Format("{0}", (int)(yMax + 0.5));
                        var leftTextSize = graphics.MeasureString(leftTextData, textFont);
                        var rightTextSize = graphics.MeasureString(rightTextData, textFont);

                        // Saving and restoring the graphics state keeps the rotation from
                        // affecting anything drawn later.
                        var state = graphics.Save();

                        graphics.TranslateTransform(vertexes[0].X, vertexes[0].Y);
                        // In GDI+ a positive angle turns clockwise on screen, so the local x axis
                        // runs from the apex down the right side. Negative local y points outside
                        // the triangle. A text placed at x = bWidth - width ends at the B corner,
                        // because the side length equals the base width.
                        graphics.RotateTransform(60);
                        graphics.DrawString(leftTextData, textFont, _foreBrush, 0, -(leftTextSize.Height + 10));
                        graphics.DrawString(rightTextData, textFont, _foreBrush, bWidth - rightTextSize.Width, -(rightTextSize.Height + 10));

                        graphics.Restore(state);
                    }
                    {
                        string leftTextData = string.Format("{0}", (int)(scale.AMinIntensity + 0.5));
                        string rightTextData = string.Format("{0}", (int)(scale.AMaxIntensity + 0.5));
                        var leftTextSize = graphics.MeasureString(leftTextData, textFont);
                        var rightTextSize = graphics.MeasureString(rightTextData, textFont);

                        var state = graphics.Save();

                        graphics.TranslateTransform(vertexes[2].X, vertexes[2].Y);
                        // Rotating by -60 degrees at the bottom-left corner aligns the local x
                        // axis with the left side, running up toward the apex.
                        graphics.RotateTransform(-60);
                        graphics.DrawString(leftTextData, textFont, _foreBrush, 0, -(leftTextSize.Height + 10));
                        graphics.DrawString(rightTextData, textFont, _foreBrush, bWidth - rightTextSize.Width, -(rightTextSize.Height + 10));

                        graphics.Restore(state);
                    }
                }
            }
        }

        /// <summary>
        /// DataPH版
        /// 3軸相解析図の作成
        /// </summary>
        /// <returns></returns>
        public Bitmap DrawThreeAxisImageDT(int mapNo)
        {
            PHPlotStyle style;
            DataPHListProp dataProp;
            PhaseMapProp mapProp;
            CombinationProp combination;
            MAImageProp imageA, imageB, imageC;
            Bitmap backGround = null;
            bool hasConcentration;

            lock(this)
            {
                // The flag is reset under the same lock that the row loops use to poll it, so a
                // cancel requested earlier does not stop this run.
                _threeAxisCancel = false;
            }

            style = _dispSettingsProp.PlotStyle;
            dataProp = DataListProp as DataPHListProp;
            mapProp = dataProp.PhaseMapList[mapNo];
            combination = mapProp.ThreeAxisAssigned;

            // If the three images for this combination cannot be resolved, the method returns a
            // 10x10 bitmap filled with the outside background colour instead of a plot.
            if(dataProp.GetThreeAxisImages(combination, out imageA, out imageB, out imageC) == false)
            {
                Bitmap empty = new Bitmap(10, 10);

                using(Graphics graphics = Graphics.FromImage(empty))
                {
                    graphics.FillRectangle(_outsideBGBrush, 0, 0, empty.Width, empty.Height);
                }

                return empty;
            }

            if(style == PHPlotStyle.Scatter_and_LevelSlice)
            {
                // For the combined style, the phase map is rendered first at image size. Its pixel
                // colours are then reused for each plotted point.
                backGround = new Bitmap(dataProp.MAImageWidth, dataProp.MAImageHeight, PixelFormat.Format32bppArgb);
                DrawPhaseMapImageDT(mapNo, backGround, 50, ThreeAxisReportProgress, ref _threeAxisCancel);
            }

            hasConcentration = dataProp.HasConcentration;

            // 領域の生成
            int height = 600;
            // Width = 2*height*tan 30°, which makes the triangle equilateral: (int)692.8 gives
            // 692. The plot rectangle is (5, 5, 692, 600) and the canvas is 702x610.
            int width = (int)(height * Math.Tan(30 / (180.0 / Math.PI)) * 2);
            Rectangle threeAxis = new Rectangle(5, 5, width, height);
            width += threeAxis.Left + 5;
            height += threeAxis.Top + 5;

            // 画像キャンバスの生成
            Bitmap canvas = new Bitmap(width, height, PixelFormat.Format32bppArgb);

            // 正三角形の各頂点を計算
            Point[] vertexes = new Point[3];
            // Vertex order matches the drawing helpers: [0] apex (A), [1] bottom right (B), [2]
            // bottom left (C).
            vertexes[0].X = threeAxis.Left + threeAxis.Width / 2;
            vertexes[0].Y = threeAxis.Top;
            vertexes[1].X = threeAxis.Right;
            vertexes[1].Y = threeAxis.Bottom;
            vertexes[2].X = threeAxis.Left;
            vertexes[2].Y = vertexes[1].Y;

            // aspect is the triangle's half-width per unit of height (346/600, about 0.577). It is
            // used to shift rows toward the apex and to test whether a pixel lies inside the
            // triangle.
            float aspect = ((float)threeAxis.Width / 2) / threeAxis.Height;

            // 解析領域取得用
            var region = GetAnalyzingAreaDT(dataProp, mapProp);

            // 描画範囲用
            var drawingBounds = Rectangle.Ceiling(region.GetBounds());

            // One counter per plot pixel, indexed row-major as Width*y + x. It is only filled in
            // level-slice mode.
            int[] levelArray = new int[threeAxis.Width * threeAxis.Height];
            BitmapData canvasLock = canvas.LockBits(new Rectangle(Point.Empty, canvas.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // Later SetPixel calls use coordinates from 0 to Width-1 and 0 to Height-1 within the
            // plot rectangle.
            BitmapData canvasData = RegionOf(canvasLock, threeAxis);

            Bitmap maskBitmap;
            BitmapData maskData;

            using(Bitmap regionBitmap = new Bitmap(dataProp.MAImageWidth, dataProp.MAImageHeight, PixelFormat.Format24bppRgb))
            {
                using(Graphics graphics = Graphics.FromImage(regionBitmap))
                {
                    // The analysed region is filled white on a black image of source size and then
                    // packed into a 1-bit mask. This lets membership be tested per pixel.
                    graphics.FillPath(Brushes.White, region);
                }

                var regionData = regionBitmap.LockBits(
                    new Rectangle(0, 0, regionBitmap.Width, regionBitmap.Height),
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format24bppRgb);

                {
                    maskBitmap = new Bitmap(regionBitmap.Width, regionBitmap.Height, PixelFormat.Format1bppIndexed);
                    maskData = maskBitmap
                        .LockBits(
                        new Rectangle(0, 0, regionBitmap.Width, regionBitmap.Height),
                        ImageLockMode.ReadWrite,
                        PixelFormat.Format1bppIndexed);

                    Convert24bppTo1bppBitmapdata(regionData, maskData);
                }

                // The 1-bit mask stays locked until the pixel loop is finished. The 24-bit source
                // is unlocked here before its using block disposes it.
                regionBitmap.UnlockBits(regionData);
            }

            for(int y = drawingBounds.Top; y < drawingBounds.Bottom; y++)
            {
                for(int x = drawingBounds.Left; x < drawingBounds.Right; x++)
                {
                    // The mask is consulted only in partial-area mode. In other modes every pixel
                    // inside the region's bounding box is plotted.
                    if(mapProp.AnalyzeMode == AnalyzeMode.PartialArea && !Pixel1bitIsVisible(maskData, x, y))
                    {
                        continue;
                    }

                    float a = imageA.GetDataAtDT(x, y, hasConcentration);
                    float b = imageB.GetDataAtDT(x, y, hasConcentration);
                    float c = imageC.GetDataAtDT(x, y, hasConcentration);

                    double total = a + b + c;

                    // Pixels whose three values sum to zero have no composition and are skipped,
                    // which also avoids dividing by zero below.
                    if(total < double.Epsilon)
                    {
                        continue;
                    }

                    // The A fraction sets the row: a fraction of 1 gives row 0 (the apex) and 0
                    // gives row Height-1 (the base). The B fraction and the row's left-edge shift
                    // set the column. Equal parts (1/3 each) give drawY (int)399.3 = 399 and drawX
                    // 0.577*200 + 691/3 = 345.7, which becomes 345, near the centroid.
                    int drawY = (int)((threeAxis.Height - (((float)threeAxis.Height - 1) * a / total)) - 1);
                    int drawX = (int)(aspect * (threeAxis.Height - drawY - 1) + (((float)threeAxis.Width - 1) * b / total));

                    if(style == PHPlotStyle.LevelSlice)
                    {
                        // Level-slice mode only counts hits here. Colours are assigned after the
                        // whole scan, once the count range is known.
                        levelArray[(threeAxis.Width * drawY) + drawX]++;
                        continue;
                    }
                    else if(style == PHPlotStyle.Scatter_and_LevelSlice)
                    {
                        Color color = _forePen.Color;

                        // Transparent background pixels fall back to the foreground colour, while
                        // opaque ones colour the point with that pixel's phase. Later points
                        // overwrite earlier ones at the same spot.
                        Color backColor = backGround.GetPixel(x, y);
                        if(backColor.A != 0)
                        {
                            color = backColor;
                        }

                        SetPixel(canvasData, drawX, drawY, color);
                    }
                    else
                    {
                        SetPixel(canvasData, drawX, drawY, _forePen.Color);
                    }
                }

                lock(this)
                {
                    // Cancellation is polled once per source row. Breaking out still returns the
                    // partially drawn canvas.
                    if(_threeAxisCancel)
                    {
                        break;
                    }
                }

                if(ThreeAxisReportProgress != null)
                {
                    int progress;

                    // The scan reports 0–50 % in level-slice mode (the colouring pass reports
                    // 50–100 %), 50–100 % in combined mode, and 0–100 % for a plain scatter.
                    // Progress is (y+1)/Bottom and not relative to Top, so with Top 100 and Bottom
                    // 400 the first row already reports 25 % of its span.
                    if(style == PHPlotStyle.LevelSlice)
                    {
                        progress = (int)(((double)(y + 1) / drawingBounds.Bottom) * 50);
                    }
                    else if(style == PHPlotStyle.Scatter_and_LevelSlice)
                    {
                        progress = (int)((((double)(y + 1) / drawingBounds.Bottom) * 50) + 50);
                    }
                    else
                    {
                        progress = (int)(((double)(y + 1) / drawingBounds.Bottom) * 100);
                    }

                    ThreeAxisReportProgress(this, new ReportProgressEventArgs(progress));
                }
            }

            // マスク画像のlock解除
            maskBitmap.UnlockBits(maskData);
            maskBitmap.Dispose();

            if(style == PHPlotStyle.LevelSlice)
            {
                // 積算最小と積算最大
                int levelMin, levelMax;
                // levelMin and levelMax are the count range over levelArray, which is used below
                // to size the colour lookup.
                GetLevelMinMax(levelArray, out levelMin, out levelMax);

                var sliceList = ColorLevelProp.Create(levelMin, levelMax, 160, _dispSettingsProp.InsideBGColor, _dispSettingsProp.ColorLevelAdjust);
                int sliceListLength = sliceList.ColorList.Count;

                int index = 0;
                // The lookup holds one colour per possible count from levelMin to levelMax. For
                // each count, it takes the last slice entry whose Count is at most that value. For
                // example, with slice Counts 0, 5 and 10, a count of 7 stops the scan at index 2
                // and takes entry 1. The first entry's Count must not exceed levelMin, otherwise
                // index - 1 would be -1.
                Color[] shortColorList = new Color[levelMax - levelMin +1];
                for(int i = 0; i < shortColorList.Length; i++)
                {
                    // 一致する区間にわけ入る
                    while(index < sliceListLength && sliceList.ColorList[index].Count <= i+ levelMin )
                    {
                        index++;
                    }

                    shortColorList[i] = sliceList.ColorList[index - 1].Color;
                }

                // 当該の区間
                for(int y = 0; y < threeAxis.Height; y++)
                {
                    for(int x = 0; x < threeAxis.Width; x++)
                    {
                        // 描画範囲判定
                        if((y * aspect) < Math.Abs(x - threeAxis.Width / 2))
                        {
                            continue;
                        }

                        Color color = _dispSettingsProp.InsideBGColor;

                        // Counts below levelMin keep the inside background colour, and counts at
                        // or above levelMax use the last lookup entry.
                        int tempIndex = levelArray[(threeAxis.Width * y) + x] - levelMin;
                        if(0 <= tempIndex && tempIndex < levelMax - levelMin)
                        {
                            color = shortColorList[tempIndex];
                        }
                        else if(levelMax - levelMin <= tempIndex)
                        {
                            color = shortColorList[levelMax - levelMin];
                        }


                        SetPixel(canvasData, x, y, color);
                    }

                    lock(this)
                    {
                        if(_threeAxisCancel)
                        {
                            break;
                        }
                    }

                    if(ThreeAxisReportProgress != null)
                    {
                        // Row progress of the colouring pass fills the 50–100 % half.
                        int progress = (int)(((double)(y + 1) / threeAxis.Height) * 50 + 50);
                        ThreeAxisReportProgress(this, new ReportProgressEventArgs(progress));
                    }
                }
            }

            // キャンバスのlock解除
            canvas.UnlockBits(canvasLock);

            // The grid and outline are drawn after the canvas is unlocked, because GDI+ drawing
            // needs the bitmap unlocked. They are drawn on top of the plotted points.
            DrawThreeAxisGraphAreaDT(canvas, vertexes);

            if(backGround != null)
            {
                // Only the temporary phase-map background is disposed here. The returned canvas
                // belongs to the caller.
                backGround.Dispose();
            }
            return canvas;
        }

        /// <summary>
        /// DataPH版
        /// 三角グラフの領域を描画
        /// </summary>
        /// <param name="scImage"></param>
        /// <param name="vertexes"></param>
        private void DrawThreeAxisGraphAreaDT(Bitmap scImage, Point[] vertexes)
        {
            // Working on a copy leaves the caller's vertices untouched. Moving the apex up 1 pixel
            // and the base corners out 2 pixels puts the outline just outside the plotted pixels,
            // so (351,5), (697,605), (5,605) become (351,4), (699,605), (3,605).
            var plotBounds = (Point[])vertexes.Clone();
            plotBounds[0].Y -= 1;
            plotBounds[1].X += 2;
            plotBounds[2].X -= 2;
            int bWidth = plotBounds[1].X - plotBounds[2].X;
            int bHeight = plotBounds[1].Y - plotBounds[0].Y;
            float bRate = bWidth / (2 * (float)bHeight);

            float bY = plotBounds[1].Y;

            // グラフを描画
            using(Graphics graphics = Graphics.FromImage(scImage))
            {
                // グリッドの描画
                if(_dispSettingsProp.Grid)
                {
                    // The grid uses 20 % steps: each of 5 steps moves bWidth/10 across and
                    // bHeight/5 down a side. The line pattern matches the grid in
                    // DrawThreeAxisGraphArea.
                    float xRate = bWidth / 10f;
                    float yRate = bHeight / 5f;
                    _gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    float x1 = 0;
                    float x2 = 0;

                    for(int i = 0; i <= 5; i++)
                    {
                        // A-C
                        float drawX = plotBounds[0].X - xRate * i;
                        float drawY = plotBounds[0].Y + yRate * i;
                        x1 = plotBounds[0].X + xRate * i;
                        x2 = plotBounds[2].X + xRate * i * 2;

                        graphics.DrawLine(_gridPen, x1, drawY, x2, bY);

                        // B-C
                        x2 = plotBounds[1].X - xRate * i * 2;
                        graphics.DrawLine(_gridPen, drawX, drawY, x2, bY);

                        // A-B
                        graphics.DrawLine(_gridPen, drawX, drawY, x1, drawY);
                    }
                }
                // 三角の輪郭
                graphics.DrawPolygon(_forePen, plotBounds);
            }

        }
        #region <Event>
        /// <summary>
        /// Handlers receive the sender and a ReportProgressEventArgs. The drawing code above raises
        /// ThreeAxisReportProgress, not this event.
        /// </summary>
        public event EventHandler<ReportProgressEventArgs> TwoAxisReportProgress;
        #endregion
    }
}
#endregion
