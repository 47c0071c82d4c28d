/*
 * Carries out one spell cast by an entity against a list of targets, either built locally or
 * rebuilt from a network packet. The local constructor works out a damage or healing amount per
 * target up front, and the packet constructor reads the spell type, facing, target IDs and those
 * amounts, so both sides use the same numbers. Update is driven by the owner's cast animation
 * frame: from the middle frame the cast sound plays and the effect sprite animates, from two
 * thirds ApplyDamage runs, and at the last frame the action finishes. _damageHasBeenApplied lets
 * ApplyDamage act at most once per action.
 */
namespace Brimstone.Gameplay.EntityActions
{
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Microsoft.Xna.Framework.Net;
   using Simian;
   using System.Collections.Generic;
   using Microsoft.Xna.Framework.Audio;

   public class MagicAction : EntityActionBase
   {
      private MagicActionType _magicType;
      private List<IEntity> _targets;
      /// <summary>
      /// Parallel to _targets: index i holds the damage or heal amount for _targets[i].
      /// </summary>
      private ushort[] _targetDamageValues;
      private bool _damageHasBeenApplied;
      private IAnimatedSprite _sprite;
      private bool _audioPlayed;

      public override bool IsCritical
      {
         get { return true; }
      }

      public override EntityActionType ActionType
      {
         get { return EntityActionType.Magic; }
      }

      public MagicAction(IEntity owner, PacketReader reader)
         : base(owner)
      {
         this.ReadFromPacket(reader);
         this.SharedConstructor();
      }

      public MagicAction(IEntity owner, MagicActionType magicType, List<IEntity> targets) : base(owner)
      {
         _magicType = magicType;
         _targets = targets;
         // The array is sized from targets.Count, so a null targets list throws here.
         _targetDamageValues = new ushort[targets.Count];
         for (int i = 0; i < _targets.Count; i++)
         {
            if (_magicType != MagicActionType.Heal)
            {
               // Amounts are fixed at cast time using the current player count; receivers take
               // them from the packet instead of recomputing them.
               _targetDamageValues[i] = BrimstoneGameRules.CalculateMagicalDamage(this.Owner, _targets[i], GameLogic.SingletonReference.PlayerCount);
            }
            else
            {
               _targetDamageValues[i] = BrimstoneGameRules.CalculateHealingAmount(this.Owner, _targets[i], GameLogic.SingletonReference.PlayerCount);
            }
         }

         this.SharedConstructor();
      }

      private void SharedConstructor()
      {
         _sprite = new AnimatedSprite(BrimstoneGame.SingletonReference.Content.Load<Texture2D>("effectset"), new Point(64, 128));
         // The effect sheet row is the spell type's numeric value, with a strip ten frames wide.
         _sprite.SetAnimationArea(0, new Rectangle(0, (int)_magicType, 10, 1));
         
         this.IsFinished = false;

         // Cast time scales with cast speed, the freeze factor and the frame count of the Cast
         // area. The result is truncated to a byte.
         var animationTime = (byte)((Owner.GetStatisticTotal(Statistic.CastSpeed) * BrimstoneGameRules.CalculateFreezePercentage(this.Owner)) / 30f * Owner.GetAnimationArea((int)EntityAnimationKeys.Cast).Width);
         // A dead owner gets no cast animation, but the effect sprite timing below is still set.
         if (!this.Owner.IsDead)
         {
            Owner.SetAnimation((int)EntityAnimationKeys.Cast, animationTime, AnimationType.Once);
         }

         // The effect sprite's time is doubled and scaled by the ratio of frame counts: with
         // animationTime 40, 10 effect frames and a 5-frame owner animation, it is 40 * 2 * 2 =
         // 160.
         _sprite.SetAnimation(0, (byte)(animationTime * 2 * (_sprite.FrameCount / (float)Owner.FrameCount)), AnimationType.LoopOneWay);
      }

      public override void Update(GameTime time)
      {
         // The effect sprite advances only from the owner's middle frame, the same point from
         // which Render draws it.
         if (Owner.CurrentFrame >= (int)(Owner.FrameCount / 2f))
         {
            // _audioPlayed limits the cast sound to one play, since the frame condition stays true
            // on every later update.
            if (!_audioPlayed)
            {
               Owner.TriggerSound(GameEntitySounds.MagicCast);
               _audioPlayed = true;
            }
            _sprite.Update(time);
         }

         // With 5 frames the threshold is (int)(5 / 3f * 2) = 3, so damage is applied from frame 3
         // on; repeat calls are ignored by ApplyDamage.
         if (Owner.CurrentFrame >= (int)((Owner.FrameCount / 3f) * 2))
         {
            this.ApplyDamage();
         }

         if (Owner.CurrentFrame >= Owner.FrameCount - 1)
         {
            this.IsFinished = true;
         }
      }

      public override void Render(GameTime time, RenderPass renderPass)
      {
         if (renderPass == RenderPass.Effects && Owner.CurrentFrame >= Owner.FrameCount / 2)
         {
            _sprite.Render(time, Owner.Position, new Vector2(32, 166), Owner.Rotation, Vector2.One, Color.White);
         }
      }

      public override void Dispose()
      {
         // In a networked game, any damage still pending when the action is disposed is applied
         // then, so the spell lands even if the animation is cut short; the once-only flag
         // prevents a second application.
         if (!GameLogic.SingletonReference.IsLocalOnly)
         {
            this.ApplyDamage();
         }
      }

      private void ApplyDamage()
      {
         // Nothing is applied while the game logic isn't running, and the flag stays unset, so a
         // later call can still apply.
         if (!GameLogic.SingletonReference.IsRunning)
         {
            return;
         }

         if (_damageHasBeenApplied)  // Early exit if we've already applied the damage.
         {
            return;
         }
         // The flag is set before the dead-owner check, so a dead local caster's spell is used up
         // without effect.
         _damageHasBeenApplied = true;
         if (GameLogic.SingletonReference.IsLocalOnly && Owner.IsDead)  // Early exit if we're local and we're dead (we could be another client, and need to apply damage).
         {
            return;
         }
         
         for (var i = 0; i < _targets.Count; i++)
         {
            var target = _targets[i];
            // Targets may expire before the release is triggerd.
            if (target != null && !target.IsDead && !target.IsObject)
            {
               bool shouldApplyEffect = false;
               // Damaging spells affect only the opposite side (player against non-player); heals
               // affect only the caster's own side.
               if (_magicType != MagicActionType.Heal)
               {
                  if (Owner.IsPlayer != target.IsPlayer)
                  {
                     shouldApplyEffect = true;
                  }
               }
               else if (Owner.IsPlayer == target.IsPlayer)
               {
                  shouldApplyEffect = true;
               }

               if (shouldApplyEffect)
               {
                  // The hit sound plays for every valid target on the right side, including a
                  // remote player who gets no numbers applied below; spell types not listed play
                  // nothing.
                  switch (_magicType)
                  {
                     case MagicActionType.Flame:
                        Owner.TriggerSound(GameEntitySounds.MagicHit);
                        break;
                     case MagicActionType.Heal:
                        Owner.TriggerSound(GameEntitySounds.HealHit);
                        break;
                     case MagicActionType.Ice:
                        Owner.TriggerSound(GameEntitySounds.FreezeHit);
                        break;
                  }
               }

               // Check that the player is the active player.
               if (target.IsPlayer && !((IPlayerEntity)target).IsLocal)
               {
                  // Don't apply damage if it's a player and they're not local - they'll self correct.
                  shouldApplyEffect = false;
               }
               
               if (shouldApplyEffect)
               {
                  if (_magicType != MagicActionType.Heal)
                  {
                     target.TakeDamage(_targetDamageValues[i]);

                     if (_magicType == MagicActionType.Ice)
                     {
                        // Ice also applies the freeze temporary effect after the damage.
                        target.ApplyTemporaryEffect(GameLogic.SingletonReference.ItemManager.FreezeEffectID, 5, 6);
                     }
                  }
                  else
                  {
                     // Heals restore the stored amount as life over time rather than all at once.
                     target.GainLifeOverTime(_targetDamageValues[i]);
                  }
               }
            }
         }
      }

      public override void WriteToPacket(PacketWriter writer)
      {
         writer.Write((byte)_magicType);
         // Rotation is packed into one byte as a fraction of a full turn: π radians gives 0.5 *
         // 256 = 128, and ReadFromPacket multiplies it back by 2π / 256.
         writer.Write((byte)((Owner.TargetRotation / MathHelper.TwoPi) * 256f));
         // The count is written as a byte, and the field order must match ReadFromPacket exactly.
         writer.Write((byte)_targets.Count);
         for (int i = 0; i < _targets.Count; i++)
         {
            // Each target is sent as its entity ID followed by its amount.
            writer.Write(_targets[i].ID);
            writer.Write(_targetDamageValues[i]);
         }
      }

      public override void ReadFromPacket(PacketReader reader)
      {
         _magicType = (MagicActionType)reader.ReadByte();
         // Reading also sets the owner's TargetRotation.
         Owner.TargetRotation = reader.ReadByte() * MathHelper.TwoPi / 256f;
         byte listSize = reader.ReadByte();
         _targets = new List<IEntity>(listSize);
         _targetDamageValues = new ushort[listSize];
         var entities = GameLogic.SingletonReference.EntityManager.EntityDirectAccessArray;
         for (int i = 0; i < listSize; i++)
         {
            var entityID = reader.ReadUInt16();
            // IDs beyond the entity array become null entries, which ApplyDamage skips.
            _targets.Add(entityID < entities.Length ? entities[entityID] : null);
            // The amount is read even for a null target, which keeps the reader aligned with the
            // next entry.
            _targetDamageValues[i] = reader.ReadUInt16();
         }
      }
   }
}
