namespace Brimstone.Gameplay
{
   using Microsoft.Xna.Framework;

   /// <summary>
   /// The stolen artefact kept in the Grinning Maw's room. Taking it sets the Crystal Hand quest
   /// to PendingHandIn, ready to return to the Magister.
   /// </summary>
   public class CrystalHandEntity : NonPlayerEntity
   {
      public override string UseContextTip
      {
         get
         {
            if (IsTaken)
            {
               // An empty tip hides the use prompt once the hand has been taken.
               return string.Empty;
            }

            return "Take";
         }
      }

      public override EntityTypeKey EntityType
      {
         get { return EntityTypeKey.CrystalHand; }
      }

      public override bool IsCreature
      {
         get { return false; }
      }

      public override bool IsObject
      {
         // As an object it is skipped by spell targeting.
         get { return true; }
      }

      /// <summary>
      /// The hand counts as taken once the quest is pending hand-in or complete.
      /// </summary>
      private bool IsTaken
      {
         get
         {
            return GameLogic.SingletonReference.Variables.CrystalHandQuestStatus == QuestStatus.PendingHandIn
               || GameLogic.SingletonReference.Variables.CrystalHandQuestStatus == QuestStatus.Complete;
         }
      }

      public CrystalHandEntity(ushort entityID, int level) : base(entityID, level)
      {
         this.Name = "Crystal Hand";

         this.SetStatisticBase(Statistic.MoveSpeed, 0);
         this.SetStatisticBase(Statistic.AttackSpeed, 1);
         this.SetStatisticBase(Statistic.Strength, (ushort)level);
         this.SetStatisticBase(Statistic.Dexterity, (ushort)level);
         this.SetStatisticBase(Statistic.Toughness, (ushort)(level * 500));
         this.SetStatisticBase(Statistic.Magic, (ushort)level);

         // Zero bounds mean it never blocks movement.
         BoundsSize = new Point(0, 0);

         SetAnimationArea(0, new Rectangle(0, 37, 1, 1));
         SetAnimation(0, 10, AnimationType.LoopOneWay);
         AlwaysVisible = true;
         Light = new Color(0.3f, 0.6f, 1.0f, 0.8f);
      }

      public override bool RequiresThink(GameTime time)
      {
         // Never thinks, so Think is not scheduled.
         return false;
      }

      public override EntityUseResponse Use(IEntity user)
      {
         if (IsTaken)
         {
            return EntityUseResponse.NoAction;
         }

         GameLogic.SingletonReference.Variables.CrystalHandQuestStatus = QuestStatus.PendingHandIn;
         // The glow goes out with the hand taken.
         this.Light = Color.Transparent;
         GameLogic.SingletonReference.ShowNotification("You take the Crystal Hand.");

         return EntityUseResponse.ActionTaken;
      }
   }
}
