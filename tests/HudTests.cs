using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimstone.Gameplay;
using Brimstone.GameStates;
using Brimstone.Hud;
using Brimstone.Tests.Support;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Brimstone.Tests
{
    /// <summary>
    /// The HUD's message boxes, the trader, the Magister's conversation and the character update,
    /// driven by the virtual pad through the running game.
    /// </summary>
    [Collection("Game")]
    public class HudTests : IDisposable
    {
        public void Dispose()
        {
            TestGame.EndGame();
        }

        [Fact]
        public void YesNoMessageRunsTheAnswerGivenOnThePad()
        {
            TestGame.Run(() =>
            {
                PlayerEntity player = new PlayerEntity("Asker", 0);
                TestGame.StartSinglePlayer(player);
                IHud hud = Settle(player);
                string answer = null;

                hud.ShowMessage("Well?", () => answer = "yes", () => answer = "no", MessageType.YesNo);
                VirtualPad.Tap(Buttons.A);
                Assert.Equal("yes", answer);
                Assert.False(hud.PanelsAreVisible);

                hud.ShowMessage("Well?", () => answer = "yes", () => answer = "no", MessageType.YesNo);
                VirtualPad.Tap(Buttons.B);
                Assert.Equal("no", answer);
                Assert.False(hud.PanelsAreVisible);
            });
        }

        [Fact]
        public void TraderSellsAnItemOnlyForEnoughGold()
        {
            TestGame.Run(() =>
            {
                PlayerEntity player = new PlayerEntity("Buyer", 0);
                GameLogic logic = TestGame.StartSinglePlayer(player);
                IHud hud = Settle(player);
                TraderEntity trader = logic.EntityManager.EntityDirectAccessArray.OfType<TraderEntity>().First();
                StandBefore(player, trader);

                VirtualPad.Tap(Buttons.A);
                Assert.IsType<GameplayHudTraderPanel>(hud.ActivePanel);
                IItem item = trader.Items[0];
                Assert.True(item.SalesValue > 0);

                player.TakeGold(player.Gold);
                VirtualPad.Tap(Buttons.A);
                VirtualPad.Tap(Buttons.A);
                Assert.True(hud.MessageIsVisible);
                Assert.Contains(item, trader.Items);
                Assert.DoesNotContain(item, player.OwnedItems);
                VirtualPad.Tap(Buttons.A);

                player.GiveGold(item.SalesValue);
                VirtualPad.Tap(Buttons.A);
                VirtualPad.Tap(Buttons.A);
                Assert.DoesNotContain(item, trader.Items);
                Assert.Contains(item, player.OwnedItems);
                Assert.Equal(0, player.Gold);
            });
        }

        [Fact]
        public void MagisterConversationShowsTheChosenOption()
        {
            TestGame.Run(() =>
            {
                PlayerEntity player = new PlayerEntity("Listener", 0);
                GameLogic logic = TestGame.StartSinglePlayer(player);
                IHud hud = Settle(player);
                MagisterEntity magister = logic.EntityManager.EntityDirectAccessArray.OfType<MagisterEntity>().First();
                StandBefore(player, magister);

                // The introduction pops up at once in a monologue.
                VirtualPad.Tap(Buttons.A);
                Assert.IsType<GameplayHudMonologuePanel>(hud.ActivePanel);
                for (int i = 0; i < 5 && !(hud.ActivePanel is GameplayHudConversationPanel); i++)
                {
                    VirtualPad.Tap(Buttons.B);
                }

                VirtualPad.Tap(Buttons.A);
                Assert.IsType<GameplayHudMonologuePanel>(hud.ActivePanel);
            });
        }

        [Fact]
        public void OldCharacterIsUpdatedSavedAndGoesOnToGameType()
        {
            TestGame.Run(() =>
            {
                TestGame.SignIn();
                TestGame.Game.SaveDevice.Save("Brimstone", "BrimstoneSaveSlot0", stream =>
                {
                    // A version 3 save: no appearance byte.
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write((byte)3);
                    writer.Write("Oldtimer");
                    writer.Write(100);
                    writer.Write((byte)1);
                    writer.Write(0u);
                    for (int i = 0; i < 4; i++)
                    {
                        writer.Write((ushort)5);
                    }
                    writer.Write((byte)0);
                    writer.Write(1f);
                    writer.Write(1f);
                    writer.Write(false);
                    writer.Flush();
                });
                MenuState state = new MenuState();
                TestGame.Game.StateManager.SetState(state);
                IHud hud = HudOf(state);

                // Play, then A on slot 0 once the slots are scanned.
                for (int i = 0; i < 50 && !(hud.ActivePanel is MenuHudUpdateCharacterPanel); i++)
                {
                    VirtualPad.Tap(Buttons.A);
                    TestGame.Step(10);
                }
                TestGame.Step(30);
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.A);
                TestGame.Step(30);
                Assert.IsType<MenuHudUpdateMessagePanel>(hud.ActivePanel);
                int version = 0;
                TestGame.Game.SaveDevice.Load("Brimstone", "BrimstoneSaveSlot0", stream => version = stream.ReadByte());
                Assert.Equal(4, version);

                VirtualPad.Tap(Buttons.A);
                TestGame.Step(30);
                Assert.IsType<MenuHudGameTypeSelection>(hud.ActivePanel);
            });
        }

        /// <summary>
        /// The HUD a player or game state keeps to itself.
        /// </summary>
        private static IHud HudOf(object owner)
        {
            return (IHud)Private.Member(owner, "_hud");
        }

        /// <summary>
        /// Skips the intro and declines the controls offer of a first game, so no panel is open.
        /// </summary>
        private static IHud Settle(PlayerEntity player)
        {
            IHud hud = HudOf(player);
            for (int i = 0; i < 10 && hud.PanelsAreVisible; i++)
            {
                VirtualPad.Tap(Buttons.B);
                TestGame.Step(60);
            }
            return hud;
        }

        /// <summary>
        /// Puts the player just above the entity; it faces down at the start, so the entity
        /// becomes its target.
        /// </summary>
        private static void StandBefore(PlayerEntity player, IEntity entity)
        {
            player.Position = entity.Position - new Vector2(0, 30);
            player.TargetPosition = player.Position;
            TestGame.Step(2);
        }
    }
}
