using System;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Shared base for item cores. It adds an item type and a level-scaled requirement check to an
    /// effect, and cores are never marked as curses.
    /// </summary>
    public abstract class ItemCoreBase : EffectBase, IItemCore
    {
        /// <summary>
        /// Gets the type of the item.
        /// </summary>
        /// <value>
        /// The type of the item.
        /// </value>
        public ItemType ItemType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemCoreBase"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="itemType">Type of the item.</param>
        public ItemCoreBase(string name, ItemType itemType) : base(name, false)
        {
            this.ItemType = itemType;
        }

        /// <summary>
        /// Checks the requirement.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public abstract bool CheckRequirement(IEntity targetEntity, int level);

        /// <summary>
        /// Gets the requirement description.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public abstract string RequirementDescription(int level);
    }
}
