/*
 * Defines the shared base for every game entity: creatures, objects, portals and players. It
 * tracks life, position, rotation and bounds, and it drives a single current action per frame.
 * Stats live in static arrays that every instance shares, each in its own block indexed by a
 * per-instance identifier, and derived stats are recomputed whenever a base or effect value
 * changes. Think methods pick actions and movement targets, then broadcast them. The paired
 * Write/Read methods serialize the same fields in the same order, so the two sides of a connection
 * must agree on field order and on whether the entity is a player. Render is called once per
 * render pass, and Update advances the action, regeneration, rotation and expiring temporary
 * effects.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Net;

using Brimstone.Gameplay.EntityActions;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// Subclasses supply the entity type and the creature/object flags; everything else is shared.
    /// An instance has at most one CurrentAction, which Update advances and clears once it reports
    /// finished.
    /// </summary>
    public abstract class EntityBase : AnimatedSprite, IEntity
    {
        #region Abstract Methods and Properties

        public abstract EntityTypeKey EntityType { get; }
        public abstract bool IsCreature { get; }
        public abstract bool IsObject { get; }
        /// <summary>
        /// Decides which targets CollectCastTargets accepts (Heal picks players, anything else
        /// picks opponents); ClearEffects resets it to Flame before effects are reapplied.
        /// </summary>
        public MagicActionType MagicType { get; set; }

        #endregion
        #region Public Properties

        /// <summary>
        /// Default is an empty tip; subclasses that can be used override it.
        /// </summary>
        public virtual string UseContextTip {
            get { return String.Empty; }
        }

        public string Name { get; set; }
        /// <summary>
        /// Wraps Name in the creature modifier's prefix and suffix when a modifier is set, for
        /// example prefix + "Rat" + suffix; with no modifier it is just Name.
        /// </summary>
        public virtual string DisplayName {
            get {
                String result = String.Empty;
                if (CreatureModifierID != null) {
                    result += GameLogic.SingletonReference.EntityManager.CreatureModifiers[CreatureModifierID.Value].NamePrefix;
                }
                result += Name;
                if (CreatureModifierID != null) {
                    result += GameLogic.SingletonReference.EntityManager.CreatureModifiers[CreatureModifierID.Value].NameSuffix;
                }
                return result;
            }
        }
        /// <summary>
        /// Null means no modifier; when set, it indexes the EntityManager's modifier table, and
        /// Initialize applies that modifier's effect.
        /// </summary>
        public byte? CreatureModifierID { get; set; }
        public byte Level { get; set; }

        /// <summary>
        /// Life the entity is heading toward once queued regeneration lands. Example: CurrentLife
        /// 50, pending 12.4, remainder 0.7 gives 63.1, truncated to 63.
        /// </summary>
        public ushort TargetLife { get { return (ushort)(CurrentLife + _lifeGainPending + _lifeGainRemainder); } }
        /// <summary>
        /// Caps how fast queued life flows out of _lifeGainPending, in life per second, so a large
        /// GainLifeOverTime is spread out instead of landing at once.
        /// </summary>
        private readonly int _lifeGainRate = 30;
        /// <summary>
        /// Life queued but not yet released; regeneration and GainLifeOverTime add to it.
        /// </summary>
        double _lifeGainPending;
        /// <summary>
        /// Fractional life already released; only whole units are moved into CurrentLife.
        /// </summary>
        double _lifeGainRemainder;
        ushort _currentLife;
        public ushort CurrentLife {
            get { return _currentLife; }
            // Every assignment is clamped to the MaxLife total and raises OnLifeChanged, even when
            // the value does not change. Reaching full life drops any queued or fractional gain,
            // so TargetLife never overshoots the maximum.
            set {
                ushort oldValue = _currentLife;
                _currentLife = Math.Min(GetStatisticTotal(Statistic.MaxLife), value);
                if (_currentLife == GetStatisticTotal(Statistic.MaxLife)) {
                    _lifeGainPending = _lifeGainRemainder = 0.0f;
                }
                OnLifeChanged(oldValue, _currentLife);
            }
        }
        public float CurrentLifeAsPercentage {
            get { return (float)CurrentLife / (float)GetStatisticTotal(Statistic.MaxLife); }
        }
        public float TargetLifeAsPercentage {
            get { return (float)TargetLife / (float)GetStatisticTotal(Statistic.MaxLife); }
        }
        public virtual string Description {
            get {
                if (CreatureModifierID != null) {
                    return GameLogic.SingletonReference.EntityManager.CreatureModifiers[CreatureModifierID.Value].Description;
                }
                return String.Empty;
            }
        }

        public bool IsPlayer { get { return EntityType == EntityTypeKey.Player; } }
        public virtual bool IsUnique { get { return false; } }
        /// <summary>
        /// CurrentLife is unsigned, so this is true only at exactly zero.
        /// </summary>
        public bool IsDead { get { return CurrentLife <= 0; } }
        public bool IsPerformingCriticalAction {
            get { return CurrentAction != null && CurrentAction.IsCritical; }
        }

        public ushort ID { get; protected set; }
        public byte? AreaID { get; set; }
        public IEntity TargetEntity { get; set; }
        public bool BlocksLineOfSight { get; set; }
        public bool AlwaysVisible { get; set; }

        /// <summary>
        /// Offset rectangle relative to Position; it is not rotated with the entity.
        /// </summary>
        Rectangle _boundsException = Rectangle.Empty;
        protected Point BoundsSize { get; set; }
        /// <summary>
        /// Axis-aligned box centred on Position whose sides swap with the rotation quadrant.
        /// BoundsSize (32,16) at rotation 0 gives a 32x16 box; at rotation 2.0 (second quadrant) it
        /// gives 16x32. Halving uses integer division, so an odd size such as 33 becomes 32.
        /// </summary>
        public Rectangle RelativeBounds {
            get {
                int height = ((Rotation >= 0 && Rotation <= Math.PI/2) ||
                                    (Rotation >= Math.PI && Rotation <= Math.PI * 1.5f))
                                   ? BoundsSize.Y / 2 : BoundsSize.X / 2;
                int width = ((Rotation >= 0 && Rotation <= Math.PI/2) ||
                                   (Rotation >= Math.PI && Rotation <= Math.PI * 1.5f))
                                  ? BoundsSize.X / 2 : BoundsSize.Y / 2;
                return new Rectangle((int)Position.X - width, (int)Position.Y - height, width * 2, height * 2);
            }
        }
        protected Rectangle BoundsException {
            get { return _boundsException; }
            // Passes identical old and new position and bounds to the area, so the area is told
            // about the change without any movement being reported.
            set {
                _boundsException = value;
                if (AreaID != null) {
                    GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].HandleEntityDimensionsChanged(
                        this, new DimensionsChangedEventArgs(Position, Position, RelativeBounds, RelativeBounds));
                }
            }
        }
        public Rectangle RelativeBoundsException {
            get {
                return new Rectangle((int)Position.X + BoundsException.X, (int)Position.Y + BoundsException.Y,
                                             BoundsException.Width, BoundsException.Height);
            }
        }
        /// <summary>
        /// Radians per millisecond, because UpdateRotation multiplies it by elapsed milliseconds; a
        /// 16 ms frame turns 0.32 radians.
        /// </summary>
        private readonly float _rotationSpeed = 0.02f;
        float _targetRotation;
        float _rotation;
        /// <summary>
        /// Both setters normalize into the range 0 to 2π and ignore NaN, so rotation comparisons
        /// and network packing always see a bounded angle.
        /// </summary>
        public float TargetRotation { get { return _targetRotation; } set { _targetRotation = KeepRotationInBounds(value); } }
        public float Rotation { get { return _rotation; } set { _rotation = KeepRotationInBounds(value); } }

        Vector2 _targetPosition = Vector2.Zero;
        Vector2 _position = Vector2.Zero;
        public Vector2 TargetPosition {
            get { return _targetPosition; }
            // NaN is dropped silently. A living entity whose new target lies farther than its
            // MoveSpeed total is snapped there at once. With MoveSpeed 30, a target 40 away (1600
            // > 900 squared) teleports, while a closer one is reached by MoveAction through
            // UpdateAction.
            set {
                if (float.IsNaN(value.X) || float.IsNaN(value.Y)) { return; }
                _targetPosition = value;
                if (!IsDead && (_targetPosition - Position).LengthSquared() > Math.Pow(GetStatisticTotal(Statistic.MoveSpeed), 2)) {
                    Position = _targetPosition;
                }
            }
        }
        public Vector2 Position {
            get { return _position; }
            // Old bounds are captured before _position changes because RelativeBounds is derived
            // from Position, so the area receives both old and new extents. NaN positions are
            // ignored.
            set {
                if (float.IsNaN(value.X) || float.IsNaN(value.Y)) { return; }
                Vector2 oldPosition = _position;
                Rectangle oldBounds = RelativeBounds;
                _position = value;
                if (AreaID != null) {
                    if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value] != null) {
                        GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].HandleEntityDimensionsChanged(
                            this, new DimensionsChangedEventArgs(oldPosition, _position, oldBounds, RelativeBounds));
                    }
                }
            }
        }

        /// <summary>
        /// Lerps each frame toward a blue freeze tint in Render.
        /// </summary>
        Color _renderColor = Color.White;
        /// <summary>
        /// Alpha for the shadow-pass freeze overlay, kept between 0 and 0.35; it rises while alive
        /// and falls after death.
        /// </summary>
        float _effectAlpha = 0.35f;
        /// <summary>
        /// Spin angle of the freeze overlay, wrapped at 2π.
        /// </summary>
        float _effectRotation;
        public Color Light { get; set; }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Only SetAction changes this, and it disposes the previous action first.
        /// </summary>
        protected IEntityAction CurrentAction { get; private set; }
        protected bool AlwaysOnBottom { get; set; }
        /// <summary>
        /// Kept sorted by TimeFinished (see ApplyTemporaryEffect), which lets Update expire effects
        /// by popping from the front.
        /// </summary>
        protected List<TemporaryEffect> TemporaryEffects { get; private set; }

        #endregion

        #region Protected Event Methods

        /// <summary>
        /// Plays the death or hurt sound. On death it drops all temporary effects, recalculates
        /// stats, notifies the area and starts a DeathAction; this branch relies on AreaID being
        /// set. Otherwise creatures always flinch, while other entities flinch only when damage
        /// exceeds 10% of MaxLife (more than 20 when MaxLife is 200). Last it arms the damage
        /// marker drawn in the Effects pass.
        /// </summary>
        protected virtual void OnDamageTaken(ushort damage) {
            if (IsDead) {
                TriggerSound(GameEntitySounds.Death);
            } else {
                TriggerSound(GameEntitySounds.TakeDamage);
            }

            if (IsDead) {
                TemporaryEffects.Clear();
                RecalculateEffects();
                GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].HandleEntityDeath(this);
                SetAction(new DeathAction(this), false);
            } else if (IsCreature || damage > GetStatisticTotal(Statistic.MaxLife) * 0.1f) {
                SetAction(new FlinchAction(this), false);
            }
            _damageAlpha = 1.0f;
            _damageRotation = MathHelper.ToRadians(BrimstoneGame.SingletonReference.Random.Next(360));
            // Random.Next excludes the upper bound, so this yields 1 or 2, picking sprite column
            // 13 or 14 in Render.
            _damageMarker = BrimstoneGame.SingletonReference.Random.Next(1, 3);
        }

        protected virtual void OnLifeChanged(ushort oldValue, ushort newValue) { }

        protected virtual void OnStatisticsChanged() { }

        #endregion

        #region EntityBase Constructor

        /// <summary>
        /// Moved to the entity's position every Update so 3D cues played by TriggerSound come from
        /// the entity.
        /// </summary>
        AudioEmitter _audioEmitter = new AudioEmitter();
        /// <summary>
        /// Selects this entity's block of slots in the static statistic arrays; see
        /// GetStatisticIndex.
        /// </summary>
        protected int _thisIdentifier;

        /// <summary>
        /// The identifier must be assigned before any SetStatisticBase call, because stats are
        /// stored by identifier. Each SetStatisticBase also recomputes derived stats, so MaxLife
        /// exists by the time CurrentLife is filled. With Toughness 1, MaxLife comes out as 6 for
        /// non-players and 46 for players. TemporaryEffects is created last; nothing earlier in the
        /// constructor reads it.
        /// </summary>
        public EntityBase() : base(BrimstoneGame.SingletonReference.Content.Load<Texture2D>("spriteset")) {
            Light = new Color(0, 0, 0, 0);
            BoundsSize = new Point(32, 32);
            _thisIdentifier = _nextIdentifier++;

            Name = "";
            Level = 1;

            SetStatisticBase(Statistic.Strength, 1);
            SetStatisticBase(Statistic.Dexterity, 1);
            SetStatisticBase(Statistic.Toughness, 1);
            SetStatisticBase(Statistic.Magic, 1);
            SetStatisticBase(Statistic.MoveSpeed, 30);
            SetStatisticBase(Statistic.AttackSpeed, 80);

            CurrentLife = GetStatisticTotal(Statistic.MaxLife);

            _collectCastTargetsCallback = CollectCastTargets;
            _spriteSet = BrimstoneGame.SingletonReference.Content.Load<Texture2D>("spriteset");
            TemporaryEffects = new List<TemporaryEffect>();
        }

        /// <summary>
        /// Setting a null action disposes the running one before the entity manager releases this
        /// entity.
        /// </summary>
        public virtual void Dispose() {
            SetAction(null, false);
            GameLogic.SingletonReference.EntityManager.ReleaseEntity(this);
        }

        #endregion

        #region Mass Entity Methods

        /// <summary>
        /// A creature modifier adds a red light and applies its effect. An entity that is already
        /// dead shows the one-frame Dead pose instead of animating.
        /// </summary>
        public virtual void Initialize() {
            if (CreatureModifierID != null) {
                Light = new Color(125, 0, 0, 200);
                GameLogic.SingletonReference.EntityManager.CreatureModifiers[CreatureModifierID.Value].ApplyEffect(this);
            }
            if (IsDead) {
                SetAnimation((int)EntityAnimationKeys.Dead, 1, AnimationType.None);
            }
        }

        #endregion

        #region XNA Methods

        /// <summary>
        /// Living entities get +50000 and AlwaysOnBottom ones −50000, with creatures +100 and a
        /// small position term breaking ties. A live creature at (320,240) scores 100 + 50000 + 3.2
        /// + 2.4 = 50105.6; a dead object at the same spot scores 5.6.
        /// </summary>
        public float RenderSortValue {
            get {
                float result = IsCreature ? 100.0f : 0.0f;
                if (AlwaysOnBottom) {
                    result -= 50000.0f;
                } else if (!IsDead) {
                    result += 50000.0f;
                }
                result += Position.X / 100.0f;
                result += Position.Y / 100.0f;
                return result;
            }
        }

        /// <summary>
        /// 1 or 2, choosing which blood marker sprite the Effects pass draws.
        /// </summary>
        int _damageMarker;
        float _damageAlpha;
        float _damageRotation;
        Texture2D _spriteSet;

        /// <summary>
        /// Called once per pass. Clipping draws a black silhouette for line-of-sight blockers.
        /// ShadowsAndDead draws the freeze overlay and a drop shadow. Effects draws the damage
        /// marker and the action's visuals. The body itself is drawn in the shadow pass once dead
        /// and in the Regular pass while alive, so corpses sit beneath living entities.
        /// </summary>
        public virtual void Render(GameTime time, RenderPass renderPass) {
            switch(renderPass) {
                case RenderPass.Clipping:
                    if (BlocksLineOfSight && EntityType != EntityTypeKey.Portal) {
                        Render(time, Position, new Vector2(FrameSize.X / 2, FrameSize.Y / 2), Rotation, new Vector2(1.0f, 1.0f), Color.Black);
                    }
                    break;
                case RenderPass.ShadowsAndDead:
                    if (IsDead) {
                        _effectAlpha -= (float)time.ElapsedGameTime.TotalSeconds;
                    } else {
                        _effectAlpha += (float)time.ElapsedGameTime.TotalSeconds;
                    }
                    _effectAlpha = MathHelper.Clamp(_effectAlpha, 0.0f, 0.35f);
                    // Two copies of the same 96-pixel cell spin in opposite directions while the
                    // Freeze stat is above zero.
                    if (EntityType != EntityTypeKey.Portal && _effectAlpha > 0.0f && GetStatisticTotal(Statistic.Freeze) > 0) {
                        _effectRotation += (float)time.ElapsedGameTime.TotalSeconds / 2.0f;
                        if (_effectRotation > MathHelper.TwoPi) {
                            _effectRotation -= MathHelper.TwoPi;
                        }
                        BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_spriteSet, Position,
                            new Rectangle(2 * 24 * 4, 14 * 24 * 4, 24 * 4, 24 * 4), new Color(0.6f, 0.8f, 0.9f, _effectAlpha),
                            _effectRotation, new Vector2(FrameSize.X / 2, FrameSize.Y / 2), Vector2.One,
                            SpriteEffects.None, null);
                        BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_spriteSet, Position,
                            new Rectangle(2 * 24 * 4, 14 * 24 * 4, 24 * 4, 24 * 4), new Color(0.6f, 0.8f, 0.9f, _effectAlpha),
                            -_effectRotation, new Vector2(FrameSize.X / 2, FrameSize.Y / 2), Vector2.One,
                            SpriteEffects.None, null);
                    }
                    if (EntityType != EntityTypeKey.Portal) {
                        // Offset black shadow, scaled to 1.2 (1.1 for non-final-boss corpses), so
                        // it peeks out around the body.
                        Render(time, Position + new Vector2(1.5f, 2.0f), new Vector2(FrameSize.X / 2, FrameSize.Y / 2), Rotation,
                               IsDead && EntityType != EntityTypeKey.FinalBoss
                               ? new Vector2(1.1f, 1.1f)
                               : new Vector2(1.2f, 1.2f), new Color(0, 0, 0, 105));
                    }
                    break;
                case RenderPass.Effects:
                    if (_damageAlpha > 0.0f) {
                        // Fades three alpha units per second, so a marker starting at 1.0
                        // disappears after about a third of a second.
                        _damageAlpha -= (float)time.ElapsedGameTime.TotalSeconds * 3.0f;
                        BrimstoneGame.SingletonReference.Renderer.RenderTextureAlphaBlend(_spriteSet, Position,
                            new Rectangle((12 + _damageMarker) * 24 * 4, 14 * 24 * 4, 24 * 4, 24 * 4), new Color(_damageAlpha, 0.0f, 0.0f, _damageAlpha),
                            _damageRotation, new Vector2(24.0f * 2), new Vector2(1.0f),
                            SpriteEffects.None, null);
                    }
                    if (CurrentAction != null && EntityType != EntityTypeKey.Portal) {
                        CurrentAction.Render(time, renderPass);
                    }

                    break;
            }
            if ((IsDead && renderPass == RenderPass.ShadowsAndDead) || (!IsDead && renderPass == RenderPass.Regular)) {
                // A freeze value of 1 yields white (no tint), while lower values shrink red and
                // green for a bluer body. Lerping by elapsed seconds makes the tint ease in over
                // about a second.
                float freeze =  BrimstoneGameRules.CalculateFreezePercentage(this);
                Color targetRenderColor = new Color(freeze, freeze, 1.0f, 1.0f);
                _renderColor = Color.Lerp(_renderColor, targetRenderColor, (float)time.ElapsedGameTime.TotalSeconds);
                Render(time, Position, new Vector2(FrameSize.X / 2, FrameSize.Y / 2), Rotation, new Vector2(1.0f), _renderColor);
            }
        }

        /// <summary>
        /// The action is advanced even when dead, so a DeathAction can play out. Dead entities only
        /// fade their light by 100 alpha per second and skip regeneration, rotation and effect
        /// expiry.
        /// </summary>
        public override void Update(GameTime time) {
            base.Update(time);
            UpdateAction(time);
            if (IsDead) {
                Light = new Color(Light.R, Light.G, Light.B, (int)Math.Max(0, Light.A - 100 * time.ElapsedGameTime.TotalSeconds));
                return;
            }
            UpdateLifeGain(time);
            UpdateRotation(time);
            _audioEmitter.Position = new Vector3(Position, 0.0f);

            bool recalculate = false;
            // Because the list is sorted by end time, expired effects are all at the front. Stats
            // are recomputed once after the whole batch is removed.
            while (TemporaryEffects.Count > 0 && time.TotalGameTime.TotalSeconds > TemporaryEffects[0].TimeFinished) {
                TemporaryEffects.RemoveAt(0);
                recalculate = true;
            }
            if (recalculate) {
                RecalculateEffects();
            }
        }

        /// <summary>
        /// The LifeRegeneration total divided by 10 is added to pending each second. At most
        /// _lifeGainRate per second moves into the remainder, and whole units go to CurrentLife
        /// only once the remainder exceeds 1. Example: regeneration 20 gives 2 life per second, so
        /// at 60 fps about 30 frames pass before one point is added.
        /// </summary>
        private void UpdateLifeGain(GameTime time) {
            _lifeGainPending += time.ElapsedGameTime.TotalSeconds * (GetStatisticTotal(Statistic.LifeRegeneration) / 10.0f);
            if (_lifeGainPending > 0.0f) {
                double lifeGainAmount = Math.Min(_lifeGainPending, (time.ElapsedGameTime.TotalSeconds * _lifeGainRate));
                _lifeGainPending -= lifeGainAmount;
                _lifeGainRemainder += lifeGainAmount;
                if (_lifeGainRemainder > 1.0f) {
                    ushort discreetLifeGain = (ushort)_lifeGainRemainder;
                    _lifeGainRemainder -= discreetLifeGain;
                    CurrentLife += discreetLifeGain;
                }
            }
        }

        /// <summary>
        /// Turns along the shorter arc. From 6.0 toward 0.2 the gap is −5.8; since its size exceeds
        /// π, the direction flips to positive and rotation wraps past 2π. The turn snaps to the
        /// target once the remaining gap is no larger than one frame's step.
        /// </summary>
        private void UpdateRotation(GameTime time) {
            if (Rotation != TargetRotation) {
                float gap = TargetRotation - Rotation;
                float dir = Math.Abs(gap) < MathHelper.Pi ? Math.Sign(gap) : Math.Sign(-gap);
                float amt = _rotationSpeed * dir * (float)time.ElapsedGameTime.TotalMilliseconds;
                if (Math.Abs(gap) <= Math.Abs(amt)) {
                    Rotation = TargetRotation;
                } else {
                    Rotation += amt;
                }
            }
        }

        /// <summary>
        /// Finished actions are disposed through SetAction. A living, idle non-object then either
        /// starts a MoveAction toward a pending TargetPosition or settles into a looping stand
        /// animation of twice the stand area's width in frames.
        /// </summary>
        private void UpdateAction(GameTime time) {
            if (CurrentAction != null) {
                CurrentAction.Update(time);
                if (CurrentAction.IsFinished) {
                    SetAction(null, false);
                }
            }
            if (!IsDead && CurrentAction == null && !IsObject) {
                if (Position != TargetPosition) {
                    SetAction(new MoveAction(this), false);
                } else if (CurrentAnimation != (int)EntityAnimationKeys.Stand) {
                    byte frames = (byte)(GetAnimationArea((int)EntityAnimationKeys.Stand).Width * 2);
                    SetAnimation((int)EntityAnimationKeys.Stand, frames, AnimationType.LoopOneWay);
                }
            }
        }

        #endregion

        #region Networking Methods

        /// <summary>
        /// Life then position; this order must match ReadStateFromPacket.
        /// </summary>
        protected virtual void WriteStateToPacket(PacketWriter writer) {
            WriteCurrentLifeToPacket(writer);
            WritePositionToPacket(writer);
        }

        protected void ReadStateFromPacket(PacketReader reader) {
            ReadCurrentLifeFromPacket(reader);
            ReadPositionFromPacket(reader);
        }

        protected virtual void WriteCurrentLifeToPacket(PacketWriter writer) {
            writer.Write(CurrentLife);
        }

        /// <summary>
        /// The received value replaces local life. Only a drop raises OnDamageTaken (sound, flinch
        /// or death), while a rise is applied silently.
        /// </summary>
        protected void ReadCurrentLifeFromPacket(PacketReader reader) {
            ushort newLife = reader.ReadUInt16();
            int lifeChange = CurrentLife - newLife;
            CurrentLife = newLife;
            if (lifeChange > 0) {
                OnDamageTaken((ushort)lifeChange);
            }
        }

        /// <summary>
        /// Shared by writer and reader. Written IDs run 1 to 245 and then wrap to 0, so a receiver
        /// can spot stale updates.
        /// </summary>
        byte _lastPositionUpdateID = 0;
        protected virtual void WritePositionToPacket(PacketWriter writer) {
            if (++_lastPositionUpdateID > (byte.MaxValue - 10)) {
                _lastPositionUpdateID = 0;
            }
            writer.Write(_lastPositionUpdateID);
            // HalfVector2 packs both coordinates as 16-bit floats into one uint. Above 2048 the
            // spacing between representable values is 2, so large coordinates lose precision.
            var packedPosition = new HalfVector2(TargetPosition);
            writer.Write(packedPosition.PackedValue);
            if (IsPlayer) {
                // Quantizes rotation to 256 steps of about 0.0245 radians; π becomes 128. Only
                // players carry this byte, so sender and receiver must agree on IsPlayer.
                byte packedRotation = (byte)(TargetRotation * 256 / (Math.PI * 2));
                writer.Write(packedRotation);
            }
        }

        protected void ReadPositionFromPacket(PacketReader reader) {
            byte updateID = reader.ReadByte();
            var packedPosition = new HalfVector2();
            packedPosition.PackedValue = reader.ReadUInt32();
            byte packedRotation = 0;
            if (IsPlayer) {
                packedRotation = reader.ReadByte();
            }
            // Detects wrap-around: a small ID arriving after a large one is treated as newer by
            // resetting the last seen ID. Out-of-order older packets are ignored.
            if (_lastPositionUpdateID > (byte.MaxValue / 2) && updateID < (byte.MaxValue / 4)) {
                _lastPositionUpdateID = 0;
            }
            if (updateID > _lastPositionUpdateID) {
                // Goes through TargetPosition, so normal movement follows; a jump beyond MoveSpeed
                // snaps.
                TargetPosition = packedPosition.ToVector2();
                _lastPositionUpdateID = updateID;
                if (IsPlayer) {
                    TargetRotation = (packedRotation * (float)(Math.PI * 2)) / 256;
                }
            }
        }

        protected void ReadActionFromPacket(PacketReader reader) {
            // Each action constructor reads its own payload from the reader. An unknown type
            // leaves the current action untouched.
            EntityActionType actionType = (EntityActionType)reader.ReadByte();
            switch (actionType) {
                case EntityActionType.Attack:
                    SetAction(new AttackAction(this, reader), false);
                    break;
                case EntityActionType.Dodge:
                    SetAction(new DodgeAction(this, reader), false);
                    break;
                case EntityActionType.Magic:
                    SetAction(new MagicAction(this, reader), false);
                    break;
                case EntityActionType.Projectile:
                    SetAction(new ProjectileAction(this, reader), false);
                    break;
            }
            // The action is still constructed so its payload is consumed, then discarded if this
            // entity is already dead.
            if (IsDead) {
                SetAction(null, false);
            }
        }

        protected virtual void WriteActionToPacket(PacketWriter writer) {
            // Needs a current action; SetAction only broadcasts when one is set.
            writer.Write((byte)CurrentAction.ActionType);
            CurrentAction.WriteToPacket(writer);
        }

        protected virtual void WriteInitialDataToPacket(PacketWriter writer) {
            var packedPosition = new HalfVector2(Position);
            writer.Write(packedPosition.PackedValue);
            byte packedRotation = (byte)(Rotation * 256 / (Math.PI * 2));
            writer.Write(packedRotation);
            writer.Write(CurrentLife);
        }

        /// <summary>
        /// Targets are set equal to the read position and rotation, so the entity neither walks nor
        /// snaps after arriving. Life is read last, matching the writer's order.
        /// </summary>
        protected virtual void ReadInitialDataFromPacket(PacketReader reader) {
            var packedPosition = new HalfVector2();
            packedPosition.PackedValue = reader.ReadUInt32();
            Position = packedPosition.ToVector2();
            Rotation = (reader.ReadByte() * (float)(Math.PI * 2)) / 256;
            TargetPosition = Position;
            TargetRotation = Rotation;
            CurrentLife = reader.ReadUInt16();
        }

        protected virtual void WriteAreaTransitionToPacket(PacketWriter writer) {
            writer.Write(AreaID.Value);
            var packedPosition = new HalfVector2(Position);
            writer.Write(packedPosition.PackedValue);
        }

        /// <summary>
        /// All fields are read before the range check so the stream stays aligned even when the
        /// area ID is rejected. If the destination area is loaded, AddEntity places the entity.
        /// Otherwise only the ID and position are recorded.
        /// </summary>
        protected virtual void ReadAreaTransitionFromPacket(PacketReader reader) {
            byte newAreaID = reader.ReadByte();
            var packedPosition = new HalfVector2();
            packedPosition.PackedValue = reader.ReadUInt32();
            var newPosition = packedPosition.ToVector2();
            if (newAreaID >= GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray.Length) {
                return;
            }

            if (AreaID != null) {
                if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value] != null) {
                    GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].RemoveEntity(this);
                }
            }
            if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[newAreaID] != null) {
                GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[newAreaID].AddEntity(this, newPosition);
            } else {
                AreaID = newAreaID;
                Position = newPosition;
                TargetPosition = newPosition;
            }
        }

        /// <summary>
        /// Level, then for each statistic its base as ushort and its effect narrowed to short, in
        /// enum order up to MAXVALUE.
        /// </summary>
        protected virtual void WriteStatisticsToPacket(PacketWriter writer) {
            writer.Write(Level);
            for (Statistic statistic = Statistic.Strength; statistic < Statistic.MAXVALUE; statistic++) {
                writer.Write((ushort)GetStatisticBase(statistic));
                writer.Write((short)GetStatisticEffect(statistic));
            }
        }

        /// <summary>
        /// Each Set call recomputes derived stats, so bases received for MaxLife, Accuracy, the
        /// damage ranges and the like are overwritten by values derived from the received primary
        /// stats.
        /// </summary>
        protected virtual void ReadStatisticsFromPacket(PacketReader reader) {
            Level = reader.ReadByte();
            for (Statistic statistic = Statistic.Strength; statistic < Statistic.MAXVALUE; statistic++) {
                SetStatisticBase(statistic, reader.ReadUInt16());
                SetStatisticEffect(statistic, reader.ReadInt16());
            }
        }

        /// <summary>
        /// Routes through the critical or non-critical channel, grouped by player or non-player.
        /// Returns false and sends nothing for packet types with no writer.
        /// </summary>
        public bool SendPacket(NetworkDataType packetType, bool isCritical, NetworkGamer recipient = null) {
            Action<PacketWriter> writeMethod = GetPacketWriteMethod(packetType);
            if (writeMethod != null) {
                if (isCritical) {
                    GameLogic.SingletonReference.SendCriticalPacket(
                        IsPlayer ? NetworkDataGroup.Player : NetworkDataGroup.NonPlayer,
                        packetType,
                        writeMethod,
                        recipient);
                } else {
                    GameLogic.SingletonReference.SendNonCriticalPacket(
                        IsPlayer ? NetworkDataGroup.Player : NetworkDataGroup.NonPlayer,
                        packetType,
                        writeMethod,
                        recipient);
                }
                return true;
            }
            return false;
        }

        public bool WritePacket(NetworkDataType packetType, PacketWriter writer) {
            var writeMethod = GetPacketWriteMethod(packetType);
            if (writeMethod != null) {
                writeMethod(writer);
                return true;
            }
            return false;
        }

        public bool ReadPacket(NetworkDataType packetType, PacketReader reader) {
            var readMethod = GetPacketReadMethod(packetType);
            if (readMethod != null) {
                readMethod(reader);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Virtual so subclasses can map extra packet types; every writer needs a matching entry in
        /// GetPacketReadMethod that reads the same fields in the same order.
        /// </summary>
        protected virtual Action<PacketWriter> GetPacketWriteMethod(NetworkDataType packetType) {
            Action<PacketWriter> writeMethod = null;
            switch (packetType) {
                case NetworkDataType.EntityInitialData:
                    writeMethod = WriteInitialDataToPacket;
                    break;

                case NetworkDataType.EntityState:
                    writeMethod = WriteStateToPacket;
                    break;

                case NetworkDataType.EntityPosition:
                    writeMethod = WritePositionToPacket;
                    break;

                case NetworkDataType.EntityAction:
                    writeMethod = WriteActionToPacket;
                    break;

                case NetworkDataType.EntityCurrentLife:
                    writeMethod = WriteCurrentLifeToPacket;
                    break;

                case NetworkDataType.EntityStatistics:
                    writeMethod = WriteStatisticsToPacket;
                    break;

                case NetworkDataType.EntityAreaTransition:
                    writeMethod = WriteAreaTransitionToPacket;
                    break;
            }
            return writeMethod;
        }

        protected virtual Action<PacketReader> GetPacketReadMethod(NetworkDataType packetType) {
            Action<PacketReader> readMethod = null;
            switch (packetType) {
                case NetworkDataType.EntityInitialData:
                    readMethod = ReadInitialDataFromPacket;
                    break;

                case NetworkDataType.EntityState:
                    readMethod = ReadStateFromPacket;
                    break;

                case NetworkDataType.EntityPosition:
                    readMethod = ReadPositionFromPacket;
                    break;

                case NetworkDataType.EntityAction:
                    readMethod = ReadActionFromPacket;
                    break;

                case NetworkDataType.EntityCurrentLife:
                    readMethod = ReadCurrentLifeFromPacket;
                    break;

                case NetworkDataType.EntityStatistics:
                    readMethod = ReadStatisticsFromPacket;
                    break;

                case NetworkDataType.EntityAreaTransition:
                    readMethod = ReadAreaTransitionFromPacket;
                    break;
            }
            return readMethod;
        }

        #endregion

        #region Sound Entity Methods

        /// <summary>
        /// Default plays nothing; subclasses map sound keys to cue names and call the string
        /// overload.
        /// </summary>
        public virtual void TriggerSound(GameEntitySounds soundKey) { }

        /// <summary>
        /// The cue plays only if the entity's area is loaded and holds a local player, so sounds
        /// from unseen areas stay silent.
        /// </summary>
        protected void TriggerSound(String soundCueName) {
            if (AreaID != null) {
                if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value] != null) {
                    if (GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].ContainsLocalPlayers) {
                        BrimstoneGame.SingletonReference.Audio.PlayCue(soundCueName, _audioEmitter, 1.0f);
                    }
                }
            }
        }

        #endregion

        #region Brain Entity Methods

        /// <summary>
        /// The outgoing action is disposed before replacement. Clearing to null is never broadcast,
        /// and a new action is sent as a critical packet only when informNetwork is true.
        /// </summary>
        protected void SetAction(IEntityAction action, bool informNetwork) {
            if (CurrentAction != null) {
                CurrentAction.Dispose();
            }
            CurrentAction = action;
            if (informNetwork && CurrentAction != null) {
                SendPacket(NetworkDataType.EntityAction, true, null);
            }
        }

        public virtual void Think(GameTime time) { }

        /// <summary>
        /// Tries the full direction first; if blocked, slides along Y and then along X when that
        /// component exceeds slideThreshold. For (0.6,0.8) with threshold 0.3, a blocked move
        /// retries straight along Y and then straight along X. A zero vector normalizes to NaN and
        /// fails.
        /// </summary>
        protected virtual TryMoveResult ThinkMoveInDirection(Vector2 direction, int distance, float slideThreshold) {
            if (direction.LengthSquared() != 1.0f) {
                direction.Normalize();
            }
            if (float.IsNaN(direction.X) || float.IsNaN(direction.Y)) {
                return TryMoveResult.Failure;
            }
            var result = TryMoveInDirection(direction, distance);
            if (result == TryMoveResult.Failure && Math.Abs(direction.Y) > slideThreshold) {
                result = TryMoveInDirection(new Vector2(0.0f, direction.Y), distance);
            }
            if (result == TryMoveResult.Failure && Math.Abs(direction.X) > slideThreshold) {
                result = TryMoveInDirection(new Vector2(direction.X, 0.0f), distance);
            }
            return result;
        }

        /// <summary>
        /// Asks the area for the farthest walkable point. Success means the whole distance was
        /// reached, Partial means some progress, and Failure means none. Any progress becomes the
        /// new target and is broadcast through ThinkSetTargetPosition.
        /// </summary>
        private TryMoveResult TryMoveInDirection(Vector2 direction, int distance) {
            if (AreaID == null) {
                return TryMoveResult.Failure;
            } else {
                if (direction.LengthSquared() != 1.0f) {
                    direction.Normalize();
                }
                if (float.IsNaN(direction.X) || float.IsNaN(direction.Y)) {
                    return TryMoveResult.Failure;
                }
                Vector2 target = Position + direction * distance;
                Vector2 result = GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].FindLastWalkablePositionInDirection(this, Position, direction, distance);
                if (result != Position) {
                    ThinkSetTargetPosition(result);
                    if (result != target) {
                        return TryMoveResult.Partial;
                    } else {
                        return TryMoveResult.Success;
                    }
                } else {
                    return TryMoveResult.Failure;
                }
            }
        }

        /// <summary>
        /// Shares its cooldown with ThinkCast. The delay is 60 divided by the RangedSpeed total
        /// times the freeze factor, halved for players: RangedSpeed 60 with freeze 1 gives 0.5 s
        /// for players and 1 s for others. The cooldown is consumed even if the direction is
        /// invalid.
        /// </summary>
        protected void ThinkProjectile(GameTime time, ProjectileType projectileType, Vector2 direction) {
            if (time.TotalGameTime.TotalSeconds >= _nextCastAllowed) {
                _nextCastAllowed = time.TotalGameTime.TotalSeconds + ((IsPlayer ? 0.5f : 1.0f) * (60.0f / (GetStatisticTotal(Statistic.RangedSpeed) * BrimstoneGameRules.CalculateFreezePercentage(this))));
                if (direction.LengthSquared() != 1.0f) {
                    direction.Normalize();
                }
                if (!float.IsNaN(direction.X) && !float.IsNaN(direction.Y)) {
                    var action = new ProjectileAction(this, projectileType, direction);
                    SetAction(action, true);
                }
            }
        }

        double _nextAttackAllowed;
        /// <summary>
        /// Delay is 60 divided by AttackSpeed times freeze; the default AttackSpeed of 80 gives
        /// 0.75 s. Losing line of sight clears the target, but the attack action is still started
        /// with the null target.
        /// </summary>
        protected void ThinkAttackTarget(GameTime time) {
            if (time.TotalGameTime.TotalSeconds >= _nextAttackAllowed) {
                _nextAttackAllowed = time.TotalGameTime.TotalSeconds + (60.0f / (GetStatisticTotal(Statistic.AttackSpeed) * BrimstoneGameRules.CalculateFreezePercentage(this)));
                if (!GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].CheckLineOfSight(this, TargetEntity)) {
                    TargetEntity = null;
                }
                
                var action = new AttackAction(this, TargetEntity);
                SetAction(action, true);
            }
        }

        double _nextCastAllowed;
        /// <summary>
        /// Maximum cast reach in world units; CollectCastTargets compares squared distances
        /// (32400).
        /// </summary>
        readonly int _castRange = 180;
        /// <summary>
        /// Reused for every cast: cleared and refilled before each MagicAction is built.
        /// </summary>
        List<IEntity> _castTargets = new List<IEntity>(8);
        Vector2 _castDirection;
        /// <summary>
        /// Created once in the constructor and handed to ForEachLocalEntity on every cast.
        /// </summary>
        Action<IEntity> _collectCastTargetsCallback;

        /// <summary>
        /// CastSpeed sets the cooldown in the same way as the other think methods. The normalized
        /// direction is stored in a field because CollectCastTargets reads it during the area's
        /// entity walk.
        /// </summary>
        protected void ThinkCast(GameTime time, Vector2 direction) {
            if (time.TotalGameTime.TotalSeconds >= _nextCastAllowed) {
                _nextCastAllowed = time.TotalGameTime.TotalSeconds + (60.0f / (GetStatisticTotal(Statistic.CastSpeed) * BrimstoneGameRules.CalculateFreezePercentage(this)));
                _castDirection = direction;
                if (_castDirection.LengthSquared() != 1.0f) {
                    _castDirection.Normalize();
                }
                if (!float.IsNaN(_castDirection.X) && !float.IsNaN(_castDirection.Y)) {
                    _castTargets.Clear();
                    GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].ForEachLocalEntity(this, _collectCastTargetsCallback);
                    var action = new MagicAction(this, MagicType, _castTargets);
                    SetAction(action, true);
                }
            }
        }

        /// <summary>
        /// Heal accepts players only when a player casts. Other magic pairs players with creatures
        /// in either direction. A candidate also needs line of sight, distance within _castRange
        /// and a position inside a cone around _castDirection. A dot product above 0.766 (within
        /// about 40°) is accepted when the target is inside half the caster's bounds width;
        /// otherwise it must exceed 0.939 (about 20°). With a bounds width of 32, that close zone
        /// is 16 units. A target at the caster's exact position normalizes to NaN, becomes zero and
        /// is never added.
        /// </summary>
        private void CollectCastTargets(IEntity potentialTarget) {
            bool eligible = MagicType == MagicActionType.Heal ? IsPlayer && potentialTarget.IsPlayer : IsPlayer && potentialTarget.IsCreature || IsCreature && potentialTarget.IsPlayer;
            if (eligible) {
                if (!GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[AreaID.Value].CheckLineOfSight(this, potentialTarget)) {
                    return;
                }
                var direction = potentialTarget.Position - Position;
                if (direction.LengthSquared() > (Math.Pow(_castRange, 2))) {
                    return;
                }
                var distanceSquared = direction.LengthSquared();
                if (distanceSquared != 1.0f) {
                    direction.Normalize();
                }
                if (float.IsNaN(direction.X) || float.IsNaN(direction.Y)) {
                    direction = Vector2.Zero;
                }
                if (Vector2.Dot(direction, _castDirection) > (distanceSquared < Math.Pow(RelativeBounds.Width / 2, 2) ? 0.766f : 0.939f)) {
                    _castTargets.Add(potentialTarget);
                }
            }
        }

        /// <summary>
        /// Every think-driven move is broadcast, but over the non-critical channel.
        /// </summary>
        protected void ThinkSetTargetPosition(Vector2 position) {
            TargetPosition = position;
            SendPacket(NetworkDataType.EntityPosition, false, null);
        }

        /// <summary>
        /// After AddEntity places the entity in the new area, the transition is sent as a critical
        /// packet.
        /// </summary>
        public void ThinkAreaTransition(byte areaID, Vector2 position) {
            GameLogic.SingletonReference.AreaManager.AreaDirectAccessArray[areaID].AddEntity(this, position);
            SendPacket(NetworkDataType.EntityAreaTransition, true, null);
        }

        #endregion

        #region Statistic and Item Related Entity Methods

        /// <summary>
        /// End time is absolute game seconds; EffectID indexes the ItemManager's effect table, and
        /// Level is passed to that effect.
        /// </summary>
        protected struct TemporaryEffect {
            public double TimeFinished;
            public int EffectID;
            public int Level;

            public TemporaryEffect(int effectID, int level, double timeFinished) : this() {
                EffectID = effectID;
                Level = level;
                TimeFinished = timeFinished;
            }
        }

        /// <summary>
        /// One contiguous block of MAXVALUE slots per entity identifier, shared by all instances.
        /// Capacity covers ushort.MaxValue * 4 identifiers.
        /// </summary>
        static ushort[] _statisticBase = new ushort[ushort.MaxValue * (int)Statistic.MAXVALUE * 4];
        static int[] _statisticEffect = new int[ushort.MaxValue * (int)Statistic.MAXVALUE * 4];
        /// <summary>
        /// Increments once per constructed entity and is never decremented here.
        /// </summary>
        protected static int _nextIdentifier = 0;

        /// <summary>
        /// End time is the last recorded game time plus the duration. Sorting keeps the
        /// soonest-ending effect first, and all effects are reapplied from scratch.
        /// </summary>
        public void ApplyTemporaryEffect(int effectID, int level, double duration) {
            TemporaryEffects.Add(new TemporaryEffect(effectID, level, BrimstoneGame.SingletonReference.LastGameTime.TotalGameTime.TotalSeconds + duration));
            TemporaryEffects.Sort(((x, y) => x.TimeFinished.CompareTo(y.TimeFinished)));
            RecalculateEffects();
        }

        /// <summary>
        /// Zeroes only this entity's effect slots; base values are untouched.
        /// </summary>
        protected void ClearEffects() {
            MagicType = MagicActionType.Flame;
            for (byte i = 0; i < (byte)Statistic.MAXVALUE; ++i) {
                _statisticEffect[_thisIdentifier * (byte)Statistic.MAXVALUE + i] = 0;
            }
        }

        /// <summary>
        /// Rebuilds effect totals from nothing so reapplying the same effects does not stack, then
        /// recomputes derived stats from the new totals.
        /// </summary>
        protected virtual void RecalculateEffects() {
            ClearEffects();
            foreach (var effect in TemporaryEffects) {
                GameLogic.SingletonReference.ItemManager.ItemEffects[effect.EffectID].ApplyEffect(this, effect.Level);
            }
            RecalculateTier2Statistics();
        }

        /// <summary>
        /// Queued, then released gradually by UpdateLifeGain at up to _lifeGainRate per second; 90
        /// life takes about 3 s.
        /// </summary>
        public void GainLifeOverTime(ushort lifeGain) {
            _lifeGainPending += lifeGain;
        }

        public void GainLifeInstantly(ushort lifeGain) {
            CurrentLife += lifeGain;
        }

        /// <summary>
        /// The subtraction happens in int, so damage larger than current life clamps to zero rather
        /// than wrapping. OnDamageTaken runs on every call, including zero damage.
        /// </summary>
        public void TakeDamage(ushort damage) {
            if ((CurrentLife - damage) <= 0) {
                CurrentLife = 0;
            } else {
                CurrentLife -= damage;
            }
            OnDamageTaken(damage);
        }

        /// <summary>
        /// Keeps the life percentage across a MaxLife change. At 23 of 46 (50%), raising Toughness
        /// from 1 to 2 makes a player's MaxLife 40 + 13 = 53 and life 26 (26.5 truncated).
        /// Dexterity 10 gives accuracy and evasion 80 and ranged damage 5–10; Strength 10 gives
        /// physical damage 6–8; Magic 10 gives magical damage 3–6.
        /// </summary>
        protected void RecalculateTier2Statistics() {
            int oldLife = CurrentLife;
            float oldLifePercentage = CurrentLifeAsPercentage;
            _statisticBase[GetStatisticIndex(Statistic.MaxLife)] = (ushort)((IsPlayer ? 40 : 0) + (GetStatisticTotal(Statistic.Toughness) * 6.5f));
            CurrentLife = (ushort)(GetStatisticTotal(Statistic.MaxLife) * oldLifePercentage);
            _statisticBase[GetStatisticIndex(Statistic.Accuracy)] = (ushort)(GetStatisticTotal(Statistic.Dexterity) * 8);
            _statisticBase[GetStatisticIndex(Statistic.Evasion)] = (ushort)(GetStatisticTotal(Statistic.Dexterity) * 8);
            _statisticBase[GetStatisticIndex(Statistic.PhysicalDamageLow)] = (ushort)(GetStatisticTotal(Statistic.Strength) * 0.60f);
            _statisticBase[GetStatisticIndex(Statistic.PhysicalDamageHigh)] = (ushort)(_statisticBase[GetStatisticIndex(Statistic.PhysicalDamageLow)] + 2);
            _statisticBase[GetStatisticIndex(Statistic.MagicalDamageLow)] = (ushort)(GetStatisticTotal(Statistic.Magic) * 0.33f);
            _statisticBase[GetStatisticIndex(Statistic.MagicalDamageHigh)] = (ushort)(_statisticBase[GetStatisticIndex(Statistic.MagicalDamageLow)] + 3);
            _statisticBase[GetStatisticIndex(Statistic.RangedDamageLow)] = (ushort)(GetStatisticTotal(Statistic.Dexterity) * 0.55f);
            _statisticBase[GetStatisticIndex(Statistic.RangedDamageHigh)] = (ushort)(_statisticBase[GetStatisticIndex(Statistic.RangedDamageLow)] + 5);

            OnStatisticsChanged();
            // Any drop, even one point lost to truncation, is reported as damage, with its sound,
            // possible flinch, or death.
            if (CurrentLife < oldLife) { OnDamageTaken((ushort)(oldLife - CurrentLife)); }
        }

        /// <summary>
        /// Base plus effect, floored at zero, so negative effects cannot push a stat below zero.
        /// </summary>
        public ushort GetStatisticTotal(Statistic statistic) {
            int statisticTotal = GetStatisticBase(statistic) + GetStatisticEffect(statistic);
            return (ushort)(statisticTotal < 0 ? 0 : statisticTotal);
        }
        public ushort GetStatisticBase(Statistic statistic) {
            return _statisticBase[GetStatisticIndex(statistic)];
        }
        public int GetStatisticEffect(Statistic statistic) {
            return _statisticEffect[GetStatisticIndex(statistic)];
        }
        public void SetStatisticBase(Statistic statistic, ushort value) {
            _statisticBase[GetStatisticIndex(statistic)] = value;
            RecalculateTier2Statistics();
        }
        public void SetStatisticEffect(Statistic statistic, int value) {
            _statisticEffect[GetStatisticIndex(statistic)] = value;
            RecalculateTier2Statistics();
        }
        public void AddStatisticEffect(Statistic statistic, int value) {
            _statisticEffect[GetStatisticIndex(statistic)] += value;
            RecalculateTier2Statistics();
        }

        #endregion

        #region Action Related Entity Methods

        /// <summary>
        /// Defaults: no thinking needed, nothing happens on use, and EndUse does nothing.
        /// </summary>
        public virtual bool RequiresThink(GameTime time) { return false; }
        public virtual EntityUseResponse Use(IEntity user) { return EntityUseResponse.NoAction; }
        public virtual void EndUse() {}

        #endregion
        
        #region Private Helper Methods

        /// <summary>
        /// NaN keeps the current rotation. Other values are wrapped into 0 to 2π inclusive, so −0.5
        /// becomes about 5.783.
        /// </summary>
        float KeepRotationInBounds(float rotation) {
            if (float.IsNaN(rotation)) { return Rotation; }
            while (rotation > Math.PI * 2) { rotation -= (float)(Math.PI * 2); }
            while (rotation < 0)           { rotation += (float)(Math.PI * 2); }
            return rotation;
        }

        int GetStatisticIndex(Statistic statistic) {
            // This gives a block of one slot per statistic to each entity. For example, with 24
            // statistics, identifier 3 and statistic 5 map to slot 77.
            return ((_thisIdentifier * (int)Statistic.MAXVALUE) + (int)statistic);
        }
        
        #endregion
    }
}
