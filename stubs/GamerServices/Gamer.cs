// Stand-in for the Xbox gamer profiles of Microsoft.Xna.Framework.GamerServices: local offline
// profiles only, never signed in to LIVE, with no online or purchase privileges.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly SignedInGamer[] _gamers = new SignedInGamer[4];

        /// <summary>The profile signed in at that pad, or null.</summary>
        public SignedInGamer this[PlayerIndex index] => _gamers[(int)index];

        internal void SignIn(SignedInGamer gamer) => _gamers[(int)gamer.PlayerIndex] = gamer;

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            foreach (SignedInGamer gamer in _gamers)
                if (gamer != null)
                    yield return gamer;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex index, string gamertag)
        {
            PlayerIndex = index;
            Gamertag = gamertag;
        }

        public PlayerIndex PlayerIndex { get; }

        /// <summary>Local profiles are never signed in to Xbox LIVE.</summary>
        public bool IsSignedInToLive => false;

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        public GamerPresence Presence { get; } = new GamerPresence();

        /// <summary>Never raised: a local profile stays signed in.</summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut { add { } remove { } }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }

        public SignedInGamer Gamer { get; }
    }

    /// <summary>What the profile is shown doing; nobody sees it here.</summary>
    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    /// <summary>The callers cast the mode numbers to it, so no names are needed.</summary>
    public enum GamerPresenceMode
    {
        None
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent => false;
        public bool AllowOnlineSessions => false;
    }
}
