/*
 * Holds a card for an AR experience, adding preview, video, YouTube and Vimeo links to CardBase's
 * data. The constructor fills these links and then builds the button masks, and SetMasks adds a
 * scan button when the card has no experience.
 */
using Newtonsoft.Json;
using UI.Cards.Element;
using UI.Cards.Element.Buttons;

namespace UI.Cards
{
	/// <summary>
	/// Card for an AR experience: a preview image, a video preview image and the video. Outside the
	/// experience it offers a scan button that opens the camera.
	/// </summary>
	public class ARCard : CardBase, IVideoCard
	{
		public ARCard() : base()
		{
		}

		public ARCard(int id, int? rank, string title, string thumbImageUrl, string imageFullUrl, string description, string previewURL, GlobalDataKeys.ShareType sharing, string shareURL, bool canFavourite, bool canPrint, string videoPreviewURL, string videoURL, string youtubeURL, string vimeoURL, AExperience experience)
			: base(id, rank, title, thumbImageUrl, imageFullUrl, description, previewURL, sharing, shareURL, canFavourite, experience, canPrint)
		{
			VideoPreviewURL = videoPreviewURL;
			VideoURL = videoURL;
			YoutubeURL = youtubeURL;
			VimeoURL = vimeoURL;
			// The base constructor builds no masks, so without this call both masks stay zero
			// until RefreshMasks runs.
			SetMasks();
		}

		[JsonProperty] public string VideoPreviewURL { get; protected set; }
		[JsonProperty] public string VideoURL { get; protected set; }
		[JsonProperty] public string YoutubeURL { get; protected set; }
		[JsonProperty] public string VimeoURL { get; protected set; }

		protected override void SetMasks()
		{
			base.SetMasks();
			if(Experience == null)
			{
				// Scan has value 7, so this sets bit 128, both in the created buttons and on the
				// back face only.
				buttonMask |= 1 << (int)ButtonType.Scan;
				buttonMaskForCardState[(int)CardState.Back] |= 1 << (int)ButtonType.Scan;
			}
		}

		public override string ToString()
		{
			return string.Format("[ARCard: VideoPreviewURL={0} VideoURL={1}] Base={2}", VideoPreviewURL, VideoURL, base.ToString());
		}
	}
}
