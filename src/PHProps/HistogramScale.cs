/*
 * Pairs lower and upper float intensity bounds; default instance is zero.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public struct HistogramScale
    {
        public float MinIntensity;
        public float MaxIntensity;
    }
}
