using System.Collections.Generic;
using UnityEngine;

namespace UI.AppMenu.Intro
{
	[RequireComponent(typeof(DraggableViewQueue))]
	public class IntroPageFilter : MonoBehaviour
	{
		private void OnEnable()
		{
			DraggableViewQueue draggableViewQueue = GetComponent<DraggableViewQueue>();
			if (draggableViewQueue == null)
			{
				Utilities.Log.Error("IntroPageFilter: OnEnable: Could not find the component DraggableViewQueue.");
				return;
			}
			// Each set bit hides a page by its position. A filter of 0b101 drops pages 0 and 2. A
			// value of 0 keeps every page.
			if (UIManager.introPageFilter != 0)
			{
				List<ViewQueueEntry> list = new List<ViewQueueEntry>();
				int i = 0;
				for (int num = draggableViewQueue.views.Length; i < num; i++)
				{
					int num2 = 1 << i;
					if ((num2 & UIManager.introPageFilter) == 0)
					{
						list.Add(draggableViewQueue.views[i]);
					}
				}
				draggableViewQueue.views = list.ToArray();
			}
			// Enabled only after filtering, so the queue never shows hidden pages.
			draggableViewQueue.enabled = true;
		}
	}
}
