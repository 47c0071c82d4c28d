using Microsoft.Xna.Framework;

namespace Brimstone
{
    /// <summary>
    /// Destination of a transition entity, given as an area ID and a position.
    /// </summary>
    public interface IAreaTransition
    {
        /// <summary>
        /// The unique ID of the area the destination is
        /// </summary>
        byte TargetAreaID { get; set; }

        /// <summary>
        /// The final position once transferred
        /// </summary>
        Vector2 TargetAreaPosition { get; set; }
    }
}
