/*
 * Describes an armor item's effects in terms of its level. The constructor stores a required
 * statistic with a base requirement, a resist kind, and base resist and evasion amounts, and each
 * override rescales them for the level it is given. ApplyEffect adds resistance and evasion to the
 * target. CheckRequirement compares the target's total of the required statistic with the scaled
 * requirement. The two description methods format the same scaled numbers with statistic
 * abbreviations, so the shown text matches what is applied at that level.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Brimstone.Gameplay
{
    public class ItemArmorCore : ItemCoreBase
    {
        #region Private Fields
        private float _baseResistEffect;
        private float _baseEvasionEffect;
        private float _baseRequirement;
        private ResistType _resistType;
        private Statistic _requiredStatistic;
        #endregion Private Fields

        #region Public Constructors
        public ItemArmorCore(string name, ItemType itemType,
            Statistic requiredStatistic, float baseRequirement,
            ResistType resistType, float baseResistEffect, float baseEvasionEffect)
            : base(name, itemType)
        {
            _requiredStatistic = requiredStatistic;
            _baseRequirement = baseRequirement;

            _baseResistEffect = baseResistEffect;
            _baseEvasionEffect = baseEvasionEffect;
            _resistType = resistType;
        }
        #endregion Public Constructors

        #region Public Methods
        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            // Any resist type other than Physical is treated as magical resistance, both here and
            // in EffectDescription.
            targetEntity.AddStatisticEffect(_resistType == ResistType.Physical ? Statistic.PhysicalResistance : Statistic.MagicalResistance, CalculateLeveledResistModifier(level));
            targetEntity.AddStatisticEffect(Statistic.Evasion, CalculateLeveledDefenseModifier(level));
        }

        public override bool CheckRequirement(IEntity targetEntity, int level)
        {
            // The requirement grows by 1.1 per level: a base of 10 at level 3 gives (int)(10 *
            // 3.3) = 33.
            int requirement = CalculateLeveledRequirement(level);
            return (targetEntity.GetStatisticTotal(_requiredStatistic) >= requirement);
        }

        public override string EffectDescription(int level)
        {
            return "+" + CalculateLeveledResistModifier(level).ToString() +
                (_resistType == ResistType.Physical ?
                BrimstoneStrings.StatisticAbbreviation[(int)Statistic.PhysicalResistance] :
                BrimstoneStrings.StatisticAbbreviation[(int)Statistic.MagicalResistance]) +
                ", +" + CalculateLeveledDefenseModifier(level).ToString() +
                BrimstoneStrings.StatisticAbbreviation[(int)Statistic.Evasion];
        }

        public override string RequirementDescription(int level)
        {
            // The number comes first and the abbreviation is appended with no space between them.
            return CalculateLeveledRequirement(level).ToString() + BrimstoneStrings.StatisticAbbreviation[(int)_requiredStatistic];
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Both effect modifiers scale by 0.8 per level and truncate toward zero: base 5 at level 3
        /// gives 12, and base 3 at level 1 gives (int)2.4 = 2.
        /// </summary>
        private int CalculateLeveledDefenseModifier(int level)
        {
            return (int)(_baseEvasionEffect * level * 0.8f);
        }
        private int CalculateLeveledResistModifier(int level)
        {
            return (int)(_baseResistEffect * level * 0.8f);
        }
        private int CalculateLeveledRequirement(int level)
        {
            return (int)(_baseRequirement * (level * 1.1f));
        }
        #endregion Private Methods
    }
}
