/*
 * Keeps at most one on-screen tracking effect, created from trackingEffectData only in AR state
 * when no target is tracked. The chapter callbacks point the effect at the downloading chapter,
 * start its decompression or deactivate it. Leaving AR destroys every active TrackingEffectBase in
 * the scene. The reference is dropped only when trackingEffectData calls ClearTrackingEffect, and
 * then the next trigger can create a new effect.
 */
using UnityEngine;
using System;
using Targets;
using TrackingEffects.Data;

namespace TrackingEffects
{
	public class TrackingEffectsManager : ITrackingEffectsCallbacks
	{
		TrackingEffectData trackingEffectData = null;
		/// <summary>
		/// Returns false until Init succeeds, so every check before then treats no target as
		/// tracked.
		/// </summary>
		Func<bool> anyTargetsTracked = () => false;
		TrackingEffectBase onScreenEffect = null;

		public TrackingEffectsManager()
		{ }

		/// <summary>
		/// If setup fails, both out handlers are no-op lambdas, so callers can subscribe them
		/// either way. anyTargetsTracked is replaced only on success.
		/// </summary>
		public bool Init(Func<bool> anyTargetsTracked, out ApplicationManager.ApplicationStateChanged applicationChangedStateAction, out Action<IARTarget> trackingFoundAction)
		{
			bool setupSuccessful = this.trackingEffectData != null && this.trackingEffectData.Init(ClearTrackingEffect);
			if (setupSuccessful)
			{
				this.anyTargetsTracked = anyTargetsTracked;
				applicationChangedStateAction = this.StateChanged;
				trackingFoundAction = this.TrackingFound;
			}
			else
			{
				applicationChangedStateAction = (ApplicationManager.ApplicationState o, ApplicationManager.ApplicationState c) => { };
				trackingFoundAction = (IARTarget t) => { };
			}

			return setupSuccessful;
		}

		/// <summary>
		/// If no effect can be made, because the state is not AR or there is no data, the target is
		/// not stored anywhere.
		/// </summary>
		public void ChapterStartedDownloading(IChapterData target)
		{
			if (this.onScreenEffect == null)
			{
				GenerateOnScreenEffect();
			}

			if (this.onScreenEffect != null)
			{
				this.onScreenEffect.target = target;
			}
		}

		/// <summary>
		/// Only deactivates; the reference stays until ClearTrackingEffect is called back.
		/// </summary>
		public void ChapterIsDoneDownloading(IChapterData target)
		{
			if (this.onScreenEffect != null)
			{
				this.onScreenEffect.Deactivate();
			}
		}

		public void ChapterStartedDecompressing()
		{
			if (onScreenEffect != null)
			{
				onScreenEffect.DecompressStart();
			}
		}

		public void ChapterDoneDecompressing()
		{
			if (this.onScreenEffect != null)
			{
				this.onScreenEffect.Deactivate();
			}
		}

		public void TargetIsDeActive(ITargetTransform target)
		{
			if (this.onScreenEffect != null)
			{
				this.onScreenEffect.Deactivate();
			}

			// A deactivated effect stays referenced until its clear callback, so a new one is made
			// only when the reference was already null.
			if (this.onScreenEffect == null && !anyTargetsTracked())
			{
				GenerateOnScreenEffect();
			}
		}

		private void StateChanged(ApplicationManager.ApplicationState oldState, ApplicationManager.ApplicationState currentState)
		{
			if (currentState == ApplicationManager.ApplicationState.AR)
			{
				DoARActivated();
			}
			else if (currentState != ApplicationManager.ApplicationState.AR)
			{
				ClearAllEffects();
			}
		}

		private void TrackingFound(IARTarget target)
		{ }

		/// <summary>
		/// Given to trackingEffectData.Init as its clear callback. Only the on-screen effect's
		/// reference is dropped; other effects are ignored.
		/// </summary>
		private void ClearTrackingEffect(TrackingEffectBase trackingEffect, ITargetTransform target)
		{
			if (trackingEffect == onScreenEffect)
			{
				this.onScreenEffect = null;
			}
		}

		private void DoARActivated()
		{
			if (this.onScreenEffect == null && !anyTargetsTracked())
			{
				GenerateOnScreenEffect();
			}
		}

		private void ClearAllEffects()
		{
			// FindObjectsOfType returns only active objects, so inactive effects are not destroyed
			// here.
			TrackingEffectBase[] trackingEffects = (TrackingEffectBase[])UnityEngine.Object.FindObjectsOfType(typeof(TrackingEffectBase));
			foreach (TrackingEffectBase trackingEffect in trackingEffects)
			{
				if (trackingEffect && trackingEffect.gameObject)
				{
					UnityEngine.Object.Destroy(trackingEffect.gameObject);
				}
			}
			this.onScreenEffect = null;
		}

		private void GenerateOnScreenEffect()
		{
			// The Unity bool check on Instance means a missing or destroyed ApplicationManager
			// yields no effect.
			if (this.onScreenEffect == null && ApplicationManager.Instance && ApplicationManager.Instance.State == ApplicationManager.ApplicationState.AR)
			{
				this.onScreenEffect = GenerateTrackingEffect(null);
			}
		}

		private TrackingEffectBase GenerateTrackingEffect(IARTarget target)
		{
			if (ApplicationManager.Instance.State != ApplicationManager.ApplicationState.AR ||
				this.trackingEffectData == null)
			{
				return null;
			}

			// Called from this class only with a null target, so the cast passes null.
			return this.trackingEffectData.Create((ITargetTransform)target);
		}
	}
}
