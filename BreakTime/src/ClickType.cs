/*
 * Names six click kinds; underlying values follow declaration order from zero.
 */
namespace BreakTime
{
    public enum ClickType
    {
        Toast,
        ActionButton,
        OtherButton,
        DoneButton,
        Skip,
        EndBreakAndStart
    }
}
