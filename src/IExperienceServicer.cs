/// <summary>
/// Marks the component that serves an experience's object (its redirect, chapter changes, back
/// and web view); nothing calls it through this type.
/// </summary>
public interface IExperienceServicer
{
}
