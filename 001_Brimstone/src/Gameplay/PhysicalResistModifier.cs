/*
 * Creature modifier that puts "Ethereal " before a creature's name, adds no suffix, and when
 * applied adds a flat 8000 to its physical resistance.
 */
using System;

namespace Brimstone.Gameplay
{
    public class PhysicalResistModifier : ICreatureModifier
    {
        #region Member Variables - Properties

        public string NamePrefix { get { return "Ethereal "; } }
        public string NameSuffix { get { return String.Empty; } }
        public string Description { get { return "Resistant to Physical"; } }

        #endregion
        #region Methods - Public

        public void ApplyEffect(IEntity targetEntity)
        {
            // The amount is fixed because ApplyEffect takes no level, unlike the item effects.
            targetEntity.AddStatisticEffect(Statistic.PhysicalResistance, 8000);
        }

        #endregion
    }
}
