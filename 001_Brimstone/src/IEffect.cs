namespace Brimstone
{
    /// <summary>
    /// Generic base game effect
    /// </summary>
    public interface IEffect
    {
        /// <summary>
        /// The specific display name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Whether this is explicitly a curse effect and not a buff
        /// </summary>
        bool IsCurse { get; }

        /// <summary>
        /// How much healing will be done by the effect
        /// </summary>
        int HealingValue { get; }

        /// <summary>
        /// Applies the effect to a specified entity with a specific strength
        /// </summary>
        /// <param name="targetEntity">Entity to apply on</param>
        /// <param name="level">Strength to apply</param>
        void ApplyEffect(IEntity targetEntity, int level);

        /// <summary>
        /// Gets a user readable description of an effect
        /// </summary>
        /// <param name="level">Potency of the effect this generation</param>
        /// <returns>Formatted effect string</returns>
        string EffectDescription(int level);
    }
}
