/*
 * Holds an offer's expiry text and code next to the base card's data; the full constructor stores
 * both and then rebuilds the button masks so the label buttons are added on top of the base card's
 * ones.
 */
using Newtonsoft.Json;
using UI.Cards.Element;
using UI.Cards.Element.Buttons;

namespace UI.Cards
{
	/// <summary>
	/// Offer with an expiry date and a code, each shown as a label button on both faces.
	/// </summary>
	public class OfferCard : CardBase
	{
		public OfferCard() : base()
		{
		}

		public OfferCard(int id, int? rank, string title, string thumbImageUrl, string imageFullUrl, string description, string previewURL, GlobalDataKeys.ShareType sharing, string shareURL, bool canFavourite, bool canPrint, string expiration, string offerCode, AExperience experience)
			: base(id, rank, title, thumbImageUrl, imageFullUrl, description, previewURL, sharing, shareURL, canFavourite, experience, canPrint)
		{
			Expiration = expiration;
			OfferCode = offerCode;
			// Runs after both properties are set because SetMasks reads them; called earlier, it
			// would leave out the labels.
			SetMasks();
		}

		[JsonProperty] public string Expiration { get; protected set; }
		[JsonProperty] public string OfferCode { get; protected set; }

		protected override void SetMasks()
		{
			base.SetMasks();
			// Combines the masks GetMask gives for the two labels; with both bits set this is
			// 1<<11 | 1<<12 = 6144.
			int labels = GetMask(Expiration, ButtonType.ExpireDate) | GetMask(OfferCode, ButtonType.OfferCode);
			buttonMask |= labels;
			// Goes on both faces, unlike GeneralCard's card button, which is on Back only.
			buttonMaskForCardState[(int)CardState.Front] |= labels;
			buttonMaskForCardState[(int)CardState.Back] |= labels;
		}

		public override string ToString()
		{
			return string.Format("[OfferCard: Expiration={0} OfferCode={1}] Base={2}", Expiration, OfferCode, base.ToString());
		}
	}
}
