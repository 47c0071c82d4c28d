// Stand-in for the gamers of Microsoft.Xna.Framework.Net (NetworkGamer, LocalNetworkGamer, their
// collections and event arguments). Packets travel through the owning NetworkSession.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LiteNetLib;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    [Flags]
    public enum SendDataOptions { None = 0, Reliable = 1 }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : NetworkGamer
    {
        internal GamerCollection(List<T> gamers) : base(gamers) { }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, byte id, string gamertag, bool isHost, NetPeer peer)
        {
            Session = session;
            Id = id;
            Gamertag = gamertag;
            IsHost = isHost;
            Peer = peer;
        }

        internal NetworkSession Session { get; }

        /// <summary>The connection this gamer's packets go through (null for local gamers).</summary>
        internal NetPeer Peer { get; }

        public object Tag { get; set; }

        /// <summary>Unique in the session; the gamers of the host's machine count up from 0.</summary>
        public byte Id { get; }

        public bool IsHost { get; }

        public bool IsLocal => this is LocalNetworkGamer;

        public bool HasLeftSession { get; internal set; }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<KeyValuePair<NetworkGamer, byte[]>> _received = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, SignedInGamer signedInGamer, bool isHost)
            : base(session, id, signedInGamer.Gamertag, isHost, null)
        {
            SignedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer { get; }

        public bool IsDataAvailable => _received.Count > 0;

        /// <summary>Replaces the reader's contents with the oldest packet received and gives its sender.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = _received.Dequeue();
            data.SetData(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        /// <summary>Sends the writer's contents to one gamer, or to every other gamer when recipient is null,
        /// and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] packet = data.TakeData();
            foreach (NetworkGamer gamer in Session.AllGamers)
                if (gamer == recipient || (recipient == null && gamer != this))
                    Session.Send(this, gamer, packet, options);
        }

        internal void Receive(NetworkGamer sender, byte[] data) =>
            _received.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, data));
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }

        public NetworkGamer Gamer { get; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }

        public NetworkGamer Gamer { get; }
    }

    public class GameStartedEventArgs : EventArgs { }

    public class GameEndedEventArgs : EventArgs { }

    public class HostChangedEventArgs : EventArgs { }

    public class NetworkSessionEndedEventArgs : EventArgs { }
}
