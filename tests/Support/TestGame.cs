using System;
using System.Collections.Concurrent;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brimstone.Gameplay;
using Brimstone.Hud;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Simian.Core;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Brimstone.Tests.Support
{
	/// <summary>
	/// The one game instance of the test process (the engine allows one), owned by a thread of its own
	/// that runs what the tests hand it, frame by frame, as the game loop would.
	/// </summary>
	public static class TestGame
	{
		static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
		static readonly Lazy<BrimstoneGame> _game = new Lazy<BrimstoneGame>(Create);
		static MethodInfo _pumpEvents;
		static Thread _thread;
		static object _platform;

		public static BrimstoneGame Game => _game.Value;

		static BrimstoneGame Create()
		{
			// Saves go to a folder of the test run's own, not the user's.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("brimstone-tests").FullName);
			BrimstoneGame game = null;
			Exception failure = null;
			var ready = new ManualResetEventSlim();
			_thread = new Thread(() =>
			{
				try
				{
					game = new BrimstoneGame();
					FieldInfo platform = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic);
					_platform = platform.GetValue(game);
					_pumpEvents = _platform.GetType().GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic);
					game.RunOneFrame();
				}
				catch (Exception e)
				{
					failure = e;
				}
				ready.Set();
				// Between the frames the tests ask for, graphics work that other threads hand to
				// this one (content loads, render targets) is done here, as the game loop does it.
				MethodInfo runQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
					.GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
				while (true)
				{
					if (_work.TryTake(out Action action, 5))
						action();
					runQueued.Invoke(null, null);
				}
			}) { IsBackground = true, Name = "game" };
			_thread.Start();
			ready.Wait();
			if (failure != null)
				throw new InvalidOperationException("The test game could not start.", failure);
			return game;
		}

		/// <summary>
		/// Runs the action on the game's thread and waits for it: a test's body runs there, since the
		/// game's graphics work may only be done on the thread that owns the device.
		/// </summary>
		public static void Run(Action action)
		{
			Run<object>(() => { action(); return null; });
		}

		/// <summary>Runs the function on the game's thread and returns its result.</summary>
		public static T Run<T>(Func<T> function)
		{
			BrimstoneGame game = Game;
			if (Thread.CurrentThread == _thread)
				return function();
			T result = default(T);
			Exception failure = null;
			var done = new ManualResetEventSlim();
			_work.Add(() =>
			{
				try { result = function(); }
				catch (Exception e) { failure = e; }
				done.Set();
			});
			done.Wait();
			if (failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
			return result;
		}

		/// <summary>Runs whole frames: the window's events (and so the pads), then Update and Draw.</summary>
		public static void Step(int frames = 1)
		{
			Run(() =>
			{
				for (int i = 0; i < frames; i++)
				{
					// About a 60th of a second a frame, as the game runs.
					Thread.Sleep(15);
					_pumpEvents.Invoke(_platform, null);
					Game.Tick();
				}
			});
		}
	
		/// <summary>
		/// Starts a single-player game for the character as the menus do (pad one signed in, storage
		/// chosen, a Local session, the Gameplay state) and runs frames until the character stands in
		/// its first area.
		/// </summary>
		public static GameLogic StartSinglePlayer(PlayerEntity player, int difficulty = 0)
		{
			SignIn();
			Run(() =>
			{
				Game.ActivePlayerEntity = player;
				Game.Difficulty = difficulty;
				NetworkSession session = NetworkSession.Create(NetworkSessionType.Local,
					new List<SignedInGamer> { PlayerIndex.One.GetSignedInGamer() }, 8, 0, null);
				Game.StateManager.SetState(new GameStates.Gameplay(session));
			});
			for (int i = 0; i < 600 && !player.AreaID.HasValue; i++)
				Step();
			if (!player.AreaID.HasValue)
				throw new InvalidOperationException("The character never entered the world.");
			return (GameLogic)GameLogic.SingletonReference;
		}

		/// <summary>
		/// Signs pad one's profile in, makes it the active player and chooses its storage, as the
		/// Start screen does.
		/// </summary>
		public static void SignIn()
		{
			VirtualPad.Connect();
			Run(() =>
			{
				if (!PlayerIndex.One.GetIsSignedIn())
					Guide.ShowSignIn(1, false);
				Game.ActivePlayer = PlayerIndex.One;
				if (Game.SaveDevice == null)
				{
					Game.SetSaveDevice(new PlayerSaveDevice(PlayerIndex.One));
					Game.SaveDevice.PromptForDevice();
				}
			});
			Step();
		}

		/// <summary>Presses a button (or pulls a trigger) on pad one for a frame, then lets go.</summary>
		public static void Press(Microsoft.Xna.Framework.Input.Buttons button)
		{
			VirtualPad.Tap(button);
		}

		/// <summary>The text of the message box the HUD shows (failing when it shows none).</summary>
		public static string MessageText(IHud hud)
		{
			Xunit.Assert.True(hud.MessageIsVisible);
			return string.Join(" ", (List<string>)Private.Member(hud.ActivePanel, "_details"));
		}

		/// <summary>Whether the running game shows the notification.</summary>
		public static bool Notified(string text)
		{
			return Run(() => ((IEnumerable)Private.Member(GameLogic.SingletonReference, "_messages")).Cast<object>()
				.Any(m => (string)Private.Member(m, "Text") == text));
		}

		/// <summary>Ends the running game as Save and Quit does, back to the menu.</summary>
		public static void EndGame()
		{
			if (GameLogic.SingletonReference != null && GameLogic.SingletonReference.IsRunning)
			{
				Run(() => GameLogic.SingletonReference.StopRunning());
				Step(3);
			}
		}
	}
}
