/*
 * Turns a list of generated rooms into the entities that populate them, with every random choice
 * drawn from a Random seeded per call. Two distinct rooms that are neither portals nor special
 * purpose become the entry and exit and get area transitions to the previous and next floor. Each
 * portal room gets a door, and every other non-special room gets a torch on a free wall and,
 * unless it is the entry or exit, monsters of one weighted-random type on a jittered grid with at
 * most one container. Monster levels grow with difficulty and floor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// One entry of the spawn table: an entity type and its relative weight.
    /// </summary>
    public struct EntityDistribution
    {
        public EntityTypeKey EntityType;

        /// <summary>
        /// Relative share of this type; its chance of being picked is Weight divided by the sum of
        /// all weights.
        /// </summary>
        public int Weight;

        public EntityDistribution(EntityTypeKey key, int weight)
            : this()
        {
            EntityType = key;
            Weight = weight;
        }
    }

    public class DungeonEntityGenerator : IEntityGenerator
    {
        #region Member Variables

        private Random _random;
        private IGameLogic _parent;
        
        private byte _floor;
        private List<EntityDistribution> _distribution;
        /// <summary>
        /// Sum of all weights, computed once in the constructor; if it is zero, Random.Next(0)
        /// returns 0, no entry matches and SkullImp is used.
        /// </summary>
        private int _totalDistributionWeights;

        /// <summary>
        /// Each floor past the first adds 2.3 to the level before truncation, so floor 3
        /// contributes 1 + 2 × 2.3 = 5.6.
        /// </summary>
        private readonly float _entityLevelIncreasePerFloor = 2.3f;
        
        private readonly int _entityLevelVariation = 2;

        // Tile-based gridding
        private int _entitySpacing = 32;

        #endregion
        #region Constructors

        public DungeonEntityGenerator(byte floor, List<EntityDistribution> distribution)
        {
            _parent = GameLogic.SingletonReference;

            _floor = floor;
            _distribution = distribution;
            
            foreach (var d in _distribution)
            {
                _totalDistributionWeights += d.Weight;
            }
        }

        #endregion
        #region Methods - Public

        public virtual List<IEntity> GenerateEntities(List<IAreaRoom> rooms, int seed)
        {
            // A new Random per call means the same seed replays the same choices for the same
            // rooms.
            _random = new Random(seed);
            var entities = new List<IEntity>(128);

            // Pick an entry room and a different exit room
            var rootRoomIndex = _random.Next(rooms.Count);
            // Requires at least one room that is neither a portal nor special purpose; an empty
            // list throws on rooms[0], and otherwise this loop keeps drawing until it finds one.
            while (CheckIsPortal(rooms[rootRoomIndex]) || rooms[rootRoomIndex].SpecialPurpose)
                rootRoomIndex = _random.Next(rooms.Count);
            var endRoomIndex = rootRoomIndex;
            // Needs a second qualifying room as well, because the exit must differ from the entry.
            while (endRoomIndex == rootRoomIndex || CheckIsPortal(rooms[endRoomIndex]) || rooms[endRoomIndex].SpecialPurpose)
                endRoomIndex = _random.Next(rooms.Count);

            for (var i = 0; i < rooms.Count; i++)
            {
                var n = rooms[i];

                // Skip entity generation for special purpose rooms
                if (n.SpecialPurpose)
                    continue;

                // It's a portal or too small for other entities to exist
                if (CheckIsPortal(n))
                {
                    // Door level is fixed at 1, and the door sits at the portal's center.
                    var d = _parent.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Door, 1);
                    var pos = new Vector2(n.Bounds.X + n.Bounds.Width / 2, n.Bounds.Y + n.Bounds.Height / 2);
                    d.Position = pos;
                    d.TargetPosition = pos;
                    // A portal taller than it is wide lies in a vertical wall, so the door is
                    // turned 90 degrees.
                    if (n.Bounds.Height > n.Bounds.Width)
                    {
                        // Rotate door to vertical position
                        d.Rotation = MathHelper.ToRadians(90);
                        d.TargetRotation = MathHelper.ToRadians(90);
                    }

                    entities.Add(d);
                } else {
                    // Light generation
                    var randomSide = _random.Next(4);
                    var torch = _parent.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Torch, 1);
                    // side starts at a random wall and advances clockwise, so at most four walls
                    // are tried and a room where none fits gets no torch.
                    var side = randomSide;
                    var didSpawnTorch = false;
                
                    while (!didSpawnTorch)
                    {
                        var roomForTorch = Rectangle.Empty;
                        // Each wall tried sets only its own offset, so both start from 0.
                        var xOffset = 0;
                        var yOffset = 0;

                        switch (side)
                        {
                            case 0:  // Placing on top
                                // A zero-size rectangle at the middle of the chosen wall; the
                                // matching offset moves the torch 14 units into the room.
                                roomForTorch = new Rectangle(n.Bounds.Left + n.Bounds.Width / 2, n.Bounds.Top, 0, 0);
                                yOffset = 14;
                                break;

                            case 1:  // Placing on right
                                roomForTorch = new Rectangle(n.Bounds.Right, n.Bounds.Top + n.Bounds.Height / 2, 0, 0);
                                xOffset = -14;
                                break;

                            case 2:  // Placing on bottom
                                roomForTorch = new Rectangle(n.Bounds.Left + n.Bounds.Width / 2, n.Bounds.Bottom, 0, 0);
                                yOffset = -14;
                                break;

                            case 3:  // Placing on left
                                roomForTorch = new Rectangle(n.Bounds.Left, n.Bounds.Y + n.Bounds.Height / 2, 0, 0);
                                xOffset = 14;
                                break;
                        }

                        // The probe is inflated 20 across the wall and a further 16 along it, so a
                        // torch is only placed where no neighbouring room or doorway touches that
                        // stretch of wall.
                        roomForTorch.Inflate(20 + (xOffset == 0 ? 16 : 0), 20 + (yOffset == 0 ? 16 : 0));                    
                        var checkValidPlacement = true;
                        foreach (var otherRoom in rooms) {
                            if (otherRoom != n) {
                                if (otherRoom.Bounds.Intersects(roomForTorch)) {
                                    checkValidPlacement = false;
                                }
                            }
                        }

                        // Torch fits
                        if (checkValidPlacement) {
                            // Rotation is 180 degrees on the top wall and 90 more for each later
                            // side, up to 450 for the left.
                            torch.Rotation = MathHelper.ToRadians(180 + 90 * side);
                            // Undoing the inflate puts the torch 14 inside the wall and 16 short
                            // of its midpoint: for the top wall, X ends at midX − 36 + 20 = midX −
                            // 16 and Y at top − 20 + 20 + 14 = top + 14.
                            torch.Position = new Vector2(roomForTorch.X + 20 + xOffset, roomForTorch.Y + 20 + yOffset);
                            torch.TargetRotation = torch.Rotation;
                            torch.TargetPosition = torch.Position;

                            entities.Add(torch);
                            didSpawnTorch = true;
                        }

                        // Rotate clockwise and try again...
                        if (++side >= 4)
                            side = 0;

                        // ... until we're back where we started
                        if (side == randomSide)
                            break;
                    }
                    // Door or return to town
                    if (rootRoomIndex == i || endRoomIndex == i) 
                    {
                        var transition = _parent.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.AreaTransition, 1);
                        // The entry leads to floor − 1 and the exit to floor + 1; the byte cast
                        // wraps, so on floor 0 the entry targets 255.
                        if (rootRoomIndex == i)
                        {
                            ((IAreaTransition)transition).TargetAreaID = (byte)(_floor - 1);
                        }
                        else
                        {
                            ((IAreaTransition)transition).TargetAreaID = (byte)(_floor + 1);
                        }
                        transition.Position = new Vector2(n.Bounds.X + n.Bounds.Width / 2, n.Bounds.Y + n.Bounds.Height / 2);
                        transition.TargetPosition = transition.Position;
                        transition.Rotation = 0.0f;
                        transition.TargetRotation = transition.Rotation;
                        entities.Add(transition);

                        // On floor 2 the exit room also gets an UnaccountedWarrior offset by (−64,
                        // 64) from the transition.
                        if (endRoomIndex == i && _floor == 2)
                        {
                            var warrior = _parent.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.UnaccountedWarrior, 1);
                            warrior.Position = transition.Position + new Vector2(-64, 64);
                            warrior.TargetPosition = warrior.Position;
                            warrior.Rotation = 0.0f;
                            warrior.TargetRotation = 0.0f;
                            entities.Add(warrior);

                        } 
                    }

                    // Enemy generation
                    else
                    {
                        // Pick random monster type based on distribution weights
                        var randomDistributionWeight = _random.Next(_totalDistributionWeights);
                        // Cumulative walk over the weights: with weights 3 and 1 (total 4), rolls
                        // 0 to 2 pick the first type and roll 3 the second. One type is chosen per
                        // room and shared by every monster in it.
                        var totalDistributionWeightsLocal = 0;
                        var chosenType = EntityTypeKey.SkullImp;                    
                        foreach (var d in _distribution)
                        {
                            totalDistributionWeightsLocal += d.Weight;
                            if (randomDistributionWeight < totalDistributionWeightsLocal)
                            {
                                chosenType = d.EntityType;
                                break;
                            }
                        }

                        var nonPlayerEntitiesWithAffix = 0;
                        // The affix cap is drawn once per room: difficulty 0 allows 0 or 1 affixed
                        // monsters, difficulty 1 up to 3.
                        var randomNonPlayerEntitiesWithAffixLimit = _random.Next((BrimstoneGame.SingletonReference.Difficulty + 1) * 2);  // +1 compensates for it starting at 0
                        var containersSpawned = 0;
                        // Occasionally, leave the room empty

                        if (_random.Next(50) != 0)
                        {
                            // About one room in fifty is left empty by the check above; otherwise
                            // up to five placements are made, and each counts even if no entity
                            // results.
                            var entitiesPlaced = 0;
                            var maxEntities = 5;
                            // Grid cells start 96 units in from the room's left and stop 96 short
                            // of its width, stepping 32 or 64 since Random.Next(1, 3) returns 1 or
                            // 2; a room 192 or less wide gets nothing.
                            for (int xCoord = _entitySpacing * 3; xCoord < n.Bounds.Width - _entitySpacing * 3 && entitiesPlaced < maxEntities; xCoord += _entitySpacing * _random.Next(1, 3))
                            {
                                // The y axis uses the same margins and steps; the five-placement
                                // cap is checked in both loops, so filling can stop partway down a
                                // column.
                                for (int yCoord = _entitySpacing * 3; yCoord < n.Bounds.Height - _entitySpacing * 3 && entitiesPlaced < maxEntities; yCoord += _entitySpacing * _random.Next(1, 3))
                                {
                                    // Do actual entity setup here
                                    IEntity placedEntity = null;
                                    // Example: difficulty 1 on floor 3 with a variation roll of 1
                                    // gives 18 + (int)(1 + 4.6 + 1) = 18 + 6 = 24.
                                    var placedEntityLevel = BrimstoneGame.SingletonReference.Difficulty * 18 + (int)(1 + (_floor - 1) * this._entityLevelIncreasePerFloor + _random.Next(this._entityLevelVariation));
                                    // One roll in four yields a container, but only the first per
                                    // room; later hits fall through to a monster.
                                    if (_random.Next(4) == 1 && containersSpawned < 1)
                                    {
                                        placedEntity = this._parent.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Container, placedEntityLevel);
                                        containersSpawned++;
                                    }
                                    else
                                    {
                                        var useCreatureModifier = false;
                                        // While under the room's cap, one roll in three gives a
                                        // monster a random creature modifier and one extra level.
                                        if (nonPlayerEntitiesWithAffix < randomNonPlayerEntitiesWithAffixLimit && _random.Next(3) == 1)
                                        {
                                            useCreatureModifier = true;
                                            
                                            nonPlayerEntitiesWithAffix++;
                                            placedEntityLevel = placedEntityLevel + 1;
                                        }

                                        placedEntity = this._parent.EntityManager.CreateNonPlayerEntityFromNew(chosenType, placedEntityLevel);
                                        if (useCreatureModifier)
                                        {
                                            // The index is drawn from [0, CreatureModifierCount)
                                            // and cast to byte.
                                            var chosenCreatureAffixIndex = (byte)_random.Next(GameLogic.SingletonReference.EntityManager.CreatureModifierCount);

                                            placedEntity.CreatureModifierID = chosenCreatureAffixIndex;
                                        }
                                    }

                                    if (placedEntity != null)
                                    {
                                        // Jitter of −16 to 15 units on each axis, from
                                        // Random.Next(32) − 16.
                                        var variation = new Vector2(_random.Next(_entitySpacing) - _entitySpacing / 2, _random.Next(_entitySpacing) - _entitySpacing / 2);
                                        var position = new Vector2(n.Bounds.X + xCoord, n.Bounds.Y + yCoord) + variation;

                                        var rotation = 0.0f;
                                        // Containers face one of the four right angles; creatures
                                        // get any whole degree.
                                        if (placedEntity.EntityType == EntityTypeKey.Container)
                                            rotation = _random.Next(4) * MathHelper.ToRadians(90.0f);
                                        else
                                            rotation = MathHelper.ToRadians(_random.Next(360));

                                        placedEntity.Position = position;
                                        placedEntity.TargetPosition = placedEntity.Position;
                                        placedEntity.Rotation = rotation;
                                        placedEntity.TargetRotation = placedEntity.Rotation;

                                        entities.Add(placedEntity);
                                    }

                                    entitiesPlaced++;
                                }
                            }
                        }
                    }
                }
            }
            return entities;
        }

        /// <summary>
        /// A room under four AreaScale units in width or height counts as a portal, both for door
        /// placement and to keep the entry and exit out of such rooms.
        /// </summary>
        private bool CheckIsPortal(IAreaRoom room)
        {
            return room.Bounds.Width < 4 * Area.AreaScale || room.Bounds.Height < 4 * Area.AreaScale;
        }
        #endregion
    }

}
