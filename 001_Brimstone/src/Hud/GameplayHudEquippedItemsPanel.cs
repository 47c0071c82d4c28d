/*
 * A HUD panel that lists the player's equipped item in each slot, from the first ItemType up to
 * Scroll. Each name is tinted by its rarity, and an empty slot shows a gray "None". The panel
 * takes no input and returns false from HandleInput.
 */
using Simian.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Brimstone.Gameplay;
using Brimstone.GameStates;

namespace Brimstone.Hud
{
    public class GameplayHudEquippedItemsPanel : HudPanelBase
    {
        private BrimstoneGame _game;
        private IPlayerEntity _player;

        public GameplayHudEquippedItemsPanel(IHud parent, IPlayerEntity player) : base(parent, new Rectangle(660, 50, 492, 210))
        {
            _game = BrimstoneGame.SingletonReference;
            _player = player;
            this.Title = "Equipped Items";
        }

        public override bool HandleInput(GameTime time)
        {
            return false;
        }

        public override void Render(GameTime time)
        {
            base.Render(time);

            Vector2 start = InternalTopLeft;
            Vector2 rowOffset = new Vector2(0, 25);

            // Rows are 25 pixels apart from the panel's internal top left, with the text shifted
            // 100 to the right.
            for (int x = 0; x < (int)ItemType.MAXVALUE; x++)
            {
                // This stops the loop rather than skipping, so any item type after Scroll is never
                // listed either.
                if(x == (int)ItemType.Scroll)
                    break;   //Skip ammo, since you shouldn't be able to check it anyway

                Vector2 textOffset = new Vector2(100, 0);
                string typeName = string.Format("{0}: ", BrimstoneStrings.ItemTypeTitles[x]);

                // EquippedItems and ItemTypeTitles are both indexed by ItemType value, and an
                // empty slot holds null.
                if (_player.EquippedItems[x] != null)
                {
                    this.RenderAlignedString(Color.White, BrimstoneConstants.ItemRarityColors[(int)_player.EquippedItems[x].Rarity], start + textOffset, typeName, new string[] { _player.EquippedItems[x].Name });
                }
                else
                {
                    this.RenderAlignedString(Color.White, Color.Gray, start + textOffset, typeName, new string[] { "None" });
                }

                start += rowOffset;
            }
        }
    }
}
