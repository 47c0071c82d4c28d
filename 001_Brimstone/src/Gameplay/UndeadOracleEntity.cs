/*
 * Defines the Undead Oracle creature. The constructor sets fixed speeds, attributes that scale
 * with level, a 32 by 32 bound and a magical projectile attack. Initialize lays out its animation
 * blocks on the sprite sheet and then runs the base initialization. TriggerSound maps damage,
 * attack, cast and death to named clips.
 */
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    public class UndeadOracleEntity : CreatureEntity
    {
        #region Public Properties
        public override EntityTypeKey EntityType { get { return Brimstone.EntityTypeKey.UndeadOracle; } }
        #endregion Public Properties

        #region Public Constructors
        public UndeadOracleEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            this.Name = "Undead Oracle";
            
            // It moves faster than the Manticore's 50, while its cast and ranged speeds are
            // slightly higher at 35.
            SetStatisticBase(Statistic.MoveSpeed, 80);
            SetStatisticBase(Statistic.AttackSpeed, 60);
            SetStatisticBase(Statistic.CastSpeed, 35);
            SetStatisticBase(Statistic.RangedSpeed, 35);
            
            SetStatisticBase(Statistic.Strength, (ushort)level);
            // Dexterity grows fastest: level 4 gives Strength 4, Dexterity 12, Toughness 4 and
            // Magic 8.
            SetStatisticBase(Statistic.Dexterity, (ushort)(level * 3));
            SetStatisticBase(Statistic.Toughness, (ushort)(level));
            SetStatisticBase(Statistic.Magic, (ushort)(level * 2));

            BoundsSize = new Point(32, 32);
            
            this.AttackMode = AttackType.ProjectileMagical;
        }
        #endregion Public Constructors
        
        #region Public Methods
        public override void Initialize()
        {
            // Here the modifier variant sits five columns to the right rather than lower on the
            // sheet, so each area shifts horizontally.
            int startX = 6 + (CreatureModifierID.HasValue ? 5 : 0);
            int startY = 18;

            // The animation slots are in sprite cells: the idle frame, then rows for the other
            // animation slots. Attack and Cast share the same frames.
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(startX + 1, startY + 0, 1, 1));
            
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(startX + 0, startY + 0, 4, 1));
            
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(startX + 0, startY + 1, 3, 1));
            
            // Cast reuses the Attack rectangle, so spells and attacks look the same.
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(startX + 0, startY + 1, 3, 1));
            
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(startX + 0, startY + 2, 1, 1));
            
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(startX + 0, startY + 2, 5, 1));
            
            // Dead uses only the final frame of the Dying row.
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(startX + 4, startY + 2, 1, 1));
            
            base.Initialize();
        }

        public override void TriggerSound(GameEntitySounds soundKey)
        {
            // Keys not listed here, such as any others in GameEntitySounds, play nothing.
            switch (soundKey)
            {
                case GameEntitySounds.TakeDamage:
                    TriggerSound("oracledamage");
                    break;
                // MagicCast falls through to the Attack case, so both play the same clip.
                case GameEntitySounds.MagicCast:
                case GameEntitySounds.Attack:
                    TriggerSound("oracleattack");
                    break;
                case GameEntitySounds.Death:
                    TriggerSound("splat");
                    break;
            }
        }
        #endregion Public Methods
    }
}
