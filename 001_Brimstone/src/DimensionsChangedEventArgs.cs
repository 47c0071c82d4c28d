using Microsoft.Xna.Framework;
using System;

namespace Brimstone
{
	/// <summary>
	/// Event args for an entity dimensions changed event.
	/// </summary>
	public class DimensionsChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The position before the change.
		/// </summary>
		public Vector2 OldPosition { get; private set; }

		/// <summary>
		/// The position after the change.
		/// </summary>
		public Vector2 NewPosition { get; private set; }

		/// <summary>
		/// The relative bounds before the change.
		/// </summary>
		public Rectangle OldRelativeBounds { get; private set; }

		/// <summary>
		/// The relative bounds after the change.
		/// </summary>
		public Rectangle NewRelativeBounds { get; private set; }

		/// <summary>
		/// Construct a new Dimensions Changed Event.
		/// </summary>
		/// <param name="oldPosition">The Old Position.</param>
		/// <param name="newPosition">The New Position.</param>
		/// <param name="oldRelativeBounds">The Old Relative Bounds.</param>
		/// <param name="newRelativeBounds">The New Relative Bounds.</param>
		public DimensionsChangedEventArgs( Vector2 oldPosition, Vector2 newPosition, Rectangle oldRelativeBounds, Rectangle newRelativeBounds )
		{
			OldPosition = oldPosition;
			NewPosition = newPosition;
			OldRelativeBounds = oldRelativeBounds;
			NewRelativeBounds = newRelativeBounds;
		}
	}
}
