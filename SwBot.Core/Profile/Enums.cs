namespace SwBot.Core.Profile
{
    /// <summary>The enums of the bot's profile.</summary>
    public static class Enums
    {
        /// <summary>
        /// The pictures the bot looks for on the screen. Each member names its picture, relative to
        /// <see cref="Paths.AppPaths.ImageCache"/>, with the score a find needs and where to look, in
        /// its <see cref="SampleFileAttribute"/>. The developer tool adds members here.
        /// </summary>
        public enum MatSamples
        {
        }
    }
}
