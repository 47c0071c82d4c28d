namespace Brimstone.Gameplay
{
    public abstract class EffectBase : IEffect
    {
        public string Name { get; private set; }

        public EffectBase(string name, bool isCurse)
        {
            Name = name;
            IsCurse = isCurse;
        }

        /// <summary>
        /// This forces derived effects to go through the public constructor, which supplies a name
        /// and curse flag.
        /// </summary>
        private EffectBase() { }

        public abstract void ApplyEffect(IEntity targetEntity, int level);

        public virtual bool IsCurse { get; private set; }

        /// <summary>
        /// By default an effect heals nothing.
        /// </summary>
        public virtual int HealingValue { get { return 0; } }

        public abstract string EffectDescription(int level);
    }
}
