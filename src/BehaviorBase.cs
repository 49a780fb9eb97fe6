/*
 * Base for components whose per-frame work is driven by BehaviorController instead of Unity's own
 * Update. Each instance registers itself on Start and keeps trying every frame until that
 * succeeds. The controller then calls UpdateBehavior and LateUpdateBehavior while the component is
 * Alive. Alive follows enable and disable: disabling deactivates the component, and re-enabling
 * copies the controller's global state.
 */
using UnityEngine;

public abstract class BehaviorBase : MonoBehaviour
{
    private bool registered = false;
    private bool alive = false;

    public bool Alive
    {
        get
        {
            return alive;
        }

        set
        {
            // Setting true on a disabled component falls into the else branch and deactivates it,
            // so Alive only becomes true while the component is enabled.
            if(alive != value)
            {
                if(value && enabled)
                {
                    ActivateBehavior();
                    alive = true;
                }
                else
                {
                    DeactivateBehavior();
                    alive = false;
                }
            }
        }
    }

    public virtual void UpdateBehavior() { }
    public virtual void LateUpdateBehavior() { }
    public virtual void ResetBehavior() { }

    protected virtual void ActivateBehavior() { }
    protected virtual void DeactivateBehavior() { }

    protected virtual void DoOnDestroy() { }

    private void Awake()
    {
    }

    private void Start()
    {
        Register();
    }

    void OnDestroy()
    {
        DoOnDestroy();
        BehaviorController.UnregisterBehavior(this);
    }

    void OnDisable()
    {
        Alive = false;
    }

    private void OnEnable()
    {
        if(registered == true)
        {
            Alive = BehaviorController.Alive;
        }
    }

    /// <summary>
    /// Retries registration each frame, which covers the case where no controller existed at Start;
    /// once registered this does nothing.
    /// </summary>
    private void Update()
    {
        Register();
    }

    protected void Register()
    {
        if(!registered)
        {
            registered = BehaviorController.RegisterBehavior(this);
        }
    }

    protected static void Log(object message, Object context = null)
    {
        if(IOManager.LoggingLevel <= IOManager.LogLevel.ERRORS)
        {
            return;
        }
        if(context == null)
        {
            Debug.Log(message);
        }
        else
        {
            Debug.Log(message, context);
        }
    }

    protected static void LogWarning(object message, Object context = null)
    {
        if(IOManager.LoggingLevel < IOManager.LogLevel.ERRORS)
        {
            return;
        }
        if(context == null)
        {
            Debug.LogWarning(message);
        }
        else
        {
            Debug.LogWarning(message, context);
        }
    }
}
