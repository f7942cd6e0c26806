/*
 * Holds configuration as PropsBase property classes, plus an element lookup table. SysEnvProp
 * nests an ApplicationProp that carries the quantity unit, and ElementConfigProp nests a
 * PhysicalConstProp that carries an atomic weight. PHDispSettingsProp holds colors, flags and a
 * plot style for phase display. ElementTable builds one ElementConfigProp per line of an embedded
 * text resource and returns them by Element. Defaults come first from PropsBase and then from each
 * constructor body, which runs after the base has filled every item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Types;

namespace Calvetix.XB.Epma.Config.ConfigProps
{
    /// <summary>
    /// システム環境設定のプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class SysEnvProp : PropsBase
    {
        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>アプリケーション設定</summary>
            [PropItem(typeof(ApplicationProp))]
            Application,
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public SysEnvProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>
        /// アプリケーション設定を取得します。
        /// </summary>
        public ApplicationProp Application
        {
            // Getter only; the base constructor creates the nested instance, and CopyTo into this
            // object replaces it with a clone.
            get { return (ApplicationProp)this[Item.Application]; }
        }
    }

    /// <summary>
    /// アプリケーション設定のプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class ApplicationProp : PropsBase
    {
        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>定量値の単位</summary>
            [PropItem(typeof(QuantityUnit))]
            QNUnit,
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ApplicationProp()
            : base(typeof(Item), "1.00")
        {
            // Assigned after the base constructor has stored the enum default, so a new
            // ApplicationProp reports WtOrMol.
            this.QNUnit = QuantityUnit.WtOrMol;
        }

        /// <summary>
        /// 定量値の単位を取得または設定します。
        /// </summary>
        public QuantityUnit QNUnit
        {
            // The setter stores the boxed enum, which CopyTo and Clone carry over as is.
            get { return (QuantityUnit)this[Item.QNUnit]; }
            set { this[Item.QNUnit] = value; }
        }
    }

    /// <summary>
    /// 元素の物理定数のプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class PhysicalConstProp : PropsBase
    {
        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>原子量</summary>
            [PropItem(typeof(double))]
            AtomicWeight,
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public PhysicalConstProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>
        /// 原子量を取得または設定します。
        /// </summary>
        public double AtomicWeight
        {
            // Starts at 0.0 until set, as ElementTable.Load does.
            get { return (double)this[Item.AtomicWeight]; }
            set { this[Item.AtomicWeight] = value; }
        }
    }

    /// <summary>
    /// 元素設定のプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class ElementConfigProp : PropsBase
    {
        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>物理定数</summary>
            [PropItem(typeof(PhysicalConstProp))]
            PhysicalConst,
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ElementConfigProp()
            : base(typeof(Item), "1.00")
        {
        }

        /// <summary>
        /// 物理定数を取得します。
        /// </summary>
        public PhysicalConstProp PhysicalConst
        {
            // Not null after construction, because PhysicalConstProp is a property class and the
            // base constructor gives it a new instance.
            get { return (PhysicalConstProp)this[Item.PhysicalConst]; }
        }
    }

    /// <summary>
    /// 元素表です。元素ごとの設定を保持します。
    /// </summary>
    public class ElementTable
    {
        /// <summary>
        /// 元素ごとの設定です。
        /// </summary>
        private readonly Dictionary<Element, ElementConfigProp> _elements = new Dictionary<Element, ElementConfigProp>();

        /// <summary>
        /// 元素の設定を取得します。
        /// </summary>
        public ElementConfigProp this[Element element]
        {
            // Throws KeyNotFoundException for an element that has no line in the resource.
            get { return this._elements[element]; }
        }

        /// <summary>
        /// 主コードに同梱の原子量表（1 行に元素記号と原子量）から元素表を作成します。
        /// </summary>
        internal static ElementTable Load()
        {
            ElementTable table = new ElementTable();
            // The resource is found by its exact manifest name; if none exists, the stream is null
            // and the StreamReader constructor throws ArgumentNullException.
            using (Stream stream = typeof(ElementTable).Assembly.GetManifestResourceStream("AtomicWeights.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Fields split on spaces or tabs with empty entries dropped; for example,
                    // "Si\t 28.0855 extra" yields Si and 28.0855, and the rest is ignored.
                    string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // Blank lines, single-field lines and lines whose first field starts with #
                    // are skipped.
                    if (parts.Length < 2 || parts[0].StartsWith("#"))
                    {
                        continue;
                    }
                    ElementConfigProp prop = new ElementConfigProp();
                    // Parsed with the invariant culture, so the decimal separator is a dot
                    // whatever the machine's locale; a malformed number throws FormatException.
                    prop.PhysicalConst.AtomicWeight = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    // Enum.Parse is case-sensitive and throws ArgumentException for an unknown
                    // symbol, and a symbol listed twice makes Dictionary.Add throw
                    // ArgumentException.
                    table._elements.Add((Element)Enum.Parse(typeof(Element), parts[0]), prop);
                }
            }
            // The table is empty if the resource has no usable line.
            return table;
        }
    }

    /// <summary>
    /// 相解析の表示設定のプロパティクラスです。
    /// </summary>
    [PropsClass]
    public class PHDispSettingsProp : PropsBase
    {
        /// <summary>
        /// プロパティ列挙型です。
        /// </summary>
        [PropsEnum]
        public enum Item
        {
            /// <summary>プロット領域外の背景色</summary>
            [PropItem(typeof(System.Drawing.Color))]
            OutsideBGColor,
            /// <summary>プロット領域内の背景色</summary>
            [PropItem(typeof(System.Drawing.Color))]
            InsideBGColor,
            /// <summary>前景色</summary>
            [PropItem(typeof(System.Drawing.Color))]
            ForeColor,
            /// <summary>グリッドの色</summary>
            [PropItem(typeof(System.Drawing.Color))]
            GridColor,
            /// <summary>グリッドを描くかどうか</summary>
            [PropItem(typeof(bool))]
            Grid,
            /// <summary>同定マークを描くかどうか</summary>
            [PropItem(typeof(bool))]
            Identify,
            /// <summary>分布図の描画方法</summary>
            [PropItem(typeof(PHPlotStyle))]
            PlotStyle,
            /// <summary>カラーレベルを調整するかどうか</summary>
            [PropItem(typeof(bool))]
            ColorLevelAdjust,
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public PHDispSettingsProp()
            : base(typeof(Item), "1.00")
        {
            // These assignments replace the default Color values the base stored for all four
            // colors. ColorLevelAdjust is the one item left at its default, false.
            this.OutsideBGColor = System.Drawing.Color.LightGray;
            this.InsideBGColor = System.Drawing.Color.White;
            this.ForeColor = System.Drawing.Color.Black;
            this.GridColor = System.Drawing.Color.Gray;
            this.Grid = true;
            this.Identify = true;
            this.PlotStyle = PHPlotStyle.Scatter;
        }

        /// <summary>プロット領域外の背景色</summary>
        public System.Drawing.Color OutsideBGColor
        {
            get { return (System.Drawing.Color)this[Item.OutsideBGColor]; }
            set { this[Item.OutsideBGColor] = value; }
        }

        /// <summary>プロット領域内の背景色</summary>
        public System.Drawing.Color InsideBGColor
        {
            get { return (System.Drawing.Color)this[Item.InsideBGColor]; }
            set { this[Item.InsideBGColor] = value; }
        }

        /// <summary>前景色</summary>
        public System.Drawing.Color ForeColor
        {
            get { return (System.Drawing.Color)this[Item.ForeColor]; }
            set { this[Item.ForeColor] = value; }
        }

        /// <summary>グリッドの色</summary>
        public System.Drawing.Color GridColor
        {
            get { return (System.Drawing.Color)this[Item.GridColor]; }
            set { this[Item.GridColor] = value; }
        }

        /// <summary>グリッドを描くかどうか</summary>
        public bool Grid
        {
            get { return (bool)this[Item.Grid]; }
            set { this[Item.Grid] = value; }
        }

        /// <summary>同定マークを描くかどうか</summary>
        public bool Identify
        {
            get { return (bool)this[Item.Identify]; }
            set { this[Item.Identify] = value; }
        }

        /// <summary>分布図の描画方法</summary>
        public PHPlotStyle PlotStyle
        {
            get { return (PHPlotStyle)this[Item.PlotStyle]; }
            set { this[Item.PlotStyle] = value; }
        }

        /// <summary>カラーレベルを調整するかどうか</summary>
        public bool ColorLevelAdjust
        {
            get { return (bool)this[Item.ColorLevelAdjust]; }
            set { this[Item.ColorLevelAdjust] = value; }
        }
    }
}
