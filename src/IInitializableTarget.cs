/// <summary>
/// A target a scanner holds before it is live: it can preload its content and hears of extended
/// tracking.
/// </summary>
public interface IInitializableTarget : IARTarget
{
	void BeginDownloading();
	void ExtendedTracked();
}
