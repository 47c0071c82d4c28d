/*
 * Transition panel that, on its first input pass, switches the game into the Gameplay state for
 * the given network session, and draws a black screen in the meantime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using Simian.Core;

using Brimstone.Hud;
using Brimstone.Gameplay;
using Brimstone.GameStates;

namespace Brimstone.Hud
{
    public class MenuHudGameplayStartPanel : HudPanelBase
    {
        #region Members

        private BrimstoneGame _game;
        private NetworkSession _session;

        private bool _started;

        #endregion

        #region Constructor

        public MenuHudGameplayStartPanel(IHud parent, NetworkSession session)
            : base(parent, new Rectangle())
        {
            this._game = BrimstoneGame.SingletonReference;
            this._session = session;
        }

        #endregion

        #region Render

        public override bool HandleInput(GameTime time)
        {
            // _started makes the state change happen once even though HandleInput keeps being
            // called; returning true marks the input as handled.
            if (!_started)
            {
                BrimstoneGame.SingletonReference.StateManager.SetState(new GameStates.Gameplay(_session));
                _started = true;
            }

            return true;
        }

        public override void Render(GameTime time)
        {
            // Fills the whole screen with black.
            _game.Renderer.RenderRectangle(_game.Renderer.ScreenBounds, 0, Color.Black, Color.Transparent);
        }
    }

    #endregion
}
