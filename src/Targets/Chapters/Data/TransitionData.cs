/*
 * Pairs the transition types for a chapter's start and end.
 */
namespace Targets.Chapters.Data
{
    public struct TransitionData
    {
        public TransitionType start { get; private set; }
        public TransitionType end { get; private set; }

    }

}
