/*
 * Defines the Manticore creature. The constructor sets fixed speeds, attributes that scale with
 * level, a 32 by 32 bound and a physical projectile attack. Initialize maps each animation key to
 * a block of sprite cells before running the base initialization. TriggerSound gives a clip only
 * to the death sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Brimstone.Gameplay
{
    public class ManticoreEntity : CreatureEntity
    {
        #region Public Properties
        public override EntityTypeKey EntityType { get { return Brimstone.EntityTypeKey.Manticore; } }
        #endregion Public Properties

        #region Public Constructors
        public ManticoreEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            this.Name = "Manticore";
            
            // The speed statistics are the same at every level; only the four attributes below
            // depend on level.
            SetStatisticBase(Statistic.MoveSpeed, 50);
            SetStatisticBase(Statistic.AttackSpeed, 60);
            SetStatisticBase(Statistic.CastSpeed, 30);
            SetStatisticBase(Statistic.RangedSpeed, 30);
            
            // Strength and Toughness grow at twice the level: level 5 gives Strength 10, Dexterity
            // 5, Toughness 10 and Magic 5.
            SetStatisticBase(Statistic.Strength, (ushort)(level * 2));
            SetStatisticBase(Statistic.Dexterity, (ushort)(level));
            SetStatisticBase(Statistic.Toughness, (ushort)(level * 2));
            SetStatisticBase(Statistic.Magic, (ushort)level);

            BoundsSize = new Point(32, 32);
            
            this.AttackMode = AttackType.ProjectilePhysical;
        }
        #endregion Public Constructors
        
        #region Public Methods
        public override void Initialize()
        {
            int startX = 20;
            // A creature with a modifier ID uses a variant drawn three rows lower, so every area
            // below shifts down together.
            int startY = 4 + (CreatureModifierID.HasValue ? 3 : 0);

            // Same slot layout as the other stationary creatures. Attack and Cast share
            // their frames, and Dead is the last frame of Dying.
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(startX + 1, startY + 0, 1, 1));
            
            // Rectangles are in sprite cells, and the width is the number of frames along the row:
            // Walk uses four frames starting at the sheet column.
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(startX + 0, startY + 0, 4, 1));
            
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(startX + 0, startY + 1, 3, 1));
            
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(startX + 0, startY + 1, 3, 1));
            
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(startX + 0, startY + 2, 1, 1));
            
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(startX + 0, startY + 2, 5, 1));
            
            // Column offset 4 is the fifth and final frame of the five-frame Dying row.
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(startX + 4, startY + 2, 1, 1));
            
            base.Initialize();
        }

        public override void TriggerSound(GameEntitySounds soundKey)
        {
            // Only Death produces a sound; every other key falls through and plays nothing.
            switch (soundKey)
            {
                case GameEntitySounds.Death:
                    // This calls the string overload, which plays a named clip, so it does not
                    // recurse.
                    TriggerSound("splat");
                    break;
            }
        }
        #endregion Public Methods
    }
}
