/*
 * Prints the reviewed image, preferring the full-size path, then returns to the previous menu even
 * if the review cannot be found.
 */
using UnityEngine;

namespace UI.AppMenu.ImageReview
{
	public class ButtonPrint : Button
	{
		private void OnClick()
		{
			if (base.enabled && !UIManager.Transitioning)
			{
				ReviewBehavior reviewBehavior = Object.FindObjectOfType<ReviewBehavior>();
				if (reviewBehavior)
				{
					Utilities.Printing.PrintImage(reviewBehavior.PrintImageFile);
				}
				else
				{
					Utilities.Log.Error("ButtonPrint: OnClick: Could not locate the ReviewBehavior to get the path to the image file.");
				}
				ReviewBehavior.ReturnToPreviousMenu();
			}
		}
	}
}
