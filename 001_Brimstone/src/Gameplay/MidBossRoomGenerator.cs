/*
 * Builds a fixed boss layout in tile coordinates before random generation: an 8 by 8 boss room
 * with rooms on its left, right and top, a link and an exit below it, all marked special purpose,
 * then an ordinary 12 by 12 room under the exit. These prefabs seed the base generator, which
 * grows new rooms only from rooms not marked special, so random rooms branch off the 12 by 12
 * room.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Simian.Core;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Room generation that will generate a dungeon-like layout for a given seed
    /// </summary>
    public class MidBossRoomGenerator : DungeonRoomGenerator
    {
        #region Constructors

        public MidBossRoomGenerator(int roomCount, int minWallLengthInTiles, int maxWallLengthInTiles)
            : base(roomCount, 2, minWallLengthInTiles, maxWallLengthInTiles)
        {

        }

        #endregion

        #region Methods - Private

        protected override List<IAreaRoom> GenerateRooms(List<IAreaRoom> startRooms, int roomCount, int minWallLength, int maxWallLength)  
        {
            List<IAreaRoom> prefabRooms = new List<IAreaRoom>();

            // Some boss starting location
            var specialRoom = new AreaRoom(new Rectangle(4, -1, 8, 8));
            // The boss room spans x 4 to 12 and y −1 to 7, so the side rooms at x 0 to 4 and 12 to
            // 16, the top room ending at y −1 and the link starting at y 7 each share one of its
            // edges.
            specialRoom.FloorTileSetSourceArea = new Rectangle(384, 1024, 256, 256);
            specialRoom.UniqueIdentifier = "midboss";
            prefabRooms.Add(specialRoom);

            // Left door
            specialRoom = new AreaRoom(new Rectangle(0, 0, 4, 6));
            specialRoom.FloorTileSetSourceArea = new Rectangle(256, 1056, 128, 192);
            prefabRooms.Add(specialRoom);

            // Right door
            specialRoom = new AreaRoom(new Rectangle(12, 0, 4, 6));
            specialRoom.FloorTileSetSourceArea = new Rectangle(640, 1056, 128, 192);
            prefabRooms.Add(specialRoom);

            // Up
            specialRoom = new AreaRoom(new Rectangle(5, -5, 6, 4));
            specialRoom.FloorTileSetSourceArea = new Rectangle(416, 896, 192, 128);
            prefabRooms.Add(specialRoom);

            // Connecting link
            specialRoom = new AreaRoom(new Rectangle(5, 7, 6, 4));
            specialRoom.FloorTileSetSourceArea = new Rectangle(416, 1280, 192, 128);
            prefabRooms.Add(specialRoom);

            // Exit
            specialRoom = new AreaRoom(new Rectangle(6, 11, 4, 2));
            specialRoom.FloorTileSetSourceArea = new Rectangle(256, 0, 128, 128);
            prefabRooms.Add(specialRoom);

            foreach (var r in prefabRooms)
            {
                r.SpecialPurpose = true;
            }

            prefabRooms.Add(new AreaRoom(new Rectangle(2, 13, 12, 12)));
            prefabRooms.Last().FloorTileSetSourceArea = new Rectangle(0, 0, 128, 128);

            // The count is raised by the number of prefabs, so the requested roomCount is counted
            // on top of the seven prefab rooms.
            return base.GenerateRooms(prefabRooms, prefabRooms.Count + roomCount, minWallLength, maxWallLength);
        }
        #endregion
    }

}
