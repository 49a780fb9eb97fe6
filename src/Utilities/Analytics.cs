using UnityEngine;
using System.Collections.Generic;							// for storing data for flurry in a dictionary

namespace Utilities {
	public static class Analytics
	{
		static IAnalytics plugins = PluginFactory.UtilityPlugins;

		//Log any event by passing a event name and a string, string Dictionary of key-value.
		public static void FlurryLog (string eventName, Dictionary<string, string> paramsData) {

            // The plugin is called directly only on the thread with this exact name; any other
            // thread queues the call through Loom for the main thread.
            if (System.Threading.Thread.CurrentThread.Name == Core.MAIN_THREAD_NAME)
            {
                plugins.FlurryLog(eventName, paramsData);
            }
            else
            {
                Loom.QueueOnMainThread(() => 
                {
                    plugins.FlurryLog(eventName, paramsData);
                });
            }
				
		}

	}
}
