using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone
{
    /// <summary>
    /// An entity of any type within a map area, which can be a creature, a player, a static object or an item.
    /// </summary>
    public interface IEntity : IDisposable, IAnimatedSprite
    {
        /// <summary>
        /// Special attack issued by player and creature entities with the MagicActionMode
        /// </summary>
        MagicActionType MagicType { get; set; }
        
        #region Key Information/Abilities

        /// <summary>
        /// Whether this entity represents a player.
        /// </summary>
        bool IsPlayer { get; }

        /// <summary>
        /// Whether this entity is a creature.
        /// </summary>
        bool IsCreature { get; }

        /// <summary>
        /// Whether this entity is an object.
        /// </summary>
        bool IsObject { get; }

        /// <summary>
        /// Whether this entity is dead or not.
        /// </summary>
        bool IsDead { get; }

        /// <summary>
        /// Whether this entity is unique - and thus elligible to drop quest related loot.
        /// </summary>
        bool IsUnique { get; }

        /// <summary>
        /// Whether this entity is currently doing something it shouldn't be interrupted from.
        /// </summary>
        bool IsPerformingCriticalAction { get; }

        /// <summary>
        /// If this object type is usable, then describes the action accordingly.
        /// </summary>
        string UseContextTip { get; }

        #endregion

        /// <summary>
        /// The name of the entity
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Returns the full version of the name, including the modifier and identity.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Text descriptor of the entity, for use in display purposes.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Ambient light colour emitted by this entity.
        /// </summary>
        Color Light { get; set; }

        /// <summary>
        /// The unique identity type of what kind of entity this one is.
        /// </summary>
        EntityTypeKey EntityType { get; }

        /// <summary>
        /// Unique ID identifying a given entity instance
        /// </summary>
        ushort ID { get; }

        /// <summary>
        /// Bounds of the entity, relating to its position - is always centralised, and is therefore like a radius
        /// </summary>
        Rectangle RelativeBounds { get; }

        /// <summary>
        /// Optional collision area that may not contact other entities for purposes of avoiding other collision bounds
        /// </summary>
        Rectangle RelativeBoundsException { get; }

        /// <summary>
        /// Whether the entity currently resides within an area
        /// </summary>
        byte? AreaID { get; set; }

        /// <summary>
        /// Another entity being targeted for something - can be used for follow behaviour or similar
        /// </summary>
        IEntity TargetEntity { get; set; }

        /// <summary>
        /// Sort value in terms of where the entity should be rendered on the screen
        /// </summary>
        float RenderSortValue { get; }

        /// <summary>
        /// The entity doesn't allow for optical collisions - and thus, will block LOC
        /// </summary>
        bool BlocksLineOfSight { get; set; }

        /// <summary>
        /// The entity will always be visible in FoV, as this may not be appropriate for certain objects
        /// </summary>
        bool AlwaysVisible { get; set; }

        /// <summary>
        /// Position in terms of rendering and collision
        /// </summary>
        Vector2 Position { get; set; }

        /// <summary>
        /// Was used for lerping over network update boundaries - may be obsolete now.
        /// </summary>
        Vector2 TargetPosition { get; set; }

        /// <summary>
        /// Rotation that maybe used in the source texture and needs to be tracked
        /// </summary>
        float Rotation { get; set; }

        /// <summary>
        /// Unused - was for lerping over network update boundaries
        /// </summary>
        float TargetRotation { get; set; }

        /// <summary>
        /// The level (or quality) of the item, specifically for potion items
        /// </summary>
        byte Level { get; set; }

        /// <summary>
        /// Unique indentifer of a creature modifier, where a creature is given modified statistics rather than having a unique entity type
        /// </summary>
        byte? CreatureModifierID { get; set; }

        /// <summary>
        /// Actual "health" of the entity, standing in as the same property type but named more specifically
        /// </summary>
        ushort CurrentLife { get; set; }

        /// <summary>
        /// Operates as a lerp - the true target of where the entity is going to end up as their health - the method the status bar uses to make the adjustment.
        /// </summary>
        ushort TargetLife { get; }

        /// <summary>
        /// Percentage of current life to maximum life - the foundation of the progress bar giving a real time status
        /// </summary>
        float CurrentLifeAsPercentage { get; }

        /// <summary>
        /// Unused - for lerping over the network
        /// </summary>
        float TargetLifeAsPercentage { get; }

        /// <summary>
        /// Initialises the entity - never to be called outside of a "CreateX" area in the entity manager.  Is when the statistics will initially be calculated.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Whether the current entity needs a Think update performed - usually called when an entity has died, or a key state has changed
        /// </summary>
        /// <param name="time">Game time to test against</param>
        /// <returns>Whether a think update needs to be performed</returns>
        bool RequiresThink(GameTime time);

        /// <summary>
        /// Updates timings that don't need to be performed frequently, or when a key state has changed.
        /// </summary>
        /// <param name="time">Simulated Game time passed down</param>
        void Think(GameTime time);

        /// <summary>
        /// Tells entities that have use methods to perform their logic.  Is only possible when meeting range requirements and other circumstances of the actions
        /// </summary>
        /// <param name="user">Entity performing the use action</param>
        EntityUseResponse Use(IEntity user);

        /// <summary>
        /// Collection of stuff to wrap up using an entity - as talking to somebody may render the entity unuseable in the future - and usually goes with Use.
        /// </summary>
        void EndUse();

        /// <summary>
        /// Main logic loop update
        /// </summary>
        /// <param name="time">Simulated game time</param>
        void Update(GameTime time);

        /// <summary>
        /// Main rendering pass.
        /// </summary>
        /// <param name="time">Current normal game time</param>
        /// <param name="renderPass">Which pass the system is attempting to do at this moment</param>
        void Render(GameTime time, RenderPass renderPass);

        /// <summary>
        /// Occurs when the system believes the entity should have a sound triggered - and will need to look up a sound bank to find what the sound should be
        /// </summary>
        /// <param name="soundKey">The type of sound that should be played</param>
        void TriggerSound(GameEntitySounds soundKey);

        /// <summary>
        /// Applies a view specific effect and removes it after a time limit elapses
        /// </summary>
        /// <param name="effectID">Unique ID of the effect to apply</param>
        /// <param name="level">Quality of the effect</param>
        /// <param name="duration">Length of the application</param>
        void ApplyTemporaryEffect(int effectID, int level, double duration);

        /// <summary>
        /// Performed by certain entities to change areas - performed by a transition entity that the caller is currently touching.
        /// </summary>
        /// <param name="areaID">Destination area</param>
        /// <param name="location">Destination position</param>
        void ThinkAreaTransition(byte areaID, Vector2 location);

        #region Network

        /// <summary>
        /// Send a specific packet reliability to a specific player
        /// </summary>
        /// <param name="packetType">Network syncroniser type of the packet</param>
        /// <param name="isCritical">Whether the packet needs to be performed, and will assert a stream of resends</param>
        /// <param name="recipient">The receiving player, or null for every remote player</param>
        /// <returns>Whether the packet was successfully written to the packet</returns>
        bool SendPacket(NetworkDataType packetType, bool isCritical, NetworkGamer recipient = null);

        /// <summary>
        /// Receives network data which the engine has determined should be sent to this entity
        /// </summary>
        /// <param name="packetType">Network syncroniser type of the packet</param>
        /// <param name="writer">The packet content this application is interested in</param>
        /// <returns>Whether successful writing has occurred</returns>
        bool WritePacket(NetworkDataType packetType, PacketWriter writer);

        /// <summary>
        /// Receives data from the packet content this entity is interested in
        /// </summary>
        /// <param name="packetType">Network syncroniser type of the packet</param>
        /// <param name="reader">Coontent being transmitted from the application</param>
        /// <returns>Whether reading was successful</returns>
        bool ReadPacket(NetworkDataType packetType, PacketReader reader);
        #endregion

        #region Statistics - Poison and Freeze

        /// <summary>
        /// Compound amount of the statistic - summed up from the base value and all the buffs applied
        /// </summary>
        /// <param name="statistic">Statistic type to retrieve</param>
        /// <returns>Final value of the statistic</returns>
        ushort GetStatisticTotal(Statistic statistic);

        /// <summary>
        /// Unbuffed form of the statistic
        /// </summary>
        /// <param name="statistic">Statistic type to retrieve</param>
        /// <returns>Core base of the stat, not affected by any bonuses</returns>
        ushort GetStatisticBase(Statistic statistic);

        /// <summary>
        /// Returns the specific effect to the statistic value
        /// </summary>
        /// <param name="statistic">Statistic type to retrieve</param>
        /// <returns>Sum of all the effects</returns>
        int GetStatisticEffect(Statistic statistic);

        /// <summary>
        /// Manually sets the base value of a statistic - will rebuild all of the derived statistics when this is done
        /// </summary>
        /// <param name="statistic">Statistic to set</param>
        /// <param name="value">Value to assert</param>
        void SetStatisticBase(Statistic statistic, ushort value);

        /// <summary>
        /// Sets the base value of an effect to a statistic - effects encompasses certain conditions such as "frozen", which can be set externally
        /// </summary>
        /// <param name="statistic">Statistic to adjust</param>
        /// <param name="value">Value to set</param>
        void SetStatisticEffect(Statistic statistic, int value);
        /// <summary>
        /// Adds to the current effect value, whereas SetStatisticEffect replaces it.
        /// </summary>
        void AddStatisticEffect(Statistic statistic, int value);

        /// <summary>
        /// Gains life value over a period of time - denoted by paramater name LifeRegeneration usually
        /// </summary>
        /// <param name="lifeGain">Amount to add</param>
        void GainLifeOverTime(ushort lifeGain);

        /// <summary>
        /// Factors in normal resistance to the amount of damage an attack would cause, then applies it.
        /// </summary>
        /// <param name="damage">Amount to remove</param>
        void TakeDamage(ushort damage);
        #endregion
    }
}
