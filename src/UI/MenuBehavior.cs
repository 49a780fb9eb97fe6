/*
 * Root of the standard menu. It reports whether the generator holds any groups and opens the AR
 * application state on request. On activation it hides itself and logs an error when there are no
 * groups; otherwise it has the generator spawn its elements.
 */
using UnityEngine;
using Utilities;
using UI.Cards;

#region Namespace
namespace UI
{
namespace AppMenu
{
namespace StandardMenu
{
#endregion // Namespace

public class MenuBehavior : ViewElementBranch
{
	public static bool ShouldShow
	{
		get
		{
            return StandardMenuGenerator.groupCount > 0;
		}
	}
	
	public void OpenAR()
	{		
		UIManager.ChangeApplicationState(ApplicationManager.ApplicationState.AR);
	}

	private void Activate()
	{
		if (!ShouldShow)
		{
			gameObject.SetActive(false);
			Log.Error("UI.AppMenu.StandardMenu.MenuBehavior: Activate: There is no reason we should be opening this menu as there is no elements to show.");
			return;
		}
        StandardMenuGenerator.Instantiate(this);
	}
}

#region Namespace
}
}
}
#endregion // Namespace
