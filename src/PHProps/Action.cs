/*
 * Two-valued add or remove choice; Add is the zero default.
 */
namespace Calvetix.XB.Epma.Data.PHProps
{
    public enum Action
    {
        Add,
        Remove
    }
}
