/// <summary>
/// A reactor that, when fired, follows its experience's redirect.
/// </summary>
public class Redirect : BehaviorBase, iExperienceHandlerSubscriber
{
	private ExperienceHandler handler;

	public void SetExperienceHandler(object obj)
	{
		handler = obj as ExperienceHandler;
	}

	private void Fire()
	{
		if (handler != null)
		{
			handler.Redirect();
		}
		else
		{
			LogWarning("Redirect: Fire: No experience handler.");
		}
	}
}
