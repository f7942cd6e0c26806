/*
 * Provides the base for report data lists. By default a list offers no printable types: GetText
 * yields empty arrays and false, GetAvailableTypes an empty list, MatchesType false, and
 * InitializeReportDataType hands back its argument, so subclasses override the members they
 * support. The same file holds the progress event argument and the plain grid-of-counts container
 * used to export a distribution plot.
 */
using System;
using System.Collections.Generic;
using Calvetix.XB.Epma.Base;
using Calvetix.XB.Epma.Props;

namespace Calvetix.XB.Epma.Data
{
    /// <summary>
    /// データリストの基底クラスです。
    /// </summary>
    public class DataList
    {
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="dataListProp">データリストのプロパティを指定します。</param>
        protected DataList(PropsBase dataListProp)
        {
            // The property object is kept as given, null included. DataMA passes null, and
            // DataPHList passes its DataPHListProp, which its helpers cast back from this
            // property.
            this.DataListProp = dataListProp;
        }

        /// <summary>
        /// データリストのプロパティを取得します。
        /// </summary>
        public PropsBase DataListProp { get; private set; }

        /// <summary>
        /// 印刷用データを取得します。基底クラスが扱う種類はなく、空の配列と false を返します。
        /// </summary>
        public virtual bool GetText(ReportDataTypeBase type, out string[,] textArray, out ReportGridCellFormat[,] formatArray)
        {
            // Zero-by-zero arrays instead of null let a caller call GetLength on the results even
            // when false comes back.
            textArray = new string[0, 0];
            formatArray = new ReportGridCellFormat[0, 0];
            return false;
        }

        /// <summary>
        /// 印刷可能なデータ種類リストを取得します。
        /// </summary>
        public virtual IList<ReportDataTypeBase> GetAvailableTypes(ReportDataTypeBase baseType)
        {
            // A new list is built on each call, so a caller may add to it without changing later
            // results.
            return new List<ReportDataTypeBase>();
        }

        /// <summary>
        /// 指定した印刷データ種類を処理できるかどうかを判定します。
        /// </summary>
        public virtual bool MatchesType(ReportDataTypeBase type)
        {
            return false;
        }

        /// <summary>
        /// 指定した印刷データ種類を初期化します。
        /// </summary>
        public virtual ReportDataTypeBase InitializeReportDataType(ReportDataTypeBase baseType)
        {
            // The type is returned unchanged because the base class has nothing to set up.
            return baseType;
        }

        /// <summary>
        /// データをクリアします。
        /// </summary>
        public virtual void ClearData()
        {
        }
    }

    /// <summary>
    /// 進捗を通知するイベントの引数です。
    /// </summary>
    public class ReportProgressEventArgs : EventArgs
    {
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="percent">進捗率（%）を指定します。</param>
        public ReportProgressEventArgs(int percent)
        {
            // The value is stored as given, with no clamping to the 0–100 range.
            this.Percent = percent;
        }

        /// <summary>
        /// 進捗率（%）を取得します。
        /// </summary>
        public int Percent { get; private set; }
    }

    /// <summary>
    /// 分布図の書き出しデータです。
    /// </summary>
    public class ExportData
    {
        /// <summary>格子の幅</summary>
        public int Width { get; set; }

        /// <summary>格子の高さ</summary>
        public int Height { get; set; }

        /// <summary>格子ごとのプロット数（行順）</summary>
        public int[] Plots { get; set; }
    }
}
