/*
 * Drives a slide show's timing and touch input on top of an AnimationController. Register hands
 * out the serialized parts and the slide callbacks, and Init then supplies the interval and the
 * controller. Play either waits out the interval in the ProcessInterval coroutine or advances the
 * animation. The slide start and end callbacks reset the interval and call Change, so each slide
 * holds for transitionInterval seconds before the animation continues. Taps toggle a stop flag,
 * and drags past a threshold quick-play the clips. intervalDelta holding a value means a wait is
 * pending.
 */
using System;
using System.Collections;

using UnityEngine;

namespace Experience.SlideShow
{
    /// <summary>
    /// The internal content's behavior in regards to the slide show experience.
    /// </summary>
    public class SlideShowBehavior : MonoBehaviour, IDraggableSlideShow, ITouchableSlideShow
    {
        /// <summary>
        /// Accumulated drag distance, in either direction, that must be exceeded before a drag
        /// counts as a swipe.
        /// </summary>
        private const float DRAG_THRESHOLD = 15f;

        [SerializeField]
        private UISprite background;
        [SerializeField]
        private Transform scrollRoot;
        [SerializeField]
        private Transform slideContainer;

        private float transitionInterval;
        private AnimationController animationController;

        /// <summary>
        /// Its sign flips after each use, so the panel's clip offset alternately moves by +0.002
        /// and -0.002 and returns to where it started.
        /// </summary>
        private float clipNudge = 0.002f;

        private float? intervalDelta = null;
        /// <summary>
        /// Drag distance since the drag started; null after a swipe fires, so the rest of that drag
        /// is ignored.
        /// </summary>
        private float? dragDelta = null;

        /// <summary>
        /// Toggled by taps; while it is true, Play returns without doing anything.
        /// </summary>
        private bool shouldStop = false;
        /// <summary>
        /// Set by a swipe so that the press release ending it is not treated as a tap.
        /// </summary>
        private bool performedASwipe = false;
        /// <summary>
        /// Set by the redirect callback; the next running Play calls Change instead of Play on the
        /// controller.
        /// </summary>
        private bool redirectOccoured = false;

        /// <summary>
        /// Register the <see cref="SlideShowBehavior"/> components to along with method callbacks for the caller to utilize.
        /// </summary>
        /// <param name="background">This components background upon which you can tint or swith sprites.</param>
        /// <param name="scrollRoot">The scroll root's transform.</param>
        /// <param name="slideContainer">The slide container's transform.</param>
        /// <param name="startOfSlideCallback">The callback to utilize towards an event pipe: method(slideIndex);</param>
        /// <param name="endOfSlideCallback">The callback to utilize towards an event pipe: method(slideIndex);</param>
        /// <param name="redirectCallback">The callback to utilize towards an event pipe: method();</param>
        public void Register(out UISprite background, out Transform scrollRoot, out Transform slideContainer, out Action<int> startOfSlideCallback, out Action<int> endOfSlideCallback, out Action redirectCallback)
        {
            background = this.background;
            scrollRoot = this.scrollRoot;
            slideContainer = this.slideContainer;
            startOfSlideCallback = SlideStart;
            endOfSlideCallback = SlideEnd;
            redirectCallback = Redirect;
        }

        /// <summary>
        /// Starts with a wait of the full interval pending, so the first Play waits before the
        /// animation runs.
        /// </summary>
        public void Init(float transitionInterval, AnimationController animationController)
        {
            this.intervalDelta = this.transitionInterval = transitionInterval;
            this.animationController = animationController;
        }

        public void SlidePressed(bool pressStarted)
        {
            if(pressStarted)
            {
                // The remaining intervalDelta is kept, so a later Play resumes the countdown from
                // where it stopped.
                StopCoroutine("ProcessInterval");
                animationController.pause = true;
            }
            else if(!this.performedASwipe)
            {
                // A tap toggles the stop flag. With no wait pending it then quick-plays in the
                // current direction (forward unless Reverse); otherwise it restarts the interval
                // wait through Play.
                shouldStop = !shouldStop;
                if(!intervalDelta.HasValue)
                {
                    animationController.QuickPlay(!(this.animationController.playDirection == PlayDirection.Reverse));
                }
                else
                {
                    Play();
                }
            }
            else
            {
                this.performedASwipe = false;
            }
        }

        public void SlideDragStarted()
        {
            this.dragDelta = 0;
        }

        public void SlideDrag(float delta)
        {
            if(this.dragDelta.HasValue)
            {
                this.dragDelta += delta;
                // Example: deltas of 10 and then 8 sum to 18, which is past 15, so a swipe fires.
                // A positive total plays backward and a negative one forward, and any pending wait
                // is dropped.
                if(Mathf.Abs((float)this.dragDelta) > DRAG_THRESHOLD)
                {
                    this.intervalDelta = null;
                    var forward = this.dragDelta > 0 ? false : true;
                    this.performedASwipe = true;
                    this.dragDelta = null;
                    this.animationController.QuickPlay(forward);
                }
            }
        }

        /// <summary>
        /// Restores the saved animation position and resumes timing; skipped until Init has
        /// supplied a controller.
        /// </summary>
        private void OnEnable()
        {
            if(animationController == null) { return; }

            animationController.enabled = true;
            Play();
        }

        private void OnDisable()
        {
            if(animationController == null) { return; }

            animationController.enabled = false;
        }

        private void Play()
        {
            if(animationController == null) { return; }

            if(this.shouldStop) { return; }

            if(intervalDelta.HasValue)
            {
                StartCoroutine("ProcessInterval");
            }
            else
            {
                if(this.redirectOccoured)
                {
                    this.redirectOccoured = false;
                    this.animationController.Change();
                }
                else
                {
                    this.animationController.Play();
                }
            }
        }

        /// <summary>
        /// Runs only while this object has an Animation component. Each frame it shifts the scroll
        /// root panel's clip offset by the nudge and flips the nudge's sign.
        /// </summary>
        private void Update()
        {
            if(animation != null)
            {
                var clipOffset = scrollRoot.GetComponent<UIPanel>().clipOffset;
                clipOffset.y += this.clipNudge;
                this.clipNudge *= -1;
                scrollRoot.GetComponent<UIPanel>().clipOffset = clipOffset;
            }
        }

        /// <summary>
        /// Counts intervalDelta down by frame time once per frame, then clears it and calls Play,
        /// which now advances the animation because no wait is pending. Example: 1 second at 60
        /// frames per second takes about 60 frames.
        /// </summary>
        private IEnumerator ProcessInterval()
        {
            while(intervalDelta.HasValue && intervalDelta > 0f)
            {
                intervalDelta -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            this.intervalDelta = null;

            Play();
        }

        /// <summary>
        /// Only acts while playing backward: it stops the slide at its start and begins a fresh
        /// interval wait.
        /// </summary>
        private void SlideStart(int slideIndex)
        {
            if(this.animationController.playDirection != PlayDirection.Reverse) { return; }

            this.animationController.Change();
            intervalDelta = transitionInterval;
            Play();
        }

        /// <summary>
        /// Ignored while playing backward; otherwise it holds the slide for a fresh interval before
        /// the animation moves on.
        /// </summary>
        private void SlideEnd(int slideIndex)
        {
            if(this.animationController.playDirection == PlayDirection.Reverse) { return; }

            intervalDelta = transitionInterval;
            this.animationController.Change();
            Play();
        }

        private void Redirect()
        {
            this.redirectOccoured = true;
        }
    }
}
