namespace Brimstone.Gameplay
{
    /// <summary>
    /// Base for anything that changes an entity at a given level and can describe that change in
    /// text.
    /// </summary>
    public abstract class EffectBase : IEffect
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectBase"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isCurse">if set to <c>true</c> the effect is a curse.</param>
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

        /// <summary>
        /// Applies the effect.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        /// <param name="level">The level.</param>
        public abstract void ApplyEffect(IEntity targetEntity, int level);

        public virtual bool IsCurse { get; private set; }

        /// <summary>
        /// By default an effect heals nothing.
        /// </summary>
        public virtual int HealingValue { get { return 0; } }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public abstract string EffectDescription(int level);
    }
}
