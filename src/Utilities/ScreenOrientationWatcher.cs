using System;
using UnityEngine;

namespace Utilities
{
	/// <summary>
	/// I added this class because in some cases the orientation has not been set by the time canvases
	/// are created. Those canvases will have a size that doesn't match the orientation subsequently
	/// selected, and so the text or other positioning settings might be weird. With this script added to
	/// the Main Camera (and the camera's Render Mode set to Screen Space - Overlay), the Canvas Scaler's
	/// reference resolution will be set to the current orientation (as long as there is a listener registered
	/// to listen.)
	/// </summary>
	public class ScreenOrientationWatcher : MonoBehaviour
	{
		/// <summary>
		/// Starts as Unknown so the first Update always reports the actual screen orientation.
		/// </summary>
		private ScreenOrientation current;
		private static ScreenOrientationWatcher instance;
		
		/// <summary>
		/// Returns the last screen orientation value. If the orientation watcher is not yet running,
		/// returns Portrait.
		/// </summary>
		public static ScreenOrientation Current
		{
			get
			{
				// Before Awake there is no instance, so Portrait is returned as a default.
				if (instance != null)
				{
					return instance.current;
				}

				return ScreenOrientation.Portrait;
			}
		}
		
		/// <summary>
		/// Called when the current orientation has changed. Your callback will be called with the new
		/// orientation value.
		/// </summary>
		private event Action<ScreenOrientation> orientationChanged;
		
		/// <summary>
		/// Register a delegate to receive a callback when the screen orientation changes.
		/// </summary>
		public static void Register(Action<ScreenOrientation> watcher)
		{
			// Registrations made before Awake has run are silently dropped.
			if (instance != null)
			{
				instance.orientationChanged += watcher;
			}
		}
		
		/// <summary>
		/// Unregister an previously registered watcher.
		/// </summary>
		public static void Unregister(Action<ScreenOrientation> watcher)
		{
			if (instance != null)
			{
				instance.orientationChanged -= watcher;
			}
		}
		
		private void Awake()
		{
			// Only the latest awakened watcher is reachable statically.
			instance = this;
			current = ScreenOrientation.Unknown;
		}
		
		private void OnEnable()
		{
			// Resetting on enable makes the next Update report the orientation again.
			current = ScreenOrientation.Unknown;
		}
		
		private void Update()
		{
			// Uses Screen.orientation, the interface orientation, not the physical device
			// orientation.
			var sample = Screen.orientation;
			if (sample != current)
			{
				current = sample;
				
				// If there is a callback, call it.
				if (orientationChanged != null)
				{
					orientationChanged(current);
				}
			}
		}
	}
}
