/*
 * Second tier: one Experience button per experience card, ordered by card title. A horizontal drag
 * that starts on this object scrolls the buttons, and releasing snaps the scroll to the nearest
 * step.
 */
namespace UI.AppMenu.ArMenu {
	using UI.Cards;
	using UnityEngine;

	public class Tier2 : Tier {
		float widgetScale;

		int fingerIndex;

		public override TierLevel tierLevel {
			get {
				return TierLevel.TierLevel2;
			}
		}

		protected override int ButtonSort( TierButtonData a, TierButtonData b ) {
			// Records without a titled card are placed before titled ones.
			if ( a == null || a.card == null || string.IsNullOrEmpty( a.card.Title ) ) {
				return -1;
			}
			if ( b == null || b.card == null || string.IsNullOrEmpty( b.card.Title ) ) {
				return 1;
			}

			return a.card.Title.CompareTo( b.card.Title );
		}

		protected override void DoOnEnable() {
			var widget = NGUITools.FindInParents< UIWidget >( transform );
			// Converts drag pixels to rotation units: a drag of twice the widget width moves the
			// rotation by 1.
			widgetScale = 1.0f / ( widget.width * 2.0f );
		}

		protected override void DoActivate() {
			localRotation = 0;

			// When there is no experience column, the tier stays empty.
			if ( CardManager.experiences == null || CardManager.experiences.cards == null )
				return;

			foreach ( CardBase cardBase in CardManager.experiences.cards ) {
				if( cardBase != null )
					AddButtonData( TierButtonData.ButtonType.Experience, cardBase );
			}
		}

		protected override void CardAdded( CardBase cardBase ) {
			AddButtonData( TierButtonData.ButtonType.Experience, cardBase );
		}

		protected override void CardRemoved( CardBase cardBase ) {
			RemoveButtonData( TierButtonData.ButtonType.Experience, cardBase );
		}

		void OnDrag( DragGesture gesture ) {
			var finger = gesture.Fingers[ 0 ];

			// Only a drag that starts on this object is tracked, by its finger index; -1 makes the
			// rest of any other drag ignored.
			if ( gesture.Phase == ContinuousGesturePhase.Started ) {
				if ( gesture.Selection != gameObject ) {
					fingerIndex = -1;
					return;
				}

				fingerIndex = finger.Index;
			} else if ( fingerIndex == finger.Index ) {
				if ( gesture.Phase == ContinuousGesturePhase.Updated ) {
					// With a widget width of 300, widgetScale is 1/600, so a 60-pixel move adds
					// 0.1; the localRotation setter clamps the result.
					var delta = widgetScale * gesture.DeltaMove.x;
					localRotation += delta;
				} else {
					// On any other phase, the rotation snaps to the nearer neighbouring multiple
					// of step, kept within 0..rotationMax. Example: step 0.1667 and rotation 0.2
					// give offset 0.0333, pick0 0.1667 and pick1 0.3333; 0.0333 < 0.1333, so pick0
					// wins.
					var offset = localRotation % step;
					var pick0 = Mathf.Max( localRotation - offset, 0 );
					var pick1 = Mathf.Min( localRotation + step - offset, rotationMax );
					localRotation = ( localRotation - pick0 ) > ( pick1 - localRotation ) ? pick1 : pick0;
				}
			}
		}
	}
}
