/*
 * Clicking this object sets Core.AllowGPS to the value of allow, so one button can grant or refuse
 * GPS.
 */
using UnityEngine;
using Utilities;

public class AllowGPSButton :MonoBehaviour
{
	public bool allow = true;
	
	public AllowGPSButton ()
	{
	}
	
	void OnClick()
	{
		Core.AllowGPS = allow;
	}
}
