using System;
using System.Collections;

using UI.Cards.Element;

using UnityEngine;

namespace UI.Cards.Element
{
	/// <summary>
	/// Placeholder shown while a list has no cards; its rank is fixed so the table can order it
	/// apart from card elements.
	/// </summary>
	public class EmptyCardElement : MonoBehaviour, IWithRank
	{

		/// <summary>
		/// Kept apart from invalidCardElementID (-1).
		/// </summary>
		public const int emptyCardID = -2;

		[SerializeField]
		UILocalize uiLocalize = null;
		/// <summary>
		/// The object holding all the elements.
		/// </summary>
		[SerializeField]
		GameObject elementsGo = null;

		Transform transformCache = null;
		AnimationState showAnimState = null;

		Action updateTableAction = null;

		bool shouldShow = false;

		public int rank
		{
			get
			{
				return emptyCardID;
			}
		}

		/// <summary>
		/// Gives the list a callback to report the shown card count.
		/// </summary>
		public void Initialize (string localizationKey, Action updateTableAction,out Action<int> shownCardCountChanged)
		{
			uiLocalize.key = localizationKey;
			uiLocalize.Localize();
			this.updateTableAction = updateTableAction;
			shownCardCountChanged = ShownCardCountChanged;
		}

		void OnEnable ()
		{
			// make sure we stay put whenever we are enabled
			transformCache = transform;
			// Resets x to 0 so the placeholder stays centred each time it is enabled.
			transformCache.localPosition = new Vector3 (0, transformCache.localPosition.y, transformCache.localPosition.z);

			// show with animation, if we should be shown
			StartShowing();
		}

		/// <summary>
		/// Starts showing if that is our full intent
		/// Will probably have zero count when spawned
		/// </summary>
		void StartShowing ()
		{
			if (gameObject.activeInHierarchy){
				StopCoroutine("Show");
				StartCoroutine ("Show");
			}
		}

		/// <summary>
		/// Waits until the UI transition has finished so the show animation is not played while a
		/// tab is still switching.
		/// </summary>
		IEnumerator Show ()
		{
			shouldShow = true;

			// let gui manager setteled down after a tab is clicked on and this object activated
			// This stops us from animating this when it is not needed
			while (UIManager.Transitioning) {
				yield return new WaitForEndOfFrame ();
			}

			Animate (true);
		}

		/// <summary>
		/// Prepares the animation based on the speed provided
		/// </summary>
		/// <param name="forward">speed</param> 
		void Animate (bool forward)
		{
			// This can loose null reference if initialize method is not called first
			if (showAnimState == null) {
				showAnimState = animation ["show"];
				showAnimState.enabled = true;
			} else {
				showAnimState.enabled = true;
			}

			// If the elements are hidden, the clip restarts from its beginning instead of where it
			// last stopped.
			if (!elementsGo.activeSelf){
				showAnimState.time = 0f;
			}

			showAnimState.weight = 1;
			// Negative speed plays the show clip backwards to hide the placeholder.
			showAnimState.speed = forward ? 1: -1;
			// Callback to update table after animation completes
			StartUpdatingTable ();
		}

		/// <summary>
		/// Triggered when the card count changed.
		/// </summary>
		/// <param name="count">Count.</param>
		void ShownCardCountChanged (int count)
		{
			// Only a change between zero and non-zero cards starts an animation; repeated counts
			// do nothing.
			bool shouldShow = count == 0;
			if (shouldShow != this.shouldShow) {
				if (shouldShow) {
					this.shouldShow = shouldShow;
					StartShowing();
				} else {
					this.shouldShow = shouldShow;
					Animate (this.shouldShow);
				}
			}
		}

		/// <summary>
		/// Starts updating the table during animations
		/// 
		/// </summary>
		void StartUpdatingTable ()
		{
			// Coroutines cannot start on an inactive object, so nothing runs while this one is
			// hidden.
			if (gameObject.activeInHierarchy){
				StopCoroutine("UpdateTable");
				StartCoroutine ("UpdateTable");
			}
		}

		IEnumerator UpdateTable ()
		{
			while (animation == null) {
				yield return new WaitForEndOfFrame ();
			}

			while (animation.isPlaying) {
				yield return new WaitForEndOfFrame ();
				updateTableAction ();
			}

			yield return new WaitForEndOfFrame ();
			updateTableAction ();
		}

		/// <summary>
		/// Hides the elements when the clip is going backwards and shows them when it goes forward,
		/// then relays out the table.
		/// </summary>
		void ActivateDisableElements ()
		{
			elementsGo.SetActive(showAnimState.speed > 0);
			updateTableAction ();
		}   
	}
}
