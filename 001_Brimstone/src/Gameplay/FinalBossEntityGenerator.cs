/*
 * Builds the entities for a final-boss floor: one area transition whose target area ID is the
 * floor number minus one, plus a final boss at the center of each room tagged "finalboss". The
 * exit is always first in the returned list, and a layout with no such room yields only the exit.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    public class FinalBossEntityGenerator : IEntityGenerator
    {
        private int _floor;

        public FinalBossEntityGenerator(int floor)
        {
            this._floor = floor;
        }

        #region IEntityGenerator Members

        /// <summary>
        /// Generates the entities.
        /// </summary>
        /// <param name="rooms">The rooms.</param>
        /// <param name="seed">The seed.</param>
        /// <returns></returns>
        public List<IEntity> GenerateEntities(List<IAreaRoom> rooms, int seed)
        {
            // create list to store the generates entities
            var entities = new List<IEntity>(4);

            var exitEntity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.AreaTransition, this._floor);
            // The exit is placed at a fixed spot scaled by Area.AreaScale, whatever the rooms or
            // seed are, and its target position is set equal to that spot.
            exitEntity.Position = new Vector2(3 * Area.AreaScale, -6 * Area.AreaScale);
            exitEntity.TargetPosition = exitEntity.Position;
            exitEntity.Rotation = 0.0f;
            (exitEntity as IAreaTransition).TargetAreaID = (byte)(this._floor - 1);
            entities.Add(exitEntity);

            // Boss level grows by 18 per difficulty step from a base of 13: difficulty 0 gives 13,
            // and difficulty 2 gives 2 * 18 + 13 = 49.
            var level = (BrimstoneGame.SingletonReference.Difficulty * 18) + 13;
            foreach (var room in rooms)
            {
                // Every matching room gets its own boss, placed at the bounds origin plus half the
                // room's width and height.
                if (room.UniqueIdentifier == "finalboss")
                {
                    var finalBoss = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.FinalBoss, level);
                    finalBoss.Position = new Vector2(room.Bounds.X + (room.Bounds.Width / 2), room.Bounds.Y + (room.Bounds.Height / 2));
                    finalBoss.TargetPosition = finalBoss.Position;
                    // Turns the boss 180 degrees (π radians) and sets its target rotation to
                    // match.
                    finalBoss.Rotation = MathHelper.ToRadians(180.0f);
                    finalBoss.TargetRotation = finalBoss.Rotation;
                    entities.Add(finalBoss);
                }
            }

            return entities;
        }

        #endregion
    }
}
