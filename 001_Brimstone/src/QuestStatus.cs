/*
 * Quest progress from not started, through pending hand-in, to complete.
 */
namespace Brimstone
{
    public enum QuestStatus
    {
        NotStarted,
        Started,
        PendingHandIn,
        Complete
    }
}
