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
        /// Gets a value indicating whether [unique effect].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [unique effect]; otherwise, <c>false</c>.
        /// </value>
        public bool UniqueEffect { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EffectBase"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="uniqueEffect">if set to <c>true</c> [unique effect].</param>
        public EffectBase(string name, bool uniqueEffect)
        {
            this.Name = name;
            this.UniqueEffect = uniqueEffect;
        }

        /// <summary>
        /// Applies the effect.
        /// </summary>
        /// <param name="targetEntity">The target entity.</param>
        /// <param name="level">The level.</param>
        public abstract void ApplyEffect(IEntity targetEntity, int level);
        
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns></returns>
        public abstract string EffectDescription(int level);
    }
}
