/*
 * Tells a transition whether it moves its wrapper in or out.
 */
namespace Targets.Chapters.Transitions
{
	public enum Direction
	{
		In,
		Out
	}
}
