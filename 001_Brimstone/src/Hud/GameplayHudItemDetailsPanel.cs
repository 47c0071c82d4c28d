/*
 * Draws the details of one item, or "None" when the slot is empty, in a 492 by 175 panel. The
 * panel sits at a fixed x of 660 and a y chosen by the caller. Render lays out rows 25 pixels
 * apart from the inner top-left: requirement, name, rarity and type, then the effect description.
 * Input is never consumed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Hud
{
    public class GameplayHudItemDetailsPanel : HudPanelBase
    {
        private BrimstoneGame _game;
        private IPlayerEntity _player;
        private IItem _item;

        public GameplayHudItemDetailsPanel(IHud parent, IPlayerEntity player, Point position, IItem item, string title) : base(parent, new Rectangle(660, position.Y, 492, 175))
        {
            this._game = BrimstoneGame.SingletonReference;
            this._player = player;
            this._item = item;
            this.Title = title;
        }

        /// <summary>
        /// Handles the input.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns></returns>
        public override bool HandleInput(GameTime time)
        {
            // The panel handles no input and always returns false.
            return false;
        }

        /// <summary>
        /// Renders the specified time.
        /// </summary>
        /// <param name="time">The time.</param>
        public override void Render(GameTime time)
        {
            base.Render(time);

            var pos = this.InternalTopLeft;
            var offset = new Vector2(0.0f, 25.0f);

            // A null item means the slot is empty.
            if(this._item != null)
            {
                string req = "Requires: ";

                // The requirement sits on the top row, 260 pixels in. Its value starts after the
                // label's measured width in the default font, and is white when the player meets
                // it and red otherwise.
                this._game.Renderer.RenderText(req, pos + new Vector2(260.0f, 0.0f), BrimstoneConstants.PanelBodyTitleTextColor, Vector2.Zero);
                this._game.Renderer.RenderText(this._item.RequirementDescription, pos + new Vector2(260.0f, 0.0f) + new Vector2(this._game.Renderer.DefaultFont.MeasureString(req).X, 0.0f),
                    (this._item.CheckRequirement(this._player)) ? Color.White : Color.Red, Vector2.Zero);

                // The name row follows, colored by the item's rarity index into ItemRarityColors.
                pos += offset;

                // name
                this._game.Renderer.RenderText(this._item.Name, pos, BrimstoneConstants.ItemRarityColors[(int)this._item.Rarity], Vector2.Zero);

                // On the bracketed rarity and type line, the word "Cursed " appears only once the
                // item is identified, so an unidentified curse is not shown.
                pos += offset;

                // rarity, type
                this.DrawStrings(pos, Color.Gray, new string[] { "[",
                    (this._item.IsIdentified && this._item.IsCursed) ? "Cursed " : string.Empty,
                    BrimstoneStrings.ItemRarityTitles[(int)this._item.Rarity],
                    " ",
                    BrimstoneStrings.ItemTypeTitles[(int)this._item.ItemType],
                    "]" });

                pos += offset;
                
                // description
                this._game.Renderer.RenderText(this._item.EffectDescription, pos, Color.White, Vector2.Zero);

                pos += offset;
                
            }
            else
            {
                // no item in this slot
                this._game.Renderer.RenderText("None", pos, Color.Gray, Vector2.Zero);
                pos += offset * 3.0f;
            }
        }
    }
}
