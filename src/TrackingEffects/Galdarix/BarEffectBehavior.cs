/*
 * Grows a bar sprite toward PhaseCompletion.FullPercent, with the colour and fill rate taken from
 * the data. Activation starts the coroutine and deactivation stops it.
 */
using UnityEngine;
using System.Collections;
using TrackingEffects.EffectBehaviors;

namespace TrackingEffects.Galdarix
{
	public class BarEffectBehavior : EffectBehavior<BarEffectData>
	{
		[SerializeField]
		UIWidget barArea;

		[SerializeField]
		UISprite bar;

		float currentPercent;
		bool done = false;

		public BarEffectBehavior() { }

		public bool finished { get { return this.done; } }

		protected override bool DoActivate()
		{
			bar.color = data.Color;
			StartCoroutine("ChasePercent");
			return true;
		}

		protected override void DoDeActivate()
		{
			StopAllCoroutines();
		}

		/// <summary>
		/// Each frame closes a fixed fraction of the gap, per frame rather than per second. With
		/// rate 0.1 and target 1, the values go 0.1, 0.19, 0.271, clamped to 0..1. The width is
		/// that fraction of the area width, truncated.
		/// </summary>
		private IEnumerator ChasePercent()
		{
			currentPercent = 0f;
			while(enabled)
			{
				float delta = PhaseCompletion.FullPercent - currentPercent;
				currentPercent = Mathf.Clamp01(currentPercent + delta * data.FillPercentPerSecond);
				bar.width = (int)(currentPercent * barArea.width);
				yield return new WaitForEndOfFrame();
			}
			// Reached only when the loop ends because the component is disabled. StopAllCoroutines
			// ends the coroutine without getting here.
			done = true;
		}

	}
}		
