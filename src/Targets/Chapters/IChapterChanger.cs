namespace Targets.Chapters
{
    /// <summary>
    /// The current chapter index (-1 for none), for analytics.
    /// </summary>
    public interface IChapterChanger
    {
        int index { get; }
    }
}
