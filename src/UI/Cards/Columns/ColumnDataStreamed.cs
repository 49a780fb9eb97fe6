using System;
using System.Collections.Generic;
using System.Linq;

namespace UI.Cards.Columns
{
	/// <summary>
	/// Column filled from the server's card stream: the owner gets a getter of the current cards
	/// and a setter that replaces them all.
	/// </summary>
	public class ColumnDataStreamed<T> : ColumnData where T : CardBase
	{
		private readonly List<CardBase> list = new List<CardBase>();

		public ColumnDataStreamed(string emptyColumnLocalizationKey, out Func<T[]> get, out Action<T[]> set)
			: base(emptyColumnLocalizationKey)
		{
			get = () => list.Cast<T>().ToArray();
			set = Set;
		}

		public override List<CardBase> cards
		{
			get { return list; }
		}

		private void Set(T[] newCards)
		{
			list.Clear();
			list.AddRange(newCards);
			ListChanged();
		}
	}
}
