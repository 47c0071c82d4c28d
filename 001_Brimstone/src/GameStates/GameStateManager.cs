/*
 * Keeps one active game state and forwards each Update and Render call to it once set; setting a
 * new state disposes the old one.
 */
using Microsoft.Xna.Framework;


namespace Brimstone.GameStates
{
	public class GameStateManager : IGameStateManager
	{
		private IGameState _currentState;

		public void SetState( IGameState state )
		{
			if( _currentState != null )
			{
				_currentState.Dispose();
			}
			// state must not be null, because Owner is assigned on the next line.
			_currentState = state;
			_currentState.Owner = this;
		}

		public void Update( GameTime time )
		{
			if( _currentState != null )
			{
				_currentState.Update( time );
			}
		}

		public void Render( GameTime time )
		{
			if( _currentState != null )
			{
				_currentState.Render( time );
			}
		}
	}
}
