using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// The dungeon's default monster: a small, quick melee creature of even strength and
    /// dexterity.
    /// </summary>
    public class SkullImpEntity : CreatureEntity
    {
        public override EntityTypeKey EntityType
        {
            get { return EntityTypeKey.SkullImp; }
        }

        /// <summary>
        /// Core stats scale linearly with level, so a level 5 Skull Imp gets Strength 10,
        /// Dexterity 10, Toughness 5 and Magic 5.
        /// </summary>
        public SkullImpEntity(ushort entityID, int level) : base(entityID, level)
        {
            Name = "Skull Imp";

            // Speed stats are fixed and do not scale with level.
            SetStatisticBase(Statistic.MoveSpeed, 150);
            SetStatisticBase(Statistic.AttackSpeed, 80);

            SetStatisticBase(Statistic.Strength, (ushort)(level * 2));
            SetStatisticBase(Statistic.Dexterity, (ushort)(level * 2));
            SetStatisticBase(Statistic.Toughness, (ushort)level);
            SetStatisticBase(Statistic.Magic, (ushort)level);

            BoundsSize = new Point(32, 32);
            AttackMode = AttackType.Melee;
        }

        /// <summary>
        /// Animation areas are set before base.Initialize runs.
        /// </summary>
        public override void Initialize()
        {
            // Modified creatures use the column block five cells to the right.
            int firstFrame = CreatureModifierID.HasValue ? 5 : 0;

            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(firstFrame, 34, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(firstFrame, 34, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(firstFrame, 35, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(firstFrame, 35, 5, 1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(firstFrame, 36, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(firstFrame, 36, 5, 1));
            // The dead frame is the last of the five dying frames.
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(firstFrame + 4, 36, 1, 1));

            base.Initialize();
        }

        public override void TriggerSound(GameEntitySounds soundKey)
        {
            // Sounds not listed here play nothing.
            switch (soundKey)
            {
                case GameEntitySounds.Death:
                    TriggerSound("splat");
                    break;

                case GameEntitySounds.Attack:
                    TriggerSound("highgrowl1");
                    break;

                case GameEntitySounds.TakeDamage:
                    TriggerSound("highgrowl2");
                    break;
            }
        }
    }
}
