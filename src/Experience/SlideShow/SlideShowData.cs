/*
 * Holds the settings a slide show is built from, ranging from the target and image URLs to
 * transition timing and end options. All of them are set once by the constructor: the fields are
 * readonly, and the two properties have private setters, so nothing changes after construction.
 */
using UnityEngine;

namespace Experience.SlideShow
{
    /// <summary>
    /// The data for the slide show.
    /// </summary>
    public class SlideshowData
    {
        public readonly Transform targetGameObject;
        public Vector2 targetSize { get; private set; }
        public readonly string[] imageURLs;
        public Vector4 region { get; private set; }
        public readonly float aspectRatio;
        public readonly float transitionInterval;
        public readonly float transitionDuration;
        public readonly Color backgroundColor;
        public readonly bool allowSwipe;
        public readonly bool touchPauseResumeDisabled;
        public readonly SlideshowExperience.EndOptions endOptions;

        /// <summary>
        /// Creates a new slide show that contains slides to display.
        /// </summary>
        public SlideshowData(Transform targetGameObject, Vector2 targetSize, string[] imageURLs, Vector4 region, float aspectRatio, float transitionInterval, float transitionDuration, Color backgroundColor, bool allowSwipe, bool touchPauseResumeDisabled, SlideshowExperience.EndOptions endOptions)
        {
            // Logs the swipe flag at debug level each time an instance is built.
            Utilities.Log.Debug("allowSwipe = '" + allowSwipe.ToString() + "'");
            this.targetGameObject = targetGameObject;
            this.targetSize = targetSize;
            this.imageURLs = imageURLs;
            this.region = region;
            this.aspectRatio = aspectRatio;
            this.transitionInterval = transitionInterval;
            this.transitionDuration = transitionDuration;
            this.backgroundColor = backgroundColor;
            this.allowSwipe = allowSwipe;
            this.touchPauseResumeDisabled = touchPauseResumeDisabled;
            this.endOptions = endOptions;
        }
    }
}
