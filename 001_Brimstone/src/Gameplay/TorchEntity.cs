/*
 * A stationary, always-visible object that gives off a warm, flickering light. Its stats scale
 * with level, it does nothing when used, and it never needs to think. On each Update the light's
 * alpha moves from its previous value toward a random target. When it arrives, CreateTargetAlpha
 * picks a new target and speed, so the brightness keeps wandering between 80 and 229.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone.Gameplay
{
    public class TorchEntity : NonPlayerEntity
    {
        public TorchEntity(ushort entityID, int level) : base(entityID, level)
        {
            SetStatisticBase(Statistic.MoveSpeed, 0);
            SetStatisticBase(Statistic.AttackSpeed, 1);
            SetStatisticBase(Statistic.Strength, (ushort)level);
            SetStatisticBase(Statistic.Dexterity, (ushort)level);
            // The ushort cast wraps large values: level 132 gives 66000, which is stored as 464.
            SetStatisticBase(Statistic.Toughness, (ushort)(level * 500));
            SetStatisticBase(Statistic.Magic, (ushort)level);

            BoundsSize = new Point(24, 24);
            SetAnimationArea(0, new Rectangle(16, 14, 3, 1));
            SetAnimation(0, 10, AnimationType.LoopOneWay);

            AlwaysVisible = true;
            // The 0.8 alpha is about 204, which becomes the starting point of the first flicker
            // once Initialize calls CreateTargetAlpha.
            Light = new Color(1, 0.8f, 0.2f, 0.8f);
        }

        public override string UseContextTip
        {
            get
            {
                return string.Empty;
            }
        }
        public override EntityTypeKey EntityType
        {
            get
            {
                return EntityTypeKey.Torch;
            }
        }
        public override bool IsCreature
        {
            get
            {
                return false;
            }
        }
        public override bool IsObject
        {
            get
            {
                return true;
            }
        }
        public override void Initialize()
        {
            base.Initialize();
            AlwaysOnBottom = true;
            CreateTargetAlpha();
        }

        /// <summary>
        /// Always false, so the base class gets no request to think; the flicker runs only in
        /// Update.
        /// </summary>
        public override bool RequiresThink(GameTime time)
        {
            return false;
        }

        public override void Think(GameTime time)
        {
            base.Think(time);
        }
        private byte _targetAlpha = 255;
        private byte _previousAlpha;
        private float _lerpWeight;
        private int _multiplier = 10;

        public override void Update(GameTime time)
        {
            base.Update(time);
            // The weight grows by elapsed seconds times _multiplier, so one transition lasts
            // 1/_multiplier seconds: about 0.1 s at 10 and about 0.071 s at 14. The byte cast of
            // the lerp result truncates.
            _lerpWeight = MathHelper.Clamp(_lerpWeight + (float)(time.ElapsedGameTime.TotalSeconds * _multiplier), 0f, 1f);
            byte alpha = (byte)MathHelper.Lerp(_previousAlpha, _targetAlpha, _lerpWeight);
            Light = new Color(Light.R, Light.G, Light.B, alpha);

            if (_lerpWeight >= 1f)
            {
                CreateTargetAlpha();
            }
        }

        private void CreateTargetAlpha()
        {
            _previousAlpha = Light.A;
            // Next(150) gives 0 to 149, so targets fall between 80 and 229. The speed is 10 to 14,
            // and the new transition starts from the current alpha.
            _targetAlpha = (byte)((BrimstoneGame.SingletonReference.Random.Next(150)) + 80);
            _lerpWeight = 0f;
            _multiplier = (BrimstoneGame.SingletonReference.Random.Next(5)+10);
        }

        public override EntityUseResponse Use(IEntity user)
        {
            return EntityUseResponse.NoAction;
        }
    }
}
