/*
 * Weapon damage categories that match the magical, physical and ranged damage statistics.
 */
namespace Brimstone.Gameplay
{
    public enum WeaponType
    {
        Magical,
        Physical,
        Ranged
    }
}
