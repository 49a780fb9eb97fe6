/*
 * Names the kinds of transition; None stands for having no transition.
 */
namespace Targets.Chapters.Data
{
    public enum TransitionType
    {
        None,
        Slide,
        Scale,
        Flip
    }
}
