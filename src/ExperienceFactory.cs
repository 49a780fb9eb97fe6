/*
 * Base for factories that build an experience object, place it under a parent with optional
 * overrides and report it through creationFinished.
 */
using System;

using UnityEngine;
using Utilities;

using Targets;

public abstract class ExperienceFactory
{
	protected readonly Transform parent;
	protected readonly Vector3? scaleOverride;
	protected readonly Vector3? rotationOverride;
	protected readonly Vector3? positionOverride;
	protected readonly Action<GameObject> creationFinished;
	
	
	
	protected ExperienceFactory(Transform parent, Vector3? positionOverride, Vector3? rotationOverride, Vector3? scaleOverride, Action<GameObject> creationFinished)
	{
		this.parent = parent;
		this.positionOverride = positionOverride;
		this.rotationOverride = rotationOverride;
		this.scaleOverride = scaleOverride;
		this.creationFinished = creationFinished;
	}
	
	
	
	/// <summary>
	/// Re-parents first, then applies only the overrides that were given; rotation is read as Euler
	/// angles.
	/// </summary>
	protected void ApplyTransformations(Transform experience)
	{
		experience.parent = parent;
		
		if(scaleOverride.HasValue)
		{
			experience.localScale = (Vector3)scaleOverride;
		}
		
		if(rotationOverride.HasValue)
		{
			experience.localRotation = Quaternion.Euler((Vector3)rotationOverride);
		}
		
		if(positionOverride.HasValue)
		{
			experience.localPosition = (Vector3)positionOverride;
		}
	}
	
	/// <summary>
	/// Takes the centre of the region (x + z/2, y + w/2), shifts it so 0.5 is the target's middle,
	/// scales it by targetSize and flips y onto Z. Region (0.5, 0.5, 0.5, 0.5) with size (2, 1) and
	/// unit scale gives (0.5, 0, -0.25). A zero parent scale counts as 1.
	/// </summary>
	protected static Vector3 GeneratePositionFromRegion(Vector2 targetSize, Vector4 region, Vector3 parentLossyScale)
	{
		float x = (region.x - 0.5f) + (region.z * 0.5f);
		float y = (region.y - 0.5f) + (region.w * 0.5f);
		x *= targetSize.x;
		y *= targetSize.y * -1.0f;
		
		
		float xFactor = parentLossyScale.x != 0? parentLossyScale.x : 1.0f;
		float zFactor = parentLossyScale.z != 0? parentLossyScale.z : 1.0f;
		
		return new Vector3( x/xFactor, 0.0f, y/zFactor );
	}
}
