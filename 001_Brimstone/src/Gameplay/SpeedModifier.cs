/*
 * A creature modifier named "Swift" that, when applied, adds to each of four speed statistics an
 * effect of three quarters of that statistic's base value.
 */
using System;
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    public class SpeedModifier : ICreatureModifier
    {
        #region Member Variables - Properties

        public string NamePrefix { get { return "Swift "; } }
        public string NameSuffix { get { return String.Empty; } }
        public string Description { get { return "Extra Fast"; } }

        #endregion
        #region Methods - Public

        public void ApplyEffect(IEntity targetEntity)
        {
            // The product is truncated: a base of 110 gives an added 82, since 110 × 0.75 = 82.5.
            targetEntity.AddStatisticEffect(Statistic.AttackSpeed, (int)(targetEntity.GetStatisticBase(Statistic.AttackSpeed) * 0.75f));
            targetEntity.AddStatisticEffect(Statistic.CastSpeed, (int)(targetEntity.GetStatisticBase(Statistic.CastSpeed) * 0.75f));
            targetEntity.AddStatisticEffect(Statistic.MoveSpeed, (int)(targetEntity.GetStatisticBase(Statistic.MoveSpeed) * 0.75f));
            targetEntity.AddStatisticEffect(Statistic.RangedSpeed, (int)(targetEntity.GetStatisticBase(Statistic.RangedSpeed) * 0.75f));
        }

        #endregion
    }
}
