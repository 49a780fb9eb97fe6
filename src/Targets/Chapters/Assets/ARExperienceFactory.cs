/*
 * CreateExperience builds a factory and asks IOManager for the bundle, with BundleLoaded as the
 * callback. That delegate is the only thing that keeps the factory alive until the load answers.
 * BundleLoaded copies the main asset under the parent, and the base class's ApplyTransformations
 * applies the overrides. It then logs how long the work took and hands the result to
 * creationFinished. The error path hands back null through the same call.
 */
using System;
using UnityEngine;
using Utilities;

namespace Targets.Chapters.Assets
{
    /// <summary>
    /// Loads an AR experience's asset bundle from the cache and places a copy of its main asset on
    /// the target with the experience's overrides; the copy is handed back inactive, or null when the
    /// bundle gives no object.
    /// </summary>
    public class ARExperienceFactory : ExperienceFactory
    {
        private readonly IAnalyticsExperience analyticsExperience;
        private readonly AnalyticsDefaultExperienceParameters analyticsDefaultParams;
        private readonly string bundleURL;
        /// <summary>
        /// Taken when the factory is constructed, so the logged duration spans the bundle load and
        /// the instantiation. For example, a factory made at 12.0 s whose bundle arrives at 12.8 s
        /// logs 0.8.
        /// </summary>
        private readonly float startTime = Time.time;

        public static void CreateExperience(IAnalyticsExperience analyticsExperience, AnalyticsDefaultExperienceParameters analyticsDefaultParams, Transform parent, Vector2 targetSize, string bundleURL, Vector3? positionOverride, Vector3? rotationOverride, Vector3? scaleOverride, string redirect, Action<GameObject> done)
        {
            ARExperienceFactory factory = new ARExperienceFactory(analyticsExperience, analyticsDefaultParams, parent, bundleURL, positionOverride, rotationOverride, scaleOverride, done);
            IOManager.GetAssetBundle(bundleURL, factory.BundleLoaded, false);
        }

        private ARExperienceFactory(IAnalyticsExperience analyticsExperience, AnalyticsDefaultExperienceParameters analyticsDefaultParams, Transform parent, string bundleURL, Vector3? positionOverride, Vector3? rotationOverride, Vector3? scaleOverride, Action<GameObject> done)
            : base(parent, positionOverride, rotationOverride, scaleOverride, done)
        {
            this.analyticsExperience = analyticsExperience;
            this.analyticsDefaultParams = analyticsDefaultParams;
            this.bundleURL = bundleURL;
        }

        private void BundleLoaded(UnityEngine.Object asset, string url, string error)
        {
            GameObject content = asset as GameObject;
            // Both a failed load and an asset that is not a GameObject come out null here and take
            // the error path.
            if (content == null)
            {
                Log.Error("ARExperienceFactory: BundleLoaded: No content in " + bundleURL + ": " + error);
                creationFinished(null);
                return;
            }

            GameObject experience = UnityEngine.Object.Instantiate(content);
            // The copy is deactivated before anything else, so the caller gets it inactive and
            // chooses when to show it.
            experience.SetActive(false);
            // The content keeps its own pose, now relative to the target, unless overridden.
            experience.transform.parent = parent;
            experience.transform.localPosition = content.transform.localPosition;
            experience.transform.localRotation = content.transform.localRotation;
            experience.transform.localScale = content.transform.localScale;
            // This runs after the asset's own pose has been copied, so any override wins over it.
            ApplyTransformations(experience.transform);

            if (analyticsExperience != null)
            {
                analyticsExperience.LogExperienceInstantiationFinished(analyticsDefaultParams, bundleURL, Time.time - startTime);
            }
            creationFinished(experience);
        }
    }
}
