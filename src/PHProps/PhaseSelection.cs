/*
 * Two-valued Or/And choice for phases; Or is the zero default.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public enum PhaseSelection
    {
        Or,
        And
    }
}
