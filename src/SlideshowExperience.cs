/*
 * Configures a slide show experience and builds it through the factory when created. The internal
 * constructor stores the settings. Create bundles them with the target transform and size into a
 * SlideshowData and passes HandleExperienceCreated as the callback. Downloads exposes the image
 * URLs, and Redirect gives the redirect target only when the end option is Redirect.
 */
using UnityEngine;

using Experience.SlideShow;

/// <summary>
/// Slide Show Experience.
/// </summary>
public class SlideshowExperience : AExperience
{
    /// <summary>
    /// The end options.
    /// </summary>
    public struct EndOptions
    {
        /// <summary>
        /// The end option.
        /// </summary>
        public enum Option
        {
            None,
            Replay,
            Redirect
        }

        public Option option;
        public string redirect;
    }

    private string[] imageURLs;
    private float transitionInterval = 1.0f;
    /// <summary>
    /// No constructor sets this, so Create passes 0.5.
    /// </summary>
    private float transitionDuration = .5f;
    private Vector4 region;
    private float aspectRatio;
    private Color backgroundColor;
    private bool allowSwipe;
    private bool touchPauseResumeDisabled;
    private EndOptions endOptions;

    public override string Redirect
    {
        // Null for the None and Replay options.
        get { return endOptions.option == EndOptions.Option.Redirect ? endOptions.redirect : null; }
    }

    public override string[] Downloads
    {
        get { return imageURLs; }
    }

    /// <summary>
    /// Leaves the settings at their defaults: no image URLs, and an end option of None, so Redirect
    /// returns null.
    /// </summary>
    public SlideshowExperience()
    {
    }

    internal SlideshowExperience(string[] imageURLs, Vector4 region, float aspectRatio, float transitionInterval, Color backgroundColor, bool allowSwipe, bool touchPauseResumeDisabled, EndOptions endOptions)
    {
        this.imageURLs = imageURLs;
        this.region = region;
        this.aspectRatio = aspectRatio;
        this.transitionInterval = transitionInterval;
        this.backgroundColor = backgroundColor;
        this.allowSwipe = allowSwipe;
        this.touchPauseResumeDisabled = touchPauseResumeDisabled;
        this.endOptions = endOptions;
    }

    protected override void Create()
    {
        SlideshowExperienceFactory.CreateExperience(new SlideshowData(this.targetGameObject.transform, TargetSize, imageURLs, region, aspectRatio, transitionInterval, transitionDuration, backgroundColor, allowSwipe, touchPauseResumeDisabled, endOptions), HandleExperienceCreated);
    }
}
