using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;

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
		static readonly Lazy<Game> _game = new Lazy<Game>(Create);
		static MethodInfo _pumpEvents;
		static object _platform;

		public static Game Game => _game.Value;

		static Game Create()
		{
			Game game = null;
			Exception failure = null;
			var ready = new ManualResetEventSlim();
			var thread = new Thread(() =>
			{
				try
				{
					game = new Game { IsFixedTimeStep = false };
					new GraphicsDeviceManager(game);
					Simian.Core.GamePadHelper.Attach(game);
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
				foreach (Action action in _work.GetConsumingEnumerable())
					action();
			}) { IsBackground = true, Name = "game" };
			thread.Start();
			ready.Wait();
			if (failure != null)
				throw new InvalidOperationException("The test game could not start.", failure);
			return game;
		}

		/// <summary>Runs the action on the game's thread and waits for it.</summary>
		public static void Run(Action action)
		{
			Run<object>(() => { action(); return null; });
		}

		/// <summary>Runs the function on the game's thread and returns its result.</summary>
		public static T Run<T>(Func<T> function)
		{
			Game game = Game;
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
					_pumpEvents.Invoke(_platform, null);
					Game.Tick();
				}
			});
		}
	}
}
