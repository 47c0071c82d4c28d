using System;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// An effect that scales the base move speed. A multiplier below 1 slows the wearer and
    /// makes it a curse.
    /// </summary>
    public class ItemMoveSpeedEffect : EffectBase
    {
        private float _speedMultiplier;

        public override bool IsCurse
        {
            get { return _speedMultiplier < 1f; }
        }

        /// <summary>
        /// Creates a new instance of the Item Move Speed Effect.
        /// </summary>
        /// <param name="name">The effect name.</param>
        /// <param name="speedMultiplier">The factor applied to the base move speed.</param>
        public ItemMoveSpeedEffect(string name, float speedMultiplier)
            : base(name, false)
        {
            _speedMultiplier = speedMultiplier;
        }

        /// <summary>
        /// Adds (multiplier - 1) times the base move speed, as ItemWeaponCore does for attack
        /// speed. The level is not used.
        /// </summary>
        /// <param name="targetEntity">The entity to apply to.</param>
        /// <param name="level">The affix level.</param>
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            targetEntity.AddStatisticEffect(Statistic.MoveSpeed,
                (int)(targetEntity.GetStatisticBase(Statistic.MoveSpeed) * (_speedMultiplier - 1f)));
        }

        /// <summary>
        /// Gets a description of the effect, for example "+20% M Spd".
        /// </summary>
        /// <param name="level">The affix level.</param>
        public override string EffectDescription(int level)
        {
            return String.Format(BrimstoneStrings.ItemEffectFormat, (int)Math.Round((_speedMultiplier - 1f) * 100f)) + "%" +
                BrimstoneStrings.StatisticAbbreviation[(int)Statistic.MoveSpeed];
        }
    }
}
