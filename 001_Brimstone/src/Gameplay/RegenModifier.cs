/*
 * Modifier that marks a creature as regenerating and grants it life regeneration equal to a
 * quarter of its base maximum life.
 */
namespace Brimstone.Gameplay
{
    public class RegenModifier : ICreatureModifier
    {
        #region Constructor

        public RegenModifier()
        {
        }

        #endregion

        #region ICreatureModifier Members

        public string NamePrefix
        {
            get { return "Regenerating "; }
        }

        public string NameSuffix
        {
            get { return string.Empty; }
        }

        public string Description
        {
            get
            {
                return "Regenerates Life";
            }
        }

        public void ApplyEffect(IEntity targetEntity)
        {
            // The quarter uses base MaxLife, not the total, and truncates: 100 gives 25, 7 gives
            // 1.
            targetEntity.AddStatisticEffect(Statistic.LifeRegeneration, (int)(targetEntity.GetStatisticBase(Statistic.MaxLife) / 4.0f));
        }

        #endregion
    }
}
