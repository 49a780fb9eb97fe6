/*
 * Runs card dragging on this object. Awake points the screen raycaster at gui3DCamera. Enabling
 * turns on the box collider and drag recognizer, and disabling turns them off, resetting the
 * tracked finger both times. OnDrag tracks the finger that started a drag. If that finger moves
 * more vertically than horizontally, the controller disables itself, which also shuts off the
 * collider and recognizer until something enables it again.
 */
using System;
using UnityEngine;

namespace UI.Cards.Lists
{
    public class CardDragController : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        Camera gui3DCamera;

        BoxCollider boxCollider;
        DragRecognizer dragRecognizer;
        ScreenRaycaster screenRaycaster;

        /// <summary>
        /// -1 means no finger is being tracked.
        /// </summary>
        int fingerIndex = -1;
        #endregion


        #region Properties

        #endregion

        #region Methods
        void Awake ()
        {
            boxCollider = GetComponent<BoxCollider>();
            dragRecognizer = GetComponent<DragRecognizer>();
            screenRaycaster = GetComponent<ScreenRaycaster>();

            if (screenRaycaster != null)
            {
                // Raycasts for gestures are made only through gui3DCamera.
                screenRaycaster.Cameras = new Camera[] { gui3DCamera };
            }
        }

        void OnEnable ()
        {
            boxCollider.enabled = true;
            dragRecognizer.enabled = true;
            // Reset so a drag that began before enabling is not treated as the tracked one.
            fingerIndex = -1;
        }

        void OnDisable ()
        {
            boxCollider.enabled = false;
            dragRecognizer.enabled = false;
            fingerIndex = -1;
        }

        void OnDrag(DragGesture gesture)
        {
            var firstFinger = gesture.Fingers[0];

            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                // Only the finger that started the drag is followed; updates from other fingers
                // are ignored.
                fingerIndex = firstFinger.Index;
            }
            else if (fingerIndex == firstFinger.Index)
            {
                if (gesture.Phase == ContinuousGesturePhase.Updated)
                {
                    // Example: a delta of (3, 5) is mostly vertical and disables dragging; (5, 5)
                    // is a tie and does not.
                    if (Mathf.Abs(gesture.DeltaMove.x) < Mathf.Abs(gesture.DeltaMove.y))
                    {
                        enabled = false;
                    }
                }
                else if (gesture.Phase == ContinuousGesturePhase.Ended)
                {
                    // The drag has ended, so the next drag must start again before updates count.
                    fingerIndex = -1;
                }
            }
        }
        #endregion
    }
}
