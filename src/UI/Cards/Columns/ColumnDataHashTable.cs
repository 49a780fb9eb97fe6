using System.Collections.Generic;

namespace UI.Cards.Columns
{
	/// <summary>
	/// The cards of the experiences now active, one per card ID; not stored.
	/// </summary>
	public class ColumnDataHashTable : ColumnData
	{
		private readonly List<CardBase> list = new List<CardBase>();

		public ColumnDataHashTable() : base(string.Empty)
		{
		}

		public override List<CardBase> cards
		{
			get { return list; }
		}

		protected override bool DoAdd(CardBase card)
		{
			if(Contains(card.ID)) { return false; }
			list.Add(card);
			return true;
		}
	}
}
