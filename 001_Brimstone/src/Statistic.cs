/*
 * Every entity statistic, read and set through IEntity's base, effect and total methods. The last
 * four entries are poison and freeze conditions rather than core statistics.
 */
namespace Brimstone
{
    public enum Statistic
    {
        Strength,
        Toughness,
        Dexterity,
        Magic,
        MaxLife,
        Accuracy,
        Evasion,
        PhysicalDamageLow,
        PhysicalDamageHigh,
        MagicalDamageLow,
        MagicalDamageHigh,
        RangedDamageLow,
        RangedDamageHigh,
        LifeRegeneration,
        PhysicalResistance,
        MagicalResistance,
        MoveSpeed,
        AttackSpeed,
        CastSpeed,
        RangedSpeed,

        // Effects
        Poison,
        Freeze,
        Poisoned,
        Frozen,

        /// <summary>
        /// MAXVALUE equals 24, the count of all preceding entries including the four condition
        /// entries.
        /// </summary>
        MAXVALUE
    }
}
