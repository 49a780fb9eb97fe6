/*
 * Switches the logo to its implosion when the linked view element begins a transition out; it
 * listens only while this component is enabled.
 */
using UnityEngine;

public class BitL7LogoTransitionHandler : MonoBehaviour
{
	public ViewElement element;
	public BitL7Logo logo;

	private void OnEnable()
	{
		element.on_begin_transition += OnBeginTransition;
	}

	private void OnDisable()
	{
		element.on_begin_transition -= OnBeginTransition;
	}

	private void OnBeginTransition()
	{
		if (element.transition_out == true)
		{
			logo.state = BitL7Logo.State.Implode;
		}
	}
}
