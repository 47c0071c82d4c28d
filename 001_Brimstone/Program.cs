using System;
using Simian.Core;

namespace Brimstone
{
	/// <summary>
	/// The start: runs the game, and the engine's fatal-error screen if the game throws.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			try
			{
				new BrimstoneGame().Run();
			}
			catch (Exception exception)
			{
				// The failed game is left undisposed: tearing its window down first makes the
				// error screen's own window fail.
				new SimianErrorCatcherGame(exception).Run();
			}
		}
	}
}
