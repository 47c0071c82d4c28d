using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using System.Collections.Generic;

namespace Brimstone
{
    /// <summary>
    /// A shaped area containing rooms, possibly including Hallways or other objects.
    /// </summary>
    public interface IAreaRoom
    {
        /// <summary>
        /// Rooms are written to and read from packets so every machine builds the same layout.
        /// </summary>
        Rectangle Bounds { get; set; }
        bool SpecialPurpose { get; set; }
        string UniqueIdentifier { get; set; }
        Rectangle FloorTileSetSourceArea { get; set; }
        List<LinkInformation> LinkedRooms { get; }
        List<AreaSegmentDetail> Details { get; }
        /// <summary>
        /// WriteStateToPacket and ReadStateFromPacket must read and write fields in the same order.
        /// </summary>
        void WriteStateToPacket(PacketWriter writer);
        void ReadStateFromPacket(PacketReader reader);
    }
}
