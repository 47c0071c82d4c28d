using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Simian.Core;

namespace Brimstone.Gameplay
{
	/// <summary>
	/// Implementation of the IFieldOfViewGrid interface.
	/// </summary>
	public class FieldOfViewGrid : IFieldOfViewGrid
	{
		/// <summary>
		/// FOV data.
		/// </summary>
		public byte[] _fovData = null;

		/// <summary>
		/// Tile data.
		/// </summary>
		public byte[] _tileData = null;

		/// <summary>
		/// Render target for this FOV.
		/// </summary>
		RenderTarget2D _renderTarget = null;

		/// <summary>
		/// Batch class for sprites.
		/// </summary>
		SpriteBatch _spriteBatch = null;

		/// <summary>
		/// Stores the last renders off position to keep constant.
		/// </summary>
		Vector2 _lastRenderedOffset;

		/// <summary>
		/// Stores the size of tile to use for this FOV.
		/// </summary>
		int _fovTileSize = 0;

		/// <summary>
		/// Stores the last updated position.
		/// </summary>
		int _lastUpdateX = -10000;

		/// <summary>
		/// Stores the last updated position.
		/// </summary>
		int _lastUpdateY = -10000;

		/// <summary>
		/// Store the FOW grid size to operate on.
		/// </summary>
		Point _tileGridSize = Point.Zero;
		
		/// <summary>
		/// Store the FOW grid size to operate on.
		/// </summary>
		Point _fovGridSize = Point.Zero;

		/// <summary>
		/// World offset to convert world coordinates to buffer coordinates.
		/// </summary>
		Vector2 _worldCoordinatesOffset = Vector2.Zero;

		/// <summary>
		/// Reference to the game object.
		/// </summary>
		BrimstoneGame _game = null;

		/// <summary>
		/// Value given to revealed positions that are no longer in view.
		/// </summary>
		byte _fogOfWarValue = 2;

		/// <summary>
		/// Arrays for FOV.
		/// </summary>
		double[] startAngle = new double[18000];
		/// <summary>
		/// startAngle and endAngle are indexed together by the same counter, so no more than
		/// endAngle's length of shadow entries can be stored in one quadrant pass.
		/// </summary>
		double[] endAngle = new double[9000];

		/// <summary>
		/// Construct a field of view grid.
		/// </summary>
		/// <param name="width">Width of grid.</param>
		/// <param name="height">Height of grid.</param>
		/// <param name="tileSize">Size of the tiles to construct.</param>
		/// <param name="worldOffset">The offset to use when computing view updates.</param>
		public FieldOfViewGrid( int width, int height, int tileSize, Vector2 worldOffset )
		{
			_game = BrimstoneGame.SingletonReference;
			_tileGridSize = new Point( width, height );
			// The view grid has twice the resolution of the tile grid on each axis; a view cell
			// (x, y) reads its tile at (x / 2, y / 2).
			_fovGridSize = new Point( width * 2, height * 2 );
			_tileData = new byte[_tileGridSize.X * _tileGridSize.Y];
			_fovData = new byte[_fovGridSize.X * _fovGridSize.Y];
			_worldCoordinatesOffset = worldOffset;
			_fovTileSize = tileSize;

			//Make everything blocked
			for ( int i = 0; i < ( _tileGridSize.X * _tileGridSize.Y ); i++ ) { _tileData[i] = (byte)FieldOfViewTileType.BlockViewing; }

			//Sprite batch for drawing
			_spriteBatch = new SpriteBatch( _game.Renderer.GraphicsDevice );

			//Render target with rendering area larger than screen
			_renderTarget = new RenderTarget2D(
				_game.Renderer.GraphicsDevice,
				(int)( _game.Renderer.ScreenDimensions.X * 1.50 ),
				(int)( _game.Renderer.ScreenDimensions.Y * 1.50 )
			);
		}

		/// <summary>
		/// Set an area to be a certain type of field of view tile.
		/// </summary>
		/// <param name="area">The area to set.</param>
		/// <param name="tileType">The tile type to use.</param>
		public void SetAreaToTileType( Rectangle area, FieldOfViewTileType tileType )
		{
			// The area is clipped to the tile grid, so parts outside it are ignored and an area
			// fully outside changes nothing.
			Rectangle gridArea = new Rectangle( 0, 0, _tileGridSize.X, _tileGridSize.Y );
			Rectangle drawBounds = Rectangle.Intersect( area, gridArea );

			for ( int x = drawBounds.Left; x < drawBounds.Right; x++ )
			{
				for ( int y = drawBounds.Top; y < drawBounds.Bottom; y++ )
				{
					_tileData[x + y * _tileGridSize.X] = (byte)tileType;
				}
			}
		}

		/// <summary>
		/// Called by the area to indicate that the field of view grid should update its tile information.
		/// </summary>
		public void RenderMap()
		{
		}

		/// <summary>
		/// Tell the FOV to prepare the frame data to be rendered.
		/// </summary>
		/// <param name="forceReRender">Force the FOV to re-render even if nothing has changed.</param>
		public void PrepareRender( bool forceReRender )
		{
			//Create a render area that makes sense and is just outside of the screen bounds
			Rectangle renderArea = new Rectangle(
				-(int)_game.Renderer.DefaultRenderOffset.X,
				-(int)_game.Renderer.DefaultRenderOffset.Y,
				(int)_game.Renderer.ScreenDimensions.X,
				(int)_game.Renderer.ScreenDimensions.Y
			);
			
			//Scale
			renderArea.Offset( -(int)_worldCoordinatesOffset.X, -(int)_worldCoordinatesOffset.Y );
			// Integer division turns pixel coordinates into view cells; for example with a tile
			// size of 16 a 1280 wide screen covers 80 cells.
			renderArea.X = renderArea.X / _fovTileSize;
			renderArea.Y = renderArea.Y / _fovTileSize;
			renderArea.Width = renderArea.Width / _fovTileSize;
			renderArea.Height = renderArea.Height / _fovTileSize;

			//Clear the frame data area
			if ( forceReRender || renderArea.X != _lastUpdateX || renderArea.Y != _lastUpdateY )
			{
				//Store the rendered offset
				_lastRenderedOffset = _game.Renderer.DefaultRenderOffset;
				
				//Set the render target
				_game.Renderer.GraphicsDevice.SetRenderTarget( _renderTarget );
				// The target is cleared to transparent so unlit cells leave the map underneath
				// visible.
				_game.Renderer.Clear( Color.Transparent );

				
				//Blit
				_spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend );

				// Three extra cells on each side cover the screen edges while scrolling; the
				// bounds are clamped to the grid.
				int min_x = Math.Max( renderArea.Left - 3, 0 );
				int min_y = Math.Max( renderArea.Top - 3, 0 );
				int max_x = Math.Min( renderArea.Right + 3, _fovGridSize.X );
				int max_y = Math.Min( renderArea.Bottom + 3, _fovGridSize.Y );

				for ( int y = min_y; y < max_y; y++ )
				{
					// 100 is outside the stored values, so the first cell of each row always
					// starts a new run.
					int lastValue = 100;
					int chunkStart = min_x;

					for ( int x = min_x; x < max_x; x++ )
					{
						//Get the current value
						int currentValue = GetFieldOfViewData( new Point( x, y ) );

						//If this differs from the preceding one,
						if ( ( currentValue != lastValue ) || ( x == ( max_x - 1 ) ) )
						{
							//Obtain a segment the covers the tiles.
							Rectangle drawTarget = new Rectangle(
								( chunkStart * _fovTileSize ) - 1, ( y * _fovTileSize ) - 1, ( x - chunkStart ) * _fovTileSize, _fovTileSize
							);
							// The target is 1.5 times the screen and Render draws it centred, so a
							// quarter-screen shift lines the drawn area up with the screen.
							drawTarget.Offset( (int)( _game.Renderer.DefaultRenderOffset.X + _worldCoordinatesOffset.X ), (int)( _game.Renderer.DefaultRenderOffset.Y + _worldCoordinatesOffset.Y ) );
							Vector2 center = ( _game.Renderer.ScreenDimensions / 4 );
							drawTarget.Offset( (int)center.X, (int)center.Y );

							//Draw the preceding chunk as a completely transparent or semi transparent FOW region,
							//depending on its last value value
							if ( ( lastValue == 0 ) )
							{
								//We just need a transparent color for rendering over the tiles
								_spriteBatch.DrawRectangle( drawTarget, 0, Color.Black, Color.Transparent );
							}
							else if ( lastValue >= _fogOfWarValue )
							{
								//We just need a semi-transparent color for rendering over the tiles
								_spriteBatch.DrawRectangle( drawTarget, 0, new Color( 0, 0, 0, 120 ), Color.Transparent );
							}

							//Start our next segment after the current tile being observed
							chunkStart = x;
							// Value 1, fully visible, gets no rectangle, so the map shows through;
							// 0 draws the black border-only rectangle and 2 a semi-transparent
							// one.
							lastValue = currentValue;
						}
					}
				}

				_spriteBatch.End();

				//Store the update location (it shouldn't change as entities move - so we still want an update when it DOES change)
				_lastUpdateX = renderArea.X;
				_lastUpdateY = renderArea.Y;
			}
		}
		
		/// <summary>
		/// Render a frame of data for the FOV.
		/// </summary>
		public void Render()
		{
			//Render the texture to the screen
			_game.Renderer.RenderTextureAlphaBlend( _renderTarget, _game.Renderer.ScreenDimensions / 2 + ( _game.Renderer.DefaultRenderOffset - _lastRenderedOffset ), null, Color.White, 0, new Vector2( _renderTarget.Width / 2, _renderTarget.Height / 2 ), Vector2.One, SpriteEffects.None, Vector2.Zero );
		}

		/// <summary>
		/// Update the state of the FOW grid.
		/// </summary>
		/// <param name="observerLocation">The location that will act as the observer.</param>
		public void Update( Vector2 observerLocation )
		{
			//Get the local for the observer
			Point observerPosition = new Point( (int)( ( observerLocation.X - _worldCoordinatesOffset.X ) / _fovTileSize ), (int)( ( observerLocation.Y - _worldCoordinatesOffset.Y ) / _fovTileSize ) );

			//Validate
			if ( ( observerPosition.X >= _fovGridSize.X ) || ( observerPosition.Y >= _fovGridSize.Y ) || ( observerPosition.X < 0 ) || ( observerPosition.Y < 0 ) ) { return; }

			//Create a frame capture area that makes sense
			Rectangle renderArea = new Rectangle( -(int)_game.Renderer.DefaultRenderOffset.X, -(int)_game.Renderer.DefaultRenderOffset.Y, (int)_game.Renderer.ScreenDimensions.X, (int)_game.Renderer.ScreenDimensions.Y );

			//Scale
			renderArea.Offset( -(int)_worldCoordinatesOffset.X, -(int)_worldCoordinatesOffset.Y );
			renderArea.X = renderArea.X / _fovTileSize;
			renderArea.Y = renderArea.Y / _fovTileSize;
			renderArea.Width = renderArea.Width / _fovTileSize;
			renderArea.Height = renderArea.Height / _fovTileSize;
			
			//Fade 
			int min_x = Math.Max( renderArea.Left - 3, 0 );
			int min_y = Math.Max( renderArea.Top - 3, 0 );
			int max_x = Math.Min( renderArea.Right + 3, _fovGridSize.X );
			int max_y = Math.Min( renderArea.Bottom + 3, _fovGridSize.Y );

			for ( int y = min_y; y < max_y; y++ )
			{
				for ( int x = min_x; x < max_x; x++ )
				{
					//If there is already field of view here, fade it out
					if ( GetFieldOfViewData( new Point( x, y ) ) > 0 )
					{
						SetFieldOfViewData( new Point( x, y ), _fogOfWarValue );
					}
				}
			}

			//Set observer position already to field of view
			SetFieldOfViewData( observerPosition, 1 );

			//Compute the 4 quadrants as shadowcast problems
			ComputeQuadrantRecursiveShadowcasting( observerPosition, 1, 1 );     // South-East
			ComputeQuadrantRecursiveShadowcasting( observerPosition, 1, -1 );     // North-East
			ComputeQuadrantRecursiveShadowcasting( observerPosition, -1, 1 );     // South-West
			ComputeQuadrantRecursiveShadowcasting( observerPosition, -1, -1 );    // North-West
		}

		/// <summary>
		/// Return true if the FOV covers a given world position.
		/// </summary>
		/// <param name="position">World position.</param>
		/// <returns>True if it is covered by the FOW.</returns>
		public bool FieldOfViewCoversPosition( Vector2 position )
		{
			//Convert
			Point gridPosition = new Point( (int)( ( position.X - _worldCoordinatesOffset.X ) / _fovTileSize ), (int)( ( position.Y - _worldCoordinatesOffset.Y ) / _fovTileSize ) );
			int index = gridPosition.X + gridPosition.Y * _fovGridSize.X;

			//Get data
			if ( index < 0 || index >= _fovData.Length ) { return true; }
			// Unknown (0) and fogged (2) both count as covered; positions off the grid are treated
			// as covered.
			return (_fovData[index] >= _fogOfWarValue) || (_fovData[index] <= 0);
		}

		/// <summary>
		/// Return true if the FOV has temporarily or permenantly covered a given world position.
		/// </summary>
		/// <param name="position">World position.</param>
		/// <returns>True if it is covered by a field of view pixel.</returns>
		public bool PositionHasBeenRevealed( Vector2 position )
		{
			//Convert
			Point gridPosition = new Point( (int)( ( position.X - _worldCoordinatesOffset.X ) / _fovTileSize ), (int)( ( position.Y - _worldCoordinatesOffset.Y ) / _fovTileSize ) );
			int index = gridPosition.X + gridPosition.Y * _fovGridSize.X;

			//Get data
			if ( index < 0 || index >= _fovData.Length ) { return false; }
			// Positions off the grid count as never revealed.
			return _fovData[index] > 0;
		}
		
		/// <summary>
		/// Do a ray casting problem for a given quadrant.
		/// </summary>
		/// <param name="origin">Location (ray origin to perform problem for).</param>
		/// <param name="dx">X direction (-1 or 1).</param>
		/// <param name="dy">Y direction (-1 or 1).</param>
		void ComputeQuadrantRecursiveShadowcasting( Point origin, int dx, int dy )
		{
			// Sight reaches at most 40 view cells from the observer.
			int maximumRayLength = 40;
			
			//Clear slope arrays
			Array.Clear( startAngle, 0, startAngle.Length );
			Array.Clear( endAngle, 0, endAngle.Length );

			//Slope list information
			int currentRayLength = 1;
			bool fullShadow = false;
			int totalSlopes = 0;
			double maximumVisibleSlope = 0.0;
			int nextSlopeIndex = 0;

			//Nothing to compute if the first row lies outside of the grid
			if ( ( ( origin.Y + dy ) < 0 ) || ( ( origin.Y + dy ) >= _fovGridSize.Y ) ) { fullShadow = true; }
			
			while ( !fullShadow )
			{
				//The slope and adjacent are the same for each column in the triangle
				double rayInc = 1.0 / ( currentRayLength + 1.0 );
				double rayHalf = rayInc * 0.5;

				//Determine the first visible square on the current ray
				int rayStart = (int)( maximumVisibleSlope / rayInc );

				//Find the bounds for this loop
				int minX = Math.Max( 0, origin.X - currentRayLength );
				int maxX = Math.Min( _fovGridSize.X - 1, origin.X + currentRayLength );

				//Simulate the lighted squares on the current ray, stop when we reach the bounds
				fullShadow = true;
				for ( int j = origin.X + ( rayStart * dx ); ( j >= minX ) && ( j <= maxX ); j += dx )
				{
					//We'll assume this location is visited
					bool visit = true;

					//Get ray location and slopes
					double startSlope = ( rayStart * rayInc );
					double hitSlope = startSlope + rayHalf;
					double endSlope = startSlope + rayInc;

					//If we're checking into a possible shadow without checking our field of view
					if ( ( totalSlopes > 0 ) && ( _fovData[j + ( origin.Y + ( currentRayLength * dy ) ) * _fovGridSize.X] != 1 ) )
					{

						//Check for a shadow on the bitset
						for ( int i = 0; ( visit && ( i < totalSlopes ) ); i++ )
						{
							//Shadows must be longer than 3x3 tiles to be counted. Otherwise, doors and thin walls will carve massive shadows.
							if ( _tileData[j / 2 + ( ( origin.Y + ( currentRayLength * dy ) ) / 2 ) * _tileGridSize.X] == (byte)FieldOfViewTileType.Free )
							{
								// Clear cells are hidden only if their middle falls inside a
								// shadow; blocking cells need their whole span inside one.
								if ( ( hitSlope > startAngle[i] ) && ( hitSlope < endAngle[i] ) ) { visit = false; }
							}
							else
							{
								if ( ( startSlope >= startAngle[i] ) && ( endSlope <= endAngle[i] ) ) { visit = false; }
							}

							//Determine if we are visiting this location (visiting = FOW visibility) and edge detection
							if ( visit && CheckVisibility( j, ( origin.Y + ( currentRayLength * dy ) ) - dy )
								&& ( ( j - dx ) >= 0 ) && ( ( j - dx ) < ( _fovGridSize.X ) )
								&& CheckVisibility( j - dx, ( origin.Y + ( currentRayLength * dy ) ) - dy ) ) visit = false;
						}
					}						

					//Only visit locations that need to be visited, and maintain full shadow flag
					if ( visit )
					{
						//Visit the square (set FOW to visibile)
						_fovData[j + ( origin.Y + ( currentRayLength * dy ) ) * _fovGridSize.X] = 1;

						//Break the shadow, light up ray
						fullShadow = false;

						//Is this a shadow-casting square?
						if ( _tileData[j / 2 + ( ( origin.Y + ( currentRayLength * dy ) ) / 2 ) * _tileGridSize.X] != (byte)FieldOfViewTileType.Free )
						{
							//Store maximum visible slope value
							if ( maximumVisibleSlope >= startSlope ) { maximumVisibleSlope = endSlope; }
							else
							{
								startAngle[nextSlopeIndex] = startSlope;
								endAngle[nextSlopeIndex++] = endSlope;
							}
						}
					}

					//Increment length along ray
					rayStart++;
				}
				
				//Terminate if passed ray length
				if ( currentRayLength == maximumRayLength ) { fullShadow = true; }

				//Move onto next ray
				currentRayLength++;
				// New shadows only take effect on the next ray.
				totalSlopes = nextSlopeIndex;

				//Stop when the next row lies outside of the grid
				if ( ( ( origin.Y + ( currentRayLength * dy ) ) < 0 ) || ( ( origin.Y + ( currentRayLength * dy ) ) >= _fovGridSize.Y ) ) { fullShadow = true; }
				// Once the blocked slope reaches 1 the whole quadrant is dark, so the sweep stops.
				if ( maximumVisibleSlope == 1 ) { fullShadow = true; }
			}

			//Do the same thing for the X direction
			currentRayLength = 1;
			fullShadow = false;
			totalSlopes = 0;
			maximumVisibleSlope = 0.0;
			nextSlopeIndex = 0;

			//Nothing to compute if the first column lies outside of the grid
			if ( ( ( origin.X + dx ) < 0 ) || ( ( origin.X + dx ) >= _fovGridSize.X ) ) { fullShadow = true; }
			
			while ( !fullShadow )
			{
				double rayInc = 1.0 / ( currentRayLength + 1.0 );
				double rayHalf = rayInc * 0.5;
				int rayStart = (int)( maximumVisibleSlope / rayInc );

				int minY = Math.Max( 0, origin.Y - currentRayLength );
				int maxY = Math.Min( _fovGridSize.Y - 1, origin.Y + currentRayLength );

				fullShadow = true;
				for ( int j = origin.Y + ( rayStart * dy ); ( j >= minY ) && ( j <= maxY ); j += dy )
				{
					bool visit = true;
					double startSlope = ( rayStart * rayInc );
					double hitSlope = startSlope + rayHalf;
					double endSlope = startSlope + rayInc;

					if ( ( totalSlopes > 0 ) && ( _fovData[( origin.X + ( currentRayLength * dx ) ) + j * _fovGridSize.X] != 1 ) )
					{
						for ( int i = 0; ( visit && ( i < totalSlopes ) ); i++ )
						{
							//Shadows must be longer than 3x3 tiles to be counted. Otherwise, doors and thin walls will carve massive shadows.
							if ( _tileData[( origin.X + ( currentRayLength * dx ) ) / 2 + ( j / 2 ) * _tileGridSize.X] == (byte)FieldOfViewTileType.Free )
							{
								if ( ( hitSlope > startAngle[i] ) && ( hitSlope < endAngle[i] ) ) { visit = false; }
							}
							else
							{
								if ( ( startSlope >= startAngle[i] ) && ( endSlope <= endAngle[i] ) ) { visit = false; }
							}

							//Determine if we are visiting this location (visiting = FOW visibility) and edge detection
							if ( visit && CheckVisibility( ( origin.X + ( currentRayLength * dx ) ) - dx, j )
								&& ( ( j - dy ) >= 0 ) && ( ( j - dy ) < ( _fovGridSize.Y ) )
								&& CheckVisibility( ( origin.X + ( currentRayLength * dx ) ) - dx, ( j - dy ) ) ) visit = false;
						}
					}

					//Visit the square (set FOW to visibile)
					if ( visit )
					{
						//Visit the square (set FOW to visibile)
						_fovData[( origin.X + ( currentRayLength * dx ) ) + j * _fovGridSize.X] = 1;
						
						//Break the shadow, light up ray
						fullShadow = false;
						
						//Is this a shadow-casting square?
						if ( _tileData[( origin.X + ( currentRayLength * dx ) ) / 2 + ( j / 2 ) * _tileGridSize.X] != (byte)FieldOfViewTileType.Free )
						{
							//Store maximum visible slope value
							if ( maximumVisibleSlope >= startSlope ) { maximumVisibleSlope = endSlope; }
							else
							{
								startAngle[nextSlopeIndex] = startSlope;
								endAngle[nextSlopeIndex++] = endSlope;
							}
						}
					}
					
					rayStart++;
				}
				
				//Terminate if passed ray length
				if ( currentRayLength == maximumRayLength ) { fullShadow = true; }
				
				//Move onto next ray
				currentRayLength++;
				totalSlopes = nextSlopeIndex;

				//Stop when the next column lies outside of the grid
				if ( ( ( origin.X + ( currentRayLength * dx ) ) < 0 ) || ( ( origin.X + ( currentRayLength * dx ) ) >= _fovGridSize.X ) ) { fullShadow = true; }
				if ( maximumVisibleSlope == 1 ) { fullShadow = true; }
			}
		}

		/// <summary>
		/// Return true if a FOV tile is not visible or is blocking.
		/// </summary>
		/// <param name="x">Position x to check.</param>
		/// <param name="y">Position y to check.</param>
		/// <returns>True if not visible or blocking.</returns>
		bool CheckVisibility( int x, int y )
		{
			// The caller must keep x and y inside the view grid, since no bounds are checked here.
			return ( ( _fovData[x + y * _fovGridSize.X] != 1 ) || ( _tileData[x / 2 + ( y / 2 ) * _tileGridSize.X] != (byte)FieldOfViewTileType.Free ) );
		}

		/// <summary>
		/// Get FOW data for a position.
		/// </summary>
		/// <param name="fovGridPosition">The world's grid's position to check.</param>
		/// <returns>The FOW value at the position.</returns>
		byte GetFieldOfViewData( Point fovGridPosition )
		{
			return _fovData[fovGridPosition.X + fovGridPosition.Y * _fovGridSize.X];
		}

		/// <summary>
		/// Set FOW data for a position.
		/// </summary>
		/// <param name="fovGridPosition">The world's grid's position to check.</param>
		/// <param name="value">The value to set it to.</param>
		void SetFieldOfViewData( Point fovGridPosition, byte value )
		{
			_fovData[fovGridPosition.X + fovGridPosition.Y * _fovGridSize.X] = value;
		}
	}
}
