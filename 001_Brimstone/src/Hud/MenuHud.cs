using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Hud
{
    /// <summary>
    /// A HUD used for controlling Brimstone's menu HUD.
    /// </summary>
    public class MenuHud : HudBase
    {
        private IHudPanel _nextPanel;
        private float _fadeAlpha;
        private float _fadeIncrement = 5.5f;
        /// <summary>
        /// Creates a new Menu HUD.
        /// </summary>
        public MenuHud()
        {
        }

        #region Main Methods

        /// <summary>
        /// Changes the currently active panel to another HUD panel.
        /// </summary>
        /// <param name="panel">The new HUD panel.</param>
        /// <param name="skipTransition">Whether or not to skip the fade transition.</param>
        public override void ShowPanel(IHudPanel panel, bool skipTransition)
        {
            // Skipping the transition clears the active panel, so the new panel is swapped in at
            // once instead of waiting for a fade.
            if (skipTransition)
            {
                ActivePanel = null;
            }

            _nextPanel = null;

            // With a panel already showing, the swap is deferred: Render fades to black, switches
            // panels at full black, then fades back in.
            if (ActivePanel != null)
            {
                _nextPanel = panel;
            }
            else
            {
                ActivePanel = panel;
            }

            BrimstoneGame.SingletonReference.Audio.PlayCue("menuselect");
        }

        /// <summary>
        /// Updates the actions for the Heads-Up Display.
        /// </summary>
        /// <param name="time">The current GameTime.</param>
        public override void Update(GameTime time)
        {
            // Input and panel updates are frozen while a fade is running, so no panel reacts
            // halfway through a switch.
            if (_nextPanel == null)
            {
                base.Update(time);
            }
        }

        /// <summary>
        /// Renders the current Heads-Up Display.
        /// </summary>
        /// <param name="time">The current GameTime.</param>
        public override void Render(GameTime time)
        {
            base.Render(time);

            if (_nextPanel != null)
            {
                // At 5.5 per second a fade takes about 0.18 s each way, about 0.36 s for the full
                // out-and-in.
                _fadeAlpha += _fadeIncrement * (float)time.ElapsedGameTime.TotalSeconds;

                // At full black the increment flips negative and the pending panel becomes active,
                // so the swap is hidden under the overlay.
                if (_fadeAlpha > 1.0f)
                {
                    _fadeIncrement = Math.Abs(_fadeIncrement) * -1;
                    _fadeAlpha = 1;

                    ActivePanel = _nextPanel;
                }

                // Back at zero the increment is made positive again and the pending panel is
                // cleared, which ends the transition and resumes Update.
                if (_fadeAlpha < 0)
                {
                    _fadeIncrement = Math.Abs(_fadeIncrement);
                    _fadeAlpha = 0;

                    _nextPanel = null;
                }

                // The black overlay is drawn after the panel so it covers it; alpha runs from 0 to
                // 1 as a float.
                BrimstoneGame.SingletonReference.Renderer.RenderRectangle(BrimstoneGame.SingletonReference.Renderer.ScreenBounds, 0, new Color(0, 0, 0, _fadeAlpha), Color.Transparent);
            }
        }
        #endregion
    }
}
