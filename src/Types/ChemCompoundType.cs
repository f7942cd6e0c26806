namespace Calvetix.XB.Epma.Types
{
    /// <summary>
    /// 強度の単位です。
    /// </summary>
    public enum ChemCompoundType
    {
        /// <summary>カウント</summary>
        Counts,
        /// <summary>濃度</summary>
        Concentration,
    }
}
