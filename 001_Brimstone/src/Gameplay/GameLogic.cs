using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Simian;
using Simian.Core;

namespace Brimstone.Gameplay
{
	/// <summary>
	/// The logic associated with playing a game of Brimstone, including the handling
	/// of network packets, game area updates, and entity updates.
	/// </summary>
	public class GameLogic : IGameLogic, IDisposable
	{
		public static IGameLogic SingletonReference
		{
			get;
			private set;
		}

		/// <summary>
		/// True if a session that doesn't communicate on a network has been created, otherwise false.
		/// </summary>
		public bool IsLocalOnly
		{
			get
			{
				return _session.SessionType == NetworkSessionType.Local;
			}
		}

		/// <summary>
		/// All player names in the game separated by new lines.
		/// </summary>
		public string PlayerNames
		{
			get
			{
				string names = string.Empty;
				foreach (NetworkGamer ng in _session.AllGamers)
				{
					// Gamers without a player entity are left out; each name ends in a newline,
					// and the result is empty when none is tagged.
					PlayerEntity pe = ng.Tag as PlayerEntity;
					if (pe != null)
						names += pe.DisplayName + "\n";
				}
				return names;
			}
		}

		public BrimstoneVariables Variables
		{
			get;
			private set;
		}

		/// <summary>
		/// True if the game is currently running, otherwise false.
		/// </summary>
		public bool IsRunning
		{
			get;
			private set;
		}

		public bool IsPaused
		{
			get;
			set;
		}

		public IAreaManager AreaManager
		{
			get;
			private set;
		}

		public IEntityManager EntityManager
		{
			get;
			private set;
		}

		public IItemManager ItemManager
		{
			get;
			private set;
		}

		/// <summary>
		/// The number of players currently playing the game.
		/// </summary>
		public int PlayerCount
		{
			get
			{
				// Counts every gamer in the session, including any without a player entity yet.
				return _session.AllGamers.Count;
			}
		}

		public bool DisplayJoinMessages
		{
			get
			{
				// Join messages are shown once 0.6 seconds have passed since this game was
				// constructed.
				return BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds >
					_messageDisplayTime;
			}
		}

		// A network session for this game.
		private NetworkSession _session;
		// A packet writer for writing packets for transport across a network.
		private PacketWriter _packetWriter = new PacketWriter();
		// A packet reader for reading packets from across the network.
		private PacketReader _packetReader = new PacketReader();
		// A counter to keep track of frames per second.
		private BasicCounter _fpsCounter = new BasicCounter("FPS: ");
		// Each message to display on the screen.
		private List<Message> _messages = new List<Message>();
		// The time that join messages should still be displayed on the screen.
		private double _messageDisplayTime;

		private BrimstoneGame _game;
		private bool _stopRequested = false;
		private Texture2D _preloadTexture;
		private bool _worldHasBeenGenerated = false;

		/// <summary>
		/// Constructs a new game.
		/// </summary>
		/// <param name="session">The network session containing this game.</param>
		public GameLogic(NetworkSession session)
		{
			// Set first, because handlers and later code go through SingletonReference.
			SingletonReference = this;
			Variables = new BrimstoneVariables();
			_game = BrimstoneGame.SingletonReference;
			IsRunning = true;
			// The managers must exist before NetworkConstructor hooks the session events, since
			// the handlers use them.
			this.AreaManager = new AreaManager();
			this.EntityManager = new EntityManager();
			this.ItemManager = new ItemManager();

			NetworkConstructor(session);
			CreateAreas();
			foreach (LocalNetworkGamer localGamer in _session.LocalGamers)
			{
				// The difficulty picks the presence mode; any other difficulty value takes the
				// default.
				switch (BrimstoneGame.SingletonReference.Difficulty)
				{
					case DifficultyLevel.Easy:
						localGamer.SignedInGamer.Presence.PresenceMode = (GamerPresenceMode)22;
						break;
					case DifficultyLevel.Normal:
						localGamer.SignedInGamer.Presence.PresenceMode = (GamerPresenceMode)23;
						break;
					case DifficultyLevel.Hard:
						localGamer.SignedInGamer.Presence.PresenceMode = (GamerPresenceMode)24;
						break;
					default:
						localGamer.SignedInGamer.Presence.PresenceMode = (GamerPresenceMode)25;
						break;
				}
			}
			// Content.Load caches the texture, so later loads of "effectset" return it without
			// reading it again.
			_preloadTexture = _game.Content.Load<Texture2D>("effectset");
			_messageDisplayTime = BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds + 0.6;
		}

		public void Dispose()
		{
			// Managers are disposed and cleared after the session, and the shared sprite state is
			// reset last.
			IsRunning = false;

			_session.Dispose();

			this.EntityManager.Dispose();
			this.EntityManager = null;
			this.ItemManager.Dispose();
			this.ItemManager = null;
			this.AreaManager.Dispose();
			this.AreaManager = null;

			AnimatedSprite.ResetStatics();
			
			_game = null;
		}

		#region Network Handling
		private void NetworkConstructor(NetworkSession networkSession)
		{
			_session = networkSession;

			_session.HostChanged += _session_HostChanged;
			_session.GamerJoined += _session_GamerJoined;
			_session.GamerLeft += _session_GamerLeft;
			_session.GameStarted += _session_GameStarted;
			_session.GameEnded += _session_GameEnded;
			_session.SessionEnded += _session_SessionEnded;
 		}

		private void _session_GameStarted(object sender, GameStartedEventArgs e)
		{
		}

		private void _session_GameEnded(object sender, GameEndedEventArgs e)
		{
		}

		private void _session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
		{
			StopRunning();
		}

		private void _session_GamerJoined(object sender, GamerJoinedEventArgs e)
		{
			if (e.Gamer.IsLocal)
			{
				// A local gamer reuses the game's active player entity; a remote gamer gets a new
				// entity.
				e.Gamer.Tag = BrimstoneGame.SingletonReference.ActivePlayerEntity;
				((PlayerEntity)e.Gamer.Tag).ConfigureAndRegister(e.Gamer);
				((PlayerEntity)e.Gamer.Tag).Initialize();
			}
			else
			{
				IPlayerEntity remote = this.EntityManager.CreatePlayerEntity(e.Gamer);
				remote.Initialize();
				e.Gamer.Tag = remote;
				// Only the host sends the snapshot, and only to the gamer who joined.
				if (_session.IsHost)
					SendCriticalPacket(NetworkDataGroup.Logic, NetworkDataType.GameStateSnapshot,
						WriteGameWorldToPacket, e.Gamer);
			}

			// Local players already placed in an area tell the newcomer where they are.
			foreach (LocalNetworkGamer lng in _session.LocalGamers)
			{
				IPlayerEntity local = lng.Tag as IPlayerEntity;
				if (local != null && local.AreaID.HasValue)
					local.SendPacket(NetworkDataType.EntityInitialData, true, e.Gamer);
			}
		}

		private void _session_GamerLeft(object sender, GamerLeftEventArgs e)
		{
			IPlayerEntity pe = e.Gamer.Tag as IPlayerEntity;
			if (pe != null)
			{
				// The player leaves its area before it is disposed, and the cleared Tag makes
				// later Tag lookups skip this gamer.
				if (pe.AreaID.HasValue && SingletonReference.AreaManager.AreaDirectAccessArray[pe.AreaID.Value] != null)
					SingletonReference.AreaManager.AreaDirectAccessArray[pe.AreaID.Value].RemoveEntity(pe);
				if (pe.Name != string.Empty)
					SingletonReference.ShowNotification(
						string.Format("{0} has left our world.", pe.Name));
				pe.Dispose();
				e.Gamer.Tag = null;
			}
		}

		private void _session_HostChanged(object sender, HostChangedEventArgs e)
		{
			// A new host sends its world to everyone, and clients rebuild from it because the
			// sender is now the host.
			if (_session.IsHost)
				SendCriticalPacket(NetworkDataGroup.Logic, NetworkDataType.GameStateSnapshot,
					WriteGameWorldToPacket, null);
		}

		private void ProcessNetworkPackets(GameTime time)
		{
			if (_session.SessionType == NetworkSessionType.Local)
				return; // no packets to process since there's no remote participants
			foreach (LocalNetworkGamer mySelf in _session.LocalGamers)
				while (mySelf.IsDataAvailable)
					try
					{
						NetworkGamer senderGamer = null;
						mySelf.ReceiveData(_packetReader, out senderGamer);
						bool success = true;
						if (!senderGamer.IsLocal)
							while (_packetReader.Position < _packetReader.Length && success)
								success = HandleNetworkPacket(senderGamer, _packetReader);
					}
					catch
					{ // might have got a partial or malformed packet... oh well
					}
		}

		/// <summary>
		/// Writes a packet to send over the network.
		/// </summary>
		/// <param name="dataGroup">The data group to stream the packet to.</param>
		/// <param name="dataType">The type of data being sent over the network.</param>
		/// <param name="writeMethod">The specific method on behalf of some data object
		/// that will write all needed values to the packet.</param>
		/// <param name="recipient">The gamer that should receive the packet. Specify null
		/// to send everyone a copy of the packet.</param>
		public void SendNonCriticalPacket(NetworkDataGroup dataGroup, NetworkDataType dataType,
			Action<PacketWriter> writeMethod, NetworkGamer recipient)
		{
			SendPacket(dataGroup, dataType, writeMethod, recipient, SendDataOptions.None);
		}

		/// <summary>
		/// Writes a packet to send over the network.
		/// </summary>
		/// <param name="dataGroup">The data group to stream the packet to.</param>
		/// <param name="dataType">The type of data being sent over the network.</param>
		/// <param name="writeMethod">The specific method on behalf of some data object
		/// that will write all needed values to the packet.</param>
		/// <param name="recipient">The gamer that should receive the packet. Specify null
		/// to send everyone a copy of the packet.</param>
		public void SendCriticalPacket(NetworkDataGroup dataGroup, NetworkDataType dataType,
			Action<PacketWriter> writeMethod, NetworkGamer recipient)
		{
			SendPacket(dataGroup, dataType, writeMethod, recipient, SendDataOptions.Reliable);
		}

		private void SendPacket(NetworkDataGroup dataGroup, NetworkDataType dataType,
			Action<PacketWriter> writeMethod, NetworkGamer recipient, SendDataOptions options)
		{
			// In a local session every send returns here without writing anything.
			if (_session.SessionType == NetworkSessionType.Local)
				return; // no packets to process since there's no remote participants
			// The header is one byte, so a group and type whose product reaches 256 are refused
			// here rather than truncated by the Byte cast below.
			if ((Byte)dataGroup * (Byte)dataType >= 256)
				throw new Exception("DataGroup or DataType granularity will be lost during network transfer");
			int header = 0;
			SimianUtils.ArithmeticEncode(ref header, (int)NetworkDataGroup.MAXVALUE, (Byte)dataGroup);
			SimianUtils.ArithmeticEncode(ref header, (int)NetworkDataType.MAXVALUE, (Byte)dataType);
			if (recipient != null)
			{ // send directly to the person specified
				_packetWriter.Write((Byte)header);
				if (writeMethod != null)
					writeMethod(_packetWriter);
				// A direct send always goes out from the first local gamer.
				_session.LocalGamers[0].SendData(_packetWriter, options, recipient);
			}
			else
			{ // send packet to all remote gamers
				// One copy goes out per local and remote gamer pair, so 2 local and 3 remote
				// gamers mean 6 sends, each with the header and body written again.
				foreach (NetworkGamer remoteGamer in _session.RemoteGamers)
					foreach (LocalNetworkGamer localGamer in this._session.LocalGamers)
					{
						_packetWriter.Write((Byte)header);
						if (writeMethod != null)
							writeMethod(_packetWriter);
						localGamer.SendData(_packetWriter, options, remoteGamer);
					}
			}
		}

		/// <summary>
		/// Layout: one seed per area in area order, then every entity's initial data in index
		/// order. GenerateGameWorldFromPacket reads it in the same order, so both sides need the
		/// same area and entity counts.
		/// </summary>
		private void WriteGameWorldToPacket(PacketWriter writer)
		{
			for (int i = 0; i < this.AreaManager.AreaCount; i++)
				this.AreaManager.AreaDirectAccessArray[i].WriteSeedToPacket(writer);
			for (int i = 0; i < this.EntityManager.EntityCount; i++)
				this.EntityManager.EntityDirectAccessArray[i].WritePacket(
					NetworkDataType.EntityInitialData, writer);
		}

		private void GenerateGameWorldFromPacket(PacketReader reader)
		{
			// Non-player entities are released before the host's entity data is read into the
			// array.
			this.EntityManager.ReleaseAllNonPlayerEntities();
			for (int i = 0; i < this.AreaManager.AreaCount; i++)
			{
				this.AreaManager.AreaDirectAccessArray[i].ReadSeedFromPacket(reader);
				// Each area is rebuilt from the host's seed, not sent room by room.
				this.AreaManager.AreaDirectAccessArray[i].Generate();
			}
			for (int i = 0; i < this.EntityManager.EntityCount; i++)
				this.EntityManager.EntityDirectAccessArray[i].ReadPacket(
					NetworkDataType.EntityInitialData, reader);
			InitializeGameWorld();
		}

		private bool HandleNetworkPacket(NetworkGamer sender, PacketReader reader)
		{
			int header = reader.ReadByte();
			// Decoding takes the type first and the group second, the reverse of the encoding
			// order in SendPacket; keep the two in mirror order.
			NetworkDataType dataType = (NetworkDataType)SimianUtils.ArithmeticDecode(ref header, (int)NetworkDataType.MAXVALUE);
			NetworkDataGroup dataGroup = (NetworkDataGroup)SimianUtils.ArithmeticDecode(ref header, (int)NetworkDataGroup.MAXVALUE);
			switch (dataGroup)
			{
				case NetworkDataGroup.Logic:
					// A snapshot is accepted only from the host; from anyone else it falls through
					// to false.
					if (dataType == NetworkDataType.GameStateSnapshot && sender.IsHost)
					{
						GenerateGameWorldFromPacket(reader);
						return true;
					}
					break;
				case NetworkDataGroup.Player:
					return HandlePlayerPacket(sender, dataType, reader);
				case NetworkDataGroup.NonPlayer:
					return HandleNonPlayerPacket(sender, dataType, reader);
			}
			// False stops ProcessNetworkPackets from reading the rest of this packet.
			return false;
		}

		private bool HandlePlayerPacket(NetworkGamer sender, NetworkDataType packetType,
			PacketReader reader)
		{
			IPlayerEntity player = sender.Tag as IPlayerEntity;
			if (player == null)
				return false;

			if (player.ReadPacket(packetType, reader))
				return true;

			return false;
		}

		private bool HandleNonPlayerPacket(NetworkGamer sender, NetworkDataType packetType,
			PacketReader reader)
		{
			if (this.AreaManager.AreaCount <= 0)
				return false; // game world hasn't been generated yet
			ushort entityIndex = reader.ReadUInt16();
			IEntity entity = this.EntityManager.EntityDirectAccessArray[entityIndex];
			if (entity != null && entity.ReadPacket(packetType, reader))
				return true;
			return false;
		}
		#endregion

		#region Game Loop and World Setup
		public void ShowNotification(string message)
		{
			Message m = new Message();
			m.Alpha = 1200;
			m.Text = message;
			_messages.Add(m);
		}

		public void Render(GameTime time)
		{
			if (!IsRunning)
				return;

			if (_session.LocalGamers.Count > 0)
			{
				_game.Renderer.Clear(Color.Black);
				if (_worldHasBeenGenerated)
					foreach (LocalNetworkGamer gamer in _session.LocalGamers)
					{
						IPlayerEntity local = gamer.Tag as IPlayerEntity;
						if (local != null && local.AreaID != null &&
							SingletonReference.AreaManager.AreaDirectAccessArray[(Byte)local.AreaID] !=
							null)
							local.RenderAssociatedView(time);
					}
				_game.Renderer.DefaultRenderOffset = Vector2.Zero;
				_game.Renderer.BeginRender();

				Rectangle safe = _game.Renderer.TitleSafeArea;
				// Messages stack upward from the title-safe bottom, 32 pixels apart, with a 100
				// pixel margin. With 3 messages and a bottom of 700, they start at 504, 536 and
				// 568.
				float y = safe.Bottom - (100 + 32 * _messages.Count);
				int i = 0;
				foreach (Message m in _messages)
				{
					Vector2 position = new Vector2(
						_game.Renderer.TitleSafeArea.Right -
						_game.Renderer.DefaultFont.MeasureString(m.Text).X,
						y + 32 * i);
					_game.Renderer.RenderText(m.Text, position,
						new Color(m.Alpha, m.Alpha, m.Alpha, m.Alpha), Vector2.Zero);
					i++;
				}
				i = 0;
				while (i < _messages.Count)
				{
					// Alpha starts at 1200 and drops 500 a second, truncated per frame: at 60 fps
					// that is 8 a frame. The colour stays fully opaque until Alpha falls below
					// 255, about 1.9 seconds in, and the message is removed near 2.4 seconds.
					_messages[i].Alpha -= (int)(500 * time.ElapsedGameTime.TotalSeconds);
					// The index advances only when nothing was removed, so the next message is not
					// skipped.
					if (_messages[i].Alpha <= 0)
						_messages.RemoveAt(i);
					else
						i++;
				}
				_game.Renderer.FinishRender();
			}
		}

		public void Update(GameTime time)
		{
			if (!IsRunning)
				return;
			else if (_stopRequested)
			{
				IsRunning = false;
				return;
			}
			ProcessTick(time);
			ProcessNetworkPackets(time);
		}

		private void ProcessTick(GameTime time)
		{
			// The session update comes first so that join, leave and state events are handled
			// before this tick's world check and thinking.
			_session.Update();
			CheckGameWorldGenerationRequired();

			foreach (LocalNetworkGamer gamer in _session.LocalGamers)
			{
				IPlayerEntity local = gamer.Tag as IPlayerEntity;
				if (local != null)
					local.Think(time);
			}

			// Only the host runs area and entity thinking. Pausing stops it only in a local
			// session.
			if (_session.IsHost && ((_session.SessionType != NetworkSessionType.Local) ||
				(_session.SessionType == NetworkSessionType.Local && !IsPaused)))
			{
				for (int i = 0; i < this.AreaManager.AreaCount; i++)
					this.AreaManager.AreaDirectAccessArray[i].Think(time);
				this.EntityManager.Think(time);
			}

			// Area updates wait until a world exists, whether generated here or received from the
			// host.
			if (((_session.SessionType != NetworkSessionType.Local) ||
				(_session.SessionType == NetworkSessionType.Local && !IsPaused))
				&& _worldHasBeenGenerated)
				for (int i = 0; i < this.AreaManager.AreaCount; i++)
					this.AreaManager.AreaDirectAccessArray[i].Update(time);
		}

		public void StopRunning()
		{
			_stopRequested = true;
		}

		private void CreateAreas()
		{
			// Area indices follow creation order, with the start area at 0. The counter starts at
			// 1 and increments after each use, so each generator gets its own area's position, 1
			// through 6.
			Byte areaIndex = 1;
			this.AreaManager.CreateAreaFromNew("City Reliquary", 0,
				new StartAreaRoomGenerator(),
				new StartAreaEntityGenerator());
			this.AreaManager.CreateAreaFromNew("The Underbelt", 0,
				new DungeonRoomGenerator(28, 0, 8, 17),
				new DungeonEntityGenerator(areaIndex++,
					new List<EntityDistribution>
					{
						new EntityDistribution(EntityTypeKey.SkullImp, 8),
						new EntityDistribution(EntityTypeKey.Wretch, 6),
						new EntityDistribution(EntityTypeKey.Phasma, 4),
					}));
			this.AreaManager.CreateAreaFromNew("Ancient Necropolis", 1,
				new DungeonRoomGenerator(34, 1, 7, 12),
				new DungeonEntityGenerator(areaIndex++,
					new List<EntityDistribution>
					{
						new EntityDistribution(EntityTypeKey.Wretch, 6),
						new EntityDistribution(EntityTypeKey.SkullImp, 3),
						new EntityDistribution(EntityTypeKey.UndeadOracle, 2),
						new EntityDistribution(EntityTypeKey.Devout, 3),
					}));
			this.AreaManager.CreateAreaFromNew("Forgotten Labyrinth", 2,
				new MidBossRoomGenerator(26, 7, 16),
				new MidBossEntityGenerator(areaIndex++,
					new List<EntityDistribution>
					{
						new EntityDistribution(EntityTypeKey.Khymerat, 8),
						new EntityDistribution(EntityTypeKey.Devout, 6),
						new EntityDistribution(EntityTypeKey.UndeadOracle, 4),
						new EntityDistribution(EntityTypeKey.Devourer, 1),
					}));
			this.AreaManager.CreateAreaFromNew("Tunnels of Tartarus", 3,
				new DungeonRoomGenerator(26, 3, 7, 16),
				new DungeonEntityGenerator(areaIndex++,
					new List<EntityDistribution>
					{
						new EntityDistribution(EntityTypeKey.SkullImp, 2),
						new EntityDistribution(EntityTypeKey.Wretch, 2),
						new EntityDistribution(EntityTypeKey.Khymerat, 4),
						new EntityDistribution(EntityTypeKey.Manticore, 2),
					}));
			this.AreaManager.CreateAreaFromNew("The Infernal Court", 4,
				new DungeonRoomGenerator(26, 4, 7, 16),
				new DungeonEntityGenerator(areaIndex++,
					new List<EntityDistribution>
					{
						new EntityDistribution(EntityTypeKey.Khymerat, 5),
						new EntityDistribution(EntityTypeKey.Manticore, 8),
						new EntityDistribution(EntityTypeKey.Sybaris, 5),
						new EntityDistribution(EntityTypeKey.Devourer, 3),
					}));
			this.AreaManager.CreateAreaFromNew("The Abyssal Palace", 5,
				new FinalBossRoomGenerator(),
				new FinalBossEntityGenerator(areaIndex++));
		}

		private void CheckGameWorldGenerationRequired()
		{
			if (_session.IsHost)
			{
				// Any Playing state seen before the world exists ends the game.
				if (_session.SessionState == NetworkSessionState.Playing && !_worldHasBeenGenerated)
					// a game started while the game was playing, and the world wasn't ever
					// generated, so we need to end the game since starting a new game ends the
					// game when BG.Update finishes (and the player has to manually stop hosting)
					// and may lead to confusion as to what is happening
					_session.EndGame();
				if (_session.SessionState == NetworkSessionState.Lobby)
				{
					// In the lobby the host builds the world and sends the snapshot before
					// StartGame. The session then reports Playing, so this branch does not run
					// again.
					GenerateGameWorldFromScratch();
					SendCriticalPacket(NetworkDataGroup.Logic, NetworkDataType.GameStateSnapshot,
						WriteGameWorldToPacket, null);
					_session.StartGame();
				}
			}
		}

		private void GenerateGameWorldFromScratch()
		{
			this.EntityManager.ReleaseAllNonPlayerEntities();
			for (int i = 0; i < this.AreaManager.AreaCount; i++)
				this.AreaManager.AreaDirectAccessArray[i].Generate();

			InitializeGameWorld();
			// Collects what the released world left behind before play begins.
			System.GC.Collect();
		}

		private void InitializeGameWorld()
		{
			// Entities are initialized before areas, and players are placed only after both.
			for (int i = 0; i < this.EntityManager.EntityCount; i++)
				this.EntityManager.EntityDirectAccessArray[i].Initialize();
			for (int i = 0; i < this.AreaManager.AreaCount; i++)
				this.AreaManager.AreaDirectAccessArray[i].Initialize();

			foreach (NetworkGamer gamer in _session.AllGamers)
			{
				IPlayerEntity player = gamer.Tag as IPlayerEntity;
				// A player who already has an area goes back into it. A local player with no area
				// starts in area 0 at the origin. A remote player with no area stays unplaced
				// until its own data arrives.
				if (player != null && player.AreaID != null &&
					this.AreaManager.AreaDirectAccessArray[(Byte)player.AreaID] != null)
					this.AreaManager.AreaDirectAccessArray[(Byte)player.AreaID].AddEntity(player);
				else if (player != null && gamer.IsLocal)
					this.AreaManager.AreaDirectAccessArray[0].AddEntity(player, Vector2.Zero);
			}

			// Each local player then broadcasts its initial data so the others can place it in the
			// new world.
			if (_session.SessionType != NetworkSessionType.Local)
				foreach (LocalNetworkGamer gamer in _session.LocalGamers)
				{
					IPlayerEntity self = (IPlayerEntity)gamer.Tag;
					if (self != null && this.AreaManager.AreaCount > 0)
						self.SendPacket(NetworkDataType.EntityInitialData, true, null);
				}

			// Set last: Render and ProcessTick skip the world until now.
			_worldHasBeenGenerated = true;
		}

		private class Message
		{
			public int Alpha
			{
				get;
				set;
			}
			public string Text
			{
				get;
				set;
			}
		}
		#endregion
	}
}
