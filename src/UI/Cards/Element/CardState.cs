namespace UI.Cards.Element
{
	/// <summary>
	/// Face of a card element; indexes the card's per-state button masks. Closed and Open are the
	/// starting states a list hands out.
	/// </summary>
	public enum CardState
	{
		None = 0,
		Front = 1,
		Back = 2,
		Total = 3,
		Closed = None,
		Open = Front
	}
}
