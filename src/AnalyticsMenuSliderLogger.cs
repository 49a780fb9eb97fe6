/*
 * Menu input logger that reports its input type as "Slider".
 */
using UnityEngine;

public class AnalyticsMenuSliderLogger : AnalyticsMenuInputLogger
{
	protected override string InputType
	{
		get
		{
			return "Slider";
		}
	}
}
