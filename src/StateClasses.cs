/*
 * Snapshot helpers that record part of a Unity object's state and put it back later: transform,
 * legacy Animation clips, Animator speed and AudioSource play state. Each captures on construction
 * without pausing. A later Store() with the default pause re-captures and freezes the component by
 * setting speeds to zero or pausing audio, and Restore puts the recorded values back. Copy
 * constructors duplicate a snapshot for the same component, and the animation speed dictionary
 * gets its own copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectState
{
    GameObject gameObject;

    public Vector3 localPosition;
    public Quaternion localRotation;
    public Vector3 localScale;
    public Transform parent;

    public GameObjectState(GameObject obj)
    {
        gameObject = obj;
        Store();
    }

    public void Store()
    {
        localPosition = gameObject.transform.localPosition;
        localRotation = gameObject.transform.localRotation;
        localScale = gameObject.transform.localScale;
        parent = gameObject.transform.parent;
    }
    public void Restore()
    {
        // The parent is assigned first because changing it keeps the world pose; setting the local
        // values afterwards places the object relative to the restored parent.
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = localPosition;
        gameObject.transform.localRotation = localRotation;
        gameObject.transform.localScale = localScale;
    }
}

public class AnimationComponentState
{
    Animation animationComponent;

    public float animationTime;
    public Dictionary<string, float> animationSpeeds = new Dictionary<string, float>();
    public string animationPlaying = "";

    public AnimationComponentState(Animation animationComponent)
    {
        this.animationComponent = animationComponent;
        Store(false);
    }

    public AnimationComponentState(AnimationComponentState state)
    {
        animationComponent = state.animationComponent;
        animationPlaying = state.animationPlaying;
        animationTime = state.animationTime;
        animationSpeeds = new Dictionary<string, float>(state.animationSpeeds);
    }

    public void Store(bool pause = true)
    {
        if (animationComponent != null)
        {
            // Enumerating an Animation yields its AnimationState entries. If several states are
            // playing, the last one visited is kept as animationPlaying. Every state's speed is
            // recorded before pausing sets it to zero.
            foreach (AnimationState animationState in animationComponent)
            {
                if (animationComponent.IsPlaying(animationState.name))
                {
                    animationPlaying = animationState.name;
                    animationTime = animationState.normalizedTime;
                }

                if (animationSpeeds.ContainsKey(animationState.name))
                {
                    animationSpeeds[animationState.name] = animationState.speed;
                }
                else
                {
                    animationSpeeds.Add(animationState.name, animationState.speed);
                }

                if (pause)
                {
                    animationState.speed = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Refreshes only which clip is playing and its normalized time, stopping at the first playing
    /// state. Recorded speeds are left untouched, and animationPlaying is cleared when nothing
    /// plays.
    /// </summary>
    public void Update()
    {
        foreach (AnimationState state in animationComponent)
        {
            if (animationComponent.isPlaying)
            {
                if (animationComponent.IsPlaying(state.name))
                {
                    animationPlaying = state.name;
                    animationTime = state.normalizedTime;
                    break;
                }
            }
            else
            {
                animationPlaying = "";
            }
        }
    }

    public void Restore()
    {
        if (animationComponent != null)
        {
            foreach (AnimationState animationState in animationComponent)
            {
                if (animationSpeeds.ContainsKey(animationState.name))
                {
                    animationState.speed = animationSpeeds[animationState.name];
                    // Only the recorded clip is rewound to its stored normalized time and played.
                    // Other states just get their speed back, and states missing from the
                    // dictionary are left as they are.
                    if (animationPlaying == animationState.name)
                    {
                        animationState.normalizedTime = animationTime;
                        animationComponent.Play(animationState.name);
                    }
                }
            }
        }
    }
}

public class AnimatorComponentState
{
    Animator animator;

    float speed;

    public AnimatorComponentState(Animator animator)
    {
        this.animator = animator;
        Store(false);
    }

    public AnimatorComponentState(AnimatorComponentState state)
    {
        animator = state.animator;
        speed = state.speed;
    }

    public void Store(bool pause = true)
    {
        speed = animator.speed;
        if (pause)
        {
            animator.speed = 0;
        }
    }

    public void Restore()
    {
        animator.speed = speed;
    }
}

public class AudioSourceComponentState
{
    AudioSource source;

    bool playing;

    public AudioSourceComponentState(AudioSource source)
    {
        this.source = source;
        Store(false);
    }

    public AudioSourceComponentState(AudioSourceComponentState state)
    {
        source = state.source;
        playing = state.playing;
    }

    public void Store(bool pause = true)
    {
        playing = source.isPlaying;
        if (pause)
        {
            source.Pause();
        }
    }

    public void Restore()
    {
        // Play is called only if the source was playing when the state was stored, so a stopped
        // source stays silent.
        if (playing)
        {
            source.Play();
        }
    }
}
