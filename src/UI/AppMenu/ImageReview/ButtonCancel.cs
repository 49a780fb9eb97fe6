/*
 * Returns to the previous menu on click; the click is ignored while disabled or during a
 * transition.
 */
namespace UI.AppMenu.ImageReview
{
	public class ButtonCancel : Button
	{
		private void OnClick()
		{
			if (base.enabled && !UIManager.Transitioning)
			{
				ReviewBehavior.ReturnToPreviousMenu();
			}
		}
	}
}
