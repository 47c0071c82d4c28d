using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// A flying eye tyoe creature with slow movement and magical attack, with low defensive capabilities.
    /// </summary>
    public class PhasmaEntity : CreatureEntity
    {
        public override EntityTypeKey EntityType
        {
            get { return EntityTypeKey.Phasma; }
        }

        /// <summary>
        /// Core stats scale linearly with level, so a level 5 Phasma gets Strength 5, Dexterity 20,
        /// Toughness 5 and Magic 15.
        /// </summary>
        public PhasmaEntity(ushort entityID, int level) : base(entityID, level)
        {
            Name = "Phasma";

            // Speed stats are fixed and do not scale with level.
            SetStatisticBase(Statistic.MoveSpeed, 180);
            SetStatisticBase(Statistic.AttackSpeed, 60);
            SetStatisticBase(Statistic.CastSpeed, 20);
            SetStatisticBase(Statistic.RangedSpeed, 20);

            // The ushort casts wrap rather than fail if level times four exceeds 65535.
            SetStatisticBase(Statistic.Strength, (ushort) level);
            SetStatisticBase(Statistic.Dexterity, (ushort) (level * 4));
            SetStatisticBase(Statistic.Toughness, (ushort) level);
            SetStatisticBase(Statistic.Magic, (ushort) (level * 3));

            BoundsSize = new Point(32, 32);
            AttackMode = AttackType.ProjectileMagical;
        }

        /// <summary>
        /// Animation areas are set before base.Initialize runs.
        /// </summary>
        public override void Initialize()
        {
            //We need to move our animation set if this is a modded version
            int firstFrame = 10 + (CreatureModifierID.HasValue ? 5 : 0);

            //Source texture is 144 x 160 - so our core ones are simple
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(firstFrame, 4, 3, 1));
            // Stand and Walk share one area, and so do Attack and Cast, so each of those pairs
            // plays identical frames.
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(firstFrame, 4, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(firstFrame, 5, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(firstFrame, 5, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(firstFrame, 6, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(firstFrame, 6, 5, 1));
            // Dead is the single frame at firstFrame + 4, the last frame of the five-frame Dying
            // strip.
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(firstFrame + 4, 6, 1, 1));

            // Base initialisation comes last so it sees the animation areas already in place.
            base.Initialize();
        }

        /// <summary>
        /// Left empty, so this creature plays no sounds.
        /// </summary>
        public override void TriggerSound(GameEntitySounds soundKey)
        {
        }
    }
}
