/*
 * Builds the contents of the two boss floors. MidBossEntityGenerator first takes the base class's
 * entity list. It then adds a mid boss and a crystal hand to the first room tagged "midboss", with
 * the boss level scaled by the game's Difficulty. FinalBossRoomGenerator ignores its generation
 * parameters and returns a fixed layout of eleven rooms, every one marked SpecialPurpose. Both
 * generators reach game state through the BrimstoneGame and GameLogic singletons.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Brimstone.Gameplay
{
    public class MidBossEntityGenerator : DungeonEntityGenerator
    {
        public MidBossEntityGenerator(byte floor, List<EntityDistribution> distribution)
            : base(floor, distribution)
        {
        }

        /// <summary>
        /// Returns the base entities plus two extras, or the base list unchanged when no room is
        /// tagged "midboss".
        /// </summary>
        public override List<IEntity> GenerateEntities(List<IAreaRoom> rooms, int seed)
        {
            List<IEntity> entities = base.GenerateEntities(rooms, seed);

            // The boss level grows by 18 per difficulty step. For example, Difficulty 2 gives 2 *
            // 18 + 7 = 43.
            int level = (BrimstoneGame.SingletonReference.Difficulty * 18) + 7;
            foreach (IAreaRoom room in rooms)
            {
                // This is an ordinal, case-sensitive string comparison, and the break below means
                // only the first matching room is populated.
                if (room.UniqueIdentifier == "midboss")
                {
                    IEntity entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.MidBoss, level);
                    // The boss is placed at the room's centre (integer halves of width and
                    // height), shifted 92 units down on Y from the crystal hand.
                    entity.Position = new Vector2(room.Bounds.X + (room.Bounds.Width / 2), room.Bounds.Y + (room.Bounds.Height / 2) + 92);
                    // Target position and rotation are set equal to the current values so the
                    // entity's current and target state agree from the start.
                    entity.TargetPosition = entity.Position;
                    // 66 degrees converts to about 1.152 radians.
                    entity.Rotation = MathHelper.ToRadians(66f);
                    entity.TargetRotation = entity.Rotation;
                    entities.Add(entity);

                    // The crystal hand always uses level 100, whatever the difficulty.
                    IEntity crystalHand = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.CrystalHand, 100);
                    crystalHand.Position = new Vector2(room.Bounds.X + (room.Bounds.Width / 2), room.Bounds.Y + (room.Bounds.Height / 2));
                    crystalHand.TargetPosition = crystalHand.Position;
                    crystalHand.Rotation = 0f;
                    crystalHand.TargetRotation = crystalHand.Rotation;
                    entities.Add(crystalHand);

                    break;
                }
            }

            return entities;
        }
    }

    public class FinalBossRoomGenerator : DungeonRoomGenerator
    {
        /// <summary>
        /// All four base arguments are zero; GenerateRooms below does not use the values it is
        /// given.
        /// </summary>
        public FinalBossRoomGenerator()
            : base(0, 0, 0, 0)
        {
        }

        protected override List<IAreaRoom> GenerateRooms(List<IAreaRoom> startRooms, int roomCount, int minWallLength, int maxWallLength)
        {
            // The layout is a centre column at x 0–6 spanning y 0–20, with left and right wings of
            // three rooms each. An 18-wide exit room sits directly above the column, and a 12-wide
            // room sits above that. Both upper rooms are centred on x = 3. For the nine arena
            // rooms, each floor source rectangle is the room size times 32 pixels, e.g. 6 x 7
            // gives 192 x 224.
            List<IAreaRoom> rooms = new List<IAreaRoom>();

            AreaRoom room = null;

            // centre top, middle, bottom
            room = new AreaRoom(new Rectangle(0, 0, 6, 7));
            room.FloorTileSetSourceArea = new Rectangle(384, 256, 192, 224);
            rooms.Add(room);

            room = new AreaRoom(new Rectangle(0, 7, 6, 6));
            room.FloorTileSetSourceArea = new Rectangle(384, 480, 192, 192);
            // This is the only room given an identifier. It is the middle of the centre column, y
            // 7–13.
            room.UniqueIdentifier = "finalboss";
            rooms.Add(room);

            room = new AreaRoom(new Rectangle(0, 13, 6, 7));
            room.FloorTileSetSourceArea = new Rectangle(384, 672, 192, 224);
            rooms.Add(room);

            // left small
            room = new AreaRoom(new Rectangle(-5, 2, 5, 5));
            room.FloorTileSetSourceArea = new Rectangle(224, 320, 160, 160);
            rooms.Add(room);

            // left middle
            room = new AreaRoom(new Rectangle(-6, 7, 6, 6));
            room.FloorTileSetSourceArea = new Rectangle(192, 480, 192, 192);
            rooms.Add(room);

            // left bottom
            room = new AreaRoom(new Rectangle(-5, 13, 5, 5));
            room.FloorTileSetSourceArea = new Rectangle(224, 672, 160, 160);
            rooms.Add(room);

            // right top
            room = new AreaRoom(new Rectangle(6, 2, 5, 5));
            room.FloorTileSetSourceArea = new Rectangle(576, 320, 160, 160);
            rooms.Add(room);

            // right middle
            room = new AreaRoom(new Rectangle(6, 7, 6, 6));
            room.FloorTileSetSourceArea = new Rectangle(576, 480, 192, 192);
            rooms.Add(room);

            // right bottom
            room = new AreaRoom(new Rectangle(6, 13, 5, 5));
            room.FloorTileSetSourceArea = new Rectangle(576, 672, 160, 160);
            rooms.Add(room);

            // Exit Room
            room = new AreaRoom(new Rectangle(-6, -8, 18, 8));
            room.FloorTileSetSourceArea = new Rectangle(640, 0, 128, 128);
            rooms.Add(room);

            room = new AreaRoom(new Rectangle(-3, -12, 12, 4));
            room.FloorTileSetSourceArea = new Rectangle(640, 0, 128, 128);
            room.SpecialPurpose = true;
            rooms.Add(room);

            // This loop sets the flag on every room in the list, including any that were already
            // set.
            foreach(IAreaRoom r in rooms)
            {
                r.SpecialPurpose = true;
            }

            return rooms;
        }
    }
}
