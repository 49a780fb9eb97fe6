/*
 * Drives which UI views are shown for each menu state. Application states arrive through
 * HandleChangedApplicationState, and UpdateView maps each one to a menu state name. The State
 * setter looks that name up in the menuStates table from Init, adjusts the background camera and
 * starts a ViewTransition on the "Element Root" object; when the transition finishes,
 * ViewChangeFinished clears it and raises AppMenuTransitionFinished. Static members reach the
 * single instance set in Init and cleared in DoDestroy, return defaults or do nothing before that,
 * and DoAfterInit queues work until Init. The class also switches the separate experience UI root
 * and draws a debug menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities;
using System.Reflection;

public class UIManager : ConfigurationBase
{
	public delegate void ApplyConfiguration(string localConfigurationPath = null);
	public delegate void ChangeState(ApplicationManager.ApplicationState newState);

	/// <summary>
	/// Set through SetApplicationChangeDelegate; ChangeApplicationState calls it directly, so it
	/// must be set before any application state change is requested.
	/// </summary>
	private ChangeState stateChange;
	private ApplicationManager.ApplicationState currentState;

	public void SetApplicationChangeDelegate (ChangeState stateChange)
	{
		this.stateChange = stateChange;
	}
	
    public static void ChangeApplicationState (ApplicationManager.ApplicationState newState)
	{
		if (instance != null)
		{
			instance.stateChange(newState);
		}
	}
	
	/// <summary>
	/// The new state is stored, and oldState is passed on to UpdateView, which switches only on the
	/// new state.
	/// </summary>
	public void HandleChangedApplicationState (ApplicationManager.ApplicationState oldState, ApplicationManager.ApplicationState currentState)
	{
		this.currentState = currentState;
		UpdateView(oldState, this.currentState);
	}

	public static string[] GetMenuState (string key)
	{
		if (instance != null)
		{
			// Returns a copy of the configured element names. An unknown key throws
			// KeyNotFoundException, and before Init the result is an empty array.
			return instance.menuStates[key].ToArray();
		}
		return new string[0];
	}

	public const string MENU_STATE_NONE = "None";
	public const string MENU_STATE_INTRO = "Intro";
    public const string MENU_STATE_STANDARDMENU = "StandardMenu";
	public const string MENU_STATE_CARD = "Card";
    public const string MENU_STATE_SPLASH = "Splash";	
	public const string MENU_STATE_AR_MENU_CARD = "ARMenuCard";
    public const string MENU_STATE_FAVORITES = "Favorites";
	public const string MENU_STATE_OFFERS = "Offers";
	public const string MENU_STATE_INTRO2 = "IntroWithoutLocation";
	public const string MENU_STATE_AR = "AR";
	public const string MENU_STATE_TRACKING = "Tracking";
	public const string MENU_STATE_STREAM = "Stream";
	public const string MENU_STATE_REVIEW_PHOTO = "ReviewPhoto";
	public const string MENU_STATE_REVIEW_PRINT = "ReviewPrint";
	public const string MENU_STATE_SHOW_PHOTO = "ShowPhoto";
	public const string MENU_STATE_SHOW_PRINT = "ShowPrint";
	public const string MENU_STATE_CAROUSEL = "CarouselMenu";
	public const string MENU_STATE_CAROUSEL_CARD = "CarouselMenuCard";

	public const string MENU_STATE_WEB_VIEW = "WebView";
	public const string MENU_STATE_OPEN_MENU_BUTTON = "OpenMenuButton";
	public const string MENU_STATE_EMPTY = "Empty";
	
	public const string MAIN_MENU_KEY = "Menu";
	public const string STREAM_MENU_KEY = "Stream";
	public const string FAVORITES_MENU_KEY = "Favorites";
	public const string OFFERS_MENU_KEY = "Offers";
	public const string BACKGROUND_MENU_KEY = "Panda";
	/// <summary>
	/// PlayerPrefs key read to decide whether the intro has been seen; a missing key reads as 0,
	/// meaning not seen.
	/// </summary>
	public const string INTRO_SHOWN_KEY = "showedIntro";
	public const string AR_MENU_KEY = "4D";
	
	public const string INTRO_MENU_KEY = "Intro 1";
	public const string INTRO_CONTROLLER_MENU_KEY = "Intro Sequence Controller";
	
	private DebugMenu debugMenu = new DebugMenu();
	
	/// <summary>
	/// Starts as None rather than empty, because the State setter refuses any change while the
	/// current state is null or empty.
	/// </summary>
	private string menuState = MENU_STATE_NONE;
	
	private string introState = MENU_STATE_INTRO;
	private string splashState = MENU_STATE_SPLASH;
	private string mainmenuState = MENU_STATE_STANDARDMENU;
	
	/// <summary>
	/// Menus that keep the background camera's current culling mask; splash gets its own layer and
	/// every other menu gets mask 0.
	/// </summary>
	private static readonly HashSet<string> menusWithBackgroundCameraFeed = new HashSet<string> (new string[] {
		MENU_STATE_AR,
		MENU_STATE_AR_MENU_CARD,
		MENU_STATE_REVIEW_PHOTO,
		MENU_STATE_SHOW_PHOTO,
		MENU_STATE_REVIEW_PRINT,
		MENU_STATE_SHOW_PRINT,
		MENU_STATE_EMPTY,
		MENU_STATE_OPEN_MENU_BUTTON,
	});

	/// <summary>
	/// Static, so the splash is shown at most once per run even if the manager is destroyed and
	/// initialized again.
	/// </summary>
	private static bool hasShownSplash = false;	
	/// <summary>
	/// Cleared on application quit, after which the experience root accessors return null or do
	/// nothing.
	/// </summary>
	private static bool appRunning = true;
	
	/// <summary>
	/// Starts with an empty handler so ViewChangeFinished can raise it without a null check.
	/// </summary>
	private static event Action<string> appMenuTransitionFinished = delegate {};
	public static event Action doAfterInit = null;
	
	public static event Action<string> AppMenuTransitionFinished
	{
		add
		{
			// Removing first means a handler added twice is still called once; a null handler is
			// ignored.
			if (value != null)
			{
				appMenuTransitionFinished -= value;
				appMenuTransitionFinished += value;
			}
		}
		remove
		{
			appMenuTransitionFinished -= value;
		}
	}
	
	private static ViewTransition activeUIRootTransition = null;
	private static GameObject elementRoot = null;
	
	private ApplicationManager.ApplicationState lastAppState;
	private string lastState;

	private static UIManager instance;
	/// <summary>
	/// True from the start of a root view transition until its finished callback; buttons use it to
	/// ignore clicks in the meantime.
	/// </summary>
	public static bool Transitioning
	{
		get
		{
			return activeUIRootTransition != null;
		}
	}
	
	#region State Delegation
	
	private Dictionary<string, List<string>> menuStates;
	private bool changeImmediately;
	
	public string State
	{
		get
		{
			return menuState;
		}
		protected set
		{
			// A change is applied only when the current state is set, the new name differs and
			// menuStates has an entry for it. Other names are ignored, so ChangeMenuState with an
			// unknown name, or the empty string from GetMenuApplicationState, leaves the view
			// unchanged.
			if(String.IsNullOrEmpty(menuState) == false && menuState != value && menuStates.ContainsKey(value))
			{
				menuState = value;
				
				if (!hasShownSplash && menuState == MENU_STATE_SPLASH)
					hasShownSplash = true;
				
				SetCameraFeed(menuState);
                UpdateView(menuStates[menuState].ToArray(),changeImmediately);
				// changeImmediately applies to one change only and is reset after it.
				changeImmediately = false;
			}
		}
	}
	
	void SetCameraFeed(string menuState)
	{
		if(ApplicationManager.BackgroundCamera != null)
		{
			if(menuState == MENU_STATE_SPLASH)
			{
				// Splash renders only the background camera layer; the shift turns the layer index
				// into a mask bit, so layer 8 gives 256.
				ApplicationManager.BackgroundCamera.cullingMask = 1 << LayerMask.NameToLayer(GlobalDataKeys.Layers.BACKGROUND_CAMERA_LAYER);
			}
			else if(menusWithBackgroundCameraFeed.Contains(menuState) == false)
			{
				ApplicationManager.BackgroundCamera.cullingMask = 0;
			}
		}
	}
	
	public static string GetState()
	{
		if(instance != null)
		{
			return instance.menuState;
		}
		return String.Empty;
	}
	
	public static string CurrentState
	{
		get
		{
			if(instance == null)
			{
				return String.Empty;
			}
			return instance.State;
		}
	}
    #endregion
	
	//these are to facilitate queuing the use of UIManager before init
	public static void DoAfterInit (Action action)
	{
		// Runs the action at once when an instance exists, otherwise queues it until Init; DeInit
		// drops anything still queued.
		if(action != null)
		{
			if(instance != null)
			{
				action();
			}
			else 
			{
				doAfterInit += action;
			}			
		}
	}
	
	private void UpdateView (ApplicationManager.ApplicationState newState)
	{
		UpdateView(ApplicationManager.ApplicationState.None, newState);			
	}
	
	private void UpdateView (ApplicationManager.ApplicationState oldState, ApplicationManager.ApplicationState newState)
	{
		// Menu picks intro, splash or main menu through GetMenuApplicationState. ReInit destroys
		// this manager, AR selects the AR menu, and any other state selects None.
		switch (newState)
		{
		case ApplicationManager.ApplicationState.Menu:
			State = GetMenuApplicationState();
			break;
		case ApplicationManager.ApplicationState.ReInit:
			Destroy();
			break;
		case ApplicationManager.ApplicationState.AR:
			State = MENU_STATE_AR;
			break;
		default:
			State = MENU_STATE_NONE;
			break;
		}
		
		// Outside AR and Tracking the experience root is emptied, so experience UI does not stay
		// visible over a menu.
		if(State != MENU_STATE_AR && State != MENU_STATE_TRACKING)
		{
			UpdateExperienceView(new GameObject[0]);
		}
	}
	
	public static void ChangeMenuState(string newState)
	{
		// Ignored before Init and when the state is already current.
		if(instance != null && newState != instance.State)
		{
			instance.State = newState;
		}
	}
	
	public void Init(Dictionary<string, List<string>> states, string introState, bool introEnabled, string splashState, bool splashEnabled, 
		string mainmenuState, bool forceIntro, int introPageFilter, string privacyPolicy)
	{
		Status = ObjectStatus.Init;
		// The instance is set before queued actions run so their static calls reach this manager.
		instance = this;
		
		if(doAfterInit != null)
        {
            doAfterInit();
            doAfterInit = null;
        }
       
        menuStates = states;
    
        Status = ObjectStatus.Active;
		this.introState = introState;
		this.introEnabled = introEnabled;
		this.splashState = splashState;
		UIManager.splashEnabled = splashEnabled;
		this.mainmenuState = mainmenuState;
		
		this.forceIntro = forceIntro;
		// Stored statically so the values can be read without an instance.
		UIManager.introPageFilter = introPageFilter;
		UIManager.privacyPolicy = privacyPolicy;
		
		// Removed again by DeInit, on quit or on destroy.
		ApplicationManager.DoOnApplicationQuit += DoOnApplicationQuit;
	}
	
	void DeInit()
	{
		doAfterInit = null;
		ApplicationManager.DoOnApplicationQuit -= DoOnApplicationQuit;
	}
	
	void DoOnApplicationQuit()
	{
		appRunning = false;
		DeInit();
	}
    
	protected override bool DoDestroy()
	{
		// Static calls are dropped until the next Init instead of reaching the destroyed manager.
		if(instance == this) { instance = null; }
		DeInit();
		debugMenu.Destroy();
		return true;
	}
	
	public void SetReloadConfigurationDelegate(Action configurationReload)
	{
		debugMenu.SetReloadConfigurationDelegate(configurationReload);
	}
	
	public void SetApplyConfigurationDelegate(ApplyConfiguration configurationApply)
	{
		debugMenu.SetApplyConfigurationDelegate(configurationApply);
	}
	
	private bool introEnabled;
	
	private bool forceIntro = false;

	public static bool IntroEnabled
	{
		// Before Init the intro counts as enabled.
		get { return instance != null ? instance.introEnabled : true; }
	}
	
	public static bool splashEnabled
	{
		get;
		private set;
	}
	
	public static int introPageFilter
	{
		get;
		private set;
	}
	
	public static string privacyPolicy
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Picks the menu for the Menu application state. The intro is considered only while the state
	/// is None; it is shown when intro is enabled and either its PlayerPrefs flag is 0 or
	/// forceIntro is set, and with intro disabled GPS is allowed at once. Next, the splash appears
	/// once if it is enabled and configured. When the main menu is the standard menu and that menu
	/// should not show, the splash is returned if enabled; otherwise the app is switched to AR and
	/// an empty string comes back, which the State setter ignores. Example: intro off, splash on
	/// but already shown, standard menu shown, so the result is mainmenuState.
	/// </summary>
	private string GetMenuApplicationState()
	{		
		//show intro on first app run or force it with hard flag_enableIntro 
		if(State == MENU_STATE_NONE)
		{
			if(introEnabled)
			{				
				if(PlayerPrefs.GetInt(INTRO_SHOWN_KEY) == 0 || forceIntro)
				{
					return introState;
				}
			}
			else {
				Core.AllowGPS = true;
			}
		}
		
		if(splashEnabled && !hasShownSplash && menuStates.ContainsKey(splashState))
		{	
			hasShownSplash = true;
			return splashState;
		}
		
		if(mainmenuState == MENU_STATE_STANDARDMENU && UI.AppMenu.StandardMenu.MenuBehavior.ShouldShow == false)
		{
			if(splashEnabled)
			{		
				return splashState;
			}
			//send them to AR because they have no menus.
			ChangeApplicationState(ApplicationManager.ApplicationState.AR);
			return string.Empty;
		}
		return mainmenuState;
	}
	
	private void UpdateView(string[] elements, bool immediately = false)
	{
		// A new root transition replaces a running one; the old one is logged through reflection
		// on its private lists, raised as a soft error and ended at once without its callback, so
		// the new one starts from the view the old one was showing.
		if(activeUIRootTransition != null)
		{
			// Reads the old transition's private "to_intro" and "to_outro" lists by reflection
			// only to log the view names.
			var to = activeUIRootTransition.GetType().GetField("to_intro", BindingFlags.NonPublic | BindingFlags.Instance);
			var to_list = (List<ViewElement>)to.GetValue(activeUIRootTransition);
			var to_list_intoString = string.Empty;
			foreach (var item in to_list) to_list_intoString += string.Format("\"{0}\";", item.name);
			UnityEngine.Debug.LogWarning ("UIManager: UpdateView: Already transitioning to views " + to_list_intoString);
			var from = activeUIRootTransition.GetType().GetField("to_outro", BindingFlags.NonPublic | BindingFlags.Instance);
			var from_list = (List<ViewElement>)from.GetValue(activeUIRootTransition);
			string from_list_outroString = string.Empty;
			foreach (var item in from_list) from_list_outroString += string.Format("\"{0}\";", item.name);
			UnityEngine.Debug.LogWarning ("UIManager: UpdateView: Already transitioning from views " + from_list_outroString);
			ErrorSystem.RaiseSoftError(new Exception("UIManager: UpdateView: Was told to update the root view when an active root was transitioning."));
			// The callback is removed before End so ViewChangeFinished and its event are not
			// raised for the replaced transition.
			activeUIRootTransition.on_finished = null;
			activeUIRootTransition.End();
		}

		
		View view = View.FromElements(elements);
		activeUIRootTransition = ViewTransition.Prepare(view, (immediately ? ViewTransition.Intent.Immediate : ViewTransition.Intent.Intro), UI_ELEMENT_ROOT_NAME);
		// Set after Prepare and before Play or Begin so the finished callback is in place before
		// the transition can end.
		activeUIRootTransition.on_finished = ViewChangeFinished; 
		
		if(immediately == false)
		{
			activeUIRootTransition.Play(false);
		}
		else 
		{
			// An immediate change runs Begin and End in the same call instead of playing over
			// time.
			activeUIRootTransition.Begin();
			activeUIRootTransition.End();
		}		
	}
	
	private void ViewChangeFinished()
	{
		// Cleared before the event so handlers already see Transitioning as false and may start
		// another change.
		activeUIRootTransition = null;
		appMenuTransitionFinished(menuState);
	}
	
	public static void SetExperienceView(GameObject[] objects)
	{
		if(instance != null)
		{
			// Experience objects are accepted only while the AR or Tracking menu is current.
			if(instance.State != MENU_STATE_AR && instance.State != MENU_STATE_TRACKING)
			{
				return;
			}
			
			instance.UpdateExperienceView(objects);
		}
	}
	
	private const string UI_EXPERIENCE_ROOT_NAME = "Experience UI Root";
	private const string UI_ELEMENT_ROOT_NAME = "Element Root";
	
	private void UpdateExperienceView(GameObject[] objects)
	{		
		View view = View.FromObjects(objects);
		
		// This transition is not kept in activeUIRootTransition, so it does not count for
		// Transitioning and is not replaced by a root change.
		var transition = ViewTransition.Prepare(view, ViewTransition.Intent.Immediate, UI_EXPERIENCE_ROOT_NAME);
		transition.Play(false);
	}
	
	private static GameObject experienceRoot;
	public static GameObject ExperienceRoot
	{
		get
		{
			if(!appRunning)
			{
				return null;
			}
			
			// Cached because HideExperienceUI deactivates the root, and GameObject.Find only
			// returns active objects.
			if(experienceRoot == null)
			{
				experienceRoot = GameObject.Find(UI_EXPERIENCE_ROOT_NAME);
			}
			return experienceRoot;
		}
		set
		{
			experienceRoot = value;
		}
	}
	
	public static GameObject ElementRoot
	{
		get
		{
			// Re-queried while the cached root is missing or inactive. GameObject.Find returns
			// only active objects, so the result is an active object of that name or null.
			if(elementRoot == null || elementRoot.activeSelf == false)
			{
				elementRoot = GameObject.Find(UI_ELEMENT_ROOT_NAME);
			}
			return elementRoot;
		}
	}
	
	public static void HideExperienceUI()
	{
		if(!appRunning)
		{
			return;
		}
		
		var root = ExperienceRoot;
		if(root != null)
		{
			root.SetActive(false);
		}
	}
	
	public static void ShowExperienceUI()
	{
		if(!appRunning)
		{
			return;
		}
		
		var root = ExperienceRoot;
		if(root != null)
		{
			root.SetActive(true);
		}	
	}
	
	public static void ClearExperienceUI()
	{
		if(!appRunning)
		{
			return;
		}
		
		var root = ExperienceRoot;
		if(root != null)
		{
			// Goes through SetExperienceView, so the root is emptied only while AR or Tracking is
			// current.
			SetExperienceView(new GameObject[0]);
		}
	}
		
	private void OnGUI()
	{
		bool shouldUseDebugMenu = false;
		
		// Checked on every OnGUI call, so setting the variable or the PlayerPrefs key shows the
		// menu without a restart; the menu is drawn only while the manager is Active.
		shouldUseDebugMenu = Environment.GetEnvironmentVariable("SHOW_DEBUG_MENU") == "YES" || PlayerPrefs.GetInt(GlobalDataKeys.PlayerPrefKeys.DEBUG_KEY) == 1;
		
		if(shouldUseDebugMenu && Status == ObjectStatus.Active)
		{
			debugMenu.DrawGUI();
		}
	}
}
