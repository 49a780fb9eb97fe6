/*
 * Removes intro pages whose bit is set in UIManager.introPageFilter, then enables the view queue
 * with the trimmed list.
 */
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
			if (UIManager.introPageFilter != 0)
			{
				List<ViewQueueEntry> shownPages = new List<ViewQueueEntry>();
				for (int i = 0; i < draggableViewQueue.views.Length; i++)
				{
					// Bit i hides page i: a filter of 5 (binary 101) with four pages keeps pages 1
					// and 3. A filter of 0 keeps every page.
					if (((1 << i) & UIManager.introPageFilter) == 0)
					{
						shownPages.Add(draggableViewQueue.views[i]);
					}
				}
				draggableViewQueue.views = shownPages.ToArray();
			}
			draggableViewQueue.enabled = true;
		}
	}
}
