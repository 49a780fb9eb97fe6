using System;
using UnityEngine;

/// <summary>
/// IMGUI menu drawn by UIManager when debugging is on: reloads the configuration, applies the
/// server one, or applies a local configuration file by path.
/// </summary>
public class DebugMenu
{
	private Action reloadConfiguration;
	private UIManager.ApplyConfiguration applyConfiguration;
	private string localConfigurationPath = string.Empty;

	public void SetReloadConfigurationDelegate(Action configurationReload)
	{
		reloadConfiguration = configurationReload;
	}

	public void SetApplyConfigurationDelegate(UIManager.ApplyConfiguration configurationApply)
	{
		applyConfiguration = configurationApply;
	}

	public void DrawGUI()
	{
		using(new GUIGroupAlignment(GUIAlignment.Vertical))
		{
			if(GUILayout.Button("Reload Configuration") && reloadConfiguration != null)
			{
				reloadConfiguration();
			}
			if(GUILayout.Button("Apply Server Configuration") && applyConfiguration != null)
			{
				applyConfiguration(null);
			}
			localConfigurationPath = GUILayout.TextField(localConfigurationPath);
			if(GUILayout.Button("Apply Local Configuration") && applyConfiguration != null && !string.IsNullOrEmpty(localConfigurationPath))
			{
				applyConfiguration(localConfigurationPath);
			}
		}
	}

	public void Destroy()
	{
		reloadConfiguration = null;
		applyConfiguration = null;
	}
}
