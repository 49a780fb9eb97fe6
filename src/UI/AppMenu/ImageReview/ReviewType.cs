namespace UI.AppMenu.ImageReview
{
	/// <summary>
	/// What an image review is for; indexes the review and show menu states.
	/// </summary>
	public enum ReviewType
	{
		Photo = 0,
		Print = 1
	}
}
