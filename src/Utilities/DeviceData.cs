/*
 * Exposes device facts and two permission requests as static members. Each member forwards
 * directly to the utility plugin binding taken from PluginFactory when the class is first used. No
 * value is stored here, so every property read queries the binding again.
 */
using UnityEngine;

namespace Utilities
{
	public class DeviceData
	{
		private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;
		
		public static string UserPreferredLanguage
		{
			get
			{
				return plugins.UserPreferredLanguage;
			}
		}
		
		public static string CarrierName
		{
			get
			{
				return plugins.CarrierName;
			}
		}
		
		public static string MobileCountryCode
		{
			get
			{
				return plugins.MobileCountryCode;
			}
		}
		
		public static int PhysicalMemory
		{
			get
			{
				return plugins.PhysicalMemory;
			}
		}
		
		public static string StreamingAssetsPath
		{
			get
			{
				return plugins.StreamingAssetsPath;
			}
		}
		
		public static string ApplicationCachePath
		{
			get
			{
				return plugins.ApplicationCachePath;
			}
		}
		
		public static bool GetCameraVideoPermission(bool ask)
		{
			return plugins.GetCameraVideoPermission(ask);
		}
		
		/// <summary>
		/// alwaysOn defaults to false and is passed through unchanged, and nothing is returned to
		/// the caller.
		/// </summary>
		public static void RequestLocationPermission(bool alwaysOn = false)
		{
			plugins.RequestLocationPermission(alwaysOn);
		}
	}
}
