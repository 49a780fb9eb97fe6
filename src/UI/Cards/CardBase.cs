using System;
using Newtonsoft.Json;
using UI.AppMenu.ImageReview;
using UI.Cards.Element;
using UI.Cards.Element.Buttons;
using Utilities;

namespace UI.Cards
{
	/// <summary>
	/// One card's data and the buttons it offers. buttonMask holds the buttons that are created,
	/// buttonMaskForCardState the ones visible on each face. Cards are equal when kind and ID match,
	/// so stored favourites match the cards of the stream.
	/// </summary>
	public abstract class CardBase
	{
		[JsonProperty] protected string shareURL;
		[JsonProperty] protected GlobalDataKeys.ShareType sharing;
		[JsonProperty] protected bool canFavourite;
		[JsonProperty] protected bool canPrint;

		[JsonIgnore] protected int buttonMask;
		[JsonIgnore] protected int[] buttonMaskForCardState = new int[(int)CardState.Total];

		protected CardBase()
		{
		}

		protected CardBase(int id, int? rank, string title, string thumbImageUrl, string imageFullUrl, string description, string previewURL, GlobalDataKeys.ShareType sharing, string shareURL, bool canFavourite, AExperience experience, bool canPrint)
		{
			ID = id;
			Rank = rank;
			Title = title;
			ThumbImageUrl = thumbImageUrl;
			FullImageUrl = imageFullUrl;
			Description = description;
			PreviewURL = previewURL;
			this.sharing = sharing;
			this.shareURL = shareURL;
			this.canFavourite = canFavourite;
			Experience = experience;
			this.canPrint = canPrint;
		}

		#region Data
		[JsonProperty] public int ID { get; protected set; }
		[JsonProperty] public int? Rank { get; protected set; }
		[JsonProperty] public string Title { get; protected set; }
		[JsonProperty] public string ThumbImageUrl { get; protected set; }
		[JsonProperty] public string FullImageUrl { get; protected set; }
		[JsonProperty] public string Description { get; protected set; }
		[JsonProperty] public string PreviewURL { get; protected set; }

		[JsonIgnore] public AExperience Experience { get; private set; }

		/// <summary>
		/// The card's main link.
		/// </summary>
		[JsonIgnore] public virtual string URL
		{
			get { return shareURL; }
		}
		#endregion

		#region Button masks
		/// <summary>
		/// Called after the masks are rebuilt; may be called off the main thread.
		/// </summary>
		[JsonIgnore] public Action masksRefreshedAction { get; set; }

		public int GetButtonMask()
		{
			return buttonMask;
		}

		public int GetButtonMaskForCardState(CardState state)
		{
			return buttonMaskForCardState[(int)state];
		}

		public void RefreshMasks()
		{
			buttonMask = 0;
			buttonMaskForCardState = new int[(int)CardState.Total];
			SetMasks();

			if(masksRefreshedAction != null)
			{
				masksRefreshedAction();
			}
		}

		/// <summary>
		/// Share on the front; share, print and favourites on the back.
		/// </summary>
		protected virtual void SetMasks()
		{
			buttonMask |= GetMask(shareURL, ButtonType.Share) | GetMask(PreviewURL, ButtonType.Print) | GetFavouritesMask();
			buttonMaskForCardState[(int)CardState.Front] |= GetMask(shareURL, ButtonType.Share);
			buttonMaskForCardState[(int)CardState.Back] |= GetMask(shareURL, ButtonType.Share) | GetMask(PreviewURL, ButtonType.Print) | GetFavouritesMask();
		}

		/// <summary>
		/// The bit of the button when its value is set; sharing also needs share types and the app
		/// allowing it, printing needs canPrint.
		/// </summary>
		protected int GetMask(string url, ButtonType type)
		{
			if(string.IsNullOrEmpty(url)
				|| (type == ButtonType.Share && (sharing == GlobalDataKeys.ShareType.NONE || CardManager.DontAllowSharing))
				|| (type == ButtonType.Print && !canPrint))
			{
				return 0;
			}
			return 1 << (int)type;
		}

		protected int GetFavouritesMask()
		{
			return canFavourite ? (1 << (int)ButtonType.AddToFavorites) | (1 << (int)ButtonType.DeleteFromFavorites) : 0;
		}
		#endregion

		#region Actions
		public void Share()
		{
			SharePanels.ShowSharePanelForURL(shareURL, Localization.Localize("shareContent"), Localization.Localize("shareSubject"), sharing, Experience, ID, PreviewURL);
		}

		/// <summary>
		/// Fetches the preview (shown) and the full image (printed), then opens the print review;
		/// it returns to the current menu.
		/// </summary>
		public void Print()
		{
			string[] urls = string.IsNullOrEmpty(FullImageUrl) ? new string[] { PreviewURL } : new string[] { PreviewURL, FullImageUrl };
			string menu = UIManager.CurrentState;
			IOManager.Download(urls, error => {
				if(!string.IsNullOrEmpty(error))
				{
					ErrorSystem.RaiseSoftError(new Exception("CardBase: Print: " + error));
					return;
				}
				ReviewBehavior.ShowReview(IOManager.GetLocalPath(PreviewURL), menu, ReviewType.Print, urls.Length > 1 ? IOManager.GetLocalPath(FullImageUrl) : null);
			});
		}

		/// <summary>
		/// Buttons without an action of their own: Link opens the card's URL.
		/// </summary>
		public void CardButtonPressed(ButtonType type)
		{
			if(type == ButtonType.Link && !string.IsNullOrEmpty(URL))
			{
				AExperience e = Experience;
				Presentations.PresentWebPage(URL, string.Empty, sharing, false, e != null ? e.id : string.Empty, e != null ? e.TargetID : string.Empty, e != null ? e.ProjectID : string.Empty, e != null ? e.ContentID : string.Empty);
			}
			else
			{
				Log.Warning("CardBase: CardButtonPressed: no action for " + type);
			}
		}
		#endregion

		public override bool Equals(object obj)
		{
			return obj != null && obj.GetType() == GetType() && ((CardBase)obj).ID == ID;
		}

		public override int GetHashCode()
		{
			return ID;
		}

		public override string ToString()
		{
			return string.Format("[CardBase: ID={0}, Rank={1}, Title={2}, ThumbImageUrl={3}, FullImageUrl={4}, PreviewURL={5}, shareURL={6}, sharing={7}]", ID, Rank, Title, ThumbImageUrl, FullImageUrl, PreviewURL, shareURL, sharing);
		}
	}
}
