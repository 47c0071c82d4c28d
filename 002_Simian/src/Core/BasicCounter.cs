using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Simian.Core {
	/// <summary>
	/// A basic counter
	/// </summary>
	public class BasicCounter {
	
		public long Value { get; set; }
		public string Caption { get; set; }

		public BasicCounter(string caption) : this() {
			Caption = caption;
		}

		public BasicCounter() {
		}

		/// <summary>
		/// Render the counter
		/// </summary>
		public void Render(GameTime time, SpriteBatch spriteBatch, SpriteFont font, Vector2 position, Color color) {
			// Render ignores time; the caption and value are drawn as one string.
			// A null Caption draws only the number, since string concatenation treats null as
			// empty.
			spriteBatch.DrawString(font, Caption + Value, position, color);
		}
	}
}
