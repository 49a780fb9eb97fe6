using UnityEngine;
using System;
using System.Timers;
using System.IO;
using Utilities;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Loads the app configuration from the local file or the server, keeps the last good one, and
/// reloads it when the app resumes.
/// </summary>
public class ConfigurationManager
{
	System.Timers.Timer getConfigurationTimeout;
	readonly Action notifyConfigurationUpdated;
	Configuration configuration;
	readonly bool useLocalPath;

	static string _localConfigurationPath = null;
	/// <summary>
	/// Built once and cached for the life of the process.
	/// </summary>
	static string localConfigurationPath
	{
		get
		{
			if (_localConfigurationPath != null)
			{
				return _localConfigurationPath;
			}

			_localConfigurationPath = System.IO.Path.Combine(Utilities.DeviceData.StreamingAssetsPath, GlobalDataKeys.IO.FileNames.JSON_APP_CONFIG_FILE_NAME);
			return _localConfigurationPath;
		}
	}

	public static string CurrentConfiguration { get; private set; }
    public static Identity CurrentIdentity { get; private set; }

	/// <summary>
	/// Configuration, analytics and localization are set up only after the identity arrives, in
	/// that order; if the identity fails, none of the three callbacks runs.
	/// </summary>
	public ConfigurationManager(Action analyticsInit, Action localizationInit, Action notifyConfigurationUpdated, bool useLocalPath)
	{
		ApplicationManager.DoOnApplicationQuit += DeInit;
		ApplicationManager.DoOnApplicationPause += DoOnApplicationPause;

		this.notifyConfigurationUpdated = notifyConfigurationUpdated;
		this.useLocalPath = useLocalPath;

		// Need to grab identity before we can set up configuration because configuration structure may change (due to identity api level)
		IOManager.GetIdentity(
			delegate (Identity identity, string url, string error) {
				if (string.IsNullOrEmpty(error))
				{
					CurrentIdentity = identity;
					SetConfiguration();

					analyticsInit.Invoke();
					localizationInit.Invoke();
				}
				else
				{
					ErrorSystem.RaiseSoftError(new IOException(string.Format("ConfigurationManager: ctor: Failed getting Identity with error \"{0}\"", error)));
				}
			}
		);
	}

	/// <summary>
	/// Unhooks the static application events so they no longer reference this instance.
	/// </summary>
	~ConfigurationManager()
	{
		DeInit();
	}

	public void ApplyConfiguration(string path)
	{
		IOManager.GetConfiguration(path, ConfigurationReturned, false);
	}

	public void SetConfigurationToServer()
	{
		// ConfigurationDownloadTimeout goes to System.Timers.Timer, so it is read as milliseconds.
		// The timer fires once, on a pool thread, hence the hop to the main thread through Loom.
		getConfigurationTimeout = new System.Timers.Timer(CurrentIdentity.ConfigurationDownloadTimeout);
		getConfigurationTimeout.AutoReset = false;
		getConfigurationTimeout.Elapsed += new ElapsedEventHandler(
			( object sender, ElapsedEventArgs e ) => {
				Loom.QueueOnMainThread(
					delegate
					{
						// Acts only if no configuration has arrived yet; a configuration that
						// loaded earlier leaves the download alone.
						if (configuration == null)
						{
							getConfigurationTimeout.Stop();
							getConfigurationTimeout.Dispose();
							try
							{
								IOManager.CancelDownload(IOManager.GetServerConfigurationPath());	// Cancel the download for next time
							}
							catch (Exception)
							{
								Debug.LogError("catching download error");
								// Don't do anything with the exception
							}
						}
					}
				);
			}
		);
		getConfigurationTimeout.Start();
		IOManager.DownloadConfiguration(ConfigurationReturned);
	}

	public void ReloadConfiguration()
	{
		if (this.configuration != null)
		{
			this.notifyConfigurationUpdated();
		}
	}

	public ApplicationManager.ApplicationState GetDefaultState()
	{
		return (this.configuration != null) ? this.configuration.defaultState : ApplicationManager.ApplicationState.None;
	}

    /// <summary>
    /// With no configuration loaded yet this returns false.
    /// </summary>
    public bool UseSystemSleepTimeout()
    {
        return (this.configuration != null) ? this.configuration.UseSystemSleepTimeout() : false;
    }

	public List<ConfigurationBase> GetManagers(ApplicationManager applicationManager)
	{
		return (this.configuration != null) ? this.configuration.GetManagers(applicationManager).ToList() : new List<ConfigurationBase>();
	}

	private void DeInit()
	{
		ApplicationManager.DoOnApplicationPause -= DoOnApplicationPause;
		ApplicationManager.DoOnApplicationQuit -= DeInit;
	}

	/// <summary>
	/// Reloads on resume only, once the identity is known. The result replaces the current
	/// configuration only if it differs.
	/// </summary>
	private void DoOnApplicationPause(bool pause)
	{
		// paused is true when the app is going to close lots of memory
		// paused is false if the app is starting again, so we should check if the configuration changed
		// (once the identity has arrived: until then there is nothing to load it with)
		if (!pause && CurrentIdentity != null)
		{
			this.SetConfiguration();
		}
	}

	private void SetConfiguration()
	{
		if (this.useLocalPath)
		{
			this.ApplyConfiguration(localConfigurationPath);
		}
		else
		{
			this.SetConfigurationToServer();
		}
	}

    /// <summary>
    /// A configuration equal to the current one is ignored, so listeners are notified only when
    /// something changed. Any error, or a configuration that did not parse, raises a hard error and
    /// then falls back to the bundled local file, unless that file was the one that failed.
    /// </summary>
    private void ConfigurationReturned(Configuration newConfiguration, string url, string error)
    {
		if (string.IsNullOrEmpty(error) && newConfiguration != null)
		{
			if (this.configuration == null || !this.configuration.Equals(newConfiguration))
			{
                if(this.configuration == null)
                {
                    Log.Debug("New Configuration: Current Configuration NULL");
                }
                else
                {
                    Log.Debug("New Configuration");
                }

                Log.Debug("newConfiguration == null: " + (newConfiguration == null));

				this.configuration = newConfiguration;
				// Records the source url of the active configuration.
				CurrentConfiguration = url;
				this.notifyConfigurationUpdated();
			}
		}
		else
		{
            // This will throw if the asset manager doesn't have config.json (Unity's file functions can't read from the archive).
            // instead we'll try to wait for Unity's www to load it.
            ErrorSystem.RaiseHardError(new IOException("Configuration Manager: Configuration Returned: Fatal Error: " + error), GlobalDataKeys.ErrorKeys.LOCAL_CONFIGURATION_ERROR);

            if (url != localConfigurationPath)
            {
                Loom.QueueOnMainThread(delegate
					{
						this.ApplyConfiguration(localConfigurationPath);
					}
				);
            }
		}
    }
}
