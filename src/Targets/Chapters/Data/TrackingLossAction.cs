namespace Targets.Chapters.Data
{
    /// <summary>
    /// What a chapter's experiences do when their target is lost.
    /// </summary>
    public enum TrackingLossAction
    {
        Disable,
        Persist
    }
}
