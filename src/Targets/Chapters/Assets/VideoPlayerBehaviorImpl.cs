using System;
using System.Collections;
using UnityEngine;
using Utilities;
using Targets.Chapters.Experiences;

namespace Targets.Chapters.Assets
{
    /// <summary>
    /// Plays a video (or sound) on its object's renderer. Content from an AR bundle takes its file
    /// from the experience's video list by its identifier; a media experience hands it the file. A
    /// tap on the object, or a click on a VideoPlayerInternal.Button below it, plays or pauses.
    /// </summary>
    public class VideoPlayerBehaviorImpl : MediaPlayer
    {
        /// <summary>
        /// Index into the AR experience's video list.
        /// </summary>
        public enum VideoIdentifier
        {
            First
        }

        [SerializeField]
        private VideoIdentifier videoIdentifier;

        [SerializeField]
        private bool autoPlay = true;

        private void Start()
        {
            VideoPlayerInternal.Button button = GetComponentInChildren<VideoPlayerInternal.Button>(true);
            if (button != null)
            {
                button.Clicked += TogglePlay;
            }
        }

        public override void SetExperienceHandler(object obj)
        {
            base.SetExperienceHandler(obj);

            ARExperience arExperience = handler.Experience as ARExperience;
            int index = (int)videoIdentifier;
            if (cachedMedia == null && arExperience != null && arExperience.videoURLs != null && index < arExperience.videoURLs.Length)
            {
                string path = arExperience.videoURLs[index].Streaming ? handler.GetVideoRemoteUrlByIndex(videoIdentifier) : handler.GetVideoUrlByIndex(videoIdentifier);
                Init(path, autoPlay, 0f, 0f, null);
            }
        }

        /// <summary>
        /// Pauses while playing; otherwise plays, from the start once the end was reached.
        /// </summary>
        public void TogglePlay()
        {
            AVideoPlayerHelper.MediaState state = GetState();
            if (state == AVideoPlayerHelper.MediaState.PLAYING)
            {
                if (Pause())
                {
                    OnPauseEvent();
                }
            }
            else
            {
                Play(state == AVideoPlayerHelper.MediaState.REACHED_END);
            }
        }

        private void OnClick()
        {
            TogglePlay();
        }

        /// <summary>
        /// Loads the file if needed, polling until the player is ready, then plays it; args are
        /// { fullScreen, reset }. A new playback turns analytics on.
        /// </summary>
        protected override IEnumerator WaitForMediaToLoad(object[] args)
        {
            bool fullScreen = (bool)args[0];
            bool reset = (bool)args[1];

            if (cachedMedia == null || !cachedMedia.Init())
            {
                ErrorSystem.RaiseSoftError(new Exception("VideoPlayerBehaviorImpl: WaitForMediaToLoad: No media to play."));
                yield break;
            }
            while (!cachedMedia.FinishInit())
            {
                yield return null;
            }
            if (!cachedMedia.loaded)
            {
                ErrorSystem.RaiseSoftError(new Exception("VideoPlayerBehaviorImpl: WaitForMediaToLoad: Media failed to load."));
                yield break;
            }

            if (cachedMedia.texture != null)
            {
                renderer.material.mainTexture = cachedMedia.texture;
            }
            doMedia = true;
            sendAnalytics = true;
            if (Play(fullScreen, reset))
            {
                OnPlayEvent();
            }
        }

        /// <summary>
        /// Follows on-texture playback until it stops; reaching the end sends the report and the
        /// reached-end event.
        /// </summary>
        protected override IEnumerator UpdateMedia()
        {
            do
            {
                yield return null;
            }
            while (stateCurrent == AVideoPlayerHelper.MediaState.PLAYING);

            if (stateCurrent == AVideoPlayerHelper.MediaState.REACHED_END)
            {
                if (sendAnalytics)
                {
                    SendAnalyticReport(StoppedReason.ReachedEnd, stateCurrent);
                }
                OnReachedEndEvent();
            }
        }

        protected override void LogAnalyticReport(string haltReason, int pauseCnt, int targetLostCnt, float percent, float length)
        {
            if (handler == null)
            {
                return;
            }
            if (handler.Experience is AudioExperience)
            {
                if (handler.analyticsAudio != null)
                {
                    handler.analyticsAudio.LogAudioPlayed(handler.GenerateDefaultAudioParameters(), haltReason, pauseCnt, targetLostCnt, percent, length);
                }
            }
            else if (handler.analyticsVideo != null)
            {
                handler.analyticsVideo.LogVideoPlayed(handler.GenerateDefaultVideoParameters(), haltReason, pauseCnt, targetLostCnt, percent, length);
            }
        }
    }
}
