/*
 * Menu input logger that reports its input type as "Button".
 */
using UnityEngine;

public class AnalyticsMenuButtonLogger : AnalyticsMenuInputLogger
{
	protected override string InputType
	{ 
		get 
		{ 
			return "Button";
		}
	}
}
