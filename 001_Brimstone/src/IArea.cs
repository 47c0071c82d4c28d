using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone
{
    /// <summary>
    /// Represents an area that can contain map rooms, hallways and objects that can be navigated around by entities
    /// </summary>
    public interface IArea : IDisposable
    {
        /// <summary>
        /// The unique ID of this Area - ranging from 0 to 255
        /// </summary>
        byte ID { get; }
        
        /// <summary>
        /// Whether the area is currently containing any local players
        /// </summary>
        bool ContainsLocalPlayers { get; }

        /// <summary>
        /// User-specified name of the Area
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Builds the underlying structure of the map, such as rooms and hallways, and populates entities
        /// </summary>
        void Generate();

        /// <summary>
        /// Finalising the creation of the map for use, not necessary if just reading from the network
        /// </summary>
        void Initialize();

        /// <summary>
        /// Reads the initial seed from the network
        /// </summary>
        /// <param name="reader">Packet the data is coming from</param>
        void ReadSeedFromPacket(PacketReader reader);

        /// <summary>
        /// Writes the initial seed to the network
        /// </summary>
        /// <param name="writer">Packet the data will be sent in</param>
        void WriteSeedToPacket(PacketWriter writer);

        /// <summary>
        /// Places an entity into the Area at a random position within the quadrant
        /// </summary>
        /// <param name="entity">Entity to be added (must be initialsed first)</param>
        void AddEntity(IEntity entity);

        /// <summary>
        /// Places an entity into the Area at a specific position
        /// </summary>
        /// <param name="entity">Entity to be added (must be initialised first)</param>
        /// <param name="location">The relative Vector2 position within the map bounds</param>
        void AddEntity(IEntity entity, Vector2 location);

        /// <summary>
        /// Performs a RemoveEntity logic on the Quadrant entity holder
        /// </summary>
        /// <param name="entity">The entity to be removed</param>
        void RemoveEntity(IEntity entity);

        /// <summary>
        /// Performs an action on all the entities in the area - ignores player entities that are not local.  If checkingEntity is not null, and it has an eXPBountyValue, updates PlayerExpValues accordingly.
        /// </summary>
        /// <param name="checkingEntity">Entity which should be ignored (as well as any player object that is not local).  This should be an entity that is being checked against and not just the performer of the action, which is what ForEachEntity used to be.  This is so that the conditional checks are dependant on the actual Player's position.</param>
        /// <param name="actionToPerform">Action to perform</param>
        void ForEachLocalEntity(IEntity checkingEntity, Action<IEntity> actionToPerform);

        /// <summary>
        /// Increases the experience values of all local players by the specified amount
        /// </summary>
        /// <param name="experience">The amount to increase by</param>
        void DistributeExperience(uint experience);

        /// <summary>
        /// Returns the first player entity that is currently alive and within a given range of the specified entity
        /// </summary>
        /// <param name="originEntity">Position and entity the search is from, and should not be returned within a successful search</param>
        /// <param name="range">The maximum distance a found player entity can be from the specific origin position</param>
        /// <param name="checkLineOfSight">Should another entity that has line of sight blocking enabled block a result from being returned?</param>
        /// <returns></returns>
        IEntity GetClosestLivingPlayerEntityInRange(IEntity originEntity, float range, bool checkLineOfSight);

        /// <summary>
        /// Given an origin and a direction, it cycles to find the last position a given entity can both walk to and fit into.
        /// </summary>
        /// <param name="walkingEntity">The entity to check tile walkability against and make sure it fits in the area</param>
        /// <param name="origin">Initial position to cast from</param>
        /// <param name="direction">Direction vector to walk by</param>
        /// <param name="checkRange">Maximum tiles away to check</param>
        /// <returns>Final position of fit walking</returns>
        Vector2 FindLastWalkablePositionInDirection(IEntity walkingEntity, Vector2 origin, Vector2 direction, int checkRange);

        /// <summary>
        /// Checks whether there is an entity that exists within the specified rectangle, except for that identified by the checking ID
        /// </summary>
        /// <param name="checkRect">The absolution bounds to test against for collision intersections</param>
        /// <param name="checkerID">The entity ID that is doing the checking, and thus won't be checked against for collisions</param>
        /// <returns>Whether an entity that is not identified excists that intersects the specified bounds</returns>
        bool AreaIsOccupied(Rectangle checkRect, int checkerID);

        /// <summary>
        /// For a specified entity, removes it from occupied quadrants, and re-adds it in the right place
        /// </summary>
        /// <param name="entity">Entity doing the adjusting and checking</param>
        /// <param name="eventArgs">World changed event data</param>
        void HandleEntityDimensionsChanged(IEntity entity, DimensionsChangedEventArgs eventArgs);

        /// <summary>
        /// Called when an entity dies inside the area - which gives it a chance to queue it for autorelase.
        /// </summary>
        /// <param name="entity">Entity which has died</param>
        void HandleEntityDeath(IEntity entity);

        /// <summary>
        /// Once initialsed, changes a section of the map's field of view tile type - so for instance, walls that block LOC.
        /// </summary>
        /// <param name="area">Source area we're setting</param>
        /// <param name="type">Type of tile</param>
        void SetFieldOfViewTileTypeInArea(Rectangle area, FieldOfViewTileType type);

        /// <summary>
        /// Whether a specified position is currently within the field of view of the current player.
        /// </summary>
        /// <param name="position">Position to check for.</param>
        /// <returns>Result of check.</returns>
        bool FieldOfViewCoversPosition(Vector2 position);

        /// <summary>
        /// Whether a specified position fell into the Area FoV at any previous stage of gameplay.
        /// </summary>
        /// <param name="position">Position to check for.</param>
        /// <returns>Result of check.</returns>
        bool PositionHasBeenRevealed(Vector2 position);

        /// <summary>
        /// Returns whether a linear path is blocked between entityA and entityB.
        /// </summary>
        /// <param name="entityA">First entity to check.</param>
        /// <param name="entityB">Second entity to check.</param>
        /// <returns>Whether there is a clear path between the two.</returns>
        bool CheckLineOfSight(IEntity entityA, IEntity entityB);

        /// <summary>
        /// Create a projectile type object and insert it into the area logic
        /// </summary>
        /// <param name="owner">Entity which owns the projectile</param>
        /// <param name="projectileType">Type of projectile to spawn</param>
        /// <param name="startPosition">Starting position of the projectile</param>
        /// <param name="direction">Direction the projectile should travel in</param>
        void SpawnProjectile(IEntity owner, ProjectileType projectileType, Vector2 startPosition, Vector2 direction);

        /// <summary>
        /// Runs a think method to update any logic that hasn't to be done particularly frequently, and also for potentially large operations.
        /// </summary>
        /// <param name="time">Current game time</param>
        void Think(GameTime time);

        /// <summary>
        /// Called each assigned logic frame
        /// </summary>
        /// <param name="time">Current game time</param>
        void Update(GameTime time);

        /// <summary>
        /// Main rendering pass to the scene
        /// </summary>
        /// <param name="time">Current game time</param>
        /// <param name="focusEntity">Entity currently taking the focus of rendering</param>
        void Render(GameTime time, IEntity focusEntity);

        /// <summary>
        /// Pre render pass where rendering that other entities depend on is performedx
        /// </summary>
        /// <param name="time">Current game time</param>
        /// <param name="focusEntity">Entity currently taking the focus of rendering</param>
        void PrepareRender(GameTime time, IEntity focusEntity);

        /// <summary>
        /// Given a world position, updates the rendering for the map where the composite texture is updated
        /// </summary>
        /// <param name="time">Current game time</param>
        /// <param name="focusPosition">Centre of the map to be created - usually the player an HUD is operated from</param>
        void PrepareMap(GameTime time, Vector2 focusPosition);

        /// <summary>
        /// Renders the explored map based on a focus position
        /// </summary>
        /// <param name="time">Current game time</param>
        /// <param name="focusPosition">Position from which the map will be explored and rendered - usually the player an HUD is operated from</param>
        void RenderMap(GameTime time, Vector2 focusPosition);
    }
}
