/*
 * Three line plot styles: points, a line, or no drawing.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public enum LinePlotStyle
    {
        Point,
        Line,
        None
    }
}
