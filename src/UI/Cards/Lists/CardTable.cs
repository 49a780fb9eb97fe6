using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Cards.Lists
{
	/// <summary>
	/// Stacks the active children downwards in sortMethod order, each as tall as the first widget
	/// in it; lays them out again on Reposition or, once, when repositionNow is set.
	/// </summary>
	public class CardTable : MonoBehaviour
	{
		public Comparison<Transform> sortMethod;
		public bool repositionNow;

		private void LateUpdate()
		{
			if(repositionNow)
			{
				Reposition();
			}
		}

		public void Reposition()
		{
			repositionNow = false;

			List<Transform> children = new List<Transform>();
			for(int i = 0; i < transform.childCount; i++)
			{
				Transform child = transform.GetChild(i);
				if(child.gameObject.activeSelf) { children.Add(child); }
			}
			if(sortMethod != null) { children.Sort(sortMethod); }

			float y = 0f;
			foreach(Transform child in children)
			{
				child.localPosition = new Vector3(0f, -y, 0f);
				UIWidget widget = child.GetComponentInChildren<UIWidget>();
				y += widget ? widget.height : 0;
			}
		}
	}
}
