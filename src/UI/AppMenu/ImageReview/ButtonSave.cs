/*
 * Saves the reviewed image from its loaded path and returns to the previous menu.
 */
using System;
using UnityEngine;

namespace UI.AppMenu.ImageReview
{
	public class ButtonSave : Button
	{
		/// <summary>
		/// Write-only; disables or enables the UIButton on every Button in the scene, this one
		/// included.
		/// </summary>
		private bool siblingButtons
		{
			set
			{
				foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
				{
					UIButton uiButton = button.GetComponent<UIButton>();
					if (uiButton)
					{
						uiButton.isEnabled = value;
					}
				}
			}
		}

		private void OnDisable()
		{
		}

		private void OnClick()
		{
			if (base.enabled && !UIManager.Transitioning)
			{
				SaveImage();
			}
		}

		private void SaveImage()
		{
			ReviewBehavior reviewBehavior = UnityEngine.Object.FindObjectOfType<ReviewBehavior>();
			// All buttons are disabled first, so none can be pressed while the save and the menu
			// change run.
			siblingButtons = false;
			if (reviewBehavior == null)
			{
				Utilities.Log.Error("ButtonSave: Could not locate the photo review.");
			}
			else
			{
				Utilities.Core.SaveImage(reviewBehavior.pathToImageFile);
			}
			ReviewBehavior.ReturnToPreviousMenu();
		}

		/// <summary>
		/// Calls succeedAction at once, so saving goes ahead without a network check.
		/// </summary>
		protected override void CheckNetwork(Action succeedAction, Action failAction)
		{
			succeedAction();
		}
	}
}
