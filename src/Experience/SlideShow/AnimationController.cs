/*
 * Plays a sequence of animation clips on one Animation component as slides, with one clip active
 * at a time. The constructor registers each clip under its index and poses the object at the first
 * frame of clip 0. Play, QuickPlay and Change all go through ProcessAnimationState, which either
 * runs the current clip in the requested direction or steps to the neighbouring clip. The private
 * index setter is the only place the active state switches, and it parks each newly selected clip
 * at speed zero. The enabled property saves and restores the clip's normalized time so playback
 * can pick up where it stopped.
 */
using UnityEngine;

namespace Experience.SlideShow
{
    /// <summary>
    /// Controls the animations of an <see cref="Animation"/> component.
    /// </summary>
    public class AnimationController
    {
        /// <summary>
        /// Normalized speed used by QuickPlay, four times the speed Play uses; its sign carries the
        /// direction.
        /// </summary>
        private const float QUICK_PLAY_SPEED = 4f;

        private readonly GameObject gameObject;
        private readonly Animation animation;
        private readonly bool loop;
        private readonly bool redirect;
        /// <summary>
        /// One state per clip, named by its index; a null clip leaves a null entry that the index
        /// never selects.
        /// </summary>
        private readonly AnimationState[] states;

        /// <summary>
        /// Normalized time saved when the controller is disabled; null means nothing is saved,
        /// which the enabled getter reports as enabled.
        /// </summary>
        private float? _lastIndexTime = null;

        /// <summary>
        /// Last speed passed to ProcessAnimationState; its sign is the play direction, and pause =
        /// false resumes with it. The initial 1 reports Forward before anything has played.
        /// </summary>
        private float velocity = 1f;
        /// <summary>
        /// -1 means no clip is selected; Play, QuickPlay, Change and the pause setter then do
        /// nothing.
        /// </summary>
        private int _index = -1;

        /// <param name="animation">The unity animation component.</param>
        /// <param name="clips">The animation clips to play.</param>
        /// <param name="loop">Should the animation resart when done?</param>
        /// <param name="redirect">Should the animation reverse itself before replaying?</param>
        public AnimationController(Animation animation, AnimationClip[] clips, bool loop, bool redirect)
        {
            this.gameObject = animation.gameObject;
            this.animation = animation;
            this.loop = loop;
            this.redirect = redirect;
            this.states = new AnimationState[clips.Length];
            for(int i = 0, j = clips.Length; i < j; i++)
            {
                if(clips[i] != null)
                {
                    // The clip's name is its index as text, so states[i] and the name i.ToString()
                    // refer to the same state.
                    this.animation.AddClip(clips[i], i.ToString());
                    this.states[i] = this.animation[i.ToString()];
                }
                else
                {
                    Utilities.Log.Error(string.Format("Experience.SlideShow.AnimationController: ctor: Clip index #{0} was null.", i));
                }
            }
            // Only a non-null first clip selects an index; if clip 0 is null the controller stays
            // at -1 even when later clips exist.
            if(clips.Length > 0 && this.states[0] != null)
            {
                this.index = 0;
                // Poses the object at time 0 of the first clip so the first slide shows before
                // anything plays.
                this.gameObject.SampleAnimation(this.states[this.index].clip, 0);
            }
            else
            {
                Utilities.Log.Warning("Experience.SlideShow.AnimationController: ctor: No animation states where generated.");
            }
        }

        /// <summary>
        /// Gets or sets the index of the current animating animation clip.
        /// </summary>
        private int index
        {
            get { return this._index; }
            set
            {
                if(this._index != value)
                {
                    // The old state is disabled before the new value is checked, so an invalid
                    // value leaves the index unchanged but with its state disabled.
                    if(this._index > -1 && this._index < this.states.Length)
                    {
                        this.states[this._index].enabled = false;
                    }
                    if(value > -1 && value < this.states.Length && this.states[value] != null)
                    {
                        this._index = value;
                        this.animation.clip = this.states[this._index].clip;
                        this.states[this._index].enabled = true;
                        this.states[this._index].layer = 1;
                        this.states[this._index].weight = 1;
                        // The new clip keeps its current time but does not advance until a speed
                        // is set.
                        this.states[this._index].normalizedSpeed = 0;
                    }
                    else
                    {
                        Utilities.Log.Warning(string.Format("Experience.SlideShow.AnimationController: set_index: Invalid index was attempted to be set of {0} out of {1} number of states.", value, this.states.Length));
                    }
                }
            }
        }

        public bool pause
        {
            get
            {
                // Reports paused when nothing is selected or the current speed is zero, which
                // Change also produces.
                return this.index < 0 || this.states[this.index].normalizedSpeed == 0;
            }
            set
            {
                if(this.index < 0)
                {
                    return;
                }
                if(!this.states[this.index].enabled)
                {
                    this.states[this.index].enabled = true;
                }
                // Resuming uses the stored velocity, so after QuickPlay(false) it continues
                // backward at -4.
                this.states[this.index].normalizedSpeed = value ? 0 : this.velocity;
            }
        }

        /// <summary>
        /// Derived from the sign of velocity; after Change the velocity is 0, which gives None.
        /// </summary>
        public PlayDirection playDirection
        {
            get { return this.velocity > 0 ? PlayDirection.Forward : this.velocity < 0 ? PlayDirection.Reverse : PlayDirection.None; }
        }

        /// <summary>
        /// The setter only acts when the index is above zero and below the state count; otherwise
        /// it drops any saved time.
        /// </summary>
        public bool enabled
        {
            get { return this._lastIndexTime == null; }
            set
            {
                if(this.index > 0 && this.index < this.states.Length)
                {
                    if(value)
                    {
                        if(this._lastIndexTime != null)
                        {
                            this.states[this.index].enabled = true;
                            this.states[this.index].normalizedTime = (float)this._lastIndexTime;
                            this._lastIndexTime = null;
                            // Samples the object at the restored time so the pose matches it right
                            // away.
                            this.gameObject.SampleAnimation(this.states[this.index].clip, this.states[this.index].time);
                        }
                    }
                    else
                    {
                        // With redirect on, disabling on the last clip first steps back one clip,
                        // so the saved time belongs to the previous clip.
                        if(this.redirect && this.index + 1 == this.states.Length)
                        {
                            this.index--;
                        }
                        this._lastIndexTime = this.states[this.index].normalizedTime;
                    }
                }
                else
                {
                    this._lastIndexTime = null;
                }
            }
        }

        /// <summary>
        /// Speed 0 counts as not reverse. If the current clip has time left it is stopped where it
        /// is; otherwise the next clip (or clip 0 when looping) is selected and held at its start.
        /// Either way velocity becomes 0.
        /// </summary>
        public void Change()
        {
            ProcessAnimationState(0);
        }

        public void Play()
        {
            ProcessAnimationState(1);
        }

        /// <summary>
        /// Runs at ±4 in normalized speed; forward = false runs the clips backward.
        /// </summary>
        public void QuickPlay(bool forward)
        {
            ProcessAnimationState(QUICK_PLAY_SPEED * (forward ? 1 : -1));
        }

        /// <summary>
        /// Either keeps the current clip at the new speed or moves to the neighbouring clip.
        /// Example with 3 clips and loop on: at the end of clip 2, a forward call selects clip 0 at
        /// normalized time 0 with that speed. With loop off, nothing changes and velocity keeps its
        /// old value.
        /// </summary>
        private void ProcessAnimationState(float newVelocity)
        {
            // With no clips (one slide, neither replay nor redirect) there is nothing to play.
            if(this.index < 0)
            {
                return;
            }
            var playDirection = newVelocity > 0 ? PlayDirection.Forward : newVelocity < 0 ? PlayDirection.Reverse : PlayDirection.None;
            // Stays on the current clip while it has room in the requested direction: forward or
            // stopped needs time below length, and reverse needs time above 0.
            if(playDirection != PlayDirection.Reverse && this.states[this.index].time < this.states[this.index].length || playDirection == PlayDirection.Reverse && this.states[this.index].time > 0f)
            {
                this.states[this.index].enabled = true;
                this.states[this.index].normalizedSpeed = this.velocity = newVelocity;
                // Clamps a time that overshot the clip's range so playback in the new direction
                // starts from the clip's edge.
                if(playDirection != PlayDirection.Reverse && this.states[this.index].time < 0)
                {
                    this.states[this.index].time = 0f;
                }
                else if(playDirection == PlayDirection.Reverse && this.states[this.index].time > this.states[this.index].length)
                {
                    this.states[this.index].time = this.states[this.index].length;
                }
            }
            else if(playDirection != PlayDirection.Reverse)
            {
                // The current clip is finished going forward: advance, or wrap to clip 0 when
                // looping. On the last clip without loop the call is ignored.
                bool incrementAndPlay = this.index + 1 < this.states.Length;
                if(incrementAndPlay || this.loop)
                {
                    this.index = incrementAndPlay ? this.index + 1 : 0;
                    this.velocity = newVelocity;
                    // The new clip starts at its beginning going forward, or at its end
                    // going backward.
                    this.states[this.index].normalizedTime = 0f;
                    this.states[this.index].normalizedSpeed = this.velocity;
                }
            }
            else
            {
                // The reverse mirror: step back, or wrap to the last clip when looping, starting
                // it at its end.
                bool decrementAndPlay = this.index - 1 > -1;
                if(decrementAndPlay || this.loop)
                {
                    this.index = decrementAndPlay ? this.index - 1 : this.states.Length - 1;
                    this.velocity = newVelocity;
                    this.states[this.index].normalizedTime = 1f;
                    this.states[this.index].normalizedSpeed = this.velocity;
                }
            }
        }
    }
}
