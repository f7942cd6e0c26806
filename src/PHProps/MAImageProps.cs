/*
 * Holds property records for map images, background images, axis combinations, color levels,
 * identification marks and composition entries. Each record derives from PropsBase and has an Item
 * enum whose attributes declare value types; typed properties read and write those items through
 * the base indexer. MAImageProp opens a map data file, downsamples it into a float array and
 * scales raw values by a composition rate that PrepareConcList derives from its ConcList
 * dictionary, and its intensities, atomic weight and data lookups all depend on that rate.
 * CombinationProp names one to three images as a histogram, two-axis or three-axis plot and
 * converts to and from a dash-separated string, while ColorLevelProp.Create turns an intensity
 * range into a list of thresholds paired with colors. The Copy methods hand runtime state such as
 * arrays, DataMA objects and dictionaries to another instance by reference.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Calvetix.XB.Epma.Base;
    using Calvetix.XB.Epma.Manager;
    using Calvetix.XB.Epma.Service;
    using Calvetix.XB.Epma.Types;

    #region MAImageProp

    /// <summary>
    /// MAイメージのプロパティクラスです。
    /// </summary>
    [PropsClassAttribute]
    public class MAImageProp : PropsBase
    {
        #region 列挙型

        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnumAttribute]
        public enum Item : int
        {
            /// <summary>
            /// MAイメージ名です。
            /// </summary>
            [PropItemAttribute(typeof(string))]
            Name,

            /// <summary>
            /// 元素です。
            /// </summary>
            [PropItemAttribute(typeof(Element))]
            Element,

            /// <summary>
            /// パスです。
            /// </summary>
            [PropItemAttribute(typeof(string))]
            Path,

            /// <summary>
            /// 組成単位です。
            /// </summary>
            [PropItemAttribute(typeof(ElementUnit))]
            CompositionUnit,

            /// <summary>
            /// 組成リストです。
            /// </summary>
            [PropListAttribute(typeof(ElementProp))]
            CompositionList,

            /// <summary>
            /// X線チャンネルです。
            /// </summary>
            [PropItemAttribute(typeof(ChannelType))]
            ChannelType,

            /// <summary>
            /// 級数展開済です。
            /// </summary>
            [PropItemAttribute(typeof(bool))]
            Quantitized,

            /// <summary>
            /// 最小値です。
            /// </summary>
            [PropItemAttribute(typeof(float))]
            MinScale,

            /// <summary>
            /// 最大値です。
            /// </summary>
            [PropItemAttribute(typeof(float))]
            MaxScale,

            /// <summary>
            /// カラーレベルのステップ数です。
            /// </summary>
            [PropItemAttribute(typeof(float))]
            StepC,
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// MAイメージ名を取得または設定します。
        /// </summary>
        public string Name
        {
            // Every typed property here casts whatever the PropsBase indexer holds for its Item
            // member, so the cast type must match the PropItemAttribute type declared on that enum
            // member.
            get { return (string)this[Item.Name]; }
            set { this[Item.Name] = value; }
        }

        /// <summary>
        /// 元素を取得または設定します。
        /// </summary>
        public Element Element
        {
            // Element picks this image's own entry in ConcList; PrepareConcList divides by
            // ConcList[Element], so this element must be one of the keys built from the
            // composition.
            get { return (Element)this[Item.Element]; }
            set { this[Item.Element] = value; }
        }

        /// <summary>
        /// パスを設定します。
        /// </summary>
        public string Path
        {
            // ReadDataMA tries this path first and overwrites it with the ParentFolder-based path
            // when only that fallback opens.
            get { return (string)this[Item.Path]; }
            set { this[Item.Path] = value; }
        }

        /// <summary>
        /// 組成単位を取得または設定します。
        /// </summary>
        public ElementUnit CompositionUnit
        {
            // The unit is passed to the ConcList preparation and to DisplayName, and the Valence
            // unit switches UpdateMinMaxValues to the summed-composition atomic weight.
            get { return (ElementUnit)this[Item.CompositionUnit]; }
            set { this[Item.CompositionUnit] = value; }
        }

        /// <summary>
        /// 組成リストを取得します。
        /// </summary>
        public PropsList<ElementProp> CompositionList
        {
            // There is no setter: the list instance is held by the base item store, so callers
            // change its contents rather than replace it.
            get { return (PropsList<ElementProp>)this[Item.CompositionList]; }
        }

        /// <summary>
        /// X線チャンネルを取得または設定します。
        /// </summary>
        public ChannelType ChannelType
        {
            get { return (ChannelType)this[Item.ChannelType]; }
            set { this[Item.ChannelType] = value; }
        }

        /// <summary>
        /// 級数展開されているかどうかを取得または設定します。
        /// </summary>
        public bool Quantitized
        {
            get { return (bool)this[Item.Quantitized]; }
            set { this[Item.Quantitized] = value; }
        }

        /// <summary>
        /// カラーレベルの最小値を取得または設定します。
        /// </summary>
        public float MinScale
        {
            // MinScale and MaxScale form the display range; ReadDataMA fills both only while
            // MaxScale is still negative.
            get { return (float)this[Item.MinScale]; }
            set { this[Item.MinScale] = value; }
        }

        /// <summary>
        /// カラーレベルの最大値を取得または設定します。
        /// </summary>
        public float MaxScale
        {
            // A negative MaxScale marks the range as unset, so the first successful ReadDataMA
            // initializes it, and later reads keep whatever range is stored.
            get { return (float)this[Item.MaxScale]; }
            set { this[Item.MaxScale] = value; }
        }

        /// <summary>
        /// 原子量を取得します。
        /// </summary>
        public double AtomicWeight { get { return this._atomicWeight; } }

        /// <summary>
        /// カラーレベルのステップ数を取得します。
        /// </summary>
        public float StepC
        {
            // ReadDataMA overwrites this on every read: concentration maps keep it only within 0.2
            // to 10, and all other maps get 1.
            get { return (float)this[Item.StepC]; }
            set { this[Item.StepC] = value; }
        }

        /// <summary>
        /// 組成の値をキー、その比率を値とするディクショナリを取得します。
        /// </summary>
        public Dictionary<Element, double> ConcList = new Dictionary<Element, double>();

        /// <summary>
        /// データ MA を取得します。
        /// </summary>
        public DataMA DataMA
        {
            // The private setter lets CopyMAImagePropProperties hand over the loaded object;
            // otherwise only ReadDataMA assigns the field.
            get { return this._dataMA; }
            private set { this._dataMA = value; }
        }

        /// <summary>
        /// 最小のインテンシティを取得します。
        /// </summary>
        public double MinIntensity
        {
            // This is RawMIn times the composition rate, set in UpdateMinMaxValues, and it stays 0
            // until that runs with a loaded DataMA.
            get { return this._minIntensity; }
            private set { this._minIntensity = value; }
        }

        /// <summary>
        /// 最大のインテンシティを取得します。
        /// </summary>
        public double MaxIntensity
        {
            get { return this._maxIntensity; }
            private set { this._maxIntensity = value; }
        }

        /// <summary>
        /// RAWデータの最小値を取得します。
        /// </summary>
        public double RawMIn
        {
            // RawMIn and RawMax cover only the cells sampled into Data, after negatives were
            // clamped to zero, not every point of the source map.
            get { return this._rawMin; }
            private set { this._rawMin = value; }
        }

        /// <summary>
        /// RAWデータの最大値を取得します。
        /// </summary>
        public double RawMax
        {
            get { return this._rawMax; }
            private set { this._rawMax = value; }
        }

        /// <summary>
        /// MAの座標数を取得します。
        /// </summary>
        public Size DataSize
        {
            // This is the downsampled plot size from DataMAUtility.GetPlotSize, not the measured
            // size; Data and GetDataAt are indexed with it.
            get { return this._dataSize; }
            private set { this._dataSize = value; }
        }

        /// <summary>
        /// MAの配列を取得します。
        /// </summary>
        public float[] Data
        {
            // Row-major grid: cell (x, y) sits at y * DataSize.Width + x, the length is Width *
            // Height, and no value is negative.
            get { return this._data; }
            private set { this._data = value; }
        }

        /// <summary>
        /// 親フォルダを取得または設定します。
        /// パスが記録されているが見つからなかった場合に
        /// ファイル名だけでの検索のために一時的に使用されるプロパティ
        /// プロパティリストには保存されない。
        /// </summary>
        public string ParentFolder
        {
            // A plain field, not an Item; only ReadDataMA's fallback reads it.
            get { return this._parentFolder; }
            set { this._parentFolder = value; }
        }

        #endregion

        #region インスタンス変数

        /// <summary>
        /// 原子量のインスタンス変数です。
        /// </summary>
        private double _atomicWeight;

        /// <summary>
        /// データ MA のインスタンス変数です。
        /// </summary>
        private DataMA _dataMA;

        /// <summary>
        /// 最小のインテンシティのインスタンス変数です。
        /// </summary>
        private double _minIntensity;

        /// <summary>
        /// 最大のインテンシティのインスタンス変数です。
        /// </summary>
        private double _maxIntensity;

        /// <summary>
        /// RAWデータの最小値のインスタンス変数です。
        /// </summary>
        private double _rawMin;

        /// <summary>
        /// RAWデータの最大値のインスタンス変数です。
        /// </summary>
        private double _rawMax;

        /// <summary>
        /// MAの座標数のインスタンス変数です。
        /// </summary>
        private Size _dataSize;

        /// <summary>
        /// MAの配列のインスタンス変数です。
        /// </summary>
        private float[] _data;

        /// <summary>
        /// 親フォルダのインスタンス変数です。
        /// </summary>
        private string _parentFolder;

        /// <summary>
        /// 組成の比率のインスタンス変数です。
        /// </summary>
        private float _compRate;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public MAImageProp()
            : base(typeof(Item), "1.00")
        {
            // The -1 is the unset marker that ReadDataMA checks before filling the display range.
            this.MaxScale = -1.0f;
        }
        #endregion

        #region メソッド
        #region 内部メソッド

        /// <summary>
        /// 指定のプロパティインスタンスにパラメータをコピーします。
        /// </summary>
        /// <param name="destProp">コピー先のプロパティインスタンスを指定します。</param>
        internal void CopyMAImagePropProperties(MAImageProp destProp)
        {
            // StepC, MinScale, MaxScale and AtomicWeight are not copied here.
            destProp.MaxIntensity = this.MaxIntensity;
            // Arrays, the DataMA object and the ConcList dictionary are reference types, so after
            // this copy both instances share the same objects, and changing Data cells or ConcList
            // entries through one is seen by the other.
            destProp.MinIntensity = this.MinIntensity;
            destProp.RawMax = this.RawMax;
            destProp.RawMIn = this.RawMIn;
            destProp.Data = this.Data;
            destProp.DataMA = this.DataMA;
            destProp.DataSize = this.DataSize;
            destProp.ConcList = this.ConcList;
            // The rate is copied with ConcList because the other methods call PrepareConcList only
            // when ConcList is empty; a shared, non-empty dictionary would otherwise leave the
            // destination scaling by its own older rate.
            destProp._compRate = this._compRate;
        }

        /// <summary>
        /// MAデータの読み込みを行います。
        /// </summary>
        /// <param name="hasConcentration">濃度かどうかです。</param>
        /// <param name="maxSize">MAの最大座標数を指定します。</param>
        /// <param name="maProps">マップのリストを指定します。</param>
        internal bool ReadDataMA(bool hasConcentration, Size maxSize, PropsList<MAImageProp> maProps)
        {
            DataFile dataFile = DataMAUtility.OpenDataFile(this.Path);
            if (dataFile == null)
            {
                // フルパスでのパス指定がない場合への対応
                // ParentFolderと結合させて、もういちど試行する
                string fullpath = this.ParentFolder + @"\" + System.IO.Path.GetFileName(this.Path);
                dataFile = DataMAUtility.OpenDataFile(fullpath);
                if (dataFile == null)
                {
                    return false;
                }
                // Storing the path that opened means later reads use it directly instead of
                // failing first and retrying the fallback.
                this.Path = fullpath;
            }
            // Open fills DataList, and only its first entry is used.
            dataFile.Open();
            if ( 0 < dataFile.DataList.Count )
            {
                this._dataMA = dataFile.DataList[0] as DataMA;
            }
            // A first entry of another type makes the as-cast yield null, and the method returns
            // false before any size, data or scale changes.
            if (this._dataMA == null)
            {
                return false;
            }
            Size dataSize = Size.Empty; // 測定データのサイズ
            // The grid size and the per-cell reader must come from the same family (WT or plain
            // raw), or the sampled coordinates fall out of step with the grid being read.
            if (hasConcentration)
            {
                dataSize = this._dataMA.WTRawDataSize;
            }
            else
            {
                dataSize = this._dataMA.RawDataSize;
            }
            // GetPlotSize bounds the grid by maxSize, and the two rates are source cells per plot
            // cell.
            this._dataSize = DataMAUtility.GetPlotSize(dataSize, maxSize);
            // Example: a 512x400 source in a 256x200 plot gives rates 2.0 and 2.0, so plot cell
            // (10, 7) samples source (20, 14); truncation takes one source cell and does no
            // averaging.
            double widthRate = (double)dataSize.Width / this._dataSize.Width;
            double heightRate = (double)dataSize.Height / this._dataSize.Height;
            this._data = new float[this._dataSize.Width * this._dataSize.Height];
            // Starting the minimum at double.MaxValue lets the first value replace it; the maximum
            // can start at 0 because every stored value is clamped to zero or more. An empty grid
            // leaves the minimum at double.MaxValue.
            this._rawMin = double.MaxValue;
            this._rawMax = 0.0;
            for (int y = 0; y < this._dataSize.Height; ++y)
            {
                for (int x = 0; x < this._dataSize.Width; ++x)
                {
                    int refX = (int)( x * widthRate );
                    int refY = (int)( y * heightRate );
                    float val = 0.0f;
                    if ( hasConcentration )
                    {
                        val = ( float )this._dataMA.GetWTRawData(refX, refY);
                    }
                    else
                    {
                        val = ( float )this._dataMA.GetRawData(refX, refY);
                    }
                    // Negatives become zero before they reach the min/max tracking and the stored
                    // grid.
                    val = ( val < 0.0 ) ? 0.0f : val;
                    this._rawMin = Math.Min(val, this._rawMin);
                    this._rawMax = Math.Max(val, this._rawMax);
                    this._data[y * this._dataSize.Width + x] = val;
                }
            }
            if (hasConcentration)
            {
                // Example: a stored StepC of 0.1 or 12 becomes 10, while 0.5 is kept.
                if ((this.StepC < 0.2f) || (10.0f < this.StepC))
                {
                    this.StepC = 10.0f;
                }
            }
            else
            {
                this.StepC = 1.0f;
            }
            // This must follow the loop because it scales the raw minimum and maximum just
            // computed; it also builds ConcList and the rate when the dictionary is empty.
            this.UpdateMinMaxValues();

            // Only an unset range is filled: first from the scaled intensities, then, in
            // concentration mode, from the first maProps entry with the same Name, whose stored
            // range replaces both values.
            if (this.MaxScale < 0)
            {
                this.MinScale = (float)this._minIntensity;
                this.MaxScale = (float)this._maxIntensity;
                if ( hasConcentration && (maProps != null))
                {
                    foreach (var ma in maProps)
                    {
                        if ( ma.Name == this.Name )
                        {
                            this.MinScale = ma.MinScale;
                            this.MaxScale = ma.MaxScale;
                            break; // break for.
                        }
                   }
                }
            }

            return true;
        }

        /// <summary>
        /// 濃度で補正したときの最大値、最小値を算出します。
        /// </summary>
        public void UpdateMinMaxValues()
        {
            // Without a DataMA from a successful read, the intensities and atomic weight keep
            // their previous values.
            if (this._dataMA == null)
            {
                return;
            }
            // The rate comes only from PrepareConcList or a copy, so a non-empty ConcList keeps
            // the current rate, which is 0 until one of those sets it.
            if ((this.ConcList == null) || (this.ConcList.Count == 0))
            {
                this.PrepareConcList();
            }
            // Example: raw range 0 to 400 with a rate of 2.5 gives intensities 0 and 1000.
            this._minIntensity = this._rawMin * this._compRate ;
            this._maxIntensity = this._rawMax * this._compRate ;

            // The reset is needed because the Valence branch accumulates with +=, so repeated
            // calls would otherwise keep adding onto the previous result.
            this._atomicWeight = 0.0;
            // For the Valence unit, the atomic weight is the sum over the composition of element
            // atomic weight times its value. Otherwise it is this element's atomic weight times
            // _compRate.
            if (this.CompositionUnit == ElementUnit.Valence)
            {
                foreach (ElementProp element in CompositionList)
                {
                    this._atomicWeight += ServiceBase<ConfigService>.Provider.Elements[element.Element].PhysicalConst.AtomicWeight * element.Value;
                }
            }
            else
            {
                this._atomicWeight = ServiceBase<ConfigService>.Provider.Elements[this.Element].PhysicalConst.AtomicWeight * this._compRate;
            }
        }

        /// <summary>
        /// 組成リストのディクショナリを用意します。
        /// </summary>
        public void PrepareConcList()
        {
            // DataPHListProp.PrepareConcList fills the dictionary from the composition list and
            // its unit.
            DataPHListProp.PrepareConcList(this.ConcList, this.CompositionList, this.CompositionUnit);
            double sum = 0.0;
            foreach (var conc in this.ConcList.Values)
            {
                sum += conc;
            }
            // The rate is the total of all dictionary values divided by this element's value.
            // Example: Fe 2 and O 3 with Element Fe give 5 / 2 = 2.5. A missing key makes the
            // Dictionary indexer throw KeyNotFoundException, and a zero value gives an infinite or
            // NaN rate from double division.
            this._compRate = (float)(sum / this.ConcList[this.Element]);
        }

        /// <summary>
        /// 指定の座標のデータを取得します。
        /// </summary>
        /// <param name="x">x座標を指定します。</param>
        /// <param name="y">y座標を指定します。</param>
        /// <param name="hasConcentration">濃度かどうかです。</param>
        /// <returns>座標のデータを返します。</returns>
        internal float GetDataAt(int x, int y , bool hasConcentration )
        {
            // In non-concentration mode nothing is prepared here, so the result uses whatever rate
            // is already set, which is 0 before any preparation.
            if ( hasConcentration )
            {
                if ((this.ConcList == null) || (this.ConcList.Count == 0))
                {
                    PrepareConcList();
                }
            }
            // x and y are plot coordinates within DataSize, not source coordinates. Example: width
            // 256 and cell (3, 2) read index 515. With no grid loaded the result is 0 times the
            // rate.
            return ((this._data != null) ? this._data[y * this._dataSize.Width + x] : 0.0f) * this._compRate ;
        }

        /// <summary>
        /// 指定の座標のデータを取得します。
        /// </summary>
        /// <param name="x">x座標を指定します。</param>
        /// <param name="y">y座標を指定します。</param>
        /// <param name="hasConcentration">濃度かどうかです。</param>
        /// <returns>座標のデータを返します。</returns>
        internal float GetDataAtDT(int x, int y, bool hasConcentration)
        {
            if (hasConcentration)
            {
                if ((this.ConcList == null) || (this.ConcList.Count == 0))
                {
                    PrepareConcList();
                }
            }
            float val = 0.0f;
            // Unlike GetDataAt, this reads the DataMA directly in source coordinates, so it has
            // full resolution and no zero clamp, but it applies the same rate scaling.
            if (this.DataMA != null)
            {
                if (hasConcentration)
                {
                    val = (float)this.DataMA.GetWTRawData(x, y);
                }
                else
                {
                    val = (float)this.DataMA.GetRawData(x, y);
                }
            }
            val *= this._compRate;
            return val;
        }


        /// <summary>
        /// Raw DataのMIN、MAXを取得する
        /// </summary>
        public void GetMinMaxDT(bool hasConcentration, out float min, out float max)
        {
            // With nothing loaded, both outputs are 0 and no ConcList preparation happens.
            if ( this._dataMA == null)
            {
                min = max = 0;
                return;
            }
            double minV = 0, maxV = 0;
            // These extremes come from DataMA for the whole map, not from the sampled grid, and
            // unlike RawMIn and RawMax they are not clamped at zero.
            if (hasConcentration)
            {
                this._dataMA.GetWTMaxMin(ref maxV, ref minV);
            }
            else
            {
                this._dataMA.GetMaxMin(ref minV, ref maxV);
            }
            // Here the rate is prepared whatever hasConcentration is, unlike the per-cell getters.
            if ((this.ConcList == null) || (this.ConcList.Count == 0))
            {
                PrepareConcList();
            }
            // Example: extremes 10 and 200 with a rate of 2.5 give 25 and 500.
            min = (float)(minV * this._compRate);
            max = (float)(maxV * this._compRate);
        }


        #endregion

        #region プロパティ

        /// <summary>
        /// 組成からイメージの表示名を取得する
        /// </summary>
        public string DisplayName
        {
            get
            {
                string disp;
                // When the composition text equals the bare element name, the stored Name is shown
                // instead; otherwise the composition text is the display name.
                disp = DataMAUtility.GetCompositionName(this.CompositionList, this.CompositionUnit);
                if (disp == this.Element.ToString())
                {
                    return this.Name;
                }
                return disp;
            }
        }
        #endregion

        #endregion
    }

    #endregion

    #region BGImageProp

    /// <summary>
    /// 背景MAイメージのプロパティクラスです。
    /// </summary>
    [PropsClassAttribute]
    public class BGImageProp : PropsBase
    {
        #region 列挙型

        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnumAttribute]
        public enum Item : int
        {
            /// <summary>
            /// 背景MAイメージ名です。
            /// </summary>
            [PropItemAttribute(typeof(string))]
            Name,

            /// <summary>
            /// パスです。
            /// </summary>
            [PropItemAttribute(typeof(string))]
            Path,
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 背景MAイメージ名を取得または設定します。
        /// </summary>
        public string Name
        {
            get { return (string)this[Item.Name]; }
            set { this[Item.Name] = value; }
        }

        /// <summary>
        /// パスを取得または設定します。
        /// </summary>
        public string Path
        {
            get { return (string)this[Item.Path]; }
            set { this[Item.Path] = value; }
        }

        #endregion

        #region インスタンス変数

        /// <summary>
        /// データ MA のインスタンス変数です。
        /// </summary>
        private DataMA _dataMA;

        /// <summary>
        /// データイメージのインスタンス変数です。
        /// </summary>
        private Image _dataImage;

        /// <summary>
        /// データのサイズのインスタンス変数です。
        /// </summary>
        private Size _dataSize;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public BGImageProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="name">背景MAイメージ名を指定します。</param>
        /// <param name="path">パスを指定します。</param>
        public BGImageProp(string name, string path)
            : base(typeof(Item), "1.00")
        {
            this.Name = name;
            this.Path = path;
        }

        #endregion

        #region メソッド
        #region 内部メソッド

        /// <summary>
        /// 指定のプロパティインスタンスにパラメータをコピーします。
        /// </summary>
        /// <param name="destProp">コピー先のプロパティインスタンスを指定します。</param>
        internal void CopyBGImagePropProperties(BGImageProp destProp)
        {
            // Image, DataMA and size are handed over as they are, so both records share the same
            // Image and DataMA objects.
            destProp.DataImage = this.DataImage;
            destProp.DataMA = this.DataMA;
            destProp.DataSize = this.DataSize;
        }

        /// <summary>
        /// データ MA を設定します。
        /// </summary>
        /// <param name="hasConcentration">濃度かどうかです。</param>
        internal void ReadDataMA(bool hasConcentration)
        {
            // Unlike MAImageProp.ReadDataMA, this has no ParentFolder fallback and reports no
            // result; on an early return the fields keep their earlier values.
            DataFile dataFile = DataMAUtility.OpenDataFile(this.Path);
            if (dataFile == null)
            {
                return;
            }
            dataFile.Open();
            if (dataFile.DataList.Count < 1)
            {
                return;
            }
            this._dataMA = dataFile.DataList[0] as DataMA;
            if (hasConcentration)
            {
                // The size here is the full measured grid with no downsampling, again chosen from
                // the WT or plain family to match the mode.
                this._dataSize = this._dataMA.WTRawDataSize;
            }
            else
            {
                this._dataSize = this._dataMA.RawDataSize;
            }
        }

        /// <summary>
        /// データのイメージファイルを設定します。
        /// </summary>
        internal void ReadDataImage()
        {
            // Path is given to FileMan with the CommonSetting location and BitmapFile type; if
            // that reports the file missing, DataImage keeps its previous value.
            if (!FileMan.FileExists(FileLocation.CommonSetting, FileType.BitmapFile, this.Path))
            {
                return;
            }
            ImgFile imgFile = new ImgFile( FileLocation.CommonSetting, FileType.BitmapFile, this.Path);
            // GetThumbnailImage requires an abort delegate, and this one always returns false, so
            // it never asks to abort.
            Image.GetThumbnailImageAbort callback = () => { return false; };
            // Requesting the image's own width and height gives a full-size new Image, a separate
            // object from imgFile.Bmp.
            this._dataImage = imgFile.Bmp.GetThumbnailImage( imgFile.ImageWidth, imgFile.ImageHeight, callback, IntPtr.Zero);
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// データイメージを取得します。
        /// </summary>
        public Image DataImage
        {
            get { return this._dataImage; }
            private set { this._dataImage = value; }
        }

        /// <summary>
        /// データ MA を取得します。
        /// </summary>
        public DataMA DataMA
        {
            get { return this._dataMA; }
            private set { this._dataMA = value; }
        }

        /// <summary>
        /// データのサイズを取得します。
        /// </summary>
        public Size DataSize
        {
            get { return this._dataSize; }
            private set { this._dataSize = value; }
        }

        #endregion

        #endregion
    }

    #endregion

    #region CombinationProp

    /// <summary>
    /// 結合PHのプロパティクラスです
    /// </summary>
    [PropsClassAttribute]
    public class CombinationProp : PropsBase
    {
        #region 列挙型

        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnumAttribute]
        public enum Item : int
        {
            /// <summary>
            /// 要素Aです．
            /// </summary>
            [PropItemAttribute(typeof(string))]
            Name1,
            /// <summary>
            /// 値要素Bです
            /// </summary>
            [PropItemAttribute(typeof(string))]
            Name2,
            /// <summary>
            /// 要素Cです．
            /// </summary>
            [PropItemAttribute(typeof(string))]
            Name3,
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// Name1（要素A、横軸）を取得または設定します．
        /// </summary>
        public string Name1
        {
            get { return (string)this[Item.Name1]; }
            set { this[Item.Name1] = value; }
        }

        /// <summary>
        /// Name2（要素B、縦軸）を取得または設定します．
        /// </summary>
        public string Name2
        {
            get { return (string)this[Item.Name2]; }
            set { this[Item.Name2] = value; }
        }

        /// <summary>
        /// Name3（要素C、カラー）を取得または設定します．
        /// </summary>
        public string Name3
        {
            get { return (string)this[Item.Name3]; }
            set { this[Item.Name3] = value; }
        }

        /// <summary>
        /// ヒストグラムであるかどうかを取得します．
        /// </summary>
        public bool IsHistogram
        {
            // For any names exactly one of the three flags is true: a non-empty Name3 means
            // three-axis, and otherwise Name2 decides between two-axis and histogram; a Name3 with
            // an empty Name2 still counts as three-axis.
            get { return string.IsNullOrEmpty(this.Name2) && string.IsNullOrEmpty(this.Name3); }
        }

        /// <summary>
        /// 2軸プロットであるかどうかを取得します．
        /// </summary>
        public bool IsTwoAxis
        {
            get { return (!string.IsNullOrEmpty(this.Name2) && string.IsNullOrEmpty(this.Name3)); }
        }

        /// <summary>
        /// 3軸プロットであるかどうかを取得します．
        /// </summary>
        public bool IsThreeAxis
        {
            get { return (!string.IsNullOrEmpty(this.Name3)); }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化します．
        /// </summary>
        public CombinationProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>
        /// インスタンスを初期化します．
        /// </summary>
        /// <param name="name1">Name1を指定します．</param>
        /// <param name="name2">Name2を指定します．</param>
        /// <param name="name3">Name3を指定します．</param>
        public CombinationProp(string name1, string name2, string name3)
            : base(typeof(Item), "1.00")
        {
            this.Name1 = name1;
            this.Name2 = name2;
            this.Name3 = name3;
        }

        /// <summary>
        /// インスタンスを初期化します．
        /// </summary>
        /// <param name="names">Elementsを指定します．</param>
        public CombinationProp(List<string> names )
            : base(typeof(Item), "1.00")
        {
            // Names after the third are ignored, names not supplied are left unassigned, and a
            // null list throws on Count.
            if (0 < names.Count)
            {
                this.Name1 = names[0];
            }
            if (1 < names.Count)
            {
                this.Name2 = names[1];
            }
            if (2 < names.Count)
            {
                this.Name3 = names[2];
            }
        }

        /// <summary>
        /// 等号比較演算子です．
        /// </summary>
        /// <param name="a">比較対象インスタンス1を指定します。</param>
        /// <param name="b">比較対象インスタンス2を指定します。</param>
        /// <returns>内容が等しい場合は true を、異なる場合は false を返します。</returns>
        public static bool operator ==(CombinationProp a, CombinationProp b)
        {
            // Two nulls compare equal; a null on one side only yields false, because
            // Equals(CombinationProp) rejects a null argument.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        /// <summary>
        /// 不等号比較演算子です。
        /// </summary>
        /// <param name="a">比較対象インスタンス1を指定します。</param>
        /// <param name="b">比較対象インスタンス2を指定します。</param>
        /// <returns>内容が異なる場合は true を、等しい場合は false を返します。</returns>
        public static bool operator !=(CombinationProp a, CombinationProp b)
        {
            return !( a == b );
        }

        /// <summary>
        /// 等号比較です。
        /// </summary>
        /// <param name="obj">比較オブジェクト1を指定します。</param>
        /// <returns>内容が等しい場合は true を、異なる場合は false を返します。</returns>
        public override bool Equals(object obj)
        {
            // A null or an object of another type is never equal.
            CombinationProp b = obj as CombinationProp;
            if (ReferenceEquals(b, null))
            {
                return false;
            }

            // b is typed CombinationProp, so overload resolution calls Equals(CombinationProp)
            // rather than recursing into this override.
            return this.Equals(b);
        }

        /// <summary>
        /// 値が等しいかどうかを判定します。
        /// </summary>
        /// <param name="p">対象インスタンスを指定します。</param>
        /// <returns>値が等しいかどうかを返します。</returns>
        public bool Equals(CombinationProp p)
        {
            if (ReferenceEquals(p, null))
            {
                return false;
            }
            // String == compares ordinally by value, so null and "" differ, and so do "Fe" and
            // "fe".
            if ((p.Name1 == this.Name1) && (p.Name2 == this.Name2 ) && (p.Name3 == this.Name3) )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 値が等しいかどうかを判定します。
        /// </summary>
        /// <param name="p">対象インスタンスを指定します。</param>
        /// <param name="ignoreOrder">要素の順序を無視するかどうかを指定します。</param>
        /// <returns>値が等しいかどうかを返します。</returns>
        public bool Equals(CombinationProp p, bool ignoreOrder)
        {
            if ( ignoreOrder )
            {
                // Example: (Fe, O, "") against (O, Fe, "") is equal, while (Fe, Fe, "") is not,
                // because the second Fe finds nothing left to remove.
                List<string> names = new List<string>();
                names.Add(this.Name1);
                names.Add(this.Name2);
                names.Add(this.Name3);
                // Each of p's names takes one matching name out of this instance's names, so a
                // repeated name must be repeated in both. A null p throws here, unlike the ordered
                // comparison.
                if ( names.Remove( p.Name1 ) &&
                    names.Remove(p.Name2) &&
                    names.Remove(p.Name3))
                {
                    return true;
                }
                return false;
            }

            return this.Equals(p);
        }

        /// <summary>
        /// ハッシュコード値を返します。
        /// </summary>
        /// <returns>ハッシュコード値を返します。</returns>
        public override int GetHashCode()
        {
            // XOR does not depend on order, so permuted names hash alike; this stays consistent
            // with both the ordered and the order-free comparison. All three names must be
            // non-null here.
            return this.Name1.GetHashCode() ^ this.Name2.GetHashCode() ^ this.Name3.GetHashCode();
        }

        /// <summary>
        /// 文字列に変換します。
        /// </summary>
        /// <returns>文字列を返します。</returns>
        public override string ToString()
        {
            string val = string.Empty;
            // This uses the same mode split as Elements. Example: Fe and O give "Fe - O". A
            // three-axis record with an empty Name2 gives "Fe -  - O".
            if ( this.IsHistogram )
            {
                val = this.Name1;
            }
            else if ( this.IsTwoAxis)
            {
                val = this.Name1;
                val += " - " + this.Name2;
            }
            else
            {
                val = this.Name1;
                val += " - " + this.Name2;
                val += " - " + this.Name3;
            }
            return val;
        }

        /// <summary>
        /// 文字列から変換します。
        /// </summary>
        /// <param name="s">文字列を指定します。</param>
        /// <returns>文字列から変換してインスタンスを返します。</returns>
        public static CombinationProp FromString(string s)
        {
            CombinationProp ret = new CombinationProp();

            // Splitting on every dash and trimming turns "Fe - O" back into Fe and O. A name that
            // contains a dash splits into extra pieces, pieces past the third are dropped, missing
            // pieces leave Name2 and Name3 unassigned, and a null string throws.
            string[] name = s.Split('-');
            ret.Name1 = name[0].Trim();
            if (1 < name.Length)
            {
                ret.Name2 = name[1].Trim();
            }
            if (2 < name.Length)
            {
                ret.Name3 = name[2].Trim();
            }

            return ret;
        }

        /// <summary>
        /// 組成を元素のリストとして取得する
        /// </summary>
        public List<string> Elements
        {
            get
            {
                List<string> list = new List<string>();
                // A three-axis record lists Name2 even when it is empty, so the list always has
                // one, two or three entries by mode.
                if (this.IsHistogram)
                {
                    list.Add(this.Name1);
                }
                else if (this.IsTwoAxis)
                {
                    list.Add(this.Name1);
                    list.Add(this.Name2);
                }
                else
                {
                    list.Add(this.Name1);
                    list.Add(this.Name2);
                    list.Add(this.Name3);
                }
                return list;
            }
        }
        #endregion
    }

    #endregion

    #region ColorLevelProp

    /// <summary>
    /// カラーレベルプロパティクラスです。
    /// ヒストグラムの場合はNameのみ内容があります。
    /// </summary>
    [PropsClassAttribute]
    public class ColorLevelProp : PropsBase
    {
        #region 列挙型

        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnumAttribute]
        public enum Item : int
        {
            /// <summary>
            /// 元素です。
            /// </summary>
            [PropItemAttribute(typeof(CombinationProp))]
            Elements,
            /// <summary>
            /// 色の情報を持つカラー配列です。(Count, Color)
            /// </summary>
            [PropListAttribute(typeof(ColorInformationProp))]
            ColorList,

            /// <summary>
            /// 最小値のカラー配列のプロット数を取得または設定します．
            /// </summary>
            [PropItemAttribute(typeof(int))]
            MinPlot,

            /// <summary>
            /// 最大値のカラー配列のプロット数を取得または設定します．
            /// </summary>
            [PropItemAttribute(typeof(int))]
            MaxPlot,
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 組成を取得または設定します。
        /// </summary>
        public CombinationProp Elements
        {
            get { return (CombinationProp)this[Item.Elements]; }
            set { this[Item.Elements] = value; }
        }

        /// <summary>
        /// 色のリストを取得します。
        /// </summary>
        public PropsList<ColorInformationProp> ColorList
        {
            get { return (PropsList<ColorInformationProp>)this[Item.ColorList]; }
        }

        /// <summary>
        /// 最小値のカラー配列のプロット数を取得または設定します。
        /// </summary>
        public int MinPlot
        {
            get { return (int)this[Item.MinPlot]; }
            set { this[Item.MinPlot] = value; }
        }

        /// <summary>
        /// 最大値のカラー配列のプロット数を取得または設定します。
        /// </summary>
        public int MaxPlot
        {
            get { return (int)this[Item.MaxPlot]; }
            set { this[Item.MaxPlot] = value; }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ColorLevelProp()
            : base(typeof(Item), "1.00")
        {
            // MaxPlot starts at -1, while MinPlot is left to the base default.
            this.MaxPlot = -1;
        }
        #endregion

        #region メソッド
        #region 内部メソッド
        /// <summary>
        /// Builds colorCount thresholds from minInt to maxInt and pairs each with a color: the
        /// first pairs with minColor, and each later one with a color whose hue is set by its
        /// position in the range. ColorList ends with colorCount entries.
        /// </summary>
        public static ColorLevelProp Create(int minInt, int maxInt, int colorCount, Color minColor, bool adjustColorLevel)
        {
            ColorLevelProp colorLevelProp = new ColorLevelProp();
            int[] colorArray = new int[colorCount];

            // Scaling by 1000 keeps fractional threshold steps in integer arithmetic until they
            // are divided back when stored; inputs beyond about ±2,147,483 overflow the int
            // product.
            maxInt *= 1000;
            minInt *= 1000;

            // colorCount must be at least 1, since index 0 is always written. Example with range 0
            // to 100 and 4 colors, in scaled units: linear gives 0, 50000, 75000, 100000, and
            // squared spacing gives 0, 25000, 56250, 100000.
            for (int workCount = 1; workCount <= colorCount; workCount++)
            {
                if (workCount == 1)
                {
                    colorArray[0] = minInt;
                }
                else
                {
                    if (adjustColorLevel)
                    {
                        colorArray[workCount - 1] = (int)(minInt + (Math.Pow((double)workCount, 2.0) * (maxInt - minInt) / Math.Pow((double)colorCount, 2.0)));
                    }
                    else
                    {
                        colorArray[workCount - 1] = (int)(minInt + workCount * (double)(maxInt - minInt) / colorCount);
                    }
                }
            }

            int paletteColorTotal = colorArray.Length;
            // These lines are spaced evenly between the first and last thresholds whatever
            // adjustColorLevel is, and they only drive the hues. Example: a step of 33333.33 gives
            // 0, 33333, 66666, 100000, each truncated after adding to the truncated previous
            // value.
            int[] colorLevelLine = new int[paletteColorTotal];
            colorLevelLine[0] = colorArray[0];
            colorLevelLine[colorLevelLine.Length - 1] = colorArray[paletteColorTotal - 1];
            for (int workCount = 1; workCount < paletteColorTotal - 1; workCount++)
            {
                colorLevelLine[workCount] = (int)(colorLevelLine[workCount - 1] + ((double)(colorArray[paletteColorTotal - 1] - colorArray[0])) / (double)(paletteColorTotal - 1));
            }

            // The first entry always pairs minColor with the lowest threshold.
            colorLevelProp.ColorList.Add(new ColorInformationProp(minColor, colorArray[0] / 1000));

            int minLine;
            int maxLine;
            int hsvMinLine;
            int hsvMaxLine;
            for (int workCount = 1; workCount < colorCount; workCount++)
            {
                minLine = 0;
                maxLine = colorLevelLine[colorLevelLine.Length - 1] - colorLevelLine[0];
                hsvMinLine = colorCount;
                hsvMaxLine = colorCount;
                // An empty range, where minInt equals maxInt, skips the division and leaves both
                // hues at colorCount, so every later color is identical.
                if (maxLine != 0)
                {
                    // Hue is colorCount minus colorCount times the line's share of the range.
                    // Example with 4 colors: step 1 gives hues 4 and 3, step 2 gives 3 and 2, and
                    // step 3 gives 2 and 0.
                    minLine = (int)(((double)colorCount) * (colorLevelLine[workCount - 1] - colorLevelLine[0]) / maxLine);
                    hsvMinLine -= minLine;
                    minLine = (int)(((double)colorCount) * (colorLevelLine[workCount] - colorLevelLine[0]) / maxLine);
                    hsvMaxLine -= minLine;
                }
                Color min = ColorHandler.HSVtoColor(hsvMinLine, 255, 255);
                Color max = ColorHandler.HSVtoColor(hsvMaxLine, 255, 255);

                int red;
                int green;
                int blue;
                float G = 256.0f;
                // This equals max plus (max - min) / 255, so the result lands at or just past the
                // max color; Convert.ToInt32 rounds to nearest. Example: min 0 and max 255 give
                // 256, which is clamped to 255; min 100 and max 200 give 200.
                red = Convert.ToInt32(min.R + (float)(((max.R - min.R) / 255.0f) * G));
                green = Convert.ToInt32(min.G + (float)(((max.G - min.G) / 255.0f) * G));
                blue = Convert.ToInt32(min.B + (float)(((max.B - min.B) / 255.0f) * G));
                if (red < 0)
                    red = 0;
                if (green < 0)
                    green = 0;
                if (blue < 0)
                    blue = 0;
                if (red > 255)
                    red = 255;
                if (green > 255)
                    green = 255;
                if (blue > 255)
                    blue = 255;
                // Integer division truncates the stored count toward zero, so 56250 becomes 56.
                colorLevelProp.ColorList.Add(new ColorInformationProp(Color.FromArgb(red, green, blue), colorArray[workCount] / 1000));
            }
            return colorLevelProp;
        }
        #endregion
        #endregion
    }

    #endregion

    #region ColorInformationProp

    /// <summary>
    /// 色のプロパティクラスです。
    /// </summary>
    [PropsClassAttribute]
    public class ColorInformationProp : PropsBase
    {
        #region 列挙型

        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnumAttribute]
        public enum Item : int
        {
            /// <summary>
            /// 色です。
            /// </summary>
            [PropItemAttribute(typeof(System.Drawing.Color))]
            Color,
            /// <summary>
            /// カウントです。
            /// </summary>
            [PropItemAttribute(typeof(int))]
            Count,
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 色を取得または設定します。
        /// </summary>
        public Color Color
        {
            get { return (Color)this[Item.Color]; }
            set { this[Item.Color] = value; }
        }

        /// <summary>
        /// カウントを取得または設定します。
        /// </summary>
        public int Count
        {
            // In lists built by ColorLevelProp.Create, this holds the scaled threshold divided
            // back by 1000.
            get { return (int)this[Item.Count]; }
            set { this[Item.Count] = value; }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ColorInformationProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="color">色を指定します。</param>
        /// <param name="count">カウントを指定します。</param>
        public ColorInformationProp(Color color, int count)
            : base(typeof(Item), "1.00")
        {
            this.Color = color;
            this.Count = count;
        }
        #endregion
    }

    #endregion

    #region IdentificationProp

    /// <summary>
    /// 自動判別プロパティクラスです。
    /// </summary>
    [PropsClassAttribute]
    public class IdentificationProp : PropsBase
    {
        #region 列挙型

        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnumAttribute]
        public enum Item : int
        {
            /// <summary>
            /// 元素リストです。
            /// </summary>
            [PropListAttribute(typeof(ElementProp))]
            Elements,

            /// <summary>
            /// 形状を取得または設定します。
            /// </summary>
            [PropItemAttribute(typeof(MarkShape))]
            MarkShape,

            /// <summary>
            /// 色です。
            /// </summary>
            [PropItemAttribute(typeof(Color))]
            MarkColor,

            /// <summary>
            /// 単位です。
            /// </summary>
            [PropItemAttribute(typeof(ElementUnit))]
            Unit,
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 元素リストを取得します。
        /// </summary>
        public PropsList<ElementProp> Elements
        {
            // Equality compares this list through DataPHListProp.CompareElements, together with
            // each side's Unit.
            get { return (PropsList<ElementProp>)this[Item.Elements]; }
        }

        /// <summary>
        /// 形状を取得または設定します。
        /// </summary>
        public MarkShape MarkShape
        {
            get { return (MarkShape)this[Item.MarkShape]; }
            set { this[Item.MarkShape] = value; }
        }

        /// <summary>
        /// 色を取得または設定します。
        /// </summary>
        public Color MarkColor
        {
            get { return (Color)this[Item.MarkColor]; }
            set { this[Item.MarkColor] = value; }
        }

        /// <summary>
        /// 単位を取得または設定します。
        /// </summary>
        public ElementUnit Unit
        {
            get { return (ElementUnit)this[Item.Unit]; }
            set { this[Item.Unit] = value; }
        }

        /// <summary>
        /// 組成リストのディクショナリを取得します。
        /// </summary>
        public Dictionary<Element, double> ConcList = new Dictionary<Element, double>();

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public IdentificationProp()
            : base(typeof(Item), "1.00")
        {
        }
        #endregion

        #region 比較メソッド

        /// <summary>
        /// このオブジェクトと指定したオブジェクトが等しいかどうかを判定します。
        /// </summary>
        /// <param name="obj">指定されたオブジェクトを指定します。</param>
        /// <returns>指定されたオブジェクトが等しい場合は true を、異なる場合は false を返します。</returns>
        public override bool Equals(object obj)
        {
            // 等値の場合
            return this.Equals(obj as IdentificationProp);
        }

        /// <summary>
        /// このインスタンスのハッシュコードを取得します。
        /// </summary>
        /// <returns>ハッシュコードを返します。</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// このインスタンスと指定したプロパティが等しいかどうかを判定します。
        /// </summary>
        /// <param name="b">指定プロパティを指定します。</param>
        /// <returns>指定されたオブジェクトが等しい場合は true を、異なる場合は false を返します。</returns>
        private bool Equals(IdentificationProp b)
        {
            // Equals(object) arrives here because its argument is cast to IdentificationProp,
            // which selects this private overload; a null or another type gives false. ConcList
            // takes no part in equality.
            if (ReferenceEquals(b, null))
            {
                return false;
            }

            // 色が異なる場合はfalseを返す
            if ( ( this.MarkColor != b.MarkColor ) ||
                ( this.MarkShape != b.MarkShape ) || 
                ( this.Unit != b.Unit))
            {
                return (false);
            }

            // 組成リストを比較し、一致しているかを判定する
            return DataPHListProp.CompareElements(this.Elements, this.Unit, b.Elements, b.Unit);
        }

        #endregion

        #region メソッド
        #region 内部メソッド
        /// <summary>
        /// 指定のプロパティインスタンスにパラメータをコピーします。
        /// </summary>
        /// <param name="destProp">コピー先のプロパティインスタンスを指定します。</param>
        internal void CopyIdentPropProperties(IdentificationProp destProp)
        {
            // The dictionary is shared by reference, so both records see later changes to its
            // entries.
            destProp.ConcList = this.ConcList;
        }

        #endregion
        #endregion
    }

    #endregion

    #region ElementProp

    /// <summary>
    /// 元素プロパティクラスです。
    /// </summary>
    [PropsClassAttribute]
    public class ElementProp : PropsBase
    {
        #region 列挙型

        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnumAttribute]
        public enum Item : int
        {
            /// <summary>
            /// 元素です。
            /// </summary>
            [PropItemAttribute(typeof(Element))]
            Element,

            /// <summary>
            ///値です。
            /// </summary>
            [PropItemAttribute(typeof(double))]
            Value,
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 元素を取得または設定します。
        /// </summary>
        public Element Element
        {
            get { return (Element)this[Item.Element]; }
            set { this[Item.Element] = value; }
        }

        /// <summary>
        /// 値を取得または設定します。
        /// </summary>
        public double Value
        {
            // In MAImageProp's Valence mode, UpdateMinMaxValues multiplies this value by the
            // element's atomic weight and sums the products.
            get { return (double)this[Item.Value]; }
            set { this[Item.Value] = value; }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ElementProp()
            : base(typeof(Item), "1.00")
        {
        }
        #endregion
    }

    #endregion
}
