using Newtonsoft.Json;

namespace Targets.Chapters.Data
{
    public class ChapterData
    {
        /// <summary>
        /// The parameterless form gives no experiences, Disable on tracking loss, and lighting on.
        /// </summary>
        public ChapterData() : this (new string[0], TrackingLossAction.Disable, true)
        {

        }

        internal ChapterData (string[] experienceKeys, bool defaultLighting = true ) : this (experienceKeys,TrackingLossAction.Disable,defaultLighting)
        {

        }

        internal ChapterData (string[] experienceKeys, TrackingLossAction trackingLossAction = TrackingLossAction.Disable, bool defaultLighting = true)
        {
            this.experienceKeys = experienceKeys;
            this.trackingLossAction = trackingLossAction;
            this.defaultLighting = defaultLighting;
        }




        /// <summary>
        /// Refers to the Light.enabled in the scene.
        /// </summary>
        public bool defaultLighting { get; private set; }


        /// <summary>
        /// The keys to look for in the list of experiences
        /// </summary>
        public string[] experienceKeys { get; private set; }
        /// <summary>
        /// What the ExperienceReactor will do when the target tracking is lost
        /// </summary>
        public TrackingLossAction trackingLossAction { get; private set; }

        /// <summary>
        /// Information for how to transition out of the current chapter and unstart and how to start into the next chapter.
        /// </summary>
        public TransitionData transition { get; private set; }


        /// <summary>
        /// Runtime state only. It is never read from JSON and it is not reset by Dispose.
        /// </summary>
        [JsonIgnore]
        internal bool hasDownloadedAllNeededFiles = false;
    }
}
