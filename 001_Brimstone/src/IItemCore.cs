namespace Brimstone
{
    /// <summary>
    /// Item template whose requirements, like its effects, scale with level.
    /// </summary>
    public interface IItemCore : IEffect
    {
        /// <summary>
        /// Key classification of what the item core type actually is
        /// </summary>
        ItemType ItemType { get; }

        /// <summary>
        /// Tests to see if the target entity has the correct conditions to use the item
        /// </summary>
        /// <param name="targetEntity">Entity to test against - usually, also the entity attempting to use the item</param>
        /// <param name="level">Strength of the item this instance</param>
        /// <returns>Whether it is usable</returns>
        bool CheckRequirement(IEntity targetEntity, int level);

        /// <summary>
        /// Gets a user readable description of the usage requirements
        /// </summary>
        /// <param name="level">Potency of the requirements this generation</param>
        /// <returns>Formatted string representing the minimum requirements needed.</returns>
        string RequirementDescription(int level);
    }
}
