/*
 * Defines a stationary quest-giver that heals whoever uses it, opens a conversation, and plays a
 * page-turning animation at random intervals. Each conversation option pairs a test of the shared
 * quest status variables in GameLogic with an optional hand-in action, so the topics on offer
 * follow the quest chain. Hand-in actions mark a quest Complete, pay gold and start the next
 * quest: Grave Hour leads to The Grinning Maw, which leads to The Old Evil. GameCompleted hides
 * the earlier Started topics and the Crystal Hand hand-in once the final quest reaches
 * PendingHandIn or Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    public class MagisterEntity : NonPlayerEntity, IConversational
    {
        #region Members

        /// <summary>
        /// Game time in seconds at which the next page turn plays; it starts at 0, so the first
        /// Update after creation turns a page at once.
        /// </summary>
        double _nextPageTurn;
        private string _useContextTip = string.Empty;

        #endregion

        #region Properties

        public override string UseContextTip
        {
            get
            {
                return "Talk";
            }
        }

        public override EntityTypeKey EntityType
        {
            get
            {
                return EntityTypeKey.Magister;
            }
        }

        /// <summary>
        /// Built once in the constructor; each entry's first argument is a test of quest state, and
        /// the second, when not null, is the action that updates quest state and pays the reward.
        /// </summary>
        public List<ConversationOption> ConversationOptions { get; private set; }

        #endregion

        #region Default Properties

        public override bool IsCreature
        {
            get { return false; }
        }

        #endregion

        #region Properties

        public override bool IsObject
        {
            get { return true; }
        }

        #endregion

        #region Constructor

        public MagisterEntity(
            ushort entityID,
            int level)
            :
            base(entityID, level)
        {

            // Zero move speed keeps the Magister in place; IsCreature and IsObject also make it
            // count as an object rather than a creature.
            this.SetStatisticBase(Statistic.MoveSpeed, 0);
            this.SetStatisticBase(Statistic.AttackSpeed, 1);

            //calculate some stats

            this.SetStatisticBase(Statistic.Strength, (ushort)level);
            this.SetStatisticBase(Statistic.Dexterity, (ushort)level);
            // Toughness is 500 times level, so level 4 gives 2000; the ushort cast holds the
            // product unchanged only for levels up to 131, since 132 × 500 exceeds 65535.
            this.SetStatisticBase(Statistic.Toughness, (ushort)(level * 500));
            this.SetStatisticBase(Statistic.Magic, (ushort)level);

            this.BoundsSize = new Point(96, 64);

            // Area 0 is the idle loop and area 1 the page-turn sequence that Update starts.
            SetAnimationArea(0, new Rectangle(10, 10, 3, 1));
            SetAnimationArea(1, new Rectangle(12, 10, 6, 1));
            AnimationFinished += new EventHandler<EventArgs>(MagisterEntity_AnimationFinished);

            #region Conversations

            // Options are listed in quest order; the Grave Hour and Grinning Maw Started topics
            // also require GameCompleted to be false, while their hand-in topics check only for
            // PendingHandIn.
            this.ConversationOptions = new List<ConversationOption>
            {
                 new ConversationOption(null,
                    null,
                    true,
                    "Introduction",
                    "Greetings traveller.\n\nI am Tieres, Magister of the Reliquary. I oversee the protection of the state relics. Though it would seem I am losing my touch as of late."),

                 new ConversationOption(
                     (p) => { return GameCompleted() == false && GameLogic.SingletonReference.Variables.GraveHourQuestStatus == QuestStatus.Started; },
                    null,
                    true,
                    "Grave Hour",
                    "You have caught us at a grave hour.\n\nFiends have set a plague of monsters on us and ransacked our Reliquary. They have retreated into the depths below, we sent Custodians in pursuit but were overwhelmed.  We managed to pull out the survivors and dead, save all but one man.\n\nPlease head into the depths and find him, he may yet still live."),

                 new ConversationOption(
                     (p) => GameLogic.SingletonReference.Variables.GraveHourQuestStatus == QuestStatus.PendingHandIn,
                     GraveHourResult,
                    true,
                    "Grave Hour",
                    "It's awful to hear what became of him.\n\nThank you for retrieving this trinket... His family will have this at least.\n\nPlease, take this as reward for your trouble."),


                 new ConversationOption(
                     (p) => { return GameCompleted() == false && GameLogic.SingletonReference.Variables.GrinningMawQuestStatus == QuestStatus.Started; },
                    null,
                    true,
                    "The Grinning Maw",
                    "The abomination that did this to our men must be destroyed.\n\nThat giant-man... or... thing, I'll never forget it. No eyes, nose, nothing on its deformed head except for that bloodied, gaping mouth... grinning.\n\nPlease find and destroy this manifestation of sin before it causes any more carnage."),

                 new ConversationOption(
                     (p) => GameLogic.SingletonReference.Variables.GrinningMawQuestStatus == QuestStatus.PendingHandIn,
                     FacelessGiantResult,
                    true,
                    "The Grinning Maw",
                    "Oh, thank the Primals!  The creature is no more!\n\nPlease take this from our coffers, hopefully you will find it useful."),

                 new ConversationOption(
                     (p) => { return GameCompleted() == false && GameLogic.SingletonReference.Variables.CrystalHandQuestStatus == QuestStatus.PendingHandIn; },
                    (p) => {
                        // The Crystal Hand hand-in only marks the quest Complete; unlike the other
                        // hand-ins it pays no gold and starts no further quest.
                        GameLogic.SingletonReference.Variables.CrystalHandQuestStatus = QuestStatus.Complete;
                    },
                    true,
                    "Crystal Hand",
                    "Magnificent, you have retrieved a stolen artefact!\n\nThis Crystal Hand is one of the oldest curios in our possession, though its function is unbeknownst to us.\n\nHmm, is it my sight? Or has the crystal lost some of its brilliance?"),


                new ConversationOption(
                    (p) => GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.Started,
                    null,
                    true,
                    "The Old Evil",
                    "Things are far worse than I had anticipated. While you have been busy aiding us I have reviewed our most ancient transcripts.\n\nKoroz the Deathbringer, an ancient manifestation of evil, has been freed with our artefact.  I need you to venture into the greatest depths to destroy him so that our city may know peace. Please, you're our only hope."),                                      

                 new ConversationOption(
                     (p) => GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.PendingHandIn,
                     KorozResult,
                    true,
                    "The Old Evil",
                    "Primals be praised, the madness is gone!\n\nAh, the silence is sweet. Thank you Champion, we are more in your debt than can ever be explained with mere words.\n\nPlease, take this with our eternal gratitude and be sure to speak with Argyros, I believe he has something quite unique for you!"),
            };


            #endregion
        }

        /// <summary>
        /// Restores animation 0 as a loop after any animation finishes, including the page turn
        /// that Update starts with AnimationType.Once.
        /// </summary>
        void MagisterEntity_AnimationFinished(object sender, EventArgs e)
        {
            SetAnimation(0, 10, AnimationType.LoopOneWay);
        }

        #endregion

        /// <summary>
        /// True once the final Koroz quest has reached PendingHandIn or Complete; NotStarted and
        /// Started give false.
        /// </summary>
        private bool GameCompleted()
        {
            return GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.PendingHandIn
                || GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.Complete;
        }

        #region Quest Actions

        /// <summary>
        /// Closes the final quest and pays 6000 gold; nothing further is started.
        /// </summary>
        private void KorozResult(IPlayerEntity player)
        {
            GameLogic.SingletonReference.Variables.KorozQuestStatus = QuestStatus.Complete;
            player.GiveGold(6000);
        }        

        /// <summary>
        /// Closes The Grinning Maw, pays 2000 gold and starts the Koroz quest only if it is still
        /// NotStarted, so a quest already under way or finished is not reset.
        /// </summary>
        private void FacelessGiantResult(IPlayerEntity player)
        {
            GameLogic.SingletonReference.Variables.GrinningMawQuestStatus = QuestStatus.Complete;
            player.GiveGold(2000);

            if (GameLogic.SingletonReference.Variables.KorozQuestStatus == QuestStatus.NotStarted)
            {
                GameLogic.SingletonReference.Variables.KorozQuestStatus = QuestStatus.Started;
            }
        }

        /// <summary>
        /// Closes Grave Hour, pays 500 gold and starts The Grinning Maw if it has not begun yet,
        /// using the same guard as the next link in the chain.
        /// </summary>
        private void GraveHourResult(IPlayerEntity player)
        {
            GameLogic.SingletonReference.Variables.GraveHourQuestStatus = QuestStatus.Complete;
            player.GiveGold(500);

            if (GameLogic.SingletonReference.Variables.GrinningMawQuestStatus == QuestStatus.NotStarted)
            {
                GameLogic.SingletonReference.Variables.GrinningMawQuestStatus = QuestStatus.Started;
            }
        }        

        #endregion

        #region Overrides

        public override void Initialize()
        {
            base.Initialize();

            // Set after base.Initialize, so any values the base assigns to these properties are
            // replaced.
            this.AlwaysOnBottom = true;
            this.AlwaysVisible = true;
            this.Name = "Magister Tieres";
        }

        /// <summary>
        /// Returning false reports that no Think pass is needed; the page animation runs from
        /// Update instead.
        /// </summary>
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
            //turn pages
            if (time.TotalGameTime.TotalSeconds > this._nextPageTurn)
            {
                TriggerSound("panelchange");
                this.SetAnimation(1, 10, AnimationType.Once);
                // Schedules the next turn 6 to 11 seconds ahead, since Random.Next(6) returns 0 to
                // 5; at 100 s with a roll of 3, the next turn comes at 109 s.
                _nextPageTurn = time.TotalGameTime.TotalSeconds + 6 + BrimstoneGame.SingletonReference.Random.Next(6);
            }

            base.Update(time);
        }

        public override EntityUseResponse Use(IEntity user)
        {
            // Heals by the missing amount: with a MaxLife total of 120 and CurrentLife 45, 75 life
            // is granted over time, and the caller is then told to open the conversation.
            user.GainLifeOverTime((ushort)(user.GetStatisticTotal(Statistic.MaxLife) - user.CurrentLife));

            return EntityUseResponse.Conversation;
        }

        #endregion
    }
}
