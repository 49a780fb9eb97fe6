/*
 * Fixed description of one tier button, plus targetLocalRotation, which the tier writes and
 * TierButton reads through targetRotation.
 */
using System;
using UI.Cards;

namespace UI.AppMenu.ArMenu {
	public class TierButtonData {
		public enum ButtonType {
			Photo,
			Share,
			FlashLight,
			Empty,
			Experience,
			/// <summary>
			/// Total only counts the real types; the tier's arrays are indexed by the values before
			/// it.
			/// </summary>
			Total
		}

		public readonly ButtonType type;
		public readonly string branchName;
		public readonly string iconName;
		public readonly string key;
		public readonly string text;
		public readonly Type[] additionalComponents;
		public readonly CardBase card;

		/// <summary>
		/// Supplied by the owning tier; returns that tier's current rotation.
		/// </summary>
		readonly Func< float > getGlobalRotation;

		[NonSerialized]
		public float targetLocalRotation;

		public TierButtonData( ButtonType type, string branchName, string iconName, string key, string text, Type[] additionalComponents, CardBase card, Func< float > getGlobalRotation ) {
			this.type = type;
			this.branchName = branchName;
			this.iconName = iconName;
			this.key = key;
			this.text = text;
			this.additionalComponents = additionalComponents;
			this.card = card;
			this.getGlobalRotation = getGlobalRotation;
		}

		public float targetRotation {
			// The tier rotation plus this slot's offset, for example 0.3333 + 0.1667 = 0.5.
			get { return getGlobalRotation() + targetLocalRotation; }
		}
	}
}
