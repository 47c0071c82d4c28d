/*
 * Defines a level-scaled creature type: the constructor fixes its move and attack speed and
 * multiplies the level into four combat statistics, Initialize maps its animations to cells of a
 * sprite grid, and TriggerSound turns generic sound events into its own sound names.
 */
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    public class KhymeratEntity : CreatureEntity
    {
        #region Member Variables - Properties

        public override EntityTypeKey EntityType
        {
            get { return EntityTypeKey.Khymerat; }
        }

        #endregion
        #region Constructors

        public KhymeratEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            Name = "Khymerat";
            AlwaysOnBottom = true;

            SetStatisticBase(Statistic.MoveSpeed, 110);
            SetStatisticBase(Statistic.AttackSpeed, 70);

            // Level 10 gives strength 20, dexterity 30, toughness 10 and magic 10; the ushort cast
            // wraps any product over 65535.
            SetStatisticBase(Statistic.Strength, (ushort)(level * 2));
            SetStatisticBase(Statistic.Dexterity, (ushort)(level * 3));
            SetStatisticBase(Statistic.Toughness, (ushort)(level * 1));
            SetStatisticBase(Statistic.Magic, (ushort)(level * 1));

            this.BoundsSize = new Point(32, 32);
        }

        #endregion
        #region Methods - Public

        public override void Initialize()
        {
            // Modified creatures use the column block five cells to the right, so the Dead frame
            // lands at column 19 instead of 14.
            var xOffset = 10 + (this.CreatureModifierID.HasValue ? 5 : 0);
            // Attack and Cast share row 8, and Flinch and Dying share row 9, differing only in how
            // many cells they span.
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(xOffset, 7, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(xOffset, 7, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(xOffset, 8, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(xOffset, 8, 5, 1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(xOffset, 9, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(xOffset, 9, 5, 1));
            // The Dead cell, four columns past the start, is the fifth and last cell of the
            // five-wide Dying strip.
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(xOffset + 4, 9, 1, 1));

            base.Initialize();
        }

        public override void TriggerSound(GameEntitySounds soundKey)
        {
            // Only death, attack and damage events map to sounds; any other key falls through the
            // switch silently.
            switch (soundKey)
            {
                case GameEntitySounds.Death:
                    TriggerSound("splat");
                    break;

                case GameEntitySounds.Attack:
                    TriggerSound("khymeratattack");
                    break;

                case GameEntitySounds.TakeDamage:
                    TriggerSound("khymeratdamage");
                    break;
            }
        }

        #endregion
    }
}
