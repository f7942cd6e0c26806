/*
 * Loads a raster image from a path resolved through FileMan. It classifies the image as a colour
 * or grey optical image by scanning for a non-grey pixel, and records that type with the file name
 * without extension in FileProps. IsImgFile pre-checks a path by its extension and then by
 * existence, resolving it as FileLocation.FilePath.
 */
using System;
using System.Drawing;
using System.IO;
using Calvetix.XB.Epma.Manager;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// 画像ファイル（bmp, png, jpg, gif, tif）です。
    /// </summary>
    public class ImgFile
    {
        /// <summary>
        /// 画像ファイルの拡張子です。
        /// </summary>
        private static readonly string[] _extensions = { ".bmp", ".png", ".jpg", ".jpeg", ".gif", ".tif", ".tiff" };

        /// <summary>
        /// 画像ファイルを読み込みます。
        /// </summary>
        /// <param name="location">置き場所を指定します。</param>
        /// <param name="type">ファイルの種類を指定します。</param>
        /// <param name="path">パスを指定します。</param>
        public ImgFile(FileLocation location, FileType type, string path)
        {
            string fullPath = FileMan.GetFullPath(location, path);
            // The decoded image is copied into a new Bitmap, so the file can be closed at once. An
            // image from Image.FromStream needs its stream to stay open for its lifetime.
            using (FileStream stream = File.OpenRead(fullPath))
            using (Image image = Image.FromStream(stream))
            {
                this.Bmp = new Bitmap(image);
            }
            // In the worst case IsColor reads every pixel with GetPixel, so an all-grey image
            // costs a full scan.
            MeasureDataType dataType = IsColor(this.Bmp) ? MeasureDataType.MDTYPEOMCOLORIMG : MeasureDataType.MDTYPEOMIMG;
            this.Props = new FileProps(Path.GetFileNameWithoutExtension(fullPath), dataType);
        }

        /// <summary>画像</summary>
        public Bitmap Bmp { get; private set; }

        /// <summary>画像の幅</summary>
        public int ImageWidth
        {
            get { return this.Bmp.Width; }
        }

        /// <summary>画像の高さ</summary>
        public int ImageHeight
        {
            get { return this.Bmp.Height; }
        }

        /// <summary>ファイルの属性</summary>
        public FileProps Props { get; private set; }

        /// <summary>
        /// 存在する画像ファイルかどうかを拡張子で判定します。
        /// </summary>
        public static bool IsImgFile(string path)
        {
            string extension = Path.GetExtension(path);
            // The extension match ignores case, so .PNG and .Tiff pass. The file-existence check
            // runs only after a match.
            return Array.Exists(_extensions, e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase))
                && FileMan.FileExists(FileLocation.FilePath, FileType.Normal, path);
        }

        /// <summary>
        /// 灰色でない画素があるかどうかを判定します。
        /// </summary>
        private static bool IsColor(Bitmap bmp)
        {
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    // A pixel counts as grey when R, G and B are equal, and alpha is ignored. The
                    // first non-grey pixel ends the scan.
                    if (c.R != c.G || c.G != c.B)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
