using System;
using UnityEngine;

namespace UI.AppMenu.Intro
{
	/// <summary>
	/// One intro page: the elements of its view.
	/// </summary>
	[Serializable]
	public class ViewQueueEntry
	{
		public string[] elements = new string[0];
	}

	/// <summary>
	/// Intro pager: shows one page at a time as a view under this object, and turns to the next or
	/// previous page when a horizontal drag ends more than dragDistance pixels away. It starts
	/// disabled; the first page shows when it is enabled.
	/// </summary>
	public class DraggableViewQueue : MonoBehaviour
	{
		[SerializeField]
		private ViewQueueEntry[] _views = new ViewQueueEntry[0];
		[SerializeField]
		private float dragDistance = 50f;

		private int current = -1;
		private float dragged;
		private ViewTransition transition;

		public ViewQueueEntry[] views
		{
			get { return _views; }
			set { _views = value; }
		}

		private void OnEnable()
		{
			if (current < 0)
			{
				Show(0, ViewTransition.Intent.Immediate);
			}
		}

		/// <summary>
		/// A drag to the left brings the next page, to the right the previous one.
		/// </summary>
		private void OnDrag(DragGesture gesture)
		{
			if (gesture.Phase == ContinuousGesturePhase.Started)
			{
				dragged = 0f;
			}
			dragged += gesture.DeltaMove.x;
			if (gesture.Phase != ContinuousGesturePhase.Ended || Mathf.Abs(dragged) < dragDistance)
			{
				return;
			}

			if (dragged < 0f)
			{
				Show(current + 1, ViewTransition.Intent.Forward);
			}
			else
			{
				Show(current - 1, ViewTransition.Intent.Back);
			}
		}

		/// <summary>
		/// Ignored while disabled (messages still reach a disabled component), while a page turn
		/// runs, and past either end.
		/// </summary>
		private void Show(int index, ViewTransition.Intent intent)
		{
			if (!enabled || transition != null || index < 0 || index >= _views.Length)
			{
				return;
			}
			current = index;
			transition = ViewTransition.Prepare(View.FromElements(_views[index].elements), intent, name);
			transition.on_finished = () => transition = null;
			transition.Play();
		}
	}
}
