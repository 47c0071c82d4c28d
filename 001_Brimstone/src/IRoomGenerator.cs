using System.Collections.Generic;

namespace Brimstone
{
    /// <summary>
    /// An IRoomGenerator will create and populate a list of IAreaRooms which form the basis of the drawable region and collision of entities and the camera transitions
    /// </summary>
    public interface IRoomGenerator
    {
        /// <summary>
        /// Given a bank of rooms from the area generator to work from, seeds the logic execution and provides the labyrinth flow.
        /// </summary>
        /// <param name="seed">Seed meant to replicate environments on each network game machine</param>
        /// <returns>List of IAreaRooms</returns>
        List<IAreaRoom> GenerateRooms(int seed);
    }
}
