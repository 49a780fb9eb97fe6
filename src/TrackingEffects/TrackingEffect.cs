using System.Collections;
using TrackingEffects.Data;
using TrackingEffects.EffectBehaviors;

namespace TrackingEffects
{
	/// <summary>
	/// A tracking effect run as a state machine: entering a state runs its OnUpdate handler once as
	/// a coroutine, and a handler may move on to the next state. TScan and TLoad are the data of the
	/// scanning and loading effects, TChange that of the chapter-change indicator.
	/// </summary>
	public abstract class TrackingEffect<TData, TScan, TLoad, TChange> : TrackingEffectBase
		where TData : TrackingEffectData
		where TScan : EffectBehaviorData
		where TLoad : EffectBehaviorData
		where TChange : EffectBehaviorData
	{
		public enum State
		{
			Scanning,
			TransitionToTracking,
			DownloadStart,
			DecompressStart
		}

		protected TData data;
		protected EffectBehavior<TScan> scanningEffect;
		protected EffectBehavior<TLoad> loadingEffect;
		State currentState;

		protected State state
		{
			get { return currentState; }
			set
			{
				currentState = value;
				if (!deactivated)
				{
					StartCoroutine(OnUpdate(value));
				}
			}
		}

		IEnumerator OnUpdate(State newState)
		{
			switch (newState)
			{
				case State.TransitionToTracking:
					return OnUpdateTransitionToTracking();
				case State.DownloadStart:
					return OnUpdateDownloadStart();
				case State.DecompressStart:
					return OnUpdateDecompressStart();
				default:
					return OnUpdateScanning();
			}
		}

		protected virtual IEnumerator OnUpdateScanning() { yield break; }
		protected virtual IEnumerator OnUpdateTransitionToTracking() { yield break; }
		protected virtual IEnumerator OnUpdateDownloadStart() { yield break; }
		protected virtual IEnumerator OnUpdateDecompressStart() { yield break; }

		public override void DecompressStart()
		{
			state = State.DecompressStart;
		}

		protected override void SetData(TrackingEffectData data)
		{
			this.data = data as TData;
		}

		protected override void TargetChanged()
		{
			state = target == null ? State.Scanning : State.TransitionToTracking;
		}

		protected override void HideEffects()
		{
			if (scanningEffect != null)
			{
				scanningEffect.DeActivate();
			}
			if (loadingEffect != null)
			{
				loadingEffect.DeActivate();
			}
		}

		protected EffectBehavior<TScan> InstantiateScanningEffect()
		{
			if (scanningEffect == null && data != null && data.ScanningEffect != null)
			{
				scanningEffect = data.ScanningEffect.Instantiate(transform) as EffectBehavior<TScan>;
			}
			return scanningEffect;
		}

		/// <summary>
		/// True when a loading effect exists, made now or before.
		/// </summary>
		protected bool InstantiateLoadingEffect()
		{
			if (loadingEffect == null && data != null && data.LoadingEffect != null)
			{
				loadingEffect = data.LoadingEffect.Instantiate(transform) as EffectBehavior<TLoad>;
			}
			return loadingEffect != null;
		}

		protected void DisplayChapterChangeEffect()
		{
			ChapterChangingIndicator.AddSubscriber(this);
		}
	}
}
