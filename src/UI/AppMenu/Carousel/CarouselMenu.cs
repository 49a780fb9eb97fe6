/*
 * Hides or shows the carousel menu by playing its legacy "hide" animation forward or in reverse,
 * and switches the app into its AR state. CardList calls HideMenu(true) when it opens a single
 * card and HideMenu(false) when it returns to the full column.
 */
using UI.Cards.Element;

using UnityEngine;

namespace UI.AppMenu.Carousel
{
	public class CarouselMenu : MonoBehaviour
	{
		private ElementSpawner elementSpawner = null;

		private void Awake()
		{
			this.elementSpawner = GetComponentInChildren<ElementSpawner>();
		}

		public void OpenAR()
		{
			UIManager.ChangeApplicationState(ApplicationManager.ApplicationState.AR);
		}

		public void HideMenu(bool value)
		{
			AnimationState state = this.animation != null ? this.animation["hide"] : null;

			if (state == null || state.clip == null)
			{
				Utilities.Log.Error("CarouselMenu: HideMenu: Could not play the show animation.");
				return;
			}

			state.enabled = false;

			// A single clip does both jobs: starting at time 0 with speed 1 plays the hide
			// forward, and starting at time 1 with speed -1 plays it backward to show the menu
			// again.
			state.normalizedTime = value ? 0.0f : 1.0f;
			state.speed = value ? 1.0f : -1.0f;
			state.weight = 1.0f;
			// The state is switched off while its time, speed and weight are set, then switched
			// back on, so the clip plays from the chosen end at full weight.
			state.enabled = true;
		}

		private void Close()
		{
			this.elementSpawner.Close();
		}
	}
}
