namespace Targets.Chapters.Experiences
{
    /// <summary>
    /// A sound played while the target is shown; its plane is not drawn but takes taps.
    /// </summary>
    public class AudioExperience : MediaExperience
    {
        public AudioExperience() { }

        protected override bool ShowsPicture { get { return false; } }
    }
}
