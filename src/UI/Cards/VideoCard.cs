/*
 * Builds a video card on top of the base card, holds three video addresses, reports VideoURL as
 * its URL, and sets which buttons show overall and on each face.
 */
using Newtonsoft.Json;
using UI.Cards.Element.Buttons;

namespace UI.Cards
{
	public class VideoCard : CardBase, IVideoCard
	{
		public VideoCard() : base()
		{
		}

		public VideoCard(int id, int? rank, string title, string thumbImageUrl, string imageFullUrl, string description, string previewURL, GlobalDataKeys.ShareType sharing, string shareURL, bool canFavourite, bool canPrint, string videoURL, string youtubeURL, string vimeoURL,AExperience experience)
			:base(id, rank, title, thumbImageUrl, imageFullUrl, description, previewURL, sharing, shareURL, canFavourite, experience,canPrint)
		{
			VideoURL = videoURL;
			YoutubeURL = youtubeURL;
			VimeoURL = vimeoURL;
			// Called last, after the base constructor has set the share and preview values it
			// reads.
			SetMasks();
		}

		public string VideoURL { get; protected set; }
		public string YoutubeURL { get; protected set; }
		public string VimeoURL { get; protected set; }

		/// <summary>
		/// Only VideoURL is returned; YoutubeURL and VimeoURL are not consulted.
		/// </summary>
		public override string URL
		{
			get
				{
					return VideoURL;
				}
		}
		public override string ToString ()
		{
			return string.Format ("[VideoCard: VideoURL={0} YoutubeURL={1} VimeoURL={2}] Base={3}", VideoURL, YoutubeURL, VimeoURL,base.ToString());
		}

		/// <summary>
		/// Bits are ORed in, keeping any already set; the front gets only Share, while the back
		/// also gets Print (keyed on PreviewURL) and favourites.
		/// </summary>
		protected override void SetMasks()
		{
			buttonMask |=  GetMask(shareURL, ButtonType.Share) |
													GetMask(PreviewURL, ButtonType.Print) |
													GetFavouritesMask();

			buttonMaskForCardState[(int)UI.Cards.Element.CardState.Front] |= GetMask(shareURL, ButtonType.Share);

			buttonMaskForCardState[(int)UI.Cards.Element.CardState.Back] |= GetMask(shareURL, ButtonType.Share) |
																		  GetMask(PreviewURL, ButtonType.Print) |
																		  GetFavouritesMask();

		}

		/// <summary>
		/// Kept out of Json.NET output; it only forwards the base Experience.
		/// </summary>
		[JsonIgnore]
		AExperience IVideoCard.Experience
		{
			get{
				return Experience;
			}
		}
	}
}
