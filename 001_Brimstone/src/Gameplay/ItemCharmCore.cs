using System;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Core for charms. It changes no statistics and requires only a character level that scales
    /// with the item level.
    /// </summary>
    public class ItemCharmCore : ItemCoreBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemCharmCore"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="itemType">Type of the item.</param>
        public ItemCharmCore(string name, ItemType itemType) : base(name, itemType)
        {

        }

        /// <summary>
        /// Applies the effect.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        /// <param name="level">The level.</param>
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            // charms have no direct effect
        }

        /// <summary>
        /// Checks the requirement.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public override bool CheckRequirement(IEntity targetEntity, int level)
        {
            int requireLevel = this.CalculateLeveledRequirement(level);

            // Meeting the requirement exactly is enough.
            return (targetEntity.Level >= requireLevel);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public override string EffectDescription(int level)
        {
            return string.Empty;
        }

        /// <summary>
        /// Gets the requirement description.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public override string RequirementDescription(int level)
        {
            int requireLevel = this.CalculateLeveledRequirement(level);

            return "Level " + requireLevel;
        }

        /// <summary>
        /// The level is raised by 10% and truncated, so levels up to 9 stay the same and 10 becomes
        /// 11, 20 becomes 22. Description and check both use this method so they always agree.
        /// </summary>
        private int CalculateLeveledRequirement(int level)
        {
            return (int)(level * 1.1f);
        }
    }
}
