namespace Calvetix.XB.Epma.Base
{
    /// <summary>
    /// プロパティクラスを表すインターフェースです。
    /// </summary>
    public interface IProps
    {
    }
}
