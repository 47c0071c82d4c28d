/*
 * Sound keys passed to an entity's TriggerSound to choose which sound plays.
 */
namespace Brimstone
{
    public enum GameEntitySounds
    {
        Attack,
        AttackHit,
        Footstep,
        MagicCast,
        ProjectileCast,
        HealHit,
        MagicHit,
        FreezeHit,
        Death,
        TakeDamage
    }
}
