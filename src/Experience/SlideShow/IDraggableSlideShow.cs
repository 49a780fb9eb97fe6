namespace Experience.SlideShow
{
    /// <summary>
    /// A slide show that hears drags on its slides.
    /// </summary>
    public interface IDraggableSlideShow
    {
        void SlideDragStarted();
        void SlideDrag(float deltaX);
    }
}
