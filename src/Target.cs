/*
 * Holds a tracked target's identifiers, chapters and experiences, which are read from JSON, and
 * connects tracking events to a ChapterController and to analytics hooks. Init must run first: it
 * stores the GameObject, size and origin type, builds the default analytics parameters and the
 * controller, and forwards the controller's chapter-change start to the registered analytics
 * callback. RegisterWithAnalytics supplies the acquire, lose and chapter-change loggers, and the
 * experience, video and audio hooks that InitExperienceAnalytics later hands to each experience.
 * Activate, ExtendedTracked, Deactivate and Dispose move the tracking status while the controller
 * presents or tears down chapters. The controller calls back into GetDownloadsNeededForChapter and
 * InitExperienceAnalytics through IChapterData.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Targets;
using Targets.Chapters;
using Targets.Chapters.Data;
using Targets.Chapters.Transitions;
using TrackingEffects;
using UnityEngine;
using Utilities;
#endregion

/// <summary>
/// Manages the storage and control of the Target and its ChapterController
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Target : IARTarget, IAnalyticsDataTarget, IChapterData, IInitializableTarget, IRegisterTarget, ITargetTransform, IExperienceReactor
{
    #region Delegates

    public delegate void ChapterReady(bool ready);

    #endregion

    #region Private Fields

    /// <summary>
    /// Only fields marked JsonProperty are read from and written to JSON, because the class opts in
    /// to member serialization; the unmarked fields are runtime state.
    /// </summary>
    [JsonProperty] bool extendedTracking = false;

    [JsonProperty] string projectID = string.Empty;

    [JsonProperty] string targetID = string.Empty;

    [JsonProperty] string contentID = string.Empty;

    /// <summary>
    /// Starts as an empty array so length checks work before deserialization, but JSON can still
    /// set it to null, which GetDownloadsNeededForChapter checks for.
    /// </summary>
    [JsonProperty] ChapterData[] chapters = new ChapterData[0];

    /// <summary>
    /// Keyed by the strings listed in each chapter's experienceKeys; a key with no entry here is
    /// skipped wherever chapters are resolved.
    /// </summary>
    [JsonProperty] Dictionary<string, AExperience> experiences = new Dictionary<string, AExperience>();

    /// <summary>
    /// Starts Unloaded; Activate sets Tracking, ExtendedTracked turns Tracking into
    /// ExtendedTracking, Deactivate sets Untracked and Dispose returns to Unloaded.
    /// </summary>
    TrackingStatus trackingStatus = TrackingStatus.Unloaded;

    /// <summary>
    /// MinValue means tracking has not been lost since load or since the last Dispose; Deactivate
    /// stamps the time in UTC.
    /// </summary>
    DateTime lastTrackingLost = DateTime.MinValue;

    /// <summary>
    /// Holds (-1, -1) until Init stores the trigger image size.
    /// </summary>
    Vector2 size = Vector2.one * -1;

	GameObject gameObject = null;

    ChapterController chapterController = null;

    /// <summary>
    /// Filled by GetDownloadsNeededForChapter, and entries are never removed, so a chapter's list
    /// stays fixed after its first successful request.
    /// </summary>
    readonly Dictionary<int, string[]> downloadsNeededPerChapter = new Dictionary<int, string[]>();

    AnalyticsDefaultTargetParameters defaultAnalyticParameters = null;

    IAnalyticsExperience analyticsExperience = null;
    IAnalyticsVideo analyticsVideo = null;
    IAnalyticsAudio analyticsAudio = null;

    /// <summary>
    /// Set by RegisterWithAnalytics and called from the controller's chapter-change start handler
    /// with the previous and destination chapter indices.
    /// </summary>
    Action<AnalyticsDefaultTargetParameters, int, int> chapterChange = null;

    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check even before analytics
    /// registers.
    /// </summary>
    event Action<AnalyticsDefaultTargetParameters> activateEvent =
        (AnalyticsDefaultTargetParameters analytics) => { };

    event Action<AnalyticsDefaultTargetParameters> deActivateEvent =
        (AnalyticsDefaultTargetParameters analytics) => { };

    #endregion

    #region Constructor

    public Target() {}

    #endregion

    #region Public API

    /// <summary>
    /// Name of the Unity Model
    /// </summary>
    public string Name { get { return gameObject != null ? gameObject.name : null; } }

    /// <summary>
    /// The Vuforia Target Reference ID for the dashboard
    /// </summary>
    public string TargetID { get { return targetID; } }

    /// <summary>
    /// The Project ID for the dashboard
    /// </summary>
    public string ProjectID { get { return projectID; } }

    /// <summary>
    /// The Content ID for Appcelerator dashboard
    /// </summary>
    public string ContentID { get { return contentID; } }

    /// <summary>
    /// Experience Reactor needs its parent transform to start, see ExperienceReactor for more on this.
    /// </summary>
    public Transform Transform { get; private set; }

    /// <summary>
    /// The dimensions of the trigger image
    /// </summary>
    public Vector2 Size { get { return size; } }

    public GameObject TargetGameObject { get { return gameObject; } }

    /// <summary>
    /// Chapters are sets of ExperienceData lists to allow complex combinations of multiple Experience Reactors
    /// </summary>
    public ChapterData[] Chapters { get { return chapters; } }

    /// <summary>
    /// Experience Data lists sets defined for the target
    /// </summary>
    public Dictionary<string, AExperience> Experiences { get { return experiences; } }

    /// <summary>
    /// The time that this target's tracking was lost, to be reset later.
    /// </summary>
    public DateTime LastTrackingLost { get { return lastTrackingLost; } }

    /// <summary>
    /// Type of Vuforia Trackable this target represents
    /// </summary>
    public Type OriginType { get; private set; }

    /// <summary>
    /// Whether the target was ever tracking
    /// </summary>
    public TrackingStatus CurrentTrackingStatus { get { return trackingStatus; } }

    /// <summary>
    /// Whether the target is extended tracking
    /// </summary>
    public bool ExtendedTracking { get { return extendedTracking; } }

    public override string ToString()
    {
        // Before Init, Name is null and concatenates as an empty string, giving "[Target: Name=]".
        return "[Target: Name=" + Name + "]";
    }


    /// <summary>
    /// Returns 1 on success and -1 if any step throws; the exception is only logged as a warning,
    /// so callers must check the result. A null gameObject fails at the Transform read, after the
    /// analytics parameters and the controller have been assigned.
    /// </summary>
    public int Init(GameObject gameObject, Type originType, Vector2 size, CoreTrackableEventHandler trackableHandler)
    {
        try
        {
            this.gameObject = gameObject;
            // Without a current identity, the app ID slot holds the text "Identity Invalid"
            // instead of failing.
            defaultAnalyticParameters = new AnalyticsDefaultTargetParameters(targetID, ConfigurationManager.CurrentIdentity != null ? ConfigurationManager.CurrentIdentity.AppID.ToString() : "Identity Invalid", projectID, contentID);
            chapterController = new ChapterController(this);
            Transform = this.gameObject.transform;
            OriginType = originType;
            this.size = size;

            // The handler reads chapterChange when the event fires, so analytics registered after
            // Init still receives chapter changes.
            chapterController.OnChangeChaptersStart += (originChapter, destinationChapter) =>
            {
                if (chapterChange != null)
                {
                    chapterChange(defaultAnalyticParameters,originChapter,destinationChapter);
                }
            };
        

            return 1;
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Target: Init: Exception caught: " + ex.ToString());
        }
        return -1;
    }

    /// <summary>
    /// Get the list of urls that need to be downloaded to present the given chapter.
    /// </summary>
    /// <param name="chapterIndex"></param>
    /// <returns></returns>
    public string[] GetDownloadsNeededForChapter(int chapterIndex)
    {
        // A cache hit returns the same array instance on every call.
        if (downloadsNeededPerChapter.ContainsKey(chapterIndex))
        {
            return downloadsNeededPerChapter[chapterIndex];
        }

        // The null and out-of-range cases return null without caching anything, so a later call
        // checks again.
        if (chapters == null)
        {
            Log.Error("Target: GetDownloadsNeededForChapter: The field for chapters is null.");
            return null;
        }

        if (chapterIndex < 0 || chapterIndex >= chapters.Length)
        {
            Log.Error(
                string.Format(
                    "Target: GetDownloadsNeededForChapter: The index {0} is out of the array bounds of 0 to {1}.",
                    chapterIndex, chapters.Length));
            return null;
        }

        ChapterData chapter = chapters[chapterIndex];

        if (chapter == null)
        {
            Log.Error(string.Format("Target: GetDownloadsNeededForChapter: The chapter at index {0} is null.",
                chapterIndex));
            return null;
        }

        // The set removes duplicates across experiences: two experiences that both need one URL,
        // plus a third that needs another URL, give two entries.
        HashSet<string> downloads = new HashSet<string>();

        // A chapter without keys needs no downloads.
        string[] chapterKeys = chapters[chapterIndex].experienceKeys ?? new string[0];

        foreach (string experienceKey in chapterKeys)
        {
            if (!experiences.ContainsKey(experienceKey))
            {
                continue;
            }

            AExperience experience = experiences[experienceKey];

            foreach (string download in experience.Downloads)
            {
                if (!downloads.Contains(download) && !string.IsNullOrEmpty(download)) //Do not allow empty strings
                {
                    downloads.Add(download);
                }
            }
        }

        string[] downloadArray = downloads.ToArray();

        // Add would throw on an existing key, but the cache check above means each index reaches
        // this point only once.
        downloadsNeededPerChapter.Add(chapterIndex, downloadArray);

        return downloadArray;
    }

    //for use by Chapters To prevent them from initializing with null values
    public void InitExperienceAnalytics(AExperience experience)
    {
        if (experience == null)
        {
            Log.Error("Target: InitExperienceAnalytics: Passed in experience was null.");
            return;
        }

        // The flag keeps the setup from repeating; ChapterController calls this for each key of
        // every chapter it finishes downloading, and one experience can appear in several
        // chapters.
        if (!experience.TargetValuesHaveBeenSet)
        {
            StringBuilder downloadAnalytics = new StringBuilder(string.Empty);

            if (experience.Downloads != null)
            {
                // Joins the download URLs with commas, so two URLs become "first,second"; a null
                // entry adds nothing.
                for (int i = 0, len = experience.Downloads.Length; i < len; i++)
                {
                    downloadAnalytics.AppendFormat("{0}{1}", i > 0 ? "," : null, experience.Downloads[i]);
                }
            }

            // The analytics hooks are passed as they are at this moment; an experience that was
            // already set up keeps the hooks it got then, even if RegisterWithAnalytics runs
            // later.
            experience.SetTargetValues(size, gameObject,
                new AnalyticsDefaultExperienceParameters(experience.id, experience.GetType().ToString(),
                    experience.ExperienceName, downloadAnalytics.ToString(), experience.ShareTitle, targetID, projectID,
                    contentID), this, analyticsExperience, analyticsVideo, analyticsAudio, chapterController);
        }
    }

    /// <summary>
    /// Let target know of analytics hooks.
    /// </summary>
    /// <param name="analytics"></param>
    public void RegisterWithAnalytics (IAnalyticsTarget analytics,IAnalyticsExperience analyticsExperience,IAnalyticsVideo analyticsVideo, IAnalyticsAudio analyticsAudio)
    {
        // A null analytics target leaves every hook unchanged, including the experience, video and
        // audio ones.
        if (analytics == null)
        {
            return;
        }

        // Replaces any earlier chapter-change logger instead of adding to it.
        chapterChange = analytics.LogTargetChapterChange;

        // Removing before adding means a repeated registration of the same logger still fires only
        // once per acquisition.
        activateEvent -= analytics.LogTargetAcquired;
        activateEvent += analytics.LogTargetAcquired;



        deActivateEvent -= analytics.LogTargetLost;
        deActivateEvent += analytics.LogTargetLost;

        this.analyticsExperience = analyticsExperience;
        this.analyticsVideo = analyticsVideo;
        this.analyticsAudio = analyticsAudio;

    }

    public void Activate(ITrackingEffectsCallbacks effectsCallbacks)
    {
        if (chapterController == null)
        {
            Log.Error("Target: Activate: The chapter controller is null, it may hove not been initialized or lost.");
            return;
        }

        // Stored before presenting, because the controller uses these callbacks as soon as
        // transitions or downloads start.
        chapterController.effectsCallbacks = effectsCallbacks;

        // Read before the status is overwritten. Coming back from extended tracking counts as the
        // same acquisition, so the target count does not advance and no acquired event is raised.
        bool fromExtendedTracking = CurrentTrackingStatus == TrackingStatus.ExtendedTracking;

        trackingStatus = TrackingStatus.Tracking;
        
        

        // With no current chapter this goes to chapter 0; otherwise it processes the current
        // chapter again.
        chapterController.PresentCurrentChapter();

        if (!fromExtendedTracking)
        {
            if (AnalyticsDefaultTargetParameters.targetCounter != null)
            {
                defaultAnalyticParameters.targetCount = AnalyticsDefaultTargetParameters.targetCounter.IncrementCount();
                activateEvent(defaultAnalyticParameters);
            }
            else
            {
                Log.Error("Target: Activate: AnalyticsDefaultTargetParameters.targetCounter is null.");
            }
            
        }


    }

    /// <summary>
    /// Raises the lost event on every call, including after extended tracking, unlike Activate,
    /// which skips its event when resuming from extended tracking.
    /// </summary>
    public void Deactivate()
    {
        trackingStatus = TrackingStatus.Untracked;

        lastTrackingLost = DateTime.UtcNow;
        UIManager.HideExperienceUI();

        if (chapterController != null)
        {
            chapterController.Deactivate();
        }


        deActivateEvent(defaultAnalyticParameters);
    }

    /// <summary>
    /// Destroys every experience and resets the controller's index and back history, so the next
    /// Activate starts again from chapter 0. The download cache and the chapters' downloaded flags
    /// are left as they are.
    /// </summary>
    public void Dispose()
    {
        foreach (AExperience aExperience in experiences.Values)
        {
            if (aExperience != null)
            {
                aExperience.Destroy();
            }
        }

        if (chapterController != null)
        {
            chapterController.Reset();
        }


        lastTrackingLost = DateTime.MinValue;

        trackingStatus = TrackingStatus.Unloaded;
    }

    /// <summary>
    /// Only valid from Tracking; from any other state the error is logged and the status is left
    /// unchanged.
    /// </summary>
    public void ExtendedTracked()
    {
        if (trackingStatus == TrackingStatus.Tracking)
        {
            trackingStatus = TrackingStatus.ExtendedTracking;
        }
        else
        {
            Debug.LogError(
                string.Format("Target: ExtendedTracked: GOING FROM {0} TO EXTENDED TRACKING SHOULDN'T HAPPEN",
                    trackingStatus), gameObject);
        }
    }

    /// <summary>
    /// The controller starts with chapter 0 and, after each success, moves on to the chapter being
    /// waited on, or else to the first chapter not yet downloaded.
    /// </summary>
    public void BeginDownloading()
    {
        if (chapterController != null)
        {
            chapterController.BeginDownloading ();
        }
        else
        {
            Log.Error("Target: BeginDownloading: The chapter controller is null, it may hove not been initialized or lost.");
        }
    }

    public bool CanGoBack()
    {
        return chapterController.canGoBack;
    }

    public void Back()
    {
        chapterController.Back();
    }

    #endregion

    /// <summary>
    /// GetRedirectType splits the URL into a type and its data. "chapter" treats the data as an
    /// index, "back" returns to the previous chapter, and anything else opens the URL as a web
    /// page.
    /// </summary>
    public void Redirect(string redirectUrl, string experienceId)
    {
        string redirectType;
        string redirectData;
        RedirectExperience.GetRedirectType(redirectUrl,out redirectType,out redirectData);

     

        switch (redirectType)
        {
            case "chapter":
                int chapter;
                // An unparsable number gives -1, which SetChapter rejects as out of range.
                if (!int.TryParse(redirectData, out chapter)) chapter = -1;
                chapterController.GotoChapterIndex(chapter);
                break;
            case "back":
                Back();
                break;
            default:
                if (!string.IsNullOrEmpty(redirectUrl))
                {
                    // A URL that contains neither protocol prefix gets the HTTP prefix added in
                    // front, so a bare host and path becomes an HTTP link.
                    if (!redirectUrl.Contains(GlobalDataKeys.IO.Protocols.HTTP) && !redirectUrl.Contains(GlobalDataKeys.IO.Protocols.HTTPS))
                    {
                        redirectUrl = GlobalDataKeys.IO.Protocols.HTTP + redirectUrl;
                    }

                    Presentations.PresentWebPage(redirectUrl, string.Empty, GlobalDataKeys.ShareType.NONE, true, experienceId,targetID,projectID,contentID);
                }
                break;
        } 
    }

    /// <summary>
    /// Unlike the chapter redirect, this rejects an out-of-range index and a chapter with no
    /// experience keys before the controller sees them.
    /// </summary>
    public void ChangeChapterIndex (int index)
    {
        if (index < 0 || index >= chapters.Length)
        {
            Log.Error ("Target: ChangeChapter: Was told to go to chapter's index " + index + " out of " + chapters.Length + " chapters.");
            return;
        }

        if(chapters [index].experienceKeys == null || chapters [index].experienceKeys.Length == 0)
        {
            Log.Debug ("Experience keys are empty at index: " + index);
            return;
        }

        chapterController.GotoChapterIndex (index);


    }

    public void OpenWebview (string url, string experienceId)
    {
        Presentations.PresentWebPage (url, string.Empty, GlobalDataKeys.ShareType.NONE, true, experienceId,targetID,projectID,contentID);
    }

    /// <summary>
    /// True only after the chapter's downloads have finished without error, because the flag is set
    /// in the controller's download completion.
    /// </summary>
    public bool IsChapterReady (int index)
    {
        if (index >= Chapters.Length)
        {
            return false;
        }

        return Chapters[index].hasDownloadedAllNeededFiles;
    }

}
