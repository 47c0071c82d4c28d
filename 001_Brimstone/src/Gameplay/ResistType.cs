/*
 * Resistance kinds that match the physical and magical resistance statistics.
 */
namespace Brimstone.Gameplay
{
    public enum ResistType
    {
        Magical,
        Physical,
    }
}
