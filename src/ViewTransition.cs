/*
 * Moves one element root from its active view to a new view. The constructor compares the two
 * views: target elements that the source view has not instantiated are loaded into to_intro, and
 * source elements with no entry in the target go into to_outro. Begin blocks input and starts
 * every outro and intro. Play runs the animations and schedules End after the longest one, or
 * calls End at once when none has a length; Control can scrub them instead of playing. End
 * finishes each element, records the new active view for the root, runs on_finished once and
 * allows input again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ViewTransition
{
	public const string default_element_root_name = "Element Root";
	public const string experience_element_root_name = "Experience UI Root";
	
	public enum Intent { Immediate, Forward, Back, Intro, }
	
	/// <summary>
	/// Lets Play call Begin itself when the caller has not done so.
	/// </summary>
	private bool did_begin;
	
	private readonly View from_view;
	private readonly View to_view;
	public readonly Intent intent;
	/// <summary>
	/// Set by Play; when true, End records from_view as the active view again, because the playback
	/// undid the change.
	/// </summary>
	public bool anim_backwards;
	
	private string element_root_name;
	
	public Action on_finished;
	
	private ViewTransition(View from_view, View to_view, Intent intent, string element_root_name)
	{
		this.from_view = from_view;
		this.to_view = to_view;
		this.intent = intent;
		this.element_root_name = element_root_name;
		
		// load new
		if(to_view != null)
		{
			if(to_view.gameobjects != null)
			{
				ViewElement element_instance = null;
				// Copies are made from the prefab objects in gameobjects, matched by index to the
				// names in elements. An element the source view already holds is shared with it
				// and is not introduced again.
				for(int i = 0; i < to_view.gameobjects.Count; i++)
				{
					string element = to_view.elements[i];
					
					if(from_view == null || !from_view.element_instances.TryGetValue(element, out element_instance) || !element_instance) {
						if(!string.IsNullOrEmpty(element)) {
							element_instance = ViewElement.Load(to_view.gameobjects[i], element_root_name);
							
							if(element_instance != null) {
								// Copies are activated here, while elements loaded by name stay
								// inactive until BeginIntro.
								element_instance.gameObject.SetActive(true);
								this.to_intro.Add(element_instance);
							}
						}
					}
					
					// Stored even when null, so the key exists and the outro pass below keeps the
					// element.
					to_view.element_instances[element] = element_instance;
				}
			}
			else
			{
				ViewElement element_instance = null;
				for(int i = 0; i < to_view.elements.Count; i++)
				{
					string element = to_view.elements[i];
					// Already-instantiated elements of this view are kept and not reintroduced; ones
					// destroyed since (a view shown again after a pop) are loaded anew.
					if(to_view.element_instances.TryGetValue(element, out element_instance) && element_instance) { continue; }
					element_instance = null;
					
					if(from_view == null || !from_view.element_instances.TryGetValue(element, out element_instance) || !element_instance) {
						if(!string.IsNullOrEmpty(element)) {
							element_instance = ViewElement.Load(element, element_root_name);
							
							if(element_instance != null) {
								this.to_intro.Add(element_instance);
							}
						}
					}
					
					to_view.element_instances[element] = element_instance;
				}
			}
		}
		
		// gather all elements from the old view that aren't in the new
		if(from_view != null)
		{
			for(int i = from_view.elements.Count - 1; i >= 0; i--)
			{
				string element = from_view.elements[i];
				// A key in the target keeps the element, even one stored as null after a failed
				// load.
				if(to_view != null && to_view.element_instances.ContainsKey(element)) { continue; }
				
				// Failed loads are recorded as null and destroyed elements are gone: nothing to play out.
				ViewElement old_element;
				if(from_view.element_instances.TryGetValue(element, out old_element) && old_element) { this.to_outro.Add(old_element); }
			}
		}
	}
	
	public static ViewTransition Prepare(View to_view, Intent intent = Intent.Forward, string element_root_name = default_element_root_name)
	{
		View from_view = null;
		// The source is whichever view was last recorded for this root; with none, every target
		// element is introduced.
		if (View.activeViews.ContainsKey(element_root_name))
			from_view = View.activeViews[element_root_name];
		return new ViewTransition(from_view, to_view, intent, element_root_name);
	}
	
	private readonly List<ViewElement> to_intro = new List<ViewElement>();
	private readonly List<ViewElement> to_outro = new List<ViewElement>();
	
	private bool destroyed;
	
	public void Begin()
	{
		// Set by End, so beginning a finished transition does nothing.
		if(destroyed) { return; }
		
		InputController.Disallow();
		
		// outro all elements not used by the new view
		for(int i = 0; i < to_outro.Count; i++) {
			to_outro[i].BeginOutro(this);
		}
		
		// intro all new elements
		for(int i = 0; i < to_intro.Count; i++) {
			to_intro[i].BeginIntro(this);
		}
		
		// set value for destruction logic
		did_begin = true;
	}
	
	public void End()
	{
		if (destroyed)
			return;
		// Set first so End runs only once, even when the delayed routine or a callback reaches it
		// again.
		destroyed = true;
		
		// end all old elements
		for(int i = 0; i < to_outro.Count; i++) {
			to_outro[i].EndOutro();
		}
		
		// end all new elements
		for(int i = 0; i < to_intro.Count; i++) {
			to_intro[i].EndIntro();
		}

		// For example, after Play(true) the root returns to from_view; otherwise it becomes
		// to_view.
		View.activeViews[element_root_name] = anim_backwards ? from_view : to_view;
		
		if(on_finished != null)
		{
			// The callback is taken and cleared before it runs, and the lists are emptied, so
			// later Control calls touch no elements.
			Action old_callback = on_finished;
			on_finished = null;
			to_outro.Clear();
			to_intro.Clear();
			old_callback();
		}
		
		InputController.Allow();
	}
	
	public void Control(float alpha)
	{
		for(int i = 0; i < to_outro.Count; i++) {
			to_outro[i].ControlTransition(alpha);
		}

		for(int i = 0; i < to_intro.Count; i++) {
			to_intro[i].ControlTransition(alpha);
		}
	}
	
	public void Play(bool backwards=false)
	{
		if(destroyed) { return; }
		
		if(!did_begin) {
			Begin();
		}
		
		// Set before the elements play, because PlayTransition reads it to choose each clip's
		// direction.
		anim_backwards = backwards;
		
		float duration = 0f;
		
		// play old elements
		for(int i = 0; i < to_outro.Count; i++)
		{
			float time = to_outro[i].PlayTransition();
			// The longest element sets the wait: an outro of 0.4 s and an intro of 1.2 s end the
			// transition after 1.2 s.
			if(time > duration) { duration = time; }
		}
		
		// play new elements
		for(int i = 0; i < to_intro.Count; i++)
		{
			float time = to_intro[i].PlayTransition();
			if(time > duration) { duration = time; }
		}
		
		if(duration > 0f) {
			Scheduler.StartCoroutine(EndRoutine(duration));
		}
		else {
			End();
		}
	}

	private IEnumerator EndRoutine(float delay)
	{
		yield return new WaitForSeconds(delay);
		// End may have been called directly during the wait.
		if(!destroyed) { End(); }
	}
}
