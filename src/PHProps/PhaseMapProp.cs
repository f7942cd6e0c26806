/*
 * Defines the property objects behind a phase map: the map itself, its phases, each phase's area
 * outlines, partial-analysis points and lines, matrix-correction reference lines, two axis-scale
 * structs and an undo record. Each PropsBase subclass declares a nested Item enum whose members
 * carry a PropItem or PropList attribute naming a value type. It passes that enum to the base
 * constructor, then reads and writes each such value through the base indexer with a cast.
 * PhaseMapProp holds a PropsList of PhaseProp, and each PhaseProp holds a PropsList of
 * PhaseAreaProp, filled through AddPhaseArea. A few values, such as the intensity totals, range,
 * scales, phase image and Combinations string, live in plain fields instead of the item indexer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Calvetix.XB.Epma.Base;

namespace Calvetix.XB.Epma.Data.PHProps
{
    /// <summary>
    /// フェーズマッププロパティを表すクラス
    /// </summary>
    [PropsClass]
    public class PhaseMapProp : PropsBase
    {
        /// <summary>
        /// フェーズマックス数
        /// </summary>
        public const int MaxPhase = 32;

        /// <summary>
        /// フェーズマッププロパティの属性列挙
        /// </summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>
            /// 名称
            /// </summary>
            [PropItem(typeof(string))]
            Name,
            /// <summary>
            /// 背景画像
            /// </summary>
            [PropItem(typeof(string))]
            BGImageName,
            /// <summary>
            /// ２軸に割り当てる元素
            /// </summary>
            [PropItem(typeof(CombinationProp))]
            TwoAxisAssigned,
            /// <summary>
            /// ３軸に割り当てる元素
            /// </summary>
            [PropItem(typeof(CombinationProp))]
            ThreeAxisAssigned,
            /// <summary>
            /// 解析モード
            /// </summary>
            [PropItem(typeof(AnalyzeMode))]
            AnalyzeMode,
            /// <summary>
            /// フェーズ
            /// </summary>
            [PropList(typeof(PhaseProp))]
            PhaseList,
            /// <summary>
            /// 選択しているフェーズ番号
            /// </summary>
            [PropItem(typeof(int))]
            SelectedPhaseNo,
            /// <summary>
            /// 自動２色分け指定
            /// </summary>
            [PropItem(typeof(int))]
            AutoColoringIndex,
            /// <summary>
            /// 部分分析領域
            /// </summary>
            [PropList(typeof(PartialAreaProp))]
            PartialAreas,
            /// <summary>
            /// 線分析ポイント
            /// </summary>
            [PropList(typeof(PartialLineProp))]
            PartialLines,
        }
        /// <summary>
        /// 最大トータルカウント
        /// </summary>
        private double _maxSumIntensity = 0.0;
        /// <summary>
        /// 最小トータルカウント 
        /// </summary>
        private double _minSumIntensity = 0.0;

        /// <summary>
        /// レンジが指定されているか
        /// </summary>
        private bool _ranged = false;
        /// <summary>
        /// レンジ最小値
        /// </summary>
        private double _rangeMin = 0.0;
        /// <summary>
        /// レンジ最大値
        /// </summary>
        private double _rangeMax = 0.0;


        /// <summary>
        /// ２軸スケール指定
        /// </summary>
        private TwoAxisScale _twoAxisScale;
        /// <summary>
        /// ３軸スケール指定
        /// </summary>
        private ThreeAxisScale _threeAxisScale;

        /// <summary>
        /// 部分分析中であるか(TRUE=部分分析中,FALSE=部分分析中でない)
        /// </summary>
        public bool PartialAreaPerforming = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PhaseMapProp() : base(typeof(PhaseMapProp.Item), "1.00")
        {
        }

        /// <summary>
        /// 名前
        /// </summary>
        public string Name
        {
            // Returns whatever the base indexer holds under Item.Name, cast to string; a null
            // stored value simply comes back as null because string is a reference type.
            get { return (string)this[Item.Name]; }
            set { this[Item.Name] = value; }
        }
        /// <summary>
        /// 背景画像
        /// </summary>
        public string BGImageName
        {
            // Like Name, this is a plain string item; nothing here checks that the name refers to
            // an existing image.
            get { return (string)this[Item.BGImageName]; }
            set { this[Item.BGImageName] = value; }
        }
        /// <summary>
        /// ２軸割り当て元素リスト
        /// </summary>
        public CombinationProp TwoAxisAssigned
        {
            // The cast is a reference cast, so a stored object of another type throws
            // InvalidCastException when read, while null passes through unchanged.
            get { return (CombinationProp)this[Item.TwoAxisAssigned]; }
            set { this[Item.TwoAxisAssigned] = value; }
        }
        /// <summary>
        /// ３軸割り当て元素リスト
        /// </summary>
        public CombinationProp ThreeAxisAssigned
        {
            // Same storage pattern as TwoAxisAssigned but under its own item, so the two-axis and
            // three-axis element sets are kept independently.
            get { return (CombinationProp)this[Item.ThreeAxisAssigned]; }
            set { this[Item.ThreeAxisAssigned] = value; }
        }
        /// <summary>解析モード</summary>
        public AnalyzeMode AnalyzeMode
        {
            // AnalyzeMode is read with an unboxing cast, so the stored object must be a boxed
            // AnalyzeMode; a boxed int of the same value would not unbox to it.
            get { return (AnalyzeMode)this[Item.AnalyzeMode]; }
            set { this[Item.AnalyzeMode] = value; }
        }

        /// <summary>フェーズ管理リスト</summary>
        public PropsList<PhaseProp> PhaseList
        {
            // Only a getter is offered, so callers change phases by adding to or removing from the
            // returned list object rather than replacing it.
            get { return (PropsList<PhaseProp>)this[Item.PhaseList]; }
        }
        /// <summary>選択しているフェーズ番号</summary>
        public int SelectedPhaseNo
        {
            // Value-type items are unboxed here: a null stored value throws NullReferenceException
            // and a box of another type throws InvalidCastException, so the stored object must be
            // a boxed int.
            get { return (int)this[Item.SelectedPhaseNo]; }
            set { this[Item.SelectedPhaseNo] = value; }
        }

        /// <summary>
        /// 自動２色分け指定（0なら指定なし、1以上なら上部側、-1以下なら下部時を２色）
        /// </summary>
        public int AutoColoringIndex
        {
            // The setter stores any int; the sign convention in the summary is only read by code
            // that consumes this value, not enforced here.
            get { return (int)this[Item.AutoColoringIndex]; }
            set { this[Item.AutoColoringIndex] = value; }
        }

        /// <summary>部分分析領域管理リスト</summary>
        public PropsList<PartialAreaProp> PartialAreas
        {
            // Getter only, like PhaseList; partial analysis areas are added to and removed from
            // this list object in place.
            get { return (PropsList<PartialAreaProp>)this[Item.PartialAreas]; }
        }
        /// <summary>部分線分析管理リスト</summary>
        public PropsList<PartialLineProp> PartialLines
        {
            // Getter only; line analysis entries are managed through the returned list itself.
            get { return (PropsList<PartialLineProp>)this[Item.PartialLines]; }
        }

        /// <summary>
        /// 最大トータルカウント
        /// </summary>
        public double MaxSumIntensity
        {
            // Unlike the item-backed properties above, this and the next six values are plain
            // fields outside the Item enum and do not pass through the base indexer;
            // CopyPhaseMapPropProperties is the code here that carries them to another instance.
            get { return _maxSumIntensity; }
            set { _maxSumIntensity = value; }
        }

        /// <summary>
        /// 最小トータルカウント
        /// </summary>
        public double MinSumIntensity
        {
            // Starts at 0.0 like MaxSumIntensity; the two setters accept any values and nothing
            // here keeps the minimum at or below the maximum.
            get { return _minSumIntensity; }
            set { _minSumIntensity = value; }
        }

        /// <summary>
        /// レンジが指定されているか
        /// </summary>
        public bool Ranged
        {
            // Flag that pairs with RangeMin and RangeMax; it defaults to false and the setters do
            // not tie the flag to the bounds.
            get { return _ranged; }
            set { _ranged = value; }
        }

        /// <summary>
        /// レンジ最小値
        /// </summary>
        public double RangeMin
        {
            // Stores any double; no check against RangeMax is made here.
            get { return _rangeMin; }
            set { _rangeMin = value; }
        }
        /// <summary>
        /// レンジ最大値
        /// </summary>
        public double RangeMax
        {
            // Stores any double; a caller that sets Ranged is expected to set both bounds itself.
            get { return _rangeMax; }
            set { _rangeMax = value; }
        }

        /// <summary>
        /// ２軸スケール指定
        /// </summary>
        public TwoAxisScale TwoAxisScale
        {
            // TwoAxisScale is a struct, so the getter returns a copy; assigning to a field of that
            // copy, such as prop.TwoAxisScale.XMinIntensity = 1, is a compile error, and the whole
            // struct must be assigned back.
            get { return _twoAxisScale; }
            set { _twoAxisScale = value; }
        }

        /// <summary>
        /// ３軸スケール指定
        /// </summary>
        public ThreeAxisScale ThreeAxisScale
        {
            // Also a struct returned by value, so update it by building a new ThreeAxisScale and
            // assigning it.
            get { return _threeAxisScale; }
            set { _threeAxisScale = value; }
        }

        /// <summary>
        /// プロパティ情報の更新
        /// </summary>
        /// <param name="destProp">コピー先フェーズマッププロパティ</param>
        internal void CopyPhaseMapPropProperties(PhaseMapProp destProp)
        {
            // Copies the seven field-backed values onto destProp; item-backed values such as Name,
            // AnalyzeMode and PhaseList are not touched. A null destProp throws
            // NullReferenceException at this first assignment, before anything is copied.
            destProp.MaxSumIntensity = this.MaxSumIntensity;
            destProp.MinSumIntensity = this.MinSumIntensity;
            destProp.Ranged = this.Ranged;
            destProp.RangeMax = this.RangeMax;
            destProp.RangeMin = this.RangeMin;
            // The scale structs are copied by value, so later changes to destProp's scales do not
            // affect this instance and vice versa.
            destProp.TwoAxisScale = this.TwoAxisScale;
            destProp.ThreeAxisScale = this.ThreeAxisScale;
        }
    } // End of class PhaseMapProp
    /// <summary>
    /// フェーズプロパティ
    /// </summary>
    [PropsClass]
    public class PhaseProp : PropsBase
    {
        /// <summary>フェーズプロパティ属性列挙</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>色</summary>
            [PropItem(typeof(Color))]
            Color,

            /// <summary>名称</summary>
            [PropItem(typeof(string))]
            Name,

            /// <summary>面積比率</summary>
            [PropItem(typeof(float))]
            AreaRatio,

            /// <summary>選択</summary>
            [PropItem(typeof(PhaseSelection))]
            Selection,

            /// <summary>面積</summary>
            [PropList(typeof(PhaseAreaProp))]
            AreaList,
        }
        /// <summary>
        /// 近似Kray比算出ＷＳ用引数列
        /// </summary>
        private string _combinations;

        /// <summary>最大領域数</summary>
        public const int MaxArea = 16;
        /// <summary>インスタンス作成</summary>
        public PhaseProp() : base(typeof(PhaseProp.Item), "1.00")
        {
        }
        /// <summary>色</summary>
        public Color Color
        {
            // Color is a struct stored boxed under Item.Color, so reading it unboxes and needs a
            // boxed Color to be present.
            get { return (Color)this[Item.Color]; }
            set { this[Item.Color] = value; }
        }
        /// <summary>名称</summary>
        public string Name
        {
            get { return (string)this[Item.Name]; }
            // Phase name item; any string, including null, is stored as given.
            set { this[Item.Name] = value; }
        }
        /// <summary>面積比率</summary>
        public float AreaRatio
        {
            // Unboxed as float, so the stored value must be a boxed float; a boxed double would
            // throw InvalidCastException.
            get { return (float)this[Item.AreaRatio]; }
            set { this[Item.AreaRatio] = value; }
        }
        /// <summary>選択</summary>
        public PhaseSelection Selection
        {
            get { return (PhaseSelection)this[Item.Selection]; }
            // PhaseSelection is stored and read through the item indexer like the other typed
            // items.
            set { this[Item.Selection] = value; }
        }

        /// <summary>面積リスト(参照のみ)</summary>
        public PropsList<PhaseAreaProp> AreaList
        {
            // Getter only; AddPhaseArea appends to this same list object.
            get { return (PropsList<PhaseAreaProp>)this[Item.AreaList]; }
        }

        /// <summary>
        /// 近似Kray比算出ＷＳ用引数列
        /// </summary>
        public string Combinations
        {
            // Plain field, not an item, so it is not among the values the Item enum declares; it
            // starts as null.
            get { return _combinations; }
            set { _combinations = value; }
        }

        /// <summary>フェーズマップ図</summary>
        private Bitmap _image = null;
        /// <summary>
        /// フェーズマップ図
        /// </summary>
        public Bitmap PhaseImage
        {
            // The setter only replaces the reference and does not dispose the previous bitmap;
            // RestorePhaseImage is the method here that disposes the old image before replacing
            // it.
            get { return _image; }
            set { _image = value; }
        }

        /// <summary>
        /// フェーズ図を退避する情報を作成する
        /// </summary>
        /// <returns>退避(フェーズ図なしならNULL)</returns>
        public MemoryStream StorePhaseImage()
        {
            // Returning null rather than an empty stream lets callers tell a phase without an
            // image apart from one whose image was saved.
            if (this.PhaseImage == null)
            {
                return null;
            }
            // A new stream is made on each call, and the caller owns it and is responsible for
            // disposing it.
            MemoryStream retMS = new MemoryStream();
            // PNG encoding is lossless, so an image restored from this stream has the same pixels
            // as the saved one.
            this.PhaseImage.Save(retMS, System.Drawing.Imaging.ImageFormat.Png);
            return retMS;
        }
        /// <summary>
        /// フェーズ図を復帰する
        /// </summary>
        /// <param name="ms">退避情報</param>
        public void RestorePhaseImage(MemoryStream ms)
        {
            // The old bitmap is disposed and cleared before decoding; if Image.FromStream then
            // throws, this phase is left with no image rather than the old one.
            if (this.PhaseImage != null)
            {
                this.PhaseImage.Dispose();
                this.PhaseImage = null;
            }
            // Image.FromStream throws ArgumentException when the stream does not hold image data
            // it can decode.
            Image img = Image.FromStream(ms);
            if (img != null)
            {
                // The clone keeps the bitmap independent of the stream, because an image made by
                // Image.FromStream needs its source stream to stay open; img itself is then
                // disposed. The "as" cast gives null when the decoded image is not a Bitmap.
                this.PhaseImage = img.Clone() as Bitmap;
                // The clone already holds its own copy of the pixels, so the stream-bound img can
                // be released here.
                img.Dispose();
            }
        }

        /// <summary>
        /// フェーズエリアを追加する
        /// </summary>
        /// <param name="c">エリア元素リスト</param>
        /// <param name="areaPoints">エリア座標配列</param>
        /// <returns>フェーズエリア</returns>
        public PhaseAreaProp AddPhaseArea(CombinationProp c, List<PointF> areaPoints)
        {
            // Builds the new area before adding it, so the list never holds a partly filled entry
            // while points are being written.
            PhaseAreaProp pap = new PhaseAreaProp();
            // The result of Clone is cast with as, so if it is not a CombinationProp the area's
            // Elements becomes null instead of throwing.
            pap.Elements = Clone(c) as CombinationProp;
            // List index 0 maps to point 1, index 1 to point 2, and so on; for example, three
            // points fill points 1 to 3.
            for (int i = 0; i < areaPoints.Count; i++)
            {
                // Point numbers above 9 are dropped by the indexer setter, so a list of more than
                // nine points keeps only the first nine. An empty list adds an area with no points
                // written.
                pap.SetPointXY(i + 1, areaPoints[i]);
            }
            // Appended at the end of AreaList; the same object is returned so the caller can go on
            // to set Ranged or the range bounds.
            this.AreaList.Add(pap);

            return pap;
        }
        /// <summary>
        /// フェーズエリアを追加する
        /// </summary>
        /// <param name="c">エリア元素リスト</param>
        /// <param name="areaPoints">エリア強度配列</param>
        /// <returns>フェーズエリア</returns>
        public PhaseAreaProp AddPhaseArea(CombinationProp c, List<float[]> areaPoints)
        {
            // Same flow as the PointF overload, but each entry is a float array written through
            // SetPointABC.
            PhaseAreaProp pap = new PhaseAreaProp();
            // Same as-cast as the other overload: a non-CombinationProp clone result leaves
            // Elements null.
            pap.Elements = Clone(c) as CombinationProp;
            for (int i = 0; i < areaPoints.Count; i++)
            {
                // SetPointABC skips null arrays and fills missing components with 0, so an entry
                // of {5, 7} sets X = 5, Y = 7 and C = 0 for that point.
                pap.SetPointABC(i + 1, areaPoints[i]);
            }
            this.AreaList.Add(pap);

            // Returns the area already added to AreaList.
            return pap;
        }
    } // End of class PhaseProp
    /// <summary>
    /// フェーズ領域プロパティ
    /// </summary>
    [PropsClass]
    public class PhaseAreaProp : PropsBase
    {
        /// <summary>フェーズ領域プロパティ属性列挙</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>指定している元素リスト</summary>
            [PropItem(typeof(CombinationProp))]
            Elements,

            /// <summary>座標数</summary>
            [PropItem(typeof(int))]
            Count,

            /// <summary>座標１Ｘ値</summary>
            [PropItem(typeof(float))]
            Point1X,
            /// <summary>座標１Ｙ値</summary>
            [PropItem(typeof(float))]
            Point1Y,
            /// <summary>座標１Ｃ値</summary>
            [PropItem(typeof(float))]
            Point1C,

            /// <summary>座標２Ｘ値</summary>
            [PropItem(typeof(float))]
            Point2X,
            /// <summary>座標２Ｙ値</summary>
            [PropItem(typeof(float))]
            Point2Y,
            /// <summary>座標２C値</summary>
            [PropItem(typeof(float))]
            Point2C,

            /// <summary>座標３X値</summary>
            [PropItem(typeof(float))]
            Point3X,
            /// <summary>座標３Y値</summary>
            [PropItem(typeof(float))]
            Point3Y,
            /// <summary>座標３C値</summary>
            [PropItem(typeof(float))]
            Point3C,

            /// <summary>座標４X値</summary>
            [PropItem(typeof(float))]
            Point4X,
            /// <summary>座標４Y値</summary>
            [PropItem(typeof(float))]
            Point4Y,
            /// <summary>座標４C値</summary>
            [PropItem(typeof(float))]
            Point4C,

            /// <summary>座標５X値</summary>
            [PropItem(typeof(float))]
            Point5X,
            /// <summary>座標５Y値</summary>
            [PropItem(typeof(float))]
            Point5Y,
            /// <summary>座標５C値</summary>
            [PropItem(typeof(float))]
            Point5C,

            /// <summary>座標６X値</summary>
            [PropItem(typeof(float))]
            Point6X,
            /// <summary>座標６Y値</summary>
            [PropItem(typeof(float))]
            Point6Y,
            /// <summary>座標６C値</summary>
            [PropItem(typeof(float))]
            Point6C,

            /// <summary>座標７X値</summary>
            [PropItem(typeof(float))]
            Point7X,
            /// <summary>座標７Y値</summary>
            [PropItem(typeof(float))]
            Point7Y,
            /// <summary>座標７C値</summary>
            [PropItem(typeof(float))]
            Point7C,

            /// <summary>座標８X値</summary>
            [PropItem(typeof(float))]
            Point8X,
            /// <summary>座標８Y値</summary>
            [PropItem(typeof(float))]
            Point8Y,
            /// <summary>座標８C値</summary>
            [PropItem(typeof(float))]
            Point8C,

            /// <summary>座標９X値</summary>
            [PropItem(typeof(float))]
            Point9X,
            /// <summary>座標９Y値</summary>
            [PropItem(typeof(float))]
            Point9Y,
            /// <summary>座標９C値</summary>
            [PropItem(typeof(float))]
            Point9C,

            /// <summary>レンジ指定するかどうか</summary>
            [PropItem(typeof(bool))]
            Ranged,
            /// <summary>レンジ最小値</summary>
            [PropItem(typeof(double))]
            RangeMin,
            /// <summary>レンジ最大値</summary>
            [PropItem(typeof(double))]
            RangeMax,
        }
        /// <summary>インスタンス作成</summary>
        public PhaseAreaProp() : base(typeof(PhaseAreaProp.Item), "1.00")
        {
            // Runs after the base constructor has set up the items, so Count starts at 4.
            this.Count = 4;
        }

        /// <summary>
        /// 座標の取り出し/設定 
        /// </summary>
        /// <param name="i">ビット位置１～９</param>
        /// <param name="axis">X≒0,Y≒1,C≒2</param>
        /// <returns>座標値</returns>
        [System.Runtime.CompilerServices.IndexerName("PointItem")]
        public float this[int i, Axis axis]
        {
            // IndexerName gives this indexer the metadata name PointItem; with the default name
            // Item it would clash with the nested Item enum. Valid positions are 1 to 9 on axes X,
            // Y and C.
            get
            {
                // Dispatches first on axis, then on point number; for example, this[3, Axis.Y]
                // reads Item.Point3Y.
                switch (axis)
                {
                    case Axis.X:
                        {
                            // Each case unboxes the stored value as float, so these items must
                            // hold boxed floats.
                            switch (i)
                            {
                                case 1:
                                    return (float)this[Item.Point1X];
                                case 2:
                                    return (float)this[Item.Point2X];
                                case 3:
                                    return (float)this[Item.Point3X];
                                case 4:
                                    return (float)this[Item.Point4X];
                                case 5:
                                    return (float)this[Item.Point5X];
                                case 6:
                                    return (float)this[Item.Point6X];
                                case 7:
                                    return (float)this[Item.Point7X];
                                case 8:
                                    return (float)this[Item.Point8X];
                                case 9:
                                    return (float)this[Item.Point9X];
                            }
                            // Point numbers outside 1 to 9 reach this break and fall through to
                            // the default return below.
                            break;
                        }
                    case Axis.Y:
                        {
                            switch (i)
                            {
                                case 1:
                                    return (float)this[Item.Point1Y];
                                case 2:
                                    return (float)this[Item.Point2Y];
                                case 3:
                                    return (float)this[Item.Point3Y];
                                case 4:
                                    return (float)this[Item.Point4Y];
                                case 5:
                                    return (float)this[Item.Point5Y];
                                case 6:
                                    return (float)this[Item.Point6Y];
                                case 7:
                                    return (float)this[Item.Point7Y];
                                case 8:
                                    return (float)this[Item.Point8Y];
                                case 9:
                                    return (float)this[Item.Point9Y];
                            }
                            // Same fallback for an out-of-range Y position.
                            break;
                        }
                    case Axis.C:
                        {
                            switch (i)
                            {
                                case 1:
                                    return (float)this[Item.Point1C];
                                case 2:
                                    return (float)this[Item.Point2C];
                                case 3:
                                    return (float)this[Item.Point3C];
                                case 4:
                                    return (float)this[Item.Point4C];
                                case 5:
                                    return (float)this[Item.Point5C];
                                case 6:
                                    return (float)this[Item.Point6C];
                                case 7:
                                    return (float)this[Item.Point7C];
                                case 8:
                                    return (float)this[Item.Point8C];
                                case 9:
                                    return (float)this[Item.Point9C];
                            }
                            // Same fallback for an out-of-range C position.
                            break;
                        }
                }
                // Returned for any point number outside 1 to 9 or any axis other than X, Y and C,
                // so it cannot be told apart from a stored 0.
                return 0f;
            }
            set
            {
                // Mirrors the getter: the same axis and number select the item to write.
                switch (axis)
                {
                    case Axis.X:
                        {
                            switch (i)
                            {
                                case 1:
                                    this[Item.Point1X] = value;
                                    break;
                                case 2:
                                    this[Item.Point2X] = value;
                                    break;
                                case 3:
                                    this[Item.Point3X] = value;
                                    break;
                                case 4:
                                    this[Item.Point4X] = value;
                                    break;
                                case 5:
                                    this[Item.Point5X] = value;
                                    break;
                                case 6:
                                    this[Item.Point6X] = value;
                                    break;
                                case 7:
                                    this[Item.Point7X] = value;
                                    break;
                                case 8:
                                    this[Item.Point8X] = value;
                                    break;
                                case 9:
                                    this[Item.Point9X] = value;
                                    break;
                            }
                            // A point number outside 1 to 9 matches no case, so the value is
                            // silently discarded.
                            break;
                        }
                    case Axis.Y:
                        {
                            switch (i)
                            {
                                case 1:
                                    this[Item.Point1Y] = value;
                                    break;
                                case 2:
                                    this[Item.Point2Y] = value;
                                    break;
                                case 3:
                                    this[Item.Point3Y] = value;
                                    break;
                                case 4:
                                    this[Item.Point4Y] = value;
                                    break;
                                case 5:
                                    this[Item.Point5Y] = value;
                                    break;
                                case 6:
                                    this[Item.Point6Y] = value;
                                    break;
                                case 7:
                                    this[Item.Point7Y] = value;
                                    break;
                                case 8:
                                    this[Item.Point8Y] = value;
                                    break;
                                case 9:
                                    this[Item.Point9Y] = value;
                                    break;
                            }
                            // As with X, an out-of-range Y position writes nothing.
                            break;
                        }
                    case Axis.C:
                        {
                            switch (i)
                            {
                                case 1:
                                    this[Item.Point1C] = value;
                                    break;
                                case 2:
                                    this[Item.Point2C] = value;
                                    break;
                                case 3:
                                    this[Item.Point3C] = value;
                                    break;
                                case 4:
                                    this[Item.Point4C] = value;
                                    break;
                                case 5:
                                    this[Item.Point5C] = value;
                                    break;
                                case 6:
                                    this[Item.Point6C] = value;
                                    break;
                                case 7:
                                    this[Item.Point7C] = value;
                                    break;
                                case 8:
                                    this[Item.Point8C] = value;
                                    break;
                                case 9:
                                    this[Item.Point9C] = value;
                                    break;
                            }
                            // As with X and Y, an out-of-range C position writes nothing.
                            break;
                        }
                }
            }
        }

        /// <summary>指定数</summary>
        public int Count
        {
            // Count is an independent item; the point setters above and the AddPhaseArea methods
            // do not change it.
            get { return (int)this[Item.Count]; }
            set { this[Item.Count] = value; }
        }
        /// <summary>指定している元素リスト</summary>
        public CombinationProp Elements
        {
            // May be null when AddPhaseArea's as-cast did not yield a CombinationProp.
            get { return (CombinationProp)this[Item.Elements]; }
            set { this[Item.Elements] = value; }
        }
        /// <summary>レンジを指定するかどうか</summary>
        public bool Ranged
        {
            get
            {
                // Per-area range flag, separate from the map-level Ranged field on PhaseMapProp.
                return (bool)this[Item.Ranged];
            }
            set
            {
                this[Item.Ranged] = value;
            }
        }
        /// <summary>レンジ最小値</summary>
        public double RangeMin
        {
            // Unboxed as double, so the stored value must be a boxed double.
            get { return (double)this[Item.RangeMin]; }
            set { this[Item.RangeMin] = value; }
        }
        /// <summary>レンジ最大値</summary>
        public double RangeMax
        {
            get { return (double)this[Item.RangeMax]; }
            // Stores any double; no comparison with RangeMin is made.
            set { this[Item.RangeMax] = value; }
        }

        /// <summary>
        /// 座標の取り出し/設定（PointF用）
        /// </summary>
        /// <param name="i">ビット位置１～９</param>
        public PointF GetPointXY(int i)
        {
            // Two indexer reads; an index outside 1 to 9 yields (0, 0).
            return new PointF(this[i, Axis.X], this[i, Axis.Y]);
        }
        /// <summary>
        /// 座標の取り出し/設定（PointF用）
        /// </summary>
        /// <param name="i">ビット位置１～９</param>
        /// <param name="p">座標値</param>
        public void SetPointXY(int i, PointF p)
        {
            // Two separate indexer writes; an index outside 1 to 9 changes nothing.
            this[i, Axis.X] = p.X;
            this[i, Axis.Y] = p.Y;
        }
        /// <summary>
        /// 座標の取り出し/設定（float配列用）
        /// </summary>
        /// <param name="i">ビット位置１～９</param>
        public float[] GetPointABC(int i)
        {
            // Returns a new three-element array ordered X, Y, C; for point 2 it is {Point2X,
            // Point2Y, Point2C}.
            return new float[] { this[i, Axis.X], this[i, Axis.Y], this[i, Axis.C] };
        }
        /// <summary>
        /// 座標の取り出し/設定（float配列用）
        /// </summary>
        /// <param name="i">ビット位置１～９</param>
        /// <param name="fabc">座標値</param>
        public void SetPointABC(int i, float[] fabc)
        {
            // A null array leaves all three components of the point unchanged.
            if (fabc != null)
            {
                // Each component falls back to 0 when the array is too short, and elements past
                // the third are ignored.
                this[i, Axis.X] = (fabc.Length > 0) ? fabc[0] : 0;
                this[i, Axis.Y] = (fabc.Length > 1) ? fabc[1] : 0;
                this[i, Axis.C] = (fabc.Length > 2) ? fabc[2] : 0;
            }
        }

    } // End of class PhaseAreaProp

    /// <summary>
    /// パーシャル分析初期配置
    /// </summary>
    [PropsClass]
    public class PartialAreaProp : PropsBase
    {
        /// <summary>フェーズ領域プロパティ属性列挙</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>分析領域中心X座標</summary>
            [PropItem(typeof(int))]
            PointX,
            /// <summary>分析領域中心Y座標</summary>
            [PropItem(typeof(int))]
            PointY,
        }
        /// <summary>インスタンス</summary>
        public PartialAreaProp() : base(typeof(PartialAreaProp.Item), "1.00")
        {
        }
        /// <summary>分析領域中心X座標</summary>
        public int PointX
        {
            // Centre of a partial analysis area as an int item, separate from PointY.
            get { return (int)this[Item.PointX]; }
            set { this[Item.PointX] = value; }
        }
        /// <summary>分析領域中心Y座標</summary>
        public int PointY
        {
            // Unboxed as int; the stored value must be a boxed int.
            get { return (int)this[Item.PointY]; }
            set { this[Item.PointY] = value; }
        }
        /// <summary>座標取り出し/設定(Point構造用）</summary>
        public Point Point
        {
            // Builds a new Point from the two items on each read, so changing the returned struct
            // does not change this object.
            get { return new Point(PointX, PointY); }
            // Writes X and then Y as two separate item assignments.
            set { PointX = value.X; PointY = value.Y; }
        }
    } // End of class PartialAreaProp

    /// <summary>
    /// パーシャル線分析情報
    /// </summary>
    [PropsClass]
    public class PartialLineProp : PropsBase
    {
        /// <summary>フェーズ線分析プロパティ属性列挙</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>始点X座標</summary>
            [PropItem(typeof(int))]
            StartPointX,
            /// <summary>始点Y座標</summary>
            [PropItem(typeof(int))]
            StartPointY,
            /// <summary>終点X座標</summary>
            [PropItem(typeof(int))]
            EndPointX,
            /// <summary>終点Y座標</summary>
            [PropItem(typeof(int))]
            EndPointY,
            /// <summary>カラー</summary>
            [PropItem(typeof(Color))]
            LineColor,
            /// <summary>幅(1～9)</summary>
            [PropItem(typeof(int))]
            LineWidth,
            /// <summary>プロットスタイル</summary>
            [PropItem(typeof(LinePlotStyle))]
            PlotStyle,
        }
        /// <summary>インスタンス</summary>
        public PartialLineProp() : base(typeof(PartialLineProp.Item), "1.00")
        {
        }
        /// <summary>始点X座標</summary>
        public int StartPointX
        {
            // Line start and end coordinates are four separate int items; StartPoint and EndPoint
            // below combine them.
            get { return (int)this[Item.StartPointX]; }
            set { this[Item.StartPointX] = value; }
        }
        /// <summary>始点Y座標</summary>
        public int StartPointY
        {
            get { return (int)this[Item.StartPointY]; }
            set { this[Item.StartPointY] = value; }
        }
        /// <summary>終点X座標</summary>
        public int EndPointX
        {
            get { return (int)this[Item.EndPointX]; }
            set { this[Item.EndPointX] = value; }
        }
        /// <summary>終点Y座標</summary>
        public int EndPointY
        {
            get { return (int)this[Item.EndPointY]; }
            set { this[Item.EndPointY] = value; }
        }
        /// <summary>カラー</summary>
        public Color LineColor
        {
            // Unboxed from a boxed Color item.
            get { return (Color)this[Item.LineColor]; }
            set { this[Item.LineColor] = value; }
        }
        /// <summary>幅</summary>
        public int LineWidth
        {
            // The setter stores any int; nothing here keeps it inside the range given in the
            // item's comment.
            get { return (int)this[Item.LineWidth]; }
            set { this[Item.LineWidth] = value; }
        }
        /// <summary>プロットスタイル</summary>
        public LinePlotStyle PlotStyle
        {
            // Unboxed as LinePlotStyle, so the stored value must be a boxed value of that enum.
            get { return (LinePlotStyle)this[Item.PlotStyle]; }
            set { this[Item.PlotStyle] = value; }
        }

        /// <summary>始点座標取り出し/設定(Point構造用）</summary>
        public Point StartPoint
        {
            // Built fresh from two items on each read; changing the returned Point does not affect
            // stored values.
            get { return new Point(StartPointX, StartPointY); }
            // Assigns X then Y through the int properties.
            set { StartPointX = value.X; StartPointY = value.Y; }
        }
        /// <summary>終点座標取り出し/設定(Point構造用）</summary>
        public Point EndPoint
        {
            // Same pattern as StartPoint for the end coordinates.
            get { return new Point(EndPointX, EndPointY); }
            // Assigns X then Y through the int properties.
            set { EndPointX = value.X; EndPointY = value.Y; }
        }
    }

    /// <summary>マト補正参照線情報クラス</summary>
    [PropsClass]
    public class MatrixRefLineProp : PropsBase
    {
        /// <summary>フェーズ線分析プロパティ属性列挙</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>カラー</summary>
            [PropItem(typeof(Color))]
            Color,
            /// <summary>マト補正名称</summary>
            [PropItem(typeof(string))]
            Name,
            /// <summary>点１のＯＸ座標</summary>
            [PropItem(typeof(int))]
            LocationX,
            /// <summary>点１のＯＹ座標</summary>
            [PropItem(typeof(int))]
            LocationY,
            /// <summary>方向：TRUE=右下へ,FALSE=右上へ</summary>
            [PropItem(typeof(bool))]
            Direction,
            /// <summary>関連線情報  “Element”,”Tag”  の順で。桁あれば、”Element/Tag/” が繰り返される</summary>
            [PropItem(typeof(string))]
            LinkedTag,
        }
        /// <summary>インスタンス</summary>
        public MatrixRefLineProp() : base(typeof(MatrixRefLineProp.Item), "1.00")
        {
        }
        /// <summary>カラー</summary>
        public Color Color
        {
            // Unboxed from a boxed Color item, like the other color properties in this file.
            get { return (Color)this[Item.Color]; }
            set { this[Item.Color] = value; }
        }
        /// <summary>マト補正名称</summary>
        public string Name
        {
            // Plain string item; null is stored as given.
            get { return (string)this[Item.Name]; }
            set { this[Item.Name] = value; }
        }
        /// <summary>点１のＯＸ座標</summary>
        public int LocationX
        {
            // Int item for the first point's X coordinate, unboxed on read.
            get { return (int)this[Item.LocationX]; }
            set { this[Item.LocationX] = value; }
        }
        /// <summary>点１のＯＹ座標</summary>
        public int LocationY
        {
            // Int item for the first point's Y coordinate, unboxed on read.
            get { return (int)this[Item.LocationY]; }
            set { this[Item.LocationY] = value; }
        }
        /// <summary>
        /// 方向：TRUE=右下へ,FALSE=右上へ
        /// </summary>
        public bool Direction
        {
            // Unboxed as bool; the stored value must be a boxed bool.
            get { return (bool)this[Item.Direction]; }
            set { this[Item.Direction] = value; }
        }
        /// <summary>
        /// 関連線情報  “Element”,”Tag”  の順で。桁あれば、”Element/Tag/” が繰り返される
        /// </summary>
        public string LinkedTag
        {
            // Stored and returned as a single string; nothing here splits it or checks its format.
            get { return (string)this[Item.LinkedTag]; }
            set { this[Item.LinkedTag] = value; }
        }
    }

    /// <summary>
    /// ２軸スケール指定クラス
    /// </summary>
    [Serializable()]
    public struct TwoAxisScale
    {
        /// <summary>
        /// X軸最小スケール
        /// </summary>
        public float XMinIntensity;
        /// <summary>
        /// X軸最大スケール
        /// </summary>
        public float XMaxIntensity;
        /// <summary>
        /// Y軸最小スケール
        /// </summary>
        public float YMinIntensity;
        /// <summary>
        /// Y軸最大スケール
        /// </summary>
        public float YMaxIntensity;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="xMin">X軸最小スケール</param>
        /// <param name="xMax">X軸最大スケール</param>
        /// <param name="yMin">Y軸最小スケール</param>
        /// <param name="yMax">Y軸最大スケール</param>
        public TwoAxisScale(float xMin, float xMax, float yMin, float yMax)
        {
            // Stores the four bounds as given; nothing here checks that minimums lie below
            // maximums. A default TwoAxisScale has all four fields at 0.
            this.XMinIntensity = xMin;
            this.XMaxIntensity = xMax;
            this.YMinIntensity = yMin;
            this.YMaxIntensity = yMax;
        }

    } //End of class TwoAxisScale

    /// <summary>
    /// ３軸スケール指定クラス
    /// </summary>
    [Serializable()]
    public struct ThreeAxisScale
    {
        /// <summary>Ａ軸最小スケール</summary>
        public float AMinIntensity;
        /// <summary>Ａ軸最大スケール</summary>
        public float AMaxIntensity;
        /// <summary>Ｂ軸最小スケール</summary>
        public float BMinIntensity;
        /// <summary>コンストラクタ</summary>
        /// <param name="aMin">Ａ軸最小スケール</param>
        /// <param name="aMax">Ａ軸最大スケール</param>
        /// <param name="bMin">Ｂ軸最小スケール</param>
        public ThreeAxisScale(float aMin, float aMax, float bMin)
        {
            // Sets the three bounds this struct holds; a default ThreeAxisScale has all three at
            // 0.
            this.AMinIntensity = aMin;
            this.AMaxIntensity = aMax;
            this.BMinIntensity = bMin;
        }
    } //End of class ThreeAxisScale

    /// <summary>
    /// アンドゥ情報
    /// </summary>
    public class UndoItem
    {
        /// <summary>プロパティ（複写用)</summary>
        public readonly object Data;
        /// <summary>アンドゥ分析プロパティ</summary>
        public readonly IProps Props;
        /// <summary>
        /// リストから削除された位置（復帰位置)
        /// </summary>
        public readonly int RemovedFrom;
        /// <summary>
        /// 操作種別
        /// </summary>
        public UndoType Type;
        /// <summary>
        /// アンドゥ時アクション
        /// </summary>
        public Action Action;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">プロパティ情報</param>
        /// <param name="props">アンドゥ対象プロパティ</param>
        /// <param name="removedFrom">リストから削除された位置（復帰位置）</param>
        /// <param name="type">操作種別</param>
        /// <param name="action">アンドゥ時アクション</param>
        public UndoItem(object data, IProps props, int removedFrom, UndoType type, Action action)
        {
            // Stores its arguments without checks. Data, Props and RemovedFrom are readonly and
            // fixed here, while Type and Action are ordinary fields that can be reassigned later.
            this.Data = data;
            this.Props = props;
            this.RemovedFrom = removedFrom;
            this.Type = type;
            this.Action = action;
        }
    }
}
