using EasyStorage;
using Brimstone.GameStates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Simian;
using Simian.Core;
using System;

namespace Brimstone
{
	/// <summary>
	/// Event args for a frame changed event.
	/// </summary>
	public class FrameChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The new frame of this animation after FrameChanged.
		/// </summary>
		public int NewFrame { get; private set; }

		/// <summary>
		/// Construct a new Frame Changed Event.
		/// </summary>
		/// <param name="newFrame">The New Frame.</param>
		public FrameChangedEventArgs( int newFrame )
		{
			NewFrame = newFrame;
		}
	}

	/// <summary>
	/// Main class for the game.
	/// </summary>
	public class BrimstoneGame : SimianGame
	{
		/// <summary>
		/// A video player used for the title menu.
		/// </summary>
		VideoPlayer _titlePlayer = null;

		/// <summary>
		/// A video player used for regular menu screens.
		/// </summary>
		VideoPlayer _backgroundPlayer = null;

		/// <summary>
		/// A texture for rendering video.
		/// </summary>
		Texture2D _texture = null;
		
		/// <summary>
		/// Access to the game object.
		/// </summary>
		public static BrimstoneGame SingletonReference { get; private set; }
		
		/// <summary>
		/// The Active Player's PlayerIndex.
		/// </summary>
        public PlayerIndex ActivePlayer { get; set; }

		/// <summary>
		/// The Active Player's Player Entity.
		/// </summary>
		public IPlayerEntity ActivePlayerEntity { get; set; }

		/// <summary>
		/// Index to help determine the save location.
		/// </summary>
        public int ActiveSaveSlot { get; set; }
		
		/// <summary>
		/// Device for saving games.
		/// </summary>
        public PlayerSaveDevice SaveDevice { get; private set; }

		/// <summary>
		/// Access to the last game time variable.
		/// </summary>
		public GameTime LastGameTime { get; private set; }

		/// <summary>
		/// Access to the game state manager.
		/// </summary>
		public IGameStateManager StateManager { get; private set; }
		
		/// <summary>
		/// The game world's current difficulty.
		/// </summary>
		public int Difficulty { get; set; }
		
		/// <summary>
		/// Access to the random object.
		/// </summary>
		public System.Random Random { get; private set; }

		/// <summary>
		/// What video is the game playing?
		/// </summary>
		public BackgroundVideoSetting VideoSetting { get; set; }

		/// <summary>
		/// Construct a Brimstone game.
		/// </summary>
		public BrimstoneGame()
			: base( true, 1280, 720 )
		{
			//Set static reference
			BrimstoneGame.SingletonReference = this;

			//Restrict EasyStorage to English only
			EasyStorage.EasyStorageSettings.SetSupportedLanguages( Language.English );

			//Add the GamerServicesComponent
			Components.Add( new GamerServicesComponent( this ) );

			//GamePad support
			GamePadHelper.Attach( this );

			//Register for gamer events
			SignedInGamer.SignedOut += new System.EventHandler<SignedOutEventArgs>( SignedInGamer_SignedOut );

			//Random object
			Random = new System.Random();
		}

		/// <summary>
		/// Save the Character Data to the save device.
		/// </summary>
		/// <param name="async">Is this an async save?</param>
        public void SaveCharacterData( bool async )
        {
			if ( async )
			{
				// The slot number is part of the file name, so each character slot keeps its own
				// save; ActivePlayerEntity and SaveDevice must both be set before this is called.
				SaveDevice.SaveAsync( BrimstoneConstants.ContainerName, BrimstoneConstants.SaveSlotPrefix + ActiveSaveSlot, ActivePlayerEntity.WriteToStream );
			}
			else
			{
				SaveDevice.Save( BrimstoneConstants.ContainerName, BrimstoneConstants.SaveSlotPrefix + ActiveSaveSlot, ActivePlayerEntity.WriteToStream );
			}
        }

		/// <summary>
		/// Set the save device.
		/// </summary>
		/// <param name="device">The new device.</param>
		public void SetSaveDevice( PlayerSaveDevice device )
		{
			//Remove old device
			if ( SaveDevice != null )
			{
				// The old device is removed from Components and unhooked first, so a replaced
				// device no longer updates or raises disconnect events.
				Components.Remove( SaveDevice );
				SaveDevice.DeviceDisconnected -= new System.EventHandler<SaveDeviceEventArgs>( SaveDevice_DeviceDisconnected );
			}

			//Set new device
			SaveDevice = device;
			// Passing null just clears the device without adding a component.
			if ( SaveDevice != null )
			{
				//Register for callbacks
				SaveDevice.DeviceDisconnected += new System.EventHandler<SaveDeviceEventArgs>( SaveDevice_DeviceDisconnected );

				//Add a new device
				Components.Add( SaveDevice );
			}
		}

		/// <summary>
		/// Called when the save device is disconnected.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Args.</param>
		private void SaveDevice_DeviceDisconnected( object sender, SaveDeviceEventArgs e )
		{
			// Returning to the start state drops the current character, since there is no device
			// left to save it to.
			StateManager.SetState( new Start( true ) );
			SetSaveDevice( null );
			ActivePlayerEntity = null;
			// Nothing tells EasyStorage not to prompt the player itself; the game handles the
			// return to the menu.
			e.Response = SaveDeviceEventResponse.Nothing;
		}
		
		/// <summary>
		/// Called to return to the start menu when a character signs out.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event data.</param>
		private void SignedInGamer_SignedOut( object sender, SignedOutEventArgs e )
		{
			// Only the sign-out of the active player returns to the start menu; other gamers
			// signing out are ignored.
			if ( ActivePlayer == e.Gamer.PlayerIndex )
			{
				StateManager.SetState( new Start( true ) );
				ActivePlayerEntity = null;
			}
		}

		#region Initialize/Update/Draw
		/// <summary>
		/// Initialize common elements of a drawing layer.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Load content.
		/// </summary>
		protected override void LoadContent()
		{
			base.LoadContent();

			//Create state manager
			StateManager = new GameStateManager();
			// The first state shown is the save warning.
			StateManager.SetState( new SaveWarning() );

			//Create a video player
			_titlePlayer = new VideoPlayer();
			// Both videos start looping at load and keep playing; Draw only picks which texture to
			// show.
			_titlePlayer.IsLooped = true;
			_titlePlayer.Play( Content.Load<Video>( "titlemenu" ) );

			_backgroundPlayer = new VideoPlayer();
			_backgroundPlayer.IsLooped = true;
			_backgroundPlayer.Play( Content.Load<Video>( "regularmenu" ) );
		}

		/// <summary>
		/// Unload content.
		/// </summary>
		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// Update the state of the game.
		/// </summary>
		/// <param name="gameTime">The current game time.</param>
		protected override void Update( GameTime gameTime )
		{
			//Store last game time
			LastGameTime = gameTime;
			
			//Update the sim
			base.Update( gameTime );

			//Update
			StateManager.Update( gameTime );
		}

		/// <summary>
		/// Render any drawing layers that are declared.
		/// </summary>
		/// <param name="gameTime">The current game time.</param>
		protected override void Draw( GameTime gameTime )
		{
			base.Draw( gameTime );
			
			//Clear the screen
			Renderer.Clear( Color.Black );

			if ( VideoSetting != BackgroundVideoSetting.None )
			{
				Renderer.BeginRender();
				// Any setting other than Title shows the regular menu video.
				_texture = ( VideoSetting == BackgroundVideoSetting.Title ? _titlePlayer.GetTexture() : _backgroundPlayer.GetTexture() );
				Renderer.RenderTextureAlphaBlend( _texture, Vector2.Zero, null, Vector2.Zero );
				Renderer.FinishRender();
			}

			//Render
			StateManager.Render( gameTime );
		}
		#endregion
	}
}
