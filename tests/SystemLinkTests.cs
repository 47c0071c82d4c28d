using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Brimstone.Gameplay;
using Brimstone.Tests.Support;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Simian.Core;
using Xunit;

namespace Brimstone.Tests
{
    public class SystemLinkTests
    {
        [Fact]
        public void SystemLinkSessionIsFoundJoinedAndCarriesPackets()
        {
            Environment.SetEnvironmentVariable("BRIMSTONE_SYSTEMLINK_ADDRESS", "127.0.0.1");
            NetworkSessionProperties difficulty = new NetworkSessionProperties();
            difficulty[0] = 1;
            using NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink,
                new[] { new SignedInGamer(PlayerIndex.One, "Hoster") }, 8, 0, difficulty);
            List<NetworkGamer> hostSaw = new List<NetworkGamer>(), joinerSaw = new List<NetworkGamer>();
            host.GamerJoined += (s, e) => hostSaw.Add(e.Gamer);

            // Finding and joining wait for the host's answers, which its game thread gives in Update.
            AvailableNetworkSessionCollection found = WhileHostUpdates(host, () => NetworkSession.EndFind(
                NetworkSession.BeginFind(NetworkSessionType.SystemLink, new[] { new SignedInGamer(PlayerIndex.Two, "Joiner") },
                    difficulty, null, null)));
            Assert.Equal("Hoster", Assert.Single(found).HostGamertag);
            using NetworkSession joiner = WhileHostUpdates(host, () => NetworkSession.Join(found[0]));
            joiner.GamerJoined += (s, e) => joinerSaw.Add(e.Gamer);
            Pump(host, joiner, () => hostSaw.Count == 2 && joinerSaw.Count == 2);

            NetworkGamer joinerAtHost = Assert.Single(host.RemoteGamers), hostAtJoiner = Assert.Single(joiner.RemoteGamers);
            Assert.Equal(("Joiner", false), (joinerAtHost.Gamertag, joinerAtHost.IsHost));
            Assert.Equal(("Hoster", true), (hostAtJoiner.Gamertag, hostAtJoiner.IsHost));
            Assert.NotEqual(host.LocalGamers[0].Id, joiner.LocalGamers[0].Id);

            PacketWriter writer = new PacketWriter();
            PacketReader reader = new PacketReader();
            writer.Write((ushort)65534);
            writer.Write("seed");
            host.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, joinerAtHost);
            writer.Write(12345);
            joiner.LocalGamers[0].SendData(writer, SendDataOptions.None, hostAtJoiner);
            Pump(host, joiner, () => host.LocalGamers[0].IsDataAvailable && joiner.LocalGamers[0].IsDataAvailable);
            joiner.LocalGamers[0].ReceiveData(reader, out NetworkGamer sender);
            Assert.Equal((hostAtJoiner, 65534, "seed"), (sender, (int)reader.ReadUInt16(), reader.ReadString()));
            host.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.Equal((joinerAtHost, 4, 12345), (sender, reader.Length, reader.ReadInt32()));

            bool ended = false;
            joiner.SessionEnded += (s, e) => ended = true;
            host.Dispose();
            Pump(host, joiner, () => ended);

            // The world seed snapshot a host's game sends lets the joiner generate the same areas: the
            // test's game hosts a System Link game as the menus start one, so its world is generated.
            TestGame.SignIn();
            GameLogic logic = TestGame.Run(() =>
            {
                TestGame.Game.ActivePlayerEntity = new PlayerEntity("Hoster", 0);
                NetworkSession session = NetworkSession.Create(NetworkSessionType.SystemLink,
                    new[] { PlayerIndex.One.GetSignedInGamer() }, 8, 0, new NetworkSessionProperties());
                session.AllowJoinInProgress = true;
                TestGame.Game.StateManager.SetState(new GameStates.Gameplay(session));
                return (GameLogic)GameLogic.SingletonReference;
            });
            TestGame.Step(5);
            string hostWorld = TestGame.Run(() => Layout(logic));

            // A second console finds and joins it; the host's game sends it the world snapshot.
            Task<NetworkSession> joining = Task.Run(() => NetworkSession.Join(NetworkSession.EndFind(NetworkSession.BeginFind(
                NetworkSessionType.SystemLink, new[] { new SignedInGamer(PlayerIndex.Two, "Joiner") }, null, null, null))[0]));
            for (int i = 0; i < 600 && !(joining.IsCompleted && joining.Result.LocalGamers[0].IsDataAvailable); i++)
            {
                TestGame.Step();
                if (joining.IsCompleted)
                    joining.Result.Update();
            }
            using NetworkSession joined = joining.Result;
            joined.LocalGamers[0].ReceiveData(reader, out sender);
            Assert.True(sender.IsHost);
            Assert.Equal(0, reader.ReadByte()); // Logic group, GameStateSnapshot

            // The joiner's game reads the areas' seeds from it and generates them, as GenerateGameWorldFromPacket does.
            string joinerWorld = TestGame.Run(() =>
            {
                logic.EntityManager.ReleaseAllNonPlayerEntities();
                for (int i = 0; i < logic.AreaManager.AreaCount; i++)
                {
                    logic.AreaManager.AreaDirectAccessArray[i].ReadSeedFromPacket(reader);
                    logic.AreaManager.AreaDirectAccessArray[i].Generate();
                }
                return Layout(logic);
            });
            Assert.Equal(hostWorld, joinerWorld);
            TestGame.EndGame();
        }

        /// <summary>Each area's seed, rooms and the number of entities generated.</summary>
        static string Layout(GameLogic logic)
        {
            string layout = logic.EntityManager.EntityCount + ";";
            for (int i = 0; i < logic.AreaManager.AreaCount; i++)
            {
                IArea area = logic.AreaManager.AreaDirectAccessArray[i];
                layout += "\n" + area.Name + " " + typeof(Area).GetField("_seed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(area) + ":";
                foreach (IAreaSegment[] column in (IAreaSegment[][])typeof(Area).GetField("_areaSegments",
                    BindingFlags.Instance | BindingFlags.NonPublic).GetValue(area))
                    foreach (IAreaSegment segment in column)
                        foreach (IAreaRoom room in segment.Rooms ?? new List<IAreaRoom>())
                            layout += " " + room.Bounds;
            }
            return layout;
        }

        static T WhileHostUpdates<T>(NetworkSession host, Func<T> work)
        {
            Task<T> task = Task.Run(work);
            while (!task.IsCompleted)
            {
                host.Update();
                Thread.Sleep(10);
            }
            return task.Result;
        }

        static void Pump(NetworkSession host, NetworkSession joiner, Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++)
            {
                host.Update();
                joiner.Update();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }
    }
}
