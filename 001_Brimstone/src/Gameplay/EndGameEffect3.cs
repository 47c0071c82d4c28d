/*
 * Applies two statistic effects together at the same level, one built with Freeze and 5 and one
 * with Accuracy and 18. It describes itself by joining their two descriptions with a comma.
 */
namespace Brimstone.Gameplay
{
    public class EndGameEffect3 : EffectBase
    {
        ItemStatisticEffect _effect1 = new ItemStatisticEffect(string.Empty, Statistic.Freeze, 5);
        ItemStatisticEffect _effect2 = new ItemStatisticEffect(string.Empty, Statistic.Accuracy, 18);

        public EndGameEffect3()
            : base("Maldon's", false)
        {
        }

        public override void ApplyEffect(IEntity targetEntity, int level)
        {
            _effect1.ApplyEffect(targetEntity, level);
            _effect2.ApplyEffect(targetEntity, level);
        }

        public override string EffectDescription(int level)
        {
            return _effect1.EffectDescription(level) + ", " + _effect2.EffectDescription(level);
        }
    }
}
