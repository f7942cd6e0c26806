/*
 * Three analysis scopes: whole area, partial area, or partial line.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public enum AnalyzeMode
    {
        WholeArea,
        PartialArea,
        PartialLine
    }
}
