/*
 * Owns every entity. It creates player entities for network gamers, and non-player entities either
 * new from a type key and level or from packet data. It also releases entities, queues them for
 * Think, finds them with a predicate, and exposes a direct-access array along with the creature
 * modifier table.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone
{
    public interface IEntityManager : IDisposable
    {
        int EntityCount { get; }
        int CreatureModifierCount { get; }
        IEntity[] EntityDirectAccessArray { get; }
        ICreatureModifier[] CreatureModifiers { get; }
        byte RegenModifierID { get; }
        IPlayerEntity CreatePlayerEntity(NetworkGamer associatedGamer);
        IEntity CreateNonPlayerEntityFromNew(EntityTypeKey key, int level);
        IEntity CreateNonPlayerEntityFromNetworkData(PacketReader reader);
        void ReleaseAllNonPlayerEntities();
        void ReleaseEntity(IEntity entity);
        void QueueEntityForThink(IEntity entity);
        void Think(GameTime time);
        IEntity FindEntity(Func<IEntity, bool> filterFunction);
    }
}
