using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires its reactors when triggerObject's collider is touched (NGUI sends the click to the
/// touched object, which carries this trigger).
/// </summary>
public class TouchTrigger : TriggerBase
{
	public GameObject triggerObject;

	/// <summary>
	/// Each is sent "Fire" in list order.
	/// </summary>
	public List<BehaviorBase> fires = new List<BehaviorBase>();

	private void OnClick()
	{
		if (!Alive || triggerObject != gameObject)
		{
			return;
		}
		foreach (BehaviorBase fire in fires)
		{
			if (fire != null)
			{
				fire.SendMessage("Fire", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
