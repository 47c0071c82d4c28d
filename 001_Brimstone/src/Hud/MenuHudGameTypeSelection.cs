/*
 * Lets the active player choose single player, system link or Xbox LIVE. Each choice opens
 * difficulty selection with the matching NetworkSessionType, while B goes back to character
 * selection. Xbox LIVE is refused in trial mode and for gamers without online privileges, with a
 * message shown instead.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using Simian.Core;

namespace Brimstone.Hud
{
    public class MenuHudGameTypeSelection : HudPanelBase
    {
        private BrimstoneGame _game;
        private BrimstoneMenu<string> _menu;

		public MenuHudGameTypeSelection(IHud parent)
			: base(parent, new Rectangle((int)(BrimstoneGame.SingletonReference.Renderer.CentreScreen.X - 180) - 145, (int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.Y - 130, 290, 240))
		{
            _game = BrimstoneGame.SingletonReference;

            _menu = new BrimstoneMenu<string>(new List<string> { "Single Player", "System Link", "Xbox LIVE" });
            _menu.ActivePlayerIndex = _game.ActivePlayer;
            // Only the active player's pad drives the menu.
            _menu.ActivePlayerIndexInputOnly = true;
            _menu.ItemSelected += new BasicMenu<string>.ItemSelectionHandler(_menu_ItemSelected);

            Title = "Game Type";
            MessageA = "Select";
            MessageB = "Back";
		}

        /// <summary>
        /// Acts on the menu's current SelectedItemIndex rather than the itemSelected argument, and
        /// ignores players who are not signed in.
        /// </summary>
        private void _menu_ItemSelected(PlayerIndex player, int itemSelected)
        {
            if (!player.GetIsSignedIn())
                return;

            switch (_menu.SelectedItemIndex)
            {
                case 0: //Singleplayer
                    Parent.ShowPanel(new MenuHudGameDifficultySelection(Parent, this, NetworkSessionType.Local), true);
                    break;
                case 1: //System Link
                    Parent.ShowPanel(new MenuHudGameDifficultySelection(Parent, this, NetworkSessionType.SystemLink), true);
                    break;
                case 2: //Xbox LIVE
                    // Trial mode blocks online play before the privilege check is reached.
                    if (Guide.IsTrialMode)
                    {
                        Parent.ShowMessage("Xbox LIVE play is disabled for the trial.\n\nUnlock the full game now to continue gaining\nexperience, play over Xbox LIVE and unlock all floors of the dungeon!\n\nNote: Xbox LIVE Gold Membership is required for Xbox LIVE play.", null, null, MessageType.UnlockContinue);
                    }
                    else
                    {
                        // Without the online-session privilege, an Ok message is shown and the
                        // panel stays open.
                        if (player.GetSignedInGamer().Privileges.AllowOnlineSessions)
                        {
                            Parent.ShowPanel(new MenuHudGameDifficultySelection(Parent, this, NetworkSessionType.PlayerMatch), true);
                        }
                        else
                        {
                            Parent.ShowMessage("Xbox LIVE Gold Membership is required for Xbox LIVE play.", null, null, MessageType.Ok);
                        }
                    }
                    break;
            }
        }

		public override bool HandleInput(GameTime time)
		{
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                Parent.ShowPanel(new MenuHudCharacterSelection(Parent));
            }
            else
            {
                _menu.HandleInput(time);
            }

            // Returns false even after B or a menu selection has been handled.
            return false;
		}

		public override void Render(GameTime time)
		{
            _game.VideoSetting = BackgroundVideoSetting.Menu;

            base.Render(time);

            // The menu is highlighted as active only while this panel is the parent's active
            // panel.
            _menu.Render(time, 
                new Rectangle(PanelArea.X + 3, (int)this.InternalTopLeft.Y, PanelArea.Width - 7, PanelArea.Height),
                Alignment.Center,
                Parent.ActivePanel == this);
		}
	}
}
