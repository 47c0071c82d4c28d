using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    /// <summary>
    /// Panel listing the stock of the trader the player is targeting. A buys the selected item
    /// for its sales value in gold, after a Yes/No confirmation.
    /// </summary>
    public class GameplayHudTraderPanel : GameplayHudInventoryPanelBase
    {
        private BrimstoneGame _game = null;
        private IPlayerEntity _player = null;
        private IEntity _targetEntity = null;

        /// <summary>
        /// The base is handed the trader's own item list, so a bought item leaves the trader's
        /// stock itself.
        /// </summary>
        public GameplayHudTraderPanel(IHud parent, IPlayerEntity player)
            : base(parent, player, ((IContainer)player.TargetEntity).Items)
        {
            _game = BrimstoneGame.SingletonReference;
            _player = player;

            _targetEntity = _player.TargetEntity;
            this.Title = _targetEntity.DisplayName + " Wares";
        }

        protected override void MenuItemSelected(Microsoft.Xna.Framework.PlayerIndex player, int unused)
        {
            IItem item = Inventory.SelectedItem;

            if (item == null)
            {
                return;
            }

            Parent.ShowMessage(string.Format(BrimstoneStrings.MessageConfirmPurchase, item.Name, item.SalesValue), delegate { BuyItem(item); }, null, MessageType.YesNo);
        }

        /// <summary>
        /// The gold is taken only once the item is in the player's inventory, so neither refusal
        /// costs anything.
        /// </summary>
        private void BuyItem(IItem item)
        {
            if (_player.Gold < item.SalesValue)
            {
                Parent.ShowMessage(BrimstoneStrings.MessageInsufficientGold, null, null, MessageType.Ok);
                return;
            }

            if (!_player.TryGiveItem(item))
            {
                Parent.ShowMessage(BrimstoneStrings.MessageInventoryFull, null, null, MessageType.Ok);
                return;
            }

            _player.TakeGold(item.SalesValue);
            Inventory.Items.Remove(item);
            _game.Audio.PlayCue("takeitem");
            Parent.ShowMessage(string.Format(BrimstoneStrings.MessagePurchaseSuccessful, item.Name), null, null, MessageType.Ok);
        }

        public override bool HandleInput(GameTime time)
        {
            // A with nothing selected closes the panel, so A reads "Close" once the stock is
            // sold out.
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.A) && Inventory.SelectedItem == null)
            {
                Parent.HideAllPanels();
                _targetEntity.EndUse();
                return true;
            }

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                _targetEntity.EndUse();
            }

            return base.HandleInput(time);
        }

        public override void Render(GameTime time)
        {
            if (IsActive)
            {
                MessageB = "Close";
                MessageA = Inventory.Items.Count > 0 ? "Buy" : "Close";
            }
            else
            {
                MessageA = string.Empty;
                MessageB = string.Empty;
            }

            base.Render(time);

            SetRenderInlineStartPosition(InternalTopLeft);

            RenderInlineString("Gold: ", BrimstoneConstants.PanelBodyTitleTextColor);
            RenderInlineString(_player.Gold.ToString(), BrimstoneConstants.PanelBodyMainTextColor);
            if (Inventory.SelectedItem != null)
            {
                RenderInlineString("            Price: ", BrimstoneConstants.PanelBodyTitleTextColor);
                RenderInlineString(Inventory.SelectedItem.SalesValue.ToString(), BrimstoneConstants.PanelBodyMainTextColor);
            }
        }
    }
}
