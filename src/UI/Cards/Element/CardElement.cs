using System;
using System.Collections;

using UI.Cards.Element.Buttons;
using UI.Cards.Element.Header;
using UI.Cards.Lists;

using UnityEngine;

using Utilities;

namespace UI.Cards.Element
{
	/// <summary>
	/// Register looks up the "openFlip" clip on this Animation, so the component has to be there.
	/// </summary>
	[RequireComponent(typeof(Animation))]
	public class CardElement : MonoBehaviour, IWithRank
	{
		/// <summary>
		/// Marks an element that has no card ID.
		/// </summary>
		public const int invalidCardElementID = -1;

		Transform parentTransform = null;
		UIWidget internalWidget = null;
		CardList cardList = null;
		Action<CardBase> cardRemovedMethod = null;
		// Used to hide the element
		public Action closeMethod = null;
		// The flip animation to active
		AnimationState openFlipAnimationState = null;
		// The actual situation in game 
		CardContentController contentController = null;
		bool closing = false;
		bool destroy = false;
		// Reset in case stopped by collision
		bool frozeAnimation = false;
		CardTable cardTable = null;
		UIWidget widget = null;

		public int rank
		{
			get
			{
				return (card != null && card.Rank.HasValue) ? card.Rank.Value : -1;
			}
		}

		public CardBase card { get; private set; }

		public Animation animation { get; private set; }

		/// <summary>
		/// Show the card with the animations
		/// </summary>
		/// <returns><c>true</c>, if content was loaded, <c>false</c> otherwise.</returns>
		public bool Open()
		{
			closing = false;
			return LoadContent();
		}

		/// <summary>
		/// Tells the list its card is gone and makes the table lay out again without this element.
		/// </summary>
		void OnDestroy()
		{
			if (cardRemovedMethod != null && card != null)
			{
				cardRemovedMethod(card);
			}

			if (cardTable != null)
			{
				cardTable.repositionNow = true;
			}
		}

		void SetupViewsToShowCard()
		{
			cardList.ShowCard(card);
		}

		void ForwardMessageToChildren(string methodName)
		{
			// SendMessageOptions.RequireReceiver causes error if null
			gameObject.BroadcastMessage(methodName, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// Returns false without playing any animation if no content controller was found during
		/// Register.
		/// </summary>
		bool LoadContent()
		{
			if (!contentController)
			{
				Utilities.Log.Error("CardElement: LoadContent: Did not have contentController set.");
				return false;
			}

			return contentController.Load(LoadFinished);
		}

		/// <summary>
		/// Links this element to its list slot, or destroys it if the list, the parent or the card
		/// is missing.
		/// </summary>
		void Register()
		{
			parentTransform = transform.parent;
			animation = GetComponent<Animation>();
			openFlipAnimationState = animation["openFlip"];
			internalWidget = transform.GetChild(0).GetComponent<UIWidget>();
			cardList = NGUITools.FindInParents<CardList>(parentTransform);

			if (cardList == null)
			{
				Log.Warning(string.Format("CardElement: Register: Invalid cardList on {0}.", this.name));
				// The name is cleared before the deferred Destroy, so lookups by name no longer
				// find it this frame.
				this.gameObject.name = string.Empty;
				Destroy(this.gameObject);
				return;
			}

			if (parentTransform == null)
			{
				Log.Warning(string.Format("CardElement: Register: Invalid parentTransform on {0}.", this.name));
				this.gameObject.name = string.Empty;
				Destroy(this.gameObject);
				return;
			}

			Action<int,CardColumnType> switchCard = null;

			CardState state;
			CardBase registeredCard;

			// The slot index is parsed from the parent's name after the list prefix; any other
			// parent name makes int.Parse throw.
			cardList.Register(int.Parse(parentTransform.name.Remove(0, cardList.cardInListPrefix.Length)),out state, out registeredCard,out cardRemovedMethod, out closeMethod, out headerCanOpenCard, out switchCard);
			card = registeredCard;

			if (card == null)
			{
				this.gameObject.name = string.Empty;
				Destroy(this.gameObject);
				return;
			}

			var panel = GetComponent<UIPanel>();

			// remove all widgets from the panel
			var widgets = panel.widgets;

			foreach (var w in widgets)
			{
				panel.RemoveWidget(w);
			}

			// Destroy the panel and rigidbody comoponents as they are not longer needed, containers now handle this
			Destroy(panel);
			Destroy(GetComponent<Rigidbody>());

			// Activate header
			var header = GetComponentInChildren<CardHeader>();

			if (header)
			{
				Action<CardState> componentsStateSwitch;
				header.Initialize(card, SetupViewsToShowCard, AnimateFlip, headerCanOpenCard, Close, out componentsStateSwitch);
				// Removing before adding keeps a handler from being subscribed twice if Register
				// runs again.
				stateSwitch -= componentsStateSwitch;
				stateSwitch += componentsStateSwitch;
			}
			else 
			{
				Log.Warning("CardElement: Activate: Could not locate CardHeader to initialize.");
			}

			// Activate content controller
			contentController = GetComponentInChildren<CardContentController>();

			if (contentController)
			{
				Action<CardState> componentsStateSwitch;
				contentController.Initialize(card, animation, Close, out finishOpeningContent, out animateContent, out componentsStateSwitch);
				stateSwitch -= componentsStateSwitch;
				stateSwitch += componentsStateSwitch;
			}
			else
			{
				Log.Warning("CardElement: Activate: Could not locate CardContentController to initialize.");
			}

			var cardButtons = GetComponentInChildren<CardSubButtons>();

			// Activate sub buttons
			if (cardButtons)
			{
				Action<CardState> componentsStateSwitch;
				cardButtons.Initialize(card, Close, out componentsStateSwitch,switchCard);
				stateSwitch -= componentsStateSwitch;
				stateSwitch += componentsStateSwitch;
			}
			else
			{
				Log.Warning("CardElement: Activate: Could not locate CardSubButtons to initialize.");
			}

			// Get the table
			cardTable = NGUITools.FindInParents<CardTable>(parentTransform);

			if (cardTable != null)
			{
				cardTable.repositionNow = true;
			}
			else
			{
				Log.Error("UI.Cards.Element.CardElement: Register: Failed to find the table in parent.");
			}

			// Setup list header scroll view
			var scrollView = NGUITools.FindInParents<UIScrollView>(parentTransform);

			UIDragScrollView[] dragScrollViews = gameObject.GetComponentsInChildren<UIDragScrollView>(true);

			foreach (var item in dragScrollViews)
			{
				item.scrollView = scrollView;
				item.enabled = true;
			}

			// Setup organizing widgets
			var panelToAddWidget = scrollView.GetComponent<UIPanel>();

			widget = GetComponent<UIWidget>();
			widget.panel = panelToAddWidget;
			panelToAddWidget.AddWidget(widget);
			panelToAddWidget.SortWidgets();

			// Put card into its original state
			stateSwitch(CardState.None);

			if (state == CardState.Front){
				Open();
			}

			StopCoroutine("UpdatedVisablity");
			StartCoroutine("UpdatedVisablity");
		}

		/// <summary>
		/// Waits two frames so the widget's visibility has settled before the list reads it.
		/// </summary>
		IEnumerator UpdatedVisablity()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			if (cardList != null) cardList.SpawningElementUpdatedVisability(internalWidget.isVisible);
		}

		/// <summary>
		/// Will animate open the card if string passed is null or empty.
		/// Will log error otherwise and still animate open.
		/// </summary>
		/// <param name="error">Error.</param>
		void LoadFinished(string error)
		{
			if (string.IsNullOrEmpty(error))
			{
				AnimateOpen();
			}
			else
			{
				Log.Error(string.Format("CardElement: LoadFinished: Received error \"{0}\".", error));
				AnimateOpen();
			}
		}

		/// <summary>
		/// Starts updating the table during animations
		/// 
		/// </summary>
		void StartUpdatingTable()
		{
			StopCoroutine("UpdateTable");
			StartCoroutine("UpdateTable");
		}

		/// <summary>
		/// Keeps the list laid out while the card animates, then once more after it stops.
		/// </summary>
		IEnumerator UpdateTable()
		{
			while (animation == null)
			{
				yield return new WaitForEndOfFrame();
			}

			while (animation.isPlaying)
			{
				yield return new WaitForEndOfFrame();
				cardList.UpdateTable();
			}

			yield return new WaitForEndOfFrame();
			cardList.UpdateTable();
		}

		/// <summary>
		/// Pause animations
		/// </summary>
		void FreezeOpenFlipAnimation(float time)
		{
			openFlipAnimationState.enabled = false;

			frozeAnimation = true;

			// if animating to a speed > 0 and we were just at an equal or greater time, reverse time first
			bool addMillisecond = (openFlipAnimationState.speed > 0 && openFlipAnimationState.time > time) ||	// for forward
									(openFlipAnimationState.speed < 0 && openFlipAnimationState.time < time);// for reverse

			// Setup our next pause time, it adds a millisecond
			float pauseTime = time + (openFlipAnimationState.speed > 0 ? .01f : -.01f);

			// if we need to add a millisecond, fake the direction opposite of intent, setting the animation to proper state
			if (addMillisecond) openFlipAnimationState.speed *= -1;
			openFlipAnimationState.time = pauseTime;

			gameObject.SampleAnimation(openFlipAnimationState.clip, time);

			// set the speed back correctly	
			if (addMillisecond) openFlipAnimationState.speed *= -1;
		}

		/// <summary>
		/// Reached going backwards: the card is closed, and it is destroyed if Close asked for
		/// that.
		/// </summary>
		void BeginningOfOpenToFlip()
		{
			// if we cleared the animation because a ball hit it, don't change states
			if (frozeAnimation) return;

			// if in reverse
			if (openFlipAnimationState.speed < 0)
			{
				stateSwitch(CardState.None);

				if (closeMethod != null)
				{
					closeMethod();
				}

				if (destroy)
				{
					gameObject.name = string.Empty;
					Destroy(gameObject);
				}
			}
		}

		void OpenToFlip()
		{
			// if we cleared the animation because a ball hit it, don't change states
			if (frozeAnimation) return;

			// if forward,  stop if we are fully open
			if (openFlipAnimationState.speed > 0)
			{
				// Going forward, the clip pauses at 1/6 s with the card fully open, then the
				// content finishes opening.
				FreezeOpenFlipAnimation(1/6f);
				finishOpeningContent();
			}
				// if we are not coming from the card table
			else if (!closing)
			{
				// Going in reverse but not closing: turns forward again and pauses at the open
				// pose, so the flip back stops there.
				openFlipAnimationState.speed = 1;
				FreezeOpenFlipAnimation(1/6f);
			}
		}

		void FlipHalfDone()
		{
			// if we cleared the animation because a ball hit it, don't change states
			if (frozeAnimation) return;

			// At the middle of the flip, the faces swap to the side that is now showing.
			stateSwitch(openFlipAnimationState.speed > 0 ? CardState.Back : CardState.Front);
		}

		void FlipEnd()
		{
			// if we cleared the animation because a ball hit it, don't change states
			if (frozeAnimation) return;

			// if forward, go to card table
			if (openFlipAnimationState.speed > 0)
			{
				// The clip pauses at its end with speed -1, so the next flip plays back to the
				// front.
				FreezeOpenFlipAnimation(openFlipAnimationState.length);
				openFlipAnimationState.speed = -1;
			}
		}

		void AnimateOpen()
		{
			stateSwitch(CardState.Front);
			openFlipAnimationState.normalizedTime = 0.0f;
			openFlipAnimationState.speed = 1;
			openFlipAnimationState.weight = 1;

			// Reset in case stopped by collision
			frozeAnimation = false;

			openFlipAnimationState.enabled = true;

			animateContent();
		}

		void AnimateFlip()
		{
			// Reset in case stopped by collision
			frozeAnimation = false;

			openFlipAnimationState.enabled = true;
		}

		/// <summary>
		/// Plays the open-flip clip backwards; BeginningOfOpenToFlip finishes the close when it
		/// reaches the start.
		/// </summary>
		void Close(bool destroy)
		{
			this.destroy = destroy;

			closing = true;

			// Wont see animation since we aren't making the object active again until we show front
			// Send animation to reverse
			openFlipAnimationState.speed = -1;

			// Reset in case stopped by collision
			frozeAnimation = false;

			openFlipAnimationState.enabled = true;

			animateContent();
		}

		/// <summary>
		/// Empty defaults, so calls are harmless before the content controller and header supply
		/// their own.
		/// </summary>
		Action animateContent = () =>
		{

		};

		Action finishOpeningContent = () =>
		{

		};

		Func<bool> headerCanOpenCard = () =>
		{
			return false;
		};

		event Action<CardState> stateSwitch = (CardState cs) =>
		{

		};
	}
}
