namespace UI.Cards
{
	/// <summary>
	/// A card with a video to play: a direct link, a YouTube or a Vimeo link.
	/// </summary>
	public interface IVideoCard
	{
		AExperience Experience { get; }
		string VideoURL { get; }
		string YoutubeURL { get; }
		string VimeoURL { get; }
	}
}
