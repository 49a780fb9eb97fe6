/*
 * Base component for a status lifecycle. Activate, Deactivate and Destroy each set Changing, run
 * an overridable step that succeeds by default, then set the result state or Error. OnDestroy runs
 * Destroy when the object is destroyed some other way, so DoDestroy still runs.
 */
using UnityEngine;
using System.Timers;

public abstract class ConfigurationBase : MonoBehaviour
{
    ObjectStatus status;

	protected ConfigurationBase()
	{
	}

	public virtual ObjectStatus Status
    {
        get
        {
            return status;
        }
        protected set
        {
            status = value;
        }
    }

	public void Activate()
	{
		this.Status = ObjectStatus.Changing;
		if (this.DoActivate())
		{
			this.Status = ObjectStatus.Active;
		}
		else
		{
			this.Status = ObjectStatus.Error;
		}
	}

	protected virtual bool DoActivate()
	{
		return true;
	}

	public void Deactivate()
	{
		this.Status = ObjectStatus.Changing;
		if (this.DoDeactivate())
		{
			this.Status = ObjectStatus.Inactive;
		}
		else
		{
			this.Status = ObjectStatus.Error;
		}
	}

	protected virtual bool DoDeactivate()
	{
		return true;
	}

	/// <summary>
	/// Object.Destroy is called whether or not DoDestroy succeeded.
	/// </summary>
	public void Destroy()
	{
		this.Status = ObjectStatus.Changing;
		if (this.DoDestroy())
		{
			this.Status = ObjectStatus.Destroying;
		}
		else
		{
			this.Status = ObjectStatus.Error;
		}
		UnityEngine.Object.Destroy(this);
	}

	protected virtual bool DoDestroy()
	{
		return true;
	}

	/// <summary>
	/// Only Destroying counts as already handled. After a failed DoDestroy the status is Error, so
	/// this runs Destroy, and DoDestroy, a second time.
	/// </summary>
	private void OnDestroy()
	{
		if (this.Status != ObjectStatus.Destroying)
		{
			this.Destroy();
		}
	}
}
