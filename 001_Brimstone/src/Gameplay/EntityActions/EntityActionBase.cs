/*
 * Base for entity actions. It stores the owning entity and leaves criticality, type, per-frame
 * update, disposal and packet serialisation to subclasses.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;

namespace Brimstone.Gameplay.EntityActions
{
    public abstract class EntityActionBase : IEntityAction, IDisposable
    {
        public EntityActionBase(IEntity owner)
        {
            Owner = owner;
        }

        public IEntity Owner { get; private set; }
        public abstract bool IsCritical { get; }
        public abstract EntityActionType ActionType { get; }
        public bool IsFinished { get; protected set; }

        /// <summary>
        /// No-op by default, so only actions that draw need to override it. IsFinished can be set
        /// by subclasses only.
        /// </summary>
        public virtual void Render(GameTime time, RenderPass renderPass)
        {
        }

        public abstract void Update(GameTime time);

        public abstract void Dispose();

        public abstract void WriteToPacket(PacketWriter writer);

        public abstract void ReadFromPacket(PacketReader reader);
    }
}
