/*
 * Base class for the review screen buttons. Each button counts itself in Awake, and in Start it
 * places its grandparent slot so the buttons sit 120 units apart and centered; three buttons get
 * offsets -120, 0 and 120. A zero-delay Invoke resets the shared count after the Starts have run.
 */
using UnityEngine;

namespace UI.AppMenu.ImageReview
{
	public abstract class Button : NetworkTester
	{
		private static int buttonCount;
		private int index;
		private Transform transformCache;

		private void Awake()
		{
			transformCache = base.transform;
			index = buttonCount++;
			ViewElement viewElement = NGUITools.FindInParents<ViewElement>(transformCache);
			if (viewElement == null)
			{
				Utilities.Log.Error("Button: OnEnable: Could not locate parent ViewElement.");
				return;
			}
		}

		private void Start()
		{
			Transform slot = transformCache.parent.parent;
			slot.localPosition = Vector3.right * (120f * index - 120f * (buttonCount - 1) * 0.5f);
			Invoke("ResetCount", 0f);
		}

		private void ResetCount()
		{
			buttonCount = 0;
		}
	}
}
