/*
 * A creature modifier that adds the "Resilient " prefix, no suffix, and a MagicalResistance
 * statistic effect of 8000 to the target entity.
 */
namespace Brimstone.Gameplay
{
	public class MagicalResistModifier : ICreatureModifier
	{
		public string NamePrefix
		{
			get { return "Resilient "; }
		}

		public string NameSuffix
		{
			get { return string.Empty; }
		}

		public string Description
		{
			get { return "Resistant to Magical"; }
		}

		public void ApplyEffect( IEntity targetEntity )
		{
			targetEntity.AddStatisticEffect( Statistic.MagicalResistance, 8000 );
		}
	}
}
