/*
 * When Activate is called, asks the ListRoot to add a card list for the configured column type, or
 * disables this component if CardManager has no such column. Deactivate does nothing.
 */
using UI.Cards.Columns;

using UnityEngine;

namespace UI.Cards.Lists
{
	public class InstanceController : MonoBehaviour
	{
		[SerializeField]
		private CardColumnType type = CardColumnType.Invalid;

		private void Activate()
		{
			if (CardManager.HasCardColumn(this.type) == false)
			{
				this.enabled = false;
				return;
			}

			ListRoot listRoot = FindObjectOfType<ListRoot>();
			if (!listRoot)
			{
				Utilities.Log.Error("InstanceController: Activate: Could not find the ListRoot.");
				return;
			}

			listRoot.AddList(this.type);
		}
		private void Deactivate()
		{
		}
	}
}
