/*
 * Central game session that exposes the area, entity and item managers and the shared variables.
 * It reports running, paused, local-only and player state, drives update and render, and sends
 * packets to other gamers as critical or non-critical.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Brimstone
{
    public interface IGameLogic : IDisposable
    {
        bool IsRunning { get; }
        bool IsPaused { get; set; }
        bool IsLocalOnly { get; }
        bool DisplayJoinMessages { get; }
        int PlayerCount { get; }
        string PlayerNames { get; }
        IAreaManager AreaManager { get; }
        IEntityManager EntityManager { get; }
        IItemManager ItemManager { get; }
        BrimstoneVariables Variables { get; }
        void StopRunning();
        void Update(GameTime time);
        void Render(GameTime time);
        /// <summary>
        /// Both send methods take the payload as a callback that writes into the supplied
        /// PacketWriter, tagged with a data group and a data type.
        /// </summary>
        void SendNonCriticalPacket(NetworkDataGroup dataGroup, NetworkDataType dataType, Action<PacketWriter> writeMethod, NetworkGamer recipient);
        void SendCriticalPacket(NetworkDataGroup dataGroup, NetworkDataType dataType, Action<PacketWriter> writeMethod, NetworkGamer recipient);
        void ShowNotification(string message);
    }
}
