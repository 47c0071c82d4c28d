using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// An enemy entity specifically designed to be fodder for the player.
    /// </summary>
    /// <remarks>
    /// This entity is a ghostly devourer, thick skinned melee fighter.
    /// </remarks>
    public class DevourerEntity : CreatureEntity
    {
        #region Properties

        /// <summary>
        /// The identifier for this type of entity
        /// </summary>
        public override EntityTypeKey EntityType
        {
            get { return EntityTypeKey.Devourer; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor for the devourer entity.
        /// </summary>
        /// <param name="entityID">The master unique ID for this entity.</param>
        /// <param name="level">The level of this entity.</param>
        public DevourerEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            Name = "Devourer";

            // Slow mover and attacker, with cast and ranged speeds set to 150 against the Devout's
            // 25.
            SetStatisticBase(Statistic.MoveSpeed, 50);
            SetStatisticBase(Statistic.AttackSpeed, 50);
            SetStatisticBase(Statistic.CastSpeed, 150);
            SetStatisticBase(Statistic.RangedSpeed, 150);

            // At level 10 this gives Strength 30, Dexterity 30, Toughness 20, Magic 10; Toughness
            // grows twice as fast as the Devout's.
            SetStatisticBase(Statistic.Strength, (ushort)(level * 3));
            SetStatisticBase(Statistic.Dexterity, (ushort)(level * 3));
            SetStatisticBase(Statistic.Toughness, (ushort)(level * 2));
            SetStatisticBase(Statistic.Magic, (ushort)(level * 1));

            BoundsSize = new Point(36, 36);
            AttackMode = AttackType.Melee;
        }
        #endregion

        #region Main Methods

        /// <summary>
        /// Initializes the base sprite class to default data.
        /// </summary>
        public override void Initialize()
        {
            int baseX = 30;
            // Modified creatures use a sprite block three rows lower instead of shifting columns,
            // for example row 7 instead of 4.
            int baseY = 4 + (CreatureModifierID.HasValue ? 3 : 0);

            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(baseX + 1, baseY + 0, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(baseX + 0, baseY + 0, 4, 1));
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(baseX + 0, baseY + 1, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(baseX + 0, baseY + 1, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(baseX + 0, baseY + 2, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(baseX + 0, baseY + 2, 5, 1));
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
            switch (soundKey)
            {
                case GameEntitySounds.Attack:
                    TriggerSound("deepgrowlloud");
                    break;
                case GameEntitySounds.TakeDamage:
                    TriggerSound("deepgrowl");
                    break;
                // Death plays the growl and the splat together.
                case GameEntitySounds.Death:
                    TriggerSound("deepgrowl");
                    TriggerSound("splat");
                    break;
            }
        }
        #endregion
    }
}
