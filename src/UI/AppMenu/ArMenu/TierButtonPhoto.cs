/*
 * On click, unless a UI transition is running, plays the shutter clip (or warns if there is none),
 * disables its UIButton and takes a screenshot. When the capture finishes, it opens a photo review
 * of the saved file and re-enables the button.
 */
namespace UI.AppMenu.ArMenu {
	using System;
	using UnityEngine;

	public class TierButtonPhoto : MonoBehaviour {
		UIButton button;

		[NonSerialized]
		public AudioClip cameraShutter;

		void Awake() {
			button = GetComponentInChildren< UIButton >();
		}

		void OnClick() {
			if ( UIManager.Transitioning )
				return;
			
			if ( cameraShutter != null ) {
				AudioSource.PlayClipAtPoint( cameraShutter, Vector3.zero );
			} else {
				Utilities.Log.Warning( "TierButtonPhoto: OnClick: Could not find the audio clip to play for click sound." );
			}

			// Stays disabled until PhotoFinished, so a second capture cannot start meanwhile.
			button.isEnabled = false;

			ScreenShotTool.TakeScreenShot( true, PhotoFinished );
		}

		void PhotoFinished( string screenShotPath ) {
			// The screenshot path is taken as relative to persistentDataPath.
			ReviewBehavior.ShowReview( string.Format( "{0}/{1}", Application.persistentDataPath, screenShotPath ), "AR", ImageReview.ReviewType.Photo, null );
			button.isEnabled = true;
		}
	}
}
