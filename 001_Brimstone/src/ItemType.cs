/*
 * Item categories; MAXVALUE equals 7, the number of real categories.
 */
namespace Brimstone
{
    public enum ItemType
    {
        Weapon,
        OffHand,
        Helm,
        Armor,

        Boots,
        Amulet,

        Scroll,
        
        MAXVALUE
    }
}
