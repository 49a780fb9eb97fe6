/*
 * On click, asks UIManager to change to the configured application state, unless a menu view
 * transition is still running.
 */
using UnityEngine;

public class AppStateButton :MonoBehaviour {
	public ApplicationManager.ApplicationState state;
	
	public AppStateButton()
	{
	}

	void OnClick()
	{
		if(UIManager.Transitioning)
		{
			return;
		}
		UIManager.ChangeApplicationState(state);	
	}
}
