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
				using (BrimstoneGame game = new BrimstoneGame())
				{
					game.Run();
				}
			}
			catch (Exception exception)
			{
				using (SimianErrorCatcherGame game = new SimianErrorCatcherGame(exception))
				{
					game.Run();
				}
			}
		}
	}
}
