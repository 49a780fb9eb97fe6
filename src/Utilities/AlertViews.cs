/*
 * Static forwarding layer for native alert and prompt dialogs: each method passes its arguments
 * unchanged to the utility plugin bindings from PluginFactory. The class keeps no state of its own
 * beyond that one shared binding reference.
 */
using UnityEngine;

namespace Utilities {
	public class AlertViews
	{
		/// <summary>
		/// Resolved once by the static initializer, so every call below goes through this same
		/// instance.
		/// </summary>
		static INativePluginBindings plugins = PluginFactory.UtilityPlugins;
		
		public static void ShowAlertWithTitleAndMessage(string title, string message){
			plugins.ShowAlertWithTitleAndMessage(title, message);
		}
		public static void ShowAlertWithTitleMessageAndButtons(string title, string message, string buttons){
			plugins.ShowAlertWithTitleMessageAndButtons(title, message, buttons);
		}
		public static void SetPromptColors(uint borderColor, uint gradientStopOne, uint gradientStopTwo){
			plugins.SetPromptColors(borderColor, gradientStopOne, gradientStopTwo);
		}
		public static void ShowPromptWithOneField(string title, string message, string placeHolder, bool autocomplete){
			plugins.ShowPromptWithOneField(title, message, placeHolder, autocomplete);
		}
		public static void ShowPromptWithTwoFields(string title, string message, string placeHolder1, string placeHolder2, bool autocomplete){
			plugins.ShowPromptWithTwoFields(title, message, placeHolder1, placeHolder2, autocomplete);
		}
	}
	
}
