using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay.EntityActions
{
    /// <summary>
    /// Handles the entity recoiling from a hit and the associated animation.
    /// </summary>
    public class FlinchAction : EntityActionBase
    {
        /// <summary>
        /// A flinch is only a reaction, so any new action may cut it short.
        /// </summary>
        public override bool IsCritical
        {
            get { return false; }
        }

        /// <summary>
        /// The type of action this class will execute.
        /// </summary>
        public override EntityActionType ActionType
        {
            get { return EntityActionType.Flinch; }
        }

        /// <summary>
        /// Creates a new instance of the FlinchAction class.
        /// </summary>
        /// <param name="owner">The entity to attach this behavior to.</param>
        public FlinchAction(IEntity owner)
            : base(owner)
        {
            IsFinished = false;
            // The flinch row plays once at four frames per second per cell, so a one-cell flinch
            // holds for a quarter of a second. Until it ends the owner does not start walking.
            byte flinchFrames = (byte)(Owner.GetAnimationArea((int)EntityAnimationKeys.Flinch).Width * 4.0f);
            Owner.SetAnimation((int)EntityAnimationKeys.Flinch, flinchFrames, AnimationType.Once);
        }

        /// <summary>
        /// Handles the updating of the FlinchAction.
        /// </summary>
        /// <param name="time">The current GameTime.</param>
        public override void Update(GameTime time)
        {
            // The action ends on the last frame; the entity then returns to its idle animation.
            if (Owner.CurrentFrame >= Owner.FrameCount - 1)
            {
                IsFinished = true;
            }
        }

        /// <summary>
        /// Disposes of this action.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Flinches are not sent over the network, so nothing is written.
        /// </summary>
        /// <param name="writer">The packet to write to.</param>
        public override void WriteToPacket(PacketWriter writer)
        {
        }

        /// <summary>
        /// Flinches are not sent over the network, so nothing is read.
        /// </summary>
        /// <param name="reader">The packet to read from.</param>
        public override void ReadFromPacket(PacketReader reader)
        {
        }
    }
}
