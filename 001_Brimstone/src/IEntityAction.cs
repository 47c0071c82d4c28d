using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using System;

namespace Brimstone
{
    /// <summary>
    /// Actions an entity may attempt to perform, but they may be denied or altered by environmental logic and they may take time or affect other entities
    /// </summary>
    public interface IEntityAction : IDisposable
    {
        /// <summary>
        /// Entity which owns the action and is doing the performing
        /// </summary>
        IEntity Owner { get; }

        /// <summary>
        /// Whether the action is over
        /// </summary>
        bool IsFinished { get; }

        /// <summary>
        /// Is something that should be considered essential - such as something the Local player has initiated
        /// </summary>
        bool IsCritical { get; }

        /// <summary>
        /// The key type of the specific action type - used also during the generation of final packets of information to subsequently decribe the type accurately and to which application logic branch it should go.
        /// </summary>
        EntityActionType ActionType { get; }

        /// <summary>
        /// Called on the logic loop - is a tweening type application that usually adjusts positions or calls sounds.
        /// </summary>
        /// <param name="time">Game time being tested against</param>
        void Update(GameTime time);

        /// <summary>
        /// Only used for magic rendering
        /// </summary>
        /// <param name="time">Gametime being used</param>
        /// <param name="renderPass">Drawing pass being performed</param>
        void Render(GameTime time, RenderPass renderPass);

        /// <summary>
        /// Collected set of information about the action to be sent over the network
        /// </summary>
        /// <param name="writer">Target data storage the network will receive from</param>
        void WriteToPacket(PacketWriter writer);

        /// <summary>
        /// Used by clients to spawn action information based on network data
        /// </summary>
        /// <param name="reader">Source location of the data which is received</param>
        void ReadFromPacket(PacketReader reader);
    }
}
