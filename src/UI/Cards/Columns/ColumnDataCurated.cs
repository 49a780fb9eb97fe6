using System;
using System.Collections.Generic;

namespace UI.Cards.Columns
{
	/// <summary>
	/// Column the user fills (favourites), stored under a key; holds at most maxCards cards when
	/// maxCards is positive, and reports each added card to onAdded.
	/// </summary>
	public class ColumnDataCurated : ColumnData
	{
		private readonly CuratedList<CardBase> list;
		private readonly int maxCards;
		private readonly Action<CardBase> onAdded;

		public ColumnDataCurated(string emptyColumnLocalizationKey, int maxCards, string key, Action<CardBase> onAdded)
			: base(emptyColumnLocalizationKey)
		{
			this.maxCards = maxCards;
			this.onAdded = onAdded;
			list = new CuratedList<CardBase>(key);
		}

		public override List<CardBase> cards
		{
			get { return list.GetList(); }
		}

		protected override bool DoAdd(CardBase card)
		{
			if(maxCards > 0 && cards.Count >= maxCards)
			{
				Utilities.Log.Warning("ColumnDataCurated: Add: column is full.");
				return false;
			}
			if(!list.Add(card)) { return false; }

			if(onAdded != null) { onAdded(card); }
			return true;
		}

		protected override bool DoRemove(CardBase card)
		{
			return list.Remove(card);
		}
	}
}
