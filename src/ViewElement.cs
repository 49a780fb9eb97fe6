/*
 * A UI element that ViewTransition moves through intro and outro animations. Load instantiates it,
 * parents it under a persistent root object named by the caller and announces it through
 * OnElementLoaded. BeginIntro or BeginOutro picks an animation clip by transition intent and holds
 * it at speed 0. ControlTransition can then scrub it, or PlayTransition can run it. EndIntro or
 * EndOutro clears the transition state and destroys the element when its animation removed it from
 * view. The expected order is a Begin call, then Control or Play, then the matching End call.
 */
using UnityEngine;
using System;

public class ViewElement : MonoBehaviour
{
	public static event Action<ViewElement> OnElementLoaded;
	
	public Action on_begin_transition;
	public Action on_end_transition;
	/// <summary>
	/// Null when no transition is active, true during an outro and false during an intro.
	/// </summary>
	public bool? transition_out;
	
	private ViewTransition active_transition;
	
	private AnimationState anim;
	/// <summary>
	/// True when an outro has no clip of its own and reuses the intro clip run from its end.
	/// </summary>
	private bool anim_backwards;
	
	void Awake()
	{
		// Elements start inactive until BeginIntro or the loading transition activates them.
		gameObject.SetActive(false);
	}
	
	private void BeginTransition(ViewTransition transition, bool is_transition_out)
	{
		// A destroyed Unity object compares equal to null, so this stops calls that reach an
		// element already destroyed.
		if(this == null) { return; } // unity...
		
		// A second begin only logs, and the new transition then replaces the old one.
		if(active_transition != null) {
			Debug.LogError("Transition already active", this);
		}
		
		active_transition = transition;
		transition_out = is_transition_out;

		if(on_begin_transition != null) {
			on_begin_transition();
		}
	}
	
	private void EndTransition()
	{
		if(this == null) { return; } // unity...

		if(active_transition == null) {
			Debug.LogError("Transition already ended: "+this);
		}

		if(on_end_transition != null) {
			on_end_transition();
		}

		active_transition = null;
		transition_out = null;
		anim = null;
		anim_backwards = false;
	}
	
	public void ControlTransition(float alpha)
	{
		if(!anim) { return; }
		// Alpha runs from 0 to 1; for a reused intro clip it is inverted, so alpha 0.25 sets
		// normalizedTime 0.75.
		if(anim_backwards) { alpha = 1f - alpha; }
		
		anim.normalizedTime = alpha;
	}
	
	public float PlayTransition()
	{
		// With no clip this returns 0, which lets ViewTransition end at once when no element has
		// an animation.
		if(!anim) { return 0f; }
		
		anim.weight = 1f;
		anim.enabled = true;
		
		float duration;
		// The clip runs in reverse when its own reversal and the transition's playback direction
		// differ. For a 2 s clip at time 0.5, playing forward returns 1.5 s and playing in reverse
		// returns 0.5 s.
		if(anim_backwards != active_transition.anim_backwards) {
			anim.speed = -1f;
			duration = anim.time;
		}
		else {
			anim.speed = 1f;
			duration = anim.length - anim.time;
		}
		
		return duration;
	}
	
	public void BeginIntro(ViewTransition transition)
	{
		if(this == null) { return; } // unity...
		
		gameObject.SetActive(true);

		BeginTransition(transition, false);
		
		PrepareIntroAnimation(transition.intent);
		if(!anim) { return; }
		
		anim.enabled = true;
		// Speed 0 keeps the clip on its current frame, so it can be scrubbed until PlayTransition
		// sets a speed.
		anim.speed = 0f;
		anim.weight = 1f;
	}
	
	public void EndIntro()
	{
		if(this == null) { return; } // unity...
		
		// Read before EndTransition clears active_transition. An intro played backwards has been
		// undone, so the element is destroyed.
		bool previous_was_backwards = active_transition != null && active_transition.anim_backwards;
		
		EndTransition();
		// A transition begun by on_end_transition keeps the element.
		if(active_transition != null) { return; }
		
		if(previous_was_backwards) {
			gameObject.name = string.Empty; // prevent further caching
			Destroy(gameObject);
		}
	}
	
	public void BeginOutro(ViewTransition transition)
	{
		if(this == null) { return; } // unity...
		
		BeginTransition(transition, true);
		
		PrepareOutroAnimation(transition.intent);
		if(!anim) { return; }
		
		anim.enabled = true;
		anim.speed = 0f;
		anim.weight = 1f;
	}
	
	public void EndOutro()
	{
		if(this == null) { return; } // unity...
		
		// An outro played forward removes the element; an outro played backwards leaves it in
		// place.
		bool played_forwards = active_transition != null && !active_transition.anim_backwards;
		
		EndTransition();
		
		if(played_forwards) {
			gameObject.name = string.Empty; // prevent further caching
			Destroy(gameObject);
		}
	}
	
	private void PrepareIntroAnimation(ViewTransition.Intent intent)
	{
		if(!animation) return;
		
		// The clip name comes from the intent, for example Back gives "intro_back". Immediate gets
		// no fallback clip, so without its own clip it has no animation.
		anim = animation["intro_"+intent.ToString().ToLower()];
		if(!anim && intent != ViewTransition.Intent.Immediate) {
			anim = animation["intro"]; // fallback to default
		}
	}
	
	private void PrepareOutroAnimation(ViewTransition.Intent intent)
	{
		if(this == null) { return; } // unity...
		if(!animation) return;
		
		anim = animation["outro_"+intent.ToString().ToLower()];
		if(!anim && intent != ViewTransition.Intent.Immediate) {
			anim = animation["outro"]; // fallback to default
		}
		
		if(anim) { return; }
		
		// Without an outro clip, the intro clip is started from its end and marked backwards, so
		// both control and play run it in reverse.
		PrepareIntroAnimation(intent); // use backwards intro animation
		if(anim) {
			anim.normalizedTime = 1f;
			anim_backwards = true;
		}
	}
	
	/* new loader */
	
	public static ViewElement Load(string element_name, string element_root_name)
	{
		// A null or empty name returns null without raising an error; a missing prefab raises a
		// soft error.
		if(string.IsNullOrEmpty(element_name)) { return null; }
		
		GameObject prefab = (GameObject) Resources.Load(element_name, typeof(GameObject));
		if(prefab == null)
		{
			ErrorSystem.RaiseSoftError(new System.Exception("No prefab found for "+element_name));
			return null;
		}
		
		// create
		GameObject element_object = (GameObject) Instantiate(prefab, Vector3.zero, Quaternion.identity);
		
		return FinishLoad(element_object, element_root_name);
	}
	
	public static ViewElement Load(GameObject obj, string element_root_name)
	{
		// create
		obj.SetActive(true);
		// The source is active only while it is copied, so the clone is created active and its
		// components' Awake runs; the source is then made inactive again.
		GameObject element_object = Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
		obj.SetActive(false);
		
		// Plain objects get the component here, so that FinishLoad's GetComponent finds one.
		if(!element_object.GetComponent<ViewElement>())
		{
			element_object.AddComponent<ViewElement>();
		}
		
		element_object.SetActive(false);
		
		return FinishLoad(element_object, element_root_name);
	}
	
	private static ViewElement FinishLoad(GameObject element_object, string element_root_name)
	{
		// find cache container
		GameObject cache_container = GameObject.Find(element_root_name);
		// The root is looked up by name and created only once, then kept across scene loads; every
		// element loaded for that name is parented under it.
		if(!cache_container) {
			cache_container = new GameObject(element_root_name);
			DontDestroyOnLoad(cache_container);
		}
		
		// move inside cache container
		Transform t = element_object.transform;
		t.parent = cache_container.transform;
		t.MakeLocalIdentity();
		
		// retrieve script
		ViewElement element_script = element_object.GetComponent<ViewElement>();
		
		// done
		if(OnElementLoaded != null) {
			// Subscribers see the element after it has been parented and before the caller
			// receives it.
			OnElementLoaded(element_script);
		}
		return element_script;
	}
}
