/*
 * Adds each frame's delta time to a running total and, once the total reaches time, sets
 * Core.AllowGPS to true a single time; the done flag then stops further counting.
 */
using UnityEngine;
using Utilities;

public class AllowGPSTimed :MonoBehaviour
{
	public float time = 1f;
	private float elapsedTime;
	private bool done;
	
	public AllowGPSTimed()
	{
		
	}
	
	void Update()
	{
		if(done)
		{
			return;
		}
		elapsedTime += Time.deltaTime;
		if(elapsedTime >= time)
		{
			Core.AllowGPS = true;
			done = true;
		}
	}
}
