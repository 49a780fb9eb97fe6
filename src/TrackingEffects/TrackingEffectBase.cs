using System;
using UnityEngine;
using TrackingEffects.Data;

namespace TrackingEffects
{
	/// <summary>
	/// An effect shown while scanning, while a found target's chapter downloads, and while a
	/// chapter change takes long.
	/// </summary>
	public abstract class TrackingEffectBase : MonoBehaviour
	{
		Action<TrackingEffectBase, ITargetTransform> clearCallback;
		ITargetTransform trackedTarget;
		protected bool deactivated;

		/// <summary>
		/// Null while scanning; setting a target means one was found and its chapter is downloading.
		/// </summary>
		public ITargetTransform target
		{
			protected get { return trackedTarget; }
			set
			{
				trackedTarget = value;
				TargetChanged();
			}
		}

		internal void Init(TrackingEffectData data, Action<TrackingEffectBase, ITargetTransform> clearCallback, ITargetTransform target)
		{
			this.clearCallback = clearCallback;
			SetData(data);
			this.target = target;
		}

		/// <summary>
		/// A chapter change is taking long.
		/// </summary>
		public abstract void DecompressStart();

		protected abstract void SetData(TrackingEffectData data);

		protected abstract void TargetChanged();

		protected abstract void HideEffects();

		/// <summary>
		/// Hides the effects, leaves the chapter-change indicator, frees the manager's slot at once
		/// and destroys the effect; later calls do nothing.
		/// </summary>
		public void Deactivate()
		{
			if (deactivated)
			{
				return;
			}
			deactivated = true;
			StopAllCoroutines();
			HideEffects();
			ChapterChangingIndicator.RemoveSubscriber(this);
			if (clearCallback != null)
			{
				clearCallback(this, trackedTarget);
			}
			Destroy(gameObject);
		}
	}
}
