/*
 * Presents the difficulty choice before a game starts. Selecting a title warns when the active
 * character's level is below index * 18. The choice is then applied either after the prompt or
 * straight away. Applying stores the index as the game's Difficulty, which the boss-floor
 * generators read later. It then opens a gameplay start panel with a new local session for Local
 * play, or the create-or-find-games panel for any other session type. B returns to the
 * session-type panel passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    public class MenuHudGameDifficultySelection : HudPanelBase
    {
        private BrimstoneGame _game;
        private BrimstoneMenu<string> _menu;

        private NetworkSessionType _sessionType;
        private IHudPanel _typePanel;

        /// <summary>
        /// The panel is placed relative to the screen centre: its left edge is 35 pixels right of
        /// centre and its top is 130 pixels above, with a size of 290 x 240.
        /// </summary>
        public MenuHudGameDifficultySelection(IHud parent, IHudPanel typePanel, NetworkSessionType sessionType)
            :base(parent, new Rectangle((int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.X + 35,
                                        (int)BrimstoneGame.SingletonReference.Renderer.CentreScreen.Y - 130, 290, 240))
        {
            _game = BrimstoneGame.SingletonReference;

            _menu = new BrimstoneMenu<string>(new List<string>());
            for (int i = 0; i < BrimstoneStrings.DifficultyTitles.Count(); i++)
            {
                _menu.Items.Add(BrimstoneStrings.DifficultyTitles[i]);
            }

            _menu.ActivePlayerIndex = _game.ActivePlayer;
            _menu.ActivePlayerIndexInputOnly = true;
            _menu.ItemSelected += new BasicMenu<string>.ItemSelectionHandler(_menu_ItemSelected);

            this.Title = "Difficulty";
            this.MessageA = "Select";
            this.MessageB = "Back";

            _sessionType = sessionType;
            _typePanel = typePanel;
        }

        private void _menu_ItemSelected(PlayerIndex player, int itemSelected)
        {
            // The recommended level is 18 per difficulty step. For example, Sinister (index 1)
            // warns a level-10 character with 18, while index 0 gives 0.
            int level = _menu.SelectedItemIndex * 18;
            if(_game.ActivePlayerEntity.Level < level)
            {
                // SelectDifficulty is handed to the Yes/No message as its callback rather than
                // being called here.
                Parent.ShowMessage(string.Format(BrimstoneStrings.MessageDifficultyWarning, level), SelectDifficulty, null, MessageType.YesNo);
            }
            else
            {
                SelectDifficulty();
            }
            
        }

        private void SelectDifficulty()
        {
            // This runs before any session or panel is created, so later generation sees the new
            // value.
            _game.Difficulty = _menu.SelectedItemIndex;

            if(_sessionType == NetworkSessionType.Local)
            {
                // A local session is created with the active player's signed-in gamer as the only
                // local gamer, up to 8 gamers, no private slots and no session properties.
                Parent.ShowPanel(new MenuHudGameplayStartPanel(Parent, NetworkSession.Create(_sessionType, new List<SignedInGamer>{_game.ActivePlayer.GetSignedInGamer()}, 8, 0, null)));
            }
            else
            {
                Parent.ShowPanel(new MenuHudCreateOrFindGamesPanel(Parent, this, _sessionType));
            }
        }

        public override bool HandleInput(GameTime time)
        {
            if(_game.ActivePlayer.Pressed(Buttons.B))
            {
                // Pressing B skips menu input for that frame. Whichever branch runs, the method
                // returns false.
                Parent.ShowPanel(_typePanel, true);
            }
            else
            {
                _menu.HandleInput(time);
            }

            return false;
        }

        public override void Render(GameTime time)
        {
            // The background video setting is reassigned every frame. The session-type panel is
            // drawn after this panel's base, and the menu is highlighted only while this is the
            // active panel.
            BrimstoneGame.SingletonReference.VideoSetting = BackgroundVideoSetting.Menu;
            base.Render(time);
            _typePanel.Render(time);
            _menu.Render(time, new Rectangle(PanelArea.X + 3, (int)InternalTopLeft.Y, PanelArea.Width - 7, PanelArea.Height), Alignment.Center, Parent.ActivePanel == this);
        }
    }
}
