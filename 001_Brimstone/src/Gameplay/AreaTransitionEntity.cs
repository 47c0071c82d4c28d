using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// An entity that can be used by the player to move between areas.
    /// </summary>
    public class AreaTransitionEntity : NonPlayerEntity, IAreaTransition
    {
        private string _useContextTip = string.Empty;

        /// <summary>
        /// Gets the use context for this entity.
        /// </summary>
        public override string UseContextTip
        {
            get { return _useContextTip; }
        }

        /// <summary>
        /// The identifier for this type of entity
        /// </summary>
        public override EntityTypeKey EntityType
        {
            get { return EntityTypeKey.AreaTransition; }
        }

        /// <summary>
        /// The area that the player will be taken to when transitioned to this area by this entity.
        /// </summary>
        public byte TargetAreaID { get; set; }

        /// <summary>
        /// The position in the area that the player will appear at when transitioned to this area.
        /// </summary>
        public Vector2 TargetAreaPosition { get; set; }

        /// <summary>
        /// Whether or not this unit is a creature.
        /// </summary>
        public override bool IsCreature
        {
            get { return false; }
        }

        /// <summary>
        /// Whether or not this unit is an intractable object.
        /// </summary>
        public override bool IsObject
        {
            get { return true; }
        }

        #region Constructors

        /// <summary>
        /// Default constructor for the area transition entity.
        /// </summary>
        /// <param name="entityID">The master unique ID for this entity.</param>
        /// <param name="level">The level of this entity.</param>
        public AreaTransitionEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            SetStatisticBase(Statistic.MoveSpeed, 0);
            SetStatisticBase(Statistic.AttackSpeed, 1);
            SetStatisticBase(Statistic.Strength, (ushort)level);
            SetStatisticBase(Statistic.Dexterity, (ushort)level);
            SetStatisticBase(Statistic.Toughness, (ushort)(level * 500));
            SetStatisticBase(Statistic.Magic, (ushort)level);

            BoundsSize = new Point(96, 96);
            // The constructor areas are placeholders; Initialize replaces them once AreaID is
            // known.
            SetAnimationArea((int)AreaTransitionAnimationKeys.StairsUp, new Rectangle(1, 16, 1, 1));
            SetAnimationArea((int)AreaTransitionAnimationKeys.StairsDown, new Rectangle(0, 16, 1, 1));
        }
        #endregion

        #region Main Methods

        /// <summary>
        /// Initializes the area transition to default settings.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The stair sprite column is the area ID, so each floor draws its own stair graphic
            // from rows 21 and 22.
            SetAnimationArea((int)AreaTransitionAnimationKeys.StairsUp, new Rectangle((int)AreaID, 21, 1, 1));
            SetAnimationArea((int)AreaTransitionAnimationKeys.StairsDown, new Rectangle((int)AreaID, 22, 1, 1));
            AlwaysOnBottom = true;
            AlwaysVisible = true;
            // A higher target ID means deeper, so the stairs go down; an equal ID also falls to
            // the up branch.
            if (TargetAreaID > AreaID.Value)
            {
                SetAnimation((int)AreaTransitionAnimationKeys.StairsDown, 1, AnimationType.LoopOneWay);
                _useContextTip = "Descend";
                // The extra bounds region lies above the stairs when descending and below them
                // when ascending.
                BoundsException = new Rectangle(-32, -48, 64, 48);
            }
            else
            {
                SetAnimation((int)AreaTransitionAnimationKeys.StairsUp , 1, AnimationType.LoopOneWay);
                _useContextTip = "Ascend";
                BoundsException = new Rectangle(-32, 0, 64, 48);
            }

            // Finds the paired stair on the target floor; if none exists, TargetAreaPosition keeps
            // whatever was set before.
            IEntity foundEntity = GameLogic.SingletonReference.EntityManager.FindEntity(FindCounterpartFilter);

            if (foundEntity != null)
            {
                TargetAreaPosition = foundEntity.Position;
            }

            // The arrival point is moved 20 units off the counterpart stair so the player doesn't
            // land on it and trigger it again.
            if (TargetAreaID < AreaID.Value)
            {
                TargetAreaPosition += new Vector2(0, -20);
            }
            else
            {
                TargetAreaPosition += new Vector2(0, 20);
            }


            // TargetAreaID indexes AreaDirectAccessArray directly, so it must be a valid area
            // index.
            Name = "Stairs to " + GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[TargetAreaID].Name;
        }

        /// <summary>
        /// An entity filter to find the other half of the transition we spawned.
        /// </summary>
        /// <param name="checkEntity">The entity to check.</param>
        /// <returns>True if the entity is the counter-part to this entity.</returns>
        private bool FindCounterpartFilter(IEntity checkEntity)
        {
            if (checkEntity.EntityType == EntityTypeKey.AreaTransition)
            {
                // A match needs both sides to point at each other: the other stair lies in our
                // target area and targets our area.
                if (checkEntity.AreaID == TargetAreaID && checkEntity.AreaID != null)
                {
                    if (((IAreaTransition)checkEntity).TargetAreaID == AreaID && AreaID != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if the entity has something that needs to be thought about.
        /// </summary>
        /// <param name="time">The gametime.</param>
        /// <returns>True if the entity requires thinking.</returns>
        public override bool RequiresThink(GameTime time)
        {
            return false;
        }

        /// <summary>
        /// Updates the entity by its Artificial Intelligence.
        /// </summary>
        /// <param name="time">The GameTime.</param>
        public override void Think(GameTime time)
        {
            base.Think(time);
        }

        /// <summary>
        /// Updates the entity by its Artificial Intelligence.
        /// </summary>
        /// <param name="time">The GameTime.</param>
        public override void Update(GameTime time)
        {
            base.Update(time);

            // Direction and tip are reapplied every frame, so a later change to TargetAreaID
            // updates the sprite.
            if (TargetAreaID > AreaID.Value)
            {
                SetAnimation((int)AreaTransitionAnimationKeys.StairsDown, 1, AnimationType.LoopOneWay);
                _useContextTip = "Descend";
            }
            else
            {
                SetAnimation((int)AreaTransitionAnimationKeys.StairsUp, 1, AnimationType.LoopOneWay);
                _useContextTip = "Ascend";
            }
        }

        /// <summary>
        /// Uses this area transition on another entity, transitioning them to the designated area.
        /// </summary>
        /// <param name="user">The player to use this area transition.</param>
        public override EntityUseResponse Use(IEntity user)
        {
            // A stair that targets its own area is an exit stub: using it shows a message instead
            // of moving the player.
            if (TargetAreaID != AreaID.Value)
            {
                return EntityUseResponse.AreaTransition;
            }

            // Without the final quest complete the exit is blocked; afterwards it shows the
            // completion message.
            if (GameLogic.SingletonReference.Variables.KorozQuestStatus != QuestStatus.Complete)
            {
                GameLogic.SingletonReference.ShowNotification("The townspeople have barricaded the entrance behind you.");
            }
            else
            {
                GameLogic.SingletonReference.ShowNotification(String.Format("Congratulations on beating Brimstone in {0} difficulty,", BrimstoneStrings.DifficultyTitles[BrimstoneGame.SingletonReference.Difficulty]));
                GameLogic.SingletonReference.ShowNotification("quit to the main menu to run through the dungeon again!");
            }

            return EntityUseResponse.NoAction;
        }
        #endregion

        #region Animation Key Enumerations

        /// <summary>
        /// Defines the animation keys for area transitions.
        /// </summary>
        private enum AreaTransitionAnimationKeys { StairsUp = 0, StairsDown };
        #endregion
    }
}
