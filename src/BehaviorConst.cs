/// <summary>
/// Builds component menu paths by concatenation, so the fire trigger path is the root folder, then
/// "Trigger/", then "Fire/". Only the leaf paths and the Auto path are public.
/// </summary>
public class BehaviorConst
{
    private const string COMPONENT_MENU_PATH = "Galdarix Behaviors/";

    public const string AUTO_COMPONENT_MENU_PATH = COMPONENT_MENU_PATH + "Auto/";

    private const string REACTOR_COMPONENT_MENU_PATH = COMPONENT_MENU_PATH + "Reactor/";
    public const string CONTROL_REACTOR_COMPONENT_MENU_PATH = REACTOR_COMPONENT_MENU_PATH + "Control/";
    public const string FIRE_REACTOR_COMPONENT_MENU_PATH = REACTOR_COMPONENT_MENU_PATH + "Fire/";

    private const string TRIGGER_COMPONENT_MENU_PATH = COMPONENT_MENU_PATH + "Trigger/";
    public const string CONTROL_TRIGGER_COMPONENT_MENU_PATH = TRIGGER_COMPONENT_MENU_PATH + "Control/";
    public const string FIRE_TRIGGER_COMPONENT_MENU_PATH = TRIGGER_COMPONENT_MENU_PATH + "Fire/";
}
