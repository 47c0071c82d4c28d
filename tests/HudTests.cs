/*
 * Drives the gameplay and menu HUDs through the running game with the virtual pad, and checks
 * panel, message and player state after each tap. Each test starts a single-player game or a menu
 * state inside TestGame.Run. Most then call Settle to close whatever the game opened first, tap
 * buttons, and assert on the HUD that HudOf reads from the owner's private _hud field. The helpers
 * reach private fields through Private.Member, so renaming _hud, _details or _heading breaks them.
 * Dispose ends the game after every test, and the shared "Game" collection keeps these tests from
 * running alongside MenuTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimstone.Gameplay;
using Brimstone.GameStates;
using Brimstone.Hud;
using Brimstone.Tests.Support;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Simian.Core;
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
        /// <summary>
        /// xUnit disposes the test class instance after each test, so every test starts with no
        /// game left running by the one before.
        /// </summary>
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

                // A answers yes and B answers no; after either answer the message closes and no
                // panel stays open.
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
                // Takes the first trader in the area's entity array, so the area must hold at
                // least one.
                TraderEntity trader = logic.EntityManager.EntityDirectAccessArray.OfType<TraderEntity>().First();
                StandBefore(player, trader);

                // With the trader as the player's target, A opens the trader panel.
                VirtualPad.Tap(Buttons.A);
                Assert.IsType<GameplayHudTraderPanel>(hud.ActivePanel);
                IItem item = trader.Items[0];
                Assert.True(item.SalesValue > 0);

                // With an empty purse the two taps below try to buy the first item; the game shows
                // a message and the item stays with the trader.
                player.TakeGold(player.Gold);
                VirtualPad.Tap(Buttons.A);
                VirtualPad.Tap(Buttons.A);
                Assert.True(hud.MessageIsVisible);
                Assert.Contains(item, trader.Items);
                Assert.DoesNotContain(item, player.OwnedItems);
                // Dismisses the message about the failed purchase.
                VirtualPad.Tap(Buttons.A);

                // Gold equal to the price is just enough: with a price of 25 the purse goes 0,
                // then 25, then 0 once the item changes hands.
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
                // Takes the first Magister in the area's entity array and stands the player before
                // it.
                MagisterEntity magister = logic.EntityManager.EntityDirectAccessArray.OfType<MagisterEntity>().First();
                StandBefore(player, magister);

                // The introduction pops up at once in a monologue.
                VirtualPad.Tap(Buttons.A);
                Assert.IsType<GameplayHudMonologuePanel>(hud.ActivePanel);
                // Pages through the introduction with B, at most five times, until the
                // conversation's options show; the bound stops the loop if they never appear.
                for (int i = 0; i < 5 && !(hud.ActivePanel is GameplayHudConversationPanel); i++)
                {
                    VirtualPad.Tap(Buttons.B);
                }

                // A picks the highlighted option, whose text comes back in a monologue panel.
                VirtualPad.Tap(Buttons.A);
                Assert.IsType<GameplayHudMonologuePanel>(hud.ActivePanel);
            });
        }

        [Fact]
        public void FirstGameOffersTheControls_AndHelpDetailsFollowThePadBackToThePauseMenu()
        {
            TestGame.Run(() =>
            {
                PlayerEntity player = new PlayerEntity("Newcomer", 0);
                TestGame.StartSinglePlayer(player);
                // HudOf is used instead of Settle because the first-game offer must stay open for
                // this test.
                IHud hud = HudOf(player);
                // Skips the intro with B, up to 100 taps, until the message offering the controls
                // appears.
                for (int i = 0; i < 100 && !hud.MessageIsVisible; i++)
                {
                    VirtualPad.Tap(Buttons.B);
                }
                Assert.Contains("first time playing", TestGame.MessageText(hud));

                // Accepting opens help at the Controls topic; DPadDown moves to the next topic,
                // and RightTrigger moves within the details to a statistic entry.
                VirtualPad.Tap(Buttons.A);
                GameplayHudHelpPanel help = Assert.IsType<GameplayHudHelpPanel>(hud.ActivePanel);
                Assert.Equal("Controls", Heading(help));
                VirtualPad.Tap(Buttons.DPadDown);
                Assert.Equal("Attributes", Heading(help));
                VirtualPad.Tap(Buttons.RightTrigger);
                Assert.Equal("Statistic: Magical Resist", Heading(help));

                // Leaving help lands on the pause menu's start panel, even though help was opened
                // from the first-game offer.
                VirtualPad.Tap(Buttons.B);
                Assert.IsType<GameplayHudStartPanel>(hud.ActivePanel);
            });
        }

        [Fact]
        public void OptionsStepTheMusicVolumeByATenthAndWrapToZero_AndTheNextSaveKeepsIt()
        {
            TestGame.Run(() =>
            {
                PlayerEntity player = new PlayerEntity("Tuner", 0);
                TestGame.StartSinglePlayer(player);
                IHud hud = Settle(player);
                Audio2D audio = TestGame.Game.Audio;
                // Starting at 0.9, each A on the music entry adds a tenth: 0.9 goes to 1.0, then
                // wraps to 0.0, then 0.1. The asserts compare to three decimal places to allow for
                // float rounding.
                audio.MusicVolume = 0.9f;
                // Start opens the pause menu; two downs and A open the options panel.
                VirtualPad.Tap(Buttons.Start);
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.A);
                Assert.IsType<GameplayHudOptionsPanel>(hud.ActivePanel);

                VirtualPad.Tap(Buttons.A);
                Assert.Equal(1.0, audio.MusicVolume, 3);
                VirtualPad.Tap(Buttons.A);
                Assert.Equal(0.0, audio.MusicVolume, 3);
                VirtualPad.Tap(Buttons.A);
                Assert.Equal(0.1, audio.MusicVolume, 3);

                // Saving, then setting the volume to 1 and loading the slot into a throwaway
                // entity, shows that the save stored 0.1 and that loading puts it back on the
                // audio.
                TestGame.Game.SaveCharacterData(false);
                audio.MusicVolume = 1f;
                TestGame.Game.SaveDevice.Load("Brimstone", "BrimstoneSaveSlot" + TestGame.Game.ActiveSaveSlot,
                    new PlayerEntity("placeholder", 0).ReadFromStream);
                Assert.Equal(0.1, audio.MusicVolume, 3);
            });
        }

        [Fact]
        public void CharacterPanelAddsAPointToTheHighlightedAttribute_UntilNoneAreLeft()
        {
            TestGame.Run(() =>
            {
                PlayerEntity player = new PlayerEntity("Grower", 0);
                TestGame.StartSinglePlayer(player);
                Settle(player);
                // Gaining exactly the target EXP gives one level and 5 unallocated points.
                player.GainEXP(player.TargetEXP);
                Assert.Equal(5, player.UnallocatedAbilityPoints);
                // RightShoulder opens the character panel and DPadDown highlights Toughness, whose
                // base starts at 5, so one A makes it 6.
                VirtualPad.Tap(Buttons.RightShoulder);
                VirtualPad.Tap(Buttons.DPadDown);

                VirtualPad.Tap(Buttons.A);
                Assert.Equal(6, player.GetStatisticBase(Statistic.Toughness));
                Assert.Equal(4, player.UnallocatedAbilityPoints);
                // Five more taps with four points left: four raise Toughness to 10, and the fifth
                // finds no point left and changes nothing. Strength stays at 5.
                for (int i = 0; i < 5; i++)
                {
                    VirtualPad.Tap(Buttons.A);
                }
                Assert.Equal(10, player.GetStatisticBase(Statistic.Toughness));
                Assert.Equal(0, player.UnallocatedAbilityPoints);
                Assert.Equal(5, player.GetStatisticBase(Statistic.Strength));
            });
        }

        [Fact]
        public void PauseMenuYInTheTrialAsksForPurchasePrivileges_AndAnUnpluggedPadIsReported()
        {
            TestGame.Run(() =>
            {
                PlayerEntity player = new PlayerEntity("Trialist", 0);
                TestGame.StartSinglePlayer(player);
                IHud hud = Settle(player);
                // The Y path below needs trial mode, so the test asserts it first.
                Assert.True(Guide.IsTrialMode);
                VirtualPad.Tap(Buttons.Start);
                VirtualPad.Tap(Buttons.Y);
                Assert.Contains("privileges required to purchase", TestGame.MessageText(hud));
                // A dismisses the purchase message and B closes the pause menu.
                VirtualPad.Tap(Buttons.A);
                VirtualPad.Tap(Buttons.B);
                Assert.False(hud.PanelsAreVisible);

                // Unplugging the pad brings up a disconnect message; once the pad is connected
                // again, A dismisses it.
                VirtualPad.Unplug();
                Assert.Contains("controller has been disconnected", TestGame.MessageText(hud));
                VirtualPad.Connect();
                VirtualPad.Tap(Buttons.A);
                Assert.False(hud.PanelsAreVisible);
            });
        }

        [Fact]
        public void OldCharacterIsUpdatedSavedAndGoesOnToGameType()
        {
            TestGame.Run(() =>
            {
                // Signing in gives the save device a player, so the hand-written file lands where
                // the menu scans.
                TestGame.SignIn();
                TestGame.Game.SaveDevice.Save("Brimstone", "BrimstoneSaveSlot0", stream =>
                {
                    // A version 3 save: no appearance byte.
                    BinaryWriter writer = new BinaryWriter(stream);
                    // Version byte 3 comes first and the loader reads the fields in the order
                    // written here; the update later rewrites this byte to 4.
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
                // Once the update panel shows, 30 frames let its fade finish; DPadDown and A then
                // choose its second entry, which updates and saves the character.
                TestGame.Step(30);
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.A);
                TestGame.Step(30);
                Assert.IsType<MenuHudUpdateMessagePanel>(hud.ActivePanel);
                int version = 0;
                // Only the first byte is read: the rewritten file's version.
                TestGame.Game.SaveDevice.Load("Brimstone", "BrimstoneSaveSlot0", stream => version = stream.ReadByte());
                Assert.Equal(4, version);

                // Dismissing the update message moves on to choosing a game type.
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
            // Up to ten B taps, each followed by 60 frames so the next panel can appear; the HUD
            // is returned even if a panel is still open after that.
            for (int i = 0; i < 10 && hud.PanelsAreVisible; i++)
            {
                VirtualPad.Tap(Buttons.B);
                TestGame.Step(60);
            }
            return hud;
        }

        /// <summary>
        /// The topic shown in the help panel's details.
        /// </summary>
        private static string Heading(GameplayHudHelpPanel help)
        {
            // Reads two private levels: the panel's _details object, then that object's _heading
            // string.
            return (string)Private.Member(Private.Member(help, "_details"), "_heading");
        }

        /// <summary>
        /// Puts the player just above the entity; it faces down at the start, so the entity
        /// becomes its target.
        /// </summary>
        private static void StandBefore(PlayerEntity player, IEntity entity)
        {
            // Subtracting 30 from Y puts the player 30 units above the entity, and TargetPosition
            // is set to the same point. Two frames let the game pick up the new position before A
            // is tapped.
            player.Position = entity.Position - new Vector2(0, 30);
            player.TargetPosition = player.Position;
            TestGame.Step(2);
        }
    }
}
