/*
 * Defines a stationary, usable object entity whose interaction depends on the Grave Hour quest
 * state. While that quest is Started it offers an "Examine" tip and Use reports the
 * UnaccountedWarrior response; for any other status the tip is empty and Use reports NoAction. It
 * never asks to think and is drawn as a lit, always-visible single-frame sprite.
 */
namespace Brimstone.Gameplay
{
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Simian;
   using Simian.Core;

   public class UnaccountedWarriorEntity : NonPlayerEntity
   {
      public override string UseContextTip
      {
         get
         {
            if (GameLogic.SingletonReference.Variables.GraveHourQuestStatus != QuestStatus.Started)
            {
               return string.Empty;
            }
            
            return "Examine";
         }
      }
      
      public override EntityTypeKey EntityType
      {
         get { return EntityTypeKey.UnaccountedWarrior; }
      }

      public override bool IsCreature
      {
         get { return false; }
      }

      public override bool IsObject
      {
         get { return true; }
      }
      
      public UnaccountedWarriorEntity(ushort entityID, int level) : base(entityID, level)
      {
         this.Name = "Unaccounted Warrior";
         
         // Zero move speed keeps it in place; toughness is level * 500, e.g. 5000 at level 10,
         // while the other combat stats equal the level.
         this.SetStatisticBase(Statistic.MoveSpeed, 0);
         this.SetStatisticBase(Statistic.AttackSpeed, 1);
         this.SetStatisticBase(Statistic.Strength, (ushort)level);
         this.SetStatisticBase(Statistic.Dexterity, (ushort)level);
         this.SetStatisticBase(Statistic.Toughness, (ushort)(level * 500));
         this.SetStatisticBase(Statistic.Magic, (ushort)level);

         FrameSize = new Point(128, 128);
         BoundsSize = new Point(0, 0);
         AlwaysOnBottom = true;
         
         // A one-frame area at column 0, row 13, so the looping animation shows a still image.
         SetAnimationArea(0, new Rectangle(0, 13, 1, 1));
         SetAnimation(0, 10, AnimationType.LoopOneWay);
         AlwaysVisible = true;
         Light = new Color(0.8f, 0.3f, 0.2f, 0.8f);
      }

      public override void Initialize()
      {
         base.Initialize();

         // AlwaysOnBottom is set again after base.Initialize, so it ends up true whatever the base
         // does in between.
         AlwaysOnBottom = true;
      }
      
      public override bool RequiresThink(GameTime time)
      {
         return false;
      }

      public override void Think(GameTime time)
      {
         base.Think(time);
      }

      public override EntityUseResponse Use(IEntity user)
      {
         // The light is cleared on every use, before the quest check, so even a use that returns
         // NoAction turns it off.
         this.Light = Color.Transparent;
         if (GameLogic.SingletonReference.Variables.GraveHourQuestStatus != QuestStatus.Started)
         {
            return EntityUseResponse.NoAction;
         }

         return EntityUseResponse.UnaccountedWarrior;
      }
   }
}
