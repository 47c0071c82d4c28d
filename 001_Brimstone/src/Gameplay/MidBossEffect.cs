using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Boss trait adding 35 physical and 35 magical resistance through two statistic effects. Its
    /// name "Maw's" is not a curse.
    /// </summary>
    public class MidBossEffect : EffectBase
    {

        private ItemStatisticEffect _effect1 = new ItemStatisticEffect(string.Empty, Statistic.PhysicalResistance, 35);
        private ItemStatisticEffect _effect2 = new ItemStatisticEffect(string.Empty, Statistic.MagicalResistance, 35);

        /// <summary>
        /// Initializes a new instance of the <see cref="MidBossEffect"/> class.
        /// </summary>
        public MidBossEffect() : base("Maw's", false) { }

        /// <summary>
        /// Applies the effect.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        /// <param name="level">The level.</param>
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            this._effect1.ApplyEffect(targetEntity, level);
            this._effect2.ApplyEffect(targetEntity, level);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public override string EffectDescription(int level)
        {
            // Both parts are described with the same level, joined by a comma.
            return this._effect1.EffectDescription(level) + ", " + this._effect2.EffectDescription(level);
        }
    }
}
