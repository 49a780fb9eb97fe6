/*
 * Base component that logs a press-down to the assigned analytics app, sending its InputType and
 * the GameObject's name, and warns if no app is assigned.
 */
using UnityEngine;

public abstract class AnalyticsMenuInputLogger : MonoBehaviour 
{
	protected abstract string InputType { get; }

	[HideInInspector] public IAnalyticsApp analytics;

	private void OnPress( bool isPressed )
	{
		if ( isPressed )
		{
			if ( analytics == null )
			{
				Utilities.Log.Warning( "Analytics Menu Button Logger: On Press: Analytics was null." );
				return;
			}

			analytics.LogMenuButtonPressed( InputType, name );
		}
	}
}
