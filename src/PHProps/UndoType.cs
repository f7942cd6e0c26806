/*
 * Four undo kinds, in order: Phase, PartialArea, PartialLine, Identification.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public enum UndoType
    {
        Phase,
        PartialArea,
        PartialLine,
        Identification
    }
}
