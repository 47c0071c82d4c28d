/*
 * Geometry helpers for XNA rectangles: normalizing negative sizes, testing for zero area, and
 * collecting where a line segment crosses the rectangle's four edges. The intersection routine
 * fills a caller-supplied list and reuses one static corner array, which each call overwrites.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Simian.Core
{
	public static class RectangleExtension
	{
		#region Fields
		
		private static Vector2[] _rect = new Vector2[4];

		#endregion

		#region Methods

		/// <summary>
		/// A negative size flips the rectangle around its origin edge: X=10, Width=-4 becomes X=6,
		/// Width=4.
		/// </summary>
		public static Rectangle Polite(this Rectangle rectangle) 
		{
			Rectangle result = rectangle;

			if (result.Width < 0)
			{
				result.X += result.Width;
				result.Width = -result.Width;
			}
			if (result.Height < 0)
			{
				result.Y += result.Height;
				result.Height = -result.Height;
			}
			return result;
		}

		public static bool IsFlat(this Rectangle rectangle)
		{
			return rectangle.Width == 0 || rectangle.Height == 0;
		}

		public static void GetLineSegmentIntersectPoints(this Rectangle rectangle, Vector2 lineStart, Vector2 lineEnd, ref List<Vector2> result)
		{
			result.Clear();

			_rect[0] = new Vector2();
			_rect[0].X = rectangle.Left;
			_rect[0].Y = rectangle.Top;

			_rect[1] = new Vector2();
			_rect[1].X = rectangle.Right;
			_rect[1].Y = rectangle.Top;

			_rect[2] = new Vector2();
			_rect[2].X = rectangle.Right;
			_rect[2].Y = rectangle.Bottom;

			_rect[3] = new Vector2();
			_rect[3].X = rectangle.Left;
			_rect[3].Y = rectangle.Bottom;

			for (int i = 0; i < 4; i++)
			{
				Vector2 rA = _rect[i];
				// Corners go top-left, top-right, bottom-right, bottom-left, so the edges are top,
				// right, bottom, left; a segment through a corner is reported once for each
				// adjacent edge.
				Vector2 rB = i < 3 ? _rect[i + 1] : _rect[0];

				float lineRatio = (rB.X - rA.X) * (lineStart.Y - rA.Y) - (rB.Y - rA.Y) * (lineStart.X - rA.X);
				float edgeRatio = (lineEnd.X - lineStart.X) * (lineStart.Y - rA.Y) - (lineEnd.Y - lineStart.Y) * (lineStart.X - rA.X);
				float denominator = (rB.Y - rA.Y) * (lineEnd.X - lineStart.X) - (rB.X - rA.X) * (lineEnd.Y - lineStart.Y);

				if (Math.Abs(denominator) <= 0.00001f)
				{
					// Parallel and collinear, so the segment's midpoint is added in place of a
					// single crossing point.
					if (Math.Abs(lineRatio) <= 0.00001f && Math.Abs(edgeRatio) <= 0.00001f)
					{
						Vector2 px = (lineStart + lineEnd) / 2;
						result.Add(px);
					}
				}
				else
				{
					// After division lineRatio is the position along the segment and edgeRatio the
					// position along the edge, and both must lie in 0..1. Segment (-5,5)-(15,5) on
					// (0,0,10,10) gives 0.75 on the right edge, point (10,5).
					lineRatio /= denominator;
					edgeRatio /= denominator;

					if (lineRatio >= 0 && lineRatio <= 1 && edgeRatio >= 0 && edgeRatio <= 1)
					{
						Vector2 px = new Vector2();
						px.X = lineStart.X + lineRatio * (lineEnd.X - lineStart.X);
						px.Y = lineStart.Y + lineRatio * (lineEnd.Y - lineStart.Y);

						result.Add(px);
					}
				}
			}
		}
		#endregion Methods
	}
}
