namespace Experience.SlideShow
{
    /// <summary>
    /// A slide show that hears presses on its slides.
    /// </summary>
    public interface ITouchableSlideShow
    {
        void SlidePressed(bool pressStarted);
    }
}
