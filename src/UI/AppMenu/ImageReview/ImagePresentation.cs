/*
 * Shows the review texture each time the panel is enabled, sized to fit. A missing review, a
 * missing texture or a zero height each log an error and return to the previous menu; the height
 * check keeps the aspect ratio from dividing by zero.
 */
using System;
using UnityEngine;

namespace UI.AppMenu.ImageReview
{
	[RequireComponent(typeof(UIPanel))]
	public class ImagePresentation : MonoBehaviour
	{
		[SerializeField]
		private UITexture uiTexture;
		private UIPanel panel;

		private void OnEnable()
		{
			panel = GetComponent<UIPanel>();
			ReviewBehavior reviewBehavior = UnityEngine.Object.FindObjectOfType<ReviewBehavior>();
			if (reviewBehavior == null)
			{
				Utilities.Log.Error("ImagePresentation: OnEnable: ReviewBehavior could not be found.");
				ReviewBehavior.ReturnToPreviousMenu();
			}
			else if (reviewBehavior.texture == null)
			{
				Utilities.Log.Error("ImagePresentation: OnEnable: ReviewBehavior texture was not valid.");
				ReviewBehavior.ReturnToPreviousMenu();
			}
			else if (reviewBehavior.texture.height == 0)
			{
				Utilities.Log.Error("ImagePresentation: OnEnable: ReviewBehavior texture had a height of 0, could not determine aspect ratio.");
				ReviewBehavior.ReturnToPreviousMenu();
			}
			else
			{
				uiTexture.mainTexture = reviewBehavior.texture;
				float aspectRatio = (float)reviewBehavior.texture.width / reviewBehavior.texture.height;
				// Portrait images take 75% of the panel height and landscape or square ones take
				// 75% of its width, with the other side following the ratio. A 1000 by 2000
				// texture in a panel 1536 high gets height 1152 and width 576.
				if (reviewBehavior.texture.width < reviewBehavior.texture.height)
				{
					uiTexture.height = (int)(panel.height * 0.75f);
					uiTexture.width = (int)(uiTexture.height * aspectRatio);
				}
				else
				{
					uiTexture.width = (int)(panel.width * 0.75f);
					uiTexture.height = (int)(uiTexture.width / aspectRatio);
				}
			}
		}
	}
}
