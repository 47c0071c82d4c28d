/*
 * Kind of magic an entity casts, held in IEntity.MagicType.
 */
namespace Brimstone
{
    public enum MagicActionType
    {
        Flame,
        Ice,
        Heal
    }
}
