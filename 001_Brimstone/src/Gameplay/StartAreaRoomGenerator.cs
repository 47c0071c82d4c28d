/*
 * Returns a fixed three-room layout for the start area, ignoring the seed, so every call produces
 * the same rooms with the same floor tile source area.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Generates the start area
    /// </summary>
    /// <remarks>
    /// FOR REFERENCE ONLY, START AREA ROOMS ARE BUILT BY HAND
    /// </remarks>
    public class StartAreaRoomGenerator : IRoomGenerator
    {
        #region Properties

        public Point LargestRoomSizeInTiles { get; private set; }

        #endregion

        #region Constructor

        public StartAreaRoomGenerator()
        {
        }
        #endregion

        #region Interface Implementation

        public List<IAreaRoom> GenerateRooms(int seed)
        {            
            return this.GenerateRooms();
        }

        private List<IAreaRoom> GenerateRooms()
        {
            var areaRooms = new List<IAreaRoom>();

            // The rooms stack vertically and touch: the first spans y -24 to -14, the second -14
            // to -2, the third -2 to 8, and all are centred on x 0.
            areaRooms.Add(new AreaRoom(new Rectangle(-5, -24, 10, 10)));
            areaRooms.Add(new AreaRoom(new Rectangle(-7, -14, 14, 12)));
            areaRooms.Add(new AreaRoom(new Rectangle(-5, -2, 10, 10)));            

            foreach (IAreaRoom room in areaRooms)
            {
                room.FloorTileSetSourceArea = new Rectangle(0,0,128,128);
            }

            return areaRooms;
        }

        #endregion
    }
}
