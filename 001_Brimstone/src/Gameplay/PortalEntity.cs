using System;
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// A Non-Player that will transport the player back to where a Town Portal scroll was used.
    /// </summary>
    public class PortalEntity : NonPlayerEntity, IAreaTransition
    {
        private string _useContextTip = string.Empty;

        /// <summary>
        /// Gets the use context for this entity.
        /// </summary>
        public override string UseContextTip
        {
            get 
            {
                // A PortalFloor of zero means no portal has been placed, so no use tip is shown.
                if (GameLogic.SingletonReference.Variables.PortalFloor == 0)
                {
                    return string.Empty;
                }

                return "Return to Dungeon";
            }
        }

        /// <summary>
        /// The identifier for this type of entity
        /// </summary>
        public override EntityTypeKey EntityType
        {
            get { return EntityTypeKey.Portal; }
        }

        /// <summary>
        /// The area that the player will be taken to when transitioned to this area by this entity.
        /// </summary>
        public byte TargetAreaID
        {
            // The target comes from shared game variables and can't be set here, so every portal
            // leads to the most recent scroll location.
            get { return (byte)GameLogic.SingletonReference.Variables.PortalFloor; }
            // Setters throw so that transition code treating this as an ordinary IAreaTransition
            // can't overwrite the shared portal target.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The position in the area that the player will appear at when transitioned to this area.
        /// </summary>
        public Vector2 TargetAreaPosition
        {
            get { return GameLogic.SingletonReference.Variables.PortalLocation; }
            set { throw new NotSupportedException(); }
        }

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
        /// Default constructor for the portal entity.
        /// </summary>
        /// <param name="entityID">The unique ID for this entity.</param>
        /// <param name="level">The level of this entity.</param>
        public PortalEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            Name = "Portal";

            SetStatisticBase(Statistic.MoveSpeed, 0);
            SetStatisticBase(Statistic.AttackSpeed, 1);
            // The cast of level to ushort wraps for large levels; Toughness overflows once level
            // passes 131.
            SetStatisticBase(Statistic.Strength, (ushort)level);
            SetStatisticBase(Statistic.Dexterity, (ushort)level);
            SetStatisticBase(Statistic.Toughness, (ushort)(level * 500));
            SetStatisticBase(Statistic.Magic, (ushort)level);

            FrameSize = new Point(128, 128); // sprite size
            // A zero-size bounds box keeps the portal out of collision checks.
            BoundsSize = new Point(0, 0); // zero-size for doesn't need collisionCheck
            // Twenty frames starting at sheet cell (0, 24), shown as a looping idle animation.
            SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(0, 24, 20, 1));
            SetAnimation((int)EntityAnimationKeys.Stand, 30, AnimationType.LoopOneWay);
        }
        #endregion

        #region Main Methods

        /// <summary>
        /// Initializes the portal to default settings.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            AlwaysOnBottom = true;
            AlwaysVisible = true;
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
            // Clearing the name while no portal is placed hides its label; it is reapplied every
            // frame once PortalFloor is set.
            Name = UseContextTip != string.Empty ? "Portal" : string.Empty;

            base.Update(time);
        }

        /// <summary>
        /// Renders this entity.
        /// </summary>
        /// <param name="time">The gametime.</param>
        public override void Render(GameTime time, RenderPass renderPass)
        {
            // we don't render portals without a floor (they haven't been placed)
            if (GameLogic.SingletonReference.Variables.PortalFloor != 0)
            {
                base.Render(time, renderPass);
            }
        }

        /// <summary>
        /// Uses this portal on another entity, transitioning them to the designated area.
        /// </summary>
        /// <param name="user">The player to use this portal.</param>
        public override EntityUseResponse Use(IEntity user)
        {
            // Using the portal only causes an area transition once a floor has been recorded;
            // otherwise it does nothing.
            if (GameLogic.SingletonReference.Variables.PortalFloor != 0)
            {
                BrimstoneGame.SingletonReference.Audio.PlayCue("usescroll");
                return EntityUseResponse.AreaTransition;
            }

            return EntityUseResponse.NoAction;
        }
        #endregion
    }
}
