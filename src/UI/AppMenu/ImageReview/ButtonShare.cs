/*
 * Uploads the reviewed image and opens a share panel with the resulting link. A click disables all
 * review buttons and runs the network check; on success it starts the upload and a 15-second
 * timer. If the timer runs out first, the upload's result is ignored. The buttons are enabled
 * again on network failure, on the upload result, or on timeout.
 */
using System;
using System.Collections;
using UnityEngine;

namespace UI.AppMenu.ImageReview
{
	public class ButtonShare : Button
	{
		/// <summary>
		/// The timer sets this after 15 s, and UploadFinished then drops the late result.
		/// </summary>
		private bool uploadCanceled;
		[SerializeField]
		private string shareTextKey = "shareContent";
		[SerializeField]
		private string shareSubjectKey = "shareSubject";
		private GlobalDataKeys.ShareType shareTypes = GlobalDataKeys.ShareType.FACEBOOK | GlobalDataKeys.ShareType.TWITTER | GlobalDataKeys.ShareType.EMAIL | GlobalDataKeys.ShareType.PINTEREST;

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
			StopAllCoroutines();
		}

		private void OnClick()
		{
			if (base.enabled && !UIManager.Transitioning)
			{
				siblingButtons = false;
				CheckNetwork(StartUpload, NetworkFailed);
			}
		}

		private void NetworkFailed()
		{
			siblingButtons = true;
		}

		private void ShowSharePanel(string url, string mediaUrl)
		{
			Utilities.SharePanels.ShowSharePanelForURL(url, Localization.Localize(shareTextKey), Localization.Localize(shareSubjectKey), shareTypes, null, -1, mediaUrl);
		}

		private void UploadFinished(string url, string mediaUrl, string error)
		{
			// this == null catches a destroyed component, because Unity overloads the comparison.
			if (!(this == null) && !uploadCanceled)
			{
				StopCoroutine("TimeUpload");
				if (string.IsNullOrEmpty(error))
				{
					ShowSharePanel(url, mediaUrl);
				}
				else
				{
					Utilities.Log.Error(string.Format("ButtonShare: UploadFinished: URL: {0} Error: {1}", url, error));
				}
				siblingButtons = true;
			}
		}

		private void StartUpload()
		{
			ReviewBehavior reviewBehavior = UnityEngine.Object.FindObjectOfType<ReviewBehavior>();
			if (reviewBehavior == null)
			{
				Utilities.Log.Error("PhotoButtonShare: StartUpload: Could not locate the photo review.");
				siblingButtons = true;
				return;
			}
			siblingButtons = false;
			uploadCanceled = false;
			StopCoroutine("TimeUpload");
			Identity currentIdentity = ConfigurationManager.CurrentIdentity;
			// Passes the current identity's AppID as text, or null when there is no identity.
			IOManager.UploadScreenShotAtPath(UploadFinished, reviewBehavior.pathToImageFile, (currentIdentity != null) ? currentIdentity.AppID.ToString() : null);
			StartCoroutine("TimeUpload");
		}

		private IEnumerator TimeUpload()
		{
			float currentTime = 0f;
			// The loop also ends if the component is disabled, and in that case the buttons are
			// left as they are.
			while (base.enabled && !uploadCanceled)
			{
				currentTime += Time.deltaTime;
				if (currentTime > 15f)
				{
					uploadCanceled = true;
				}
				yield return new WaitForEndOfFrame();
			}
			if (uploadCanceled)
			{
				siblingButtons = true;
			}
		}
	}
}
