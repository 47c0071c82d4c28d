/*
 * Slides its owner in a straight line to a destination at 196 units per second, facing along the
 * path and playing the cast animation once over the travel. The action is built either locally
 * from a destination or from a packet carrying it as a half-precision vector. Both routes compute
 * the per-second move vector before SetDefaults uses it. Update advances the owner each frame and
 * marks the action finished once the destination is reached.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Brimstone.Gameplay.EntityActions;

namespace Brimstone.Gameplay.EntityActions
{
    public class DodgeAction : EntityActionBase
    {
        private Vector2 _moveAmount;
        private Vector2 _newPosition;

        public override bool IsCritical
        {
            get { return true; }
        }

        public override EntityActionType ActionType
        {
            get { return EntityActionType.Dodge; }
        }

        public DodgeAction(IEntity owner, PacketReader reader) : base(owner) 
        {
            this.ReadFromPacket(reader);
            this.SetDefaults();
        }

        public DodgeAction(IEntity owner, Vector2 newPosition) : base(owner) 
        {
            this.IsFinished = false;
            _newPosition = newPosition;
            this.SetDefaults();
        }

        private void SetDefaults()
        {
            this.CalculateMoveAmount();

            // The value given to the animation is the cast area width divided by the travel time
            // (distance / 196). A width of 8 over 98 units takes half a second, giving 16.
            byte animtime = (byte)(Owner.GetAnimationArea((int)EntityAnimationKeys.Cast).Width / ((_newPosition - Owner.Position).Length() / _moveAmount.Length()));
            Owner.SetAnimation((int)EntityAnimationKeys.Cast, animtime, AnimationType.Once);
            Vector2 delta = Owner.Position - _newPosition;
            // Atan2 of owner minus destination, turned by 90 degrees, points the owner along the
            // dodge.
            Owner.Rotation = (float)Math.Atan2(delta.Y, delta.X) + MathHelper.ToRadians(90);
            Owner.TargetRotation = Owner.Rotation;
        }

        public override void Update(GameTime time)
        {
            Vector2 newmove = _moveAmount * (float)time.ElapsedGameTime.TotalSeconds;

            // Snaps to the destination when one more step would reach or pass it, so the owner
            // never overshoots.
            if ((_newPosition - Owner.Position).Length() <= newmove.Length())
            {
                Owner.Position = _newPosition;
                this.IsFinished = true;
            }
            else
            {
                Owner.Position += newmove;
            }

            Owner.TargetPosition = Owner.Position;
		}

        public override void Dispose() { }

        private void CalculateMoveAmount()
        {
            _moveAmount = (_newPosition - Owner.Position);

            // A zero-length vector normalizes to NaN components, which the next check turns into
            // no movement.
            if (_moveAmount.LengthSquared() != 1)
            {
                _moveAmount.Normalize();
            }

            if (float.IsNaN(_moveAmount.X) || float.IsNaN(_moveAmount.Y))
            {
                _moveAmount = Vector2.Zero;
            }

            _moveAmount *= 196f;
        }

        public override void WriteToPacket(PacketWriter writer)
        {
            // Packed as two half floats in one uint that ReadFromPacket unpacks. Coordinates lose
            // precision on the way: between 2048 and 4096 only even values survive.
            HalfVector2 half = new HalfVector2(_newPosition);
            writer.Write(half.PackedValue);
        }

        public override void ReadFromPacket(PacketReader reader)
        {
            HalfVector2 half = new HalfVector2();
            half.PackedValue = reader.ReadUInt32();
            _newPosition = half.ToVector2();

            this.CalculateMoveAmount();
        }
    }
}
