/*
 * Kinds of X-ray channel; None is zero, so it is the default.
 */
namespace Calvetix.XB.Epma.Types
{
    /// <summary>
    /// X線チャンネルの種類です。
    /// </summary>
    public enum ChannelType
    {
        None,
        TYPE_WDS,
        TYPE_EDS,
    }
}
