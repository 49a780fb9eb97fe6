/*
 * Settings for the bar effect: the fill fraction applied each frame, and the bar colour, which
 * defaults to opaque (50, 50, 255).
 */
using UnityEngine;
using TrackingEffects.EffectBehaviors;
using TrackingEffects.Data;

namespace TrackingEffects.Galdarix
{
	public class BarEffectData : EffectBehaviorData
	{
		Color32 defaultColor = new Color32(50, 50, 255, 0xFF);

		public BarEffectData() { }

		public float FillPercentPerSecond { get; private set; }
		public Color32 Color 
		{ 
			get
			{
				return this.defaultColor;
			}
			private set
			{
				this.defaultColor = value;
			}
		}

		/// <summary>
		/// Includes the base class text after this class's own values.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[BarEffectData: FillPercentPerSecond={0}, Color={1}, base={2}]", FillPercentPerSecond, Color, base.ToString());
		}
	}
}
