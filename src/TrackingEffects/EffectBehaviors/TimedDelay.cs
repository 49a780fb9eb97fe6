using UnityEngine;

namespace TrackingEffects.EffectBehaviors {
    /// <summary>
    /// Counts frame time up to a duration; Update is called once per frame.
    /// </summary>
    public class TimedDelay {
        readonly float duration;
        float elapsed;

        public TimedDelay(float seconds) {
            duration = seconds;
        }

        public void Update() {
            elapsed += Time.deltaTime;
        }

        /// <summary>
        /// Share of the duration passed, from 0 to 1; a zero duration is done at once.
        /// </summary>
        public float delta { get { return duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f; } }

        public bool finished { get { return elapsed >= duration; } }
    }
}
