namespace Brimstone.Gameplay
{
    /// <summary>
    /// An effect that provides a flat life gain to the player.
    /// </summary>
    public class ItemLifeGainEffect : EffectBase
    {
        private int _lifeGain;

        /// <summary>
        /// The amount of healing provided by this effect.
        /// </summary>
        public override int HealingValue
        {
            get { return _lifeGain; }
        }

        /// <summary>
        /// Creates a new instance of the Item Life Gain Effect.
        /// </summary>
        /// <param name="name">The effect name.</param>
        /// <param name="lifeGain">The life gain.</param>
        public ItemLifeGainEffect(string name, int lifeGain)
            : base(name, false)
        {
            _lifeGain = lifeGain;
        }

        /// <summary>
        /// Applies the effect to the entity.
        /// </summary>
        /// <param name="targetEntity">The entity to apply to.</param>
        /// <param name="level">The affix level.</param>
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            // Zero or negative gains do nothing, which also keeps a negative value out of the
            // ushort cast.
            if (_lifeGain > 0)
            {
                targetEntity.GainLifeOverTime((ushort)_lifeGain);
            }
        }

        /// <summary>
        /// Gets a description of the effect.
        /// </summary>
        /// <param name="level">The affix level.</param>
        /// <returns>A string describing what the effect does.</returns>
        public override string EffectDescription(int level)
        {
            // Describes the flat amount only; the affix level is not used.
            return "Heals " + _lifeGain + " Life";
        }
    }
}
