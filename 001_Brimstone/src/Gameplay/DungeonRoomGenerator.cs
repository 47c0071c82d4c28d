using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Simian.Core;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Room generation that will generate a dungeon-like layout for a given seed
    /// </summary>
    public class DungeonRoomGenerator : IRoomGenerator
    {
        #region Const

        /// <summary>
        /// Exclusive upper bounds for the detail sprite grid cell picked for room decorations.
        /// </summary>
        private readonly int _detailMaxX = 10;
        private readonly int _detailMaxY = 5;

        /// <summary>
        /// Width in tiles of every doorway cut between diagonally touching rooms.
        /// </summary>
        private static readonly int _portalSize = 2;

        #endregion

        #region MemberVariables

        private Random _random;
        private int _roomCount;
        private int _minWallLength;
        private int _maxWallLength;
        
        // Graphical effects
        private int _tileset;

        public Point LargestRoomSizeInTiles { get; private set; }

        #endregion

        #region Constructors

        public DungeonRoomGenerator(int roomCount, int tileset, int minWallLengthInTiles, int maxWallLengthInTiles)
        {
            _roomCount = roomCount;
            _minWallLength = minWallLengthInTiles;
            _maxWallLength = maxWallLengthInTiles;

            _tileset = tileset;
        }

        #endregion

        #region Methods - Public

        /// <summary>
        /// Generates rooms for a given seed
        /// </summary>
        public List<IAreaRoom> GenerateRooms(int seed)
        {
            _random = new Random(seed);
            var rooms = GenerateRooms(null, _roomCount, _minWallLength, _maxWallLength);

            AddPortals(ref rooms);
            // Give each room some special sauce
            foreach (var r in rooms)
            {
                //Skip this special purpose room, don't give it special sauce
                if (r.SpecialPurpose)
                    continue;

                var detailsCount = _random.Next(4, 8);
                for (int i = 0; i < detailsCount; i++)
                {
                    r.Details.Add(new AreaSegmentDetail(new Point(_random.Next(_detailMaxX), _random.Next(_detailMaxY)),
                        MathHelper.ToRadians(_random.Next(360)),
                        new Vector2(
                            _random.Next(r.Bounds.Width * Area.AreaScale),
                            _random.Next(r.Bounds.Height * Area.AreaScale))));
                }
                // Each tileset index selects a 128-pixel-wide column of the floor sheet.
                r.FloorTileSetSourceArea = new Rectangle(_tileset * 128, 0, 128, 128);
            }
            return rooms;
        }

        /// <summary>
        /// Breadth-style growth: each considered room tries to attach neighbours, then is accepted.
        /// The loop can return up to roomCount + 1 rooms, or fewer when the layout gets crowded.
        /// </summary>
        protected virtual List<IAreaRoom> GenerateRooms(List<IAreaRoom> startRooms, int roomCount, int minWallLength, int maxWallLength)
        {
            // We begin with a list of initial rooms
            var consideringRooms = startRooms;
            var acceptedRooms = new List<IAreaRoom>(roomCount * 2);

            // Exception: no starting room, generate the first
            if (consideringRooms == null)
            {
                consideringRooms = new List<IAreaRoom>();
                
                // maxWallLength must exceed minWallLength, or Random.Next throws on a negative
                // bound and returns 0 on equal ones.
                var room = new Rectangle(-2, -2, _random.Next(maxWallLength - minWallLength) + minWallLength, _random.Next(maxWallLength - minWallLength) + minWallLength);
                
                consideringRooms.Add(new AreaRoom(room));
            }

            // We land in here and loop until we have enough rooms
            while (consideringRooms.Count > 0 && acceptedRooms.Count() <= roomCount)
            {
                // Pick the first room to consider in this iteration
                var considering = consideringRooms.First();
                consideringRooms.RemoveAt(0);

                // This number indicates how many times this iteration we've tried
                // to generate more rooms.
                var currentIterations = 0;

                // Our goal is to generate more rooms, so keep trying until we have enough rooms.
                // Don't try this forever, 25 times only.
                if (considering.SpecialPurpose == false)
                {  
                    // Up to 25 consecutive failed placements per room; each success resets the
                    // counter.
                    while (consideringRooms.Count + acceptedRooms.Count() < roomCount - 1 && currentIterations < 25)
                    {
                        // Start with a new room that has a random size
                        var newRoom = new AreaRoom(new Rectangle(0, 0, _random.Next(maxWallLength - minWallLength) + minWallLength, _random.Next(maxWallLength - minWallLength) + minWallLength));
                        var newBounds = newRoom.Bounds;

                        // Let's try and place it such that it couches some portion of the room
                        // the new room should ideally be adjacent to the room 'considering'
                        // we begin by picking a side (0: top, 1: bottom, 2: left, 3: right)
                        var directionToTry = _random.Next(4); // calling this, 'q'

                        // First things first, perform an initial placement of the waller according to the range we want to connect with.
                        switch (directionToTry)
                        {
                            // q == 0, top
                            case 0:
                                // Rooms next to special purpose rooms always keep a one-tile gap,
                                // ordinary neighbours get a gap of 0 or 1.
                                newBounds.Y = considering.Bounds.Y - newBounds.Height - (considering.SpecialPurpose ? 1 : _random.Next(0, 2));
                                // The range keeps at least _portalSize tiles of overlap along the
                                // shared side so a doorway can fit.
                                newBounds.X = _random.Next((considering.Bounds.X - (newBounds.Width - _portalSize)), considering.Bounds.X + considering.Bounds.Width - ( _portalSize - 1 ));
                                break;
                            // q == 1, bottom
                            case 1:
                                newBounds.Y = considering.Bounds.Y + considering.Bounds.Height + (considering.SpecialPurpose ? 1 : _random.Next(0, 2));
                                newBounds.X = _random.Next((considering.Bounds.X - (newBounds.Width - _portalSize)), considering.Bounds.X + considering.Bounds.Width - (_portalSize - 1));
                                break;
                            // q == 2, left
                            case 2:
                                newBounds.X = considering.Bounds.X - newBounds.Width - (considering.SpecialPurpose ? 1 : _random.Next(0, 2));
                                newBounds.Y = _random.Next((considering.Bounds.Y - (newBounds.Height - _portalSize)), considering.Bounds.Y + considering.Bounds.Height - ( _portalSize - 1 ));
                                break;
                            // q == 3, right
                            case 3:
                                newBounds.X = considering.Bounds.X + considering.Bounds.Width + (considering.SpecialPurpose ? 1 : _random.Next(0,2));
                                newBounds.Y = _random.Next((considering.Bounds.Y - (newBounds.Height - _portalSize)), considering.Bounds.Y + considering.Bounds.Height - ( _portalSize - 1 ));
                                break;
                        }

                        // save the new, more correct, bounds
                        newRoom.Bounds = newBounds;
                        // This bool flags whether we detect a conflict
                        var conflict = false;

                        // Build a larger bounds to detect corners
                        var newBoundsWithCorners = newRoom.Bounds;
                        // Inflating by one also rejects rooms that only touch another room at a
                        // corner.
                        newBoundsWithCorners.Inflate(1, 1);

                        // Detect conflicts with the rooms we're considering and our accepted rooms
                        if (!conflict)
                            foreach (var r in consideringRooms)
                            {
                                if (newBoundsWithCorners.Intersects(r.Bounds))
                                {
                                    conflict = true;
                                    break;
                                }
                            }

                        if (!conflict)
                            foreach (var r in acceptedRooms)
                            {
                                if (newBoundsWithCorners.Intersects(r.Bounds))
                                {
                                    conflict = true;
                                    break;
                                }
                            }

                        // Update iterations
                        currentIterations++;

                        if (!conflict)
                        {
                            // If no conflict, place the room randomly into the to-be-considered rooms
                            consideringRooms.Insert(
                                _random.Next(0, consideringRooms.Count()),
                                newRoom);

                            // Reset iterations
                            currentIterations = 0;
                        }

                    }
                }
                // Finally, add our spent room to the pile
                acceptedRooms.Add(considering);
            }
            // Return the accepted rooms
            return acceptedRooms;
        }

        #endregion

        #region Methods - Private

        /// <summary>
        /// Cuts a doorway wherever two ordinary rooms sit one tile apart with a long enough shared
        /// side, then adds each doorway as its own room.
        /// </summary>
        private void AddPortals(ref List<IAreaRoom> existingRooms)
        {
            var portals = new List<Rectangle>();
            foreach (var a in existingRooms)
            {
                if (a.SpecialPurpose) continue;

                foreach (var a2 in existingRooms)
                {
                    if (a2.SpecialPurpose)
                        continue;

                    if (a == a2) continue;

                    var alreadyAdded = false;
                    foreach (var i in a.LinkedRooms)
                    {
                        if (i.LinkedRoom == a2)
                        {
                            alreadyAdded = true;
                            break;
                        }
                    }

                    if (alreadyAdded) continue;

                    // Build a larger bounds to detect corners
                    var aCornered = a.Bounds;
                    aCornered.Inflate(1, 1);

                    var a2Cornered = a2.Bounds;
                    a2Cornered.Inflate(1, 1);

                    // Direct intersection
                    if (aCornered.Intersects(a2.Bounds))
                    {
                        a.LinkedRooms.Add(new LinkInformation(a2));
                        a2.LinkedRooms.Add(new LinkInformation(a));
                    } // Corner intersection
                    else if (aCornered.Intersects(a2Cornered))
                    {
                        // find which direction we're supposed to place the portal
                        var calcI = Rectangle.Intersect(aCornered, a2Cornered);

                        // Assign it a portal if possible
                        var potentialPortal = Rectangle.Empty;

                        // Shared strip must be longer than _portalSize + 1 so the doorway keeps a
                        // wall tile at each end; with size 2 that means at least 4.
                        if (calcI.Width == 1 && calcI.Height > _portalSize + 1)
                        {
                            // Intersection on east or west
                            potentialPortal = new Rectangle(calcI.X, calcI.Y + 1 + _random.Next((calcI.Height - (_portalSize + 1))), 1, _portalSize);
                        }
                        else if (calcI.Height == 1 && calcI.Width > _portalSize + 1)
                        {
                            // Intersection on north or south
                            potentialPortal = new Rectangle(calcI.X + 1 + _random.Next((calcI.Width - (_portalSize + 1))), calcI.Y, _portalSize, 1);
                        }

                        // If non-empty, we know we can put a portal!
                        if (!potentialPortal.IsFlat())
                        {
                            var isValidPortal = true;

                            // Before it's considered valid, needs to not interfere with
                            // the wall beside it -- we'll check the a bounds with a
                            // cornering in the direction we created this portal
                            var portalBounds = potentialPortal;
                            // The doorway is grown along its length so two doorways cannot sit
                            // side by side or share an end tile.
                            portalBounds.Inflate(
                                (potentialPortal.Width > potentialPortal.Height) ? 1 : 0,
                                (potentialPortal.Width > potentialPortal.Height) ? 0 : 1);
                            
                            foreach (var p in portals)
                            {
                                if (p.Intersects(portalBounds))
                                {
                                    isValidPortal = false;                                    
                                    break;
                                }
                            }

                            if (isValidPortal)
                            {
                                foreach (var r in existingRooms)
                                {
                                    if (r.Bounds.Intersects(portalBounds))
                                    {
                                        isValidPortal = false;
                                        break;
                                    }
                                }
                            }

                            if (isValidPortal)
                            {
                                a.LinkedRooms.Add(new LinkInformation(a2));
                                a2.LinkedRooms.Add(new LinkInformation(a));
                                portals.Add(potentialPortal);
                            }
                        }
                    }
                }
            }

            foreach (var r in existingRooms)
            {
                // Links served only as a visited mark for this pass and are cleared before the
                // rooms are returned.
                r.LinkedRooms.Clear();
            }

            foreach (var p in portals)
            {
                existingRooms.Add(new AreaRoom(p));
            }
        }

        #endregion
    }
}
