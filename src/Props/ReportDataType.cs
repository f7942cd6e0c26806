using System.Drawing;

namespace Calvetix.XB.Epma.Props
{
    /// <summary>
    /// 印刷データの種類です。
    /// </summary>
    public enum ReportDataType
    {
        /// <summary>マップ画像</summary>
        MapImage,
        /// <summary>ヒストグラム</summary>
        Histogram,
    }

    /// <summary>
    /// 印刷データ種類の基底クラスです。
    /// </summary>
    public class ReportDataTypeBase
    {
        /// <summary>
        /// 印刷データの種類を取得または設定します。
        /// </summary>
        public ReportDataType Type { get; set; }

        /// <summary>
        /// 設定をコピー先にコピーします。
        /// </summary>
        /// <param name="dest">コピー先を指定します。</param>
        public virtual void CopyTo(ReportDataTypeBase dest)
        {
            dest.Type = this.Type;
        }
    }

    /// <summary>
    /// 相解析の印刷データ種類です。
    /// </summary>
    public class ReportDataTypePH : ReportDataTypeBase
    {
        /// <summary>
        /// 印刷対象の絞り込みです。
        /// </summary>
        public enum FilterTypes
        {
            /// <summary>相マップごと</summary>
            Phases,
            /// <summary>元素ヒストグラムごと</summary>
            Histogram,
        }

        /// <summary>
        /// 絞り込みを取得または設定します（null は指定なし）。
        /// </summary>
        public FilterTypes? Filter { get; set; }

        /// <summary>
        /// 絞り込む元素名を取得または設定します。
        /// </summary>
        public string FilterElement { get; set; }

        /// <summary>
        /// 相マップ名を取得または設定します。
        /// </summary>
        public string PhaseName { get; set; }

        /// <summary>
        /// 相マップの番号を取得または設定します。
        /// </summary>
        public int PhaseIndex { get; set; }

        /// <summary>
        /// 設定をコピー先にコピーします。
        /// </summary>
        /// <param name="dest">コピー先を指定します。</param>
        public override void CopyTo(ReportDataTypeBase dest)
        {
            base.CopyTo(dest);
            ReportDataTypePH ph = dest as ReportDataTypePH;
            if (ph != null)
            {
                ph.Filter = this.Filter;
                ph.FilterElement = this.FilterElement;
                ph.PhaseName = this.PhaseName;
                ph.PhaseIndex = this.PhaseIndex;
            }
        }
    }

    /// <summary>
    /// 印刷する表のセルの書式です。
    /// </summary>
    public class ReportGridCellFormat
    {
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="alignment">文字列の配置を指定します。</param>
        /// <param name="wordWrap">折り返すかどうかを指定します。</param>
        /// <param name="bold">太字かどうかを指定します。</param>
        public ReportGridCellFormat(StringAlignment alignment, bool wordWrap, bool bold)
            : this(alignment, wordWrap, bold, Color.Empty)
        {
        }

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="alignment">文字列の配置を指定します。</param>
        /// <param name="wordWrap">折り返すかどうかを指定します。</param>
        /// <param name="bold">太字かどうかを指定します。</param>
        /// <param name="color">セルの色を指定します。</param>
        public ReportGridCellFormat(StringAlignment alignment, bool wordWrap, bool bold, Color color)
        {
            this.Alignment = alignment;
            this.WordWrap = wordWrap;
            this.Bold = bold;
            this.Color = color;
        }

        /// <summary>文字列の配置</summary>
        public StringAlignment Alignment { get; private set; }

        /// <summary>折り返すかどうか</summary>
        public bool WordWrap { get; private set; }

        /// <summary>太字かどうか</summary>
        public bool Bold { get; private set; }

        /// <summary>セルの色（Color.Empty は指定なし）</summary>
        public Color Color { get; private set; }
    }
}
