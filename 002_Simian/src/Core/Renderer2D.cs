/*
 * Sets up the XNA graphics device for a Game and routes 2D drawing through two sprite batches. The
 * constructor sets the preferred back-buffer size and vsync, and makes the back buffer keep its
 * contents between presents. LoadContent must run once the game's device exists: it takes that
 * device, creates the batches and tries to load a default font. Each frame, BeginRender opens both
 * batches, the Render methods queue draws, and FinishRender ends them, so alpha-blended draws
 * reach the screen before additive ones whatever order they were queued in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Simian.Core {
	/// <summary>
	/// Utility class for rendering/drawing tasks
	/// </summary>
	public class Renderer2D {

		private Game _game;
		private SpriteFont _defaultFont;

		/// <summary>
		/// Reads through GraphicsDevice, which stays null until LoadContent has run, so this and
		/// the size properties below fail if read earlier.
		/// </summary>
		public Rectangle TitleSafeArea {
			get {
				return GraphicsDevice.Viewport.TitleSafeArea;
			}
		}

		/// <summary>
		/// Built from the back-buffer size; with the default 1280x720 this is (1280, 720), and
		/// CentreScreen halves it to (640, 360).
		/// </summary>
		public Vector2 ScreenDimensions {
			get {
				return new Vector2(GraphicsDevice.PresentationParameters.BackBufferWidth,
					GraphicsDevice.PresentationParameters.BackBufferHeight);
			}
		}

		public Rectangle ScreenBounds {
			get {
				return new Rectangle(0, 0, GraphicsDevice.PresentationParameters.BackBufferWidth,
					GraphicsDevice.PresentationParameters.BackBufferHeight);
			}
		}

		public GraphicsDeviceManager GraphicsDeviceManager { get; private set; }
		public GraphicsDevice GraphicsDevice { get; private set; }
		public SpriteBatch AlphaBlendSpriteBatch { get; private set; }
		public SpriteBatch AdditiveBlendSpriteBatch { get; private set; }
		public Vector2 DefaultRenderOffset { get; set; }
		public SpriteFont DefaultFont {
			get {
				return _defaultFont;
			}
		}
		public Vector2 GlobalScale { get; set; }

		public Vector2 CentreScreen {
			get {
				return new Vector2(ScreenDimensions.X / 2.0f, ScreenDimensions.Y / 2.0f);
			}
		}

		public bool FullScreenMode {
			get { return GraphicsDeviceManager.IsFullScreen; }
			// ToggleFullScreen flips the current state rather than setting it, so it is only
			// called when the requested value differs.
			set {
				if (GraphicsDeviceManager.IsFullScreen != value) {
					GraphicsDeviceManager.ToggleFullScreen();
				}
			}
		}

		public Renderer2D(Game game)
			: this(game, true) {
		}

		public Renderer2D(Game game, bool vSyncEnabled)
			: this(game, 1280, 720, vSyncEnabled) {
		}

		public Renderer2D(Game game, int resolutionWidth, int resolutionHeight, bool vSyncEnabled) {
			_game = game;

			// The device itself is not created here; these settings are applied when the game
			// initializes its graphics.
			GraphicsDeviceManager = new GraphicsDeviceManager(game);
			GraphicsDeviceManager.PreferredBackBufferWidth = resolutionWidth;
			GraphicsDeviceManager.PreferredBackBufferHeight = resolutionHeight;
			GraphicsDeviceManager.SynchronizeWithVerticalRetrace = vSyncEnabled;
			GraphicsDeviceManager.PreparingDeviceSettings += OnPreparingDeviceSettings;

			// With a scale of one, positions and sizes pass through unchanged until a caller sets
			// another value.
			GlobalScale = Vector2.One;
		}

		/// <summary>
		/// Set the render target for device initialization
		/// </summary>
		private void OnPreparingDeviceSettings(object Source, PreparingDeviceSettingsEventArgs e) {
			/// Setup the graphics device to preserve rendering buffers between calls to Present, NOT discard
			e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
		}

		private Renderer2D() { }

		public void LoadContent() {
			GraphicsDevice = _game.GraphicsDevice;
			AlphaBlendSpriteBatch = new SpriteBatch(GraphicsDevice);
			AdditiveBlendSpriteBatch = new SpriteBatch(GraphicsDevice);
			
			try {
				// If the font asset fails to load, the default font stays null, and RenderText
				// overloads that use it then draw nothing because of the null check in the full
				// overload.
				_defaultFont = _game.Content.Load<SpriteFont>("defaultFont");
			} catch {
				_defaultFont = null;
			}
		}

		public void Clear(Color clearColor) {
			// Only the colour target is cleared; the depth value 1 and stencil value 0 are ignored
			// because ClearOptions.Target is the only flag passed.
			GraphicsDevice.Clear(ClearOptions.Target, clearColor, 1, 0);
		}

		/// <summary>
		/// Clears the backbuffer
		/// </summary>
		public void Clear() {
			Clear(Color.Black);
		}

		/// <summary>
		/// Render a rectangle
		/// </summary>
		public void RenderRectangle(Rectangle rectangle, int borderWidth, Color fillColor, Color borderColor, Vector2? renderOffset) {

			/// Get X and Y position
			float positionX = rectangle.X;
			float positionY = rectangle.Y;

			/// Offset
			if (renderOffset.HasValue) {
				positionX += renderOffset.Value.X;
				positionY += renderOffset.Value.Y;
				// The rectangle is a struct parameter, so this Offset changes only the local copy
				// used for the visibility test. The cast truncates: an offset of 10.7 moves the
				// test rectangle by 10, while the drawn position moves by 10.7.
				rectangle.Offset((int) renderOffset.Value.X, (int) renderOffset.Value.Y);
			}
			else {
				positionX += DefaultRenderOffset.X;
				positionY += DefaultRenderOffset.Y;
				// The offset rectangle is then tested against the screen grown by 32 pixels on
				// every side, and it is drawn only if the two intersect.
				rectangle.Offset((int) DefaultRenderOffset.X, (int) DefaultRenderOffset.Y);
			}

			/// Create backgroundRectangle
			Rectangle backgroundRectangle = new Rectangle(-32, -32,
				(int) ScreenDimensions.X + 64, (int) ScreenDimensions.Y + 64);

			/// Intersect with rectangle
			if (backgroundRectangle.Intersects(rectangle)) {
				/// Setup rectangle to be drawn
				AlphaBlendSpriteBatch.DrawRectangle(positionX, positionY, rectangle.Width, rectangle.Height,
					borderWidth, fillColor, borderColor);
			}
		}

		/// <summary>
		/// Render a rectangle at the default render offset
		/// </summary>
		public void RenderRectangle(Rectangle rectangle, int borderWidth, Color fillColor, Color borderColor) {
			RenderRectangle(rectangle, borderWidth, fillColor, borderColor, null);
		}

		/// <summary>
		/// Render text
		/// </summary>
		public void RenderText(string text, Vector2 position, Color color, Vector2? renderOffset) {
			RenderText(text, position, color, Vector2.One, renderOffset);
		}

		/// <summary>
		/// Renders text in screen space, with no render offset
		/// </summary>
		public void RenderText(string text, Vector2 position, Color color) {
			// Passing Vector2.Zero rather than null means DefaultRenderOffset is not applied.
			RenderText(text, position, color, Vector2.Zero);
		}

		public void RenderText(string text, Vector2 position) {
			RenderText(text, position, Color.White);
		}

		public void RenderText(string text, Vector2 position, Color color, Vector2 scale, Vector2? renderOffset) {
			RenderText(text, position, _defaultFont, color, Vector2.Zero, scale, renderOffset);
		}

		/// <summary>
		/// Renders text
		/// </summary>
		public void RenderText(string text, Vector2 position, SpriteFont spriteFont, Color color,
			Vector2 origin, Vector2 scale, Vector2? renderOffset) {
			// Null or empty text, or a missing font, draws nothing.
			if (text != null && spriteFont != null && text != string.Empty) {
				// Position is GlobalScale times (offset plus position): offset (10, 0), position
				// (5, 5) and GlobalScale (2, 2) give (30, 10). Only scale.X is passed, and
				// GlobalScale does not change the text size. The border is black with alpha
				// color.A / 256, so 255 gives about 0.996.
				AlphaBlendSpriteBatch.DrawBorderedText(spriteFont, text,
					GlobalScale * ((renderOffset.HasValue ? renderOffset.Value : DefaultRenderOffset) + position),
					color, 0.0f, origin, scale.X, SpriteEffects.None, 0.0f, new Color(0, 0, 0, color.A / 256.0f), 1);
			}
		}

		/// <summary>
		/// Draws the texture
		/// </summary>
		public void RenderTextureAlphaBlend(Texture2D texture, Vector2 position, Rectangle? sourceRectangle = null,
			Vector2? renderOffset = null) {
			RenderTextureAlphaBlend(texture, position, sourceRectangle, Color.White,
				0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, renderOffset);
		}

		public void RenderTextureAlphaBlend(Texture2D texture, Vector2 position, Rectangle? sourceRectangle,
			Color color, float rotation) {
			RenderTextureAlphaBlend(texture, position, sourceRectangle, color, rotation, Vector2.Zero, Vector2.One);
		}

		/// <summary>
		/// Renders the texture
		/// </summary>
		public void RenderTextureAlphaBlend(Texture2D texture, Vector2 position, Rectangle? sourceRectangle,
			Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects = SpriteEffects.None,
			Vector2? renderOffset = null) {
			// Both the position and the scale are multiplied by GlobalScale, so unlike text,
			// textures grow with the global scale.
			AlphaBlendSpriteBatch.Draw(texture,
				GlobalScale * ((renderOffset.HasValue ? renderOffset.Value : DefaultRenderOffset) + position),
				sourceRectangle, color, rotation, origin, GlobalScale * scale, spriteEffects, 0.0f);
		}

		/// <summary>
		/// Draws the texture
		/// </summary>
		public void RenderTextureAdditive(Texture2D texture, Vector2 position, Rectangle? sourceRectangle,
			Vector2? renderOffset) {
			RenderTextureAdditive(texture, position, sourceRectangle, Color.White,
				0.0f, Vector2.Zero, Vector2.One, SpriteEffects.None, renderOffset);
		}

		/// <summary>
		/// Renders the texture
		/// </summary>
		public void RenderTextureAdditive(Texture2D texture, Vector2 position, Rectangle? sourceRectangle,
			Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects spriteEffects,
			Vector2? renderOffset) {
			AdditiveBlendSpriteBatch.Draw(texture,
				GlobalScale * ((renderOffset.HasValue ? renderOffset.Value : DefaultRenderOffset) + position),
				sourceRectangle, color, rotation, origin, GlobalScale * scale, spriteEffects, 0.0f);
		}

		/// <summary>
		/// Both batches use deferred sorting, so draws are only queued until FinishRender ends the
		/// batches. Each BeginRender must be paired with FinishRender before the next BeginRender.
		/// </summary>
		public void BeginRender() {
			AlphaBlendSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			AdditiveBlendSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
		}

		public void FinishRender() {
			// Ending the alpha-blend batch first sends its sprites to the device ahead of the
			// additive batch, so additive sprites are drawn on top of them.
			AlphaBlendSpriteBatch.End();
			AdditiveBlendSpriteBatch.End();
		}

	}

}
