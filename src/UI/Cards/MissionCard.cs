namespace UI.Cards
{
	/// <summary>
	/// General card whose linked cards are missions: a locked button until the linked card is a
	/// favourite, an unlocked one after.
	/// </summary>
	public class MissionCard : GeneralCard
	{
		public MissionCard() : base()
		{
		}

		public MissionCard(int id, int? rank, string title, string thumbImageUrl, string imageFullUrl, string description, string previewURL, GlobalDataKeys.ShareType sharing, string shareURL, bool canFavourite, bool canPrint, int[] cardIDs, AExperience experience)
			: base(id, rank, title, thumbImageUrl, imageFullUrl, description, previewURL, sharing, shareURL, canFavourite, canPrint, cardIDs, experience)
		{
		}
	}
}
