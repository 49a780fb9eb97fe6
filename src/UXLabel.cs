/*
 * Copies each UXLabelStyle field onto the required UILabel whenever a style is applied, so every
 * label using one style asset matches it.
 */
using UnityEngine;

/// <summary>
/// UXLabel.
/// </summary>
[ExecuteInEditMode, RequireComponent(typeof(UILabel))]
public class UXLabel : UXBehaviour<UXLabelStyle, UILabel>
{
	/// <summary>
	/// UXLabel constructor.
	/// </summary>
    public UXLabel()
    {

    }

	/// <summary>
	/// Apply the style.
	/// </summary>
	protected override void OnApplyStyle()
	{
		// The color field is inherited from UXWidgetStyle.
		behavior.color					= style.color;
		behavior.fontSize				= style.size;	
		behavior.keepCrispWhenShrunk	= style.keepCrisp;
		// UILabel spacing is integral, so the cast truncates toward zero: 1.9 becomes 1 and -1.9
		// becomes -1.
		behavior.spacingX 				= (int)style.spacing.x;
		behavior.spacingY 				= (int)style.spacing.y;
		behavior.supportEncoding		= style.encoding;
		behavior.applyGradient 			= style.gradient;
		behavior.effectStyle			= style.effect;
		behavior.gradientTop			= style.gradientTop;
		behavior.gradientBottom			= style.gradientBottom;
		behavior.effectColor			= style.effectColor;
		behavior.effectDistance			= style.effectDistance;
	}
}
