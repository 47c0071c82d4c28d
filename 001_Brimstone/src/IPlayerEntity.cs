using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone
{
    /// <summary>
    /// Entity that is playable by a user and contains extended information about their level, experience and preferences
    /// </summary>
    public interface IPlayerEntity : IEntity, IAnimatedSprite, IDisposable
    {
        /// <summary>
        /// Whether this entity instance is used by a local player
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Whether this entity instance is used by a locally held player, and therefore playing on the machine whose application it is currently in
        /// </summary>
        bool IsLocal { get; }

        /// <summary>
        /// Transient state updated with data changes to player - but not currently used
        /// </summary>
        bool IsSaving { get; }

        /// <summary>
        /// The gamer for Xbox Live component, which helps with determination of player of various actions, turn order, gamer cards...
        /// </summary>
        NetworkGamer AssociatedGamer { get; }
        #region Experience, Levelling & Abilities
        /// <summary>
        /// The amount of experience a player has, which is more than the valued gained from one creature kill
        /// </summary>
        uint CurrentEXP { get; }

        /// <summary>
        /// The amount of experience an entity has trended towards gaining.  Represents a ceiling to the CurrentEXP
        /// </summary>
        uint TargetEXP { get; }

        /// <summary>
        /// Depending on settings, each level a player achieves will give them an amount of points to boost their accuracy, damage, resistance or speed.
        /// </summary>
        int UnallocatedAbilityPoints { get; }

        /// <summary>
        /// Normally called on level up - converts items that will automatically identify to work as such.
        /// </summary>
        void IdentifyAllItems();
        #endregion

        #region Inventory & Equipment
        /// <summary>
        /// Whether there are the maximum amount of items possible in the inventory
        /// </summary>
        bool InventoryIsFull { get; }

        /// <summary>
        /// What the current limit of items an entity is allowed to hold will be, based on its statistics.
        /// </summary>
        int MaxOwnedItems { get; }

        /// <summary>
        /// Collection of items the entity has - including those that are equipped or dequipped
        /// </summary>
        List<IItem> OwnedItems { get; }

        /// <summary>
        /// The specifically equipped item collection
        /// </summary>
        IItem[] EquippedItems { get; }

        /// <summary>
        /// Value of game currency the player currently possesses
        /// </summary>
        int Gold { get; }
        #endregion

        /// <summary>
        /// Renders extra UI stuff for the player to know their status
        /// </summary>
        /// <param name="time">Current game time</param>
        void RenderAssociatedView(GameTime time);

        /// <summary>
        /// Adds experience to the target experience value, which will instantly level a player up if the condition allows, and the main game logic will respond to this.
        /// </summary>
        /// <param name="experienceGain">Amount of experience to award to the player</param>
        void GainEXP(uint experienceGain);

        /// <summary>
        /// Saves all the entity's core needs as a blob so it can be easily comitted to a storage container to file data, or hard disk.
        /// </summary>
        /// <param name="stream">Writable stream to send player state values to</param>
        void WriteToStream(Stream stream);

        /// <summary>
        /// When given a readable stream of data, will set the player to a state equivalent to that which was saved
        /// </summary>
        /// <param name="stream">Stream to read from, such as file data</param>
        void ReadFromStream(Stream stream);

        /// <summary>
        /// Given an appearance ID, tells the entity which animation sequence it should use to render it's figure
        /// </summary>
        /// <param name="appearanceID">Index of the animationframe stream</param>
        void SetAppearance(byte appearanceID);

        /// <summary>
        /// Given an item, attempts to put it in the inventory
        /// </summary>
        /// <param name="item">Item to offer to the player</param>
        /// <returns>Whether the item was successfully added</returns>
        bool TryGiveItem(IItem item);

        /// <summary>
        /// Explicitly removes a given item from the items collection
        /// </summary>
        /// <param name="item">Item to remove</param>
        void RemoveItem(IItem item);

        /// <summary>
        /// Determines whether an item is currently equipped
        /// </summary>
        /// <param name="item">Item to check</param>
        /// <returns>Whether the item has been equipped</returns>
        bool IsEquipped(IItem item);

        /// <summary>
        /// Equips an item from the inventory
        /// </summary>
        /// <param name="item">Item to equip, provided it is currently in the inventory</param>
        void EquipItem(IItem item);

        /// <summary>
        /// De-equips a target item if it is currently equipped
        /// </summary>
        /// <param name="item">Item to de-equip if it is currently equipped</param>
        void DequipItem(IItem item);

        /// <summary>
        /// A little help for the players in cases where they only have cursed items equipped and all unable to move, it just de-equips them all en-mass
        /// </summary>
        void DequipAllCursedItems();

        /// <summary>
        /// Given an item in the inventory, applies it's effects to the player (without it also being equipped) - and will remove it from their inventory and destroy it unless it's reusable.
        /// </summary>
        /// <param name="item">Item that is usable</param>
        /// <returns>Whether it the item given could be used successfully.</returns>
        bool ConsumeItem(IItem item);

        /// <summary>
        /// Attempts to deduct a fixed game currency amount from their current amount
        /// </summary>
        /// <param name="amount">Amount to remove if the position allows</param>
        /// <returns>Whether the transaction was successful</returns>
        bool TakeGold(int amount);

        /// <summary>
        /// Adds gold at the specified value
        /// </summary>
        /// <param name="amount">Amount of gold to give to the player</param>
        void GiveGold(int amount);
    }
}
