using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay
{
	/// <summary>
	/// Class that describes a room in a map.
	/// Rooms are the logical walkable area of a map.
	/// </summary>
	public class AreaRoom : IAreaRoom
	{
		/// <summary>
		/// Linked rooms.
		/// </summary>
		public List<LinkInformation> LinkedRooms { get; private set; }
		
		/// <summary>
		/// The extents of this room.
		/// </summary>
		public Rectangle Bounds
		{
			get; set;
		}

		/// <summary>
		/// Does this room serve a special purpose?
		/// </summary>
		public bool SpecialPurpose
		{
			get; set;
		}

		/// <summary>
		/// A unique identifier for this room.
		/// </summary>
		public string UniqueIdentifier
		{
			get; set;
		}

		/// <summary>
		/// A list of segment detail information.
		/// </summary>
		public List<AreaSegmentDetail> Details { get; private set; }

		/// <summary>
		/// Returns the source area on the tileset for the floor of this room.
		/// </summary>
		public Rectangle FloorTileSetSourceArea
		{
			get; set;
		}

		/// <summary>
		/// Construct the list of linked rooms.
		/// </summary>
		public AreaRoom()
		{
			//Construct rooms
			LinkedRooms = new List<LinkInformation>();
			Details = new List<AreaSegmentDetail>();
		}

		/// <summary>
		/// Construct a room from a packet.
		/// </summary>
		/// <param name="reader">The reader containing the information.</param>
		public AreaRoom( PacketReader reader ) : this()
		{
			ReadStateFromPacket( reader );
		}

		/// <summary>
		/// Construct a room from an area.
		/// </summary>
		/// <param name="area">Area.</param>
		public AreaRoom( Rectangle area ) : this()
		{
			Bounds = area;
		}

		/// <summary>
		/// Defines a room.
		/// </summary>
		/// <param name="identifier">Unique identifier.</param>
		/// <param name="area">Area.</param>
		public AreaRoom( string identifier, Rectangle area ) : this( area )
		{
			UniqueIdentifier = identifier;
		}

		/// <summary>
		/// Write the AreaRoom's state to a packet.
		/// </summary>
		/// <param name="writer">The packet stream.</param>
		public void WriteStateToPacket( PacketWriter writer )
		{
			//Bounds
			writer.Write( (short)( Bounds.X / Area.AreaScale ) );
			writer.Write( (short)( Bounds.Y / Area.AreaScale ) );
			writer.Write( (short)( Bounds.Width / Area.AreaScale ) );
			writer.Write( (short)( Bounds.Height / Area.AreaScale ) );
		}

		/// <summary>
		/// Read the AreaRoom's state from a packet.
		/// </summary>
		/// <param name="reader">The packet stream.</param>
		public void ReadStateFromPacket( PacketReader reader )
		{
			//Bounds
			Bounds = 
				new Rectangle(
					reader.ReadInt16() * Area.AreaScale, 
					reader.ReadInt16() * Area.AreaScale, 
					reader.ReadInt16() * Area.AreaScale, 
					reader.ReadInt16() * Area.AreaScale );
		}
	}
}
