/*
 * A menu button that, when clicked, opens a web page, opens a card column after a network check,
 * or switches the menu view. On enable it hands itself to StandardMenuGenerator, which fills
 * linkView, cardColumnType and webViewSettings from the menu data. While the network check runs,
 * the color collider of every Button is turned off so no second click can start. Both result
 * callbacks turn them back on.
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
namespace Elements
{
#endregion // Namespace

public class Button : NetworkTester
{
	[SerializeField] private UITexture  _iconTexture;
	public UITexture 	iconTexture	{ get { return _iconTexture; } }
	[System.NonSerialized]
    public string 		linkView		= string.Empty;
	[System.NonSerialized]
	public CardColumnType	cardColumnType = CardColumnType.Invalid;
	[System.NonSerialized]
	public WebView.WebViewSettings webViewSettings = 
			WebView.WebViewSettings.GetDefault();

    /// <summary>
    /// Write-only switch over every Button in the scene, this one included. It toggles the collider
    /// of each one's UIButtonColor child, even an inactive one, and skips buttons that have none.
    /// </summary>
    private bool siblingButtons
    {
    	set
    	{
    		var siblings = FindObjectsOfType<Button>();
    		foreach (var sibling in siblings)
    		{
                var widgetColor = sibling.gameObject.GetComponentInChildren<UIButtonColor>(true);
                if (widgetColor)
                {
                    widgetColor.collider.enabled = value;
                }
    		}
    	}
    }
	
	private void OnEnable()
	{ 
		StandardMenuGenerator.SetupButton(this);
	}
	
	private void OnClick()
	{
		// Clicks during a menu transition are dropped.
		if (UIManager.Transitioning)
		{
			return;
		}
		// The settings are published to the web view menu whenever a URL is set. Only external
		// pages are opened here and end the click; otherwise the card column or linkView branch
		// below still runs.
		if (!string.IsNullOrEmpty(webViewSettings.webViewURL))
		{
			WebView.MenuBehavior.webViewSettings = webViewSettings;
			if (WebView.MenuBehavior.webViewSettings.externalWebView)
			{
				// URLs under the streaming assets folder are loaded through IOManager, which
				// passes the result to PresentWebPage as a path and an error. Other URLs go to
				// PresentWebPage directly.
				if (webViewSettings.webViewURL.StartsWith(DeviceData.StreamingAssetsPath))
				{
					IOManager.LocalLoad(webViewSettings.webViewURL, PresentWebPage);
				}
				else
				{
					PresentWebPage(webViewSettings.webViewURL, null);
				}
				return;
			}
		}
		if (cardColumnType > CardColumnType.Invalid && cardColumnType < CardColumnType.NUMBER_OF_CARD_COLUMNS)
		{
        	// Collider switch-off must come before CheckNetwork, since only NetworkSuccess or
        	// NetworkFailed turns the colliders back on.
        	siblingButtons = false;
			Carousel.ElementSpawner.startingCardColumn = cardColumnType;
        	CheckNetwork(NetworkSuccess, NetworkFailed);
		}
		else if (!string.IsNullOrEmpty(linkView))
		{
			UIManager.ChangeMenuState(linkView);
		}
	}

    private void PresentWebPage(string path, string error)
    {
        string openPath = path;
        if (string.IsNullOrEmpty(error))
        {
            // Presentations is called directly only on the main thread. From any other thread the
            // same call is queued through Loom.
            if (System.Threading.Thread.CurrentThread.Name == Utilities.Core.MAIN_THREAD_NAME)
            {
                Utilities.Presentations.PresentWebPage(openPath, string.Empty, GlobalDataKeys.ShareType.NONE, false, string.Empty, string.Empty, string.Empty, string.Empty);
            }
            else
            {
                Loom.QueueOnMainThread(()=>
                    {
                        Utilities.Presentations.PresentWebPage(openPath, string.Empty, GlobalDataKeys.ShareType.NONE, false, string.Empty, string.Empty, string.Empty, string.Empty);
                    });
            }
        }
        else
        {
            Log.Error(string.Format(
                "UI.AppMenu.StandardMenu.Elements.Button: PresentWebPage: LoacalLoad failed with error \"{0}\".", error));
        }
    }

	private void NetworkSuccess()
	{
       	siblingButtons = true;
		// On success the menu moves to linkView, not to a card view. It does so only if no
		// transition is running and the menu is still StandardMenu.
		if (UIManager.Transitioning || UIManager.CurrentState != "StandardMenu")
		{
			return;
		}
		UIManager.ChangeMenuState(linkView);
	}
	
	private void NetworkFailed()
	{
       	siblingButtons = true;
	}
}

public class Header : MonoBehaviour
{	
    private void OnEnable()
    {
        StandardMenuGenerator.SetupHeader(this);
    }
}

#region Namespace
}
}
}
}
#endregion // Namespace
