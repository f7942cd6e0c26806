/*
 * Represents one data file, either an analyzer map or a phase-analysis file, whose content is
 * loaded on first use and released by reference count. Open reads the file once: a phase file
 * becomes DataListProp, and a map file is handed to MapFileReader. The ThumbNail and Props getters
 * call Open themselves. AddRef and Close count users, and Close clears the loaded map data when
 * the count reaches 0, so the next Open reads the file again. SaveAs and SaveData write
 * DataListProp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Data.PHProps;
using Calvetix.XB.Epma.Manager;
using Calvetix.XB.Epma.Text;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// データファイルです。分析装置のマップファイル、または相解析ファイルを扱います。
    /// </summary>
    public class DataFile
    {
        /// <summary>
        /// 分析装置のマップファイルの拡張子です。
        /// </summary>
        internal const string MapFileExtension = ".emap";

        #region インスタンス変数
        private readonly FileLocation _location;
        private readonly FileType _type;
        private string _path;
        /// <summary>
        /// Counts users added by AddRef; Close never lets it fall below 0.
        /// </summary>
        private int _refCount;
        /// <summary>
        /// Open sets this even when the file was neither read nor found, so later calls do not
        /// retry until Close resets it.
        /// </summary>
        private bool _opened;
        private readonly List<DataList> _dataList = new List<DataList>();
        private FileProps _props;
        #endregion

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        internal DataFile(FileLocation location, FileType type, string fullPath)
        {
            this._location = location;
            this._type = type;
            this._path = fullPath;
        }

        #region プロパティ
        /// <summary>分析条件（マップファイルでは CondMAProp）</summary>
        public PropsBase Condition { get; private set; }

        /// <summary>ファイルが持つデータのリスト（マップファイルでは DataMA が一つ）</summary>
        public IList<DataList> DataList
        {
            get { return this._dataList; }
        }

        /// <summary>データリストのプロパティ（相解析ファイルでは DataPHListProp）</summary>
        public PropsBase DataListProp { get; private set; }

        /// <summary>サムネイル</summary>
        public DataThumbNail ThumbNail
        {
            get
            {
                this.Open();
                // Null is passed when nothing is loaded or the first entry is not a DataMA;
                // GetPageImage then returns null.
                return new DataThumbNail(this._dataList.Count > 0 ? this._dataList[0] as DataMA : null);
            }
        }

        /// <summary>ファイルの属性</summary>
        public FileProps Props
        {
            get
            {
                this.Open();
                return this._props;
            }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 存在する分析装置のマップファイルかどうかを拡張子で判定します。
        /// </summary>
        public static bool IsAnalyezerFile(string path)
        {
            // The case-insensitive extension test runs first, so files with other extensions are
            // never checked for existence.
            return string.Equals(Path.GetExtension(path), MapFileExtension, StringComparison.OrdinalIgnoreCase)
                && FileMan.FileExists(FileLocation.FilePath, FileType.Normal, path);
        }

        /// <summary>
        /// 参照を一つ増やします。
        /// </summary>
        public void AddRef()
        {
            this._refCount++;
        }

        /// <summary>
        /// ファイルを読み込みます。読み込み済みの場合は何もしません。
        /// 相解析ファイルがまだなければ、空の DataPHListProp を用意します。
        /// </summary>
        public void Open()
        {
            if (this._opened)
            {
                return;
            }
            if (this._type == FileType.PH)
            {
                // A phase file that does not exist yet yields an empty DataPHListProp, so it can
                // be filled and saved later.
                this.DataListProp = File.Exists(this._path) ? PropsText.Read<DataPHListProp>(this._path) : new DataPHListProp();
            }
            else if (IsAnalyezerFile(this._path))
            {
                MapFileReader.Read(this, this._path);
            }
            this._opened = true;
        }

        /// <summary>
        /// 参照を一つ減らし、参照がなくなればデータを解放します。
        /// </summary>
        public void Close()
        {
            // A Close without a matching AddRef leaves the count at 0 and releases the data at
            // once.
            if (0 < this._refCount)
            {
                this._refCount--;
            }
            if (this._refCount == 0)
            {
                // DataListProp is not cleared here, but because _opened goes false, the next Open
                // replaces it by reading the file again.
                this._dataList.Clear();
                this.Condition = null;
                this._props = null;
                this._opened = false;
            }
        }

        /// <summary>
        /// 指定のパスに保存します。パスはこのファイルの置き場所に従って解釈します。
        /// </summary>
        public void SaveAs(string path)
        {
            // The stored path changes before writing, so later Open and SaveData calls use the new
            // location.
            this._path = FileMan.GetFullPath(this._location, path);
            this.SaveData();
        }

        /// <summary>
        /// データリストのプロパティをファイルに保存します。
        /// </summary>
        public void SaveData()
        {
            // Path.GetFullPath resolves a relative path against the current directory, and
            // CreateDirectory does nothing if the folder exists.
            string folder = Path.GetDirectoryName(Path.GetFullPath(this._path));
            Directory.CreateDirectory(folder);
            PropsText.Write(this.DataListProp, this._path);
        }

        /// <summary>
        /// 読み込んだマップを設定します。
        /// </summary>
        internal void SetMap(PropsBase condition, DataMA dataMA, string label)
        {
            this.Condition = condition;
            // Appends rather than replaces, so each call between Close calls adds one entry.
            this._dataList.Add(dataMA);
            this._props = new FileProps(label, MeasureDataType.MDTYPEOMIMG);
        }
        #endregion
    }

    /// <summary>
    /// データファイルのサムネイルです。
    /// </summary>
    public class DataThumbNail
    {
        private readonly DataMA _dataMA;

        internal DataThumbNail(DataMA dataMA)
        {
            this._dataMA = dataMA;
        }

        /// <summary>
        /// ページの画像を取得します。ページ 0 はマップのカウントのグレー画像です。
        /// </summary>
        public Image GetPageImage(int page)
        {
            if (page != 0 || this._dataMA == null)
            {
                return null;
            }
            // Image.FromStream needs its stream for the image's whole lifetime, so the pixels are
            // copied into a new Bitmap before the stream and image are disposed. The caller owns
            // the returned bitmap and should dispose it.
            using (MemoryStream ms = this._dataMA.MakePhaseMapBgImage(this._dataMA.RawDataSize, false))
            using (Image img = Image.FromStream(ms))
            {
                return new Bitmap(img);
            }
        }
    }

    /// <summary>
    /// ファイルの属性です。
    /// </summary>
    public class FileProps
    {
        internal FileProps(string thumbnailLabel2, MeasureDataType dataType)
        {
            this.ThumbnailLabel2 = thumbnailLabel2;
            this.DataType = dataType;
        }

        /// <summary>サムネイルのラベル（先頭の語がマップ名）</summary>
        public string ThumbnailLabel2 { get; private set; }

        /// <summary>測定データの種類</summary>
        public MeasureDataType DataType { get; private set; }
    }
}
