/*
 * Lists the stages a notification can be in, including snoozed.
 */
namespace BreakTime
{
    public enum NotificationState
    {
        NotStarted,
        Started,
        Snoozed,
        Completed
    }
}
