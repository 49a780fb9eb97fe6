/// <summary>
/// Base of the native video player wrapper: the states and media types it reports.
/// </summary>
public abstract class AVideoPlayerHelper
{
	/// <summary>
	/// Kept in this order: MediaPlayer counts every state below NOT_READY as loaded.
	/// </summary>
	public enum MediaState
	{
		REACHED_END,
		PAUSED,
		STOPPED,
		PLAYING,
		READY,
		NOT_READY,
		ERROR,
		PLAYING_FULLSCREEN
	}

	public enum MediaType
	{
		ON_TEXTURE,
		FULLSCREEN
	}
}
