/*
 * Links the scripts on an experience's object to the owning AExperience and its reactor. Init
 * stores the experience, reactor, analytics sinks and chapter changer. It then hands this handler
 * to every iExperienceHandlerSubscriber under the object and under the scene object "Experience UI
 * Root". That gathering repeats on enable, on Start and at the end of the first frame, to reach
 * subscribers created later. Subscribers call back in for video URLs, analytics defaults, event
 * registration and navigation; navigation is forwarded to the reactor, tagged with the experience
 * id where needed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Utilities;
using Targets.Chapters.Assets;
using Targets.Chapters.Experiences;
using Targets.Chapters;

public class ExperienceHandler : MonoBehaviour, IExperienceServicer
{
	#region FIELDS
	private AExperience experienceData;
	private IExperienceReactor experienceReactor;
	#endregion
	
	#region PROPERTIES
	public IAnalyticsExperience analyticsExperience{get; protected set;}
	public IAnalyticsVideo analyticsVideo{get; protected set;}
	public IAnalyticsAudio analyticsAudio{get; protected set;}
	
	public AnalyticsDefaultExperienceParameters AnalyticsDefaultParams {get {return experienceData.AnalyticsDefaultParams;}}
	
	public AExperience Experience {get {return experienceData;}}
	
	public IChapterChanger chapterChanger {get; protected set;}
	#endregion
	
	#region INIT
	public void Init(AExperience experienceData, IExperienceReactor experienceReactor, IAnalyticsExperience analyticsExperience, IAnalyticsVideo analyticsVideo, IAnalyticsAudio analyticsAudio, IChapterChanger chapterChanger)
	{
		this.experienceData         = experienceData;
		this.experienceReactor      = experienceReactor;
		this.analyticsExperience    = analyticsExperience;
		this.analyticsVideo         = analyticsVideo;
		this.analyticsAudio         = analyticsAudio;
		this.chapterChanger         = chapterChanger;
		
		GatherSubscribers();
	}

	private void GatherSubscribers()
	{
		// Each gather tells every subscriber it finds, so one subscriber can receive
		// SetExperienceHandler several times over the handler's life.
		List<iExperienceHandlerSubscriber> subs = new List<iExperienceHandlerSubscriber>();

		subs.AddRange(gameObject.GetInterfacesInChildren<iExperienceHandlerSubscriber>());

		//in addtion, let's grab the overlay, if it exists.
		GameObject overlayParent = GameObject.Find("Experience UI Root");
		if(overlayParent != null)
		{
			subs.AddRange(overlayParent.GetInterfacesInChildren<iExperienceHandlerSubscriber>());
		}

		foreach(var sub in subs)
		{
			if(sub != null)
			{
				sub.SetExperienceHandler(this);
			}
			else
			{
				Log.Error("ExperienceHandler: Init: Failed to set subscriber as they where null.");
			}
		}
	}
	
	public void OnEnable()
	{
		// Unity runs OnEnable inside AddComponent, before AExperience calls Init, so the null
		// check skips that early pass.
		if(experienceData != null)
		{
			GatherSubscribers();
		}
	}
	
	public System.Collections.IEnumerator Start()
	{
		// do one gather on start
		// do another one at end to catch any late allocation
		
		if(experienceData != null)
		{
			// send the subscriber swap out command.
			GatherSubscribers();
		}
		
		// Waiting for the end of the frame lets objects created during this frame be picked up by
		// the second pass.
		yield return new WaitForEndOfFrame();
		
		if(experienceData != null)
		{
			GatherSubscribers();
		}
	}
	#endregion
	
	#region GET VIDEO URl BY INDEX
	/// <summary>
	/// Uses the enum value as an index into videoURLs and returns the local path of that URL. With
	/// two entries, identifier 2 fails the bounds check and null is returned. Null is also returned
	/// when the experience is not an ARExperience or has no video list.
	/// </summary>
	public string GetVideoUrlByIndex(VideoPlayerBehaviorImpl.VideoIdentifier identifier)
	{
		ARExperience arExperience = experienceData as ARExperience;
		
		if(arExperience == null)
		{
			Log.Error("Experience Handler: Get Video Url By Index: Experience data was not an AR Experience.");
			return null;
		}
		
		if(arExperience.videoURLs == null)
		{
			Log.Error("Experience Handler: Get Video Url By Index: ar Experience's videoURLs array was not set.");
			return null;
		}
		
		if((int)identifier >= arExperience.videoURLs.Length || (int)identifier < 0)
		{
			Log.Error("Experience Handler: Get Video Url By Index: Video Identifier is not within the bounds of the ar Experience's videoURLs array.");
			return null;
		}
		
		return IOManager.GetLocalPath(arExperience.videoURLs[((int)identifier)].URL, false);
	}
	
	/// <summary>
	/// Same checks as GetVideoUrlByIndex, but returns the stored URL itself rather than a local
	/// path.
	/// </summary>
	public string GetVideoRemoteUrlByIndex(VideoPlayerBehaviorImpl.VideoIdentifier identifier)
	{
		ARExperience arExperience = experienceData as ARExperience;
		
		if(arExperience == null)
		{
			Log.Error("Experience Handler: Get Video Url By Index: Experience data was not an AR Experience.");
			return null;
		}
		
		if(arExperience.videoURLs == null)
		{
			Log.Error("Experience Handler: Get Video Url By Index: ar Experience's videoURLs array was not set.");
			return null;
		}
		
		if((int)identifier >= arExperience.videoURLs.Length || (int)identifier < 0)
		{
			Log.Error("Experience Handler: Get Video Url By Index: Video Identifier is not within the bounds of the ar Experience's streamingVideoURLs array.");
			return null;
		}
		
		return arExperience.videoURLs[(int)identifier].URL;
	}
	#endregion
	
	#region GENERATE ANALYTICS PARAMS
	public AnalyticsDefaultVideoParameters GenerateDefaultVideoParameters()
	{
		// Defaults to autoplay for anything that is not a VideoExperience; the id becomes the text
		// "null" when no experience is set.
		bool autoPlay = true;
		VideoExperience vE = experienceData as VideoExperience;
		if(vE != null)
		{
			autoPlay = vE.startOptions.option == MediaExperience.StartOptions.Option.AutoPlay;
		}
		
		return new AnalyticsDefaultVideoParameters(experienceData != null? experienceData.id : "null", autoPlay);
	}
	
	public AnalyticsDefaultAudioParameters GenerateDefaultAudioParameters()
	{
		// Audio counterpart, with the same defaults for non-audio experiences and a missing
		// experience.
		bool autoPlay = true;
		AudioExperience aE = experienceData as AudioExperience;
		if(aE != null)
		{
			autoPlay = aE.startOptions.option == MediaExperience.StartOptions.Option.AutoPlay;
		}
		
		return new AnalyticsDefaultAudioParameters(experienceData!=null?experienceData.id:"null", autoPlay);
	}
	#endregion
	
	#region REGISTER FOR EVENT DEACTIVATE
	public void RegisterForEventDeactivate(Action<AExperience.DeactivationReason> deactivatedEvent)
	{
		experienceData.RegisterForEventDeactivate(deactivatedEvent);
	}

	public void RegisterForPlayEvent(Action<Action> registerMethod)
	{
		// Non-media experiences ignore the registration, so registerMethod is never invoked for
		// them.
		MediaExperience mExperienceData = experienceData as MediaExperience;
		if (mExperienceData != null)
		{
			mExperienceData.RegisterForPlayEvent(registerMethod);
		}
	}

	public void RegisterForReachedEndEvent(Action<Action<MediaPlayer>> registerMethod)
	{
		MediaExperience mExperienceData = experienceData as MediaExperience;
		if (mExperienceData != null)
		{
			mExperienceData.RegisterForReachedEndEvent(registerMethod);
		}
	}
	#endregion
	
	#region SERVICE EXPERIENCE INTERFACE
	public void Redirect()
	{
		// These navigation calls need Init to have supplied a reactor and an experience; Redirect
		// and OpenWebview also pass the experience id.
		experienceReactor.Redirect(experienceData.Redirect, experienceData.id);
	}
	
	public void ChangeChapter(int chapterID)
	{
		experienceReactor.ChangeChapterIndex(chapterID);
	}
	
	public void Back()
	{
		experienceReactor.Back();
	}

	public bool CanGoBack()
	{
		return experienceReactor.CanGoBack();
	}

	public int GetCardID()
	{
	    return experienceData.CardID;
	}

	public void OpenWebview(string url)
	{
		experienceReactor.OpenWebview(url, experienceData.id);
	}

	public bool IsChapterReady(int chapter)
	{
		return experienceReactor.IsChapterReady(chapter);
	}
	#endregion
}
