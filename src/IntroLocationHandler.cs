/*
 * Hides the listed objects at start, then after `time` seconds enables GPS and switches the UI to
 * the configured menu state.
 */
using UnityEngine;
using UI.AppMenu.StandardMenu;

public class IntroLocationHandler : MonoBehaviour {

	public string menuState;
	public GameObject[] hideObjects;
	public float time = 1;

	void Start () {
		foreach (GameObject g in hideObjects) {
			g.SetActive (false);
		}
		Invoke ("OnTimerExpired", time);
	}

	private void OnTimerExpired () {
		Utilities.Core.AllowGPS = true;
		UIManager.ChangeMenuState ( menuState );
	}
}
