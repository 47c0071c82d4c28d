/*
 * Draws a read-only character sheet for one player in a fixed 422 by 620 panel: name and level,
 * the experience still needed, then eight statistic blocks. Render moves a single cursor field,
 * _renderPosition, down the panel. RenderStatistic both reads and advances that cursor, so the
 * statistics appear in call order. The cursor is reset to the panel's inner top-left at the start
 * of each frame, and the panel consumes no input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Hud
{
    public class GameplayHudCharacterOverviewPanel : HudPanelBase
    {
        private BrimstoneGame _game;
        private IPlayerEntity _player;
        private Vector2 _renderPosition;
        /// <summary>
        /// Vertical step of one text row, 24 pixels; multiples of it form the gaps between
        /// sections.
        /// </summary>
        private Vector2 _renderInterval = new Vector2(0.0f, 24.0f);

        /// <summary>
        /// Initializes a new instance of the <see cref="GameplayHudCharacterOverviewPanel"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="player">The player.</param>
        public GameplayHudCharacterOverviewPanel(IHud parent, IPlayerEntity player) : base(parent, new Rectangle(730, 50, 422, 620))
        {
            this._game = BrimstoneGame.SingletonReference;
            this._player = player;
            this.Title = "Details and Statistics";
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
            // Base rendering runs first, so this panel's text is drawn after it.
            base.Render(time);

            // The reset is required because the cursor is a field: without it, each frame would
            // start where the last one ended and the text would drift down.
            this._renderPosition = this.InternalTopLeft;
            
            this.SetRenderInlineStartPosition(this._renderPosition);
            this.RenderInlineString("Name: ", BrimstoneConstants.PanelBodyTitleTextColor);
            this.RenderInlineString(this._player.Name, BrimstoneConstants.PanelBodyMainTextColor);
            // Level shares the name row, 220 pixels to the right.
            this.SetRenderInlineStartPosition(this._renderPosition + new Vector2(220.0f, 0.0f));
            this.RenderInlineString("Level: ", BrimstoneConstants.PanelBodyTitleTextColor);
            this.RenderInlineString(this._player.Level.ToString(), BrimstoneConstants.PanelBodyMainTextColor);

            this._renderPosition += this._renderInterval;

            this.SetRenderInlineStartPosition(this._renderPosition);
            this.RenderInlineString("Experience Needed: ", BrimstoneConstants.PanelBodyTitleTextColor);
            // Shows the gap rather than a total: TargetEXP 500 and CurrentEXP 320 display 180.
            this.RenderInlineString((this._player.TargetEXP - this._player.CurrentEXP).ToString(), BrimstoneConstants.PanelBodyMainTextColor);

            // An extra half row (36 pixels in all) separates the header from the statistics. Each
            // statistic then takes 24 + 36 = 60 pixels, so the eight blocks end 60 + 480 = 540
            // pixels below the inner top-left.
            this._renderPosition += this._renderInterval * 1.5f;

            this.RenderStatistic(Statistic.MaxLife, Color.Red);
            this.RenderStatistic(Statistic.Accuracy, new Color(30, 125, 255));
            this.RenderStatistic(Statistic.Evasion, new Color(30, 125, 255));
            this.RenderStatistic(Statistic.PhysicalResistance, Color.Lime);
            this.RenderStatistic(Statistic.MagicalResistance, Color.Lime);
            // Only the Low key of each damage pair is passed; RenderStatistic looks up the
            // matching High key itself.
            this.RenderStatistic(Statistic.PhysicalDamageLow, Color.MediumPurple);
            this.RenderStatistic(Statistic.MagicalDamageLow, Color.MediumPurple);
            this.RenderStatistic(Statistic.RangedDamageLow, Color.MediumPurple);
        }

        private void RenderStatistic(Statistic stat, Color titleColor)
        {
            var total = string.Empty;
            var baseRoll = string.Empty;
            var effect = string.Empty;

            // Damage statistics are shown as "low to high" ranges for total, base and effect; for
            // example, totals of 4 and 9 become "4 to 9".
            if(stat == Statistic.PhysicalDamageLow)
            {
                total = this._player.GetStatisticTotal(Statistic.PhysicalDamageLow) + " to " + this._player.GetStatisticTotal(Statistic.PhysicalDamageHigh);
                baseRoll = this._player.GetStatisticBase(Statistic.PhysicalDamageLow) + " to " + this._player.GetStatisticBase(Statistic.PhysicalDamageHigh);
                effect = this._player.GetStatisticEffect(Statistic.PhysicalDamageLow) + " to " + this._player.GetStatisticEffect(Statistic.PhysicalDamageHigh);
            }
            else if (stat == Statistic.MagicalDamageLow)
            {
                total = this._player.GetStatisticTotal(Statistic.MagicalDamageLow) + " to " + this._player.GetStatisticTotal(Statistic.MagicalDamageHigh);
                baseRoll = this._player.GetStatisticBase(Statistic.MagicalDamageLow) + " to " + this._player.GetStatisticBase(Statistic.MagicalDamageHigh);
                effect = this._player.GetStatisticEffect(Statistic.MagicalDamageLow) + " to " + this._player.GetStatisticEffect(Statistic.MagicalDamageHigh);
            }
            else if (stat == Statistic.RangedDamageLow)
            {
                total = this._player.GetStatisticTotal(Statistic.RangedDamageLow) + " to " + this._player.GetStatisticTotal(Statistic.RangedDamageHigh);
                baseRoll = this._player.GetStatisticBase(Statistic.RangedDamageLow) + " to " + this._player.GetStatisticBase(Statistic.RangedDamageHigh);
                effect = this._player.GetStatisticEffect(Statistic.RangedDamageLow) + " to " + this._player.GetStatisticEffect(Statistic.RangedDamageHigh);
            }
            else
            {
                // Max life is shown against current life, for example "35 / 50".
                if (stat == Statistic.MaxLife)
                    total = this._player.CurrentLife + " / " + this._player.GetStatisticTotal(stat);
                else
                    total = this._player.GetStatisticTotal(stat).ToString();

                baseRoll = this._player.GetStatisticBase(stat).ToString();
                effect = this._player.GetStatisticEffect(stat).ToString();
            }

            this.SetRenderInlineStartPosition(this._renderPosition);
            // The statistic's integer value indexes BrimstoneStrings.StatisticFull, so that table
            // must follow the order of the Statistic enum.
            this.RenderInlineString(BrimstoneStrings.StatisticFull[(int)stat] + ": ", titleColor);
            this.RenderInlineString(total, BrimstoneConstants.PanelBodyMainTextColor);
            
            if(stat == Statistic.MaxLife)
            {
                // Life regeneration goes on the same row in a fixed column 245 pixels in. The
                // cursor is saved and restored so the following rows start from the left column
                // again.
                var pos = this._renderPosition;
                this._renderPosition.X = this.InternalTopLeft.X + 245.0f;

                this.SetRenderInlineStartPosition(this._renderPosition);
                this.RenderInlineString(BrimstoneStrings.StatisticFull[(int)Statistic.LifeRegeneration] + ": ", titleColor);
                this.RenderInlineString(this._player.GetStatisticTotal(Statistic.LifeRegeneration).ToString(), BrimstoneConstants.PanelBodyMainTextColor);

                this._renderPosition = pos;
            }

            // The second row shows the base value and the effect bonus in grey, indented 10 and
            // 180 pixels.
            this._renderPosition += this._renderInterval;

            this.SetRenderInlineStartPosition(this._renderPosition + new Vector2(10.0f, 0.0f));
            this.RenderInlineString("Base: " + baseRoll, Color.Gray);
            this.SetRenderInlineStartPosition(this._renderPosition + new Vector2(180.0f, 0.0f));
            this.RenderInlineString("Effects: " + effect, Color.Gray);

            // Closes the block with the same 36-pixel gap used after the header.
            this._renderPosition += this._renderInterval * 1.5f;
        }
    }
}
