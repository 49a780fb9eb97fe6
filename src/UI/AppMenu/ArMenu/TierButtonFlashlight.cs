/*
 * Toggles the camera torch from a tier button. The on/off state is static, so it is shared by all
 * instances and survives buttons being rebuilt. Availability is probed once by switching the torch
 * off. Init hooks application pause, which turns the torch off, and quit, which removes both
 * hooks.
 */
namespace UI.AppMenu.ArMenu {
	using UnityEngine;

	public class TierButtonFlashlight : MonoBehaviour {
		enum FlashlightState {
			Off,
			On,
			Total
		}

		static readonly string[] flashlightStateIconNames = new string[] {
			"iconFlashlight",
			"iconFlashlightActive"
		};

		static FlashlightState state = FlashlightState.Off;

		/// <summary>
		/// Stays null until flashLightAvailable is first read.
		/// </summary>
		static bool? _flashLightAvailable = null;

		TierButton button;

		public static bool flashLightAvailable {
			get {
				if ( _flashLightAvailable.HasValue == false ) {
					// The result of switching the torch off serves as the availability answer and
					// is cached for the rest of the run.
					_flashLightAvailable = CameraDevice.Instance != null && CameraDevice.Instance.SetFlashTorchMode( false );
				}

				return _flashLightAvailable.Value;
			}
		}

		public static void Init() {
			ApplicationManager.DoOnApplicationPause += DoOnApplicationPause;
			ApplicationManager.DoOnApplicationQuit += DeInit;
		}

		void Start() {
			button = GetComponent<TierButton>();
			// A newly built button shows the shared state, for example the active icon if the
			// torch was left on.
			button.icon.spriteName = flashlightStateIconNames[ (int)state ];
			button.icon.MakePixelPerfect();
		}

		void OnClick() {
			// Cycles Off → On → Off: reaching Total wraps back to Off.
			var nextState = 1 + (int)state;
			state = (FlashlightState)nextState;
			if ( nextState == (int)FlashlightState.Total ) {
				state = FlashlightState.Off;
			}
			CameraDevice.Instance.SetFlashTorchMode( state == FlashlightState.On );

			button.icon.spriteName = flashlightStateIconNames[ (int)state ];
			button.icon.MakePixelPerfect();
		}

		static void DeInit() {
			ApplicationManager.DoOnApplicationQuit -= DeInit;
			ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
		}

		static void DoOnApplicationPause( bool pause ) {
			if ( pause ) {
				NotifyFlashlightIsOff();
			}
		}

		static void NotifyFlashlightIsOff() {
			// Touches the camera only if availability was already probed and found true.
			if ( _flashLightAvailable.HasValue && _flashLightAvailable.Value ) {
				state = FlashlightState.Off;
				CameraDevice.Instance.SetFlashTorchMode( state == FlashlightState.On );
			}
		}
	}
}
