using UnityEngine;

/// <summary>
/// Marks a GameObject that holds behaviours registered with the BehaviorController.
/// </summary>
public class BehaviorHelper : MonoBehaviour
{
}
