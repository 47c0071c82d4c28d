/*
 * Drawing passes; Clipping comes after MAXVALUE (4), so its value is 5.
 */
namespace Brimstone
{
    public enum RenderPass
    {
        ShadowsAndDead,
        Loot,
        Regular,
        Effects,
        MAXVALUE,
        Clipping
    }
}
