namespace UI.Cards.Element
{
	/// <summary>
	/// Orders the elements of a card list.
	/// </summary>
	public interface IWithRank
	{
		int rank { get; }
	}
}
