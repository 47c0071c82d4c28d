using System;
using System.Collections.Generic;
using System.Reflection;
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
        public void SystemLinkHost_SendsAJoinerItsWorld_AndAnnouncesItsComingAndGoing()
        {
            Environment.SetEnvironmentVariable("BRIMSTONE_SYSTEMLINK_ADDRESS", "127.0.0.1");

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
            PacketReader reader = new PacketReader();
            joined.LocalGamers[0].ReceiveData(reader, out NetworkGamer host);
            Assert.True(host.IsHost);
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

            // The joiner's game sends its player's initial data as the player enters the world, headed as
            // GameLogic's SendPacket heads it; the host announces the player, and its leaving.
            PacketWriter writer = new PacketWriter();
            int header = 0;
            SimianUtils.ArithmeticEncode(ref header, 3, (byte)NetworkDataGroup.Player);
            SimianUtils.ArithmeticEncode(ref header, 11, (byte)NetworkDataType.EntityInitialData);
            writer.Write((byte)header);
            TestGame.Run(() => new PlayerEntity("Wanderer", 1) { AreaID = 0 }.WritePacket(NetworkDataType.EntityInitialData, writer));
            joined.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, host);
            StepUntilNotified("Wanderer has joined our world.");
            joined.Dispose();
            StepUntilNotified("Wanderer has left our world.");
            TestGame.EndGame();
        }

        /// <summary>Runs frames until the game's GameLogic shows the notification (or fails).</summary>
        static void StepUntilNotified(string text)
        {
            for (int i = 0; i < 300 && !TestGame.Notified(text); i++)
                TestGame.Step();
            Assert.True(TestGame.Notified(text), "Not shown: " + text);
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
    }
}
