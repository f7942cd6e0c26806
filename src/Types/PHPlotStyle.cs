namespace Calvetix.XB.Epma.Types
{
    /// <summary>
    /// 相解析の分布図の描画方法です。
    /// </summary>
    public enum PHPlotStyle
    {
        /// <summary>散布図</summary>
        Scatter,
        /// <summary>2軸：プロット数のカラーレベル</summary>
        Plot,
        /// <summary>2軸：相の色</summary>
        Phase,
        /// <summary>3軸：プロット数のカラーレベル</summary>
        Histogram,
        /// <summary>3軸：相の色</summary>
        ColorComposition,
        /// <summary>3軸詳細：プロット数のカラーレベル</summary>
        LevelSlice,
        /// <summary>3軸詳細：相の色の散布図</summary>
        Scatter_and_LevelSlice,
    }
}
