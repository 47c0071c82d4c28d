/*
 * Carries out one attack by an entity. On creation it plays the attack animation and sound, and a
 * local attack rolls its hit and damage once. A copy built from a packet reads its target and
 * damage instead. Update applies the damage when the animation reaches its midpoint and finishes
 * on the last frame. In a networked game Dispose applies it too, and a flag makes sure damage
 * lands at most once. WriteToPacket and ReadFromPacket must keep the same field order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Brimstone.Gameplay;

namespace Brimstone.Gameplay.EntityActions
{
    public class AttackAction : EntityActionBase
    {
        //  Constructor
        public AttackAction(IEntity owner, IEntity target)
            : base(owner)
        {
            SetDefaults();
            bool damageValid = false;
            // Null targets and objects are never hit, and two players never hit each other. In
            // those cases _target stays null and the attack only animates.
            if (target != null && !target.IsObject)
            {
                if (!this.Owner.IsPlayer || !target.IsPlayer) damageValid = BrimstoneGameRules.CheckHit(owner, target);
            }
            if (damageValid)
            {
                _target = target;
                // Damage is fixed here, at creation, and WriteToPacket sends it unchanged.
                _damage = BrimstoneGameRules.CalculatePhysicalDamage(this.Owner, _target, GameLogic.SingletonReference.PlayerCount);
            }

        }

        public AttackAction(IEntity owner, PacketReader reader)
            : base(owner)
        {
            SetDefaults();
            ReadFromPacket(reader);
        }

        private void SetDefaults()
        {
            IsFinished = false;
            // A dead owner skips the animation but still plays the attack sound.
            if (!this.Owner.IsDead)
            {
                //  Set the owners swing speed with our calculated value
                byte swingSpeed = (byte)(this.Owner.GetStatisticTotal(Statistic.AttackSpeed)
                    * BrimstoneGameRules.CalculateFreezePercentage(this.Owner)
                    / 30f * this.Owner.GetAnimationArea((int)EntityAnimationKeys.Attack)
                    .Width);
                // Speed is attack speed times the freeze factor, divided by 30, times the attack
                // frame count. For example, speed 75, factor 1 and 6 frames give 75 / 30 * 6 = 15.
                this.Owner.SetAnimation((int)EntityAnimationKeys.Attack, swingSpeed, AnimationType.Once);
            }
            this.Owner.TriggerSound(GameEntitySounds.Attack);
        }

        //  Public Properties
        public override EntityActionType ActionType { get { return EntityActionType.Attack; } }
        public override bool IsCritical { get { return true; } }

        //  EntityActionBase
        public override void Update(GameTime time)
        {
            // This uses integer half of the frame count: with 6 frames, damage lands from frame 3
            // and the action finishes at frame 5.
            if (this.Owner.CurrentFrame >= this.Owner.FrameCount / 2)
            {
                ApplyDamage();
            }
            if (this.Owner.CurrentFrame >= this.Owner.FrameCount - 1) IsFinished = true;
        }

        public override void Dispose()
        {
            // In networked games an attack cut off before its midpoint still deals its damage;
            // _damageHasBeenApplied keeps it from landing twice.
            if (!GameLogic.SingletonReference.IsLocalOnly) ApplyDamage();
        }

        private void ApplyDamage()
        {
            if (!GameLogic.SingletonReference.IsRunning)
            {
                //  Don't apply if we've stopped the game (server received stop command)
                return;
            }
            if (_damageHasBeenApplied) return;
            // The flag is set before the remaining checks, so an attack skipped below is never
            // retried.
            _damageHasBeenApplied = true;
            //  Local games won't send a Dead packet to itself, so keep track here
            //      If we die, don't apply the damage
            if (GameLogic.SingletonReference.IsLocalOnly && this.Owner.IsDead) return;
            if (_target != null && !_target.IsDead && !_target.IsObject)
            {
                //  Can't hit each other
                bool damageCheck = false;
                if (this.Owner.IsPlayer != _target.IsPlayer) damageCheck = true;
                // A player is damaged only on the machine where that player is local.
                if (_target.IsPlayer && !(_target as IPlayerEntity).IsLocal) damageCheck = false;
                if (damageCheck)
                {
                    this.Owner.TriggerSound(GameEntitySounds.AttackHit);
                    _target.TakeDamage(_damage);
                    //  Apply Freeze damage
                    if (Owner.GetStatisticTotal(Statistic.Freeze) > 0)
                    {
                        _target.ApplyTemporaryEffect(GameLogic.SingletonReference.ItemManager.FreezeEffectID, 5, 6.0);
                    }
                }
            }
        }

        public override void WriteToPacket(PacketWriter writer)
        {
            bool hasTarget = (_target != null);
            writer.Write((byte)(hasTarget ? 1 : 0));
            // Rotation is packed into one byte of 256 steps: π radians becomes 128, and
            // ReadFromPacket turns 128 back into π.
            writer.Write((byte)(Owner.TargetRotation / MathHelper.TwoPi * 256f));
            if (hasTarget)
            {
                writer.Write(_target.ID);
                writer.Write(_damage);
            }
        }

        public override void ReadFromPacket(PacketReader reader)
        {
            bool hasTarget = reader.ReadByte() == 1;
            Owner.TargetRotation = (reader.ReadByte() * MathHelper.TwoPi) / 256f;
            if (hasTarget)
            {
                ushort targetID = reader.ReadUInt16();
                IEntity[] entities = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray;
                _target = targetID < entities.Length ? entities[targetID] : null;
                _damage = reader.ReadUInt16();
            }
        }
        private IEntity _target; ushort _damage;
        private bool _damageHasBeenApplied;
    }
}
