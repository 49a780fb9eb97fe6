namespace UI.Cards
{
	/// <summary>
	/// Data entry from the configuration JSON that configures the CardManager: the card columns
	/// (bit n of columnTypeFlags enables CardColumnType n), the most cards taken from the stream
	/// (0 or less: all), and whether sharing is off.
	/// </summary>
	public class CardData : ManagerDataBase
	{
		public int maxCards;
		public int columnTypeFlags;
		public bool dontAllowSharing;

		/// <summary>
		/// Configuring the CardManager is the whole effect; no configuration object is produced.
		/// </summary>
		public override ConfigurationBase Create(ApplicationManager container)
		{
			container.GetCardManager().Configure(maxCards, columnTypeFlags, dontAllowSharing);
			return null;
		}

		public override bool Equals(object obj)
		{
			CardData other = obj as CardData;
			return other != null && maxCards == other.maxCards && columnTypeFlags == other.columnTypeFlags && dontAllowSharing == other.dontAllowSharing;
		}
	}
}
