/*
 * First menu tier. It shows Share when experience cards exist, FlashLight when the torch is
 * available, and Photo when sharing is allowed; if none qualify it shows an Empty placeholder.
 * Card events keep Share and the placeholder up to date. Once the photo button exists, the tier
 * hands it the shutter sound.
 */
namespace UI.AppMenu.ArMenu {
	using System;
	using System.Collections;
	using UI.Cards;
	using UnityEngine;

	public class Tier1 : Tier {
		[SerializeField]
		AudioClip cameraShutter;

		public override TierLevel tierLevel {
			get {
				return TierLevel.TierLevel1;
			}
		}

		protected override int ButtonSort( TierButtonData a, TierButtonData b ) {
			// Negated, so higher enum values sort first: Empty, FlashLight, Share, Photo.
			return -a.type.CompareTo( b.type );
		}

		protected override void DoActivate() {
			// Each activation resets the scroll to the first slot.
			localRotation = 0;

			if ( CardManager.HasCardColumn( CardColumnType.Experience ) && CardManager.experiences.cards.Count > 0 ) {
				AddButtonData( TierButtonData.ButtonType.Share );
			}

			if ( TierButtonFlashlight.flashLightAvailable ) {
				AddButtonData( TierButtonData.ButtonType.FlashLight );
			}

			if ( CardManager.DontAllowSharing == false ) {
				AddButtonData( TierButtonData.ButtonType.Photo );
			}

			// The placeholder keeps the tier from being empty.
			if ( buttonCount == 0 ) {
				AddButtonData( TierButtonData.ButtonType.Empty );
			}

			// Stops any poll left over from an earlier activation before deciding whether to start
			// a new one.
			StopCoroutine( "PostActivate" );
			if ( CardManager.DontAllowSharing == false ) {
				StartCoroutine( "PostActivate" );
			}
		}

		protected override void CardAdded( CardBase cardBase ) {
			// Drops the placeholder once a card arrives; if there was no placeholder,
			// RemoveButtonData only logs a warning.
			RemoveButtonData( TierButtonData.ButtonType.Empty );

			if ( CardManager.experiences.cards.Count > 0 ) {
				AddButtonData( TierButtonData.ButtonType.Share );
			}
		}

		protected override void CardRemoved( CardBase cardBase ) {
			if ( CardManager.experiences.cards.Count == 0 ) {
				RemoveButtonData( TierButtonData.ButtonType.Share );
			}

			// Removing Share may leave no buttons, so the placeholder comes back.
			if ( buttonCount == 0 ) {
				AddButtonData( TierButtonData.ButtonType.Empty );
			}
		}

		/// <summary>
		/// The photo button component is added in TierButton.Start, after this frame. Polls until
		/// it exists; started only when Photo was added.
		/// </summary>
		IEnumerator PostActivate() {
			TierButtonPhoto photoButton = null;

			do {
				photoButton = gameObject.GetComponentInChildren< TierButtonPhoto >( true );

				if ( photoButton == null ) {
					yield return new WaitForEndOfFrame();
				}
			} while ( photoButton == null );

			photoButton.cameraShutter = cameraShutter;
		}
	}
}
