namespace Brimstone.Hud
{
    /// <summary>
    /// Mapping of a geometric condition to remove a messy coding hack
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// Horizontal alignment for HUD text.
        /// </summary>
        Left,
        Center
    }
}
