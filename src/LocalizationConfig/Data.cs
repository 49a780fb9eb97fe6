/*
 * Loads localized text from a bundled or server JSON file through IOManager, then picks a
 * language. The system language is used if present, else the default language, else none. The
 * chosen strings, with gaps filled from the default language, go to Localization.instance, and
 * every UILocalize found is refreshed. LoadLocalization only starts the load: IOManager hands the
 * parsed Data to ProcessData, which calls Init.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Utilities;
using System.Linq;

namespace LocalizationConfig
{
	public class Data
	{
		public Data()
		{
		}

		public SystemLanguage defaultLanguage { get; private set; }
		public Dictionary<SystemLanguage, Dictionary<string, string>> localizedText { get; private set; }

		static string localPath
		{
			get
			{
				return Path.Combine(Utilities.DeviceData.StreamingAssetsPath, GlobalDataKeys.IO.FileNames.JSON_LOCAL_TEXT_FILE_NAME);
			}
		}

		static string serverPath
		{
			get
			{
				return IOManager.GetServerLocalizationPath();
			}
		}

		/// <summary>
		/// Returns false only when no path can be built. True means a load was started, not that it
		/// worked, since the result arrives later in ProcessData.
		/// </summary>
		public static bool LoadLocalization(bool fromServer)
		{
			if (!fromServer)
			{
				// Both parts are checked on their own, because Path.Combine with an empty file
				// name still returns a non-empty path.
				if (string.IsNullOrEmpty(Utilities.DeviceData.StreamingAssetsPath) ||
					string.IsNullOrEmpty(GlobalDataKeys.IO.FileNames.JSON_LOCAL_TEXT_FILE_NAME) ||
					string.IsNullOrEmpty(localPath))
				{
					Log.Warning(
						string.Format("LocalizationConfig.Data: LoadLocalization(fromServer={0}) could not build a valid local path from StreamingAssetsPath={1} and JSON_LOCAL_TEXT_FILE_NAME={2}", fromServer, Utilities.DeviceData.StreamingAssetsPath, GlobalDataKeys.IO.FileNames.JSON_LOCAL_TEXT_FILE_NAME));

					return false;
				}
				IOManager.GetLocalization(ProcessData, localPath);
			}
			else
			{
				if (string.IsNullOrEmpty(serverPath))
				{
					Log.Warning(
						string.Format("LocalizationConfig.Data: LoadLocalization(fromServer={0}) could not build a valid local path from serverLocalizationPath={1}.", fromServer, serverPath));

					return false;
				}

				IOManager.GetServerLocalization(ProcessData, serverPath);
			}
			return true;
		}

		/// <summary>
		/// Needs localizedText to be set. Example: the system is French and French is missing but
		/// the default English is present, so English is used. If English is missing too, Unknown
		/// is chosen and Set does nothing.
		/// </summary>
		public void Init()
		{
			SystemLanguage language = Application.systemLanguage;
			if (!localizedText.Keys.Contains(language))
			{
				Log.Warning(
					string.Format("LocalizationConfig.Data: Init: Could not locate the devices system language of \"{0}\" within the available languages \"{1}\"; will default to {2}", language, GetAvailableLanguagesString(), this.defaultLanguage));

				language = defaultLanguage;
				if (!localizedText.Keys.Contains(language))
				{
					Log.Error(
						string.Format("LocalizationConfig.Data: Init: Unable to set any language as the default language of \"{0}\" is not within the available languages \"{1}\".", language, GetAvailableLanguagesString()));

					language = SystemLanguage.Unknown;
				}
			}

			Set(language);
		}

		/// <summary>
		/// On error a soft error is raised and the current localization stays as it was.
		/// </summary>
		private static void ProcessData(Data localization, string url, string error)
		{
			if(string.IsNullOrEmpty(error))
			{
				localization.Init();
			}
			else
			{
                ErrorSystem.RaiseSoftError(new IOException("LocalizationConfig.Data: ProcessData: Handle Localization Returned: " + error));
			}
		}

		/// <summary>
		/// For keys English and German this gives "English, German"; with no keys it gives an empty
		/// string.
		/// </summary>
		private string GetAvailableLanguagesString()
		{
			string result = string.Empty;
			foreach (SystemLanguage key in this.localizedText.Keys)
			{
				result = string.Format("{0}{1}{2}", result, (result != string.Empty) ? ", " : string.Empty, key);
			}

			return result;
		}

		/// <summary>
		/// Works on a copy of the chosen table, so filling gaps never changes localizedText.
		/// Example: German has "title" and the default English has "title" and "ok". German keeps
		/// its own "title", gains English "ok", and a warning is logged for "ok".
		/// </summary>
		private void Set(SystemLanguage language)
		{
			if (language == SystemLanguage.Unknown)
			{
				return;
			}

			// Fill in any missing localization with the defaults.
			Dictionary<string, string> localized = new Dictionary<string, string>(localizedText[language]);

			if (language != this.defaultLanguage)
			{
				if (localizedText.Keys.Contains(defaultLanguage))
				{
					Dictionary<string, string> defaultLocalization = localizedText[defaultLanguage];

					foreach (string subKey in defaultLocalization.Keys)
					{
						if (!localized.Keys.Contains(subKey))
						{
							Log.Warning(string.Format("LocalizationConfig.Data: Set: Language \"{0}\" was missing the localized text for the entry \"{1}\"; will use the default value (\"{2}\") of \"{3}\"", language, subKey, this.defaultLanguage, defaultLocalization[subKey]));
							localized.Add(subKey, defaultLocalization[subKey]);
						}
					}
				}
				else
				{
					Log.Error(string.Format("LocalizationConfig.Data: Set: Unable to compile the default language with the current language as the default language \"{0}\" is not within the available languages \"{1}\".", this.defaultLanguage, GetAvailableLanguagesString()));
				}
			}

			Localization.instance.Set(language.ToString(), localized);

			// Localize any UILocalize components.
			UILocalize[] localizers = (UILocalize[])UnityEngine.Object.FindObjectsOfType(typeof(UILocalize));
			// FindObjectsOfType returns only active objects, so inactive UILocalize components are
			// not refreshed here.
			foreach (UILocalize localizer in localizers)
			{
				localizer.Localize();
			}
		}
	}
}
