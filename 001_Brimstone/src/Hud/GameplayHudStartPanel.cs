/*
 * An in-game pause menu panel offering Resume, Help, Options and Save and Quit to the active
 * player's gamepad. A selection hides all panels, pushes a help or options panel onto the parent
 * HUD, or asks for confirmation before saving and stopping the game logic. Start or B closes the
 * panel. In trial mode the panel also draws a pulsing purchase message with a button icon, and Y
 * opens the marketplace for a player allowed to buy. The message layout is computed on the first
 * trial-mode render and kept in the trial fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Simian.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Brimstone.Gameplay;
using Microsoft.Xna.Framework.GamerServices;
using Brimstone.GameStates;

namespace Brimstone.Hud
{
    public class GameplayHudStartPanel : HudPanelBase
    {
        private BrimstoneGame _game;
        private BrimstoneMenu<string> _menu;
        private Texture2D _hudTexture;

        private string[] _trialMessageOutput;
        private Vector2[] _trialMessagePositions;
        /// <summary>
        /// Starts off screen, so the icon is drawn out of view until a message line containing '-'
        /// sets its place.
        /// </summary>
        private Vector2 _trialMessageButtonHintPosition = new Vector2(-1000, -1000);
        private float _trialMsgAlpha;

        public GameplayHudStartPanel(IHud parent) : base(parent, new Rectangle(530, 270, 220, 185))
        {
            _game = BrimstoneGame.SingletonReference;
            _menu = new BrimstoneMenu<string>(new List<string> { "Resume", "Help", "Options", "Save and Quit" });
            _menu.ActivePlayerIndex = _game.ActivePlayer;
            _menu.ActivePlayerIndexInputOnly = true;
            _menu.ItemSelected += _menu_ItemSelected;

            this.Title = "Menu";
            this.ShowHeadPiece = true;
            _hudTexture = _game.Content.Load<Texture2D>("hudset");
        }

        void _menu_ItemSelected(PlayerIndex player, int itemSelected)
        {
            // The indexes follow the order of the menu list built in the constructor.
            switch (itemSelected)
            {
                case 0:	//Resume
                    this.Parent.HideAllPanels();

                    break;

                case 1:
                    this.Parent.ShowPanel(new GameplayHudHelpPanel(this.Parent));

                    break;

                case 2:
                    this.Parent.ShowPanel(new GameplayHudOptionsPanel(this.Parent));

                    break;

                case 3:
                    // QuitAction is handed to the yes/no message rather than called here.
                    this.Parent.ShowMessage("Are you sure you want to quit?", new Action(this.QuitAction), null, MessageType.YesNo);

                    break;
            }
        }

        private void QuitAction()
        {
            // Character data is saved before the game logic is told to stop.
            _game.SaveCharacterData(false);
            GameLogic.SingletonReference.StopRunning();
        }

        public override bool HandleInput(GameTime time)
        {
            // The menu sees input every frame, before the Start or B check that may close the
            // panel.
            this._menu.HandleInput(time);

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.Start) || GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                this.Parent.HideAllPanels();

                // True is returned only when the panel closed itself.
                return true;
            }
            
            // The Guide.IsVisible check keeps the marketplace from being opened while the Guide is
            // already showing.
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
            

            return false;
        }

        public override void Render(GameTime time)
        {
            base.Render(time);

            this._menu.Render(time, new Rectangle(PanelArea.X + 3, (int)InternalTopLeft.Y, PanelArea.Width - 7, PanelArea.Height), Alignment.Center, this.Parent.ActivePanel == this);
            
            if (Guide.IsTrialMode)
            {
                if (_trialMessageOutput == null)
                {
                    // The '-' marks where the button icon goes, and the spaces around it leave
                    // room for the icon in the drawn text.
                    _trialMessageOutput = "This is the Brimstone trial.\nPress    -   to unlock the full game now!".Split('\n');
                    _trialMessagePositions = new Vector2[_trialMessageOutput.Length];

                    Vector2 start = new Vector2(_game.Renderer.CentreScreen.X, _game.Renderer.CentreScreen.Y - 190);

                    for(int x=0; x<_trialMessageOutput.Length; x++)
                    {
                        Vector2 size = _game.Renderer.DefaultFont.MeasureString(_trialMessageOutput[x]);
                        // Each line is centred horizontally on screen, starting 190 above centre
                        // and stacked by line height.
                        _trialMessagePositions[x] = new Vector2(start.X - size.X / 2f, start.Y + size.Y * x);

                        if (_trialMessageOutput[x].Contains('-'))
                        {
                            // The text before '-' gives the icon's x offset. Its height is halved
                            // to reach the line's vertical middle before the line's position is
                            // added. The '-' itself is replaced by a space so it is not drawn.
                            _trialMessageButtonHintPosition = _game.Renderer.DefaultFont.MeasureString(_trialMessageOutput[x].Split('-')[0]);

                            _trialMessageOutput[x] = _trialMessageOutput[x].Split('-')[0] + " " + _trialMessageOutput[x].Split('-')[1];
                            _trialMessageButtonHintPosition.Y /= 2;
                            _trialMessageButtonHintPosition += _trialMessagePositions[x];
                        }
                    }
                }

                // The alpha swings between 0.2 and 1.8 with a period of about 1.26 seconds. Colour
                // components above 1 are clamped, so the message is fully lit for much of each
                // cycle.
                _trialMsgAlpha = 1f - 0.8f * (float)Math.Sin(time.TotalGameTime.TotalSeconds * 5);
                Color drawColour = new Color(_trialMsgAlpha, _trialMsgAlpha, _trialMsgAlpha, _trialMsgAlpha);

                for (int x = 0; x < _trialMessageOutput.Length; x++)
                {
                    _game.Renderer.RenderText(_trialMessageOutput[x], _trialMessagePositions[x], drawColour, Vector2.Zero);
                }

                // The 64 by 64 source with origin (32, 32) centres the icon on the hint position.
                _game.Renderer.RenderTextureAlphaBlend(_hudTexture, _trialMessageButtonHintPosition, new Rectangle(192, 0, 64, 64), drawColour, 0f, new Vector2(32f, 32f),
                     BrimstoneConstants.PanelButtonScale, SpriteEffects.None, Vector2.Zero);
            }
        }
    }
}
