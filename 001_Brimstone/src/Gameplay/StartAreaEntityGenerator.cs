/*
 * Places the fixed set of entities for the start area: a portal, two area transitions, twelve
 * torches, the Magister and the Trader, 17 in all. Each one is created through the entity manager,
 * which registers it by ID in creation order. It is then positioned in units scaled by
 * Area.AreaScale, with its target position copied from its position. The caller receives the same
 * entities in a list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Brimstone.Gameplay
{
    public class StartAreaEntityGenerator : IEntityGenerator
    {
        public StartAreaEntityGenerator() { }

        #region IEntityGenerator Members

        public List<IEntity> GenerateEntities(List<IAreaRoom> rooms, int seed)
        {
            List<IEntity> generatedEntities = new List<IEntity>(4);

            IEntity entity;

            //  Create a portal
            entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Portal, 1);
            entity.Position = new Vector2(-4 * Area.AreaScale, -4 * Area.AreaScale);
            entity.TargetPosition = entity.Position; entity.Rotation = entity.TargetRotation = 0;
            generatedEntities.Add(entity);


            //  Transition to the graveyard
            entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.AreaTransition, 1);
            // The cast below relies on the AreaTransition key building an IAreaTransition.
            // AreaManager gives out area IDs in creation order, so 1 is the second area created.
            entity.Position = new Vector2(0f, -19 * Area.AreaScale);
            entity.TargetPosition = entity.Position; entity.Rotation = 0;
            (entity as IAreaTransition).TargetAreaID = 1;
            generatedEntities.Add(entity);

            //  Transition back to safeTown
            entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.AreaTransition, 1);
            entity.Position = new Vector2(0f, 3 * Area.AreaScale);
            entity.TargetPosition = entity.Position; entity.Rotation = 0;
            (entity as IAreaTransition).TargetAreaID = 0;
            generatedEntities.Add(entity);

            //  Torches
            for (int sign = 0; sign < 2; sign++)
            {
                for (int row = 0; row < 2; row++)
                {
                    entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Torch, 1);
                    // Outer torches: sign 0 puts them at x -6.6 and sign 1 at x 6.6, at y -11 and
                    // -5. They face 90 degrees on the left and 270 on the right.
                    entity.Position = new Vector2((-6.6f + sign * 13.2f) * Area.AreaScale, (-11 + row * 6) * Area.AreaScale);
                    entity.TargetPosition = entity.Position;
                    entity.Rotation = MathHelper.ToRadians(sign > 0 ? 270 : 90);
                    entity.TargetRotation = entity.Rotation;
                    generatedEntities.Add(entity);

                    entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Torch, 1);
                    // Inner torches stand at x -4.6 or 4.6 and y -16 or 0, with the same facing;
                    // the two loops give eight torches.
                    entity.Position = new Vector2((-4.6f + sign * 9.2f) * Area.AreaScale, (-16 + row * 16) * Area.AreaScale);
                    entity.TargetPosition = entity.Position;
                    entity.Rotation = MathHelper.ToRadians(sign > 0 ? 270 : 90);
                    entity.TargetRotation = entity.Rotation;
                    generatedEntities.Add(entity);
                }
            }
            //  Top corners
            for (int col = 0; col < 2; col++)
            {
                for (int row = 0; row < 2; row++)
                {
                    entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Torch, 1);
                    // Corner torches stand at x -4.6 or 4.6, with y -23.6 for row 0 or 7.6 for row
                    // 1.
                    entity.Position = new Vector2((-4.6f + col * 9.2f) * Area.AreaScale, (-23.6f + row * 31.2f) * Area.AreaScale);
                    entity.TargetPosition = entity.Position;
                    // For columns 0 and 1, row 0 gives 315 and 405 degrees (45 after a full turn),
                    // and row 1 gives 135 and 225.
                    entity.Rotation = MathHelper.ToRadians(135f + col * 90f + (1 - row) * 180f);
                    entity.TargetRotation = entity.Rotation;
                    generatedEntities.Add(entity);
                }
            }

            //  Create the Magister
            entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Magister, 100);
            // The Magister and Trader are created at level 100, with the Magister facing 180
            // degrees.
            entity.Position = new Vector2(0f, -10 * Area.AreaScale);
            entity.TargetPosition = entity.Position; entity.Rotation = entity.TargetRotation = MathHelper.ToRadians(180);
            generatedEntities.Add(entity);

            //  Create the Trader
            entity = GameLogic.SingletonReference.EntityManager.CreateNonPlayerEntityFromNew(EntityTypeKey.Trader, 100);
            entity.Position = new Vector2(4.5f * Area.AreaScale, -12 * Area.AreaScale);
            entity.TargetPosition = entity.Position;
            entity.Rotation = entity.TargetRotation = MathHelper.ToRadians(220);
            generatedEntities.Add(entity);



            return generatedEntities;
        }

        #endregion
    }
}
