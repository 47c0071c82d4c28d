using System;
using System.IO;

namespace Brimstone
{
    /// <summary>
    /// A colletable item in the world, and that can be owned by a player.
    /// </summary>
    public interface IItem
    {
        /// <summary>
        /// Whether it has been analysed or not or is enough to understand what it does, whether it is cursed or not - as well as getting its final Name
        /// </summary>
        bool IsIdentified { get; set; }

        /// <summary>
        /// Whether it is explicitly cursed, and thus must be un-equipped by a device that can remove cursed items
        /// </summary>
        bool IsCursed { get; }

        /// <summary>
        /// What it does - unidentified will show an echo of what is empty, but when clicking it will show a bigger warning/information pop up depending on what the item does (such as toxic fumes)
        /// </summary>
        ItemUseType UseType { get; }

        /// <summary>
        /// Type of item which helps with drop/generation/leveling/sorting and assessment.
        /// </summary>
        ItemType ItemType { get; }

        /// <summary>
        /// The rarity of the item, which determines its value and statistics for most items
        /// </summary>
        ItemRarity Rarity { get; }

        /// <summary>
        /// Where as the IEffect will describe how much healing will be done, altering it to calculate based on an individual player's statistics is nice
        /// </summary>
        int HealingValue { get; }

        /// <summary>
        /// The "level" of an item, whether it is equipment or a potion or a scroll - and mostly reflective of how great of a power boost it provides or how good the statistic modifier is
        /// </summary>
        int Level { get; }

        /// <summary>
        /// The gold the item is worth at a trader, set when the item is initialised.
        /// </summary>
        int SalesValue { get; }

        /// <summary>
        /// At the item instance level, it still needs to represent the same name that has been determined, so we don't use the predeterminted one from the core type.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// All effects described as a whole.
        /// </summary>
        string EffectDescription { get; }

        /// <summary>
        /// Labelling of any conditions that need to be met to use the item - if empty, there are none assumed.
        /// </summary>
        string RequirementDescription { get; }

        /// <summary>
        /// Finalise the item's properties, including name, sales values, required level...
        /// </summary>
        void Initialize();

        /// <summary>
        /// Tests to see if the target entity has the correct conditions to use the item
        /// </summary>
        /// <param name="targetEntity">Entity to test against - usually, also the entity attempting to use the item</param>
        /// <returns>Whether it is usable</returns>
        bool CheckRequirement(IEntity targetEntity);

        /// <summary>
        /// If successful, applies the effect (s) onto the target entity
        /// </summary>
        /// <param name="targetEntity">Entity being altered, and usually the player using the item</param>
        void ApplyEffect(IEntity targetEntity);

        /// <summary>
        /// Saves a clone of the item to the stream 
        /// </summary>
        /// <param name="writer">Stream to be writing to - usually a file, for in-game save functionality</param>
        void WriteToStream(BinaryWriter writer);

        /// <summary>
        /// Rebuilds the item from a serialised source
        /// </summary>
        /// <param name="reader">Stream to read from, usually from a file</param>
        void ReadFromStream(BinaryReader reader);

        /// <summary>
        /// Makes a clone of the current instance.
        /// </summary>
        /// <returns>A copy of the source instance.</returns>
        IItem Clone();
    }
}
