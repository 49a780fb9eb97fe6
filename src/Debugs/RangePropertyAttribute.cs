using UnityEngine;

/// <summary>
/// Inspector range of a float field; only an editor drawer would read it, so it carries nothing here.
/// </summary>
public class RangePropertyAttribute : PropertyAttribute {
    public RangePropertyAttribute(float min, float max) {
    }
}
