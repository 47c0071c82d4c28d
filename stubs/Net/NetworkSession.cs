// Stand-in for NetworkSession of Microsoft.Xna.Framework.Net. Local sessions work in-process. System Link
// sessions run between game processes over UDP (LiteNetLib): the host listens on one well-known port, answers
// searches sent to BRIMSTONE_SYSTEMLINK_ADDRESS (default: the local network's broadcast address) and relays
// packets between the clients, which connect to it from ephemeral ports. Xbox LIVE (PlayerMatch) is never
// reached. Every event is raised on the game thread inside Update; BeginFind completes synchronously.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LiteNetLib;
using LiteNetLib.Utils;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Each process keeps its own view of the session: three gamer lists and a queue of event
    /// callbacks. Add, Remove and SetState only enqueue, so the handlers run when the game calls
    /// Update. The host gives every gamer the lowest free byte Id and tells each joining process
    /// the state and all gamers, marking that process's own ones. The client turns those into
    /// LocalNetworkGamers in the order of its signed-in profiles. Packets carry sender and
    /// recipient Ids, so the host can forward those meant for another client. Unlike XNA, this stub
    /// has no Ranked session type and no Creating or Ended state.
    /// </summary>
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch }

    public enum NetworkSessionState { Lobby, Playing }

    public class NetworkSessionProperties
    {
        readonly int?[] _values = new int?[8];

        public int? this[int index]
        {
            get => _values[index];
            set => _values[index] = value;
        }
    }

    /// <summary>
    /// Unlike XNA's class, this one has no OpenPublicGamerSlots, OpenPrivateGamerSlots,
    /// QualityOfService or SessionProperties.
    /// </summary>
    public class AvailableNetworkSession
    {
        internal AvailableNetworkSession(IPEndPoint host, string hostGamertag, int currentGamerCount,
            IEnumerable<SignedInGamer> localGamers)
        {
            Host = host;
            HostGamertag = hostGamertag;
            CurrentGamerCount = currentGamerCount;
            LocalGamers = localGamers;
        }

        internal IPEndPoint Host { get; }

        /// <summary>The gamers that searched, who join it.</summary>
        internal IEnumerable<SignedInGamer> LocalGamers { get; }

        public string HostGamertag { get; }

        public int CurrentGamerCount { get; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions) { }
    }

    public sealed class NetworkSession : IDisposable
    {
        /// <summary>The host's port, which searches and connections are sent to.</summary>
        const int SystemLinkPort = 3074;
        /// <summary>Where searches are sent: an IPv4 address; unset means the local network's broadcast.</summary>
        const string AddressVariable = "BRIMSTONE_SYSTEMLINK_ADDRESS";
        const string Key = "Brimstone System Link";
        const int FindMilliseconds = 500, JoinMilliseconds = 5000;
        // Messages between connected processes, each led by one of these bytes.
        const byte GamerJoinedMessage = 0, GamerLeftMessage = 1, StateMessage = 2, DataMessage = 3;

        readonly List<NetworkGamer> _allGamers = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> _localGamers = new List<LocalNetworkGamer>();
        readonly List<NetworkGamer> _remoteGamers = new List<NetworkGamer>();
        readonly List<SignedInGamer> _signedInGamers;
        readonly Queue<Action> _events = new Queue<Action>();
        readonly int _maxGamers;
        readonly NetworkSessionProperties _properties;
        readonly NetManager _net;
        bool _ended;

        NetworkSession(NetworkSessionType type, bool isHost, IEnumerable<SignedInGamer> localGamers, int maxGamers,
            NetworkSessionProperties properties)
        {
            SessionType = type;
            IsHost = isHost;
            _signedInGamers = localGamers.ToList();
            _maxGamers = maxGamers;
            _properties = properties ?? new NetworkSessionProperties();
            AllGamers = new GamerCollection<NetworkGamer>(_allGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(_localGamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(_remoteGamers);
            if (type == NetworkSessionType.SystemLink)
            {
                EventBasedNetListener listener = new EventBasedNetListener();
                listener.ConnectionRequestEvent += OnConnectionRequest;
                listener.NetworkReceiveUnconnectedEvent += OnSearch;
                listener.NetworkReceiveEvent += OnReceive;
                listener.PeerDisconnectedEvent += OnDisconnected;
                _net = new NetManager(listener) { AutoRecycle = true, IPv6Enabled = false,
                    UnconnectedMessagesEnabled = isHost, BroadcastReceiveEnabled = isHost };
            }
        }

        public NetworkSessionType SessionType { get; }

        public NetworkSessionState SessionState { get; private set; }

        public bool IsHost { get; }

        public GamerCollection<NetworkGamer> AllGamers { get; }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; }

        public GamerCollection<NetworkGamer> RemoteGamers { get; }

        public bool AllowJoinInProgress { get; set; }

        /// <summary>Kept but unused: the host never changes, and its leaving ends the session.</summary>
        public bool AllowHostMigration { get; set; }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>Never raised: the host never changes.</summary>
        public event EventHandler<HostChangedEventArgs> HostChanged { add { } remove { } }

        /// <summary>Creates and hosts a session; its local gamers are in it at once, and GamerJoined is raised
        /// for them by the next Update.</summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            // Unlike XNA, this stub ignores privateGamerSlots and does not range-check maxGamers.
            // XNA reserves private slots for invited gamers and throws when maxGamers is outside 2
            // to 31.
            if (sessionType == NetworkSessionType.PlayerMatch)
                throw new NotSupportedException("Xbox LIVE is not available.");
            NetworkSession session = new NetworkSession(sessionType, true, localGamers, maxGamers, sessionProperties);
            foreach (SignedInGamer gamer in session._signedInGamers)
                session.Add(new LocalNetworkGamer(session, session.FreeId(), gamer, session._allGamers.Count == 0));
            if (session._net != null && !session._net.Start(SystemLinkPort))
                throw new InvalidOperationException("Port " + SystemLinkPort + " is in use: another session is hosted here.");
            return session;
        }

        /// <summary>Searches for System Link sessions whose properties match the search's set values, and calls
        /// back before returning.</summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            if (sessionType != NetworkSessionType.SystemLink)
                throw new NotSupportedException("Only System Link sessions can be found.");
            Task<AvailableNetworkSessionCollection> find = new Task<AvailableNetworkSessionCollection>(
                state => Find(localGamers.ToList(), searchProperties), asyncState);
            find.RunSynchronously();
            callback?.Invoke(find);
            return find;
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result) =>
            ((Task<AvailableNetworkSessionCollection>)result).GetAwaiter().GetResult();

        static AvailableNetworkSessionCollection Find(List<SignedInGamer> localGamers, NetworkSessionProperties search)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            EventBasedNetListener listener = new EventBasedNetListener();
            listener.NetworkReceiveUnconnectedEvent += (host, reader, type) =>
            {
                AvailableNetworkSession session = new AvailableNetworkSession(host, reader.GetString(), reader.GetInt(), localGamers);
                bool matches = true;
                for (int i = 0; i < 8; i++)
                {
                    int? value = reader.GetBool() ? reader.GetInt() : (int?)null;
                    matches &= search?[i] == null || search[i] == value;
                }
                if (matches)
                    found.Add(session);
            };
            // The address is read first, so one that can't be read leaves no search running.
            string address = Environment.GetEnvironmentVariable(AddressVariable);
            IPEndPoint hosts = new IPEndPoint(IPAddress.Parse(string.IsNullOrEmpty(address) ? "255.255.255.255" : address),
                SystemLinkPort);
            NetManager net = new NetManager(listener) { AutoRecycle = true, IPv6Enabled = false, UnconnectedMessagesEnabled = true };
            net.Start();
            NetDataWriter request = new NetDataWriter();
            request.Put(Key);
            net.SendUnconnectedMessage(request, hosts);
            for (Stopwatch time = Stopwatch.StartNew(); time.ElapsedMilliseconds < FindMilliseconds; Thread.Sleep(10))
                net.PollEvents();
            net.Stop();
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Joins a found session with the gamers that searched for it; throws when it can't.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            NetworkSession session = new NetworkSession(NetworkSessionType.SystemLink, false, availableSession.LocalGamers, 0, null);
            NetDataWriter request = new NetDataWriter();
            request.Put(Key);
            request.PutArray(session._signedInGamers.Select(gamer => gamer.Gamertag).ToArray());
            session._net.Start();
            session._net.Connect(availableSession.Host, request);
            // The host sends the session's state and gamers, this process's own gamers last.
            for (Stopwatch time = Stopwatch.StartNew(); session._localGamers.Count < session._signedInGamers.Count; Thread.Sleep(10))
            {
                if (session._ended || time.ElapsedMilliseconds > JoinMilliseconds)
                {
                    session.Dispose();
                    throw new InvalidOperationException("Unable to join the session.");
                }
                session._net.PollEvents();
            }
            return session;
        }

        /// <summary>Takes in what arrived from the network and raises the session's events.</summary>
        public void Update()
        {
            _net?.PollEvents();
            while (_events.Count > 0)
                _events.Dequeue()();
        }

        /// <summary>
        /// Neither StartGame nor EndGame checks the current state, unlike XNA, which throws an
        /// InvalidOperationException when the session is not in the state the call expects.
        /// </summary>
        public void StartGame() => SetState(NetworkSessionState.Playing);

        public void EndGame() => SetState(NetworkSessionState.Lobby);

        /// <summary>
        /// Unlike XNA, where disposing a session leaves it, this only stops the UDP connection: no
        /// gamer is removed here and no event is raised.
        /// </summary>
        public void Dispose() => _net?.Stop();

        void SetState(NetworkSessionState state)
        {
            SessionState = state;
            if (state == NetworkSessionState.Playing)
                _events.Enqueue(() => GameStarted?.Invoke(this, new GameStartedEventArgs()));
            else
                _events.Enqueue(() => GameEnded?.Invoke(this, new GameEndedEventArgs()));
            if (IsHost && _net != null)
                _net.SendToAll(Message(StateMessage, (byte)state), DeliveryMethod.ReliableOrdered);
        }

        byte FreeId()
        {
            byte id = 0;
            while (_allGamers.Exists(gamer => gamer.Id == id))
                id++;
            return id;
        }

        void Add(NetworkGamer gamer)
        {
            _allGamers.Add(gamer);
            if (gamer is LocalNetworkGamer local)
                _localGamers.Add(local);
            else
                _remoteGamers.Add(gamer);
            _events.Enqueue(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
        }

        void Remove(NetworkGamer gamer)
        {
            gamer.HasLeftSession = true;
            _allGamers.Remove(gamer);
            _remoteGamers.Remove(gamer);
            _events.Enqueue(() => GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer)));
        }

        static NetDataWriter Message(byte kind, params byte[] values)
        {
            NetDataWriter message = new NetDataWriter();
            message.Put(kind);
            message.Put(values);
            return message;
        }

        static NetDataWriter JoinedMessage(NetworkGamer gamer, bool isYours)
        {
            NetDataWriter message = Message(GamerJoinedMessage, gamer.Id, (byte)(gamer.IsHost ? 1 : 0), (byte)(isYours ? 1 : 0));
            message.Put(gamer.Gamertag);
            return message;
        }

        /// <summary>Delivers a packet from a local gamer: to a gamer of this process at once, to another
        /// process through the connection to it (a client's only connection is to the host, which relays).</summary>
        internal void Send(LocalNetworkGamer sender, NetworkGamer recipient, byte[] data, SendDataOptions options)
        {
            // Only the Reliable flag is read, and it maps to ordered delivery; any other option is
            // sent unreliably.
            if (recipient is LocalNetworkGamer local)
                local.Receive(sender, data);
            else
                SendData(recipient.Peer, sender.Id, recipient.Id, data,
                    (options & SendDataOptions.Reliable) != 0 ? DeliveryMethod.ReliableOrdered : DeliveryMethod.Unreliable);
        }

        static void SendData(NetPeer peer, byte sender, byte recipient, byte[] data, DeliveryMethod method)
        {
            NetDataWriter message = Message(DataMessage, sender, recipient);
            message.Put(data);
            peer.Send(message, method);
        }

        // Host: a search sent to the System Link address. The answer gives the host's gamertag, the gamer count
        // and the session's properties.
        void OnSearch(IPEndPoint searcher, NetPacketReader reader, UnconnectedMessageType type)
        {
            if (reader.GetString() != Key)
                return;
            NetDataWriter answer = new NetDataWriter();
            answer.Put(_allGamers[0].Gamertag);
            answer.Put(_allGamers.Count);
            for (int i = 0; i < 8; i++)
            {
                answer.Put(_properties[i].HasValue);
                answer.Put(_properties[i] ?? 0);
            }
            _net.SendUnconnectedMessage(answer, searcher);
        }

        // Host: a process joins with its gamers' tags. It is told the state and every gamer; the others are
        // told of its gamers.
        void OnConnectionRequest(ConnectionRequest request)
        {
            string[] gamertags = request.Data.GetString() == Key ? request.Data.GetStringArray() : null;
            if (gamertags == null || _allGamers.Count + gamertags.Length > _maxGamers ||
                (SessionState == NetworkSessionState.Playing && !AllowJoinInProgress))
            {
                request.Reject();
                return;
            }
            NetPeer peer = request.Accept();
            peer.Send(Message(StateMessage, (byte)SessionState), DeliveryMethod.ReliableOrdered);
            foreach (NetworkGamer gamer in _allGamers)
                peer.Send(JoinedMessage(gamer, false), DeliveryMethod.ReliableOrdered);
            foreach (string gamertag in gamertags)
            {
                NetworkGamer gamer = new NetworkGamer(this, FreeId(), gamertag, false, peer);
                Add(gamer);
                peer.Send(JoinedMessage(gamer, true), DeliveryMethod.ReliableOrdered);
                _net.SendToAll(JoinedMessage(gamer, false), 0, DeliveryMethod.ReliableOrdered, peer);
            }
        }

        void OnReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            switch (reader.GetByte())
            {
                case GamerJoinedMessage:
                    byte id = reader.GetByte();
                    bool isHost = reader.GetBool(), isYours = reader.GetBool();
                    string gamertag = reader.GetString();
                    Add(isYours ? new LocalNetworkGamer(this, id, _signedInGamers[_localGamers.Count], false) :
                        new NetworkGamer(this, id, gamertag, isHost, peer));
                    break;
                case GamerLeftMessage:
                    byte leftId = reader.GetByte();
                    Remove(_allGamers.Find(gamer => gamer.Id == leftId));
                    break;
                case StateMessage:
                    SetState((NetworkSessionState)reader.GetByte());
                    break;
                case DataMessage:
                    byte senderId = reader.GetByte(), recipientId = reader.GetByte();
                    NetworkGamer sender = _allGamers.Find(gamer => gamer.Id == senderId);
                    NetworkGamer recipient = _allGamers.Find(gamer => gamer.Id == recipientId);
                    if (recipient is LocalNetworkGamer local && sender != null)
                        local.Receive(sender, reader.GetRemainingBytes());
                    else if (recipient != null && IsHost)
                        SendData(recipient.Peer, senderId, recipientId, reader.GetRemainingBytes(), method);
                    break;
            }
        }

        // Host: a client's gamers leave. Client: the host left, which ends the session.
        void OnDisconnected(NetPeer peer, DisconnectInfo info)
        {
            if (IsHost)
                foreach (NetworkGamer gamer in _remoteGamers.Where(gamer => gamer.Peer == peer).ToList())
                {
                    Remove(gamer);
                    _net.SendToAll(Message(GamerLeftMessage, gamer.Id), DeliveryMethod.ReliableOrdered);
                }
            else if (!_ended)
            {
                _ended = true;
                foreach (NetworkGamer gamer in _remoteGamers)
                    gamer.HasLeftSession = true;
                _events.Enqueue(() => SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs()));
            }
        }
    }
}
