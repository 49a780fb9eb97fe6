using Newtonsoft.Json;
using UI.Cards.Element;
using UI.Cards.Element.Buttons;

namespace UI.Cards
{
	/// <summary>
	/// Card that may link other cards by ID; each linked card gets a button on the back face that
	/// opens it in Favorites.
	/// </summary>
	public class GeneralCard : CardBase
	{
		public GeneralCard() : base()
		{
		}

		public GeneralCard(int id, int? rank, string title, string thumbImageUrl, string imageFullUrl, string description, string previewURL, GlobalDataKeys.ShareType sharing, string shareURL, bool canFavourite, bool canPrint, int[] cardIDs, AExperience experience)
			: base(id, rank, title, thumbImageUrl, imageFullUrl, description, previewURL, sharing, shareURL, canFavourite, experience, canPrint)
		{
			CardIDs = cardIDs;
			SetMasks();
		}

		[JsonProperty] public int[] CardIDs { get; protected set; }

		protected override void SetMasks()
		{
			base.SetMasks();
			if(CardIDs != null && CardIDs.Length > 0)
			{
				buttonMask |= 1 << (int)ButtonType.CardButton;
				buttonMaskForCardState[(int)CardState.Back] |= 1 << (int)ButtonType.CardButton;
			}
		}

		public override string ToString()
		{
			return string.Format("[{0}: CardIDs={1}] Base={2}", GetType().Name, CardIDs == null ? string.Empty : string.Join(",", CardIDs), base.ToString());
		}
	}
}
