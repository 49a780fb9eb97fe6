using System;
using System.Collections.Generic;

namespace UI.Cards.Columns
{
	/// <summary>
	/// The cards of one column. Adding and removing a card raise cardAddedEvent and
	/// cardRemovedEvent after the change; replacing all cards raises listChangedEvent.
	/// </summary>
	public abstract class ColumnData
	{
		public readonly string emptyColumnLocalizationKey;

		public event Action<CardBase> cardAddedEvent = delegate { };
		public event Action<CardBase> cardRemovedEvent = delegate { };
		public event Action<ColumnData> listChangedEvent = delegate { };

		protected ColumnData(string emptyColumnLocalizationKey)
		{
			this.emptyColumnLocalizationKey = emptyColumnLocalizationKey;
		}

		public abstract List<CardBase> cards { get; }

		public bool Contains(CardBase card)
		{
			return cards.Contains(card);
		}

		public bool Contains(int id)
		{
			return cards.Exists(card => card.ID == id);
		}

		public void Add(CardBase card)
		{
			if(card != null && DoAdd(card))
			{
				cardAddedEvent(card);
			}
		}

		public void Remove(CardBase card)
		{
			if(card != null && DoRemove(card))
			{
				cardRemovedEvent(card);
			}
		}

		public void Remove(int id)
		{
			Remove(cards.Find(card => card.ID == id));
		}

		/// <summary>
		/// Adds a card not yet in the column; false if nothing changed.
		/// </summary>
		protected virtual bool DoAdd(CardBase card)
		{
			if(cards.Contains(card)) { return false; }
			cards.Add(card);
			return true;
		}

		protected virtual bool DoRemove(CardBase card)
		{
			return cards.Remove(card);
		}

		protected void ListChanged()
		{
			listChangedEvent(this);
		}
	}
}
