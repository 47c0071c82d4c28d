/*
 * Drives one entity's cast-and-fire action. Building it starts the cast animation. Update then
 * waits for set fractions of that animation to play the cast sound once and fire once, and holds
 * 0.3 seconds more before marking the action finished. The local creator supplies type and
 * direction, while remote copies rebuild start, direction, damage and type from a packet read in
 * the order WriteToPacket writes it. Firing goes through the area the owner stands in, and the
 * final boss fires a ring of shots instead of one. Dispose fires any shot not yet fired when the
 * game is networked.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Net;
using Simian.Core;

namespace Brimstone.Gameplay.EntityActions
{
    public class ProjectileAction : EntityActionBase
    {
        private Vector2 _startPosition;
        private Vector2 _direction;
        private ushort _damage;
        /// <summary>
        /// Set by the first firing attempt that gets past the running check, so the per-frame calls
        /// in Update and the call in Dispose fire at most once.
        /// </summary>
        private bool _projectileAlreadySpawned = false;
        private ProjectileType _projectileType;
        /// <summary>
        /// Zero until the last frame is reached; after that it holds the game time in seconds at
        /// which the action may finish.
        /// </summary>
        private double _finishTime = 0;
        private bool _audioPlayed = false;

        public override bool IsCritical
        {
            get
            {
                return true;
            }
        }

        public override EntityActionType ActionType
        {
            get
            {
                return EntityActionType.Projectile;
            }
        }

        public ProjectileAction(IEntity owner, PacketReader reader) : base(owner)
        {
            this.SetDefaults();
            this.ReadFromPacket(reader);
        }

        public ProjectileAction(IEntity owner, ProjectileType projectileType, Vector2 direction) : base(owner)
        {
            this.SetDefaults();
            _projectileType = projectileType;
            _direction = direction;

            // A zero vector normalizes to NaN components, which the next check replaces with
            // Vector2.One.
            if (_direction.LengthSquared() != 1)
            {
                _direction.Normalize();
            }

            if (Single.IsNaN(_direction.X) || Single.IsNaN(_direction.Y))
            {
                _direction = Vector2.One;
            }

            // The shot starts outside the owner along the direction: an owner 32 wide starts it 32
            // / 1.5 ≈ 21.3 units from its position.
            _startPosition = owner.Position + _direction * (owner.RelativeBounds.Width / 1.5f);
        }

        public override void WriteToPacket(PacketWriter writer)
        {
            // Each vector is packed as two half-precision floats in one 32-bit value, so positions
            // and directions arrive with reduced precision; ReadFromPacket must read the fields in
            // this same order.
            HalfVector2 packed = new HalfVector2(_startPosition);
            writer.Write(packed.PackedValue);
            packed = new HalfVector2(_direction);
            writer.Write(packed.PackedValue);
            writer.Write(_damage);
            writer.Write((byte)_projectileType);
        }

        public override void ReadFromPacket(PacketReader reader)
        {
            HalfVector2 packed = new HalfVector2();
            packed.PackedValue = reader.ReadUInt32();
            _startPosition = packed.ToVector2();
            packed.PackedValue = reader.ReadUInt32();
            _direction = packed.ToVector2();
            _damage = reader.ReadUInt16();
            _projectileType = (ProjectileType)reader.ReadByte();

            if (Owner.EntityType != EntityTypeKey.FinalBoss)
            {
                // Turns the owner to face the shot; a direction of (1, 0) gives atan2 = 0 and so a
                // rotation of pi/2.
                Owner.TargetRotation = MathHelper.ToRadians(90) + (float)Math.Atan2(_direction.Y, _direction.X);
            }
        }

        private void SetDefaults()
        {
            this.IsFinished = false;
            //Animation speed depends on ranged speed and freeze
            byte framesToPlay = (byte)((Math.Max(80, (int)Owner.GetStatisticTotal(Statistic.RangedSpeed)) * BrimstoneGameRules.CalculateFreezePercentage(Owner) / 30) * Owner.GetAnimationArea((int)EntityAnimationKeys.Cast).Width);
            // A dead owner keeps its current animation, so the frame checks in Update then read
            // that animation instead.
            if (!Owner.IsDead)
            {
                Owner.SetAnimation((int)EntityAnimationKeys.Cast, framesToPlay, AnimationType.Once);
            }
        }

        public override void Update(GameTime time)
        {
            // Thresholds are fractions of FrameCount: with 3 frames the sound plays from frame
            // (int)1.5 = 1, the shot fires from frame 2, and the 0.3-second finish wait also
            // starts on frame 2.
            if (Owner.CurrentFrame >= (int)(Owner.FrameCount / 2f) && !_audioPlayed)
            {
                if (Owner.IsPlayer)
                {
                    Owner.TriggerSound(GameEntitySounds.ProjectileCast);
                }
                else
                {
                    Owner.TriggerSound(GameEntitySounds.MagicCast);
                }
                _audioPlayed = true;
            }
            // Called on every frame past the threshold; the flag in SpawnProjectile makes only the
            // first call fire.
            if (Owner.CurrentFrame >= (int)(2 * (Owner.FrameCount / 3f)))
            {
                SpawnProjectile();
            }
            if (Owner.CurrentFrame >= Owner.FrameCount - 1)
            {
                //Wait an additional time period to allow the animation to look right
                if (_finishTime != 0)
                {
                    if (time.TotalGameTime.TotalSeconds > _finishTime)
                    {
                        IsFinished = true;
                    }
                }
                else
                {
                    // The first frame at the end only records the deadline; IsFinished is set on a
                    // later frame once game time passes it.
                    _finishTime = time.TotalGameTime.TotalSeconds + 0.3;
                }
            }
        }

        public override void Dispose()
        {
            // In a networked game an action disposed before its firing frame still fires here; in
            // a local-only game an unfired shot is dropped.
            if (!GameLogic.SingletonReference.IsLocalOnly)
            {
                SpawnProjectile();
            }
        }

        private void SpawnProjectile()
        {
            // Returns before setting the flag, so a call made while the game is not running leaves
            // a later call free to fire.
            if (!GameLogic.SingletonReference.IsRunning)
            {
                return;
            }
            if (_projectileAlreadySpawned)
            {
                return;
            }
            _projectileAlreadySpawned = true;

            // The flag is already set, so in a local-only game a dead owner's shot is skipped for
            // good rather than retried.
            if (GameLogic.SingletonReference.IsLocalOnly && Owner.IsDead)
            {
                return;
            }

            if (Owner.AreaID != null)
            {
                // Other entities fire one shot from the start position and direction fixed at
                // construction or read from the packet.
                if (Owner.EntityType != EntityTypeKey.FinalBoss)
                {
                    GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[Owner.AreaID.Value].SpawnProjectile(Owner, _projectileType, _startPosition, _direction);
                }
                else
                {
                    //Final boss spawns a circle of attacks
                    for (int x = -2; x <= 2; x++)
                    {
                        for (int y = -2; y <= 2; y++)
                        {
                            // An offset with both parts even, such as (2, 0), points the same way
                            // as a shorter one, so it is skipped: 16 directions, one shot each.
                            if (x % 2 != 0 || y % 2 != 0)
                            {
                                Vector2 newDirection = new Vector2(x, y);
                                if (newDirection.LengthSquared() != 1)
                                {
                                    newDirection.Normalize();
                                }

                                if (!Single.IsNaN(newDirection.X) && !Single.IsNaN(newDirection.Y))
                                {
                                    // Each ring shot starts from the owner's current position
                                    // rather than the stored start, offset by the same width / 1.5
                                    // distance as a single shot.
                                    Vector2 newStart = Owner.Position + newDirection * (Owner.RelativeBounds.Width / 1.5f);

                                    GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[Owner.AreaID.Value].SpawnProjectile(Owner, _projectileType, newStart, newDirection);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
