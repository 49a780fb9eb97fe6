using System;
using System.Collections;
using System.Collections.Generic;
using Targets;
using SelvoZa.ORE.Modules.Targets;
using UnityEngine;

/// <summary>
/// attempts to focus camera if touched
/// </summary>
public class TouchFocus : MonoBehaviour
{
    /// <summary>
    /// True while at least one target is tracked. Taps only refocus when this is false.
    /// </summary>
    bool tracking;

    /// <summary>
    /// Null until continuous autofocus has been tried. False means the camera refused it, so the
    /// automatic switches back are skipped from then on.
    /// </summary>
    private bool? continuousSuccess;

    readonly List<IARTarget> activeTargets = new List<IARTarget>();

    private void Awake()
    {
        //bind to targetmanager events
        TargetManager.TrackingFoundEvent += AddTracking;
        TargetManager.TrackingLostEvent += RemoveTracking;
        //bind to UIManager transition event
        UIManager.AppMenuTransitionFinished += ChangedMenu;
    }

    private void Update()
    {
        if (tracking == false)
        {
            // Only the end of the first touch counts. The mouse check covers the editor and
            // desktop.
            if ((Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended)
                || Input.GetMouseButtonUp(0))
            {
                TriggerAutoFocus();
            }
        }
    }

    /// <summary>
    /// listener for targetmanager found event
    /// </summary>
    /// <param name="obj">tracked target</param>
    private void AddTracking(IARTarget obj)
    {
        // Targets are not deduplicated, so a target reported found twice needs two lost events
        // before tracking drops.
        activeTargets.Add(obj);
        tracking = true;
    }

    /// <summary>
    /// listener for targetmanager lost event
    /// </summary>
    /// <param name="obj">tracked target</param>
    private void RemoveTracking(IARTarget obj)
    {
        activeTargets.Remove(obj);

        // Tracking stays on until every found target has been lost again.
        if (activeTargets.Count <= 0)
        {
            tracking = false;

            if (continuousSuccess == null || continuousSuccess.Value)
            {
                SwitchToAutoIfAble();
            }
        }
    }

    /// <summary>
    /// switch on menu change
    /// </summary>
    /// <param name="newMenuState">new menu state</param>
    private void ChangedMenu(string newMenuState)
    {
        // Entering the AR menu always retries continuous focus, even after a refusal. It is the
        // only path that can turn a false result back to true.
        if (newMenuState == "AR")
        {
            SwitchToContinuousAuto();
        }
        else if (continuousSuccess == null || continuousSuccess.Value)
        {
            SwitchToAutoIfAble();
        }
    }

    /// <summary>
    /// impromptu autofocus trigger if not tracking
    /// </summary>
    private void TriggerAutoFocus()
    {
        if (!tracking)
        {
            // Stopping first means repeated taps restart the one-second wait instead of stacking
            // coroutines. Stopping by name only works because the coroutine is started by name.
            StopCoroutine("TriggerAutoFocusAndEnableContinuousFocus");
            StartCoroutine("TriggerAutoFocusAndEnableContinuousFocus");
        }
    }

    /// <summary>
    /// trigger autofocus and return to continuousfocus after delay
    /// </summary>
    /// <returns>success of focus request</returns>
    private IEnumerator TriggerAutoFocusAndEnableContinuousFocus()
    {
        //switch to triggerautofocus
        if (CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO))
        {
            //wait for focus to have effect
            yield return new WaitForSeconds(1);
        }

        // This also runs when trigger-auto was refused, which returns to continuous focus without
        // waiting.
        SwitchToAutoIfAble();
    }

    /// <summary>
    /// switch to contextual autofocus
    /// </summary>
    private void SwitchToAutoIfAble()
    {
        if (continuousSuccess == null || continuousSuccess.Value)
        {
            SwitchToContinuousAuto();
        }
    }

    /// <summary>
    /// switch to autofocus
    /// </summary>
    private void SwitchToContinuousAuto()
    {
        //switch to continuousautofocus
        continuousSuccess = CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
    }
}
