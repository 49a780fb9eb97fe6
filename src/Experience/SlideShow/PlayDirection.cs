/*
 * Directions a slide show plays in, or None.
 */
namespace Experience.SlideShow
{
    public enum PlayDirection
    {
        Forward,
        Reverse,
        None
    }
}
