/*
 * Three axis choices declared in order, so X has value zero.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public enum Axis
    {
        X,
        Y,
        C
    }
}
