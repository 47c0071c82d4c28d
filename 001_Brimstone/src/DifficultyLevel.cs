namespace Brimstone
{
    /// <summary>
    /// Indices into BrimstoneStrings.DifficultyTitles, as held by BrimstoneGame.Difficulty.
    /// </summary>
    public static class DifficultyLevel
    {
        public const int Easy = 0;
        public const int Normal = 1;
        public const int Hard = 2;
    }
}
