/*
 * Defines the Wretch creature: a fast, dexterous enemy with its own sprite rows and sounds and a
 * dodge reaction. When it takes damage while aggressive, it switches to dodge behaviour, at most
 * once every three seconds of game time, as tracked in _nextDodgeAllowed. Initialize sets its
 * animation areas and then calls base.Initialize.
 */
namespace Brimstone.Gameplay
{
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Simian;
   using Simian.Core;

   public class WretchEntity : CreatureEntity
   {
      /// <summary>
      /// Game time in seconds after which the next dodge may start; it begins at 0, so an
      /// aggressive hit after the game clock has passed zero can trigger the first one.
      /// </summary>
      private double _nextDodgeAllowed;
      
      public override EntityTypeKey EntityType
      {
         get { return EntityTypeKey.Wretch; }
      }

      public WretchEntity(ushort entityID, int level) : base(entityID, level)
      {
         this.Name = "Wretch";
         this.AlwaysOnBottom = true;

         this.SetStatisticBase(Statistic.MoveSpeed, 180);
         this.SetStatisticBase(Statistic.AttackSpeed, 80);
         this.SetStatisticBase(Statistic.Strength, (ushort)level);
         // Dexterity is three times the level, e.g. 15 at level 5; strength, toughness and magic
         // equal the level.
         this.SetStatisticBase(Statistic.Dexterity, (ushort)(level * 3));
         this.SetStatisticBase(Statistic.Toughness, (ushort)level);
         this.SetStatisticBase(Statistic.Magic, (ushort)level);

         BoundsSize = new Point(32, 32);
      }
      
      public override void Initialize()
      {
         // Creatures with a modifier use a copy of each animation row that starts five columns to
         // the right.
         int xOffset = this.CreatureModifierID != null ? 5 : 0;
         this.SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(xOffset, 8, 1, 1));
         this.SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(xOffset, 8, 3, 1));
         this.SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(xOffset, 9, 3, 1));
         this.SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(xOffset, 10, 5, 1));
         this.SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(xOffset, 11, 1, 1));
         this.SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(xOffset, 11, 5, 1));
         // Dead shows the last frame of the five-frame Dying strip on the same row.
         this.SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(xOffset + 4, 11, 1, 1));

         base.Initialize();
      }

      protected override void OnDamageTaken(ushort damage)
      {
         if (this.Behavior == CreatureEntity.BehaviorMode.Aggressive)
         {
            // Example: a hit at 10.0 s switches to Dodge, and no further switch can happen until
            // after 13.0 s.
            if (BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds > _nextDodgeAllowed)
            {
               Behavior = BehaviorMode.Dodge;
               _nextDodgeAllowed = BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds + 3;
            }
         }

         // Base damage handling runs whether or not a dodge began.
         base.OnDamageTaken(damage);
      }

      public override void TriggerSound(GameEntitySounds soundKey)
      {
         // Only the death, attack and damage sounds are mapped; other keys, such as the magic
         // sounds, play nothing, and the base version is not called.
         switch (soundKey)
         {
            case GameEntitySounds.Death:
               this.TriggerSound("splat");
               break;
            case GameEntitySounds.Attack:
               this.TriggerSound("highgrowl1");
               break;
            case GameEntitySounds.TakeDamage:
               this.TriggerSound("highgrowl2");
               break;
         }
      }
   }
}
