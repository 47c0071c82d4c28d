// Stand-in for Microsoft.Xna.Framework.GamerServices.Guide (the Xbox system Guide), which MonoGame lacks.
// Sign-in gives each connected pad a local offline profile; nothing here reaches Xbox LIVE or sells
// anything. The system keyboard is read from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>Callbacks of finished Guide screens, run on the game thread by GamerServicesComponent.</summary>
        internal static readonly ConcurrentQueue<Action> Finished = new ConcurrentQueue<Action>();

        /// <summary>True while a Guide screen of the stand-in waits for the player.</summary>
        public static bool IsVisible { get; internal set; }

        /// <summary>True (the game is not paid for) unless a test sets SimulateTrialMode to false.</summary>
        public static bool IsTrialMode => SimulateTrialMode;

        /// <summary>Only tests set this to false; nothing else changes the trial mode.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        /// <summary>Signs a local offline profile into each connected pad that has none.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (IsVisible)
                throw new GuideAlreadyVisibleException();
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
                if (Gamer.SignedInGamers[index] == null && GamePad.GetState(index).IsConnected)
                    Gamer.SignedInGamers.SignIn(new SignedInGamer(index, Environment.UserName));
        }

        /// <summary>There is no marketplace here: nothing is sold and the trial mode stays as it is.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Prints the title, description and default text on standard output and reads one line from
        /// standard input in the background. An empty line keeps the default text; the end of input
        /// cancels. The callback runs on the game thread, from GamerServicesComponent.Update.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            if (IsVisible)
                throw new GuideAlreadyVisibleException();
            IsVisible = true;
            Console.WriteLine(title);
            Console.WriteLine(description);
            Console.WriteLine("[" + defaultText + "]");
            Task<string> input = Task.Factory.StartNew(_ =>
            {
                string line = Console.ReadLine();
                return line == null ? null : line.Length == 0 ? defaultText : line;
            }, state, TaskCreationOptions.LongRunning);
            input.ContinueWith(done => Finished.Enqueue(() =>
            {
                IsVisible = false;
                callback?.Invoke(done);
            }));
            return input;
        }

        /// <summary>The line typed, or null if the input was cancelled.</summary>
        public static string EndShowKeyboardInput(IAsyncResult result) => ((Task<string>)result).Result;
    }

    public class GuideAlreadyVisibleException : Exception
    {
        public GuideAlreadyVisibleException() : base("The Guide is already visible.") { }
    }

    /// <summary>Runs the callbacks of finished Guide screens on the game thread.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            while (Guide.Finished.TryDequeue(out Action finished))
                finished();
        }
    }
}
