/*
 * Presents a menu of conversation options to one player. Each rebuild keeps only the options whose
 * DisplayCondition passes for that player. Picking an option shows it. So does finding an unshown
 * AutoDisplay option during Render. Showing marks the option displayed, runs its Result callback,
 * opens a monologue panel over this one and rebuilds the menu, so conditions changed by the result
 * take effect. Pressing B closes every HUD panel.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    public class GameplayHudConversationPanel : HudPanelBase
    {
        #region Private Fields
        private BrimstoneGame _game;
        private BrimstoneMenu<ConversationOption> _menu;
        private IPlayerEntity _player;
        private List<ConversationOption> _options;
        #endregion Private Fields

        #region Public Constructors
        public GameplayHudConversationPanel(IHud parent, IPlayerEntity player, string title, List<ConversationOption> conversationOptions)
            : base(parent, new Rectangle(480, 240, 320, 215))
        {
            _game = BrimstoneGame.SingletonReference;
            _player = player;
            _options = conversationOptions;
            BuildConversationList();
            ShowHeadPiece = true;
            Title = title;
            MessageA = "Select";
            MessageB = "Close";
        }
        #endregion Public Constructors
        
        #region Private Methods
        /// <summary>
        /// This replaces _menu with a new menu each time, and its handler attaches to that new
        /// menu. A null condition means the option is always listed.
        /// </summary>
        private void BuildConversationList()
        {
            // Create a new list of conversations
            List<ConversationOption> itemsToUse = new List<ConversationOption>();
            foreach (ConversationOption option in this._options)
            {
                if (option.DisplayCondition == null || option.DisplayCondition(_player))
                {
                    itemsToUse.Add(option);
                }
            }

            _menu = new BrimstoneMenu<ConversationOption>(itemsToUse);
            _menu.ActivePlayerIndex = _game.ActivePlayer;
            // Only the active player's input drives the menu.
            _menu.ActivePlayerIndexInputOnly = true;
            _menu.ItemSelected += delegate(PlayerIndex p, int i)
            {
                // The index refers to the filtered menu items, not to _options, so the two lists
                // can differ.
                DisplayItem(_menu.Items[i]);
            };
        }

        private void DisplayItem(ConversationOption item)
        {
            // Once this is set, the AutoDisplay check in Render skips the option from now on.
            item.HasBeenDisplayed = true;
            
            // Result may change the player's state, which is why the visible list is rebuilt after
            // the monologue is shown.
            if (item.Result != null)
            {
                item.Result(_player);
            }

            // Evoke a popup of the monologue
            Parent.ShowPanel(
                new GameplayHudMonologuePanel(
                    Parent,
                    this,
                    item.Title,
                    item.Content),
                true);

            // Update the visible options
            BuildConversationList();
        }
        #endregion Private Methods

        #region Public Methods
        public override bool HandleInput(GameTime time)
        {
            // B clears all panels, not just this one, and returns before the menu sees input this
            // frame.
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                Parent.HideAllPanels();
                return true;
            }

            _menu.HandleInput(time);

            return false;
        }

        public override void Render(GameTime time)
        {
            // The first pending auto-display option is shown at once, and drawing is skipped for
            // this frame.
            foreach (ConversationOption c in _menu.Items)
            {
                if (c.AutoDisplay && !c.HasBeenDisplayed)
                {
                    DisplayItem(c);
                    return;
                }
            }

            base.Render(time);

            // The last argument is true only while this panel itself is the HUD's active panel,
            // not while the monologue it opened is on top.
            _menu.Render(time, new Rectangle(PanelArea.X + 3, (int)InternalTopLeft.Y, PanelArea.Width - 7, PanelArea.Height), Alignment.Center, Parent.ActivePanel == this);
        }
        #endregion Public Methods
    }
}
