/*
 * Holds one element map as row-major grids of counts and, when the map is quantified, wt% values
 * with the same size as the counts. Cells are read by index y * width + x, and value ranges come
 * from a single scan in GetRange. MakePhaseMapBgImage turns either grid into a grey PNG: it
 * stretches the grid to the requested image size by nearest-neighbour sampling and maps the
 * minimum to black and the maximum to white. DataPHList draws that image for its element-map
 * miniatures.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// マップ分析のデータです。カウントの格子と、定量済みなら濃度 (wt%) の格子を持ちます。
    /// </summary>
    public class DataMA : DataList
    {
        #region インスタンス変数
        /// <summary>
        /// Row-major counts holding RawDataSize.Width * RawDataSize.Height values, a count that
        /// MapFileReader checks before construction.
        /// </summary>
        private readonly double[] _raw;
        /// <summary>
        /// Null when the map was not quantified. WTRawDataSize is then Size.Empty, and GetWTRawData
        /// must not be called.
        /// </summary>
        private readonly double[] _wtRaw;
        #endregion

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="dataFile">データファイルを指定します。</param>
        /// <param name="rawSize">カウントの格子のサイズを指定します。</param>
        /// <param name="raw">カウントの格子（行順）を指定します。</param>
        /// <param name="wtRaw">濃度の格子（行順、定量していなければ null）を指定します。</param>
        internal DataMA(DataFile dataFile, Size rawSize, double[] raw, double[] wtRaw)
            : base(null)
        {
            this.DataFile = dataFile;
            this.RawDataSize = rawSize;
            this._raw = raw;
            this._wtRaw = wtRaw;
            // The wt% grid has the same cells as the counts grid, so its size is copied from the
            // counts. Size.Empty marks that there is no wt% grid.
            this.WTRawDataSize = (wtRaw != null) ? rawSize : Size.Empty;
        }

        #region プロパティ
        /// <summary>データファイル</summary>
        public DataFile DataFile { get; private set; }

        /// <summary>カウントの格子のサイズ</summary>
        public Size RawDataSize { get; private set; }

        /// <summary>濃度の格子のサイズ（定量していなければ Size.Empty）</summary>
        public Size WTRawDataSize { get; private set; }
        #endregion

        #region メソッド
        /// <summary>
        /// 指定の座標のカウントを取得します。
        /// </summary>
        public double GetRawData(int x, int y)
        {
            // There is no bounds check, so x must be in [0, Width) and y in [0, Height); an x past
            // the row end reads into the next row. Example: with width 4, (1, 2) reads index 9.
            return this._raw[y * this.RawDataSize.Width + x];
        }

        /// <summary>
        /// 指定の座標の濃度を取得します。
        /// </summary>
        public double GetWTRawData(int x, int y)
        {
            // Indexes with WTRawDataSize, which is Size.Empty without concentrations, so this call
            // is valid only when that size is non-empty.
            return this._wtRaw[y * this.WTRawDataSize.Width + x];
        }

        /// <summary>
        /// カウントの最小値と最大値を取得します。
        /// </summary>
        public void GetMaxMin(ref double min, ref double max)
        {
            // Both values come back 0 for a null or empty grid.
            GetRange(this._raw, out min, out max);
        }

        /// <summary>
        /// 濃度の最大値と最小値を取得します。引数は最大値、最小値の順です。
        /// </summary>
        public void GetWTMaxMin(ref double max, ref double min)
        {
            // GetRange's out parameters are bound by name, so the max-then-min order of this
            // method's parameters still receives the right values.
            GetRange(this._wtRaw, out min, out max);
        }

        /// <summary>
        /// カウントまたは濃度を、最小値を黒、最大値を白とするグレー画像にして、PNG でストリームに書き込みます。
        /// </summary>
        /// <param name="size">画像のサイズを指定します。</param>
        /// <param name="hasConcentration">濃度を使うかどうかを指定します。</param>
        /// <returns>先頭に戻したストリームを返します。データがなければ null を返します。</returns>
        public MemoryStream MakePhaseMapBgImage(Size size, bool hasConcentration)
        {
            double[] grid = hasConcentration ? this._wtRaw : this._raw;
            // The null check also covers a request for concentrations on an unquantified map.
            if (grid == null || size.Width <= 0 || size.Height <= 0)
            {
                return null;
            }
            double min, max;
            GetRange(grid, out min, out max);
            // A flat grid (max == min) would give a zero divisor, so span 1 is used instead and
            // every cell maps to black.
            double span = (max > min) ? (max - min) : 1.0;

            MemoryStream ms = new MemoryStream();
            using (Bitmap bmp = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
            {
                Size dataSize = this.RawDataSize;
                for (int y = 0; y < size.Height; y++)
                {
                    // Nearest-neighbour row pick by integer scaling. Example: data height 100 and
                    // image height 50 give srcY = 20 for y = 10. Since y < size.Height, srcY stays
                    // below the data height.
                    int srcY = y * dataSize.Height / size.Height;
                    for (int x = 0; x < size.Width; x++)
                    {
                        int srcX = x * dataSize.Width / size.Width;
                        // Normalises the value to 0–255 and rounds it. Example: min 10, max 110
                        // and value 60 give 0.5 * 255 + 0.5, which truncates to 128.
                        int grey = (int)((grid[srcY * dataSize.Width + srcX] - min) / span * 255 + 0.5);
                        // Keeps the result a valid colour component.
                        grey = Math.Max(0, Math.Min(255, grey));
                        bmp.SetPixel(x, y, Color.FromArgb(grey, grey, grey));
                    }
                }
                // The PNG is written while the bitmap is still alive. The using block disposes
                // only the bitmap and leaves the stream open.
                bmp.Save(ms, ImageFormat.Png);
            }
            // The stream is rewound so a reader such as Image.FromStream starts at the beginning.
            // The caller owns the stream and disposes it.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// 格子の最小値と最大値を求めます。
        /// </summary>
        private static void GetRange(double[] grid, out double min, out double max)
        {
            // A null or empty grid reports 0 for both values.
            min = max = 0;
            if (grid == null || grid.Length == 0)
            {
                return;
            }
            // Starting from the opposite extremes lets the first value set both min and max.
            min = double.MaxValue;
            max = double.MinValue;
            foreach (double v in grid)
            {
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }
        }
        #endregion
    }
}
