/*
 * Owns every entity. A 65535-slot array holds them by ID, a table maps each EntityTypeKey to a
 * constructor, and a fixed list holds the creature modifiers. Entities made from new take
 * EntityCount as their ID, so their IDs follow creation order. Entities built from network data
 * are stored under the ID they hold after reading the packet. Think runs queued entities in
 * arrival order within a time budget and leaves the rest for the next call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Simian.Core;

namespace Brimstone.Gameplay
{
    public class EntityManager : IEntityManager, IDisposable
    {
        public int EntityCount { get; private set; }
        public int CreatureModifierCount { get; private set; }

        public IEntity[] EntityDirectAccessArray { get; private set; }
        public ICreatureModifier[] CreatureModifiers { get; private set; }

        public byte RegenModifierID { get; private set; }

        public EntityManager()
        {
            // The array has ushort.MaxValue slots, so valid IDs are 0 to 65534; storing and
            // releasing check IDs against the array length.
            EntityDirectAccessArray = new IEntity[ushort.MaxValue];
            CreatureModifiers = new ICreatureModifier[255];

            _createFuncTable.Add((int)EntityTypeKey.Devout, (ushort e, int l) => new DevoutEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Devourer, (ushort e, int l) => new DevourerEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Khymerat, (ushort e, int l) => new KhymeratEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Manticore, (ushort e, int l) => new ManticoreEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Phasma, (ushort e, int l) => new PhasmaEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.SkullImp, (ushort e, int l) => new SkullImpEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Sybaris, (ushort e, int l) => new SybarisEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.UndeadOracle, (ushort e, int l) => new UndeadOracleEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Wretch, (ushort e, int l) => new WretchEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.MidBoss, (ushort e, int l) => new MidBossEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.FinalBoss, (ushort e, int l) => new FinalBossEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.AreaTransition, (ushort e, int l) => new AreaTransitionEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Container, (ushort e, int l) => new ContainerEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Door, (ushort e, int l) => new DoorEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Magister, (ushort e, int l) => new MagisterEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Trader, (ushort e, int l) => new TraderEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Torch, (ushort e, int l) => new TorchEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.Portal, (ushort e, int l) => new PortalEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.CrystalHand, (ushort e, int l) => new CrystalHandEntity(e, l));
            _createFuncTable.Add((int)EntityTypeKey.UnaccountedWarrior, (ushort e, int l) => new UnaccountedWarriorEntity(e, l));

            CreatureModifiers[CreatureModifierCount++] = new StrengthModifier();
            CreatureModifiers[CreatureModifierCount++] = new ToughnessModifier();
            CreatureModifiers[CreatureModifierCount++] = new DexterityModifier();
            CreatureModifiers[CreatureModifierCount++] = new SpeedModifier();
            CreatureModifiers[CreatureModifierCount++] = new PhysicalResistModifier();
            CreatureModifiers[CreatureModifierCount++] = new MagicalResistModifier();

            // Six modifiers are already in place, so the regen modifier sits at index 6, freeze at
            // 7, and the count ends at 8.
            RegenModifierID = (byte)CreatureModifierCount;
            CreatureModifiers[CreatureModifierCount++] = new RegenModifier();
            CreatureModifiers[CreatureModifierCount++] = new FreezeModifier();
        }

        public IEntity FindEntity(Func<IEntity, bool> filterFunction)
        {
            // Only slots below EntityCount are searched, and released slots are passed to the
            // filter as null.
            for (int i = 0; i < EntityCount; i++)
            {
                if (filterFunction(EntityDirectAccessArray[i])) return EntityDirectAccessArray[i];
            }
            return null;
        }

        public void Dispose()
        {
            // Walks the whole array rather than stopping at EntityCount, so an entity stored at
            // any ID is disposed.
            for (int i = 0; i < ushort.MaxValue; i++)
            {
                if (EntityDirectAccessArray[i] != null) EntityDirectAccessArray[i].Dispose();
                EntityDirectAccessArray[i] = null;
            }
            EntityCount = 0;
        }

        public void ReleaseEntity(IEntity entity)
        {
            // The slot is cleared only when it still holds this same instance, so a stale
            // reference cannot remove another entity. The entity is not disposed and EntityCount
            // is unchanged.
            if (entity.ID >= EntityDirectAccessArray.Length) return;
            if (EntityDirectAccessArray[entity.ID] != entity) return;
            EntityDirectAccessArray[entity.ID] = null;
        }

        public void ReleaseAllNonPlayerEntities()
        {
            // Clears every slot below EntityCount whatever it holds, disposing each entity found;
            // slots at or above EntityCount are left in place.
            for (int i = 0; i < EntityCount; i++)
            {
                if (EntityDirectAccessArray[i] != null) EntityDirectAccessArray[i].Dispose();
                EntityDirectAccessArray[i] = null;
            }
            EntityCount = 0;
        }

        //  Create
        public IPlayerEntity CreatePlayerEntity(NetworkGamer associatedGamer)
        {
            // The player entity is stored under whatever ID it holds, and EntityCount does not
            // advance.
            IPlayerEntity ent = new PlayerEntity(associatedGamer);
            AssignEntityToDirectAccessArray(ent);
            return ent;
        }

        public IEntity CreateNonPlayerEntityFromNew(EntityTypeKey key, int level)
        {
            IEntity ent = CreateEntity(key, true, level);
            AssignEntityToDirectAccessArray(ent);
            return ent;
        }

        public IEntity CreateNonPlayerEntityFromNetworkData(PacketReader reader)
        {
            EntityTypeKey key = (EntityTypeKey)reader.ReadByte();
            byte level = reader.ReadByte();
            // Type and level come first in the packet. The entity is built with ID 0, ReadPacket
            // then reads its initial data, and the entity is stored under the ID it holds
            // afterwards.
            IEntity ent = CreateEntity(key, false, level);
            if (ent != null)
            {
                ent.ReadPacket(NetworkDataType.EntityInitialData, reader);
            }
            // A null entity from an unknown type key is skipped here.
            AssignEntityToDirectAccessArray(ent);
            return ent;
        }

        private IEntity CreateEntity(EntityTypeKey key, bool fromNew, int level)
        {
            IEntity ent = null;
            Func<ushort, int, IEntity> func = null;
            if (_createFuncTable.TryGetValue((int)key, out func))
            {
                ent = func(fromNew ? (ushort)EntityCount : (ushort)0, level);
            }
            // Level is stored as a byte, so values above 255 wrap; for example, 300 becomes 44.
            if (ent != null) ent.Level = (byte)level;
            // EntityCount advances on every call, even for an unknown key or a network entity, so
            // the next ID handed out from new moves on by one per call.
            EntityCount++;
            return ent;
        }

        private void AssignEntityToDirectAccessArray(IEntity ent)
        {
            if (ent != null && ent.ID < EntityDirectAccessArray.Length)
            {
                EntityDirectAccessArray[ent.ID] = ent;
            }
        }

        //  Think
        public void QueueEntityForThink(IEntity entity)
        {
            _thinkingEntities.Add(entity);
        }

        public void Think(GameTime time)
        {
            _thinkingEntitiesTimer.Start();
            // Start is called on each Think. Entities are thought and removed from the front until
            // the queue empties or the timer passes 150, and any left over wait for the next call.
            while (_thinkingEntities.Count > 0 && _thinkingEntitiesTimer.GetElapsedTime() <= 150L)
            {
                _thinkingEntities[0].Think(time);
                _thinkingEntities.RemoveAt(0);
            }
        }

        /// <summary>
        /// Keyed by the EntityTypeKey value; CreateEntity calls the matching constructor with an ID
        /// and a level.
        /// </summary>
        private Dictionary<int, Func<ushort, int, IEntity>> _createFuncTable = new Dictionary<int, Func<ushort, int, IEntity>>(16);

        /// <summary>
        /// Entities wait here to think, in the order QueueEntityForThink added them; an entity
        /// queued twice thinks twice.
        /// </summary>
        private List<IEntity> _thinkingEntities = new List<IEntity>(64);
        private PrecisionTimer _thinkingEntitiesTimer = new PrecisionTimer(false);
    }
}
