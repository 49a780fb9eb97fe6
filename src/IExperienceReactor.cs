/// <summary>
/// The target as its experiences see it: redirects, chapter changes and web pages.
/// </summary>
public interface IExperienceReactor
{
	void Redirect(string url, string experienceId);
	void ChangeChapterIndex(int index);
	void Back();
	bool CanGoBack();
	void OpenWebview(string url, string experienceId);
	bool IsChapterReady(int index);
}
