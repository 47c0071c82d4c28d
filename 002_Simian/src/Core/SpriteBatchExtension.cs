/*
 * Extension methods on SpriteBatch for filled and bordered rectangles, white-tinted texture draws
 * and outlined text. The rectangle methods share one lazily created 1x1 white texture that each
 * draw stretches and tints to the requested color. It is built from the graphics device of the
 * first SpriteBatch passed in and kept for later calls. Border strips are drawn only when both the
 * width and the border color's alpha are positive, and the fill only when its alpha is positive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Simian.Core
{
	public static class SpriteBatchExtension
	{
		#region Fields

		/// <summary>
		/// The shared 1x1 white texel, which stays null until the first rectangle draw.
		/// </summary>
		private static Texture2D _texture;

		#endregion

		#region Methods

		public static void DrawRectangle(this SpriteBatch spriteBatch, Vector2 position, int width, int height, int borderWidth, Color fillColor, Color borderColor)
		{
			// Position components are truncated to whole pixels here, so 10.7 becomes 10.
			DrawRectangle(
				spriteBatch,
				new Rectangle((int)position.X, (int)position.Y, width, height),
				borderWidth,
				fillColor,
				borderColor);
		}

		public static void DrawRectangle(this SpriteBatch spriteBatch, Rectangle rectangle, Color fillColor)
		{
			// A zero border width with a transparent border color draws only the fill, which
			// covers the whole rectangle.
			DrawRectangle(spriteBatch, rectangle, 0, fillColor, Color.Transparent);
		}

		/// <summary>
		/// Draw a rectangle with borders
		/// </summary>
		public static void DrawRectangle(this SpriteBatch spriteBatch, Rectangle rectangle, int borderWidth, Color fillColor, Color borderColor)
		{
			// Create opaque texture once
			if (_texture == null)
			{
				_texture = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
				_texture.SetData(new Color[1] { Color.White });
			}

			// Now let's draw our rectangle         
			if (fillColor.A > 0)
			{
				Rectangle fillRectangle = rectangle;
				// Negative inflation shrinks every side by the border width: (0,0,20,10) with
				// border 2 gives (2,2,16,6).
				fillRectangle.Inflate(-borderWidth, -borderWidth);
				// The third argument is the source rectangle, so the drawn size follows
				// fillRectangle's width and height over the single texel.
				spriteBatch.Draw(_texture, new Vector2(fillRectangle.X, fillRectangle.Y), fillRectangle, fillColor);
			}

			// Top and bottom strips span the full width and the side strips fit between them, so
			// no corner pixel is drawn twice, which matters for translucent colors.
			if (borderWidth > 0 && borderColor.A > 0)
			{
				// Top border
				spriteBatch.Draw(_texture, new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, borderWidth), borderColor);
				// Bottom border
				spriteBatch.Draw(_texture, new Rectangle(rectangle.X, rectangle.Y + rectangle.Height - borderWidth, rectangle.Width, borderWidth), borderColor);
				// Left border
				spriteBatch.Draw(_texture, new Rectangle(rectangle.X, rectangle.Y + borderWidth, borderWidth, rectangle.Height - borderWidth * 2), borderColor);
				// Right border
				spriteBatch.Draw(_texture, new Rectangle(rectangle.X + rectangle.Width - borderWidth, rectangle.Y + borderWidth, borderWidth, rectangle.Height - borderWidth * 2), borderColor);
			}
		}

		/// <summary>
		/// Draw a rectangle with borders
		/// </summary>
		public static void DrawRectangle(this SpriteBatch spriteBatch, float x, float y, float w, float h, int borderWidth, Color fillColor, Color borderColor)
		{
			// Create opaque texture once
			if (_texture == null)
			{
				_texture = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
				_texture.SetData(new Color[1] { Color.White });
			}

			// Now let's draw our rectangle         
			if (fillColor.A > 0)
			{
				float fx = x + borderWidth;
				float fy = y + borderWidth;
				float fw = w - borderWidth * 2;
				float fh = h - borderWidth * 2;
				// A null source takes the whole 1x1 texture and the scale vector stretches it to
				// fw by fh, so fractional positions and sizes survive, unlike in the Rectangle
				// overload.
				spriteBatch.Draw(_texture, new Vector2(fx, fy), null, fillColor, 0f, Vector2.Zero, new Vector2(fw, fh), SpriteEffects.None, 0f);
			}

			if (borderWidth > 0 && borderColor.A > 0)
			{
				// Top border
				spriteBatch.Draw(_texture, new Vector2(x, y), null, borderColor, 0f, Vector2.Zero, new Vector2(w, borderWidth), SpriteEffects.None, 0f);
				// Bottom border
				spriteBatch.Draw(_texture, new Vector2(x, y + h - borderWidth), null, borderColor, 0f, Vector2.Zero, new Vector2(w, borderWidth), SpriteEffects.None, 0f);
				// Left border
				spriteBatch.Draw(_texture, new Vector2(x, y + borderWidth), null, borderColor, 0f, Vector2.Zero, new Vector2(borderWidth, h - borderWidth * 2), SpriteEffects.None, 0f);
				// Right border
				spriteBatch.Draw(_texture, new Vector2(x + w - borderWidth, y + borderWidth), null, borderColor, 0f, Vector2.Zero, new Vector2(borderWidth, h - borderWidth * 2), SpriteEffects.None, 0f);
			}
		}

		/// <summary>
		/// Draws texture
		/// </summary>
		public static void Draw(this SpriteBatch pSpritebatch, Texture2D pTexture, Vector2 pPosition)
		{
			// Color.White as the tint leaves the texture's own colors unchanged; the overloads
			// below do the same on the matching SpriteBatch.Draw.
			pSpritebatch.Draw(pTexture, pPosition, Color.White);
		}

		/// <summary>
		/// Draws texture
		/// </summary>
		public static void Draw(this SpriteBatch pSpritebatch, Texture2D pTexture, Rectangle pDestinationRectangle)
		{
			pSpritebatch.Draw(pTexture, pDestinationRectangle, Color.White);
		}

		/// <summary>
		/// Draws texture
		/// </summary>
		public static void Draw(this SpriteBatch pSpritebatch, Texture2D pTexture, Vector2 pPosition, Rectangle pSourceRectangle)
		{
			pSpritebatch.Draw(pTexture, pPosition, pSourceRectangle, Color.White);
		}

		public static void Draw(this SpriteBatch pSpritebatch, Texture2D pTexture, Rectangle pDestinationRectangle, Rectangle pSourceRectangle)
		{
			pSpritebatch.Draw(pTexture, pDestinationRectangle, pSourceRectangle, Color.White);
		}

		/// <summary>
		/// Draws texture
		/// </summary>
		public static void Draw(this SpriteBatch pSpritebatch, Texture2D pTexture, Vector2 pPosition, Rectangle pSourceRectangle, Vector2 pOrigin)
		{
			// Rotation 0, scale 1, no flip and depth 0; pOrigin is the point of the source region
			// that is placed at pPosition.
			pSpritebatch.Draw(pTexture, pPosition, pSourceRectangle, Color.White, 0.0f, pOrigin, 1, SpriteEffects.None, 0);
		}

		/// <summary>
		/// Draws texture
		/// </summary>
		public static void Draw(this SpriteBatch pSpritebatch, Texture2D pTexture, Vector2 pPosition, Rectangle pSourceRectangle, Color pColor, Vector2 pOrigin)
		{
			pSpritebatch.Draw(pTexture, pPosition, pSourceRectangle, pColor, 0.0f, pOrigin, 1, SpriteEffects.None, 0);
		}

		public static void DrawBorderedText(this SpriteBatch pSpritebatch, SpriteFont pFont, string pText, Vector2 pDestination, Color pTextColor, Color pBorderColor, int pBorderWidth)
		{
			// Fills in defaults of no rotation, zero origin, unit scale, no flip and depth 0.
			DrawBorderedText(pSpritebatch, pFont, pText, pDestination, pTextColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0, pBorderColor, pBorderWidth);
		}

		public static void DrawBorderedText(this SpriteBatch pSpritebatch, SpriteFont pFont, string pText, Vector2 pDestination, Color pTextColor, float pRotation, Vector2 pOrigin, float pScale, SpriteEffects pSpriteEffects, float pDepth, Color pBorderColor, int pBorderWidth)
		{
			//Loop DrawString over a short distance. BorderColor is the color you want the border to be.
			for (int dx = -pBorderWidth; dx <= pBorderWidth; dx++)
			{
				for (int dy = -pBorderWidth; dy <= pBorderWidth; dy++)
				{
					pSpritebatch.DrawString(pFont, pText, pDestination + new Vector2(dx, dy), pBorderColor,
						pRotation, pOrigin, pScale, pSpriteEffects, pDepth);
				}
			}

			//Re-Draw the string with the correct color over the top of the borders you have just drawn.
			pSpritebatch.DrawString(pFont, pText, pDestination, pTextColor,
				pRotation, pOrigin, pScale, pSpriteEffects, pDepth);
		}
		#endregion
	}
}
