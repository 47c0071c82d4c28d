/*
 * Rarity tiers; MAXVALUE equals 4, the count of real tiers.
 */
namespace Brimstone
{
    public enum ItemRarity
    {
        Common,
        Uncommon,
        Rare,
        Named,
        MAXVALUE
    }
}
