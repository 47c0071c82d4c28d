/*
 * Walks an entity toward its TargetPosition as a non-critical action. Each Update moves it by move
 * speed times elapsed time, scaled by the freeze factor, and snaps it onto the target when the
 * remaining distance is shorter than one step. The action finishes once the entity arrives or
 * dies. The looping walk animation started in the constructor drives footstep sounds on frame 0
 * and on the middle frame. The packet methods read and write nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay.EntityActions
{
    public class MoveAction : EntityActionBase
    {
        private int _lastFrame = 0;

        public MoveAction(IEntity owner)
            : base(owner)
        {
            IsFinished = false;

            // The frame rate passed to SetAnimation is twice the width of the Walk area. The
            // byte cast wraps any result above 255.
            byte framesPerSecond = (byte)(Owner.GetAnimationArea((int)EntityAnimationKeys.Walk).Width * 2);
            Owner.SetAnimation((int)EntityAnimationKeys.Walk, framesPerSecond, AnimationType.LoopOneWay);
        }

        public override bool IsCritical
        {
            get { return false; }
        }

        public override EntityActionType ActionType
        {
            get { return EntityActionType.Move; }
        }

        #region IEntityAction implementation

        public override void Update(GameTime time)
        {
            // Exact equality works as the finish test because the snap below puts the entity
            // precisely on TargetPosition.
            if (Owner.Position == Owner.TargetPosition || Owner.IsDead)
            {
                //Owner has reached its TargetPosition, or has died.
                IsFinished = true;
                return;
            }

            Vector2 directionToTargetPosition = Owner.TargetPosition - Owner.Position;

            float traveledDistance = Owner.GetStatisticTotal(Statistic.MoveSpeed) * (float)time.ElapsedGameTime.TotalSeconds;
            traveledDistance *= BrimstoneGameRules.CalculateFreezePercentage(Owner);

            // Only non-player entities are turned to face their path; player rotation is left to
            // other code.
            if (!Owner.IsPlayer && directionToTargetPosition != Vector2.Zero)
                Owner.TargetRotation = (float)(Math.Atan2(directionToTargetPosition.Y, directionToTargetPosition.X) + MathHelper.ToRadians(90));

            Vector2 positionAfterTravelingTraveledDistanceTowardTargetPosition;
            // Example: a speed of 100 over a 0.016 s frame is a 1.6-unit step, so anything closer
            // than 1.6 units is reached this frame.
            if (directionToTargetPosition.Length() < Math.Abs(traveledDistance))
            {
                //Owner will move exactly to TargetPosition this frame.
                positionAfterTravelingTraveledDistanceTowardTargetPosition = Owner.TargetPosition;
            }
            else
            {
                //Owner will NOT reach TargetPosition this frame, so move it towards it by the traveled distance this frame.
                if (directionToTargetPosition.LengthSquared() != 1)
                    directionToTargetPosition.Normalize();

                // This guard matters when the step is zero, because then a zero direction reaches
                // this branch; a zero vector leaves the entity in place instead of turning its
                // position into NaN.
                if (float.IsNaN(directionToTargetPosition.X) || float.IsNaN(directionToTargetPosition.Y))
                    directionToTargetPosition = Vector2.Zero;

                directionToTargetPosition *= traveledDistance;
                positionAfterTravelingTraveledDistanceTowardTargetPosition = Owner.Position + directionToTargetPosition;
            }

            Owner.Position = positionAfterTravelingTraveledDistanceTowardTargetPosition;

            // The middle frame is the second footfall; an 8-frame walk steps on frames 0 and 4.
            int stepFrame = Owner.FrameCount/2;
            // Comparing against _lastFrame plays each footstep only when the frame is first
            // reached, not on every update that stays on it.
            if (Owner.CurrentFrame == 0 && _lastFrame != 0)
            {
                Owner.TriggerSound(GameEntitySounds.Footstep);
            }

            if (Owner.CurrentFrame == stepFrame && _lastFrame != stepFrame)
            {
                Owner.TriggerSound(GameEntitySounds.Footstep);
            }

            _lastFrame = Owner.CurrentFrame;
        }

        public override void Dispose()
        {
        }

        public override void WriteToPacket(PacketWriter writer)
        {
        }

        public override void ReadFromPacket(PacketReader reader)
        {
        }

        #endregion
    }
}
