/*
 * Central scheduler that keeps a list of registered BehaviorBase components and calls their update
 * hooks each frame while its global alive flag is set. The static members work through the single
 * instance captured in Awake, so registration is refused before that instance exists and behaviors
 * retry. Changing the global flag pushes the new state to every registered behavior. It also holds
 * one exclusive trigger slot that a TriggerBase can claim and only that same trigger can release.
 */
using UnityEngine;
using System.Collections.Generic;

public class BehaviorController : MonoBehaviour
{
    /// <summary>
    /// Set by the most recent Awake, so a later controller replaces an earlier one for every static
    /// caller.
    /// </summary>
    private static BehaviorController instance = null;
    private TriggerBase exclusiveTrigger = null;

    private List<BehaviorBase> behaviors = new List<BehaviorBase>();
    private bool alive = true;

    private void Awake()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update ()
    {
        if(!alive) return;
        // The list is copied so that a behavior registering or unregistering during its update
        // cannot change the list being enumerated.
        List<BehaviorBase> behaviorList = new List<BehaviorBase>(behaviors);
        foreach(BehaviorBase behavior in  behaviorList)
        {
            if(behavior.Alive)
            {
                behavior.UpdateBehavior();
            }
        }
    }

    void LateUpdate ()
    {
        if(!alive) return;
        List<BehaviorBase> behaviorList = new List<BehaviorBase>(behaviors);
        foreach (BehaviorBase behavior in behaviorList)
        {
            if (behavior.Alive)
            {
                behavior.LateUpdateBehavior();
            }
        }
    }

    void ResetAll()
    {
        foreach(BehaviorBase behavior in behaviors)
        {
            behavior.ResetBehavior();
        }
    }

    public static void ResetChildren(GameObject obj)
    {
        if(obj == null)
        {
            Debug.LogWarning("BehaviorController: ResetChildren: Was told to reset a null gameObject.");
            return;
        }

        if (obj.transform == null)
        {
            Debug.LogWarning("BehaviorController: ResetChildren: Was told to reset a gameObject with a null transform.");
            return;
        }

        foreach (BehaviorBase behavior in instance.behaviors)
        {
            if(behavior != null)
            {
                if (behavior.transform != null)
                {
                    // IsChildOf is also true for obj's own transform, so behaviors on obj itself
                    // are reset along with those on its descendants.
                    if (behavior.transform.IsChildOf(obj.transform))
                    {
                        behavior.ResetBehavior();
                    }
                }
                else
                {
                    Debug.LogWarning("BehaviorController: ResetChildren: One of the behaviors within this instance has a null transform.");
                }

            }
            else
            {
                Debug.LogWarning("BehaviorController: ResetChildren: One of the behaviors within this instance is null.");
            }
        }
    }

    public static bool Alive { get {
            if(instance == null) return false;
            return instance.alive;
        } set { instance.SetAlive(value); } }

    private void SetAlive(bool value)
    {
        // Pushing the state only on a real change avoids re-running each behavior's activate or
        // deactivate hook.
        if(alive != value)
        {
            alive = value;
            if(alive)
            {
                foreach(BehaviorBase behavior in behaviors)
                {
                    behavior.Alive = true;
                }
            }
            else
            {
                foreach (BehaviorBase behavior in behaviors)
                {
                    behavior.Alive = false;
                }
            }
        }
    }

    public static bool RegisterBehavior(BehaviorBase behavior)
    {
        // Duplicates are refused and return false. A new behavior is made alive at once if the
        // controller is alive, and its GameObject gets a BehaviorHelper if it has none.
        if(instance != null && !instance.behaviors.Contains(behavior))
        {
            instance.behaviors.Add(behavior);
            if(instance.alive)
            {
                behavior.Alive = true;
            }
            if(!behavior.gameObject.GetComponent<BehaviorHelper>())
            {
                behavior.gameObject.AddComponent<BehaviorHelper>();
            }

            return true;
        }
        return false;
    }

    public static bool UnregisterBehavior(BehaviorBase behavior)
    {
        if (instance != null && instance.behaviors.Contains(behavior))
        {
            instance.behaviors.Remove(behavior);
            behavior.Alive = false;
            return true;
        }
        return false;
    }

    public static TriggerBase GetExclusiveTrigger()
    {
        if(instance != null)
        {
            return instance.exclusiveTrigger;
        }
        return null;
    }

    /// <summary>
    /// First claim wins: this returns false while any trigger holds the slot, even when the holder
    /// asks again.
    /// </summary>
    public static bool SetExclusiveTrigger(TriggerBase trigger)
    {
        if(instance.exclusiveTrigger != null)
        {
            return false;
        }
        instance.exclusiveTrigger = trigger;
        return true;
    }

    public static void ReleaseExclusiveTrigger(TriggerBase trigger)
    {
        if(instance.exclusiveTrigger == trigger)
        {
            // only release if given the correct trigger (owner)
            instance.exclusiveTrigger = null;
        }
        else
        {
            Debug.LogError("BehaviorController: trying to release exclusive trigger from incorrect trigger!");
        }
    }
}
