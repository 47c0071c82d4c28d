/*
 * Kinds of action an entity performs, reported through IEntityAction.ActionType.
 */
namespace Brimstone
{
    public enum EntityActionType
    {
        Attack,
        Death,
        Dodge,
        Flinch,
        Move,
        Magic,
        Projectile
    }
}
