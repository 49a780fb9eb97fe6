using UnityEngine;
using System;

namespace Utilities
{
	/// <summary>
	/// This class exposes a Current property that returns the last value that the Input.deviceOrientation
	/// property has had during script execution, and lets other classes register for a callback when it changes.
	/// 
	/// When added to a game object, the class will automatically listen for relevant changes during Awake, OnEnable, and
	/// Update.
	/// </summary>
	public class DeviceOrientationWatcher : MonoBehaviour
	{
		/// <summary>
		/// Starts as Unknown so the first Update sample always differs and fires the callback once
		/// with the real orientation.
		/// </summary>
		private DeviceOrientation current;
		private static DeviceOrientationWatcher instance;

		/// <summary>
		/// Returns the last device orientation value. If the orientation watcher is not yet running,
		/// returns Portrait.
		/// </summary>
		public static DeviceOrientation Current
		{
			get
			{
				// Until Awake has run there is no instance, so callers get Portrait as a fallback
				// instead of Unknown.
				if (instance != null)
				{
					return instance.current;
				}

				return DeviceOrientation.Portrait;
			}
		}
		
		/// <summary>
		/// Called when the current orientation has changed. Your callback will be called with the new
		/// orientation value.
		/// </summary>
		private event Action<DeviceOrientation> orientationChanged;
		
		/// <summary>
		/// Register a delegate to receive a callback when the device orientation changes.
		/// </summary>
		public static void Register(Action<DeviceOrientation> watcher)
		{
			// Registrations made before Awake has run are silently dropped, so register after the
			// watcher exists.
			if (instance != null)
			{
				instance.orientationChanged += watcher;
			}
		}
		
		/// <summary>
		/// Unregister an previously registered watcher.
		/// </summary>
		public static void Unregister(Action<DeviceOrientation> watcher)
		{
			if (instance != null)
			{
				instance.orientationChanged -= watcher;
			}
		}
		
		private void Awake()
		{
			// Only the most recently awakened watcher is reachable statically; a second watcher
			// replaces the first.
			instance = this;
			current = DeviceOrientation.Unknown;
		}
		
		private void OnEnable()
		{
			// Resetting on enable makes the next Update report the orientation again, even if it
			// did not change while disabled.
			current = DeviceOrientation.Unknown;
		}
		
		private void Update()
		{
			DeviceOrientation sample = Input.deviceOrientation;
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
