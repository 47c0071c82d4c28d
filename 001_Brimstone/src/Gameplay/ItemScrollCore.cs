using System;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Core for scrolls. It has no effect and no requirement of its own; what a scroll does is
    /// the effect stored in its suffix.
    /// </summary>
    public class ItemScrollCore : ItemCoreBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemScrollCore"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public ItemScrollCore(string name) : base(name, ItemType.Scroll)
        {

        }

        /// <summary>
        /// Applies the effect.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        /// <param name="level">The level.</param>
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            // scrolls act through their suffix effect
        }

        /// <summary>
        /// Checks the requirement. Anyone can read a scroll.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public override bool CheckRequirement(IEntity targetEntity, int level)
        {
            return true;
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
            return "None";
        }
    }
}
