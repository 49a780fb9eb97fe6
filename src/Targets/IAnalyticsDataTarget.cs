namespace Targets
{
	/// <summary>
	/// A target that names itself to analytics.
	/// </summary>
	public interface IAnalyticsDataTarget
	{
		string TargetID { get; }
		string ProjectID { get; }
		string ContentID { get; }
	}
}
