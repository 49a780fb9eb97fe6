/*
 * Passes a click on a child collider up to the nearest parent Element by sending it an OnClick
 * message. Awake looks up that target once.
 */
using UnityEngine;

namespace UI.AppMenu.Carousel
{
	public class ElementForwardEvents : MonoBehaviour
	{
		// an object that implements an OnClick method
		private GameObject target = null;

		private void Awake()
		{
			this.target = NGUITools.FindInParents<Element>(this.transform).gameObject;
		}
		private void OnClick()
		{
			if (this.target != null)
			{
				this.target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
