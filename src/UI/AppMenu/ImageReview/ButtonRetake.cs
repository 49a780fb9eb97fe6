/*
 * Records a retake request in a static flag, set before the menu change, then returns to the
 * previous menu.
 */
namespace UI.AppMenu.ImageReview
{
	public class ButtonRetake : Button
	{
		public static bool pressedRetake;

		private void OnClick()
		{
			if (base.enabled && !UIManager.Transitioning)
			{
				pressedRetake = true;
				ReviewBehavior.ReturnToPreviousMenu();
			}
		}
	}
}
