using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Brimstone.Gameplay;

namespace Brimstone.GameStates
{
    /// <summary>
    /// In-game state. It owns the GameLogic for one network session, runs it every frame and
    /// returns to the main menu once the game stops running (Save and Quit, or the session
    /// ending).
    /// </summary>
    public class Gameplay : BaseGameState
    {
        private BrimstoneGame _game;
        private GameLogic _gameLogic;

        public Gameplay(NetworkSession session)
        {
            _game = BrimstoneGame.SingletonReference;
            // No background video plays during the game; GameLogic.Render clears the screen.
            _game.VideoSetting = BackgroundVideoSetting.None;

            _gameLogic = new GameLogic(session);
        }

        public override void Update(GameTime time)
        {
            _gameLogic.Update(time);

            if (!_gameLogic.IsRunning)
            {
                // The logic is disposed before the menu is built, because disposing it resets
                // the shared sprite indexes the menu's sprites take.
                _gameLogic.Dispose();
                _gameLogic = null;
                Owner.SetState(new MenuState());
            }
        }

        public override void Render(GameTime time)
        {
            _gameLogic.Render(time);
        }

        public override void Dispose()
        {
            // Leaving for the menu has already disposed the logic; any other state change (such
            // as a sign-out) disposes it here.
            if (_gameLogic != null)
            {
                _gameLogic.Dispose();
            }
        }
    }
}
