/*
 * A door as a non-creature world object that swings 90 degrees to either side of its closed pose
 * and back. Initialize records the closed position and rotation, then applies the state byte that
 * came with the initial data. Use picks the swing direction from the side the user stands on.
 * ThinkSetDoorState applies the change and broadcasts a DoorState packet, which remote copies
 * route through ReadDoorStateFromPacket. SetDoorState is the one place that moves the door, plays
 * its sound and marks the closed footprint as blocking or free for field of view.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay
{
    public class DoorEntity : NonPlayerEntity
    {
        /// <summary>
        /// Backed by a byte so the state goes onto packets as a single byte and is cast straight
        /// back on read.
        /// </summary>
        private enum DoorState : byte
        {
            Closed,
            OpenForward,
            OpenBackward
        }

        private Vector2 _closedPosition;
        private float _closedRotation;
        /// <summary>
        /// Half the longer side of the relative bounds, used in both axes. It is added to the
        /// closed position when open, so the door swings out beside its frame.
        /// </summary>
        private Vector2 _positionOffset;
        private DoorState _doorState;

        public override string UseContextTip
        {
            get { return _doorState == DoorState.Closed ? "Open" : "Close"; }
        }

        public override EntityTypeKey EntityType
        {
            get { return EntityTypeKey.Door; }
        }

        public override bool IsCreature
        {
            get { return false; }
        }

        public override bool IsObject
        {
            get { return true; }
        }

        public DoorEntity(ushort entityID, int level) : base(entityID, level)
        {
            this.Name = "Door";
            this.SetStatisticBase(Statistic.MoveSpeed, 0);
            this.SetStatisticBase(Statistic.AttackSpeed, 1);
            this.SetStatisticBase(Statistic.Strength, 1);
            this.SetStatisticBase(Statistic.Dexterity, 1);
            this.SetStatisticBase(Statistic.Toughness, 5000);
            this.SetStatisticBase(Statistic.Magic, 1);

            this.BoundsSize = new Point(64, 12);
            this.BlocksLineOfSight = true;
            this.AlwaysVisible = true;

            this.SetAnimationArea((int)EntityAnimationKeys.Stand, new Rectangle(4, 16, 1, 1));
            this.SetAnimationArea((int)EntityAnimationKeys.Walk, new Rectangle(4, 16, 1, 1));
            this.SetAnimationArea((int)EntityAnimationKeys.Attack, new Rectangle(4, 16, 1, 1));
            this.SetAnimationArea((int)EntityAnimationKeys.Dead, new Rectangle(4, 16, 1, 1));
        }

        /// <summary>
        /// Writes the identification ahead of the state byte. ReadDoorStateFromPacket reads only
        /// that byte and applies it through SetDoorState.
        /// </summary>
        protected void WriteDoorStateToPacket(PacketWriter writer)
        {
            this.WriteIdentificationToPacket(writer);
            writer.Write((byte)_doorState);
        }

        protected void ReadDoorStateFromPacket(PacketReader reader)
        {
            this.SetDoorState((DoorState)reader.ReadByte());
        }

        /// <summary>
        /// The initial data is only the state byte. The read side just stores it, because the
        /// closed pose is not recorded until Initialize, which then applies the state.
        /// </summary>
        protected override void WriteInitialDataToPacket(PacketWriter writer)
        {
            writer.Write((byte)_doorState);
        }

        protected override void ReadInitialDataFromPacket(PacketReader reader)
        {
            _doorState = (DoorState)reader.ReadByte();
        }

        protected override Action<PacketWriter> GetPacketWriteMethod(NetworkDataType packetType)
        {
            // DoorState packets go to the door's own writer, and every other type falls through to
            // the base entity.
            if (packetType == NetworkDataType.DoorState)
            {
                return WriteDoorStateToPacket;
            }
            else
            {
                return base.GetPacketWriteMethod(packetType);
            }
        }

        protected override Action<PacketReader> GetPacketReadMethod(NetworkDataType packetType)
        {
            if (packetType == NetworkDataType.DoorState)
            {
                return ReadDoorStateFromPacket;
            }
            else
            {
                return base.GetPacketReadMethod(packetType);
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            this.AlwaysOnBottom = true;

            // For bounds 64 wide and 12 high the offset is (32, 32).
            if (this.RelativeBounds.Width > this.RelativeBounds.Height)
            {
                _positionOffset = new Vector2(RelativeBounds.Width / 2, RelativeBounds.Width / 2);
            }
            else
            {
                _positionOffset = new Vector2(RelativeBounds.Height / 2, RelativeBounds.Height / 2);
            }

            // These must be captured before SetDoorState runs, since both open poses and the
            // closed footprint are computed from them.
            this._closedPosition = Position;
            this._closedRotation = Rotation;

            this.SetDoorState(_doorState);
        }

        public override bool RequiresThink(GameTime time)
        {
            return false;
        }

        public override void Think(GameTime time)
        {
            base.Think(time);
        }

        public override EntityUseResponse Use(IEntity user)
        {
            // An open door always closes. A closed door with rotation 0 opens forward when the
            // user is above it (smaller Y), moving down and turning +90 degrees. Any other closed
            // rotation compares X instead.
            if (_doorState != DoorState.Closed)
            {
                this.ThinkSetDoorState(DoorState.Closed);
            }
            else if (_closedRotation == 0f)
            {
                this.ThinkSetDoorState(user.Position.Y < this.Position.Y ? DoorState.OpenForward : DoorState.OpenBackward);
            }
            else
            {
                this.ThinkSetDoorState(user.Position.X < this.Position.X ? DoorState.OpenForward : DoorState.OpenBackward);
            }

            return EntityUseResponse.ActionTaken;
        }

        private void ThinkSetDoorState(DoorState state)
        {
            if (state == DoorState.Closed)
            {
                this.Rotation = this.TargetRotation;
                this.SetDoorState(state);
            }
            else
            {
                this.SetDoorState(state);
            }

            // Broadcast after the local change so the packet carries the new state byte.
            this.SendPacket(NetworkDataType.DoorState, true);
        }

        private void SetDoorState(DoorState state)
        {
            if (state == DoorState.Closed)
            {
                this.TargetRotation = _closedRotation;
                this.TargetPosition = _closedPosition;
            }
            else
            {
                // Forward turns and shifts positively, and backward shifts the swung axis
                // negatively.
                int direction = state == DoorState.OpenForward ? 1 : -1;

                if (_closedRotation == 0f)
                {
                    // Example: closed at (100, 100) with offset (32, 32), OpenForward gives (132,
                    // 132) and OpenBackward gives (132, 68).
                    this.TargetPosition = _closedPosition + (new Vector2(1, direction) * _positionOffset);
                }
                else
                {
                    this.TargetPosition = _closedPosition + (new Vector2(direction, 1) * _positionOffset);
                }

                this.TargetRotation = _closedRotation + (direction * MathHelper.ToRadians(90));
            }

            // Current and target transforms are both set, so the door snaps into place rather than
            // animating.
            this.Rotation = this.TargetRotation;
            this.Position = this.TargetPosition;
            _doorState = state;

            this.TriggerSound("doortoggle");
            IArea area = GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[this.AreaID.Value];

            // The closed footprint is used in both states, so opening frees exactly the tiles the
            // closed door blocked. Tiles the door swings onto are left as they were.
            area.SetFieldOfViewTileTypeInArea(this.ClosedRelativeBounds(), _doorState == DoorState.Closed ? FieldOfViewTileType.BlockViewing : FieldOfViewTileType.Free);
        }

        /// <summary>
        /// The closed footprint in area space, with width and height swapped when the rotation lies
        /// outside the first and third quadrants, so a door turned 90 degrees stands upright.
        /// </summary>
        private Rectangle ClosedRelativeBounds()
        {
            int height = (_closedRotation >= 0f && _closedRotation < MathHelper.PiOver2) 
                || (_closedRotation >= MathHelper.Pi && _closedRotation < MathHelper.PiOver2 + MathHelper.Pi) 
                ? this.BoundsSize.Y / 2 : this.BoundsSize.X / 2;

            int width = (_closedRotation >= 0f && _closedRotation < MathHelper.PiOver2) 
                || (_closedRotation >= MathHelper.Pi && _closedRotation < MathHelper.PiOver2 + MathHelper.Pi) 
                ? this.BoundsSize.X / 2 : this.BoundsSize.Y / 2;

            // For BoundsSize 64 by 12 at rotation 0 this is a 64 by 12 rectangle centred on the
            // closed position, and at PiOver2 it becomes 12 by 64. Rotations below 0, or at 2*Pi
            // and above, fall in neither range and also swap.
            return new Rectangle((int)_closedPosition.X - width, (int)_closedPosition.Y - height, width * 2, height * 2);
        }
    }
}
