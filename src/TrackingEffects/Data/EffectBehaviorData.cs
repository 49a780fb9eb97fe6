using UnityEngine;
using TrackingEffects.EffectBehaviors;

namespace TrackingEffects.Data
{
	/// <summary>
	/// Configuration of one effect behaviour: the Resources path of its prefab, plus what a
	/// subclass adds.
	/// </summary>
	public class EffectBehaviorData
	{
		public EffectBehaviorData() { }

		public string Prefab { get; private set; }

		/// <summary>
		/// Instantiates the prefab under parent and hands this data to its effect behaviour; null
		/// when the prefab or the behaviour is missing.
		/// </summary>
		internal EffectBehaviorBase Instantiate(Transform parent)
		{
			GameObject effectObject = InstantiatePrefab(Prefab, parent);
			EffectBehaviorBase effect = effectObject != null ? effectObject.GetComponent<EffectBehaviorBase>() : null;
			if (effect == null)
			{
				Utilities.Log.Error("EffectBehaviorData: Instantiate: No effect behaviour in " + this);
				return null;
			}
			effect.SetData(this);
			return effect;
		}

		internal static GameObject InstantiatePrefab(string path, Transform parent)
		{
			GameObject prefab = string.IsNullOrEmpty(path) ? null : Resources.Load<GameObject>(path);
			if (prefab == null)
			{
				return null;
			}
			GameObject instance = (GameObject)Object.Instantiate(prefab);
			instance.transform.parent = parent;
			instance.transform.MakeLocalIdentity();
			return instance;
		}

		public override string ToString()
		{
			return string.Format("[EffectBehaviorData: Prefab={0}]", Prefab);
		}
	}
}
