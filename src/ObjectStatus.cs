/// <summary>
/// Lifecycle of a manager or scanner; Init is first so a new object starts in it.
/// </summary>
public enum ObjectStatus
{
	Init,
	Active,
	Inactive,
	Changing,
	Destroying,
	Error
}
