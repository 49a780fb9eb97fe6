using Targets;

namespace TrackingEffects
{
	/// <summary>
	/// What the chapters tell the tracking effects: downloads, slow preparation, and a lost target.
	/// </summary>
	public interface ITrackingEffectsCallbacks
	{
		void ChapterStartedDownloading(IChapterData target);
		void ChapterIsDoneDownloading(IChapterData target);
		void ChapterStartedDecompressing();
		void ChapterDoneDecompressing();
		void TargetIsDeActive(ITargetTransform target);
	}
}
