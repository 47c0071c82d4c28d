/*
 * The title screen panel offering Play, Credits and Quit. Play opens character selection only for
 * a signed-in player, and Quit asks before exiting the game. B sets a new Start state, and in that
 * frame the menu gets no input. Each render sets the background video to the title setting before
 * drawing. In trial mode the panel shows the same pulsing purchase message as the pause menu,
 * placed 260 above screen centre, with Y opening the marketplace.
 */
using System;
using System.Collections.Generic;
using Simian.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Brimstone.GameStates;
using Microsoft.Xna.Framework.GamerServices;
using System.Linq;

namespace Brimstone.Hud 
{
    public class MenuHudTitleMenu : HudPanelBase
    {
        private BrimstoneGame _game;
        private BrimstoneMenu<string> _menu;
        private Texture2D _hudTexture;

        private string[] _trialMessageOutput;
        private Vector2[] _trialMessagePositions;
        private Vector2 _trialMessageButtonHintPosition = new Vector2(-1000, -1000);
        private float _trialMsgAlpha;

        public MenuHudTitleMenu(IHud parent) : base(parent, new Rectangle(530, 450, 220, 156))
        {
            _game = BrimstoneGame.SingletonReference;
            _menu = new BrimstoneMenu<string>(new List<string> { "Play", "Credits", "Quit" });
            _menu.ActivePlayerIndex = _game.ActivePlayer;
            _menu.ActivePlayerIndexInputOnly = true;

            _menu.ItemSelected += new BasicMenu<string>.ItemSelectionHandler(_menu_ItemSelected);

            _hudTexture = _game.Content.Load<Texture2D>("hudset");
            this.ShowHeadPiece = true;
        }

        private void _menu_ItemSelected(PlayerIndex player, int itemSelected)
        {
            // The switch uses the menu's SelectedItemIndex rather than the itemSelected argument.
            switch (_menu.SelectedItemIndex)
            {
                case 0:
                    // A player who is not signed in gets no response from Play.
                    if (player.GetIsSignedIn())
                    {
                        this.Parent.ShowPanel(new MenuHudCharacterSelection(this.Parent));
                    }

                    break;
                case 1:
                    this.Parent.ShowPanel(new MenuHudCredits(this.Parent));

                    break;
                case 2:
                    // The lambda runs only if the player confirms.
                    this.Parent.ShowMessage("Are you sure you want to quit Brimstone\nand return to the Dashboard?", () =>
                    {
                        _game.Exit();
                    }, null, MessageType.YesNo);

                    break;
            }
        }

        public override bool HandleInput(GameTime time)
        {
            // When B is pressed the menu skips its input for the frame, but the trial Y check
            // below still runs.
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                _game.StateManager.SetState(new Start(false));
			}
            else
            {
				this._menu.HandleInput(time);
            }

            if (!Guide.IsVisible && Guide.IsTrialMode && GamePadHelper.Pressed(_game.ActivePlayer, Buttons.Y))
            {
                if (_game.ActivePlayer.GetHasPurchasePrivileges())
                {
                    Guide.ShowMarketplace(_game.ActivePlayer);
                }
                else
                {
                    this.Parent.ShowMessage("You are either not signed into Xbox LIVE or do not\nhave the privileges required to purchase content.", null, null, MessageType.Ok);
                }
            }

            // This panel always returns false, even after B changes the state.
            return false;
        }

        public override void Render(GameTime time)
        {
            // Set on every render, so the title video stays selected while this panel is drawn.
            _game.VideoSetting = BackgroundVideoSetting.Title;

            base.Render(time);

            _menu.Render(time, new Rectangle(PanelArea.X + 3, (int)InternalTopLeft.Y, PanelArea.Width - 7, PanelArea.Height), Alignment.Center, this.Parent.ActivePanel == this);

            if (Guide.IsTrialMode)
            {
                if (_trialMessageOutput == null)
                {
                    _trialMessageOutput = "This is the Brimstone trial.\nPress    -   to unlock the full game now!".Split('\n');
                    _trialMessagePositions = new Vector2[_trialMessageOutput.Length];

                    // The message starts 260 above screen centre, with each line centred and
                    // stacked by font height.
                    Vector2 start = new Vector2(_game.Renderer.CentreScreen.X, _game.Renderer.CentreScreen.Y - 260);

                    for(int x=0; x<_trialMessageOutput.Length; x++)
                    {
                        Vector2 size = _game.Renderer.DefaultFont.MeasureString(_trialMessageOutput[x]);
                        _trialMessagePositions[x] = new Vector2(start.X - size.X / 2f, start.Y + size.Y * x);

                        if (_trialMessageOutput[x].Contains('-'))
                        {
                            // The width of the text before '-' places the icon, and the halved
                            // height centres it on the line. The '-' becomes a space so only the
                            // icon shows there.
                            _trialMessageButtonHintPosition = _game.Renderer.DefaultFont.MeasureString(_trialMessageOutput[x].Split('-')[0]);

                            _trialMessageOutput[x] = _trialMessageOutput[x].Split('-')[0] + " " + _trialMessageOutput[x].Split('-')[1];
                            _trialMessageButtonHintPosition.Y /= 2;
                            _trialMessageButtonHintPosition += _trialMessagePositions[x];
                        }
                    }
                }

                // The alpha pulses between 0.2 and 1.8 about every 1.26 seconds, and values over 1
                // are clamped when drawn.
                _trialMsgAlpha = 1f - 0.8f * (float)Math.Sin(time.TotalGameTime.TotalSeconds * 5);
                Color drawColour = new Color(_trialMsgAlpha, _trialMsgAlpha, _trialMsgAlpha, _trialMsgAlpha);

                for (int x = 0; x < _trialMessageOutput.Length; x++)
                {
                    _game.Renderer.RenderText(_trialMessageOutput[x], _trialMessagePositions[x], drawColour, Vector2.Zero);
                }

                // Origin (32, 32) centres the 64 by 64 button icon on the hint position computed
                // above.
                _game.Renderer.RenderTextureAlphaBlend(_hudTexture, _trialMessageButtonHintPosition, new Rectangle(192, 0, 64, 64), drawColour, 0f, new Vector2(32f, 32f), 
                        BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
            }
        }
    }
}
