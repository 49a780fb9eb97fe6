using System;
using System.Collections.Generic;
using System.Linq;
using Targets.Chapters.Data;
using Targets.Chapters.Transitions;
using TrackingEffects;
using Utilities;

namespace Targets.Chapters
{
    /// <summary>
    /// Keeps the current chapter index, a back stack and a queue of requested chapters. It runs one
    /// transition at a time and downloads chapter media in order.
    /// </summary>
    internal class ChapterController : IChapterChanger
    {
        readonly Stack<int> prevChapters = new Stack<int>();

        readonly Queue<int> nextChapter = new Queue<int>();

        readonly IChapterData chapterData;

        /// <summary>
        /// Starts with an empty delegate so it can be raised without a null check.
        /// </summary>
        event Action<int, int> onChangeChaptersStart = delegate { };

        event Action<int, int> onChangeChaptersFinished = delegate { };

        internal TrackingEffects.ITrackingEffectsCallbacks effectsCallbacks = null;

        /// <summary>
        /// Set to ProcessChapter when idle. It becomes a no-op while a chapter change is running,
        /// so SetChapter only enqueues until UpdateChapterQueue drains the queue.
        /// </summary>
        Action setChapterAction;

        Action finishedTransitionAction;

        /// <summary>
        /// Chapter being left by the current change, or -1 when none was active.
        /// </summary>
        int prevIndex = -1;

        /// <summary>
        /// Chapter being moved to. -1 means no change is pending, either waiting on downloads or
        /// not yet activated.
        /// </summary>
        int transitionToIndex = -1;

        TransitionController transitionController = null;

        internal ChapterController(IChapterData chapterData)
        {
            this.chapterData = chapterData;
            index = -1;
            setChapterAction = ProcessChapter;
            finishedTransitionAction = ApplyChapterSettings;
        }

        /// <summary>
        /// Removing before adding stops the same handler being subscribed twice; a null value is
        /// ignored.
        /// </summary>
        public event Action<int, int> OnChangeChaptersStart
        {
            add
            {
                onChangeChaptersStart -= value;
                if(value != null)
                {
                    onChangeChaptersStart += value;
                }
            }
            remove
            {
                onChangeChaptersStart -= value;
            }
        }

        public event Action<int, int> OnChangeChaptersFinished
        {
            add
            {
                onChangeChaptersFinished -= value;
                if (value != null)
                {
                    onChangeChaptersFinished += value;
                }
            }
            remove
            {
                onChangeChaptersFinished -= value;
            }
        }

        internal bool canGoBack
        {
            get { return prevChapters.Count > 0; }
        }

        public int index { get; private set; }
        /// <summary>
        /// Disables any active experiences
        /// </summary>
        internal void Deactivate()
        {
            if(effectsCallbacks != null)
            {
                effectsCallbacks.TargetIsDeActive(chapterData);
            }


            IEnumerable<ITransitionable> transitionOuts = new ITransitionable[0];
            string[] chapterKeys = index != -1 ?  chapterData.Chapters[index].experienceKeys : null;
            if (chapterKeys != null)
            {
                switch (chapterData.Chapters[index].trackingLossAction)
                {
                    //Kills any processes the experiences were running, and removes it from the parent ExperienceReactor.
                    case TrackingLossAction.Disable:

                        // Only experiences that were initialised through InitExperienceAnalytics
                        // are transitioned out.
                        transitionOuts = from experiencePair in chapterData.Experiences
                                         where chapterKeys.Contains(experiencePair.Key) && chapterData.Experiences[experiencePair.Key].TargetValuesHaveBeenSet
                                         select experiencePair.Value;

                        break;

                    //Allows the experiences to continue without the target. Keeps them on the screen too.
                    case TrackingLossAction.Persist: 

                        IEnumerable<AExperience> persistList =
                            from experiencePair in chapterData.Experiences
                            where chapterKeys.Contains(experiencePair.Key)
                            select experiencePair.Value;

                        foreach (AExperience aExperience in persistList)
                        {
                            aExperience.SetLocation(ExperienceLocation.CenterScreen);
                        }

                        break;

                }
            }
            else
            {
                Log.Debug(string.Format("ChapterController: Deactivate: Called while in a chapter with no experiences! Chapter {0}.", index));
                FinishedDeactivating();
                return;
            }   

            //Wait until all the transitions are done and tell the screen that active chapter doesn't have anything to show.
            finishedTransitionAction = FinishedDeactivating;
            ActivateNewTransitionController(
                new TransitionController(
                    transitionOuts,
                    TransitionType.None,
                    new ITransitionable[0],
                    TransitionType.None,
                    ExperienceLocation.Target,
                    AExperience.DeactivationReason.TargetTrackingLost,
                    null, FinishSettingChapter)
                );
        }

        /// <summary>
        /// Removes the current chapter
        /// </summary>
        internal void Reset()
        {
            // Index -1 makes the next PresentCurrentChapter start again at chapter 0.
            index = prevIndex = -1;
            prevChapters.Clear();

            FinishedDeactivating();
        }

        /// <summary>
        /// Go back to the lastchapter if there was one.
        /// </summary>
        internal void Back()
        {
            if (canGoBack)
            {
                // Calls SetChapter directly rather than GotoChapterIndex, so going back does not
                // push the current chapter and history only shrinks.
                int chapter = prevChapters.Pop();
                SetChapter(chapter);
            }
        }

        /// <summary>
        /// Queue the requested chapter and goes to it
        /// </summary>
        /// <param name="chapter"></param>
        internal void GotoChapterIndex(int chapter)
        {
            // Asking for the current chapter does not add a duplicate history entry.
            if (chapter == index)
            {
                return;
            }

            if (index != -1)
            {
                prevChapters.Push(index);
            }

            SetChapter(chapter);
        }


        /// <summary>
        /// Presents the current chapter from having lost tracking or from having other exterior Presentations taken away.
        /// </summary>
        internal void PresentCurrentChapter()
        {
            UIManager.ShowExperienceUI();

            // After tracking is lost, index still names the last chapter. ProcessChapter with an
            // empty queue moves index into transitionToIndex and shows that chapter again.
            if (index != -1)
            {
                ProcessChapter();
            }
            else
            {
                UIManager.ClearExperienceUI();
                GotoChapterIndex(0);
            }
        }

        /// <summary>
        /// Start downloading from the first chapter to the last.
        /// After each chapter is finished, the next one is begun.
        /// </summary>
        internal void BeginDownloading()
        {
            DownloadChapter(0);
        }

        private void DownloadChapter(int indexToDownload)
        {
			ProfileReport.Report(ProfileReport.ProfileType.DownloadChapter, ProfileReport.ProfileFlag.Begin, indexToDownload.ToString());

            string[] downloadUrls = chapterData.GetDownloadsNeededForChapter(indexToDownload);

            if (downloadUrls == null)
            {
                Log.Error("ChapterController: DownloadChapter: Could not determine the needed downloads for the index of " + indexToDownload + ".");
                return;
            }

            if (downloadUrls.Length == 0) //if there are no downloads needed, proceed to setting the chapter
            {
                // Completes synchronously, so the chain can recurse through every chapter that
                // needs no downloads.
                ChapterDownloadsFinished(indexToDownload, null);
            }
            else
            {
                IOManager.Download (downloadUrls, 
                    (error) =>
                    {
                        ChapterDownloadsFinished (indexToDownload, error);
                    });
            }
        }


        //A SetChapter can be told by the chapter links from an experience to set the next chapter.
        //This request is queued to ensure that it doesn't go in the middle of another chapter's set/unset processes.
        private void SetChapter(int chapter)
        {
            // Checked before enqueueing, so the queue only ever holds valid indexes.
			if (chapter < 0 || chapter >= chapterData.Chapters.Length)
            {
                Log.Error("ChapterController: SetChapter: Chapter requested " + chapter + " is out of range of chapter index within total chapter count of " + (chapterData != null ? (chapterData.Chapters != null ? chapterData.Chapters.Length.ToString() : "(chapterData.Chapters is null)") : "chapterData is null") + ".");
                return;
            }

            nextChapter.Enqueue(chapter);

            // Processes at once when idle; during a change this is a no-op and the entry waits in
            // the queue.
            setChapterAction();
        }

        //Go to the next chapter or do nothing ProcessChapter is done.
        //This started from SetChapter's queue to wait out Experience Reactor's setting/ unsetting.

        private void UpdateChapterQueue()
        {
            if (nextChapter.Count == 0)
            {
                setChapterAction = ProcessChapter;
            }
            else
            {
                ProcessChapter();
            }
        }

        private void ProcessChapter()
        {
            //If there is already a chapter in the tranisition to, then just exit setting chapter from this queued process, since it will look at the queue again afterwards.
            if (transitionToIndex != -1)
            {
                //Before we finish, we remove all same chapter indexes to not process the same chapter twice.

                //the check is on the transitionToIndex. It may have been wrongly identified as containing all files, but since a download request is just starting with that same chapter and adding duplicates to the queue,
                //this extra check is what prevents the chapter from being activated twice.
                while (nextChapter.Count > 0 && nextChapter.Peek() == transitionToIndex)
                {
                    nextChapter.Dequeue();
                }
                return;
            }

            setChapterAction = delegate { };

            if (nextChapter.Count == 0)
            {
                // An empty queue with a current chapter means the current chapter is shown again.
                if (index == -1)
                {
                    Log.Warning("Target: ProcessChapter: Did not have a new chapter, and the current index is -1");
                    return;
                }

                transitionToIndex = index;
                index = -1;
            }
            else
            {
                transitionToIndex = nextChapter.Dequeue();
            }

            prevIndex = index;

            if (!chapterData.Chapters[transitionToIndex].hasDownloadedAllNeededFiles)
            {
                if(effectsCallbacks != null)
                {
                    effectsCallbacks.ChapterStartedDownloading (chapterData);
                }

                DownloadChapter(transitionToIndex);
            }
            else
            {
                ActivateChapter(transitionToIndex);
            }
        }

        /// <summary>
        /// The pending chapter comes first. Otherwise this returns the lowest-index chapter not yet
        /// downloaded, or -1 when all are done.
        /// </summary>
        private int ChooseNextChapterToDownload(int lastIndexDownloaded)
        {
            //Always download our target chapter if it needs it. Even if not stated as th elatest index downloaded.
            if (transitionToIndex >= 0 && transitionToIndex < chapterData.Chapters.Length &&
                !chapterData.Chapters [transitionToIndex].hasDownloadedAllNeededFiles)
            {
                return transitionToIndex;
            }                

            //The code below is for the main ChapterController and Catches up other downloads, from start to finish, that are needed, could be considered the cache control.
            for (int i = 0, iLen = chapterData.Chapters.Length; i < iLen; i++)
            {
                if (!chapterData.Chapters[i].hasDownloadedAllNeededFiles)
                {
                    return i;
                }
            }
            return -1;
        }

        private void ChapterDownloadsFinished(int justDownloadedIndex, string error)
        {
			ProfileReport.Report(ProfileReport.ProfileType.DownloadChapter, ProfileReport.ProfileFlag.End, justDownloadedIndex.ToString());

            if(transitionToIndex == justDownloadedIndex && effectsCallbacks != null)
            {
				effectsCallbacks.ChapterIsDoneDownloading(chapterData);
            }

            // Any error, including a cancel, ends the download chain and leaves the chapter marked
            // as not downloaded; a change waiting on it is dropped and the queue goes on. Cancels
            // are logged only at debug level.
            if (!string.IsNullOrEmpty(error))
            {
                string errorString = "ChapterController: ChapterDownloadsFinished: Just finished downloading #" + justDownloadedIndex + " and Received error " + error + ".";
                
                if(string.Compare(error, GlobalDataKeys.IO.CANCELED, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    Utilities.Log.Error(errorString);
                }
                else
                {
                    Utilities.Log.Debug(errorString);
                }

                if (justDownloadedIndex == transitionToIndex)
                {
                    transitionToIndex = -1;
                    UpdateChapterQueue();
                }

                return;
            }

            if (justDownloadedIndex < 0 || justDownloadedIndex >= chapterData.Chapters.Length)
            {
                Utilities.Log.Error("ChapterController: ChapterDownloadsFinished: Was told that it finished its downloads when it's chapter controller was on an invalid index " + justDownloadedIndex + ".");
                return;
            }

            ChapterData chapter = chapterData.Chapters[justDownloadedIndex];
            // Setting this makes later ProcessChapter calls skip downloading this chapter.
            chapter.hasDownloadedAllNeededFiles = true;

            // A chapter without keys has no experiences to set up.
            string[] chapterKeys = chapter.experienceKeys ?? new string[0];

            foreach (string experienceKey in chapterKeys)
            {
                if (!chapterData.Experiences.ContainsKey(experienceKey))
                {
                    continue;
                }

				AExperience experience = chapterData.Experiences[experienceKey];

                chapterData.InitExperienceAnalytics(experience);
            }

            //If we just downloaded the chapter we wanted to transition to and it was waiting on logic to load it, Then Activate the chapter.
            if (justDownloadedIndex == transitionToIndex)
            {
                // ActivateChapter sets transitionToIndex to -1, so the next choice below falls
                // through to the catch-up loop.
                ActivateChapter(transitionToIndex);
            }

            int nextChapterToDownloadIndex = ChooseNextChapterToDownload(justDownloadedIndex);

            // A -1 result ends the download chain.
            if (nextChapterToDownloadIndex >= 0 && nextChapterToDownloadIndex < chapterData.Chapters.Length)
            {
                DownloadChapter(nextChapterToDownloadIndex);
            }
        }

        //Go to the target chapter by transitioning out this chapter and into the new one.
        private void ActivateChapter(int nextChapter)
        {
            System.Diagnostics.Debug.Assert(nextChapter >= 0 && nextChapter < chapterData.Chapters.Length,
                "ChapterController: ActivateChapter: The requested chapter,  " + nextChapter +
                " was outside of the range of available chapters.");

            transitionToIndex = -1;
            index = nextChapter;

            // Raised before the transition runs; analytics receives (prevIndex, index), with
            // prevIndex possibly -1.
            onChangeChaptersStart(prevIndex, index);

            ChapterData chapter = chapterData.Chapters[index];
       

            IEnumerable<ITransitionable> deactivate, activate;
            // Experiences shared by both chapters are in neither list, so they keep running across
            // the change.
            GroupExperienceForTransitions(chapterData.Experiences, (prevIndex != -1 ? chapterData.Chapters[prevIndex].experienceKeys : null), chapter.experienceKeys, out deactivate, out activate);

            finishedTransitionAction = ApplyChapterSettings;

            //Using the information from this chapter and ending the last one, we move these experiences to the target chapter.
            ActivateNewTransitionController(
                new TransitionController(
                    deactivate,
                    prevIndex != -1 ? chapterData.Chapters[prevIndex].transition.end : Targets.Chapters.Data.TransitionType.None,
                    activate,
                    chapter.transition.start,
                    ExperienceLocation.Target,
                    AExperience.DeactivationReason.EndChapter, effectsCallbacks,
                    FinishSettingChapter));
        }


        private void FinishSettingChapter()
        {

            // Removes the finished controller before calling back, so the follow-up action can
            // start a new transition.
            DeActivateTransitionController();
            onChangeChaptersFinished(prevIndex, index);
            finishedTransitionAction();
        }

        private void ApplyChapterSettings()
        {
            if (ApplicationManager.DefaultLight != null)
            {
                if (index >= 0 && index < chapterData.Chapters.Length)
                {
					ApplicationManager.DefaultLight.enabled = chapterData.Chapters[index].defaultLighting;
                }
            }
           

            UpdateChapterQueue();
        }

        private void FinishedDeactivating()
        {
            DeActivateTransitionController();
            // Drops requests made during teardown and makes the next SetChapter run at once.
            nextChapter.Clear();
            transitionToIndex = -1;
            setChapterAction = ProcessChapter;
        }


        /// <summary>
        /// Only one transition controller is live at a time; any earlier one is deactivated first.
        /// </summary>
        private void ActivateNewTransitionController(TransitionController transitionController)
        {
            DeActivateTransitionController();
            this.transitionController = transitionController;
            this.transitionController.Activate();
        }

        private void DeActivateTransitionController()
        {
            if (transitionController != null)
            {
                transitionController.DeActivate();
                transitionController = null;
            }
        }

        /// <summary>
        /// Organizes the experiences to deactive and active into array's of interfaces that AExperiences already handle.
        /// This is so that a custom transition can easily be made for two arrays of Experiences, regardless of what chapters they are from and for the experiences being removed from the scene.
        /// </summary>
        /// <param name="experiences">The full list of experiences from the target.</param>
        /// <param name="oldKeys">The keys from the first chapter (the prevChapter).</param>
        /// <param name="newKeys">The keys from the new chapter (the nextChapter).</param>
        /// <param name="deactivate">The experiences needed to deactivate after the transitions are complete.</param>
        /// <param name="activate">The experiences that are going to be activated after the transition is complete.</param>
        private static void GroupExperienceForTransitions(Dictionary<string, AExperience> experiences, string[] oldKeys, string[] newKeys, out IEnumerable<ITransitionable> deactivate, out IEnumerable<ITransitionable> activate)
        {
            // When the old chapter is null, nothing is removed; when the new chapter is null,
            // every old key is removed.
            string[] oldExperiencesToRemove = oldKeys != null ? oldKeys.Where(oldKey => newKeys == null || !newKeys.Contains(oldKey)).ToArray() : new string[0];

            string[] newExperiencesToAdd = newKeys != null ? newKeys.Where(newKey => oldKeys == null || !oldKeys.Contains(newKey)).ToArray() : new string[0];

            // Evaluated lazily, so lookups happen when the transition reads the list.
            deactivate = from key in oldExperiencesToRemove where experiences.ContainsKey(key) select experiences[key];

            activate = from key in newExperiencesToAdd where experiences.ContainsKey(key) select experiences[key];
        }
    }
}
