/*
 * How an item is used: equipped, consumed, or neither.
 */
namespace Brimstone
{
    public enum ItemUseType
    {
        Equip,
        Consume,
        None
    }
}
