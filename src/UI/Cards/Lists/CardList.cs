/*
 * Manages one column of cards in the carousel, with each card held as a named branch of a
 * ViewElementBranch. AddToList queues cards in cardsToSpawn, and the AddCards coroutine spawns a
 * branch for each card. It then waits until Register or SpawningElementUpdatedVisability sets
 * spawningCardDelay; Register also moves the card into cardsInList. ShowCard closes every other
 * card with CloseCards and opens the last one once it is alone, through CardRemovedFromList and
 * OpenCardIfRestClosed. SwitchToShowAllCards goes back to the full column. SetCoroutine keeps at
 * most one of AddCards and CloseCards running, and the list subscribes to CardManager column
 * events in Start and unsubscribes in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UI.Cards.Columns;
using UI.Cards.Element;
using UI.Cards.Element.Header;
using UI.AppMenu.Carousel;
using UI.AppMenu.ArMenu;
using Utilities;

using UnityEngine;


namespace UI.Cards.Lists
{
	public class CardList : ViewElementBranch
	{
		private const string CARD_PREFAB_PATH = "_Cards/Card Element";
		/// <summary>
		/// Part of every branch name. With cardInListPrefix from Initialize, card 42 in the
		/// Favorites list gets the branch "Favorites ~ Card ~ 42".
		/// </summary>
		private const string CARD_PREFIX = "Card ~ ";

		[SerializeField]
		private EmptyCardElement emptyCardElement = null;

		[SerializeField]
		private float addDelay = 0.15f;

		[SerializeField]
		private float closeDelay = 0.08f;

		public CardColumnType listType { get; private set; }
		public int index { get; private set; }
		public string cardInListPrefix { get; private set; }

		private ColumnData columnData = null;
		private Transform baseTransform = null;
		private CardTable cardTable = null;

		/// <summary>
		/// Cards waiting for a branch, keyed by ID. The sorted keys make AddCards spawn in
		/// ascending ID order, and Register takes each card out once its element exists.
		/// </summary>
		private readonly SortedDictionary<int, CardBase> cardsToSpawn = new SortedDictionary<int, CardBase>();
		/// <summary>
		/// Cards whose spawned elements have registered, keyed by ID. Closing reverses the keys, so
		/// the highest ID closes first.
		/// </summary>
		private readonly SortedDictionary<int, CardBase> cardsInList = new SortedDictionary<int, CardBase>();
		/// <summary>
		/// Starts as a no-op so it can be called without a null check. Initialize replaces it with
		/// the empty-column element's handler.
		/// </summary>
		private Action<int> shownCardCountChanged = (count) => {};

		/// <summary>
		/// Set by ShowCard so that each card removal checks whether only the chosen card is left,
		/// and cleared once that card opens.
		/// </summary>
		private Action cardFinishedClosingAction = null;
		/// <summary>
		/// Once Close sets this, nothing here resets it. AddToList, ShowCard and
		/// OpenCardIfRestClosed then do nothing.
		/// </summary>
		private bool closing = false;

		private Rotator rotator;
		private UIScrollView scrollView = null;
		private PanelController panelController = null;
		/// <summary>
		/// A null value means AddCards is still waiting for the element it just spawned. A number
		/// is the delay in seconds before the next spawn.
		/// </summary>
		private float? spawningCardDelay = null;

		/// <summary>
		/// A one-shot callback that runs after AddCards has gone through every queued ID.
		/// </summary>
		private Action finishedAddCard = null;

		/// <summary>
		/// Enum names are the coroutine method names, because SetCoroutine starts and stops
		/// coroutines by string.
		/// </summary>
		private CardListCoroutines currentCoroutine = CardListCoroutines.None;
		private enum CardListCoroutines
		{
			None,
			AddCards,
			CloseCards
		}

		/// <summary>
		/// ListRoot calls this before it activates the list's object, so listType, panelController
		/// and the rotator are set before Start runs. The out parameters hand ReInit and Close back
		/// to ListRoot.
		/// </summary>
		public void Initialize(CardColumnType listType, Rotator rotator, out Action<ListRoot> reInitMethod, out Action closeMethod)
		{
			this.listType = listType;

			if (CardManager.HasCardColumn(this.listType) == true)
			{
				// Only the Experience column has no empty-column placeholder. The other columns
				// pass UpdateTable to the placeholder and get back the callback for changes in the
				// shown card count.
				if (this.listType != CardColumnType.Experience)
				{
					this.emptyCardElement.Initialize(CardManager.GetCardColumn(this.listType).emptyColumnLocalizationKey,
						this.UpdateTable, out this.shownCardCountChanged);
				}
				else
				{
					this.emptyCardElement.gameObject.SetActive(false);
				}
			}

			this.cardInListPrefix = this.listType.ToString() + " ~ " + CARD_PREFIX;
			this.rotator = rotator;
			reInitMethod = this.ReInit;
			closeMethod = this.Close;
			this.cardTable = base.GetComponent<CardTable>();
			this.cardTable.sortMethod = SortByRank;
			this.scrollView= NGUITools.FindInParents<UIScrollView>(this.transform);
			this.panelController = this.scrollView.GetComponent<PanelController>();

			var thumbnailManager = NGUITools.FindInParents<ThumbnailManager>(this.transform);
			thumbnailManager.RegisterPanel(this.panelController.GetComponent<UIPanel>());

			if (this.rotator != null)
			{
				// The scroll view is turned off while the rotator scrolls sideways, so vertical
				// scrolling and column switching don't both move at once.
				this.rotator.horizontalScrollEvent += this.DisableScrollView;
			}
		}
		public void AddToList(CardBase newCard)
		{
			this.AddToList(new CardBase[] { newCard } );
		}
		/// <summary>
		/// IDs that are already queued are skipped. Each call restarts AddCards with every queued
		/// ID, which also stops a running AddCards or CloseCards.
		/// </summary>
		public void AddToList(CardBase[] newCards)
		{
			if (this.closing == true)
			{
				return;
			}

			foreach (CardBase card in newCards)
			{
				if (this.cardsToSpawn.ContainsKey(card.ID) == false)
				{
					this.cardsToSpawn.Add(card.ID, card);
				}
			}

			this.SetCoroutine(CardListCoroutines.AddCards, this.cardsToSpawn.Keys.ToArray());
		}
		/// <summary>
		/// Gives a spawned card element its setup. Experience cards start open and all others start
		/// closed. A queued ID moves from cardsToSpawn into cardsInList and reports the new count,
		/// and a duplicate ID is not added twice. An unknown ID sets spawningCardDelay to 0 so
		/// AddCards continues without waiting.
		/// </summary>
		public void Register(int id, out CardState startingState, out CardBase cardBase, out Action<CardBase> cardRemoved,
			out Action closeCardMethod, out Func<bool> headerCanOpenCard, out Action<int, CardColumnType> switchCardMethod)
		{
			startingState = (this.listType != CardColumnType.Experience) ? CardState.Closed : CardState.Open;

			cardBase = (this.cardsToSpawn.ContainsKey(id) == true) ? this.cardsToSpawn[id] : null;
			cardRemoved = this.CardRemovedFromList;

			// Doesn't matter if this doesn't contain the key.
			this.cardsToSpawn.Remove(id);

			closeCardMethod = this.SwitchToShowAllCards;
			switchCardMethod = SwitchToCard;

			if (this.rotator != null)
			{
				// A card header may open its card only when the rotator says its rotation is at
				// rest. With no rotator, a card can never be opened this way.
				headerCanOpenCard = this.rotator.CurrentRotationIsAtRest;
			}
			else
			{
				headerCanOpenCard = () => { return false; };
			}

			if (cardBase != null)
			{
				if (this.cardsInList.ContainsKey(id) == false)
				{
					this.cardsInList.Add(id, cardBase);
					this.shownCardCountChanged(this.cardsInList.Count);
				}
			}
			else
			{
				this.spawningCardDelay = 0.0f;
			}
		}
		public void SpawningElementUpdatedVisability(bool isVisible)
		{
			// A visible element makes AddCards wait addDelay (0.15 s by default) before the next
			// spawn. An invisible one gives no delay, so off-screen cards appear at once.
			this.spawningCardDelay = isVisible ? this.addDelay : 0.0f;
		}
		/// <summary>
		/// Opens one registered card by closing all the others. The method first hides the carousel
		/// menu, locks dragging and switches the menu state, then drops any pending spawns.
		/// </summary>
		public void ShowCard(CardBase card)
		{
			if (this.closing == true)
			{
				return;
			}

			if (card == null)
			{
				Log.Warning("CardList: ShowCard: Tried to show an invalid card.");
				return;
			}

			if (this.cardsInList.ContainsKey(card.ID) == false)
			{
				Log.Warning("CardList: ShowCard: Tried to show a card that was not within it's registered cards.");
				return;
			}

			CarouselMenu carouselMenu = FindObjectOfType<CarouselMenu>();
			if (carouselMenu)
			{
				carouselMenu.HideMenu(true);
			}

			if (this.rotator)
			{
				this.rotator.preventDrag = true;
			}
			UIManager.ChangeMenuState("CarouselMenuCard");

			this.cardFinishedClosingAction = this.OpenCardIfRestClosed;
			this.cardsToSpawn.Clear();
			// The other IDs close in descending order. For example, with cardsInList {3, 5, 9} and
			// card 5 chosen, the order is {9, 3}.
			int[] remainingCardIDs = this.cardsInList.Keys.Except(new int[] { card.ID }).Reverse().ToArray();
			if (remainingCardIDs.Length > 0)
			{
				this.SetCoroutine(CardListCoroutines.CloseCards, remainingCardIDs);
			}
			else
			{
				// With no other cards to close, no removal would ever trigger the open, so the
				// card opens directly.
				this.OpenCardIfRestClosed();
			}
		}

		public void UpdateTable()
		{
			// A zero-delay Invoke runs later, so several UpdateTable calls in a row lead to a
			// single RepositionTable.
			if (this.IsInvoking("RepositionTable") == false)
			{
				this.Invoke("RepositionTable", 0.0f);
			}
		}
		private void DisableScrollView(bool disable)
		{
			this.scrollView.enabled = !disable;
		}
		/// <summary>
		/// A transform without a rank sorts before one with a rank; two without are equal.
		/// </summary>
		private static int SortByRank(Transform a, Transform b)
		{
			IWithRank iwithRankA = a.gameObject.GetInterfaceInChildren<IWithRank>();
			IWithRank iwithRankB = b.gameObject.GetInterfaceInChildren<IWithRank>();
			if (iwithRankA == null || iwithRankB == null)
			{
				return iwithRankA == iwithRankB ? 0 : iwithRankA == null ? -1 : 1;
			}
			return iwithRankA.rank.CompareTo(iwithRankB.rank);
		}

		/// <summary>
		/// Subscribes to the CardManager column that matches this list and builds the list from it.
		/// Discover and Offers also listen for cards removed from Favorites, so a card that is no
		/// longer a favorite returns to its column. The Experience list shows only the AR menu's
		/// card, with clipping off.
		/// </summary>
		private void Start()
		{
			switch (this.listType)
			{
				case CardColumnType.Discover:
				{
					if (CardManager.HasCardColumn(CardColumnType.Favorites) == true)
					{
						CardManager.favorites.cardRemovedEvent += this.AddCardToListIfCorrectType;
					}
					CardManager.discover.listChangedEvent += this.BuildCardList;
					this.BuildCardList(CardManager.discover);
					break;
				}
				case CardColumnType.Favorites:
				{
					CardManager.favorites.cardAddedEvent += this.AddToList;
					CardManager.favorites.cardRemovedEvent += this.CardStartingToBeRemovedFromList;
					this.BuildCardList(CardManager.favorites);
					break;
				}
				case CardColumnType.Offers:
				{
					if (CardManager.HasCardColumn(CardColumnType.Favorites) == true)
					{
						CardManager.favorites.cardRemovedEvent += this.AddCardToListIfCorrectType;
					}
					CardManager.offers.listChangedEvent += this.BuildCardList;
					this.BuildCardList(CardManager.offers);
					break;
				}
				case CardColumnType.Experience:
				{
					this.panelController.EnableAlphaClip(false);

					ARMenu arMenu = FindObjectOfType<ARMenu>();
					if (arMenu)
					{
						this.AddToList(arMenu.card);
					}

					break;
				}
			}
		}
		/// <summary>
		/// Undoes each subscription from Start, checking that the column still exists before it
		/// reads it from CardManager.
		/// </summary>
		private void OnDestroy()
		{
			switch (this.listType)
			{
				case CardColumnType.Discover:
				{
					if (CardManager.HasCardColumn(CardColumnType.Favorites) == true)
					{
						CardManager.favorites.cardRemovedEvent -= this.AddCardToListIfCorrectType;
					}
					if (CardManager.HasCardColumn(CardColumnType.Discover) == true)
					{
						CardManager.discover.listChangedEvent -= this.BuildCardList;
					}
					break;
				}
				case CardColumnType.Favorites:
				{
					if (CardManager.HasCardColumn(CardColumnType.Favorites) == true)
					{
						CardManager.favorites.cardAddedEvent -= this.AddToList;
						CardManager.favorites.cardRemovedEvent -= this.CardStartingToBeRemovedFromList;
					}
					break;
				}
				case CardColumnType.Offers:
				{
					if (CardManager.HasCardColumn(CardColumnType.Favorites) == true)
					{
						CardManager.favorites.cardRemovedEvent -= this.AddCardToListIfCorrectType;
					}
					if (CardManager.HasCardColumn(CardColumnType.Offers) == true)
					{
						CardManager.offers.listChangedEvent -= this.BuildCardList;
					}
					break;
				}
				case CardColumnType.Experience:
					break;
			}
		}
		/// <summary>
		/// Cards with an Experience are ignored. The type check is exact, so only an OfferCard
		/// itself goes to Offers, and every other type, subclasses of OfferCard included, goes to
		/// Discover.
		/// </summary>
		private void AddCardToListIfCorrectType(CardBase card)
		{
			if (card == null || card.Experience != null)
			{
				return;
			}

			if (this.listType == CardColumnType.Offers && card.GetType() == typeof(OfferCard))
			{
				this.AddToList(card);
			}
			else if (this.listType == CardColumnType.Discover && card.GetType() != typeof(OfferCard))
			{
				this.AddToList(card);
			}
		}
		/// <summary>
		/// Called through ListRoot's event each time a list is added. The index is this list's
		/// position in ListRoot's list sorted by type. For example, index 2 with listOffsetDistance
		/// 1000 places the ViewElement at x = 2000 and names it "2 Offers".
		/// </summary>
		private void ReInit(ListRoot root)
		{
			this.index = root.GetIndexOfListType(this.listType);

			this.baseTransform = NGUITools.FindInParents<ViewElement>(this.transform).transform;
			this.baseTransform.name = this.index.ToString() + " " + this.listType.ToString();
			this.baseTransform.localPosition = Vector3.right * (this.index * root.listOffsetDistance);
		}
		private void Close()
		{
			// Closing is permanent for this list: later adds and shows are ignored while every
			// registered card closes, highest ID first.
			this.closing = true;
			this.cardsToSpawn.Clear();
			this.SetCoroutine(CardListCoroutines.CloseCards, this.cardsInList.Keys.Reverse().ToArray());
		}

		/// <summary>
		/// Stops whichever tracked coroutine is running, by name, and starts the requested one.
		/// Passing None only stops. The args object becomes the coroutine's single parameter, which
		/// is why callers pass an int array for IEnumerable&lt;int&gt;.
		/// </summary>
		private void SetCoroutine(CardListCoroutines coroutine, object args)
		{
			if (this.currentCoroutine != CardListCoroutines.None)
			{
				this.StopCoroutine(this.currentCoroutine.ToString());
			}

			this.currentCoroutine = coroutine;
			if (this.currentCoroutine != CardListCoroutines.None)
			{
				if (args != null)
				{
					this.StartCoroutine(this.currentCoroutine.ToString(), args);
				}
				else
				{
					this.StartCoroutine(this.currentCoroutine.ToString());
				}
			}
		}
		private void BuildCardList(ColumnData columnData)
		{
			if (columnData == null)
			{
				Log.Error("CardList: BuildCardList: Could not find the column data.");
				return;
			}
			// The column data is kept so that a later SwitchToShowAllCards can rebuild from it.
			this.columnData = columnData;
			this.ShowAllCards();
		}
		/// <summary>
		/// Does nothing during a UI transition. For Experience, it steps the AR menu state back by
		/// one instead of rebuilding. Other columns turn clipping and scrolling back on, return to
		/// the carousel menu state and show the menu before rebuilding.
		/// </summary>
		private void SwitchToShowAllCards()
		{
			if (UIManager.Transitioning == true)
			{
				return;
			}

			if (this.listType == CardColumnType.Experience)
			{
				ARMenu arMenu = FindObjectOfType<ARMenu>();
				if (arMenu != null)
				{
					arMenu.state = arMenu.state - 1;
				}
				else
				{
					Log.Error("CardList: ShowAllCards: Was an experince column and couldn't find the ar menu.");
				}
				return;
			}

			this.panelController.EnableAlphaClip(true);

			UIManager.ChangeMenuState("CarouselMenu");

			CarouselMenu carouselMenu = FindObjectOfType<CarouselMenu>();
			if (carouselMenu)
			{
				carouselMenu.HideMenu(false);
			}

			this.ShowAllCards();
		}
		/// <summary>
		/// Cards already in the list are not queued again, because AddCards only spawns branches
		/// that do not exist yet; cards no longer in the column are closed.
		/// </summary>
		private void ShowAllCards()
		{
			if (this.rotator)
			{
				this.rotator.preventDrag = false;
			}

			// A copy, so removing favorites below does not change the column's own card list.
			List<CardBase> allCards = new List<CardBase>(this.columnData.cards);
			if (this.listType == CardColumnType.Discover || this.listType == CardColumnType.Offers)
			{
				// Remove all favorites because they shouldn't be shown.
				if (CardManager.HasCardColumn(CardColumnType.Favorites) == true)
				{
					allCards.RemoveAll(cB => { return CardManager.favorites.Contains(cB); });
				}
			}
			// Cards that left the column (a new stream) leave the list.
			foreach (CardBase stale in this.cardsInList.Values.Where(cB => !allCards.Contains(cB)).ToArray())
			{
				// ToArray above takes a snapshot of the stale cards, because CardRemovedFromList
				// removes entries from cardsInList during this loop.
				this.CardRemovedFromList(stale);
			}
			this.AddToList(allCards.ToArray());
		}
		/// <summary>
		/// Finds the list of the given type and switches the carousel to it.
		/// </summary>
		private static void SwitchToCard(int cardId, CardColumnType type)
		{
			if (UIManager.Transitioning == true)
			{
				return;
			}

			CardList[] foundCardLists = FindObjectsOfType<CardList>();
			for (int i = 0; i < foundCardLists.Length; ++i)
			{
				if (foundCardLists[i].listType != type)
				{
					continue;
				}

				int startingIndex = 0;
				int currentLoopIndex = 0;
				// Counts the existing columns that come before the target in enum order, up to but
				// not including Experience. If the target is the third existing column,
				// startingIndex is 2. For Experience, the loop never matches and startingIndex
				// stays 0.
				for (CardColumnType cardType = CardColumnType.Discover; cardType < CardColumnType.Experience; ++cardType)
				{
					if (CardManager.HasCardColumn(cardType) == false)
					{
						continue;
					}

					if (type == cardType)
					{
						startingIndex = currentLoopIndex;
						break;
					}
					currentLoopIndex += 1;
				}

				ElementSpawner.startingCardColumn = type;

				CarouselMenu carouselMenu = FindObjectOfType<CarouselMenu>();
				if (carouselMenu)
				{
					carouselMenu.HideMenu(false);
				}

				foundCardLists[i].FinishCardSwitch(cardId, startingIndex);
				break;
			}
		}
		private void FinishCardSwitch(int cardId, int startingIndex)
		{
			this.StartCoroutine("ProcessFinishCardSwitch", new object[]{ cardId, startingIndex } );
		}
		/// <summary>
		/// Waits for any UI transition to end, plus one more frame, then unlocks dragging and
		/// rotates to the column. The card is looked up by ID in the Favorites column only. If the
		/// card is found, ShowCard runs after AddCards finishes; if not, nothing is added.
		/// </summary>
		private IEnumerator ProcessFinishCardSwitch(object[] args)
		{
			int cardId = (int)args[0];
			int startingIndex = (int)args[1];

			while (UIManager.Transitioning == true)
			{
				yield return new WaitForEndOfFrame();
			}

			// Wait for that hide to properly finish.
			yield return new WaitForEndOfFrame();

			if (this.rotator)
			{
				this.rotator.preventDrag = false;
			}

			if (this.rotator)
			{
				this.rotator.SwitchToIndex(startingIndex);
			}

			List<CardBase> cards = CardManager.favorites.cards.Where(x => x.ID == cardId).ToList();
			if (cards.Count > 0)
			{
				this.finishedAddCard = () =>
				{
					this.ShowCard(cards[0]);
				};
				this.AddToList(cards.ToArray());
			}
		}
		private void RepositionTable()
		{
			// The Experience list skips table layout.
			if (this.listType != CardColumnType.Experience)
			{
				this.cardTable.Reposition();
			}
		}

		/// <summary>
		/// Waits out any UI transition. For each ID without a branch, it spawns one from the card
		/// prefab, waits frame by frame until the spawned element sets spawningCardDelay, then
		/// waits that many seconds. Cards that already have a branch cost no wait. If SetCoroutine
		/// stops this early, finishedAddCard stays pending until a later AddCards completes.
		/// </summary>
		private IEnumerator AddCards(IEnumerable<int> addingCardIDs)
		{
			while (UIManager.Transitioning == true)
			{
				yield return new WaitForEndOfFrame();
			}

			foreach (int cardID in addingCardIDs)
			{
				string branchName = this.cardInListPrefix + cardID.ToString();
				if (this.HasBranch(branchName) == false)
				{
					// First time spawning must wait on the spawning element to know when to spawn.
					this.SetBranchElements(branchName, CARD_PREFAB_PATH);
					this.spawningCardDelay = null;
					while (this.spawningCardDelay == null)
					{
						yield return null;
					}
					yield return new WaitForSeconds(this.spawningCardDelay.Value);
					this.spawningCardDelay = null;
				}
			}

			if (this.finishedAddCard != null)
			{
				this.finishedAddCard();
				this.finishedAddCard = null;
			}
		}
		/// <summary>
		/// Sorts branches into those to remove at once and those to animate out. The first group
		/// covers an empty branch, a card element with no children, no widget, or a widget that
		/// isn't visible, and these are removed together. Visible cards then close one by one,
		/// closeDelay (0.08 s) apart: three visible cards start closing at 0, 0.08 and 0.16 s.
		/// Missing branches are skipped.
		/// </summary>
		private IEnumerator CloseCards(IEnumerable<int> closingCardIDs)
		{
			List<string> animatingBranchNames = new List<string>();
			List<string> nonAnimatingBranchNames = new List<string>();
			foreach (int id in closingCardIDs)
			{
				string branchName = this.cardInListPrefix + id.ToString();
				Transform branchTransform = this.GetBranchTransform(branchName);

				if (branchTransform == null)
				{
					Log.Warning(string.Format("CardList: CloseCards: Does not have a branch named {0}.", branchName));
					continue;
				}

				if (branchTransform.childCount == 0)
				{
					Log.Warning(string.Format("CardList: CloseCards: Branch is empty {0}.", branchName));
					nonAnimatingBranchNames.Add(branchName);
					continue;
				}

				Transform cardElementTransform = branchTransform.GetChild(0);

				if (cardElementTransform.childCount == 0)
				{
					Log.Warning(string.Format("CardList: CloseCards: Card element is invalid {0}.", branchName));
					nonAnimatingBranchNames.Add(branchName);
					continue;
				}

				Transform internalElementsTransform = cardElementTransform.GetChild(0);

				UIWidget cardWidget = internalElementsTransform.GetComponentInChildren<UIWidget>();

				if (cardWidget == null)
				{
					Log.Warning(string.Format("CardList: CloseCards: Does not have a card widget in the branch named {0}.", branchName));
					nonAnimatingBranchNames.Add(branchName);
				}
				else if (cardWidget.isVisible == false)
				{
					nonAnimatingBranchNames.Add(branchName);
					continue;
				}
				else
				{
					animatingBranchNames.Add(branchName);
				}
			}

			foreach (string branchName in nonAnimatingBranchNames)
			{
				this.SetBranchElementsImmediate(branchName);
			}

			foreach (string animatingCard in animatingBranchNames)
			{
				// need to wait a constant amount, no matter what the animation the card is doing
				this.SetBranchElements(animatingCard);
				yield return new WaitForSeconds(this.closeDelay);
			}
		}

		/// <summary>
		/// Drops the card from cardsInList only. Its branch stays and the count callback does not
		/// fire.
		/// </summary>
		private void CardStartingToBeRemovedFromList(CardBase card)
		{
			if (card == null)
			{
				return;
			}
			this.cardsInList.Remove(card.ID);
		}
		/// <summary>
		/// Closes the card's branch if it exists, forgets the card and reports the new count. If
		/// ShowCard is waiting for the other cards to close, it then retries opening the chosen
		/// one.
		/// </summary>
		private void CardRemovedFromList(CardBase card)
		{
			if (card == null)
			{
				return;
			}

			string branchName = this.cardInListPrefix + card.ID.ToString();
			if (this.HasBranch(branchName) == true)
			{
				this.CloseBranch(branchName);
			}

			this.cardsInList.Remove(card.ID);

			this.shownCardCountChanged(this.cardsInList.Count);
			if (this.cardFinishedClosingAction != null)
			{
				this.cardFinishedClosingAction();
			}
		}
		/// <summary>
		/// Acts only when exactly one card is registered and the list isn't closing. Clearing the
		/// action makes it run once. It also needs exactly one CardElement in its children. After
		/// the card opens, it becomes the starting column, the table is laid out again, and
		/// EnableAlphaClip(false) removes clipping and moves the scroll view back to the origin.
		/// </summary>
		private void OpenCardIfRestClosed()
		{
			if (this.closing == true || this.cardsInList.Count != 1)
			{
				return;
			}
			this.cardFinishedClosingAction = null;

			CardElement[] cardElements = base.GetComponentsInChildren<CardElement>();
			if (cardElements.Length == 0)
			{
				Log.Error("CardList: OpenCardIfRestClosed: Was closing all cards to show one and after closing there where not left registered.");
				return;
			}
			else if (cardElements.Length > 1)
			{
				Log.Error("CardList: OpenCardIfRestClosed: Was closing all cards to show one and after closing there where more than one left.");
				return;
			}

			if (cardElements[0].Open() == true)
			{
				ElementSpawner.startingCardColumn = this.listType;
				if (this.listType != CardColumnType.Experience)
				{
					this.cardTable.repositionNow = true;
					this.cardTable.Reposition();
				}
				this.panelController.EnableAlphaClip(false);
			}
			else
			{
				Log.Error("CardList: OpenCardIfRestClosed: Failed to open card.");
			}
		}
	}
}
