using UnityEngine;
using TrackingEffects.Data;

namespace TrackingEffects.EffectBehaviors {
    /// <summary>
    /// One visual part of a tracking effect, shown by Activate and hidden by DeActivate.
    /// </summary>
    public abstract class EffectBehaviorBase : MonoBehaviour {
        public bool IsActivated { get; private set; }

        /// <summary>
        /// The object is switched on first, so DoActivate can start coroutines on it.
        /// </summary>
        public void Activate() {
            if (IsActivated) {
                return;
            }
            gameObject.SetActive(true);
            IsActivated = DoActivate();
        }

        public void DeActivate() {
            // The effect may have destroyed itself when it finished.
            if (this == null) {
                return;
            }
            DoDeActivate();
            IsActivated = false;
            gameObject.SetActive(false);
        }

        protected abstract bool DoActivate();

        protected abstract void DoDeActivate();

        internal abstract void SetData(EffectBehaviorData data);
    }

    /// <summary>
    /// An effect behaviour set up from configuration data of type TData.
    /// </summary>
    public abstract class EffectBehavior<TData> : EffectBehaviorBase where TData : EffectBehaviorData {
        protected TData data;

        internal override void SetData(EffectBehaviorData data) {
            this.data = data as TData;
        }
    }
}
