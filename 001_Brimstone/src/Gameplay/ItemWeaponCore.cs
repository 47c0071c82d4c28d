/*
 * Describes a weapon's base properties and turns them into stat effects for a given item level.
 * The weapon type chooses which damage pair and speed stat change. ApplyEffect and
 * EffectDescription use the same leveled numbers, so the text matches the applied bonus.
 * CheckRequirement and RequirementDescription share one leveled requirement on a single statistic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Brimstone.Gameplay
{
    public class ItemWeaponCore : ItemCoreBase
    {
        public ItemWeaponCore(string name, int baseModifier, int range, Statistic requiredStatistic,
            float baseRequirement, WeaponType weaponType, float speedMultiplier)
            : base(name, Brimstone.ItemType.Weapon)
        {
            _baseModifier = baseModifier;
            _baseRequirement = baseRequirement;
            _requiredStatistic = requiredStatistic;
            _range = range;
            _weaponType = weaponType;
            _speedMultiplier = speedMultiplier;
        }

        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            // Low damage gets the leveled modifier, and high damage gets that plus _range. For
            // example, base 5 at level 3 gives 12, and a range of 4 gives 12 to 16.
            int modifiedModifier = CalculateLeveledModifier(level);
            if (_weaponType == WeaponType.Physical)
            {
                targetEntity.AddStatisticEffect(Statistic.PhysicalDamageLow, modifiedModifier);
                targetEntity.AddStatisticEffect(Statistic.PhysicalDamageHigh, modifiedModifier + _range);
                // The speed bonus is base speed times the multiplier minus one: base 100 with 1.5
                // adds 50, and a multiplier below 1 gives a negative bonus.
                targetEntity.AddStatisticEffect(Statistic.AttackSpeed,
                    (int)(targetEntity.GetStatisticBase(Statistic.AttackSpeed) * (_speedMultiplier - 1f)));
            }
            else if (_weaponType == WeaponType.Ranged)
            {
                targetEntity.AddStatisticEffect(Statistic.RangedDamageLow, modifiedModifier);
                targetEntity.AddStatisticEffect(Statistic.RangedDamageHigh, modifiedModifier + _range);
                targetEntity.AddStatisticEffect(Statistic.RangedSpeed,
                    (int)(targetEntity.GetStatisticBase(Statistic.RangedSpeed) * (_speedMultiplier - 1f)));
            }
            else
            {
                // Any weapon type other than physical or ranged is treated as magical.
                targetEntity.AddStatisticEffect(Statistic.MagicalDamageLow, modifiedModifier);
                targetEntity.AddStatisticEffect(Statistic.MagicalDamageHigh, modifiedModifier + _range);
                targetEntity.AddStatisticEffect(Statistic.CastSpeed,
                    (int)(targetEntity.GetStatisticBase(Statistic.CastSpeed) * (_speedMultiplier - 1f)));
            }
        }

        public override string RequirementDescription(int level)
        {
            // For example, 33 followed by the required statistic's abbreviation.
            return CalculateLeveledRequirement(level).ToString() + BrimstoneStrings.StatisticAbbreviation[(int)_requiredStatistic];
        }

        public override bool CheckRequirement(IEntity targetEntity, int level)
        {
            int requirement = CalculateLeveledRequirement(level);
            // Compares against the statistic total, so bonuses from other effects count toward the
            // requirement.
            return targetEntity.GetStatisticTotal(_requiredStatistic) >= requirement;
        }

        public override string EffectDescription(int level)
        {
            int modifiedModifier = CalculateLeveledModifier(level);
            // The label uses the abbreviation of the high-damage stat for the whole range.
            if (_weaponType == WeaponType.Physical)
                return "+" + modifiedModifier.ToString() + "-" + (modifiedModifier + _range).ToString()
                    + BrimstoneStrings.StatisticAbbreviation[(int)Statistic.PhysicalDamageHigh];
            else if (_weaponType == WeaponType.Ranged)
                return "+" + modifiedModifier.ToString() + "-" + (modifiedModifier + _range).ToString()
                    + BrimstoneStrings.StatisticAbbreviation[(int)Statistic.RangedDamageHigh];
            else
                return "+" + modifiedModifier.ToString() + "-" + (modifiedModifier + _range).ToString()
                    + BrimstoneStrings.StatisticAbbreviation[(int)Statistic.MagicalDamageHigh];
        }

        private int CalculateLeveledModifier(int level)
        {
            // The result is truncated toward zero, and level 0 gives no bonus.
            return (int)((float)_baseModifier * level * 0.8f);
        }

        private int CalculateLeveledRequirement(int level)
        {
            // Base 10 at level 3 gives 10 * 3.3 = 33 after truncation.
            return (int)(_baseRequirement * (level * 1.1f));

        }

        private int _baseModifier;
        private float _baseRequirement;
        private Statistic _requiredStatistic;
        private int _range;
        private WeaponType _weaponType;
        private float _speedMultiplier;
    }
}
