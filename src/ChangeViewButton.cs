/*
 * On click, disables the required UIButton and asks UIManager to switch the menu to changeTo. The
 * AppMenuTransitionFinished handler re-enables the button once a transition ends on some other
 * menu. Awake subscribes and OnDestroy unsubscribes, so a destroyed button is not called back.
 */
using UnityEngine;
using Utilities;

[RequireComponent(typeof(UIButton))]
public class ChangeViewButton : MonoBehaviour
{
	public string changeTo;
	
	private UIButton button;
	
	public ChangeViewButton()
	{
	}

	void Awake()
	{
		button = GetComponent<UIButton>();
		UIManager.AppMenuTransitionFinished += CheckState;
	}

	void OnDestroy()
	{
		UIManager.AppMenuTransitionFinished -= CheckState;	
	}
	
	void OnClick()
	{
		if(UIManager.Transitioning)
		{
			return;
		}
		
		button.isEnabled = false;
		UIManager.ChangeMenuState(changeTo);
	}
	
	private void CheckState(object appMenuStateVar)
	{
		string appMenuState = (string)appMenuStateVar;
		// A finished transition to changeTo itself leaves the button disabled, so it cannot be
		// pressed again while its own menu is showing; a disabled component also skips
		// re-enabling.
		if(enabled && button.isEnabled == false && appMenuState != changeTo)
		{
			button.isEnabled = true;
		}
	}
}
