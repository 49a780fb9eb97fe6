/*
 * Switches the list's panel between a soft-clipped, scrollable mode for a column of cards and an
 * unclipped, fixed mode. CardList uses the fixed mode for an opened card and for the Experience
 * column. The panel and scroll view are fetched on first use and cached.
 */
using UI.Cards.Element;

using UnityEngine;

namespace UI.Cards.Lists
{
	/// <summary>
	/// This class is responcible for setting the UIPanel correctly in differnent scenarios.
	/// </summary>
	[RequireComponent(typeof (UIPanel), typeof (UIScrollView))]
	public class PanelController : MonoBehaviour
	{
		private const float heightOfHeader = 80.0f;
		private const float heightOfColumnText = 100.0f;
		private const float heightOfCancelButton = 224.0f;

		private UIPanel panel
		{
			get
			{
				if (this._panel != null)
				{
					return this._panel;
				}
				return this._panel = base.GetComponent<UIPanel>();
			}
		}
		private UIPanel _panel;

		private UIScrollView scrollView
		{
			get
			{
				if (this._scrollView != null)
				{
					return this._scrollView;
				}
				return this._scrollView = base.GetComponent<UIScrollView>();
			}
		}
		private UIScrollView _scrollView;


		public void EnableAlphaClip(bool value)
		{
			this.panel.cullWhileDragging = value;
			this.panel.clipping = value ? UIDrawCall.Clipping.SoftClip : UIDrawCall.Clipping.None;
			this.scrollView.enabled = value;
			// Turning the mode off puts the scroll view back at its origin. Turning it on moves
			// the content back inside the panel's bounds at once, because true asks for an instant
			// move.
			if (!value)
			{
				this.scrollView.transform.localPosition = Vector3.zero;
			}
			else
			{
				this.scrollView.RestrictWithinBounds(true);
			}
		}
	}
}
