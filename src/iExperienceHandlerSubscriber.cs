/// <summary>
/// A component that is handed the ExperienceHandler of the experience it belongs to.
/// </summary>
public interface iExperienceHandlerSubscriber
{
	void SetExperienceHandler(object obj);
}
