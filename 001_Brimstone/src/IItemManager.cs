using System;
using System.Collections.Generic;

namespace Brimstone
{
    /// <summary>
    /// Manager on how items should be created and combined
    /// </summary>
    public interface IItemManager : IDisposable
    {
        /// <summary>
        /// Collection of core definitions to draw from
        /// </summary>
        IItemCore[] ItemCores { get; }

        /// <summary>
        /// Collection of effects to draw from
        /// </summary>
        IEffect[] ItemEffects { get; }

        /// <summary>
        /// Id of the freeze effect, used to determine whether a mace based item can do a freezing hit
        /// </summary>
        int FreezeEffectID { get; }

        /// <summary>
        /// Single set of items for testing purposes - running without this is fastest, as it compiles the game from source
        /// </summary>
        /// <returns>Items generated</returns>
        List<IItem> CreateTestLoot();

        /// <summary>
        /// First loot players have when entering the game in Story mode
        /// </summary>
        /// <returns>A single item new players of level 1 should be able to use</returns>
        List<IItem> CreateStartLoot();

        /// <summary>
        /// Loot for the mid boss area
        /// </summary>
        /// <param name="level">Maximum level of items generated - minimum is always 1</param>
        /// <returns>Usually one item, but may be more</returns>
        List<IItem> CreateMidBossLoot(byte level);

        /// <summary>
        /// The loot with the boss that has to be killed for the game to end - with healing potions so the player can carry on a little further if low on health if they have died.
        /// </summary>
        /// <param name="level">Maximum level of items generated - minimum is always 1</param>
        /// <returns>Usually 1 or 2 items, but may be more</returns>
        List<IItem> CreateEndGameLoot(byte level);

        /// <summary>
        /// This is the specific name given as loot from a trader with potentially better items
        /// </summary>
        /// <param name="level">Maximum level of items generated - minimum is always 1</param>
        /// <returns>Usually 1, 2 or 3 items generated</returns>
        List<IItem> CreateTraderLoot(byte level);

        /// <summary>
        /// The most complicated loot generator with overloads.
        /// </summary>
        /// <param name="level">Maximum level of items generated - minimum is always 1</param>
        /// <param name="minimumItems">This amount of items will always be generated at a minimum</param>
        /// <param name="maximumItems">This amount of items will be safely above the amount of items a unit is allowed to carry (usually 6)</param>
        /// <param name="effectChance">For weapons and armors only, the chance between 0 and 1 that a such an item will have an extra effect other than direct statistic increases</param>
        /// <param name="allowCursed">Because this is used in the story mode, there should be a testable way to disbar this outside of the end game</param>
        /// <returns>Items generated from the source</returns>
        List<IItem> CreateLoot(byte level, byte minimumItems, byte maximumItems, int effectChance, bool allowCursed);

        /// <summary>
        /// General use scroll - such as healing or magic equalisation
        /// </summary>
        /// <param name="level">Quality of the effect - will use low value normally</param>
        /// <param name="effectChance">Chance between 0 and 1 that an extra effect might be applied - with weaker use events like trap loot</param>
        /// <returns>Item to be used</returns>
        IItem CreateScroll(byte level, int effectChance);

        /// <summary>
        /// Create the equippable item that the player holds in the right hand
        /// </summary>
        /// <param name="level">Quality of the item generated</param>
        /// <param name="effectChance">Chance between 0 and 1 that an extra effect will be applied</param>
        /// <returns></returns>
        IItem CreateWeapon(byte level, int effectChance);

        /// <summary>
        /// Item that primarily affects resistance
        /// </summary>
        /// <param name="level">Quality of the item generated</param>
        /// <param name="effectChance">Chance between 0 and 1 that an extra effect will be applied</param>
        /// <returns></returns>
        IItem CreateArmor(byte level, int effectChance);

        /// <summary>
        /// Shield item or spellbook item affecting spell or melee attack accuracy 
        /// </summary>
        /// <param name="level">Quality of the item generated</param>
        /// <param name="effectChance">Chance between 0 and 1 that an extra effect will be applied</param>
        /// <returns></returns>
        IItem CreateOffHand(byte level, int effectChance);

        /// <summary>
        /// Item worn that extends speed statistics, but that does make the player an easier target
        /// </summary>
        /// <param name="level">Quality of the item generated</param>
        /// <param name="effectChance">Chance between 0 and 1 that an extra effect will be applied</param>
        /// <returns></returns>
        IItem CreateHelm(byte level, int effectChance);

        /// <summary>
        /// Item worn that extends dexterity and magic, which works well with helms and weapons.  The most varied effects (such as poison and magic resistance)
        /// </summary>
        /// <param name="level">Quality of the item generated</param>
        /// <param name="effectChance">Chance between 0 and 1 that an extra effect will be applied</param>
        /// <returns></returns>
        IItem CreateAmulet(byte level, int effectChance);

        /// <summary>
        /// Item worn that effects moveseped and still has a little bit of a smattering of extra effects
        /// </summary>
        /// <param name="level">Quality of the item generated</param>
        /// <param name="effectChance">Chance between 0 and 1 that an extra effect will be applied</param>
        /// <returns></returns>
        IItem CreateBoots(byte level, int effectChance);

        /// <summary>
        /// Item that just gives the player a small amount of healing - restoring a chunk of their inventory space when consumed
        /// </summary>
        /// <param name="level">Potency of item at this instance - achieved by varying the trigger time and ammount of healing while retaining the same base healing value</param>
        /// <returns></returns>
        IItem CreateHealingScroll(byte level);
    }
}
