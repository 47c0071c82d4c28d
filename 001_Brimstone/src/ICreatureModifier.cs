/*
 * Creature variant with a name prefix, suffix, description and an effect applied to the entity.
 */
namespace Brimstone
{
    public interface ICreatureModifier
    {
        string NamePrefix { get; }
        string NameSuffix { get; }
        string Description { get; }
        void ApplyEffect(IEntity targetEntity);
    }
}
