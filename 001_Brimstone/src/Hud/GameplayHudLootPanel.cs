/*
 * Shows the contents of the entity the player targets and moves items into the player's inventory.
 * A takes the selected item, X takes items in order until the inventory refuses one, Y asks for
 * confirmation before clearing the container, and B ends the use. Taking and destroying work on
 * the panel's Inventory list, which is built from the container's own Items list when there is
 * one. The panel closes and the target's use ends together when the container empties, when its
 * items are destroyed, or when A is pressed with nothing selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Simian.Core;

namespace Brimstone.Hud
{
    public class GameplayHudLootPanel : GameplayHudInventoryPanelBase
    {
        private BrimstoneGame _game = null;
        private IPlayerEntity _player = null;
        private IEntity _targetEntity = null;

        public GameplayHudLootPanel(IHud parent, IPlayerEntity player)
            : base(parent, player, (player.TargetEntity is IContainer && ((IContainer)player.TargetEntity).Items != null) ? ((IContainer)player.TargetEntity).Items : new List<IItem>())
        {
            _game = BrimstoneGame.SingletonReference;
            _player = player;

            //Set title based on entity
            _targetEntity = _player.TargetEntity;
            // The title is fixed from the target when the panel is built.
            this.Title = _targetEntity.DisplayName + " Contents";
        }

        protected override void MenuItemSelected(Microsoft.Xna.Framework.PlayerIndex player, int unused)
        {
            IItem item = Inventory.SelectedItem;

            if (item == null)
            {
                return;
            }

            if (this.TryTakeItem(item))
            {
                _game.Audio.PlayCue("takeitem");
            }
        }

        private bool TryTakeItem(IItem item)
        {
            // The item leaves this list only after the player's inventory has accepted it, so a
            // refused item stays in the container.
            if (_player.TryGiveItem(item))
            {
                Inventory.Items.Remove(item);
                return true;
            }

            Parent.ShowMessage("Your inventory is full.", null, null, MessageType.Ok);

            return false;
        }

        public override bool HandleInput(GameTime time)
        {
            if (_targetEntity == null)
            {
                Parent.HideAllPanels();
                return false;
            }

            // A with nothing selected closes the panel; with an item selected, the press falls
            // through to the base input handling.
            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.A) && Inventory.SelectedItem == null)
            {
                Parent.HideAllPanels();
                _targetEntity.EndUse();
                return true;
            }

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.Y) && Inventory.Items.Count > 0)
            {
                //Destroy all items
                Parent.ShowMessage("This will destroy all items in this container.\nAre you sure?", DestroyAllItems, null, MessageType.YesNo);
            }

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.X) && Inventory.Items.Count > 0)
            {
                bool tookItems = false;

                // Always takes the first item: with 5 items and room for 3, three are taken, the
                // cue plays once, the full-inventory message shows once, and the panel stays open
                // with 2.
                while (Inventory.Items.Count > 0)
                {
                    if (!this.TryTakeItem(Inventory.Items[0]))
                    {
                        break;
                    }

                    tookItems = true;
                }

                if (tookItems)
                {
                    _game.Audio.PlayCue("takeitem");
                }

                //Container empty so close panel and end use
                if (Inventory.Items.Count <= 0)
                {
                    Parent.HideAllPanels();
                    _targetEntity.EndUse();
                }
                return true;
            }

            if (GamePadHelper.Pressed(_game.ActivePlayer, Buttons.B))
            {
                // B ends the target's use here without hiding the panels, and input still passes
                // on to the base handling.
                _targetEntity.EndUse();
            }

            return base.HandleInput(time);
        }

        private void DestroyAllItems()
        {
            Inventory.Items.Clear();
            Parent.HideAllPanels();
            _targetEntity.EndUse();
        }

        public override void Render(GameTime time)
        {
            if (IsActive)
            {
                // With items present the labels offer Take, Take All and Destroy All; an empty
                // container shows Close on both A and B, matching HandleInput closing on A when
                // nothing is selected.
                MessageB = "Close";

                if (Inventory.Items.Count > 0)
                {
                    MessageA = "Take";
                    MessageX = "Take All";
                    MessageY = "Destroy All";
                }
                else
                {
                    MessageA = "Close";
                    MessageX = string.Empty;
                    MessageY = string.Empty;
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
            RenderInlineString("            Page: ", BrimstoneConstants.PanelBodyTitleTextColor);
            // The page counter always reads 1 of 1.
            RenderInlineString("1", BrimstoneConstants.PanelBodyMainTextColor);
            RenderInlineString(" of ", BrimstoneConstants.PanelBodyTitleTextColor);
            RenderInlineString("1", BrimstoneConstants.PanelBodyMainTextColor);
        }
    }
}
