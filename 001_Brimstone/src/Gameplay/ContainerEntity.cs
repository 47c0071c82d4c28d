using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay
{
	/// <summary>
	/// Class describing an entity that can be given items.
	/// </summary>
	public class ContainerEntity : NonPlayerEntity, IContainer
	{
		/// <summary>
		/// Current state of the container.
		/// </summary>
		ContainerState _containerState;

		/// <summary>
		/// Have contents been generated for the container?
		/// </summary>
		bool _contentGenerated;

		/// <summary>
		/// Description of what activating this entity may do.
		/// </summary>
		public override string UseContextTip
		{
			get
			{
				// An empty string here means a searched, emptied chest offers no use prompt;
				// before the first search Items may be null, and the short-circuit on
				// _contentGenerated keeps Items.Count from being read.
				if (_contentGenerated && Items.Count <= 0) { return string.Empty; }

				return "Search";
			}
		}

		/// <summary>
		/// The type of this Entity.
		/// </summary>
		public override EntityTypeKey EntityType
		{
			get { return EntityTypeKey.Container; }
		}

		/// <summary>
		/// Items held by the container.
		/// </summary>
		public List<IItem> Items
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns true if this entity is primarily a creature.
		/// </summary>
		public override bool IsCreature
		{
			get { return false; }
		}

		/// <summary>
		/// Returns true if this entity is primarily an object.
		/// </summary>
		public override bool IsObject
		{
			get { return true; }
		}

		/// <summary>
		/// Create a ContainerEntity.
		/// </summary>
		/// <param name="entityID">The ID for the Entity.</param>
		/// <param name="level">The level of the entity.</param>
		public ContainerEntity( ushort entityID, int level )
			: base( entityID, level )
		{
			// Stats below are placeholders so the chest can exist as an entity; a MoveSpeed of
			// zero keeps it from moving, and the high Toughness makes it hard to destroy.
			Name = "Chest";

			//Creature stats
			SetStatisticBase( Statistic.MoveSpeed, 0 );
			SetStatisticBase( Statistic.AttackSpeed, 1 );
			SetStatisticBase( Statistic.Strength, 1 );
			SetStatisticBase( Statistic.Dexterity, 1 );
			SetStatisticBase( Statistic.Toughness, 500 );
			SetStatisticBase( Statistic.Magic, 1 );
			BoundsSize = new Point( 56, 36 );

			//Animations
			Rectangle closed = new Rectangle( 0, 0 + 12, 1, 1 );

			// This is a provisional sprite area; Initialize replaces it once the area ID is known.
			SetAnimationArea( (byte)EntityAnimationKeys.Stand, closed );
			SetAnimationArea( (byte)EntityAnimationKeys.Walk, closed );
			SetAnimationArea( (byte)EntityAnimationKeys.Attack, closed );
			SetAnimationArea( (byte)EntityAnimationKeys.Cast, closed );
		}

		/// <summary>
		/// Write the current container state to a packet.
		/// </summary>
		/// <param name="writer">The writer for the packet.</param>
		protected void WriteContainerStateToPacket( PacketWriter writer )
		{
			// The identification must come first so the receiver can route the state byte to the
			// right entity.
			WriteIdentificationToPacket( writer );

			//Container state
			writer.Write( (byte)_containerState );
		}

		/// <summary>
		/// Read the current container state from a packet.
		/// </summary>
		/// <param name="reader">The reader for the packet.</param>
		protected void ReadContainerStateFromPacket( PacketReader reader )
		{
			//Container state
			_containerState = (ContainerState)reader.ReadByte();

			// The sound plays on every received state packet; Use only sends one on the
			// closed-to-open change, so remote clients hear it once per chest.
			TriggerSound( "chestopen" );
		}

		/// <summary>
		/// Write the initial data to the packet.
		/// </summary>
		/// <param name="writer">The writer for the packet.</param>
		protected override void WriteInitialDataToPacket( PacketWriter writer )
		{
			// The state byte follows the base data, so ReadInitialDataFromPacket must read it in
			// the same order.
			base.WriteInitialDataToPacket( writer );

			//Container state
			writer.Write( (byte)_containerState );
		}

		/// <summary>
		/// Read the initial data from the packet.
		/// </summary>
		/// <param name="reader">The reader for the packet.</param>
		protected override void ReadInitialDataFromPacket( PacketReader reader )
		{
			base.ReadInitialDataFromPacket( reader );

			//Container state
			_containerState = (ContainerState)reader.ReadByte();
		}

		/// <summary>
		/// Return the method for writing a packet.
		/// </summary>
		/// <param name="packetType">The type of packet being written.</param>
		/// <returns>The delegate for writing the packet.</returns>
		protected override System.Action<PacketWriter> GetPacketWriteMethod( NetworkDataType packetType )
		{
			// Only ContainerState is handled here; every other packet type falls through to the
			// base entity.
			if ( packetType == NetworkDataType.ContainerState ) { return WriteContainerStateToPacket; }

			return base.GetPacketWriteMethod( packetType );
		}

		/// <summary>
		/// Return the method for reading a packet.
		/// </summary>
		/// <param name="packetType">The type of packet being written.</param>
		/// <returns>The delegate for reading the packet.</returns>
		protected override System.Action<PacketReader> GetPacketReadMethod( NetworkDataType packetType )
		{
			if ( packetType == NetworkDataType.ContainerState ) { return ReadContainerStateFromPacket; }

			return base.GetPacketReadMethod( packetType );
		}

		/// <summary>
		/// Initialize the entity to a reasonable state.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			// Chests draw under other entities so creatures and players standing on them stay
			// visible.
			AlwaysOnBottom = true;

			 //If the initial state is open, don't make items
			if ( _containerState != ContainerState.Closed ) { Items = new List<IItem>(); _contentGenerated = true;}


			//Get the position of the chest sprite
			int yPos = 2 * ( GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[ AreaID.Value ].ID - 1 );
			// Each area ID picks a sprite two cells apart, for example ID 3 gives yPos 4; from 10
			// up the index wraps to the next row, so ID 7 gives yPos 2 and xPos 13.
			int xPos = 12;
			if ( yPos >= 10 ) { yPos -= 10; xPos++; }
			else if ( yPos >= 4 && yPos < 8 ) { BoundsSize = new Point( BoundsSize.X, BoundsSize.Y * 2 ); }

			//Animations
			Rectangle closed = new Rectangle( yPos, xPos, 2, 1 );

			// Every direction uses the same area because a chest has no facing.
			SetAnimationArea( (byte)EntityAnimationKeys.Stand, closed );
			SetAnimationArea( (byte)EntityAnimationKeys.Walk, closed );
			SetAnimationArea( (byte)EntityAnimationKeys.Attack, closed );
			SetAnimationArea( (byte)EntityAnimationKeys.Cast, closed );

			//Set animation
			SetAnimation( (byte)EntityAnimationKeys.Stand, 1, AnimationType.None );
		}

		/// <summary>
		/// Update information about the entity (i.e. animation, etc).
		/// </summary>
		/// <param name="time">The current game time.</param>
		public override void Update( GameTime time )
		{
			base.Update( time );

			//Update name
			bool emptyChest = _contentGenerated && ( Items.Count <= 0 );
			// The name changes only after the first search has generated contents and they have
			// all been taken.
			Name = emptyChest ? "Empty Chest" : "Chest";

			//Update display
			CurrentFrame = ( ( _containerState == ContainerState.Closed ) ? 0 : 1 );
		}

		/// <summary>
		/// Does this entity need to think?
		/// </summary>
		/// <param name="time">The current game time.</param>
		/// <returns>True if think is needed.</returns>
		public override bool RequiresThink( GameTime time )
		{
			// A chest has no behaviour, so it never asks to think.
			return ( false );
		}

		/// <summary>
		/// Perform the think action for an entity (i.e behavior, AI, etc).
		/// </summary>
		/// <param name="time">The current game time.</param>
		public override void Think( GameTime time )
		{
			base.Think( time );
		}

		/// <summary>
		/// Begin using entity.
		/// </summary>
		/// <param name="user">The entity using this entity.</param>
		/// <returns>The response from using the entity.</returns>
		public override EntityUseResponse Use( IEntity user )
		{
			//Generate the contents on first use
			if ( !_contentGenerated )
			{
				// Setting the flag before creating loot means a second use never rolls loot or
				// gold again, even if this user is not a player.
				_contentGenerated = true;
				// Loot scales with the chest's Level; the list replaces any earlier, so items are
				// only created on the first search.
				Items = GameLogic.SingletonReference.ItemManager.CreateLoot( Level, 1, 5, 10, true );

				//Give the player a gold bonus
				var pUser = ( user as IPlayerEntity );
				if ( pUser != null )
				{
					// Gold goes only to player users and only on the first search.
					int gold = Brimstone.BrimstoneGameRules.CalculateGold( Level, 4 );
					pUser.GiveGold( gold );
				}
			}
			else if ( Items.Count == 0 ) { return (EntityUseResponse.NoAction); }

			//Play a sound
			TriggerSound( "chestopen" );

			//Open the container
			if ( _containerState == ContainerState.Closed )
			{
				//Open the container
				_containerState = ContainerState.Open;
				// The state is sent only when it changes, so reopening an open chest sends no
				// packet.
				SendPacket( NetworkDataType.ContainerState, true, null ); 
			}

			// An open chest with items left always gives access to the inventory.
			return (EntityUseResponse.AccessInventory);
		}

		/// <summary>
		/// End using entity.
		/// </summary>
		public override void EndUse()
		{
		}

		/// <summary>
		/// Current state of the container.
		/// </summary>
		enum ContainerState : byte
		{
			/// <summary>
			/// The byte values are sent over the network, so the order of these members must stay
			/// the same on every peer.
			/// </summary>
			Closed,
			Open
		}
	}
}
