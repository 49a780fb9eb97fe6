/*
 * Abstract data type that creates ConfigurationBase components for an ApplicationManager;
 * Configuration.GetManagers calls Create on each one.
 */
using UnityEngine;

public abstract class ManagerDataBase : DataBase<ConfigurationBase, ApplicationManager>
{
	protected ManagerDataBase()
	{
	}
}
