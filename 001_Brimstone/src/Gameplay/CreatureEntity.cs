/*
 * Runs the AI of non-player creatures as a small state machine with four behaviours (aggressive,
 * wander, dodge, flee), and handles what happens when they die. RequiresThink sets _pendingThink
 * and Think clears it, so a creature is never queued twice; Think then calls the method for the
 * current Behavior, and each of those may set a new Behavior for the next think, at least 0.33 s
 * later. Taking damage can make a melee wanderer aggressive or push a ranged creature into
 * fleeing. On death the creature awards experience and may roll loot, which Use and Render then
 * expose. Wander, flee and chase movement all pass through ThinkMoveInDirection, which bends the
 * heading away from or in line with nearby creatures through the shared _flockAdjustedDirection
 * field.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Simian.Core;
using Simian;
using Brimstone.Gameplay.EntityActions;

namespace Brimstone.Gameplay
{
    public abstract class CreatureEntity : NonPlayerEntity, IContainer
    {
        protected enum AttackType
        {
            Melee,
            ProjectileMagical,
            ProjectilePhysical
        }

        protected enum BehaviorMode
        {
            Aggressive,
            Wander,
            Dodge,
            Flee
        }

        protected BehaviorMode Behavior { get; set; }
        protected AttackType AttackMode { get; set; }

        /// <summary>
        /// Set by RequiresThink and cleared in Think; while it is true RequiresThink refuses, so a
        /// creature waits in the think queue at most once at a time.
        /// </summary>
        private bool _pendingThink;

        /// <summary>
        /// Besides spacing out thinks, this scales step length: moves use MoveSpeed * 0.33 * 3, so
        /// a speed of 100 gives a 99-unit step per think.
        /// </summary>
        private readonly double _thinkInterval = 0.33; //3x per sec
        private double _nextThinkTime;
        private readonly int _dodgeDistance = 96; //1.5 tiles
        /// <summary>
        /// Always compared squared (56² = 3136), so there is no square root per check.
        /// </summary>
        private readonly float _attackRange = 56; //1 tiles
        private readonly float _sightRange = 650; //10.15625 tiles
        /// <summary>
        /// Larger than _sightRange (650), so a target picked up near the edge of sight is not
        /// dropped on the next think.
        /// </summary>
        private readonly float _abandonTargetRange = 750; // 11.71875 tiles
        /// <summary>
        /// A fleeing creature keeps running while its target is closer than this; 320² = 102400 is
        /// the squared value it is compared against.
        /// </summary>
        private float _fleeToDistance = 320; // 5 tiles

        /// <summary>
        /// Counts consecutive wander thinks; every other behaviour resets it in Think, and the
        /// third wander think in a row switches to Aggressive, so a creature wanders for at most
        /// two steps before looking for a target.
        /// </summary>
        private int _wanderCounter = 0;
        /// <summary>
        /// Consecutive chase moves that failed; reset by any move that does not fail.
        /// </summary>
        private int _moveBlockedCounter = 0;
        /// <summary>
        /// Scratch heading shared by ThinkMoveInDirection and AdjustDirectionForFlock during one
        /// move; it only holds meaning within that call.
        /// </summary>
        private Vector2 _flockAdjustedDirection = Vector2.Zero;
        /// <summary>
        /// Game time at which the loot marker starts to fade in, set 0.2 s after the loot is
        /// rolled.
        /// </summary>
        private double _showLootTime = 0.0;
        /// <summary>
        /// The delegate is created once in the constructor, so ForEachLocalEntity does not get a
        /// new delegate on every move.
        /// </summary>
        private Action<IEntity> _adjustDirectionForFlockCallback;

        public override string UseContextTip
        {
            // A non-empty tip also tells Render to draw the loot marker.
            get { return (IsDead && Items != null && Items.Count > 0) ? "Loot" : string.Empty; }
        }

        /// <summary>
        /// Cooldown for ConsiderFleeing: fleeing can start at most once every 6 s.
        /// </summary>
        private double _nextFleeTime;
        /// <summary>
        /// Throttles target searches while idle to one every 0.5 s.
        /// </summary>
        private double _nextGetTargetTime;

        public CreatureEntity(ushort entityID, int level)
            : base(entityID, level)
        {
            _adjustDirectionForFlockCallback = AdjustDirectionForFlock;
        }

        protected override void OnDamageTaken(ushort damage)
        {
            base.OnDamageTaken(damage);

            // A melee creature only goes from wandering to aggressive; ranged creatures may flee
            // instead, subject to the 6 s cooldown.
            if (AttackMode == AttackType.Melee)
            {
                if (Behavior == BehaviorMode.Wander)
                    Behavior = BehaviorMode.Aggressive;
            }
            else
            {
                ConsiderFleeing();
            }

            if (IsDead)
            {
                // Experience goes to the whole area the creature died in, not only to the player
                // who hit it.
                GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].DistributeExperience(BrimstoneGameRules.CalculateExperience(this));
                // Loot is rolled once (only while Items is null): always for creatures with a
                // modifier, otherwise only when Random.Next(10), which returns 0 to 9, gives 0, a
                // 1-in-10 chance.
                if (Items == null && (CreatureModifierID != null || BrimstoneGame.SingletonReference.Random.Next(10) == 0))
                {
                    // Creatures with a modifier pass a level one higher and larger arguments to
                    // CreateLoot; a mid boss uses its own loot call, but only once the roll above
                    // has passed.
                    if(EntityType != EntityTypeKey.MidBoss)
                        Items = GameLogic.SingletonReference.ItemManager.CreateLoot((byte)(CreatureModifierID != null ? (Level + 1) : Level),
                            (byte)(CreatureModifierID != null ? 1 : 0),
                            (byte)(CreatureModifierID != null ? 4 : 2),
                            CreatureModifierID != null ? 50 : 10,
                            true);
                    else
                        Items = GameLogic.SingletonReference.ItemManager.CreateMidBossLoot(Level);

                    _showLootTime = BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds + 0.2;
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public List<IItem> Items { get; private set; }

        public override bool IsCreature
        {
            get
            {
                return true;
            }
        }

        public override bool IsObject
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true at most once per pending think, and only for a living creature that is not
        /// in a critical action and whose next think time has come.
        /// </summary>
        public override bool RequiresThink(GameTime time)
        {
            if (IsDead)
                return false;

            if (_pendingThink || this.IsPerformingCriticalAction)
                return false;

            if (time.TotalGameTime.TotalSeconds < _nextThinkTime)
                return false;

            _pendingThink = true;

            return true;
        }

        public override void Think(GameTime time)
        {
            base.Think(time);

            if (AreaID == null)
                return;

            if (IsDead)
                return;

            // Cleared only after the area and death checks, so the next RequiresThink can accept
            // again once _nextThinkTime passes.
            _pendingThink = false;

            _nextThinkTime = time.TotalGameTime.TotalSeconds + _thinkInterval;

            switch (Behavior)
            {
                case BehaviorMode.Aggressive:
                    _wanderCounter = 0;
                    ThinkAggressiveBehavior(time);
                    break;

                case BehaviorMode.Wander:
                    ThinkWanderBehavior(time);
                    break;

                case BehaviorMode.Dodge:
                    _wanderCounter = 0;
                    ThinkDodgeBehavior(time);
                    break;

                case BehaviorMode.Flee:
                    _wanderCounter = 0;
                    ThinkFleeBehavior(time);
                    break;
            }
        }

        /// <summary>
        /// Changes Behavior only when the 6 s cooldown has run out; callers read Behavior
        /// afterwards to learn whether fleeing began.
        /// </summary>
        private void ConsiderFleeing()
        {
            if (BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds > _nextFleeTime)
            {
                _nextFleeTime = BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds + 6.0;
                Behavior = BehaviorMode.Flee;
            }
        }

        /// <summary>
        /// Jumps up to 96 units straight away from the target along walkable ground, then always
        /// goes back to Aggressive, so a dodge lasts exactly one think.
        /// </summary>
        private void ThinkDodgeBehavior(GameTime time)
        {
            if (TargetEntity != null)
            {
                Vector2 awayFromTarget = Position - TargetEntity.Position;
                // Normalizing a zero vector gives NaN components, which is what happens when the
                // creature stands on its target; the NaN check then skips the dodge.
                if (awayFromTarget.LengthSquared() != 1)
                    awayFromTarget.Normalize();

                if (float.IsNaN(awayFromTarget.X) || float.IsNaN(awayFromTarget.Y))
                    return;

                Vector2 dodgePosition = GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].FindLastWalkablePositionInDirection(this, Position, awayFromTarget, _dodgeDistance);
                // If no walkable ground lies in that direction the found position is the current
                // one and no dodge is started.
                if (dodgePosition != Position)
                {
                    SetAction(new DodgeAction(this, dodgePosition), true);
                }
            }

			Behavior = BehaviorMode.Aggressive;
        }

        private void ThinkWanderBehavior(GameTime time)
        {
            _wanderCounter++;

            if (_wanderCounter > 2)
            {
                Behavior = BehaviorMode.Aggressive;
                return;
            }

            // Heads toward TargetPosition with a jitter of -5 to +4 on each axis; if the creature
            // already stands on TargetPosition, the jitter alone sets the direction.
            Vector2 wanderdir = TargetPosition - Position + new Vector2(BrimstoneGame.SingletonReference.Random.Next(10)-5, BrimstoneGame.SingletonReference.Random.Next(10) - 5);

            int moveDist = (int)(GetStatisticTotal(Statistic.MoveSpeed) * _thinkInterval * 3);

            ThinkMoveInDirection(wanderdir, moveDist, GetStatisticTotal(Statistic.MoveSpeed) / 2);
        }

        private void ThinkFleeBehavior(GameTime time)
        {
            // Without a target, a fleeing creature only looks 150 units out for a player to run
            // from.
            if (TargetEntity == null)
                TargetEntity = GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].GetClosestLivingPlayerEntityInRange(this, 150f, false);

            if (TargetEntity != null)
            {
                Vector2 toTarget = TargetEntity.Position - Position;

                if (toTarget.LengthSquared() < _fleeToDistance * _fleeToDistance)
                {
                    toTarget.Normalize();
                    if (float.IsNaN(toTarget.X) || float.IsNaN(toTarget.Y))
                        return;

                    int moveDist = (int)(GetStatisticTotal(Statistic.MoveSpeed) * _thinkInterval * 3);

                    // Runs along the negated direction; a blocked move ends the flight and the
                    // creature turns to fight.
                    if (ThinkMoveInDirection(-toTarget, moveDist, 0.3f) == TryMoveResult.Failure)
                    {
                        Behavior = BehaviorMode.Aggressive;
                    }
                }
                else
                {
                    Behavior = BehaviorMode.Aggressive;
                }
            }
            else
            {
                // Nothing to flee from, so the creature starts to wander.
                Behavior = BehaviorMode.Wander;
            }
        }

        private void ThinkAggressiveBehavior(GameTime time)
        {
            Vector2 chaseDirection;
            bool directChase;
            int moveDist;
            TryMoveResult resultOfMove;

            //If our currect Target is invalid (dead, or moved to different area) - remove it as our target.
            if (TargetEntity != null && (TargetEntity.IsDead || TargetEntity.AreaID != AreaID || (TargetEntity.IsPlayer && ((IPlayerEntity)TargetEntity).IsConnected == false)))
                TargetEntity = null;

            //If we don't have a target, try to find one.
            if(TargetEntity == null)
            {
                if(time.TotalGameTime.TotalSeconds > _nextGetTargetTime)
                {
                    TargetEntity = GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].GetClosestLivingPlayerEntityInRange(this, _sightRange, true);
                    _nextGetTargetTime = time.TotalGameTime.TotalSeconds + 0.5;
                }
            }

            if(TargetEntity != null)
            {
                //If target has moved beyond our chase distance, abandon it.
                Vector2 toTarget = TargetEntity.Position - Position;
                // 750² = 562500; beyond that the target is dropped and the think ends, and the
                // next think, finding no target, searches again.
                if (toTarget.LengthSquared() > _abandonTargetRange * _abandonTargetRange)
                {
                    TargetEntity = null;
                    return;
                }

                //Target is still our chase target, but is it in melee range?
                directChase = false;
                if (AttackMode == AttackType.Melee)
                {
                    // The final boss doubles the squared range, 3136 * 2 = 6272, which is a reach
                    // of about 79 units.
                    if (toTarget.LengthSquared() <= _attackRange * _attackRange * ((EntityType == EntityTypeKey.FinalBoss) ? 2 : 1))
                    {
                        // Atan2 measures from +X, and adding 90° makes rotation 0 point along -Y:
                        // a target straight above, at (0, -1), gives 0.
                        TargetRotation = (float)(Math.Atan2(toTarget.Y, toTarget.X) + MathHelper.ToRadians(90));

                        // Setting TargetPosition to the current position stops any walking while
                        // the creature attacks.
                        ThinkSetTargetPosition(Position);
                        ThinkAttackTarget(time);
                    }
                    else
                        directChase = true;
                }
                else
                {
                    // 16384 is 128², so a ranged creature other than the final boss considers
                    // fleeing when a target comes within 128 units.
                    if (EntityType != EntityTypeKey.FinalBoss && toTarget.LengthSquared() <= 16384)
                    {
                        ConsiderFleeing();
                        if (Behavior == BehaviorMode.Flee)
                            return;
                    }

                    // The final boss fires without checking line of sight; others fire only when
                    // the area reports a clear line.
                    if (EntityType == EntityTypeKey.FinalBoss || GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].CheckLineOfSight(this, TargetEntity))
                    {
                        Vector2 direction = (TargetEntity.Position - Position);
                        if (!Position.Equals(TargetPosition))
                        {
                            ThinkSetTargetPosition(Position);
                        }

                        if (direction.LengthSquared() != 1)
                            direction.Normalize();

                        if (!float.IsNaN(direction.X) && !float.IsNaN(direction.Y))
                        {
                            if(EntityType != EntityTypeKey.FinalBoss)
                                TargetRotation = (float)(Math.Atan2(direction.Y, direction.X) + MathHelper.ToRadians(90));

                            // The attack type picks the projectile kind; the direction is the unit
                            // vector toward the target.
                            ThinkProjectile(time, (AttackMode == AttackType.ProjectileMagical) ? ProjectileType.CreatureMagical : ProjectileType.CreaturePhysical, direction);
                        }
                        
                        if(EntityType == EntityTypeKey.FinalBoss)
                        {
                            // After its first shot the final boss switches to melee; nothing in
                            // this class switches it back to a ranged attack.
                            AttackMode = AttackType.Melee; //final boss needs to close the gap first before doing melee.
                        }
                    }
                    else
                        directChase = true;
                }

                if (directChase)
                {
                    //For non-melee attackers, or melee attackers that are not within melee range
                    //Move to retarget the presumed TargetEntity position
                    chaseDirection = TargetEntity.Position - Position;

                    moveDist = (int)(GetStatisticTotal(Statistic.MoveSpeed) * _thinkInterval * 3);
                    resultOfMove = ThinkMoveInDirection(chaseDirection, moveDist, 0.3f);

                    if (resultOfMove == TryMoveResult.Failure)
                    {
                        _moveBlockedCounter++;

                        //Hit a wall - check if the target is still reachable - if not abandon it.
                        if (_moveBlockedCounter > 2)
                        {
                            // After three or more failed moves in a row, the target is dropped
                            // unless it stands within attack range of where this creature is
                            // heading; the squared range is scaled by 1.5 for a mid boss and 2.0
                            // for the final boss.
                            if (TargetEntity == null || (TargetEntity.Position - TargetPosition).LengthSquared() > _attackRange * _attackRange * (EntityType == EntityTypeKey.MidBoss ? 1.5f : EntityType == EntityTypeKey.FinalBoss ? 2.0f : 1.0f))
                            {
                                TargetEntity = null;
                            }
                        }
                    }
                    else
                    {
                        _moveBlockedCounter = 0;
                    }
                }
            }

            // Any path that leaves the creature without a target hands control to wandering on the
            // next think.
            if (TargetEntity == null)
            {
                Behavior = BehaviorMode.Wander;
            }
        }

        /// <summary>
        /// Normalizes the wanted direction and weights it by 4.2 against the pushes from
        /// neighbours, lets each nearby entity adjust the shared vector, then moves along the
        /// combined result.
        /// </summary>
        protected override TryMoveResult ThinkMoveInDirection(Vector2 direction, int distance, float slideThreshold)
        {
            _flockAdjustedDirection = direction;

            if (_flockAdjustedDirection.LengthSquared() != 1)
                _flockAdjustedDirection.Normalize();

            // A zero direction fails at once; in a chase this counts as a blocked move, and in a
            // flight it ends the flight.
            if (float.IsNaN(_flockAdjustedDirection.X) || float.IsNaN(_flockAdjustedDirection.Y))
                return TryMoveResult.Failure;

            _flockAdjustedDirection *= 4.2f;

            //Check Nearby entities for flocking
            GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].ForEachLocalEntity(this, _adjustDirectionForFlockCallback);

            return base.ThinkMoveInDirection(_flockAdjustedDirection, distance, slideThreshold);
        }

        private void AdjustDirectionForFlock(IEntity flockEntity)
        {
            // Players, dead entities and doors have no effect on the heading.
            if (flockEntity.IsPlayer || flockEntity.IsDead || flockEntity.EntityType == EntityTypeKey.Door)
                return;

            // The sum of both entities' larger bounding sides; two 32 by 48 entities give 96.
            float flockDistance = Math.Max(flockEntity.RelativeBounds.Width, flockEntity.RelativeBounds.Height) +
                Math.Max(this.RelativeBounds.Width, this.RelativeBounds.Height);

            Vector2 toFlock = (flockEntity.Position - Position);

            float dist = toFlock.Length();

            // The distance is taken before normalizing; an entity at exactly the same position
            // gives NaN and is skipped, alignment included.
            if (toFlock.LengthSquared() != 1)
                toFlock.Normalize();

            if (float.IsNaN(toFlock.X) || float.IsNaN(toFlock.Y))
                return;

            if (dist < flockDistance)
            {
                // Objects push back with a flat weight of 3; creatures push with 1.5 plus their
                // overlap fraction, so with a flock distance of 96 and a distance of 48 the weight
                // is 1.5 + 0.5 = 2.0.
                _flockAdjustedDirection -= toFlock * (flockEntity.IsObject ? 3 : 1.5f + (flockDistance - dist) / flockDistance);
            }

            //Check if the flocking entity has a targetEntity, if both flock and entity are going for the same target, become aligned with it.
            if (flockEntity.TargetEntity == TargetEntity && flockEntity.TargetEntity != null)
            {
                Vector2 targetDirectionDelta = flockEntity.TargetEntity.Position - flockEntity.Position;
                if (targetDirectionDelta.LengthSquared() != 1)
                    targetDirectionDelta.Normalize();

                if (float.IsNaN(targetDirectionDelta.X) || float.IsNaN(targetDirectionDelta.Y))
                    return;

                _flockAdjustedDirection += targetDirectionDelta;
            }
        }

        public override void Render(GameTime time, RenderPass renderPass)
        {
            if (EntityType != EntityTypeKey.FinalBoss && renderPass == RenderPass.Loot)
            {
                if (!string.IsNullOrEmpty(this.UseContextTip))
                {
                    // Alpha rises by 1.6 per second from _showLootTime, reaching full opacity
                    // 0.625 s later; before that time it clamps to 0.
                    float alpha = MathHelper.Clamp((float)(time.TotalGameTime.TotalSeconds - _showLootTime) * 1.6f, 0, 1);
                    Color col = new Color(alpha, alpha, alpha, alpha);

                    // A 96-pixel frame from row 1344 of the sprite sheet is drawn with its
                    // top-left at Position - 48, so it sits centred on the creature; creatures
                    // with a modifier use column 0 and all others use column 1.
                    BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(this.Spritesheet,
                                                                                       Position - new Microsoft.Xna.Framework.Vector2(48, 48),
                                                                                       new Microsoft.Xna.Framework.Rectangle(((CreatureModifierID != null) ? 0 : 1) * 96, 1344, 96, 96),
                                                                                       col,
                                                                                       0f,
                                                                                       Microsoft.Xna.Framework.Vector2.Zero,
                                                                                       Microsoft.Xna.Framework.Vector2.One,
                                                                                       Microsoft.Xna.Framework.Graphics.SpriteEffects.None);
                }
            }

            base.Render(time, renderPass);
        }

        public override EntityUseResponse Use(IEntity entity)
        {
            // Uses the same test as UseContextTip, so the prompt and the action always agree.
            if (IsDead && Items != null && Items.Count > 0)
            {
                this.TriggerSound("chestopen");
                return EntityUseResponse.AccessInventory;
            }

            return EntityUseResponse.NoAction;
        }
    }
}
