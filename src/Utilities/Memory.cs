/*
 * Reads free and used memory figures from the utility plugin binding on each access, in whatever
 * units the binding reports.
 */
using System;
using UnityEngine;

namespace Utilities
{
	public class Memory
	{
		private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;

		public static int Free
		{
			get
			{
				return plugins.Free;
			}
		}

		public static int Used
		{
			get
			{
				return plugins.Used;
			}
		}
	}
}
