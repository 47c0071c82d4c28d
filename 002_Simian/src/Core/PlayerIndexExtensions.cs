using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Simian.Core
{
	/// <summary>
	/// Defines extended methods relating to the PlayerIndex enumeration
	/// </summary>
	public static class PlayerIndexExtensions {
		
		/// <summary>
		/// Gets whether or not the player has purchase privileges
		/// </summary>
		public static bool GetHasPurchasePrivileges(this PlayerIndex index) {
			// The entry is null when no profile is signed in at that controller.
			SignedInGamer gamer = Gamer.SignedInGamers[index];
			// Requires a signed-in profile, a live connection and the content-purchase privilege;
			// any one missing gives false.
			return (gamer != null && 
				gamer.IsSignedInToLive &&
				gamer.Privileges.AllowPurchaseContent);
		}

		/// <summary>
		/// Has this button been pressed since the last update?
		/// </summary>
		public static bool Pressed(this PlayerIndex index, Buttons button) {
			return GamePadHelper.Pressed(index, button);
		}

		/// <summary>
		/// Gets the signed in gamer
		/// </summary>
		public static SignedInGamer GetSignedInGamer(this PlayerIndex index) {
			// May return null when no one is signed in at this index.
			return Gamer.SignedInGamers[index];
		}

		/// <summary>
		/// Gets whether or not the player is signed in
		/// </summary>
		public static bool GetIsSignedIn(this PlayerIndex index) {
			// True for local profiles as well as Live-connected ones.
			return (Gamer.SignedInGamers[index] != null);
		}
	}
}
