/*
 * Result of a move attempt: done in full, not done, or done in part.
 */
namespace Brimstone.Gameplay
{
    public enum TryMoveResult
    {
        Success,
        Failure,
        Partial
    }
}
