/*
 * Two element unit choices, Valence or Concentration; Valence is default.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public enum ElementUnit
    {
        Valence,
        Concentration
    }
}
