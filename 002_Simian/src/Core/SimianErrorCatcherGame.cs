/*
 * Shows an exception's text on a black screen after a fatal error, letting gamepad players scroll
 * it and close the game. The constructor sets a 1280x720 back buffer and stores the text.
 * LoadContent must run before Update or Draw because it loads the font, lays out the header box
 * and measures the error text. Update polls all four gamepads each frame, and Draw paints the
 * scrollable error text first and the fixed header over it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Simian.Core
{
	public class SimianErrorCatcherGame : Game
	{
		/// <summary>
		/// Game time in milliseconds of the last A or B press that was acted on.
		/// </summary>
		double _lastTime = 0;

		GraphicsDeviceManager _graphicsDeviceManager;
		SpriteBatch _spriteBatch;

		string _errString;
		string _topString;
		SpriteFont _debugFont;

		Vector2 _textPos;
		Rectangle _topRect;
		Rectangle _topRectB;
		/// <summary>
		/// Kept between 0 and 6 by the A and B handlers.
		/// </summary>
		int _debugSize = 3;

		Vector2 _errSize;

		public SimianErrorCatcherGame (Exception e)
		{
			_graphicsDeviceManager = new GraphicsDeviceManager(this);
			_graphicsDeviceManager.PreferredBackBufferWidth = 1280;
			_graphicsDeviceManager.PreferredBackBufferHeight = 720;

			Content.RootDirectory = "Content";

			_topString = "A FATAL ERROR HAS OCCURRED.\n\n"+
				"The game has encountered an unrecoverable error and has been forced to close.\n"+
				"The following information will help us identify the issue you have encountered.\n"+
				"Use the left stick to move the text.\n"+
				"Press A to make the text Larger, B to make the text Smaller and Back to exit.";
			// ToString includes the exception type, message and stack trace, not just the message.
			_errString = e.ToString();
		}
		#region Overrides

		protected override void Draw (GameTime pTime)
		{
			GraphicsDevice.Clear(Color.Black);
			_spriteBatch.Begin();
			_spriteBatch.DrawString(_debugFont, _errString, _textPos, Color.LimeGreen);
			
			// Drawn after the error text so the header stays readable when that text is scrolled
			// under it.
			_spriteBatch.DrawString(_debugFont, _topString, new Vector2(_topRect.X + 2, _topRect.Y + 2), Color.White);
			_spriteBatch.End();

			base.Draw(pTime);
		}

		protected override void LoadContent ()
		{
			_spriteBatch = new SpriteBatch(GraphicsDevice);

			_debugFont = Content.Load<SpriteFont>("debugFont");
			// Outer box is inset 4 pixels from the title-safe area and is as tall as the measured
			// header text plus 4; _topRect shrinks it by one more pixel per side.
			_topRectB = new Rectangle(
				GraphicsDevice.Viewport.TitleSafeArea.X + 4,
				GraphicsDevice.Viewport.TitleSafeArea.Y + 4,
				GraphicsDevice.Viewport.TitleSafeArea.Width - 8,
				(int)_debugFont.MeasureString(_topString).Y + 4);
			_topRect = new Rectangle(
				_topRectB.X + 1,
				_topRectB.Y + 1,
				_topRectB.Width - 2,
				_topRectB.Height - 2);
			_textPos = new Vector2(
				GraphicsDevice.Viewport.TitleSafeArea.X,
				_topRect.Bottom + 16);
			_errSize = _debugFont.MeasureString(_errString);

		}

		protected override void Update (GameTime pTime)
		{
			base.Update(pTime);
			if (
				GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed ||
				GamePad.GetState(PlayerIndex.Two).Buttons.Back == ButtonState.Pressed ||
				GamePad.GetState(PlayerIndex.Three).Buttons.Back == ButtonState.Pressed ||
				GamePad.GetState(PlayerIndex.Four).Buttons.Back == ButtonState.Pressed)
			{
				Exit();
			}
			// Since _lastTime changes only on a press, holding A or B steps once per 100 ms rather
			// than every frame.
			if (pTime.TotalGameTime.TotalMilliseconds - _lastTime > 100)
			{
				if (
					GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Two).Buttons.A == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Three).Buttons.A == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Four).Buttons.A == ButtonState.Pressed)
				{
					_debugSize++;
					if (_debugSize > 6)
						_debugSize = 6;
					_lastTime = pTime.TotalGameTime.TotalMilliseconds;
					_errSize = _debugFont.MeasureString(_errString);
				}
				if (
					GamePad.GetState(PlayerIndex.One).Buttons.B == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Two).Buttons.B == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Three).Buttons.B == ButtonState.Pressed ||
					GamePad.GetState(PlayerIndex.Four).Buttons.B == ButtonState.Pressed)
				{
					_debugSize--;
					if (_debugSize < 0)
						_debugSize = 0;
					_lastTime = pTime.TotalGameTime.TotalMilliseconds;
					_errSize = _debugFont.MeasureString(_errString);
				}
			}
			
			Vector2 movement = Vector2.Zero;
			movement.X = GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.X +
						GamePad.GetState(PlayerIndex.Two).ThumbSticks.Left.X +
						GamePad.GetState(PlayerIndex.Three).ThumbSticks.Left.X +
						GamePad.GetState(PlayerIndex.Four).ThumbSticks.Left.X;
			// Stick up is positive Y while screen Y grows downward, so Y is negated; the summed
			// stick values move the text 4 pixels per unit per frame.
			movement.Y = 0 - (GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y +
						GamePad.GetState(PlayerIndex.Two).ThumbSticks.Left.Y +
						GamePad.GetState(PlayerIndex.Three).ThumbSticks.Left.Y +
						GamePad.GetState(PlayerIndex.Four).ThumbSticks.Left.Y);
			_textPos += movement * 4;
			// Keeps the text touching the middle of the title-safe area: with a 1280 width and
			// text 900 pixels wide, X ends between -260 and 640, and Y is bounded the same way by
			// height.
			if (_textPos.X > GraphicsDevice.Viewport.TitleSafeArea.Width / 2)
			{
				_textPos.X = GraphicsDevice.Viewport.TitleSafeArea.Width / 2;
			}
			if (_textPos.Y > GraphicsDevice.Viewport.TitleSafeArea.Height / 2)
			{
				_textPos.Y = GraphicsDevice.Viewport.TitleSafeArea.Height / 2;
			}
			if (_textPos.X + _errSize.X <= GraphicsDevice.Viewport.TitleSafeArea.Width / 2)
			{
				_textPos.X = GraphicsDevice.Viewport.TitleSafeArea.Width / 2 - _errSize.X;
			}
			if (_textPos.Y + _errSize.Y <= GraphicsDevice.Viewport.TitleSafeArea.Height / 2)
			{
				_textPos.Y =  GraphicsDevice.Viewport.TitleSafeArea.Height / 2 - _errSize.Y;
			}
		}
		#endregion

	}
}
