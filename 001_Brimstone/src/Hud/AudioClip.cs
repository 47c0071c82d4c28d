namespace Brimstone.Hud
{
    /// <summary>
    /// Types of specialised audio sources that the title screen may requie
    /// </summary>
    public enum AudioClip
    {
        /// <summary>
        /// Title screen audio clips.
        /// </summary>
        Intro,
        Outro
    }
}
