/*
 * Plays a sequence of serialized fade steps when activated. Each step zeroes its materials' alpha
 * and then interpolates it from StartAlpha to TargetAlpha over Duration, updating once per frame.
 * A step flagged to wait for the scan effect then holds until another component sets
 * doneWithOnScreenEffect. After the last step the whole GameObject is destroyed. Deactivation
 * stops the coroutine where it is and leaves the materials at whatever alpha they last received.
 */
namespace TrackingEffects.EffectBehaviors {
    using System.Collections;
    using UnityEngine;
    using Data;

    public class LogoEffect : EffectBehavior<EffectBehaviorData> {

        [System.NonSerialized]
        public Target target = null;

        [System.NonSerialized]
        public bool doneWithOnScreenEffect = false;

        /// <summary>
        /// Fade steps, run strictly in array order.
        /// </summary>
        [SerializeField]
        private State[] states = new State[0];

        protected override bool DoActivate() {
            StartCoroutine("DoUpdate");
            return true;
        }

        protected override void DoDeActivate() {
            StopCoroutine("DoUpdate");
        }

        private IEnumerator DoUpdate() {
            int currentStateIndex = 0;

            // With an empty states array no fade runs and the object is destroyed on the first
            // coroutine step.
            while (currentStateIndex < states.Length) {
                State currState = states[currentStateIndex];
                // Reset must run before Alpha is set, because the Alpha setter writes into the
                // colour cache that Reset allocates.
                currState.Reset();

                //Fade in Logo
                TimedDelay delay = new TimedDelay(currState.Duration);

                // The do-while applies Alpha at least once for each step before finished is
                // checked. Mathf.Lerp clamps its factor, so the alpha never passes TargetAlpha.
                do {
                    delay.Update();

                    currState.Alpha = Mathf.Lerp(currState.StartAlpha, currState.TargetAlpha, delay.delta);
                    yield return new WaitForEndOfFrame();
                } while (!delay.finished);

                // doneWithOnScreenEffect is never cleared here, so once it is set every later
                // waiting step passes without pausing.
                while (!doneWithOnScreenEffect && currState.WaitForScanEffectFinished) {
                    yield return new WaitForEndOfFrame();
                }
            
                currentStateIndex += 1;
            }
            Destroy(gameObject);
        }

        [System.Serializable]
        private class State {

            [SerializeField,Range(0,1)]
            private float waitForDownloadPercent;
            [SerializeField]
            private bool waitForScanEffectFinished;
            [SerializeField]
            private float duration = 1.0f;
            [SerializeField, Range(0, 1)]
            private float startAlpha;
            [SerializeField, Range(0, 1)]
            private float targetAlpha = 1.0f;
            private float alpha;

            [SerializeField]
            private Material[] materials = new Material[0];
            private Color[] colors;



            /// <summary>
            /// Caches each material's current colour with alpha forced to 0 and writes it back.
            /// Every step therefore starts invisible, and Alpha later reuses the cached RGB.
            /// </summary>
            public void Reset() {
                colors = new Color[materials.Length];
                for (int i = 0; i < materials.Length; ++i) {
                    colors[i] = materials[i].color;
                    colors[i].a = 0.0f;
                    materials[i].color = colors[i];
                }
            }

            public float Duration {
                get { return duration; }
            }

            public float WaitForDownloadPercent {
                get { return waitForDownloadPercent; }
            }

            public bool WaitForScanEffectFinished {
                get { return waitForScanEffectFinished; }
            }

            public float StartAlpha {
                get { return startAlpha; }
            }

            public float TargetAlpha {
                get { return targetAlpha; }
            }

            /// <summary>
            /// Writes the new alpha into each cached colour and assigns the whole colour back to
            /// its material. Any RGB change made to a material after Reset is overwritten by the
            /// cached value.
            /// </summary>
            public float Alpha {
                get { return alpha; }

                set { 
                    alpha = value;
                    for (int i = 0; i < materials.Length; ++i) {
                        colors[i].a = alpha;
                        materials[i].color = colors[i];
                    }
                }
            }
        }
    }
}
