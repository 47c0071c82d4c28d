using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay.EntityActions
{
    /// <summary>
    /// Handles the action of the entity dying and the associated animation.
    /// </summary>
    public class DeathAction : EntityActionBase
    {
        /// <summary>
        /// Whether or not an action is critical and cannot be interrupted for another action (no packet received for example)
        /// </summary>
        public override bool IsCritical
        {
            get { return true; }
        }

        /// <summary>
        /// The type of action this class will execute.
        /// </summary>
        public override EntityActionType ActionType
        {
            get { return EntityActionType.Death; }
        }

        /// <summary>
        /// Creates a new instance of the DeathAction class.
        /// </summary>
        /// <param name="owner">The entity to attach this behavior to.</param>
        public DeathAction(IEntity owner)
            : base(owner)
        {
            IsFinished = false;
            // The death animation uses the Dying row; its frame timing is the row width times
            // 2, or 0.3 for the final boss, so five cells give 10, or 1 truncated for the boss.
            byte deathFrames = (byte)(Owner.GetAnimationArea((int)EntityAnimationKeys.Dying).Width * ((Owner.EntityType == EntityTypeKey.FinalBoss ? 0.3f : 2.0f)));
            Owner.SetAnimation((int)EntityAnimationKeys.Dying, deathFrames, AnimationType.Once);
        }

        /// <summary>
        /// Handles the updating of the DeathEffect.
        /// </summary>
        /// <param name="time">The current GameTime.</param>
        public override void Update(GameTime time)
        {
            // A revived owner ends the action without switching to the death frame.
            if (!Owner.IsDead)
            {
                // resurected?
                IsFinished = true;
            }
            // Once the last frame is reached, the sprite is locked on the single death frame.
            if (Owner.CurrentFrame >= Owner.FrameCount - 1)
            {
                Finish();
            }
        }

        /// <summary>
        /// Disposes of this action.
        /// </summary>
        public override void Dispose()
        {
            // A disposal while still dead snaps the sprite to the death frame so a corpse isn't
            // left mid-animation.
            if (Owner.IsDead)
            {
                Finish();
            }
        }

        /// <summary>
        /// Finishes the animation.
        /// </summary>
        private void Finish()
        {
            // Guard so the death frame is set only once across Update and Dispose.
            if (IsFinished)
            {
                return;
            }

            IsFinished = true;
            Owner.SetAnimation((int)EntityAnimationKeys.Dead, 1, AnimationType.None);
        }

        /// <summary>
        /// Writes the data received by this action.
        /// </summary>
        /// <remarks>Used for networked sessions.</remarks>
        /// <param name="writer">The packet to write to.</param>
        public override void WriteToPacket(PacketWriter writer)
        {
        }

        /// <summary>
        /// Reads the data received for this action.
        /// </summary>
        /// <remarks>Used for networked sessions.</remarks>
        /// <param name="reader">The packet to read from.</param>
        public override void ReadFromPacket(PacketReader reader)
        {
        }
    }
}
