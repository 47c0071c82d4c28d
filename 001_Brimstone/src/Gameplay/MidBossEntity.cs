/*
 * Defines a unique melee creature whose base stats grow with its level and whose life cycle drives
 * a quest status kept in the shared game variables. Update moves the status from NotStarted to
 * Started. A hit that leaves the creature dead moves it to PendingHandIn unless it is already
 * Complete. Initialize marks it Complete when the creature is already dead at that point, and
 * sound requests map to named cues.
 */
using Microsoft.Xna.Framework;
using Simian.Core;
using Microsoft.Xna.Framework.Audio;

namespace Brimstone.Gameplay
{
    public class MidBossEntity:CreatureEntity
    {
        public override EntityTypeKey EntityType{get{return EntityTypeKey.MidBoss;}}
        public override bool IsUnique{get{return true;}}

        public MidBossEntity(ushort entityID,int level):base(entityID,level)
        {
            Name="The Grinning Maw";

            // Speeds are fixed while the four attributes scale linearly with level; at level 10
            // that gives Strength 30, Dexterity 20, Toughness 40 and Magic 40.
            SetStatisticBase(Statistic.MoveSpeed,110);
            SetStatisticBase(Statistic.AttackSpeed,76);
            SetStatisticBase(Statistic.CastSpeed,150);
            SetStatisticBase(Statistic.RangedSpeed,150);
            // The ushort casts keep only the low 16 bits, so a product above 65535 wraps.
            SetStatisticBase(Statistic.Strength,(ushort)(level*3));
            SetStatisticBase(Statistic.Dexterity,(ushort)(level*2));
            SetStatisticBase(Statistic.Toughness,(ushort)(level*4));
            SetStatisticBase(Statistic.Magic,(ushort)(level*4));

            BoundsSize=new Point(48,48);
            FrameSize=new Point(192,192);
            AttackMode=AttackType.Melee;
            
            CreatureModifierID=GameLogic.SingletonReference.EntityManager.RegenModifierID;
        }

        public override void Initialize()
        {
            // These x and y offsets are shared by every animation area below. Attack and Cast use
            // the same row, and Flinch, Dying and Dead all come from the third row, where Dead is
            // the last Dying frame.
            int x=10;
            int y=5;
            SetAnimationArea((int)EntityAnimationKeys.Stand,new Rectangle(x+1,y+0,1,1));
            SetAnimationArea((int)EntityAnimationKeys.Walk,new Rectangle(x+0,y+0,4,1));
            SetAnimationArea((int)EntityAnimationKeys.Attack,new Rectangle(x+0,y+1,5,1));
            SetAnimationArea((int)EntityAnimationKeys.Cast,new Rectangle(x+0,y+1,5,1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch,new Rectangle(x+0,y+2,2,1));
            SetAnimationArea((int)EntityAnimationKeys.Dying,new Rectangle(x+0,y+2,5,1));
            SetAnimationArea((int)EntityAnimationKeys.Dead,new Rectangle(x+4,y+2,1,1));
            base.Initialize();

            // Checked after base.Initialize so it reads whatever state the base leaves.
            if(IsDead)
           {
               GameLogic.SingletonReference.Variables.GrinningMawQuestStatus=QuestStatus.Complete;
           }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            if(GameLogic.SingletonReference.Variables.GrinningMawQuestStatus==QuestStatus.NotStarted)
                GameLogic.SingletonReference.Variables.GrinningMawQuestStatus=QuestStatus.Started;
        }

        protected override void OnDamageTaken(ushort damage)
        {
            base.OnDamageTaken(damage);

            // Tested after base.OnDamageTaken so IsDead reflects this hit; the Complete check
            // keeps a finished quest from being set back.
            if(IsDead && GameLogic.SingletonReference.Variables.GrinningMawQuestStatus!=QuestStatus.Complete)
                GameLogic.SingletonReference.Variables.GrinningMawQuestStatus=QuestStatus.PendingHandIn;
        }

        public override void TriggerSound(GameEntitySounds soundKey)
        {
            switch(soundKey)
            {
                case GameEntitySounds.Attack:
                    TriggerSound("deepgrowlloud");
                    break;
                case GameEntitySounds.TakeDamage:
                    TriggerSound("deepgrowl");
                    break;
                // Death plays two cues in a row; keys without a case play nothing.
                case GameEntitySounds.Death:
                    TriggerSound("deepgrowl");
                    TriggerSound("splat");
                    break;
            }
        }
    }
}
