/*
 * Sizes the widget to its main texture's pixel width and height, and leaves it untouched while no
 * texture is set.
 */
using UnityEngine;

namespace UI.AppMenu
{
	public class FormatToTextureSize :FormatTexture
	{		
		public FormatToTextureSize ()
		{
		}
		
		protected override void Format()
		{
			if(!uiTexture.mainTexture)
			{
				return;
			}
			uiTexture.width = uiTexture.mainTexture.width;
			uiTexture.height = uiTexture.mainTexture.height;
		}
	}
}
