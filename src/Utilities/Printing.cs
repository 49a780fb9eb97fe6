/*
 * Forwards image printing and a printing availability check to the utility plugin binding.
 * PrintImage does not consult PrintingIsAvailable itself.
 */
using UnityEngine;
using Utilities;

namespace Utilities
{
	public class Printing
	{
		private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;

		public static void PrintImage(string imagePath)
		{
			plugins.PrintImage(imagePath);
		}

		public static bool PrintingIsAvailable()
		{
			return plugins.PrintingIsAvailable();
		}
	}
}
