/*
 * Bundles two item effects into one named effect: a life-regeneration bonus of 3 and a move-speed
 * effect of 1.3. Both are applied at the same level, and the description joins their two
 * descriptions with a comma.
 */
using Microsoft.Xna.Framework;
using Simian;
using Simian.Core;

namespace Brimstone.Gameplay
{
    public class EndGameEffect2 : EffectBase
    {
        private ItemStatisticEffect _effect1 = new ItemStatisticEffect(string.Empty, Statistic.LifeRegeneration, 3);
        private ItemMoveSpeedEffect _effect2 = new ItemMoveSpeedEffect(string.Empty, 1.3f);

        public EndGameEffect2()
            : base("Aluental's", false)
        {
        }

        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            _effect1.ApplyEffect(targetEntity, level);
            _effect2.ApplyEffect(targetEntity, level);
        }

        public override string EffectDescription(int level)
        {
            return string.Format("{0}, {1}", _effect1.EffectDescription(level), _effect2.EffectDescription(level));
        }
    }
}
