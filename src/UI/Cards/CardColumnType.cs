namespace UI.Cards
{
	/// <summary>
	/// The card columns; the value is the bit of the configured column flags, and the names are
	/// used for localization keys, list and branch names.
	/// </summary>
	public enum CardColumnType
	{
		Invalid = -1,
		Discover,
		Offers,
		Favorites,
		Experience,
		NUMBER_OF_CARD_COLUMNS
	}
}
