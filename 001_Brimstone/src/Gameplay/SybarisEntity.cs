/*
 * Defines the Sybaris creature, a magical projectile attacker with fixed speeds whose strength,
 * dexterity, toughness and magic grow with its level. Initialize lays out its animations on the
 * sprite sheet before the base initialization runs, and the only sound it makes is on death.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Simian;
using Simian.Core;

namespace Brimstone.Gameplay
{
    public class SybarisEntity : CreatureEntity
    {
        public override EntityTypeKey EntityType
        {
            get
            {
                return EntityTypeKey.Sybaris;
            }
        }

        public SybarisEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            this.Name = "Sybaris";

            this.SetStatisticBase(Statistic.MoveSpeed, 120);
            this.SetStatisticBase(Statistic.AttackSpeed, 60);
            this.SetStatisticBase(Statistic.CastSpeed, 25);
            this.SetStatisticBase(Statistic.RangedSpeed, 25);
            // Main statistics scale with level: at level 10 strength and toughness are 10, while
            // dexterity and magic are 30.
            this.SetStatisticBase(Statistic.Strength, (ushort)(level));
            this.SetStatisticBase(Statistic.Dexterity, (ushort)(level * 3));
            this.SetStatisticBase(Statistic.Toughness, (ushort)(level));
            this.SetStatisticBase(Statistic.Magic, (ushort)(level * 3));
            this.BoundsSize = new Point(32, 32);

            this.AttackMode = AttackType.ProjectileMagical;
        }

        public override void Initialize()
        {
            int x = 25;
            // Animations sit in column 25 of the sprite sheet; a creature with a modifier uses
            // rows three lower, so its stand row is 7 instead of 4.
            int y = 4 + (this.CreatureModifierID.HasValue ? 3 : 0);
            this.SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(x, y, 3, 1));
            this.SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(x, y, 3, 1));
            this.SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(x, y + 1, 3, 1));
            // The Cast area is the animation that ProjectileAction plays; its 3-frame width sets
            // how many frames play.
            this.SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(x, y + 1, 3, 1));
            this.SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(x, y + 2, 1, 1));
            this.SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(x, y + 2, 5, 1));
            // Dead is the single last frame of the 5-frame Dying strip, at column 25 + 4 = 29.
            this.SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(x + 4, y + 2, 1, 1));

            base.Initialize();
        }

        public override void TriggerSound(GameEntitySounds soundKey)
        {
            // Every other key plays nothing for this creature, including the MagicCast sound that
            // ProjectileAction triggers for non-players.
            if (soundKey == GameEntitySounds.Death)
            {
                this.TriggerSound("splat");
            }
        }
    }
}
