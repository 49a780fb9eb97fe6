using System;
using System.Collections.Generic;
using UnityEngine;
using Targets.Chapters.Assets;

namespace Targets.Chapters.Experiences
{
    /// <summary>
    /// A media file played on a plane over the target by a VideoPlayerBehaviorImpl. It starts as
    /// its start options say (or on a tap), and at its end replays or redirects as its end options say.
    /// </summary>
    public abstract class MediaExperience : AExperience
    {
        public struct StartOptions
        {
            public enum Option
            {
                AutoPlay,
                TapToPlay
            }

            public Option option;
        }

        public StartOptions startOptions;
        private SlideshowExperience.EndOptions endOptions;
        private string url;
        private bool streaming;

        /// <summary>
        /// Players register again each time the handler gathers its subscribers; each registration
        /// method is only served once.
        /// </summary>
        private readonly List<Delegate> registrations = new List<Delegate>();
        private bool endHandled;

        public override string Redirect
        {
            get { return endOptions.option == SlideshowExperience.EndOptions.Option.Redirect ? endOptions.redirect : null; }
        }

        /// <summary>
        /// A streamed file is played from its URL, so nothing is fetched for it.
        /// </summary>
        public override string[] Downloads
        {
            get { return streaming || string.IsNullOrEmpty(url) ? new string[0] : new string[] { url }; }
        }

        /// <summary>
        /// Whether the plane shows the picture; it takes taps either way.
        /// </summary>
        protected abstract bool ShowsPicture { get; }

        protected override void Create()
        {
            GameObject media = new GameObject(string.Format("{0}: {1}", GetType().Name, url));
            media.SetActive(false);
            media.transform.parent = targetGameObject.transform;
            media.transform.MakeLocalIdentity();
            // The plane is built in x and y; turned to lie on the target.
            media.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);

            MeshRenderer meshRenderer = media.AddComponent<MeshRenderer>();
            Mesh plane;
            new VideoPlayerInternal.VideoMesh(Vector2.zero, new Vector3(TargetSize.x, TargetSize.y, 0f), 0f, meshRenderer, null, Color.clear, Color.clear, 0f, 0f, out plane);
            media.AddComponent<MeshFilter>().mesh = plane;
            meshRenderer.enabled = ShowsPicture;
            media.AddComponent<BoxCollider>();

            VideoPlayerBehaviorImpl player = media.AddComponent<VideoPlayerBehaviorImpl>();
            player.Init(streaming ? url : IOManager.GetLocalPath(url, false), startOptions.option == StartOptions.Option.AutoPlay, 0f, 0f, null);

            HandleExperienceCreated(media);
        }

        protected override void DoDestory()
        {
            if (gameObject != null)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        public void RegisterForPlayEvent(Action<Action> registerMethod)
        {
            if (FirstRegistration(registerMethod))
            {
                registerMethod(MediaPlayed);
            }
        }

        public void RegisterForReachedEndEvent(Action<Action<MediaPlayer>> registerMethod)
        {
            if (FirstRegistration(registerMethod))
            {
                registerMethod(MediaReachedEnd);
            }
        }

        private bool FirstRegistration(Delegate registerMethod)
        {
            if (registerMethod == null || registrations.Contains(registerMethod))
            {
                return false;
            }
            registrations.Add(registerMethod);
            return true;
        }

        private void MediaPlayed()
        {
            endHandled = false;
        }

        /// <summary>
        /// The end option runs once per playback.
        /// </summary>
        private void MediaReachedEnd(MediaPlayer player)
        {
            if (endHandled)
            {
                return;
            }
            endHandled = true;

            switch (endOptions.option)
            {
                case SlideshowExperience.EndOptions.Option.Replay:
                    player.Play(true);
                    break;
                case SlideshowExperience.EndOptions.Option.Redirect:
                    if (Reactor != null)
                    {
                        Reactor.Redirect(endOptions.redirect, id);
                    }
                    break;
            }
        }
    }
}
