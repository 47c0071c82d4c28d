// Stand-in for Microsoft.Xna.Framework.GamerServices.Guide (the Xbox system Guide), which MonoGame lacks.
// Sign-in gives each connected pad a local offline profile; nothing here reaches Xbox LIVE.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>True while a Guide screen of the stand-in waits for the player.</summary>
        public static bool IsVisible { get; internal set; }

        /// <summary>Signs a local offline profile into each connected pad that has none.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (IsVisible)
                throw new GuideAlreadyVisibleException();
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
                if (Gamer.SignedInGamers[index] == null && GamePad.GetState(index).IsConnected)
                    Gamer.SignedInGamers.SignIn(new SignedInGamer(index, Environment.UserName));
        }
    }

    public class GuideAlreadyVisibleException : Exception
    {
        public GuideAlreadyVisibleException() : base("The Guide is already visible.") { }
    }
}
