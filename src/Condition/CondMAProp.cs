/*
 * Declares the map analysis condition as property classes built on PropsBase. Each class lists its
 * items in an Item enum whose attributes tell PropsBase what to create, and exposes typed
 * properties that cast through the indexer. CondMAProp nests a position condition and three lists.
 * The position class holds pixel counts and area sizes, and the X-ray and EDS classes each hold an
 * element. Every class passes version "1.00" and needs its public parameterless constructor for
 * PropsBase.Clone.
 */
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Condition
{
    /// <summary>
    /// マップ分析条件のプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class CondMAProp : PropsBase
    {
        /// <summary>プロパティ列挙型です。</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>記録された分析位置</summary>
            [PropList(typeof(CondMAPositionProp))]
            Positions,
            /// <summary>分析位置の条件</summary>
            [PropItem(typeof(CondMAPositionProp))]
            PositionCondition,
            /// <summary>WDS の X 線</summary>
            [PropList(typeof(CondXRayProp))]
            XRays,
            /// <summary>EDS のチャンネル</summary>
            [PropList(typeof(CondEdsProp))]
            EdsChannels,
        }

        /// <summary>インスタンスを初期化します。</summary>
        public CondMAProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>記録された分析位置</summary>
        public PropsList<CondMAPositionProp> Positions
        {
            // There is only a getter: the base constructor creates the list and CopyTo refills it
            // in place, so a reference taken earlier stays current.
            get { return (PropsList<CondMAPositionProp>)this[Item.Positions]; }
        }

        /// <summary>分析位置の条件</summary>
        public CondMAPositionProp PositionCondition
        {
            // The base constructor stores a new CondMAPositionProp here because the item type is a
            // property class, so this is not null after construction. CopyTo replaces it with a
            // clone, so a reference held from before a copy keeps pointing at the old object.
            get { return (CondMAPositionProp)this[Item.PositionCondition]; }
        }

        /// <summary>WDS の X 線</summary>
        public PropsList<CondXRayProp> XRays
        {
            // Like Positions, this list starts empty and CopyTo refills it in place.
            get { return (PropsList<CondXRayProp>)this[Item.XRays]; }
        }

        /// <summary>EDS のチャンネル</summary>
        public PropsList<CondEdsProp> EdsChannels
        {
            get { return (PropsList<CondEdsProp>)this[Item.EdsChannels]; }
        }
    }

    /// <summary>
    /// 分析位置のプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class CondMAPositionProp : PropsBase
    {
        /// <summary>プロパティ列挙型です。</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>画素数 X</summary>
            [PropItem(typeof(int))]
            PictureSizeX,
            /// <summary>画素数 Y</summary>
            [PropItem(typeof(int))]
            PictureSizeY,
            /// <summary>分析領域 X</summary>
            [PropItem(typeof(double))]
            AnalysisAreaX,
            /// <summary>分析領域 Y</summary>
            [PropItem(typeof(double))]
            AnalysisAreaY,
        }

        /// <summary>インスタンスを初期化します。</summary>
        public CondMAPositionProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>画素数 X</summary>
        public int PictureSizeX
        {
            // Starts at 0; the getter unboxes, so the entry must hold an int.
            get { return (int)this[Item.PictureSizeX]; }
            set { this[Item.PictureSizeX] = value; }
        }

        /// <summary>画素数 Y</summary>
        public int PictureSizeY
        {
            get { return (int)this[Item.PictureSizeY]; }
            set { this[Item.PictureSizeY] = value; }
        }

        /// <summary>分析領域 X</summary>
        public double AnalysisAreaX
        {
            // Starts at 0.0 until set.
            get { return (double)this[Item.AnalysisAreaX]; }
            set { this[Item.AnalysisAreaX] = value; }
        }

        /// <summary>分析領域 Y</summary>
        public double AnalysisAreaY
        {
            get { return (double)this[Item.AnalysisAreaY]; }
            set { this[Item.AnalysisAreaY] = value; }
        }
    }

    /// <summary>
    /// WDS の X 線のプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class CondXRayProp : PropsBase
    {
        /// <summary>プロパティ列挙型です。</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>元素</summary>
            [PropItem(typeof(Element))]
            Element,
        }

        /// <summary>インスタンスを初期化します。</summary>
        public CondXRayProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>元素</summary>
        public Element Element
        {
            // Starts at the Element member whose value is 0, because value types take their
            // default.
            get { return (Element)this[Item.Element]; }
            set { this[Item.Element] = value; }
        }
    }

    /// <summary>
    /// EDS のチャンネルのプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class CondEdsProp : PropsBase
    {
        /// <summary>プロパティ列挙型です。</summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>測定するかどうか</summary>
            [PropItem(typeof(bool))]
            Measure,
            /// <summary>元素</summary>
            [PropItem(typeof(Element))]
            Element,
        }

        /// <summary>インスタンスを初期化します。</summary>
        public CondEdsProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>測定するかどうか</summary>
        public bool Measure
        {
            // Stays false until set, since the constructor assigns nothing.
            get { return (bool)this[Item.Measure]; }
            set { this[Item.Measure] = value; }
        }

        /// <summary>元素</summary>
        public Element Element
        {
            // Item.Element here is this class's own enum member, distinct from
            // CondXRayProp.Item.Element, because each class keys its dictionary by its own enum.
            get { return (Element)this[Item.Element]; }
            set { this[Item.Element] = value; }
        }
    }
}
