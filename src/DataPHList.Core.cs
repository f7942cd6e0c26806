/*
 * Holds the shared drawing state and pixel-level helpers for phase analysis. Display settings are
 * turned into pens and brushes when assigned. Pointer helpers read and write already-locked 32bpp,
 * 24bpp and 1bpp bitmap data, and only the mask readers check bounds. Layout is chained:
 * GetTwoAxisPlotBounds sizes the scatter plot from a measured label margin, and the histogram
 * bounds reuse its horizontal or vertical edges so the axes line up. Element maps and
 * identification entries come from the DataPHListProp held in DataListProp. The maps' DataMA grids
 * are rendered to grey images for miniatures, and the identification entries' concentrations place
 * marks on the scatter plot.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Calvetix.XB.Epma.Config.ConfigProps;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Properties;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// 相解析のデータクラスです。
    /// </summary>
    public partial class DataPHList : DataList
    {
        #region インスタンス変数
        /// <summary>表示設定</summary>
        private PHDispSettingsProp _dispSettingsProp;
        /// <summary>前景のペン</summary>
        private Pen _forePen;
        /// <summary>前景のブラシ</summary>
        private SolidBrush _foreBrush;
        /// <summary>グリッドのペン</summary>
        private Pen _gridPen;
        /// <summary>プロット領域外の背景のブラシ</summary>
        private SolidBrush _outsideBGBrush;
        /// <summary>プロット領域内の背景のブラシ</summary>
        private SolidBrush _insideBGBrush;

        /// <summary>相マップ作成のキャンセル</summary>
        private bool _phaseMapCancel;
        /// <summary>ヒストグラム作成のキャンセル</summary>
        private bool _histogramCancel;
        /// <summary>2軸分布図作成のキャンセル</summary>
        private bool _twoAxisCancel;
        /// <summary>3軸分布図作成のキャンセル</summary>
        private bool _threeAxisCancel;

        /// <summary>前回描画した3軸の元素</summary>
        private CombinationProp _threePrevElements = new CombinationProp();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 既定の表示設定でインスタンスを初期化します。
        /// </summary>
        /// <param name="prop">相解析のプロパティを指定します。</param>
        public DataPHList(DataPHListProp prop)
            : this(prop, new PHDispSettingsProp())
        {
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="prop">相解析のプロパティを指定します。</param>
        /// <param name="dispSettings">表示設定を指定します。</param>
        public DataPHList(DataPHListProp prop, PHDispSettingsProp dispSettings)
            : base(prop)
        {
            // Assigning through the property rather than the field builds the pens and brushes, so
            // every drawing helper can use them from construction on.
            this.DispSettingsProp = dispSettings;
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// 表示設定を取得または設定します。描画方法などは設定の変更がそのまま使われ、
        /// 色は設定したときにペンとブラシになります。
        /// </summary>
        public PHDispSettingsProp DispSettingsProp
        {
            get { return this._dispSettingsProp; }
            set
            {
                this._dispSettingsProp = value;
                // Each assignment creates new pens and brushes from the colours as they are at
                // that moment. A later colour change inside the same settings object takes effect
                // only when the object is assigned again.
                this._forePen = new Pen(value.ForeColor);
                this._foreBrush = new SolidBrush(value.ForeColor);
                this._gridPen = new Pen(value.GridColor);
                this._outsideBGBrush = new SolidBrush(value.OutsideBGColor);
                this._insideBGBrush = new SolidBrush(value.InsideBGColor);
            }
        }
        #endregion

        #region 画素の操作
        /// <summary>
        /// ビットマップ全体のロックから、指定の矩形の部分を表すデータを作成します。
        /// Under Mono, libgdiplus copies a lock that does not start at the origin back over the
        /// bitmap shifted, so whole bitmaps are locked and a region of the lock is written.
        /// </summary>
        private static BitmapData RegionOf(BitmapData whole, Rectangle rect)
        {
            BitmapData region = new BitmapData();
            region.Width = rect.Width;
            region.Height = rect.Height;
            // The region keeps the whole bitmap's stride, so row y of the region is still one full
            // bitmap row past row y - 1.
            region.Stride = whole.Stride;
            region.PixelFormat = whole.PixelFormat;
            // Offset = stride * Y + X * bytes per pixel. Example: for 32bpp with stride 400 and
            // rect at (3, 2), Scan0 moves 800 + 12 = 812 bytes.
            region.Scan0 = new IntPtr(whole.Scan0.ToInt64() + (long)whole.Stride * rect.Y + rect.X * (Image.GetPixelFormatSize(whole.PixelFormat) / 8));
            return region;
        }

        /// <summary>
        /// 32bpp ARGB の画素に色を書き込みます。
        /// </summary>
        private unsafe void SetPixel(BitmapData bmpData, int x, int y, Color color)
        {
            // There is no bounds check; x and y must lie inside the data. A 32bpp ARGB pixel is
            // stored in memory as B, G, R, A.
            byte* ptr = (byte*)bmpData.Scan0 + bmpData.Stride * y + x * 4;
            ptr[0] = color.B;
            ptr[1] = color.G;
            ptr[2] = color.R;
            ptr[3] = color.A;
        }

        /// <summary>
        /// 24bpp のマスクの画素が白（領域内）かどうかを判定します。マスクの外は false です。
        /// </summary>
        private unsafe bool PixelIsVisible(BitmapData bmpData, int x, int y)
        {
            // Coordinates outside the mask count as outside the region rather than failing.
            if (x < 0 || y < 0 || bmpData.Width <= x || bmpData.Height <= y)
            {
                return false;
            }
            byte* ptr = (byte*)bmpData.Scan0 + bmpData.Stride * y + x * 3;
            // A 24bpp pixel is stored as B, G, R, and only pure white (all three bytes 255) counts
            // as inside.
            return ptr[0] == 255 && ptr[1] == 255 && ptr[2] == 255;
        }

        /// <summary>
        /// 1bpp のマスクの画素が立っている（領域内）かどうかを判定します。マスクの外は false です。
        /// </summary>
        private unsafe bool Pixel1bitIsVisible(BitmapData bmpData, int x, int y)
        {
            if (x < 0 || y < 0 || bmpData.Width <= x || bmpData.Height <= y)
            {
                return false;
            }
            // Eight pixels share a byte with the leftmost in the high bit. Example: x = 10 reads
            // byte 1 with mask 0x80 >> 2 = 0x20.
            byte* ptr = (byte*)bmpData.Scan0 + bmpData.Stride * y + (x >> 3);
            return (*ptr & (0x80 >> (x & 7))) != 0;
        }

        /// <summary>
        /// 24bpp のマスクを 1bpp に変換します。白い画素のビットを立てます。
        /// </summary>
        private unsafe void Convert24bppTo1bppBitmapdata(BitmapData src, BitmapData dst)
        {
            for (int y = 0; y < src.Height; y++)
            {
                byte* dstRow = (byte*)dst.Scan0 + dst.Stride * y;
                // The row's bytes are cleared first because the loop below only sets bits with OR.
                // Example: width 10 needs (10 + 7) / 8 = 2 bytes.
                for (int i = 0; i < (src.Width + 7) / 8; i++)
                {
                    dstRow[i] = 0;
                }
                for (int x = 0; x < src.Width; x++)
                {
                    if (PixelIsVisible(src, x, y))
                    {
                        // Sets the same bit that Pixel1bitIsVisible reads, so the two helpers
                        // agree on the layout.
                        dstRow[x >> 3] |= (byte)(0x80 >> (x & 7));
                    }
                }
            }
        }

        /// <summary>
        /// 画素が部分分析線の上（線幅の内側）にあるかどうかを判定します。
        /// </summary>
        private bool PixelIsOutlineVisible(PartialLineProp line, int x, int y)
        {
            double dx = line.EndPointX - line.StartPointX;
            double dy = line.EndPointY - line.StartPointY;
            double lengthSquare = dx * dx + dy * dy;
            double t = 0;
            if (0 < lengthSquare)
            {
                // Projects the pixel onto the line segment as a fraction t of its length, clamped
                // to 0–1 so points beyond an end measure to that end. A zero-length line keeps t =
                // 0 and measures from the start point.
                t = ((x - line.StartPointX) * dx + (y - line.StartPointY) * dy) / lengthSquare;
                t = Math.Max(0, Math.Min(1, t));
            }
            double px = line.StartPointX + t * dx - x;
            double py = line.StartPointY + t * dy - y;
            // Widths below 1 are treated as 1, so even a zero-width line covers a 1-pixel band.
            double halfWidth = Math.Max(1, line.LineWidth) / 2.0;
            // Compares squared distances. Example: line (0,0)–(10,0) with width 4 and point (5,1)
            // gives t = 0.5 and distance² 1 ≤ 4, so the pixel is on the line. Point (12,0) clamps
            // to t = 1 with distance² 4 and also counts, which rounds the line ends.
            return px * px + py * py <= halfWidth * halfWidth;
        }

        /// <summary>
        /// プロット数の範囲を求めます。最小値は 1 以上のプロット数の最小値、最大値はプロット数の最大値です。
        /// プロットがなければ、どちらも 0 です。
        /// </summary>
        private void GetLevelMinMax(int[] plots, out int min, out int max)
        {
            // Zero cells are skipped so empty grid cells do not pull the minimum down. Example:
            // {0, 3, 1, 7} gives min 1 and max 7.
            min = int.MaxValue;
            max = 0;
            foreach (int count in plots)
            {
                if (0 < count)
                {
                    min = Math.Min(min, count);
                    max = Math.Max(max, count);
                }
            }
            // With no positive count, min would stay int.MaxValue, so it is reset to 0 to match
            // max.
            if (max == 0)
            {
                min = 0;
            }
        }
        #endregion

        #region 描画の補助
        /// <summary>
        /// 描画用のフォントを作成します。
        /// </summary>
        private Font MakeDrawingFont()
        {
            // The caller owns the returned font and must dispose it, as the using blocks here do.
            return new Font(Resources.DrawingFontName, 9f);
        }

        /// <summary>
        /// 同定マークを描く矩形を、指定の点を中心として取得します。
        /// </summary>
        internal static Rectangle CompoundRect(int x, int y)
        {
            // A 9x9 square spans x - 4 to x + 4, so the mark is centred on the point.
            return new Rectangle(x - 4, y - 4, 9, 9);
        }

        /// <summary>
        /// 指定の元素マップを矩形に収めて、名前とともに描画します。
        /// </summary>
        private void DrawMiniatureImage(Graphics g, Rectangle r, string name)
        {
            // The fill and the drawing below start at the Graphics origin and use only r's size,
            // not r's position.
            Rectangle area = new Rectangle(0, 0, r.Width, r.Height);
            g.FillRectangle(this._outsideBGBrush, area);

            // Returns after the background fill, with no name drawn, when the named map or its
            // data is missing.
            DataPHListProp prop = DataListProp as DataPHListProp;
            MAImageProp ma = prop.GetMAImageProp(name);
            if (ma == null || ma.DataMA == null)
            {
                return;
            }
            // Bitmap rejects zero sizes, so the scratch bitmap used to compute the fitted bounds
            // is at least 1x1.
            using (Bitmap fitting = new Bitmap(Math.Max(1, r.Width), Math.Max(1, r.Height)))
            {
                Rectangle rect = GetPhaseMapPlotBounds(ma.DataSize.Width, ma.DataSize.Height, fitting);
                // MakePhaseMapBgImage returns null when there is no grid for the chosen kind or
                // the size is not positive, and then no image is drawn.
                using (MemoryStream ms = ma.DataMA.MakePhaseMapBgImage(rect.Size, prop.HasConcentration))
                {
                    if (ms != null)
                    {
                        using (Image img = Image.FromStream(ms))
                        {
                            g.DrawImage(img, rect);
                        }
                    }
                }
            }
            using (Font font = MakeDrawingFont())
            {
                g.DrawString(ma.DisplayName, font, this._foreBrush, 2, 2);
            }
        }
        #endregion

        #region 2軸分布図の領域
        /// <summary>
        /// 2軸分布図に表示するデータの範囲を、マップの2軸スケールから取得します。
        /// </summary>
        private RectangleF GetTwoAxisViewBounds(PhaseMapProp map)
        {
            TwoAxisScale scale = map.TwoAxisScale;
            // The scale's minimum and maximum intensities become the left/top and right/bottom
            // edges of the view.
            return RectangleF.FromLTRB(scale.XMinIntensity, scale.YMinIntensity, scale.XMaxIntensity, scale.YMaxIntensity);
        }

        /// <summary>
        /// 2軸分布図のプロット領域を取得します。上と左に目盛りと最小・最大のラベルの余白を取ります。
        /// </summary>
        public Rectangle GetTwoAxisPlotBounds(Bitmap scImage)
        {
            int margin = GetLabelMargin(scImage);
            // Example: on a 300x200 bitmap with margin 27, the plot runs from (27, 27) to (290,
            // 190), leaving 10 px on the right and bottom.
            return Rectangle.FromLTRB(margin, margin, scImage.Width - 10, scImage.Height - 10);
        }

        /// <summary>
        /// 水平ヒストグラムのプロット領域を取得します。横は分布図のプロット領域にそろえ、下に目盛りの余白を取ります。
        /// </summary>
        private Rectangle GetHorizontalPlotBounds(Bitmap hhImage, Rectangle plotBounds)
        {
            // Sharing plotBounds' left and right edges keeps the histogram bins under the scatter
            // plot's columns.
            return Rectangle.FromLTRB(plotBounds.Left, 2, plotBounds.Right, hhImage.Height - 8);
        }

        /// <summary>
        /// 垂直ヒストグラムのプロット領域を取得します。縦は分布図のプロット領域にそろえ、右に目盛りの余白を取ります。
        /// </summary>
        private Rectangle GetVerticalPlotBounds(Bitmap vhImage, Rectangle plotBounds)
        {
            // Sharing plotBounds' top and bottom edges keeps the histogram bins beside the scatter
            // plot's rows.
            return Rectangle.FromLTRB(2, plotBounds.Top, vhImage.Width - 8, plotBounds.Bottom);
        }

        /// <summary>
        /// 目盛り（5 px）とラベル（文字の高さと 5 px）の余白を求めます。
        /// </summary>
        private int GetLabelMargin(Bitmap image)
        {
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = MakeDrawingFont())
            {
                // Measures the height of one digit in the drawing font and adds 12 px. Example: a
                // height of 14.3 rounds up to 15, giving a margin of 27.
                return (int)Math.Ceiling(g.MeasureString("9", font).Height) + 12;
            }
        }

        /// <summary>
        /// 2軸分布図に、同定情報の濃度の位置に同定マークを描画します。
        /// </summary>
        private void DrawTwoAxisCompounds(Graphics g, MAImageProp imageX, MAImageProp imageY, Rectangle plotBounds, TwoAxisScale scale)
        {
            double deltaX = scale.XMaxIntensity - scale.XMinIntensity;
            double deltaY = scale.YMaxIntensity - scale.YMinIntensity;
            foreach (IdentificationProp ip in (DataListProp as DataPHListProp).IdentificationList)
            {
                // Only entries with a concentration for both axis elements can be placed, and the
                // rest are skipped.
                if (!ip.ConcList.ContainsKey(imageX.Element) || !ip.ConcList.ContainsKey(imageY.Element))
                {
                    continue;
                }
                // Linear mapping from intensity to pixels. Example: X range 0–50, plot width 200
                // at X 30 and concentration 25 give x = 30 + 100 = 130.
                int x = plotBounds.X + (int)(plotBounds.Width * (ip.ConcList[imageX.Element] - scale.XMinIntensity) / deltaX);
                int y = plotBounds.Y + (int)(plotBounds.Height * (ip.ConcList[imageY.Element] - scale.YMinIntensity) / deltaY);
                // Marks outside the view would fall outside the plot.
                if (!plotBounds.Contains(x, y))
                {
                    continue;
                }
                // The mark image is built per entry and disposed after drawing.
                using (Image img = DataMAUtility.DrawMarkShape(ip.MarkShape, ip.MarkColor))
                {
                    g.DrawImage(img, CompoundRect(x, y));
                }
            }
        }
        #endregion

        /// <summary>
        /// 元素マップと背景のファイルを閉じます。
        /// </summary>
        private void Close()
        {
            // Delegates to DataMAUtility with this list's DataPHListProp.
            DataMAUtility.CloseDataMA(DataListProp as DataPHListProp);
        }
    }
}
