/*
 * Shows a paged list of the player's items inside the framed panel drawn by HudPanelBase. The list
 * can be limited to one item type, and the panel also draws an equipped-items panel and two item
 * detail panels. The constructor keeps a reference to the caller's item list. UpdateInventoryLink
 * gives the BasicMenu, which tracks the selection, either that list or a filtered copy.
 * HandleInput lets the menu move the selection first, then handles closing, filter cycling and
 * page jumps by changing SelectedItemIndex; Render works out the page count and current page from
 * that index every frame, so paging keeps no other state.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Simian;
using Simian.Core;

namespace Brimstone.Hud
{
    /// <summary>
    /// Represents an Hud panel that displays the players inventory.
    /// </summary>
    public abstract class GameplayHudInventoryPanelBase : HudPanelBase
    {
        /// <summary>
        /// A menu used in the panel.
        /// </summary>
        protected BasicMenu<IItem> Inventory { get; private set; }

        /// <summary>
        /// Gets and sets the current inventory page.
        /// </summary>
        protected int CurrentPage { get; set; }

        /// <summary>
        /// Gets and sets the number of inventory pages.
        /// </summary>
        protected int TotalPages { get; set; }

        /// <summary>
        /// Count of the full, unfiltered list, refreshed in each Render; the filter line shows the
        /// filtered count instead.
        /// </summary>
        protected int TotalItemCount { get; private set; }

        /// <summary>
        /// Gets and sets if filters are available.
        /// </summary>
        protected bool EnableFilters { get; set; }

        /// <summary>
        /// ItemType.MAXVALUE means no filter; any other value limits the menu to items of that
        /// type, but only while EnableFilters is true.
        /// </summary>
        private ItemType _typeFilter = ItemType.MAXVALUE;

        /// <summary>
        /// The number of items displayed per page.
        /// </summary>
        protected readonly int _itemsPerPage = 13;

        /// <summary>
        /// Initializes an inventory panel with the given parent for the player and an inventory to display.
        /// </summary>
        public GameplayHudInventoryPanelBase(IHud parent, IPlayerEntity player, List<IItem> inventory)
            : base(parent, new Rectangle(128, 50, 492, 620))
        {
            _game = BrimstoneGame.SingletonReference;
            _player = player;

            _equippedItemsPanel = new GameplayHudEquippedItemsPanel(parent, player);
            _hudset = _game.Content.Load<Texture2D>("hudset");

            // The menu gets no items here; Items is assigned by UpdateInventoryLink below. Input
            // is taken only from the active player's pad, and choosing an item calls the derived
            // class's MenuItemSelected.
            Inventory = new BasicMenu<IItem>(null);
            Inventory.ActivePlayerIndex = _game.ActivePlayer;
            Inventory.ActivePlayerIndexInputOnly = true;
            Inventory.ItemSelected += new Simian.Core.BasicMenu<IItem>.ItemSelectionHandler(MenuItemSelected);

            // Kept by reference, so items that other code adds or removes show up in the
            // unfiltered view without calling UpdateInventoryLink again.
            _inventoryLink = inventory;
            _typeFilter = ItemType.MAXVALUE;

            // Runs before a derived constructor body can set EnableFilters, so the menu starts
            // with the unfiltered list.
            UpdateInventoryLink();
        }

        /// <summary>
        /// Points the menu at the whole list or at a new list of only the matching items, and keeps
        /// the selected index across the swap. A filtered copy is a snapshot: changes to the
        /// inventory do not appear in it until this runs again.
        /// </summary>
        protected void UpdateInventoryLink()
        {
            int old = Inventory.SelectedItemIndex;
            if (!EnableFilters || _typeFilter == ItemType.MAXVALUE)
            {
                Inventory.Items = _inventoryLink;
            }
            else
            {
                // The indexed Where overload is used; its index argument e is ignored.
                Inventory.Items = new List<IItem>(_inventoryLink.Where((s, e) => s.ItemType == _typeFilter));
            }

            Inventory.SelectedItemIndex = old;
        }

        /// <summary>
        /// Allows changing of page and filter.
        /// </summary>
        /// <param name="time">The game time.</param>
        /// <returns>True if the input was handled, otherwise false.</returns>
        public override bool HandleInput(GameTime time)
        {
            // The menu handles its own navigation before the panel buttons are checked, so a page
            // jump below is added to any move it made this frame.
            Inventory.HandleInput(time);

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B) || GamePadHelper.Pressed(_game.ActivePlayer, Buttons.LeftShoulder))
            {
                // Closing returns at once, so no filter or page change happens in the same frame.
                Parent.HideAllPanels();
                return true;
            }

            if (EnableFilters && GamePadHelper.Pressed(_game.ActivePlayer, Buttons.Y))
            {
                // Cycles through the types in order, then MAXVALUE (no filter); past that it wraps
                // to Weapon.
                _typeFilter++;
                if (_typeFilter > ItemType.MAXVALUE)
                    _typeFilter = ItemType.Weapon;
                // Set to zero before UpdateInventoryLink, so the index it restores is the first
                // entry of the new list and not an index the shorter list may lack.
                Inventory.SelectedItemIndex = 0;
                UpdateInventoryLink();
            }

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.LeftTrigger) || GamePadHelper.Pressed(_game.ActivePlayer, Buttons.DPadLeft))
            {
                // Jumps a whole page back; with 13 items per page, index 15 becomes 2.
                Inventory.SelectedItemIndex -= _itemsPerPage;
                return true;
            }

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.RightTrigger) || GamePadHelper.Pressed(_game.ActivePlayer, Buttons.DPadRight))
            {
                Inventory.SelectedItemIndex += _itemsPerPage;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Renders the inventory to the panel.
        /// </summary>
        /// <param name="time">The game time.</param>
        public override void Render(GameTime time)
        {
            if (EnableFilters)
            {
                // Set before base.Render so the frame draws the Y prompt; that prompt appears only
                // while this panel is active.
                MessageY = "Change Filter";
            }

            base.Render(time);

            Vector2 position = InternalTopLeft;
            Vector2 offset = new Vector2(0, 32);

            // Ceiling of the filtered count divided by 13, found by repeated subtraction: 27 items
            // gives 27, 14, 1, so 3 pages, and an empty list gives 0.
            TotalPages = 0;
            TotalItemCount = _inventoryLink.Count;

            int itemsLeft = Inventory.Items.Count;
            while(itemsLeft > 0)
            {
                TotalPages++;
                itemsLeft -= _itemsPerPage;
            }
            // Whole-page index of the selection: index 14 gives page 1, and the loop below then
            // draws indices 13 to 25.
            CurrentPage = (int)((float)Inventory.SelectedItemIndex / _itemsPerPage);

            if (EnableFilters)
            {
                position += offset;
                SetRenderInlineStartPosition(position);
                RenderInlineString("Filter: ", BrimstoneConstants.PanelBodyTitleTextColor);
                RenderInlineString(_typeFilter == ItemType.MAXVALUE ? "No Filter" : BrimstoneStrings.ItemTypeTitles[(int)_typeFilter], BrimstoneConstants.PanelBodyMainTextColor);
                RenderInlineString(" (", BrimstoneConstants.PanelBodyTitleTextColor);
                RenderInlineString(Inventory.Items.Count.ToString(), BrimstoneConstants.PanelBodyMainTextColor);
                RenderInlineString(")", BrimstoneConstants.PanelBodyTitleTextColor);
            }

            // Items are indented 36 px and begin one row lower: 64 px below InternalTopLeft with
            // filters on, 32 px with them off.
            position += new Vector2(36, offset.Y);

            if (Inventory.Items.Count <= 0)
            {
                _game.Renderer.RenderText("Empty", position, Color.Gray, Vector2.Zero);
                position += offset;
            }
            else
            {
                for (int i = CurrentPage * _itemsPerPage; i < Math.Min(Inventory.Items.Count, (CurrentPage + 1) * _itemsPerPage); i++)
                {
                    if (Inventory.SelectedItemIndex == i)
                    {
                        // The highlight bar is cut from a different part of the hudset depending
                        // on whether this panel is the parent's active panel.
                        BrimstoneGame.SingletonReference.Renderer.AlphaBlendSpriteBatch.Draw(_hudset, new Rectangle(PanelArea.X + 3, (int)position.Y - 4, PanelArea.Width - 7, 30), new Rectangle(Parent.ActivePanel == this ? 1255 : 679, 144, 490, 32), BrimstoneConstants.PanelHighlightColor);
                    }

                    _game.Renderer.RenderText(Inventory.Items[i].Name, position, BrimstoneConstants.ItemRarityColors[(int)Inventory.Items[i].Rarity], Vector2.Zero);
                    if (_player.IsEquipped(Inventory.Items[i]))
                    {
                        _game.Renderer.RenderText(" [E]", position + new Vector2(_game.Renderer.DefaultFont.MeasureString(Inventory.Items[i].Name).X, 0f), Color.LightBlue, Vector2.Zero);
                    }

                    // The marker frame is chosen by comparing with the item equipped in the same
                    // slot. It is 16 when this item's level is higher or the slot is empty
                    // (scrolls excluded), 18 when it is lower, and none when the levels match; an
                    // identified cursed item always gets 19.
                    int arrowframe = 0;
                    if (_player.EquippedItems[(int)Inventory.Items[i].ItemType] != null &&
                        Inventory.Items[i].Level != _player.EquippedItems[(int)Inventory.Items[i].ItemType].Level)
                    {
                        arrowframe = Inventory.Items[i].Level > _player.EquippedItems[(int)Inventory.Items[i].ItemType].Level ? 16 : 18;
                    }
                    else if (_player.EquippedItems[(int)Inventory.Items[i].ItemType] == null && Inventory.Items[i].ItemType != ItemType.Scroll)
                    {
                        arrowframe = 16;
                    }
                    if (Inventory.Items[i].IsIdentified && Inventory.Items[i].IsCursed)
                    {
                        arrowframe = 19;
                    }

                    if (arrowframe > 0)
                    {
                        // Frame n is read from x = n * 64 on the sheet's top row (16 gives x
                        // 1024). It is drawn at half size, centred 20 px left of the text.
                        _game.Renderer.RenderTextureAlphaBlend(_hudset, new Vector2(position.X - 20, position.Y + 11), new Rectangle(arrowframe * 64, 0, 64, 64), Color.White, 0f, new Vector2(32), new Vector2(0.5f), SpriteEffects.None, Vector2.Zero);
                    }

                    position += offset;
                }
            }

            _equippedItemsPanel.Render(time);
            if (Inventory.SelectedItem != null)
            {
                // Both detail panels are rebuilt every frame for the current selection; the second
                // one gets whatever is in that item's slot, which may be null.
                _selectedItemPanel = new GameplayHudItemDetailsPanel(Parent, _player, new Point(0, 295), Inventory.SelectedItem, "Item Details");
                _equippedItemPanel = new GameplayHudItemDetailsPanel(Parent, _player, new Point(0, 495), _player.EquippedItems[(int)Inventory.SelectedItem.ItemType], "Currently Equipped");
                _selectedItemPanel.Render(time);
                _equippedItemPanel.Render(time);
            }
            else
            {
                _selectedItemPanel = null;
                _equippedItemPanel = null;
            }
        }

        /// <summary>
        /// Invoked when an item is selected.
        /// </summary>
        /// <param name="player">The player playing the game.</param>
        protected abstract void MenuItemSelected(PlayerIndex player, int unused);

        private BrimstoneGame _game;
        private IPlayerEntity _player;
        /// <summary>
        /// The same list instance the caller passed in; it is never replaced after construction.
        /// </summary>
        private List<IItem> _inventoryLink;
        private GameplayHudEquippedItemsPanel _equippedItemsPanel;
        /// <summary>
        /// Replaced every frame while an item is selected and set to null when none is.
        /// </summary>
        private GameplayHudItemDetailsPanel _selectedItemPanel;
        private GameplayHudItemDetailsPanel _equippedItemPanel;
        private Texture2D _hudset;
    }
}
