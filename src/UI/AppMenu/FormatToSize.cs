/*
 * Sets the widget to the serialized size, rounding each part up to whole pixels, so 10.2×5 becomes
 * 11×5.
 */
using UnityEngine;

namespace UI.AppMenu
{
	public class FormatToSize :FormatTexture
	{		
		[SerializeField] private Vector2 size = Vector2.one;
		
		public FormatToSize ()
		{
		}
		
		protected override void Format ()
		{ 
			uiTexture.width = (int)Mathf.Ceil(size.x);
			uiTexture.height = (int)Mathf.Ceil(size.y);
		}
	}
}
