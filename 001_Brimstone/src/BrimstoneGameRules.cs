/*
 * Combat and reward formulas: hit rolls, healing, damage, experience, gold and freeze slowdown.
 * Every roll draws from the one shared Random held in _random. The three public damage methods
 * differ only in the damage statistic pair and the resistance they hand to CalculateDamage. That
 * method raises damage from creature attackers and lowers damage taken by creature targets as
 * playerCount grows.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Brimstone.GameStates;
using Brimstone.Hud;

namespace Brimstone
{
    public static class BrimstoneGameRules
    {
        private static Random _random = new Random();

        public static bool CheckHit(IEntity attacker, IEntity target)
        {
            float accuracydelta = attacker.GetStatisticTotal(Statistic.Accuracy) - target.GetStatisticTotal(Statistic.Evasion);
            // Hit chance is 75 plus one point per 8 of accuracy over evasion, clamped to 40..100
            // and truncated to int. Accuracy 100 against evasion 20 gives 75 + 80/8 = 85. Evasion
            // 400 over accuracy gives 75 - 50 = 25, which is raised to 40.
            int hitchance = (int)Math.Max(40, Math.Min(75 + (accuracydelta/8), 100));
            int rolled = _random.Next(100);

            // Next(100) gives 0 to 99, and the test uses <, so a chance of 40 hits 40 rolls in 100
            // and a chance of 100 always hits.
            return rolled < hitchance;
        }

        public static ushort CalculateHealingAmount(IEntity healer, IEntity target, int playerCount)
        {
            // The upper bound of Next is exclusive, hence the + 1, so the high statistic itself
            // can be rolled.
            float healingamt = _random.Next(healer.GetStatisticTotal(Statistic.MagicalDamageLow), healer.GetStatisticTotal(Statistic.MagicalDamageHigh) + 1);
            // Adding 1 makes the heal at least 1 even when the roll is 0.
            return (ushort)(healingamt + 1);
        }

        public static ushort CalculateRangedDamage(IEntity attacker, IEntity target, int playerCount)
        {
            return CalculateDamage(attacker, target, playerCount, 
                Statistic.RangedDamageLow, Statistic.RangedDamageHigh, Statistic.PhysicalResistance);
        }

        public static ushort CalculatePhysicalDamage(IEntity attacker, IEntity target, int playerCount)
        {
            return CalculateDamage(attacker, target, playerCount,
                Statistic.PhysicalDamageLow, Statistic.PhysicalDamageHigh, Statistic.PhysicalResistance);
        }

        public static ushort CalculateMagicalDamage(IEntity attacker, IEntity target, int playerCount)
        {
            return CalculateDamage(attacker, target, playerCount,
                Statistic.MagicalDamageLow, Statistic.MagicalDamageHigh, Statistic.MagicalResistance);
        }

        private static ushort CalculateDamage(IEntity attacker, IEntity target, int playerCount, 
            Statistic lowDamageStatistic, Statistic highDamageStatistic, Statistic resistStatistic)
        {
            // The + 1 makes the high damage statistic a possible roll, as in healing.
            float damagetable = _random.Next(attacker.GetStatisticTotal(lowDamageStatistic), attacker.GetStatisticTotal(highDamageStatistic) + 1);

            if (attacker.IsCreature)
            {
                // Each player multiplies creature damage by 1.1, so with 3 players a roll of 100
                // becomes about 133.
                damagetable *= (float)Math.Pow(1.1f, playerCount);
            }

            // At resist 5000 the reduction is 5000 / 10000 = 50%, and the 95% cap is first reached
            // at resist 95000.
            float resist = target.GetStatisticEffect(resistStatistic);

            //This is to make resistance smoothly transition to a hard cap of 95% damage reduction
            float resistMult = 1f - Math.Min(0.95f, resist / (resist + 5000f));

            if (target.IsCreature)
            {
                // Creature targets take a further 0.9 per player, so with 2 players 81% of the
                // multiplier is left.
                resistMult *= (float)Math.Pow(0.9f, playerCount);
            }

            // The + 1 keeps at least 1 damage after truncation, so 0.6 becomes 1.
            return (ushort)(damagetable * resistMult + 1);
        }

        public static uint CalculateTargetExperience(int targetLevel)
        {
            // Experience doubles every two levels. Level 4 gives 200 * 2^2 = 800, and level 5
            // gives 200 * 2^2.5, about 1131.
            return (uint)(200 * Math.Pow(2, targetLevel / 2f));
        }

        public static int CalculateGold(int level, int rating)
        {
            // Next(7) yields 0 to 6, so a drop can be zero gold. Level 3 with rating 2 gives 0 to
            // 36 in steps of 6.
            return rating * BrimstoneGameRules._random.Next(7) * level;
        }

        public static uint CalculateExperience(IEntity killed)
        {
            float expbase = 18f;

            if (killed.CreatureModifierID != null)
            {
                expbase *= 2;	//Bonus for killing modified creatures
            }

            // Experience doubles every three levels counted from level + 1. An unmodified level 2
            // kill gives 18 * 2^1 = 36, or 72 if modified.
            return (uint)(expbase * Math.Pow(2, (killed.Level + 1) / 3f));
        }

        public static float CalculateFreezePercentage(IEntity entity)
        {
            float freeze = entity.GetStatisticTotal(Statistic.Frozen);


            // The result is the remaining speed fraction, 1 with no freeze. Players lose freeze/65
            // and creatures freeze/25, both capped at 0.85. Freeze 13 therefore leaves a player
            // 0.8 and a creature 0.48. Creatures reach the cap at 21.25 and players at 55.25.
            float freezemultiplier;
            if (!entity.IsCreature)   //Player
            {
                freezemultiplier = 1f - Math.Min(0.85f,   //This is to make freeze smoothly transition to being capped at 85% reduction
                    freeze / 65f);
            }
            else    //Creature
            {
                freezemultiplier = 1f - Math.Min(0.85f,   //This is to make freeze smoothly transition to being capped at 85% reduction
                    freeze / 25f);
            }

            return freezemultiplier;
        }
    }
}
