namespace Brimstone.Gameplay
{
    /// <summary>
    /// Creature trait that adds the "Agile " prefix and a dexterity bonus.
    /// </summary>
    public class DexterityModifier : ICreatureModifier
    {
        #region ICreatureModifier Members

        /// <summary>
        /// Gets the name prefix.
        /// </summary>
        /// <value>
        /// The name prefix.
        /// </value>
        public string NamePrefix
        {
            get { return "Agile "; }
        }

        /// <summary>
        /// Gets the name suffix.
        /// </summary>
        /// <value>
        /// The name suffix.
        /// </value>
        public string NameSuffix
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get { return "Extra Dexterous"; }
        }

        /// <summary>
        /// Applies the effect.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        public void ApplyEffect(IEntity targetEntity)
        {
            // The bonus is 75% of base dexterity, truncated, so base 20 gives plus 15. Applying it
            // again stacks another bonus.
            targetEntity.AddStatisticEffect(Statistic.Dexterity, (int)(targetEntity.GetStatisticBase(Statistic.Dexterity) * 0.75f));
        }

        #endregion
    }
}
