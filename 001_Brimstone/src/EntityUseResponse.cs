/*
 * Outcome returned by an entity's Use method, telling the caller what follows.
 */
namespace Brimstone
{
    public enum EntityUseResponse : byte
    {
        NoAction = 0,
        ActionTaken = 1,
        AccessInventory = 2,
        AreaTransition = 3,
        Conversation = 4,
        UnaccountedWarrior = 5,
        Trade = 6
    }
}
