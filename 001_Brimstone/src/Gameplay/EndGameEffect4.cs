/*
 * Bundles three fixed statistic boosts (Strength 3, Magic 3, Accuracy 18) into one effect.
 * Applying it passes the same level on to each boost in turn, and its description joins their
 * three descriptions with commas in that order.
 */
using Brimstone.Gameplay;

namespace Brimstone.Gameplay
{
    public class EndGameEffect4 : EffectBase
    {
        /// <summary>
        /// Each instance builds these three sub-effects once and reuses them for every apply and
        /// description call.
        /// </summary>
        private ItemStatisticEffect _effect1 = new ItemStatisticEffect(string.Empty, Statistic.Strength, 3);
        private ItemStatisticEffect _effect2 = new ItemStatisticEffect(string.Empty, Statistic.Magic, 3);
        private ItemStatisticEffect _effect3 = new ItemStatisticEffect(string.Empty, Statistic.Accuracy, 18);

        public EndGameEffect4() : base("Koroz'", false) { }

        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            _effect1.ApplyEffect(targetEntity, level);
            _effect2.ApplyEffect(targetEntity, level);
            _effect3.ApplyEffect(targetEntity, level);
        }

        public override string EffectDescription(int level)
        {
            return _effect1.EffectDescription(level) + ", " + _effect2.EffectDescription(level) + ", " + _effect3.EffectDescription(level);
        }
    }
}
