using UnityEngine;
using System.Collections;

public class MenuStateButtonDelayed : MonoBehaviour
{
	public string menuState;
	public float delay;
	
	public MenuStateButtonDelayed ()
	{
	}
	
	void OnClick ()
	{
		// Stop any delay already in progress.
		StopAllCoroutines ();
		
		// Start a new one.
		StartCoroutine (DelayClick ());
	}
	
	IEnumerator DelayClick ()
	{
		yield return new WaitForSeconds (delay);
		// Unlike MenuStateButton, this does not check for a running transition.
		UIManager.ChangeMenuState (menuState);
	}
}
