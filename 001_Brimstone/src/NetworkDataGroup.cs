/*
 * Top-level packet category; MAXVALUE equals 3, the count of real groups.
 */
namespace Brimstone
{
    public enum NetworkDataGroup : byte
    {
        Logic,
        Player,
        NonPlayer,
        MAXVALUE
    }
}
