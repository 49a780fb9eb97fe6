using System.Collections.Generic;

/// <summary>
/// Data entry from the configuration JSON that creates the UIManager: the menu states (state name
/// to the element prefabs it shows), the intro, splash and main menu states, and the standard
/// menu's groups.
/// </summary>
public class UIData : ManagerDataBase
{
	public Dictionary<string, List<string>> states = new Dictionary<string, List<string>>();

	public string introState = UIManager.MENU_STATE_INTRO;
	public bool introEnabled = true;
	public bool forceIntro;

	/// <summary>
	/// Bit i set hides intro page i.
	/// </summary>
	public int introPageFilter;

	public string splashState = UIManager.MENU_STATE_SPLASH;
	public bool splashEnabled = true;
	public string mainmenuState = UIManager.MENU_STATE_STANDARDMENU;
	public string privacyPolicy = string.Empty;

	public UI.AppMenu.StandardMenu.Data standardMenu = new UI.AppMenu.StandardMenu.Data();

	/// <summary>
	/// Adds the UIManager to the application's object, wires it to the application state and the
	/// configuration reload and apply calls, and sets up the standard menu.
	/// </summary>
	public override ConfigurationBase Create(ApplicationManager container)
	{
		UIManager ui = container.gameObject.AddComponent<UIManager>();
		ui.SetApplicationChangeDelegate(container.ChangeState);
		ui.SetReloadConfigurationDelegate(container.ReloadConfiguration);
		ui.SetApplyConfigurationDelegate(container.ApplyConfiguration);

		standardMenu.Init();
		ui.Init(states, introState, introEnabled, splashState, splashEnabled, mainmenuState, forceIntro, introPageFilter, privacyPolicy);
		container.RegisterChangedApplicationState(ui.HandleChangedApplicationState);
		return ui;
	}

	/// <summary>
	/// Equal when both write the same JSON, the standard menu's private settings included.
	/// </summary>
	public override bool Equals(object obj)
	{
		ISerializationHandler serializer = new SerializationHandler();
		return obj is UIData && serializer.Serialize(this, true) == serializer.Serialize(obj, true);
	}
}
