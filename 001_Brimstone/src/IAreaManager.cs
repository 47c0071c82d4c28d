using System;

namespace Brimstone
{
    /// <summary>
    /// Owns every loaded area and disposes of them with itself.
    /// </summary>
    public interface IAreaManager : IDisposable
    {
        /// <summary>
        /// Number of areas currently loaded
        /// </summary>
        byte AreaCount { get; }

        /// <summary>
        /// Raw collection of areas for high performance lookups - first element is always null, as it accesses them via ID's
        /// </summary>
        IArea[] AreaDirectAccessArray { get; }

        /// <summary>
        /// Creates and loads a Area object set for use, from scratch.
        /// </summary>
        /// <param name="name">User defined name of the map</param>
        /// <param name="tileSet">Tile Set the map will use</param>
        /// <param name="roomGenerator">Method to generate the map with</param>
        /// <param name="entityGenerator">Populator of entities within the map</param>
        /// <returns>The created Area</returns>
        IArea CreateAreaFromNew(string name, byte tileSet, IRoomGenerator roomGenerator, IEntityGenerator entityGenerator);

        /// <summary>
        /// Releases all areas, generally used when game is over
        /// </summary>
        void ReleaseAllAreas();
    }
}
