/*
 * Item effect that stacks two statistic bonuses. Applying it passes the same level to a 50-point
 * physical resistance effect and a 50-point magical resistance effect. Its description joins the
 * two descriptions with a comma.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Simian.Core;

namespace Brimstone.Gameplay
{
    public class EndGameEffect1 : EffectBase
    {
        private ItemStatisticEffect _effect1 = new ItemStatisticEffect(String.Empty, Statistic.PhysicalResistance, 50);
        private ItemStatisticEffect _effect2 = new ItemStatisticEffect(String.Empty, Statistic.MagicalResistance, 50);

        public EndGameEffect1()
            : base("Garloon's", false)
        {
        }

        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            _effect1.ApplyEffect(targetEntity, level);
            _effect2.ApplyEffect(targetEntity, level);
        }

        public override string EffectDescription(int level)
        {
            return _effect1.EffectDescription(level) + ", " + _effect2.EffectDescription(level);
        }
    }
}
