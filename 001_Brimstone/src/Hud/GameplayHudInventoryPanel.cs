/*
 * Shows the player's owned items through the inventory panel base and maps the gamepad buttons to
 * use, equip, unequip, destroy and panel-switch actions. MenuItemSelected either consumes the
 * selection or runs it through curse, requirement and identification checks before equipping.
 * Confirmations and refusals go through the parent HUD's message box. HandleInput catches its two
 * buttons before handing other input to the base class, and the destroy prompt calls DropItem only
 * when the player answers Yes. Render sets the button labels before the base pass, then writes a
 * summary line with item count, page and gold.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    /// <summary>
    /// A HUD panel that shows the player's current item inventory.
    /// </summary>
    public class GameplayHudInventoryPanel : GameplayHudInventoryPanelBase
    {
        /// <summary>
        /// Used only for its ActivePlayer, whose gamepad is polled in HandleInput.
        /// </summary>
        private BrimstoneGame _game;
        /// <summary>
        /// The same player whose OwnedItems list was passed to the base panel. Every consume,
        /// equip, dequip and remove call goes through it.
        /// </summary>
        private IPlayerEntity _player;

        /// <summary>
        /// Creates an instance of the Gameplay HUD Inventory Panel.
        /// </summary>
        /// <param name="parent">The HUD that owns this panel.</param>
        /// <param name="player">The player to get inventory info from.</param>
        public GameplayHudInventoryPanel(IHud parent, IPlayerEntity player)
            : base(parent, player, player.OwnedItems)
        {
            _game = BrimstoneGame.SingletonReference;
            _player = player;
            Title = "Inventory Contents";
            EnableFilters = true;
        }

        #region Main Methods

        /// <summary>
        /// Uses/Equips the highlighted item slot.
        /// </summary>
        /// <param name="player">The player that triggered the action.</param>
        /// <param name="unused">This value is not used.</param>
        protected override void MenuItemSelected(PlayerIndex player, int unused)
        {
            IItem selectedItem = Inventory.SelectedItem;
            // With nothing selected, the select action does nothing.
            if(selectedItem == null) { return; }

            // consume the item
            if (selectedItem.UseType == ItemUseType.Consume)
            {
                // Using an item identifies it, so whether it was known is read beforehand.
                bool wasIdentified = selectedItem.IsIdentified;
                if (_player.ConsumeItem(selectedItem))
                {
                    if (!wasIdentified)
                    {
                        // This notice appears only when a previously unidentified item is used
                        // successfully. Known items are used silently, and a failed consume shows
                        // nothing.
                        Parent.ShowMessage(String.Format("You use a {0}.", selectedItem.Name), null, null, MessageType.Ok);
                    }
                }

                // Runs whether or not the consume call succeeded, so the panel is refreshed after
                // every use attempt.
                UpdateInventoryLink();
            }
            else
            {
                // first, check if we already have the item equipped
                IItem equippedItem = _player.EquippedItems[(byte)selectedItem.ItemType];
                // The slot looked up is the one for the selected item's ItemType, so only an item
                // of the same type is compared here.
                if (equippedItem != null)
                {
                    // A cursed equipped item blocks both replacing it and unequipping it. This
                    // check comes before the same-item test, so selecting a cursed equipped item
                    // shows this message instead of dequipping it.
                    if (equippedItem.UseType == ItemUseType.Equip && equippedItem.IsCursed)
                    {
                        Parent.ShowMessage(
                            String.Format("The currently equipped item, {0}, is cursed.\nOnly a Scroll of Purity can unequip this item.", equippedItem.Name),
                            null, null, MessageType.Ok);
                        return;
                    }
                    if (equippedItem == selectedItem)
                    {
                        // Selecting the item that is already equipped toggles it off instead of
                        // equipping it again.
                        _player.DequipItem(equippedItem);
                        return;
                    }
                }

                // check requirements
                if (!selectedItem.CheckRequirement(_player))
                {
                    // If the requirements fail, the identification and curse prompts below are
                    // never reached.
                    Parent.ShowMessage(
                        String.Format("You do not meet the requirements to equip the\n{0}.", selectedItem.Name),
                        null, null, MessageType.Ok);
                }
                // unknown handling
                else if (!selectedItem.IsIdentified)
                {
                    // An unidentified item gets this general warning even if it is cursed, because
                    // this branch is checked before IsCursed. The lambda captures selectedItem, so
                    // Yes equips the item that was chosen when the prompt opened.
                    Parent.ShowMessage("This item has not yet been identified and may be cursed.\nAre you sure you want to equip it?",
                        () => { _player.EquipItem(selectedItem); },
                        null, MessageType.YesNo);
                }
                // cursed handling
                else if (selectedItem.IsCursed)
                {
                    Parent.ShowMessage(
                        "This item is cursed and once equipped cannot be unequipped without a Scroll of Purity.\nAre you sure you want to equip it?",
                        () => { _player.EquipItem(selectedItem); },
                        null, MessageType.YesNo);
                }
                else
                {
                    // normal equip handling
                    _player.EquipItem(selectedItem);
                }
            }
        }

        /// <summary>
        /// Handles input for any panels active underneath this one.
        /// </summary>
        /// <param name="time">The current gametime.</param>
        public override bool HandleInput(GameTime time)
        {
            // switch to the character screen
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.RightShoulder))
            {
                // RightShoulder swaps this panel for the character panel for the same player.
                Parent.ShowPanel(new GameplayHudCharacterPanel(Parent, _player));
                // Returning true marks the press as handled, so the base panel does not process it
                // too.
                return true;
            }

            // destory an item in the current basket slot
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.X) && Inventory.SelectedItem != null)
            {
                // DropItem reads Inventory.SelectedItem when Yes is chosen, not when this prompt
                // is built.
                Parent.ShowMessage(String.Format("Are you sure you want to drop the\n{0}?\n(The item will be destroyed)", Inventory.SelectedItem.Name), DropItem, null, MessageType.YesNo);
                return true;
            }

            // Any other input is left to the base panel.
            return base.HandleInput(time);
        }

        /// <summary>
        /// Drops (destroys for now) the selected item.
        /// </summary>
        private void DropItem()
        {
            // A cursed item that is equipped cannot be destroyed. Any other item, equipped or not,
            // goes on to RemoveItem.
            if (_player.IsEquipped(Inventory.SelectedItem))
            {
                if (Inventory.SelectedItem.UseType == ItemUseType.Equip && Inventory.SelectedItem.IsCursed)
                {
                    Parent.ShowMessage(
                        String.Format("The currently equipped item, {0}, is cursed.\nOnly a Scroll of Purity can unequip this item.", Inventory.SelectedItem.Name),
                        null, null, MessageType.Ok);
                    return;
                }
            }
            _player.RemoveItem(Inventory.SelectedItem);
            // As after consuming, the link is updated after removal so the panel follows the
            // changed item list.
            UpdateInventoryLink();
        }

        /// <summary>
        /// Renders this Gameplay HUD's Inventory Panel.
        /// </summary>
        /// <param name="time">The current gametime.</param>
        public override void Render(GameTime time)
        {
            if (IsActive)
            {
                // The labels are assigned before base.Render is called for this frame. An inactive
                // panel clears all four, and Y is never given a label here.
                MessageB = "Close";
                if (Inventory.SelectedItem != null)
                {
                    // The A label follows the selected item's UseType, the same test
                    // MenuItemSelected uses to choose between consuming and equipping.
                    MessageA = (Inventory.SelectedItem.UseType == ItemUseType.Consume ? "Use" : "Equip");
                    MessageX = "Destroy";
                }
                else
                {
                    MessageA = string.Empty;
                    MessageX = string.Empty;
                }
            }
            else
            {
                MessageA = string.Empty;
                MessageX = string.Empty;
                MessageY = string.Empty;
                MessageB = string.Empty;
            }

            base.Render(time);

            SetRenderInlineStartPosition(InternalTopLeft);
            RenderInlineString("Items: ", BrimstoneConstants.PanelBodyTitleTextColor);
            RenderInlineString(TotalItemCount.ToString(), BrimstoneConstants.PanelBodyMainTextColor);
            RenderInlineString(" / ", BrimstoneConstants.PanelBodyTitleTextColor);
            RenderInlineString(_player.MaxOwnedItems.ToString(), BrimstoneConstants.PanelBodyMainTextColor);
            RenderInlineString("      Page: ", BrimstoneConstants.PanelBodyTitleTextColor);
            // CurrentPage is zero-based, so the first page is shown as 1.
            RenderInlineString((CurrentPage + 1).ToString(), BrimstoneConstants.PanelBodyMainTextColor);
            RenderInlineString(" of ", BrimstoneConstants.PanelBodyTitleTextColor);
            // A page count of zero is shown as 1, so with CurrentPage 0 the line reads "Page: 1 of
            // 1" and never "1 of 0".
            RenderInlineString(TotalPages > 0 ? TotalPages.ToString() : "1", BrimstoneConstants.PanelBodyMainTextColor);
            RenderInlineString("      Gold: ", BrimstoneConstants.PanelBodyTitleTextColor);
            RenderInlineString(_player.Gold.ToString(), BrimstoneConstants.PanelBodyMainTextColor);
        }
        #endregion
    }
}
