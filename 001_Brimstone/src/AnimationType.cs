/*
 * Playback modes an animated sprite can be given when an animation is set.
 */
namespace Brimstone
{
    public enum AnimationType : byte
    {
        None = 0,
        Once = 1,
        LoopOneWay = 2,
        LoopTwoWay = 3
    }
}
