namespace Calvetix.XB.Epma.Types
{
    /// <summary>
    /// 定量値の単位です。
    /// </summary>
    public enum QuantityUnit
    {
        /// <summary>wt% または mol%</summary>
        WtOrMol,
        /// <summary>質量</summary>
        Mass,
    }
}
