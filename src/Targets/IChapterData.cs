using System.Collections.Generic;
using Targets.Chapters.Data;

namespace Targets
{
	/// <summary>
	/// A target's chapters and experiences, as its ChapterController reads them.
	/// </summary>
	public interface IChapterData : ITargetTransform
	{
		ChapterData[] Chapters { get; }
		Dictionary<string, AExperience> Experiences { get; }
		string[] GetDownloadsNeededForChapter(int chapterIndex);
		void InitExperienceAnalytics(AExperience experience);
	}
}
