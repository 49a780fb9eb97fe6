/*
 * Tracking effect using the shared tracking data, bar data twice and spinner data. Each state
 * override acts once and yields a single frame. Scanning detaches the object, resets its transform
 * and shows the scanning effect. The transition hides that effect and moves on to DownloadStart.
 * The download state shows the loading effect, and decompression shows the chapter-change effect.
 */
using UnityEngine;
using System.Collections;
using Targets;
using TrackingEffects.EffectBehaviors;
using TrackingEffects.Data;

namespace TrackingEffects.Galdarix
{
	using GaldarixTrackingEffectData = TrackingEffects.Data.TrackingEffectData;
	public class GaldarixTrackingEffect : TrackingEffect<
		GaldarixTrackingEffectData,
		BarEffectData,
		BarEffectData,
		SpinnerEffectData
	>
	{
		public GaldarixTrackingEffect() { }

		protected override IEnumerator OnUpdateScanning()
		{
			this.transform.parent = null;
			this.transform.MakeLocalIdentity();

			InstantiateScanningEffect();
			if (scanningEffect != null)
			{
				scanningEffect.Activate();
			}

			yield return null;
		}

		protected override IEnumerator OnUpdateTransitionToTracking()
		{
			if (scanningEffect != null)
			{
				scanningEffect.DeActivate();
			}

			// Set directly, so the download phase follows without waiting on any other event.
			state = State.DownloadStart;

			yield return null;
		}

		protected override IEnumerator OnUpdateDownloadStart()
		{
			if (InstantiateLoadingEffect())
			{
				loadingEffect.Activate();
			}

			yield return null;
		}

		protected override IEnumerator OnUpdateDecompressStart()
		{
			DisplayChapterChangeEffect();

			yield return null;
		}
	}
}
