namespace Targets.Chapters.Experiences
{
    /// <summary>
    /// A video shown on the target.
    /// </summary>
    public class VideoExperience : MediaExperience
    {
        public VideoExperience() { }

        protected override bool ShowsPicture { get { return true; } }
    }
}
