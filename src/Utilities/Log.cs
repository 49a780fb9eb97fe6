/*
 * Static logging front end that passes messages to the native plugin binding by level. Messages
 * are gated by IOManager.LoggingLevel and optionally throttled per group. Debug, warning and error
 * text is also kept in an in-memory buffer that GetLog returns.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace Utilities
{
	public static class Log
	{
		static Dictionary<string, DateTime> logThrottles = new Dictionary<string, DateTime>();
		private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;
		
		private static readonly StringBuilder log = new StringBuilder("");

		/// <summary>
		/// Checks whether the message should be logged based on its group and frequency.
		/// </summary>
		/// <returns><c>true</c>, if the message should be logged, <c>false</c> otherwise.</returns>
		/// <param name="group">Logging group.</param>
		/// <param name="minPeriod">Minimum period between messages of the group (zero to not throttle).</param>
		static bool checkMessageForLog(string group, long minPeriod)
		{
			// A null group or a minPeriod of zero or less always logs and records no timestamp.
			if (group != null && minPeriod > 0)
			{
				if (logThrottles.ContainsKey(group))
				{
					// Elapsed time is truncated to whole seconds. For group "net" with minPeriod
					// 10, a message 4 s after the last logged one is dropped without moving the
					// stamp. A message 11 s after it is logged and re-stamps.
					var elapsed = (long)(DateTime.Now - logThrottles[group]).TotalSeconds;
					if (elapsed < minPeriod)
					{
						return false;
					}
				}
				logThrottles[group] = DateTime.Now;
			}

			return true;
		}

		public static void Verbose(string message)
		{
			if (IOManager.LoggingLevel > IOManager.LogLevel.ERRORS)
			{
				plugins.Log(GlobalDataKeys.LogLevel.VERBOSE, message);
			}
		}

		public static void Debug(string message, string group = null, long minPeriod = 0)
		{
			// Debug and Verbose need a level above ERRORS, Warning needs one above NONE, and Error
			// is not gated by level at all.
			if (IOManager.LoggingLevel > IOManager.LogLevel.ERRORS && checkMessageForLog(group, minPeriod))
			{
				plugins.Log(GlobalDataKeys.LogLevel.DEBUG, message);
				// Verbose messages are never buffered, and the buffer is never trimmed, so it
				// grows for the life of the process.
				log.Append(message + "\n");
			}
		}

		public static void Error(string message, string group = null, long minPeriod = 0, string stackTrace = null)
		{
			if (checkMessageForLog(group, minPeriod))
			{
				if (plugins != null) plugins.Log(GlobalDataKeys.LogLevel.ERROR, message, stackTrace);
				// A null stackTrace concatenates as empty, leaving just the message and a newline.
				if (log != null) log.Append(message + "\n" + stackTrace);
			}
		}
		
		public static void Warning(string message, string group = null, long minPeriod = 0)
		{
			if (IOManager.LoggingLevel > IOManager.LogLevel.NONE && checkMessageForLog(group, minPeriod))
			{
				plugins.Log(GlobalDataKeys.LogLevel.WARNING, message);
				log.Append(message + "\n");
			}
		}

		public static void ReportEvent(string eventType, string eventData = null)
		{
			plugins.ReportEvent(eventType, eventData);
		}

		public static void ReportCrash()
		{
			plugins.ReportCrash();
		}

		public static string GetLog()
		{
			return log.ToString();
		}
	}
}
