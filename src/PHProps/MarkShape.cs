/*
 * Five marker shapes with explicit values zero to four, Cross first.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public enum MarkShape
    {
        Cross = 0,
        Circle = 1,
        Square = 2,
        Triangle = 3,
        CrossBox = 4
    }
}
