using System;
using UnityEngine;

namespace VideoPlayerInternal
{
	/// <summary>
	/// General class for handling basic button functionality.
	/// </summary>
	[RequireComponent(typeof(BoxCollider))]
	public class Button : MonoBehaviour, iExperienceHandlerSubscriber
	{
		/// <summary>
		/// An enum to track the state of a button.
		/// </summary>
		private enum MenuButtonState
		{
			Normal,
			Active
		}

		/// <summary>
		/// Empty delegates let these be invoked without null checks.
		/// </summary>
		public Action Clicked = () => { };
		public Action Activated = () => { };
		public Action DeActivated = () => { };
		public Action Enabled = () => { };

		/// <summary>
		/// The sprites shown for each state: index 0 for the normal state, index 1 for the active state.
		/// </summary>
		[SerializeField]
		[EnumerateArray(typeof(MenuButtonState))]
		private UISprite[] images = new UISprite[2];
		/// <summary>
		/// A collection of all attached sprites when the Awake called. Used to turn each sprite renderer on and off when this component is disabled|enabled.
		/// </summary>
		private UISprite[] attachedImages = new UISprite[0];
		/// <summary>
		/// The current state of the button.
		/// </summary>
		private MenuButtonState state;

		private ExperienceHandler handler;
		private BoxCollider boxCollider;

		/// <summary>
		/// A boolean wrapper of the MenuButtonState, to tell if the current button is active or not.
		/// </summary>
		public bool Active { get { return this.state == MenuButtonState.Active; } }

		public void Redirect()
		{
			// This throws if SetExperienceHandler was never called or was given something that is
			// not an ExperienceHandler.
			handler.Redirect();
		}

		/// <summary>
		/// A method to show a normal status.
		/// </summary>
		/// <param name="normal"></param>
		public void ShowNormal(bool normal)
		{
			// This sets the field directly, so Activated and DeActivated are not raised.
			this.state = normal ? MenuButtonState.Normal : MenuButtonState.Active;
			this.SetTextures();
		}

		/// <summary>
		/// Called when the button is clicked. Will set the state
		/// </summary>
		public void OnClick()
		{
			// Setting the State property (not the field) is what fires Activated or DeActivated.
			// Clicked always fires, even when the state is unchanged.
			this.State = this.state == MenuButtonState.Normal ? MenuButtonState.Active : MenuButtonState.Normal;
			Clicked();
		}

		/// <summary>
		/// The state of the button to be settable while being able to automatically apply all states.
		/// </summary>
		private MenuButtonState State
		{
			set
			{
				// Assigning the current state again does nothing and raises no events.
				if (this.state != value)
				{
					this.state = value;
					this.SetTextures();
					if (this.state == MenuButtonState.Active)
					{
						Activated();
					}
					else
					{
						DeActivated();
					}
				}
			}
		}

		/// <summary>
		/// Turn on|off the Sprite objects depending on the state.
		/// Id a sprite is greater the two, the sprite is ignored.
		/// </summary>
		private void SetTextures()
		{
			if (this.images.Length > 0 && this.images[0] != null)
			{
				this.images[0].gameObject.SetActive(this.state == MenuButtonState.Normal);
			}
			if (this.images.Length > 1 && this.images[1] != null)
			{
				this.images[1].gameObject.SetActive(this.state == MenuButtonState.Active);
			}
		}

		private void OnEnable()
		{
			// Each enable puts the button back to Normal without raising DeActivated.
			this.ShowNormal(true);

			// Turn on the mesh for all sprites
			foreach (UISprite sprite in attachedImages)
			{
				// Only the renderers are turned off and on; the GameObjects stay as they are, so
				// the per-state activation from SetTextures is kept.
				sprite.enabled = true;
			}

			// turn on the collider
			if (boxCollider != null)
			{
				boxCollider.enabled = true;
			}

			Enabled();
		}

		private void OnDisable()
		{
			// Turn off the collider
			if (boxCollider != null)
			{
				boxCollider.enabled = false;
			}

			// Turn off the mesh for all sprites
			foreach (UISprite sprite in attachedImages)
			{
				sprite.enabled = false;
			}
		}

		private void Awake()
		{
			// save off all the attached sprites for managing their visibility
			attachedImages = GetComponentsInChildren<UISprite>();
			boxCollider = GetComponent<BoxCollider>();
		}

		public void SetExperienceHandler(object obj)
		{
			this.handler = obj as ExperienceHandler;
		}
	}
}
