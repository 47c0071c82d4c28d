namespace Brimstone.Gameplay
{
    /// <summary>
    /// An effect that changes the spell the wielder casts. EntityBase.ClearEffects sets Flame
    /// back before effects are applied again.
    /// </summary>
    public class ItemMagicTypeEffect : EffectBase
    {
        private MagicActionType _magicType;

        /// <summary>
        /// Creates a new instance of the Item Magic Type Effect.
        /// </summary>
        /// <param name="name">The effect name.</param>
        /// <param name="magicType">The spell cast while the item is equipped.</param>
        public ItemMagicTypeEffect(string name, MagicActionType magicType)
            : base(name, false)
        {
            _magicType = magicType;
        }

        /// <summary>
        /// Applies the effect to the entity. The level is not used.
        /// </summary>
        /// <param name="targetEntity">The entity to apply to.</param>
        /// <param name="level">The affix level.</param>
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            targetEntity.MagicType = _magicType;
        }

        /// <summary>
        /// Gets a description of the effect, for example "Casts Ice".
        /// </summary>
        /// <param name="level">The affix level.</param>
        public override string EffectDescription(int level)
        {
            return "Casts " + _magicType;
        }
    }
}
