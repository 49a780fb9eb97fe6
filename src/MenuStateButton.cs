/*
 * On click, asks UIManager to switch to the named menu state, unless a transition is running.
 */
using UnityEngine;

public class MenuStateButton : MonoBehaviour
{
	public string menuState;
	
	public MenuStateButton()
	{
	}
	
	void OnClick()
	{
		if(UIManager.Transitioning)
		{
			return;
		}
		UIManager.ChangeMenuState(menuState);
	}
}
