/*
 * Stores showedIntro as 1 in PlayerPrefs when clicked.
 */
using UnityEngine;

namespace UI.AppMenu.Intro
{
	public class ShownIntroButtonSetter : MonoBehaviour
	{
		private void OnClick()
		{
			PlayerPrefs.SetInt("showedIntro", 1);
		}
	}
}
