/*
 * Base for components that play a media file through a native video helper. Each player registers
 * a MediaCache with the static MediaPlayerManager. Before a cache loads, the manager unloads the
 * least recently played caches that are not playing, to stay under a limit of one. Loading takes
 * two steps: MediaCache.Init starts the load, and FinishInit, polled until the helper leaves
 * NOT_READY, creates the texture and reads the length. Subclasses supply the WaitForMediaToLoad
 * and UpdateMedia coroutines. Deactivation, application pause and destruction pause or tear down
 * the cache and feed counters into an analytics report.
 */
using System;
using System.Collections;
using System.IO;

using UnityEngine;

public abstract class MediaPlayer : MonoBehaviour, IDisposable, iExperienceHandlerSubscriber
{
    /// <summary>
    /// Called when <see href="MediaPlayer">MediaPlayer</see> is finished loading 
    /// the associated media file and is fully initalized.
    /// </summary>
    /// <param name="player">
    /// The <see href="MediaPlayer">MediaPlayer</see> that has finished 
    /// loading its media file.
    /// </param>
    public delegate void MediaPlayerDoneLoading(MediaPlayer player);

    public enum StoppedReason
    {
        ReachedEnd,
        ChapterChange,
        Destroyed,
        Error
    }

    protected class MediaCache
    {
        private readonly string fileName;
        private readonly VideoPlayerHelper videoPlayerHelper;

        private bool isInitialized;
        private bool isLoaded;

        private float videoLength;
        private float seekPosition;
        private bool isPlayableOnTexture;

        /// <summary>
        /// Stays ERROR when the constructor returns early, in the editor or for an empty file name.
        /// </summary>
        private AVideoPlayerHelper.MediaState currentState = AVideoPlayerHelper.MediaState.ERROR;
        private Texture2D videoTexture;
        private float videoVolume;
        /// <summary>
        /// -1 until the first successful play, so caches that have never played sort first and are
        /// unloaded first.
        /// </summary>
        private float videoLastPlayedTime = -1f;

        public MediaCache(string fileName, out bool success)
        {
            // success is false in the editor and for a null or empty path; only otherwise is the
            // helper given the file name.
            success = false;

            this.fileName = fileName;

            videoPlayerHelper = new VideoPlayerHelper();

            if (Application.isEditor == true)
                return;
            else if (string.IsNullOrEmpty(fileName) == true)
            {
                ErrorSystem.RaiseSoftError(new FileLoadException("Media Player: MediaCache: InitPlayer: Invalid Path: " + fileName));
                return;
            }
            videoPlayerHelper.SetFilename(this.fileName);
            currentState = videoPlayerHelper.GetStatus();

            success = true;
        }

        public bool initialized
        {
            get { return isInitialized; }
        }
        public bool loaded
        {
            get { return isLoaded; }
        }
        public float length
        {
            get { return videoLength; }
        }
        public float position
        {
            get { return seekPosition; }
            set
            {
                seekPosition = value;
                // Seeks immediately only when loaded and the position is before the end; otherwise
                // the value is kept and applied on the next Play.
                if (isLoaded == true && seekPosition < videoLength)
                    videoPlayerHelper.SeekTo(seekPosition);
            }
        }
        public AVideoPlayerHelper.MediaState state
        {
            get { return currentState; }
        }
        public Texture2D texture
        {
            get { return videoTexture; }
        }
        public float volume
        {
            get { return videoVolume; }
            set
            {
                videoVolume = value;
                // Applied now only when loaded; otherwise Play applies it later.
                if (isLoaded == true)
                    videoPlayerHelper.SetVolume(videoVolume);
            }
        }
        public float lastPlayTime
        {
            get { return videoLastPlayedTime; }
        }

        /// <summary>
        /// Returns true without doing any work if already initialized or loaded. Otherwise it makes
        /// room through the manager, then initializes the helper and starts an on-texture load.
        /// isInitialized is set before the load, so a failed load still leaves the cache
        /// initialized for DeInit to tear down.
        /// </summary>
        public bool Init()
        {
            if (isInitialized == true)
                return true;
            else if (isLoaded == true)
                return true;

            MediaPlayerManager.CheckLoadedMedia();

            if (videoPlayerHelper.Init() == false)
            {
                ErrorSystem.RaiseSoftError(new Exception("Media Player: MediaCache: InitPlayer: Failed calling Init() on the MediaPlayerHelper"));
                return false;
            }
            isInitialized = true;

            if (videoPlayerHelper.Load(fileName, AVideoPlayerHelper.MediaType.ON_TEXTURE, false, 0) == false)
            {
                ErrorSystem.RaiseSoftError(new FileLoadException("Media Player: MediaCache: InitPlayer: Media Load Failed: " + fileName));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Polled after Init: it returns false while the helper is NOT_READY and true otherwise.
        /// Only statuses whose enum value is below NOT_READY mark the cache loaded; statuses above
        /// it return true without loading.
        /// </summary>
        public bool FinishInit()
        {
            currentState = videoPlayerHelper.GetStatus();
            if (currentState == AVideoPlayerHelper.MediaState.NOT_READY)
                return false;
            else if (currentState < AVideoPlayerHelper.MediaState.NOT_READY)
            {
                isPlayableOnTexture = videoPlayerHelper.IsPlayableOnTexture();
                if (isPlayableOnTexture == true)
                {
                    // Created with zero size; the helper draws into it through its native texture
                    // ID.
                    videoTexture = new Texture2D(0, 0, TextureFormat.RGB565, false);
                    videoTexture.filterMode = FilterMode.Bilinear;
                    videoTexture.wrapMode = TextureWrapMode.Clamp;

                    int textureID = videoTexture.GetNativeTextureID();

                    videoPlayerHelper.SetVideoTextureID(textureID);
                }
                videoLength = videoPlayerHelper.GetLength();
                isLoaded = true;
            }
            return true;
        }

        /// <summary>
        /// Does nothing unless initialized. It detaches the texture, releases the helper and marks
        /// the cache ERROR. unRegister also removes the cache from the manager's list, so the
        /// manager no longer counts it.
        /// </summary>
        public void DeInit(bool unRegister)
        {
            if (isInitialized == false)
                return;

            videoPlayerHelper.SetVideoTextureID(-1);
            videoPlayerHelper.Deinit();

            isInitialized = false;
            isLoaded = false;
            currentState = AVideoPlayerHelper.MediaState.ERROR;

            if (unRegister == true)
                MediaPlayerManager.UnRegister(this);
        }

        public bool Play(bool fullScreen, bool reset)
        {
            // Fails when not loaded. A non-fullscreen reset starts from 0; otherwise playback
            // starts from the saved position. Volume is reapplied every time.
            if (isLoaded == false)
                return false;

            // Only reports the error; playback is still attempted.
            if (isPlayableOnTexture == false && fullScreen == false)
                ErrorSystem.RaiseSoftError(new FormatException("Video Player: Play: Not playable on texture."));

            if (fullScreen == false && reset == true)
                seekPosition = 0;

            videoPlayerHelper.SeekTo(seekPosition);
            videoPlayerHelper.SetVolume(videoVolume);
            bool statusPlay = videoPlayerHelper.Play(fullScreen, seekPosition);

            AVideoPlayerHelper.MediaState newState = videoPlayerHelper.GetStatus();
            // Success is either the helper's return value or a playing status afterwards, and
            // either one stamps the play time used for unload order.
            if (statusPlay == true || newState == AVideoPlayerHelper.MediaState.PLAYING || newState == AVideoPlayerHelper.MediaState.PLAYING_FULLSCREEN)
                videoLastPlayedTime = Time.time;

            return (statusPlay == true || newState == AVideoPlayerHelper.MediaState.PLAYING || newState == AVideoPlayerHelper.MediaState.PLAYING_FULLSCREEN);
        }
        /// <summary>
        /// Per-frame poll. Each PLAYING result refreshes the last play time, so an active cache
        /// sorts late.
        /// </summary>
        public AVideoPlayerHelper.MediaState UpdatePlay()
        {
            if (isLoaded == false)
                return AVideoPlayerHelper.MediaState.NOT_READY;

            currentState = videoPlayerHelper.UpdateVideoData();

            if (currentState == AVideoPlayerHelper.MediaState.PLAYING)
                videoLastPlayedTime = Time.time;

            return currentState;
        }

        public bool Stop()
        {
            seekPosition = 0;
            return HaltVideo(true);
        }
        public bool Pause()
        {
            // Saves the current position so the next Play resumes there; Stop instead resets it to
            // 0.
            seekPosition = videoPlayerHelper.GetCurrentPosition();
            return HaltVideo(false);
        }

        /// <summary>
        /// Used on application pause. It forgets the position, passes the pause to the helper, and
        /// deinitializes without unregistering, so the cache stays listed.
        /// </summary>
        public void OnPause()
        {
            seekPosition = 0;
            videoPlayerHelper.OnPause();
            currentState = videoPlayerHelper.GetStatus();
            DeInit(false);
        }

        /// <summary>
        /// Stop and pause both use the helper's pause; a stop differs only by relabelling a PAUSED
        /// status as STOPPED.
        /// </summary>
        private bool HaltVideo(bool stop)
        {
            bool statusHalt = videoPlayerHelper.Pause();

            currentState = videoPlayerHelper.GetStatus();
            if (currentState == AVideoPlayerHelper.MediaState.PAUSED && stop == true)
                currentState = AVideoPlayerHelper.MediaState.STOPPED;

            return statusHalt;
        }
    }
    /// <summary>
    /// Static, so its list and load limit are shared across every MediaPlayer.
    /// </summary>
    protected static class MediaPlayerManager
    {
        private static int countAllowedToBeLoaded = 1;
        private static readonly System.Collections.Generic.List<MediaCache> mediaCache = new System.Collections.Generic.List<MediaCache>();
        
        /// <summary>
        /// Adds the cache to the list even when construction failed, and returns the construction
        /// result.
        /// </summary>
        public static bool RegisterForMediaPlayer(string fileName, out MediaCache cachedMedia)
        {
            bool status;
            cachedMedia = new MediaCache(fileName, out status);
            mediaCache.Add(cachedMedia);
            return status;
        }

        public static void CheckLoadedMedia()
        {
            System.Collections.Generic.List<MediaCache> loadedMedia = mediaCache.FindAll(vc => vc.loaded == true);
            int countLoadedMedia = loadedMedia.Count;

            // Called before a new load, so room is made for it. Example: with a limit of 1 and 3
            // loaded, the three least recently played that are not PLAYING are unloaded.
            if (countLoadedMedia < countAllowedToBeLoaded)
                return;

            loadedMedia.Sort(SortByLastPlayedTime);

            // Walks from the least recently played cache, skipping PLAYING ones, until the loaded
            // count falls below the limit. DeInit(false) keeps the caches registered.
            for (int i = 0; i < loadedMedia.Count && countLoadedMedia >= countAllowedToBeLoaded; i++)
            {
                if (loadedMedia[i].state != AVideoPlayerHelper.MediaState.PLAYING)
                {
                    loadedMedia[i].DeInit(false);
                    countLoadedMedia--;
                }
            }
            if (countLoadedMedia >= countAllowedToBeLoaded)
                Utilities.Log.Debug("MediaPlayer: MediaPlayerManager: RegisterForMediaPlayer: Failed to find a media to DeInit");
        }

        public static void UnRegister(MediaCache cachedMedia)
        {
            mediaCache.Remove(cachedMedia);
        }

        /// <summary>
        /// Orders by ascending last play time, so the oldest comes first.
        /// </summary>
        public static int SortByLastPlayedTime(MediaCache a, MediaCache b)
        {
            if (a.lastPlayTime < b.lastPlayTime)
                return -1;
            else if (b.lastPlayTime < a.lastPlayTime)
                return 1;
            else
                return 0;
        }
    }

    #region Property And Event Members

    /// <summary>
    /// Set in OnDestroy; afterwards event registration and deactivation handling are ignored.
    /// </summary>
    private bool destroyed;
    /// <summary>
    /// Records that OnApplicationPause hid a visible renderer, so resume shows it again.
    /// </summary>
    private bool rendererHidden;

    /// <summary>
    /// Update copies the current state into the previous state each frame, so comparing the two
    /// shows a change between frames.
    /// </summary>
    protected AVideoPlayerHelper.MediaState statePrevious = AVideoPlayerHelper.MediaState.NOT_READY;
    protected AVideoPlayerHelper.MediaState stateCurrent = AVideoPlayerHelper.MediaState.NOT_READY;

    protected bool autoStart;
    /// <summary>
    /// True when a deactivation or disable paused playing media; OnEnable then resumes without
    /// resetting.
    /// </summary>
    protected bool mediaInterrupted;
    /// <summary>
    /// Set in Update only when doMedia is on: true while the cache reports PLAYING.
    /// </summary>
    protected bool mediaPoll = true;

    protected float fadeInSeconds;
    protected float fadeOutSeconds;

    protected MediaCache cachedMedia;

    protected ExperienceHandler handler;
    /// <summary>
    /// While true, pauses and lost-tracking events are counted. SendAnalyticReport clears it, so at
    /// most one report is sent until it is set again.
    /// </summary>
    protected bool sendAnalytics;
    protected int pauseCount;
    protected int targetLostCount;
    /// <summary>
    /// When true, Update polls through cachedMedia.UpdatePlay, which needs cachedMedia to be set.
    /// </summary>
    protected bool doMedia;

    /// <summary>
    /// Each event starts with an empty handler, so raising it never meets a null delegate.
    /// </summary>
    protected event Action PlayEvent = () => { };
    protected event Action PauseEvent = () => { };
    protected event Action<MediaPlayer> ReachedEndEvent = (v) => { };

    #endregion

    #region Public Interface

    public void RegisterForPauseEvent(Action onPause)
    {
        if (destroyed == true)
            return;

        PauseEvent += onPause;
    }

    public void RegisterForPlayEvent(Action onPlay)
    {
        if (destroyed == true)
            return;

        PlayEvent += onPlay;
    }

    public void RegisterForReachedEndEvent(Action<MediaPlayer> onReachedEnd)
    {
        if (destroyed == true)
            return;

        ReachedEndEvent += onReachedEnd;
    }

    //  Returns true if media is loaded and ready
    //  to be played.  False otherwise.
    public bool MediaLoaded
    {
        get { return (cachedMedia != null); }
    }

    public float SeekPosition
    {
        get
        {
            if (cachedMedia != null)
                return cachedMedia.position;

            return 0f;
        }
    }
    public float Length
    {
        get
        {
            if (cachedMedia != null)
                return cachedMedia.length;

            return 0f;
        }
    }
    public AVideoPlayerHelper.MediaState GetState()
    {
        if (cachedMedia != null)
            return cachedMedia.state;

        return AVideoPlayerHelper.MediaState.ERROR;
    }

    /// <summary>
    /// Restarts the subclass's loading wait with fullScreen false and the given reset, stopping the
    /// previous wait so only one runs.
    /// </summary>
    public virtual void Play(bool reset)
    {
        StopCoroutine("WaitForMediaToLoad");
        StartCoroutine("WaitForMediaToLoad", new object[] { false, reset });
    }
    public void PlayFullScreen()
    {
        StopCoroutine("WaitForMediaToLoad");
        StartCoroutine("WaitForMediaToLoad", new object[] { true, true });
    }

    /// <summary>
    /// Cancels any pending loading wait first, so a queued play does not start after the stop.
    /// </summary>
    public virtual bool Stop()
    {
        if (cachedMedia == null)
            return false;

        StopCoroutine("WaitForMediaToLoad");

        return cachedMedia.Stop();
    }

    public virtual bool Pause()
    {
        if (cachedMedia == null)
            return false;

        if (sendAnalytics == true)
            pauseCount++;

        return cachedMedia.Pause();
    }

    /// <summary>
    /// Stores the playback settings, then registers the cache; the material parameters are not used
    /// here.
    /// </summary>
    public virtual void Init(string mediaPath, bool autoStart, float fadeInSeconds, float fadeOutSeconds, MediaPlayerDoneLoading doneLoadingMethod, Material materialVideo = null, Material materialKeyFrame = null, Material materialBorder = null)
    {
        this.autoStart = autoStart;
        this.fadeOutSeconds = fadeOutSeconds;
        this.fadeInSeconds = fadeInSeconds;

        InitMediaPlayerHelper(mediaPath, doneLoadingMethod);
    }

    public bool CanGoBack()
    {
        return handler.CanGoBack();
    }
    public void Back()
    {
        handler.Back();
    }

    public virtual void SetExperienceHandler(object obj)
    {
        // Expects an ExperienceHandler. It hooks the handler's play and reached-end events to this
        // player's registration methods, and the handler's deactivate event to OnDeactivateEvent.
        handler = obj as ExperienceHandler;

        handler.RegisterForPlayEvent(RegisterForPlayEvent);
        handler.RegisterForReachedEndEvent(RegisterForReachedEndEvent);
        handler.RegisterForEventDeactivate(OnDeactivateEvent);
    }

    /// <summary>
    /// Runs the same teardown as destruction, including setting the destroyed flag and sending any
    /// due report.
    /// </summary>
    public void Dispose()
    {
        OnDestroy();
    }

    #endregion

    #region Tigger Events for That Which Subscribes

    protected void OnPlayEvent()
    {
        PlayEvent();
    }
    protected void OnPauseEvent()
    {
        PauseEvent();
    }

    protected void OnReachedEndEvent()
    {
        ReachedEndEvent(this);
    }

    #endregion

    #region Unity Events

    /// <summary>
    /// Marks the player destroyed so later callbacks bail out. The report goes before DeInit, which
    /// would set the cache state to ERROR.
    /// </summary>
    protected void OnDestroy()
    {
        destroyed = true;

        if (sendAnalytics == true)
        {
            SendAnalyticReport(StoppedReason.Destroyed, GetState());
        }

        DeInit(true);
    }

    #endregion

    #region Abstract Members

    protected abstract IEnumerator WaitForMediaToLoad(object[] args);
    protected abstract IEnumerator UpdateMedia();
    protected abstract void LogAnalyticReport(string haltReason, int pauseCnt, int targetLostCnt, float percent, float length);

    #endregion

    protected void OnDeactivateEvent(AExperience.DeactivationReason reason)
    {
        if (destroyed == true)
            return;

        AVideoPlayerHelper.MediaState curState = GetState();

        // Remembered so OnEnable resumes from the paused position instead of restarting; paused
        // first so a report gives the position reached.
        mediaInterrupted = (curState == AVideoPlayerHelper.MediaState.PLAYING);
        if (mediaInterrupted == true && cachedMedia != null)
            cachedMedia.Pause();

        // Lost tracking only counts while playing. End of chapter and errors send the report
        // still due, which also turns further analytics off.
        switch (reason)
        {
            case AExperience.DeactivationReason.TargetTrackingLost:
                if (curState == AVideoPlayerHelper.MediaState.PLAYING && sendAnalytics == true)
                    targetLostCount++;
                break;
            case AExperience.DeactivationReason.EndChapter:
                if (sendAnalytics == true)
                    SendAnalyticReport(StoppedReason.ReachedEnd, curState);
                break;
            case AExperience.DeactivationReason.Error:
                if (sendAnalytics == true)
                    SendAnalyticReport(StoppedReason.Error, curState);
                break;
        }

        // Ends the loading wait and update coroutines so nothing restarts playback while
        // deactivated.
        StopAllCoroutines();
    }

    /// <summary>
    /// The same pause-and-remember step as OnDeactivateEvent without any report; lost tracking is
    /// counted only when it interrupts playback.
    /// </summary>
    private void OnDisableEvent(AExperience.DeactivationReason reason)
    {
        if (destroyed == true)
            return;

        if (GetState() == AVideoPlayerHelper.MediaState.PLAYING)
        {
            if (cachedMedia != null)
                cachedMedia.Pause();
            mediaInterrupted = true;

            if (sendAnalytics == true && reason == AExperience.DeactivationReason.TargetTrackingLost)
                targetLostCount++;
        }
        else
            mediaInterrupted = false;

        StopAllCoroutines();
    }

    protected virtual void DeInit(bool unRegister)
    {
        if (cachedMedia != null)
            cachedMedia.DeInit(unRegister);
    }

    /// <summary>
    /// Acts only when a cache exists. It calls ReInitPlayer when the cache is not initialized. It
    /// then resumes from the saved position if playback was interrupted, or restarts from 0 when
    /// autoStart is set.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (cachedMedia == null)
            return;
        else if (MediaLoaded == false)
            return;

        if (cachedMedia.initialized == false)
            ReInitPlayer();

        if (mediaInterrupted == true)
            Play(false);
        else if (autoStart == true)
            Play(true);
    }
    /// <summary>
    /// Outside the editor, a cache is registered once per player; in the editor, the overridable
    /// stub runs instead. The callback fires in both cases unless registration fails.
    /// </summary>
    protected void InitMediaPlayerHelper(string fileName, MediaPlayerDoneLoading doneLoadingMethod)
    {
        if (!UnityEngine.Application.isEditor)
        {
            if (cachedMedia == null)
            {
                if (MediaPlayerManager.RegisterForMediaPlayer(fileName, out cachedMedia) == false)
                {
                    ErrorSystem.RaiseSoftError(new Exception("Video Player: Init: Failed calling RegisterForVideoPlayer on the CachedVideo"));
                    return;
                }
            }
        }
        else
            EditorInitMediaPlayerHelper();

        if (doneLoadingMethod != null)
            doneLoadingMethod(this);
    }
    protected virtual void EditorInitMediaPlayerHelper() { }

    protected void OnApplicationPause(bool pause)
    {
        if (destroyed == true)
            return;

        if (pause == true)
        {
            StopAllCoroutines();
            // Hidden while the player is torn down; shown again on resume if it was shown.
            rendererHidden = rendererHidden || renderer.enabled;
            renderer.enabled = false;
            if (cachedMedia != null)
                cachedMedia.OnPause();
        }
        else if (rendererHidden == true)
        {
            rendererHidden = false;
            renderer.enabled = true;
        }
    }

    /// <summary>
    /// Re-initializes only a cache that is still marked loaded.
    /// </summary>
    protected void ReInitPlayer()
    {
        if (cachedMedia.loaded == false)
            return;

        cachedMedia.Init();
    }

    protected bool Play(bool fullScreen, bool reset)
    {
        if (cachedMedia == null)
        {
            ErrorSystem.RaiseSoftError(new FormatException("Media Player: Play: cachedMedia is invalid."));
            return false;
        }

        //Player: Play the video in this MediaPlayer object
        bool playStatus = cachedMedia.Play(fullScreen, reset);

        // UpdateMedia runs only for on-texture playback; restarting it keeps a single copy
        // running.
        if (playStatus == true && fullScreen == false)
        {
            StopCoroutine("UpdateMedia");
            StartCoroutine("UpdateMedia");
        }

        if (playStatus == false)
            ErrorSystem.RaiseSoftError(new Exception("Media Player: Play: Unspecified Play Error"));

        return playStatus;
    }

    /// <summary>
    /// Records the previous state, then either polls the helper (doMedia) or mirrors the cache's
    /// stored state.
    /// </summary>
    private void Update()
    {
        statePrevious = stateCurrent;

        if (doMedia == true)
        {
            stateCurrent = cachedMedia.UpdatePlay();
            mediaPoll = (stateCurrent == AVideoPlayerHelper.MediaState.PLAYING);
        }
        else if (cachedMedia != null)
            stateCurrent = cachedMedia.state;
    }

    /// <summary>
    /// Percent reached: the full length on REACHED_END, otherwise the cache's saved position.
    /// Example: 15 s of 60 s gives 25; a zero length gives 0 instead of dividing. The counters
    /// reset and analytics turn off after logging.
    /// </summary>
    protected void SendAnalyticReport(StoppedReason haltReason, AVideoPlayerHelper.MediaState endState)
    {
        float length = Length;
        float endPosition = 0.0f;
        if (endState == AVideoPlayerHelper.MediaState.REACHED_END)
            endPosition = length;
        else if (cachedMedia != null)
            endPosition = cachedMedia.position;

        float percent = (length != 0) ? (endPosition / length) : 0f;
        percent = percent * 100;

        LogAnalyticReport(haltReason.ToString(), pauseCount, targetLostCount, percent, length);

        pauseCount = 0;
        targetLostCount = 0;
        sendAnalytics = false;
    }
}
