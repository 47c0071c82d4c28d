using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// An enemy entity specifically designed to be fodder for the player.
    /// </summary>
    /// <remarks>
    /// This entity is a ghostly devout, he is fast, low level, hits hard kinda :D.
    /// </remarks>
    public class DevoutEntity : CreatureEntity
    {
        #region Properties

        /// <summary>
        /// The identifier for this type of entity
        /// </summary>
        public override EntityTypeKey EntityType
        {
            get { return EntityTypeKey.Devout; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor for the devout entity.
        /// </summary>
        /// <param name="entityID">The master unique ID for this entity.</param>
        /// <param name="level">The level of this entity.</param>
        public DevoutEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            Name = "Devout";

            // Fast mover with slower cast and ranged speeds than the Devourer's 150.
            SetStatisticBase(Statistic.MoveSpeed, 150);
            SetStatisticBase(Statistic.AttackSpeed, 60);
            SetStatisticBase(Statistic.CastSpeed, 25);
            SetStatisticBase(Statistic.RangedSpeed, 25);

            // Attributes scale linearly with level; at level 10 this gives Strength 30, Dexterity
            // 40, Toughness 10, Magic 10. The ushort cast wraps for very large levels.
            SetStatisticBase(Statistic.Strength, (ushort)(level * 3));
            SetStatisticBase(Statistic.Dexterity, (ushort)(level * 4));
            SetStatisticBase(Statistic.Toughness, (ushort)(level * 1));
            SetStatisticBase(Statistic.Magic, (ushort)(level * 1));

            BoundsSize = new Point(32, 32);
            AttackMode = AttackType.ProjectilePhysical;
        }
        #endregion

        #region Main Methods

        /// <summary>
        /// Initializes the base sprite class to default data.
        /// </summary>
        public override void Initialize()
        {
            // Modified creatures use an alternate sprite block five columns to the right, for
            // example column 11 instead of 6.
            int baseX = 6 + (CreatureModifierID.HasValue ? 5 : 0);
            int baseY = 15;

            // Rectangles are in sprite-sheet cells, not pixels: X and Y pick the start cell, width
            // is the frame count.
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(baseX + 1, baseY + 0, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(baseX + 0, baseY + 0, 4, 1));
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(baseX + 0, baseY + 1, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(baseX + 0, baseY + 1, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(baseX + 0, baseY + 2, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(baseX + 0, baseY + 2, 5, 1));
            // The death frame is the fifth cell of the Dying row, so the dying strip
            // and death share that row.
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(baseX + 4, baseY + 2, 1, 1));

            base.Initialize();
        }
        #endregion

        #region Sound Methods

        /// <summary>
        /// Triggers a unit sound.
        /// </summary>
        /// <param name="soundKey">The sound key to trigger.</param>
        public override void TriggerSound(GameEntitySounds soundKey)
        {
            // Sound keys not listed here play nothing.
            switch (soundKey)
            {
                case GameEntitySounds.TakeDamage:
                    TriggerSound("devoutdamage");
                    break;
                case GameEntitySounds.Attack:
                case GameEntitySounds.MagicCast:
                    TriggerSound("devoutattack");
                    break;
                case GameEntitySounds.Death:
                    TriggerSound("splat");
                    break;
            }
        }
        #endregion
    }
}
