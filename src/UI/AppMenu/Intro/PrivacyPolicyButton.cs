/*
 * Opens the privacy policy page from UIManager with no share options; at Awake the button hides
 * itself when no policy is set.
 */
using UnityEngine;

namespace UI.AppMenu.Intro
{
	public class PrivacyPolicyButton : MonoBehaviour
	{
		private void Awake()
		{
			if (string.IsNullOrEmpty(UIManager.privacyPolicy))
			{
				base.gameObject.SetActive(false);
			}
		}

		private void OnClick()
		{
			if (!string.IsNullOrEmpty(UIManager.privacyPolicy))
			{
				Utilities.Presentations.PresentWebPage(UIManager.privacyPolicy, string.Empty, GlobalDataKeys.ShareType.NONE);
			}
		}
	}
}
