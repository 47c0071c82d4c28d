using System;

namespace Brimstone.Gameplay
{
    /// <summary>
    /// An effect that adds a fixed amount per level to one statistic. A negative amount makes it
    /// a curse.
    /// </summary>
    public class ItemStatisticEffect : EffectBase
    {
        private Statistic _statistic;
        private int _value;

        /// <summary>
        /// A negative value is a curse, which is what a Scroll of Purity removes and what loot
        /// without curses rerolls.
        /// </summary>
        public override bool IsCurse
        {
            get { return _value < 0; }
        }

        /// <summary>
        /// Creates a new instance of the Item Statistic Effect.
        /// </summary>
        /// <param name="name">The effect name.</param>
        /// <param name="statistic">The statistic changed.</param>
        /// <param name="value">The change per affix level.</param>
        public ItemStatisticEffect(string name, Statistic statistic, int value)
            : base(name, false)
        {
            _statistic = statistic;
            _value = value;
        }

        /// <summary>
        /// Applies the effect to the entity.
        /// </summary>
        /// <param name="targetEntity">The entity to apply to.</param>
        /// <param name="level">The affix level.</param>
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            targetEntity.AddStatisticEffect(_statistic, CalculateLeveledValue(level));
        }

        /// <summary>
        /// Gets a description of the effect.
        /// </summary>
        /// <param name="level">The affix level.</param>
        /// <returns>The signed change followed by the statistic, for example "+4 Str".</returns>
        public override string EffectDescription(int level)
        {
            return String.Format(BrimstoneStrings.ItemEffectFormat, CalculateLeveledValue(level)) +
                BrimstoneStrings.StatisticAbbreviation[(int)_statistic];
        }

        /// <summary>
        /// The value scales linearly with the level, so "the Ogre" (2) at level 3 adds 6. The
        /// description and the effect both use this method so they always agree.
        /// </summary>
        private int CalculateLeveledValue(int level)
        {
            return _value * level;
        }
    }
}
