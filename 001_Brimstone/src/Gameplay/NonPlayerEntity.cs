/*
 * Entity base for non-player entities, built from an ID and a level. Each state, life, position
 * and action write is overridden to put the entity's ID in front of the data the base class
 * writes, so every such record starts with that ID.
 */
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay
{
    public abstract class NonPlayerEntity : EntityBase
    {
        public NonPlayerEntity(ushort entityID, int level)
        {
            // The byte cast keeps only the low eight bits; for example, a level of 300 is stored
            // as 44.
            Level = (byte)level;
            ID = entityID;
        }

        protected override void WriteStateToPacket(PacketWriter writer)
        {
            WriteIdentificationToPacket(writer);
            base.WriteStateToPacket(writer);
        }

        protected override void WriteCurrentLifeToPacket(PacketWriter writer)
        {
            WriteIdentificationToPacket(writer);
            base.WriteCurrentLifeToPacket(writer);
        }

        protected override void WritePositionToPacket(PacketWriter writer)
        {
            WriteIdentificationToPacket(writer);
            base.WritePositionToPacket(writer);
        }

        protected override void WriteActionToPacket(PacketWriter writer)
        {
            WriteIdentificationToPacket(writer);
            base.WriteActionToPacket(writer);
        }

        /// <summary>
        /// Shared by all four write overrides; it writes the ID and nothing else.
        /// </summary>
        protected void WriteIdentificationToPacket(PacketWriter writer)
        {
            writer.Write(ID);
        }
    }
}
