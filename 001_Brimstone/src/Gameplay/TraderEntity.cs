/*
 * Defines the stationary trader as an item container. It never moves or thinks, replays a short
 * scribble animation every few seconds, and fills its item list when used. Before the end-game
 * quest is complete, use returns Trade and regenerates stock under the rules in Use. Once the
 * quest is complete and end-game loot is enabled, use returns inventory access to a single
 * end-game loot list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Simian;
using Simian.Core;

namespace Brimstone.Gameplay
{
    public class TraderEntity : NonPlayerEntity, IContainer
    {
        private string _useContextTip = String.Empty;
        /// <summary>
        /// Game time in seconds after which Update replays the scribble animation.
        /// </summary>
        private double _nextScribble = 0;
        private double _nextLootGeneration = 0;
        /// <summary>
        /// Limits end-game loot to one generation per trader; later uses reuse the same list.
        /// </summary>
        private bool _endGameLootGenerated = false;

        public override string UseContextTip
        {
            get
            {
                return "Buy Items";
            }
        }

        public override EntityTypeKey EntityType
        {
            get
            {
                return EntityTypeKey.Trader;
            }
        }

        public override bool IsCreature
        {
            get
            {
                return false;
            }
        }

        public override bool IsObject
        {
            get
            {
                return true;
            }
        }

        public List<IItem> Items { get; private set; }

        public TraderEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            this.SetStatisticBase(Statistic.MoveSpeed, 0);
            this.SetStatisticBase(Statistic.AttackSpeed, 1);
            this.SetStatisticBase(Statistic.Strength, (ushort)level);
            this.SetStatisticBase(Statistic.Dexterity, (ushort)level);
            this.SetStatisticBase(Statistic.Toughness, (ushort)(level * 500));
            this.SetStatisticBase(Statistic.Magic, (ushort)level);

            this.BoundsSize = new Point(96, 90);

            // Animation 0 is a single standing frame; animation 1 is the 6-frame scribble strip
            // starting at the same cell.
            this.SetAnimationArea(0, new Rectangle(10, 11, 1, 1));
            this.SetAnimationArea(1, new Rectangle(10, 11, 6, 1));
        }

        public override void Initialize()
        {
            base.Initialize();

            this.AlwaysOnBottom = true;
            this.AlwaysVisible = true;

            this.Name = "Argyros";
        }

        public override bool RequiresThink(GameTime time)
        {
            return false;
        }

        public override void Think(GameTime time)
        {
            base.Think(time);
        }

        public override void Update(GameTime time)
        {
            // With a scribble at time 10, the next comes at 12 plus BrimstoneGame's
            // Random.Next(2).
            if (time.TotalGameTime.TotalSeconds > _nextScribble)
            {
                this.SetAnimation(1, 10, AnimationType.Once);
                _nextScribble = time.TotalGameTime.TotalSeconds + 2.0 + BrimstoneGame.SingletonReference.Random.Next(2);
            }

            base.Update(time);
        }

        public override EntityUseResponse Use(IEntity user)
        {
            if (GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.Complete
                && GameLogic.SingletonReference.Variables.GenerateKorozLoot)
            {
                if (!_endGameLootGenerated)
                {
                    // The loot level comes from the first user to open the trader after the quest
                    // completes.
                    Items = GameLogic.SingletonReference.ItemManager.CreateEndGameLoot(user.Level);
                    _endGameLootGenerated = true;
                }
                return EntityUseResponse.AccessInventory;
            }
            else
            {
                // Stock is rebuilt when none exists yet, or when the cooldown has run out and
                // AllowTraderLootGen is set; stock made at 100 seconds can next be rebuilt after
                // 300.
                if (Items == null || (BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds > _nextLootGeneration
                    && GameLogic.SingletonReference.Variables.AllowTraderLootGen))
                {
                    // Clearing the shared flag means the cooldown alone never triggers another
                    // rebuild; the flag must be set again elsewhere.
                    GameLogic.SingletonReference.Variables.AllowTraderLootGen = false;
                    _nextLootGeneration = BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds + 200;
                    Items = GameLogic.SingletonReference.ItemManager.CreateTraderLoot(user.Level);
                }
                return EntityUseResponse.Trade;
            }
        }
    }
}
