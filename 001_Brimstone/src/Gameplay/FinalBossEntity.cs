/*
 * Defines the final boss, a melee creature whose stats grow with its level and which switches to a
 * magical projectile attack on a timer. Think schedules those switches, and OnDamageTaken plays a
 * one-time taunt that also delays the next switch. Update moves the boss quest from not started to
 * started. Once the boss lies dead, Update sets the quest to pending hand-in and requests loot.
 * TriggerSound maps the generic sound keys to this boss's own sounds.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay
{
    public class FinalBossEntity : CreatureEntity
    {
        public FinalBossEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            Name = "Koroz";
            SetStatisticBase(Statistic.MoveSpeed, 130);
            SetStatisticBase(Statistic.AttackSpeed, 75);
            SetStatisticBase(Statistic.CastSpeed, 100);
            SetStatisticBase(Statistic.RangedSpeed, 100);
            // Stats scale with level: at level 10, strength, dexterity and toughness are 30 and
            // magic is 40.
            SetStatisticBase(Statistic.Strength, (ushort)(level * 3));
            SetStatisticBase(Statistic.Dexterity, (ushort)(level * 3));
            SetStatisticBase(Statistic.Toughness, (ushort)(level * 3));
            SetStatisticBase(Statistic.Magic, (ushort)(level * 4));

            //  Override bounds
            this.BoundsSize = new Point(80, 80);
            this.FrameSize = new Point(192, 192);

            //  Combat by default
            this.AttackMode = CreatureEntity.AttackType.Melee;
        }

        public override void Initialize()
        {
            // Animation rows start at column 10, row 8 of the sheet. Each rectangle's width is its
            // frame count, and AttackAction reads the attack width of 6 to time the swing.
            int sheetStartX = 10;
            int sheetStartY = 8;
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(sheetStartX + 0, sheetStartY, 1, 1));
            SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(sheetStartX + 0, sheetStartY, 8, 1));
            SetAnimationArea((int)EntityAnimationKeys.Cast, new Rectangle(sheetStartX + 0, sheetStartY + 1, 8, 1));
            SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(sheetStartX + 0, sheetStartY + 2, 6, 1));
            SetAnimationArea((int)EntityAnimationKeys.Flinch, new Rectangle(sheetStartX + 0, sheetStartY + 5, 3, 1));
            SetAnimationArea((int)EntityAnimationKeys.Dying, new Rectangle(sheetStartX + 0, sheetStartY + 5, 11, 1));
            // The dead pose is column 20 of the dying row, the last of its 11 frames.
            SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(sheetStartX + 10, sheetStartY + 5, 1, 1));
            base.Initialize();

            // This runs after base.Initialize, so IsDead is read once base setup is done; a boss
            // that is already dead here marks the quest complete.
            if (IsDead) GameLogic.SingletonReference.Variables.KorozQuestStatus = QuestStatus.Complete;
        }

        public override void Think(GameTime time)
        {
            // _nextCast starts at 0, so the first Think schedules the switch 3 to 7 seconds ahead,
            // since Random.Next(5) returns 0 to 4. This rescheduling repeats while the scheduled
            // time is below 10.
            if (_nextCast < StandardNextCast)
            {
                _nextCast = time.TotalGameTime.TotalSeconds + StandardCastMinTime + BrimstoneGame.SingletonReference.Random.Next((int)StandardCastMaxTime);
            }
            if (time.TotalGameTime.TotalSeconds > _nextCast)
            {
                AttackMode = CreatureEntity.AttackType.ProjectileMagical;
                // After a switch, the next one comes 2 or 3 seconds later, as Random.Next(2)
                // returns 0 or 1.
                _nextCast = time.TotalGameTime.TotalSeconds + StandardAttackMinTime + BrimstoneGame.SingletonReference.Random.Next((int)StandardAttackMaxTime);
            }
            base.Think(time);
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            if (GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.NotStarted)
            {
                GameLogic.SingletonReference.Variables.KorozQuestStatus = QuestStatus.Started;
            }
            // Reaching the Dead frame while dead marks the quest ready to hand in and asks for
            // loot. The check against Complete stops this from firing twice.
            if (IsDead && this.CurrentAnimation == (int)EntityAnimationKeys.Dead && GameLogic.SingletonReference.Variables.KorozQuestStatus != QuestStatus.Complete)
            {
                GameLogic.SingletonReference.Variables.KorozQuestStatus = QuestStatus.PendingHandIn;
                GameLogic.SingletonReference.Variables.GenerateKorozLoot = true;
            }
        }

        //  Public Properties
        public override EntityTypeKey EntityType { get { return EntityTypeKey.FinalBoss; } }
        public override bool IsUnique { get { return true; } }

        //  CreatureEntity
        protected override void OnDamageTaken(ushort damage)
        {
            base.OnDamageTaken(damage);
            // Fires only once, the first time life drops below half; with MaxLife 1000 that is at
            // 499 or less.
            if (!_tauntPlayed && !IsDead && CurrentLife < GetStatisticTotal(Statistic.MaxLife) / 2)
            {
                _tauntPlayed = true;
                TriggerSound("finalbosstaunt");
                // Pushes the next attack-mode switch 2 seconds later.
                _nextCast += StandardCastTimePenalty;
            }
        }

        public override void TriggerSound(GameEntitySounds soundKey)
        {
            // Keys not listed play no sound, since the base version is not called.
            switch (soundKey)
            {
                case GameEntitySounds.MagicCast: TriggerSound("roar"); break;
                case GameEntitySounds.Attack: TriggerSound("deepgrowlloud"); break;
                case GameEntitySounds.TakeDamage: TriggerSound("deepgrowl"); break;
                case GameEntitySounds.Death: TriggerSound("finalbossdeath"); break;
            }
        }

        private bool _tauntPlayed;
        private double _nextCast;
        private static double StandardNextCast = 10f;
        private static double StandardCastMinTime = 3f, StandardCastMaxTime = 5f, StandardCastTimePenalty = 2f;
        private static double StandardAttackMinTime = 2f, StandardAttackMaxTime = 2f;
    }
}
