using UnityEngine;

/// <summary>
/// The transform of a target's GameObject.
/// </summary>
public interface ITargetTransform
{
	Transform Transform { get; }
}
