/*
 * Holds a set of manager-data entries, a default application state and a list of device
 * descriptors. It turns the entries into ConfigurationBase components for an ApplicationManager
 * and reports whether the running device matches any sleep-timeout descriptor. Two configurations
 * are compared by their entries and default state. Both constructors leave defaultState and
 * useSystemSleepTimeout at their defaults, since these have private setters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Configuration
{
	public ManagerDataBase[] managersData = null;

	public Configuration()
	{
	}

	public Configuration(ManagerDataBase[] managersData)
	{
		this.managersData = managersData;
	}

	public ApplicationManager.ApplicationState defaultState { get; private set; }

    public DeviceData[] useSystemSleepTimeout { get; private set; }

    /// <summary>
    /// Returns true at the first non-null descriptor whose Matches is true. A null array, or no
    /// match, gives false.
    /// </summary>
    public bool UseSystemSleepTimeout()
    {
        if (useSystemSleepTimeout != null)
        {
            for (int index = 0; index < useSystemSleepTimeout.Length; ++index)
            {
                if (useSystemSleepTimeout[index] != null && useSystemSleepTimeout[index].Matches)
                {
                    return true;
                }
            }
        }

        return false;
    }

	/// <summary>
	/// Creates one component per entry, in array order. managersData must be non-null here, and the
	/// parameterless constructor leaves it null.
	/// </summary>
	public List<ConfigurationBase> GetManagers(ApplicationManager container)
	{
		List<ConfigurationBase> result = new List<ConfigurationBase>();
		for (int i = 0; i < this.managersData.Length; i++)
		{
			result.Add(this.managersData[i].Create(container));
		}
		return result;
	}

    /// <summary>
    /// Compares entries pairwise by position, so the same entries in another order are unequal.
    /// useSystemSleepTimeout takes no part in the comparison. Both managersData arrays must be
    /// non-null.
    /// </summary>
    public override bool Equals(object obj)
    {
        Configuration rhs = obj as Configuration;

        if(rhs == null)
        {
            return false;
        }

        if(this.managersData.Length != rhs.managersData.Length)
        {
            return false;
        }

        for (int i = 0; i < this.managersData.Length; i++)
        {
            if (!this.managersData[i].Equals(rhs.managersData[i]))
            {
                return false;
            }
        }

        if(this.defaultState != rhs.defaultState)
        {
            return false;
        }

        return true;
    }
}
