/*
 * Builds the entity list for a set of generated rooms from a seed.
 */
using System.Collections.Generic;

namespace Brimstone
{
    public interface IEntityGenerator
    {
        List<IEntity> GenerateEntities(List<IAreaRoom> sourceRooms, int seed);
    }
}
