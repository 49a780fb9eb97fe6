/// <summary>
/// Base of the trigger behaviours; one trigger at a time may hold the BehaviorController's exclusive slot.
/// </summary>
public abstract class TriggerBase : BehaviorBase
{
}
