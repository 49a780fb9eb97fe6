using UnityEngine;

/// <summary>
/// Limits a float field to a range in the inspector.
/// </summary>
public class RangePropertyAttribute : PropertyAttribute
{
  public readonly float min;
  public readonly float max;

  public RangePropertyAttribute(float min, float max)
  {
    this.min = min;
    this.max = max;
  }
}
