namespace UI.Cards
{
	/// <summary>
	/// One card as the content server sends it (the card stream, a single card, the card of an
	/// experience). type names the card kind: VideoCard, OfferCard, GeneralCard, MissionCard or
	/// ARCard.
	/// </summary>
	public class CardDataBinding
	{
		public string type;
		public int id;
		public int? rank;
		public string title;
		public string thumbImageUrl;
		public string imageFullUrl;
		public string description;
		public string previewUrl;
		public GlobalDataKeys.ShareType shareTypes;
		public string shareUrl;
		public bool canFavourite;
		public bool canPrint;
		public string videoUrl;
		public string youtubeUrl;
		public string vimeoUrl;
		public string videoPreviewUrl;
		public string expiration;
		public string offerCode;
		public int[] cardIds;

		/// <summary>
		/// A new card of the named kind, or null for an unknown kind.
		/// </summary>
		public CardBase GetCard(AExperience experience)
		{
			switch(type)
			{
			case "VideoCard":
				return new VideoCard(id, rank, title, thumbImageUrl, imageFullUrl, description, previewUrl, shareTypes, shareUrl, canFavourite, canPrint, videoUrl, youtubeUrl, vimeoUrl, experience);
			case "OfferCard":
				return new OfferCard(id, rank, title, thumbImageUrl, imageFullUrl, description, previewUrl, shareTypes, shareUrl, canFavourite, canPrint, expiration, offerCode, experience);
			case "GeneralCard":
				return new GeneralCard(id, rank, title, thumbImageUrl, imageFullUrl, description, previewUrl, shareTypes, shareUrl, canFavourite, canPrint, cardIds, experience);
			case "MissionCard":
				return new MissionCard(id, rank, title, thumbImageUrl, imageFullUrl, description, previewUrl, shareTypes, shareUrl, canFavourite, canPrint, cardIds, experience);
			case "ARCard":
				return new ARCard(id, rank, title, thumbImageUrl, imageFullUrl, description, previewUrl, shareTypes, shareUrl, canFavourite, canPrint, videoPreviewUrl, videoUrl, youtubeUrl, vimeoUrl, experience);
			default:
				Utilities.Log.Error("CardDataBinding: GetCard: unknown card type " + type);
				return null;
			}
		}
	}
}
