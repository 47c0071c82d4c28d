using System.Linq;
using Microsoft.Xna.Framework;

namespace Brimstone.Hud
{
    /// <summary>
    /// A panel showing the player's current effects from equipped items.
    /// </summary>
    public class GameplayHudEquippedEffectsPanel : HudPanelBase
    {
        private BrimstoneGame _game;
        private IPlayerEntity _player;

        /// <summary>
        /// Creates an instance of the Gameplay HUD Equipped Effects Panel.
        /// </summary>
        /// <param name="parent">The HUD that owns this panel.</param>
        /// <param name="player">The player to get equipment info from.</param>
        public GameplayHudEquippedEffectsPanel(IHud parent, IPlayerEntity player)
            : base(parent, new Rectangle(128, 50, 552, 210))
        {
            _game = BrimstoneGame.SingletonReference;
            _player = player;
            Title = "Current Effects";
        }

        #region Main Methods
        /// <summary>
        /// Handles input for any panels active underneath this one.
        /// </summary>
        /// <param name="time">The current gametime.</param>
        public override bool HandleInput(GameTime time)
        {
            return false;
        }

        /// <summary>
        /// Renders this Gameplay HUD's Equipped Effects Panel.
        /// </summary>
        /// <param name="time">The current gametime.</param>
        public override void Render(GameTime time)
        {
            base.Render(time);

            Vector2 basePosition = InternalTopLeft;
            Vector2 descriptionOffset = new Vector2(0, 25);

            // Assumes six equipment slots, matching the first six entries of ItemTypeTitles and
            // the player's EquippedItems.
            for (int slot = 0; slot < 6; ++slot)
            {
                Vector2 labelOffset = new Vector2(100, 0);
                string label = BrimstoneStrings.ItemTypeTitles[slot] + ": ";
                if (_player.EquippedItems[slot] != null)
                {
                    // Rarity is cast to an index into ItemRarityColors, which has four entries, so
                    // rarity values must stay within 0 to 3.
                    RenderAlignedString(Color.White, BrimstoneConstants.ItemRarityColors[(int)_player.EquippedItems[slot].Rarity], basePosition + labelOffset, label, new string[] { _player.EquippedItems[slot].EffectDescription });
                }
                else
                {
                    RenderAlignedString(Color.White, Color.Gray, basePosition + labelOffset, label, new string[] { "None" });
                }
                

                // Each slot's row sits 25 pixels below the previous one; six rows fill 150 of the
                // panel's 210-pixel height.
                basePosition += descriptionOffset;
            }
        }
        #endregion
    }
}
