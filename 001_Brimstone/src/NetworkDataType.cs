/*
 * Packet content kinds used by the entity packet methods, stored in a single byte. MAXVALUE equals
 * 11, the count of real kinds.
 */
namespace Brimstone
{
    public enum NetworkDataType : byte
    {
        GameStateSnapshot,
        EntityInitialData,
        EntityStatistics,
        EntityState,
        EntityCustomData,
        EntityPosition,
        EntityCurrentLife,
        EntityAction,
        EntityAreaTransition,
        ContainerState,
        DoorState,
        MAXVALUE
    }
}
