/*
 * Walks the game from boot through the menus to the start of a game, tapping the virtual pad and
 * stepping frames, and checks the current state, the HUD's active panel and the contents of the
 * save slots. Most tests open the title with OpenTitle, fill the save slots with Slots, and wait
 * with Await, AwaitSlots or WaitFor. Each of these steps frames until a condition holds or 300
 * frames pass, then asserts it. Private fields such as _hud, _currentState and _nextPanel are read
 * through Private.Member. Tests that reach the game start call LeaveAtGameStart, which swaps to
 * the Start state before the game begins. SDL2 is called directly to attach a second joystick that
 * the virtual pad does not cover.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Brimstone.Gameplay;
using Brimstone.GameStates;
using Brimstone.Hud;
using Brimstone.Tests.Support;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Brimstone.Tests
{
    /// <summary>
    /// The menus from "Press Start" to the start of a game, driven by the virtual pad through the
    /// running game's states and panels.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        /// <summary>
        /// The SDL2 shared library; a virtual joystick attached through it shows up as a game pad,
        /// which the assert on pad two's connection checks.
        /// </summary>
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int index);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [Fact]
        public void Boot_SaveWarningPassesOnItsOwn_ThenAPressSkipsEachLogo_UpToStart()
        {
            TestGame.Run(() =>
            {
                VirtualPad.Connect();
                TestGame.Game.StateManager.SetState(new SaveWarning());
                // No input is given here, so the warning must end on its own within WaitFor's 300
                // frames.
                WaitFor(() => State() is LogoSplash);

                // Each logo shows for about 1.75 s on its own; A moves on at once.
                foreach (string logo in new[] { "punchbaglogo", "associationLogo", "junLogo" })
                {
                    object splash = State();
                    // Each splash's private _texture names its logo, and the array's order is the
                    // order the splashes must come in.
                    Assert.Equal(logo, ((Texture2D)Private.Member(splash, "_texture")).Name);
                    VirtualPad.Tap(Buttons.A);
                    // A different state object after one tap shows the press skipped the logo
                    // rather than letting it time out.
                    Assert.NotSame(splash, State());
                }
                Assert.IsType<Start>(State());
            });
        }

        [Fact]
        public void Start_AsksAnUnsignedPadToSignIn_ThenOpensTheTitleOnceStorageIsChosen()
        {
            TestGame.Run(() =>
            {
                // A second pad, shaped as pad one (so mapped alike), that nothing has signed in.
                VirtualPad.Connect();
                // Attaches a virtual joystick with 6 axes, 15 buttons and no hats; two frames let
                // the game see it as pad two.
                int index = SDL_JoystickAttachVirtual(1, 6, 15, 0);
                IntPtr pad = SDL_JoystickOpen(index);
                TestGame.Step(2);
                Assert.True(GamePad.GetState(PlayerIndex.Two).IsConnected);
                Assert.Null(Gamer.SignedInGamers[PlayerIndex.Two]);
                // Holds SDL button 0, used as A here, for one frame and then releases it for one
                // frame.
                Action pressA = () =>
                {
                    SDL_JoystickSetVirtualButton(pad, 0, 1);
                    TestGame.Step();
                    SDL_JoystickSetVirtualButton(pad, 0, 0);
                    TestGame.Step();
                };
                TestGame.Game.StateManager.SetState(new Start(false));
                TestGame.Step();

                // The first A from the unsigned pad brings up sign-in, and the game stays on Start
                // until sign-in completes.
                pressA();
                WaitFor(() => Gamer.SignedInGamers[PlayerIndex.Two] != null);
                Assert.IsType<Start>(State());

                // The second A, now signed in, leads to storage and the menu, which from then on
                // belong to pad two.
                pressA();
                WaitFor(() => State() is MenuState);
                Assert.Equal(PlayerIndex.Two, TestGame.Game.ActivePlayer);
                Assert.Equal(PlayerIndex.Two, TestGame.Game.SaveDevice.Player);
                Assert.True(TestGame.Game.SaveDevice.IsReady);

                // Other tests play on pad one, with storage of its own.
                SDL_JoystickDetachVirtual(index);
                TestGame.Game.SetSaveDevice(null);
                TestGame.Step(2);
            });
        }

        [Fact]
        public void TitleMenu_OpensPlayAndCredits_AndBGoesBackToStart()
        {
            TestGame.Run(() =>
            {
                IHud hud = OpenTitle();
                // A on the first title entry opens the character selection; B returns to the
                // title.
                VirtualPad.Tap(Buttons.A);
                AwaitSlots(hud);
                VirtualPad.Tap(Buttons.B);
                Await<MenuHudTitleMenu>(hud);

                // One down from the top reaches credits.
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.A);
                Await<MenuHudCredits>(hud);
                VirtualPad.Tap(Buttons.B);
                Await<MenuHudTitleMenu>(hud);

                // B on the title leaves the menu state for Start.
                VirtualPad.Tap(Buttons.B);
                WaitFor(() => State() is Start);
            });
        }

        [Fact]
        public void TitleMenu_YAsksForPurchasePrivileges_AndQuitAnsweredNoStays()
        {
            TestGame.Run(() =>
            {
                // Simulated trial mode is what Y on the title needs in order to offer the
                // purchase.
                Guide.SimulateTrialMode = true;
                IHud hud = OpenTitle();
                VirtualPad.Tap(Buttons.Y);
                Assert.Contains("privileges", TestGame.MessageText(hud));
                VirtualPad.Tap(Buttons.A);
                Assert.False(hud.MessageIsVisible);

                // Yes would exit the test process too, so only No is given.
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.A);
                // Two downs from the top reach quit; B answers No.
                Assert.Contains("quit", TestGame.MessageText(hud));
                VirtualPad.Tap(Buttons.B);
                Assert.False(hud.MessageIsVisible);
                Assert.IsType<MenuHudTitleMenu>(hud.ActivePanel);
                // Five more frames check that the state stays MenuState after the message closes.
                TestGame.Step(5);
                Assert.IsType<MenuState>(State());
            });
        }

        [Fact]
        public void NewCharacter_RefusesBadNames_AndSavesTheChosenNameAndLook()
        {
            TestGame.Run(() =>
            {
                IHud hud = OpenTitle();
                // With every slot empty, A on slot 0 opens the new-character panel.
                Slots();
                VirtualPad.Tap(Buttons.A);
                AwaitSlots(hud);
                VirtualPad.Tap(Buttons.A);
                Await<MenuHudNewCharacterPanel>(hud);

                VirtualPad.Tap(Buttons.A);
                VirtualPad.Tap(Buttons.DPadDown);
                // A name with a space and punctuation, and a name of 13 letters, are each refused
                // with a message that A dismisses.
                foreach (string bad in new[] { "Bad Name!", "Thirteenchars" })
                {
                    Enter(bad);
                    Assert.Contains("not valid", TestGame.MessageText(hud));
                    VirtualPad.Tap(Buttons.A);
                }
                // Hero passes, so no message shows; down and A then confirm the character.
                Enter("Hero");
                Assert.False(hud.MessageIsVisible);
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.A);

                // The selection rescans, and slot 0 now holds Hero.
                MenuHudCharacterSelection selection = AwaitSlots(hud);
                Assert.Equal("Hero", SlotName(selection, 0));
                // The file starts with a version byte, the name and an Int32; the two bytes after
                // them must both be 1.
                TestGame.Game.SaveDevice.Load("Brimstone", "BrimstoneSaveSlot0", stream =>
                {
                    BinaryReader reader = new BinaryReader(stream);
                    reader.ReadByte();
                    Assert.Equal("Hero", reader.ReadString());
                    reader.ReadInt32();
                    Assert.Equal(1, reader.ReadByte());
                    Assert.Equal(1, reader.ReadByte());
                });
            });
        }

        [Fact]
        public void CharacterSelection_ShowsDeletesAndLoadsSavedCharacters()
        {
            TestGame.Run(() =>
            {
                IHud hud = OpenTitle();
                // Goner is saved to slot 0 and Keeper to slot 1.
                Slots("Goner", "Keeper");
                VirtualPad.Tap(Buttons.A);
                MenuHudCharacterSelection selection = AwaitSlots(hud);

                // Y on the highlighted slot 0 asks to delete Goner; A confirms, and the selection
                // rescans.
                VirtualPad.Tap(Buttons.Y);
                Assert.Contains("Goner", TestGame.MessageText(hud));
                VirtualPad.Tap(Buttons.A);
                AwaitSlots(hud);
                // The emptied slot reads " - " and its file no longer exists.
                Assert.Equal(" - ", SlotName(selection, 0));
                Assert.False(TestGame.Game.SaveDevice.FileExists("Brimstone", "BrimstoneSaveSlot0"));

                // Moving down to slot 1 sets the details panel's _slot to Keeper.
                VirtualPad.Tap(Buttons.DPadDown);
                object details = Private.Member(selection, "_detailsPanel");
                Assert.Equal("Keeper", ((MenuHudCharacterSelection.CharacterSlot)Private.Member(details, "_slot")).Name);

                // A loads Keeper from slot 1 and moves on to the game type.
                VirtualPad.Tap(Buttons.A);
                Await<MenuHudGameTypeSelection>(hud);
                Assert.Equal("Keeper", TestGame.Game.ActivePlayerEntity.Name);
                Assert.Equal(1, TestGame.Game.ActiveSaveSlot);
            });
        }

        [Fact]
        public void GameType_RefusesLiveInTheTrial_AndSinglePlayerWarnsBelowTheRecommendedLevel()
        {
            TestGame.Run(() =>
            {
                Guide.SimulateTrialMode = true;
                IHud hud = ToGameType();
                // Two downs reach the third game type, which trial mode refuses; A dismisses the
                // message.
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.A);
                Assert.Contains("disabled for the trial", TestGame.MessageText(hud));
                VirtualPad.Tap(Buttons.A);

                // Back up to the first entry, which opens the difficulty panel.
                VirtualPad.Tap(Buttons.DPadUp);
                VirtualPad.Tap(Buttons.DPadUp);
                VirtualPad.Tap(Buttons.A);
                Await<MenuHudGameDifficultySelection>(hud);

                // Sinister recommends level 18; the new character is level 1.
                TestGame.Game.Difficulty = 3;
                // Down and A choose the next difficulty; the warning names level 18, and B
                // declines it, leaving the panel open with Difficulty still 3.
                VirtualPad.Tap(Buttons.DPadDown);
                VirtualPad.Tap(Buttons.A);
                Assert.Contains("level 18", TestGame.MessageText(hud));
                VirtualPad.Tap(Buttons.B);
                Assert.IsType<MenuHudGameDifficultySelection>(hud.ActivePanel);
                Assert.Equal(3, TestGame.Game.Difficulty);

                // A chooses again and the second A goes ahead past the warning; once the game
                // start is reached, Difficulty reads 1 rather than the 3 set above.
                VirtualPad.Tap(Buttons.A);
                VirtualPad.Tap(Buttons.A);
                NetworkSession session = LeaveAtGameStart(hud);
                Assert.Equal(NetworkSessionType.Local, session.SessionType);
                Assert.Equal(1, TestGame.Game.Difficulty);
            });
        }

        [Fact]
        public void SinglePlayer_StartsInTown_PausesAndResumes_ThenSavesAndQuitsToTheTitle()
        {
            TestGame.Run(() =>
            {
                IHud hud = ToGameType();
                // A for the first game type, then A on the difficulty.
                VirtualPad.Tap(Buttons.A);
                Await<MenuHudGameDifficultySelection>(hud);
                VirtualPad.Tap(Buttons.A);
                WaitFor(() => hud.ActivePanel is MenuHudGameplayStartPanel);
                WaitFor(() => State() is GameStates.Gameplay);
                PlayerEntity player = (PlayerEntity)TestGame.Game.ActivePlayerEntity;
                // The player's area must reach 0 before its HUD is used.
                WaitFor(() => player.AreaID == 0);

                // The intro, then the controls offer of a first game, are passed by.
                IHud game = (IHud)Private.Member(player, "_hud");
                // B skips each footage panel until the first-game message shows, and the B after
                // the wait declines that message.
                WaitFor(() =>
                {
                    if (game.ActivePanel is GameplayHudFootagePanel)
                        VirtualPad.Tap(Buttons.B);
                    return game.MessageIsVisible;
                });
                VirtualPad.Tap(Buttons.B);
                // Start opens the pause menu, and A on its first entry resumes, closing every
                // panel.
                VirtualPad.Tap(Buttons.Start);
                Assert.IsType<GameplayHudStartPanel>(game.ActivePanel);
                VirtualPad.Tap(Buttons.A);
                Assert.False(game.PanelsAreVisible);

                // Seven extra gold gives a value to look for in the save.
                player.GiveGold(7);
                VirtualPad.Tap(Buttons.Start);
                // Three downs reach quit, and A on the message answers yes, which leads back to
                // the title.
                for (int i = 0; i < 3; i++)
                {
                    VirtualPad.Tap(Buttons.DPadDown);
                }
                VirtualPad.Tap(Buttons.A);
                Assert.Contains("quit", TestGame.MessageText(game));
                VirtualPad.Tap(Buttons.A);

                WaitFor(() => State() is MenuState);
                Await<MenuHudTitleMenu>((IHud)Private.Member(State(), "_hud"));
                TestGame.Game.SaveDevice.Load("Brimstone", "BrimstoneSaveSlot0", stream =>
                {
                    BinaryReader reader = new BinaryReader(stream);
                    reader.ReadByte();
                    Assert.Equal("Player", reader.ReadString());
                    // The Int32 after the name reads 107, including the 7 given above, so quitting
                    // saved the character.
                    Assert.Equal(107, reader.ReadInt32());
                });
            });
        }

        [Fact]
        public void SystemLink_FindsNoGame_ThenHostsOne()
        {
            TestGame.Run(() =>
            {
                IHud hud = ToSystemLinkGames();
                Assert.Equal("FinishedWithNoResults", Private.Member(hud.ActivePanel, "_state").ToString());
                // A search that fails (a host name where an address belongs) ends as one that
                // found nothing.
                Environment.SetEnvironmentVariable("BRIMSTONE_SYSTEMLINK_ADDRESS", "localhost");
                // Y searches again while the address is set to the failing host name.
                VirtualPad.Tap(Buttons.Y);
                Environment.SetEnvironmentVariable("BRIMSTONE_SYSTEMLINK_ADDRESS", "127.0.0.1");
                Assert.Equal("FinishedWithNoResults", Private.Member(hud.ActivePanel, "_state").ToString());

                // X hosts a game; the start panel's session is System Link with this game as host.
                VirtualPad.Tap(Buttons.X);
                NetworkSession session = LeaveAtGameStart(hud);
                Assert.Equal(NetworkSessionType.SystemLink, session.SessionType);
                Assert.True(session.IsHost);
            });
        }

        [Fact]
        public void SystemLink_FindsAndJoinsAHostedGame()
        {
            // The host session is made on pad three before the game runs, so the search the games
            // panel makes on opening can find it.
            NetworkSessionProperties regular = new NetworkSessionProperties();
            regular[0] = 0;
            NetworkSession host = NetworkSession.Create(NetworkSessionType.SystemLink,
                new[] { new SignedInGamer(PlayerIndex.Three, "Hoster") }, 8, 0, regular);
            // The host answers while the game's thread waits on finding and joining.
            bool hosting = true;
            Thread answer = new Thread(() => { while (hosting) { host.Update(); Thread.Sleep(10); } });
            answer.Start();
            try
            {
                TestGame.Run(() =>
                {
                    IHud hud = ToSystemLinkGames();
                    Assert.Equal("FinishedWithResults", Private.Member(hud.ActivePanel, "_state").ToString());

                    // A joins the found game; the joined session is not the host and lists Hoster
                    // among its remote gamers.
                    VirtualPad.Tap(Buttons.A);
                    NetworkSession session = LeaveAtGameStart(hud);
                    Assert.False(session.IsHost);
                    Assert.Contains(session.RemoteGamers, gamer => gamer.Gamertag == "Hoster");
                });
            }
            finally
            {
                hosting = false;
                // Joining waits for the update loop to end before the host session is disposed, so
                // Update never runs on a disposed session, even when the test fails.
                answer.Join();
                host.Dispose();
            }
        }

        /// <summary>Shows the title menu for pad one, signed in with storage chosen.</summary>
        private static IHud OpenTitle()
        {
            TestGame.SignIn();
            MenuState state = new MenuState();
            TestGame.Game.StateManager.SetState(state);
            IHud hud = (IHud)Private.Member(state, "_hud");
            // Waiting for the title also waits out its fade, so the caller's first tap is not
            // lost.
            Await<MenuHudTitleMenu>(hud);
            return hud;
        }

        /// <summary>Loads a new level-1 character from the selection and shows the game types.</summary>
        private static IHud ToGameType()
        {
            IHud hud = OpenTitle();
            Slots("Player");
            VirtualPad.Tap(Buttons.A);
            AwaitSlots(hud);
            VirtualPad.Tap(Buttons.A);
            Await<MenuHudGameTypeSelection>(hud);
            return hud;
        }

        /// <summary>Chooses System Link at Regular; the games panel searches as it opens.</summary>
        private static IHud ToSystemLinkGames()
        {
            // The address is set before the games panel opens, because the panel searches as soon
            // as it shows.
            Environment.SetEnvironmentVariable("BRIMSTONE_SYSTEMLINK_ADDRESS", "127.0.0.1");
            IHud hud = ToGameType();
            VirtualPad.Tap(Buttons.DPadDown);
            VirtualPad.Tap(Buttons.A);
            // One down and A choose System Link, which the difficulty panel records in its private
            // _sessionType.
            Assert.Equal(NetworkSessionType.SystemLink, Private.Member(Await<MenuHudGameDifficultySelection>(hud), "_sessionType"));
            VirtualPad.Tap(Buttons.A);
            Await<MenuHudCreateOrFindGamesPanel>(hud);
            return hud;
        }

        /// <summary>
        /// Waits for the game start panel and takes its session, leaving for the Start screen
        /// before the panel starts the game.
        /// </summary>
        private static NetworkSession LeaveAtGameStart(IHud hud)
        {
            WaitFor(() => hud.ActivePanel is MenuHudGameplayStartPanel);
            // Swapping to Start keeps the panel from starting the game; the session is then
            // disposed and returned so the caller can read its properties.
            NetworkSession session = (NetworkSession)Private.Member(hud.ActivePanel, "_session");
            TestGame.Game.StateManager.SetState(new Start(false));
            session.Dispose();
            return session;
        }

        /// <summary>Empties the ten save slots, then saves new characters into the first ones.</summary>
        private static void Slots(params string[] names)
        {
            // All ten slot files are deleted first, so slots from names.Length up to 9 read as
            // empty.
            for (int i = 0; i < 10; i++)
            {
                TestGame.Game.SaveDevice.Delete("Brimstone", "BrimstoneSaveSlot" + i);
            }
            for (int i = 0; i < names.Length; i++)
            {
                TestGame.Game.SaveDevice.Save("Brimstone", "BrimstoneSaveSlot" + i, new PlayerEntity(names[i], 0).WriteToStream);
            }
        }

        /// <summary>Types a line on the Guide keyboard opened by A, as a user's line reaches it.</summary>
        private static void Enter(string line)
        {
            // The Guide keyboard reads its line from Console.In, so it is swapped for the call and
            // restored in finally, even if the wait fails.
            TextReader input = Console.In;
            Console.SetIn(new StringReader(line + "\n"));
            try
            {
                VirtualPad.Tap(Buttons.A);
                WaitFor(() => !Guide.IsVisible);
            }
            finally
            {
                Console.SetIn(input);
            }
        }

        /// <summary>Runs frames until the panel is shown and its fade is over, so it takes input.</summary>
        private static T Await<T>(IHud hud) where T : class
        {
            // A null _nextPanel means no fade to another panel is pending.
            WaitFor(() => hud.ActivePanel is T && Private.Member(hud, "_nextPanel") == null);
            return (T)hud.ActivePanel;
        }

        /// <summary>Waits for the character selection and its scan of the slots.</summary>
        private static MenuHudCharacterSelection AwaitSlots(IHud hud)
        {
            MenuHudCharacterSelection selection = Await<MenuHudCharacterSelection>(hud);
            // _getCharactersState is compared by name; Complete means the slot scan has finished.
            WaitFor(() => Private.Member(selection, "_getCharactersState").ToString() == "Complete");
            return selection;
        }

        /// <summary>
        /// Reads the slot list through the private _menu's Items property, so slot is a 0-based
        /// index into that list.
        /// </summary>
        private static string SlotName(MenuHudCharacterSelection selection, int slot)
        {
            object menu = Private.Member(selection, "_menu");
            var items = (List<MenuHudCharacterSelection.CharacterSlot>)menu.GetType().GetProperty("Items").GetValue(menu);
            return items[slot].Name;
        }

        private static object State()
        {
            // Returns the state manager's private current state, read anew on each call.
            return Private.Member(TestGame.Game.StateManager, "_currentState");
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Steps one frame at a time for up to 300 frames, then checks the condition once more,
            // so a timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++)
            {
                TestGame.Step();
            }
            Assert.True(condition());
        }
    }
}
