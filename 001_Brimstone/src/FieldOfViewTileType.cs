/*
 * Tile kinds for the field-of-view grid: open, or blocking sight.
 */
namespace Brimstone
{
    public enum FieldOfViewTileType
    {
        Free,
        BlockViewing
    }
}
