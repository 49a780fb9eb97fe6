/*
 * Wraps the ParticleSystem on this object as a one-shot effect. Activation plays the emitter and
 * starts a coroutine that lets it emit for startFadingTime seconds and then stops emission. The
 * coroutine then fades the material's "_Alpha" property from 1 toward 0 over fadeLength, clears
 * the particles and destroys the GameObject. Deactivation stops that coroutine and stops and
 * clears the emitter. The emitter is cached in Awake.
 */
namespace TrackingEffects.EffectBehaviors {
    using System.Collections;
    using UnityEngine;
    using Data;

    public class ParticleEffect : EffectBehavior<EffectBehaviorData> {

        private ParticleSystem emitter;
        [SerializeField]
        private float startFadingTime = 1.0f;
        [SerializeField]
        private float fadeLength = 1.0f;

        public float size {
            get { return emitter.startSize;  }

            set {
                // Skipping an unchanged value avoids copying out and rewriting every live particle
                // on each assignment.
                if (emitter.startSize != value) {
                    emitter.startSize = value;

                    //update existing particles
                    ParticleSystem.Particle[] particles = new ParticleSystem.Particle[emitter.particleCount];
                    // The array is sized from particleCount first, so the count returned here
                    // matches the array length and every copied particle is resized.
                    int particleCount = emitter.GetParticles(particles);
                    for (int i = 0; i < particles.Length; i++) {
                        particles[i].size = value;
                    }
                    emitter.SetParticles(particles, particleCount);
                }
            }
        }

        protected override bool DoActivate() {
            StartCoroutine("UpdateParticle");            
            emitter.Play();
            return true;
        }

        protected override void DoDeActivate() {
            StopAllCoroutines();
            emitter.Stop();
            emitter.Clear();
        }

        protected virtual IEnumerator UpdateParticle() {
            // Accessing renderer.material gives this renderer its own material instance, so the
            // fade does not alter other emitters sharing the asset.
            Material particleMaterial = emitter.renderer.material;

            yield return new WaitForSeconds(startFadingTime);
            // Stop only halts new emission; particles already alive keep moving while they fade.
            emitter.Stop();

            TimedDelay fadeTime = new TimedDelay(fadeLength);
            while (!fadeTime.finished) {
                fadeTime.Update();
                float delta = fadeTime.delta;

                // The alpha written is one minus the timer delta; a delta of 0.25, for example,
                // writes 0.75.
                particleMaterial.SetFloat("_Alpha", 1.0f - delta);

                yield return new WaitForEndOfFrame();
            }

            emitter.Clear();
            Destroy(this.gameObject);
        }

        private void Awake() {
            emitter = this.GetComponent<ParticleSystem>();
        }
    }
}
