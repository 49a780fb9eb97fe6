/*
 * Defines the lifecycle shared by every experience placed on a tracked target: one-time setup,
 * preparation, activation, relocation and teardown. SetTargetValues must supply the target object,
 * reactor and analytics sinks first. PrepareToActivate then stores a callback, and DoPrepare
 * either reports the existing object, reports failure or calls the subclass's Create. Create ends
 * in HandleExperienceCreated, which attaches an ExperienceHandler, wraps the object in a
 * transition parent and re-runs preparation so the stored callback gets the object. Activate and
 * Deactivate flip a private flag that also adds or removes the experience's card in CardManager,
 * and they log start and end analytics.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Utilities;
using Targets;
using Targets.Chapters;
using Targets.Chapters.Transitions;

using UI.Cards;

using Newtonsoft.Json;

public abstract class AExperience : ITransitionable
{
	#region DEACTIVATE REASON
	public enum DeactivationReason
	{
		EndChapter = 0,
		TargetTrackingLost,
		Error
	}
	#endregion
	
	#region ID
	public string id;
	#endregion
	
	#region TARGET SIZE
	private Vector2 targetSize = Vector2.one*-1.0f;
	#endregion
	
	#region PREPARATION COMPLETE CALLBACK
	/// <summary>
	/// Holds the caller's callback from PrepareToActivate until the object exists or preparation
	/// fails; both paths clear it before invoking it.
	/// </summary>
	private Action<ITransitionable, GameObject> preparationCompleteCallback;
	#endregion
	
	#region DATA BINDING AND OTHER MEMBERS
	private UI.Cards.CardDataBinding card;
	private ExperienceHandler handler = null;

	private IExperienceReactor reactor;

	protected IAnalyticsExperience analyticsExperience;
	private IAnalyticsVideo analyticsVideo;
	private IAnalyticsAudio analyticsAudio;

	private IChapterChanger chapterChanger;
	
	[JsonIgnore]
	private CardBase cardBase = null;
	
	/// <summary>
	/// Non-null only while the object is persisting under the AR camera; SetLocation also uses it
	/// as the "already persisting" flag.
	/// </summary>
	private GameObjectState prepersistObjectState = null;
	
	public abstract string Redirect {get;}

	public abstract string[] Downloads {get;}
	
	private event Action<DeactivationReason> OnDeactivatedEvent;
	#endregion
	
	#region EXPERIENCE NAME
	public virtual string ExperienceName
	{
		get
		{
			return name;
		}
	}
	#endregion
	
	#region GAME OBJECTS
	[JsonProperty] public string name {get; private set;}

	protected GameObject gameObject {get; private set;}
	
	protected GameObject targetGameObject {get; private set;}
	
	public GameObject transitionGameObject {get; private set;}
	#endregion
	
	#region TARGET VALUES
	public bool TargetValuesHaveBeenSet {get {return targetValuesHaveBeenSet;}}
	
	protected Vector2 TargetSize {get {return targetSize;}}

	protected IExperienceReactor Reactor {get {return reactor;}}

	protected ExperienceHandler Handler {get {return handler;}}
	#endregion
	

	#region HANDLE EXPERIENCE CREATED
	/// <summary>
	/// Completion point for Create, called with the built object or null. The handler is added only
	/// on the first successful call, but a new transition wrapper is made on every call.
	/// Preparation is then re-run through Loom, and this time DoPrepare finds gameObject set, so
	/// the stored callback receives the object.
	/// </summary>
	protected void HandleExperienceCreated(GameObject experienceGameObject)
	{
		if(this == null)
		{ return; }
		
		gameObject = experienceGameObject;

		if(gameObject != null)
		{
			//give this Experience a handle to us.
			DoHandleExperienceCreated(gameObject);

			//we add the handler and give us to it.
			if(handler == null)
			{
				handler = gameObject.AddComponent<ExperienceHandler>();
				handler.Init(this, Reactor, analyticsExperience, analyticsVideo, analyticsAudio, chapterChanger);
			}
			
			//create our transition gameObject;
			transitionGameObject = new GameObject(string.Format("{0} ~ transition", name));
			// The wrapper takes the object's former parent with an identity local transform, so
			// re-parenting the object beneath it leaves its world pose unchanged; DoEndPersist
			// later returns the object to this wrapper.
			Transform goT = transitionGameObject.transform;
			goT.parent = gameObject.transform.parent;
			goT.MakeLocalIdentity();
			gameObject.transform.parent = goT;
			
			
			Loom.QueueOnMainThread( () => {
							
				//make sure we are fully initalized
				PrepareToActivate(preparationCompleteCallback);

			});
		}
		else
		{
			// With no object, only the subclass hook runs and no handler or wrapper is made; the
			// waiting transition still hears of it.
			DoHandleExperienceCreated(gameObject);
			PreparationFailed();
		}
	}
	
	protected virtual void DoHandleExperienceCreated(GameObject experience)
	{
	}
	#endregion
	
	#region SET TARGET VALUES
	/// <summary>
	/// Only the first call takes effect; later calls are ignored. It must run before
	/// PrepareToActivate, because DoPrepare fails while the target or reactor is null.
	/// </summary>
	public void SetTargetValues(Vector2 targetSize, GameObject parent, AnalyticsDefaultExperienceParameters analyticsDefaultParams, IExperienceReactor reactor, IAnalyticsExperience analyticsExperience, IAnalyticsVideo analyticsVideo, IAnalyticsAudio analyticsAudio, IChapterChanger chapterChanger)
	{
		if(!targetValuesHaveBeenSet)
		{
			targetValuesHaveBeenSet = true;
			
			this.targetSize = targetSize;
			
			this.targetGameObject = parent;
			
			this.analyticsDefaultParams = analyticsDefaultParams;
			
			this.reactor = reactor;

			this.analyticsExperience = analyticsExperience;
			this.analyticsVideo = analyticsVideo;
			this.analyticsAudio = analyticsAudio;

			this.chapterChanger = chapterChanger;
		}
	}
	#endregion

	#region CARD
	public int CardID { get { return cardBase != null? cardBase.ID : -1; } }
	
	public string CardURL { get { return cardBase != null? cardBase.URL : string.Empty; }}
	
	/// <summary>
	/// Each ID is read from the reactor only when the reactor also implements IAnalyticsDataTarget;
	/// otherwise the text "-1" is returned.
	/// </summary>
	public string TargetID { get {return (reactor != null && reactor is Targets.IAnalyticsDataTarget)? ((Targets.IAnalyticsDataTarget)reactor).TargetID : "-1";} }
	public string ProjectID { get {return (reactor != null && reactor is Targets.IAnalyticsDataTarget)? ((Targets.IAnalyticsDataTarget)reactor).ProjectID : "-1";} }
	public string ContentID { get {return (reactor != null && reactor is Targets.IAnalyticsDataTarget)? ((Targets.IAnalyticsDataTarget)reactor).ContentID : "-1";} }
	

	public AnalyticsDefaultExperienceParameters AnalyticsDefaultParams { get {return this.analyticsDefaultParams;} }
	
	public virtual string ShareTitle
	{
		get
		{
			if(cardBase != null)
			{
				return cardBase.Title;
			}

			if(card != null && card.GetCard(this) != null)
			{
				return card.GetCard(this).Title;
			}

			return string.Empty;
		}
	}
	
	private bool HasCardData { get { return card != null; } }
	#endregion
	
	
	#region ACTIVATE/DEACTIVATE
	private bool targetValuesHaveBeenSet = false;
	
	private bool isActive = false;
	
	/// <summary>
	/// Only a real change acts. Turning off removes the cached card from the experience column.
	/// Turning on fetches the card from the binding once and then adds it. Both steps are skipped
	/// when CardManager has no experience column.
	/// </summary>
	private bool active 
	{
		get { return isActive; }
		set
		{
			if(isActive != value)
			{
				isActive = value;
				
				
				if(!isActive)
				{
					//This pass removes any currently active experience cards.
					if(CardManager.HasCardColumn(CardColumnType.Experience) && cardBase != null)
					{
						CardManager.experiences.Remove(cardBase);
					}
				}
				else
				{
					if(CardManager.HasCardColumn(CardColumnType.Experience))
					{
						if(cardBase == null && card != null)
						{
							cardBase = card.GetCard(this);
						}
						
						if(cardBase != null)
						{
							CardManager.experiences.Add(cardBase);
						}
					}
				}
			}
		}
	}
	#endregion
	
	#region DESTROY
	/// <summary>
	/// Setting active directly removes the card without raising the deactivate event or logging an
	/// end, unlike Deactivate. Disposables under the object are disposed before DoDestory, which in
	/// ARExperience destroys the object.
	/// </summary>
	public void Destroy()
	{
		active = false;
		
		if(gameObject != null)
		{
			var bhs = gameObject.GetInterfacesInChildren<IDisposable>();
			
			foreach(var bh in bhs)
			{
				bh.Dispose();
			}
		}
		
		DoDestory();
	}
		
	protected virtual void DoDestory()
	{}
	#endregion
	
	#region ANALYTICS
	protected AnalyticsDefaultExperienceParameters analyticsDefaultParams;
	#endregion
	
	#region DEACTIVATE EVENT
	/// <summary>
	/// Removing before adding keeps one subscription per delegate, so registering the same handler
	/// twice still calls it once per deactivation.
	/// </summary>
	public void RegisterForEventDeactivate(Action<DeactivationReason> deactivatedEvent)
	{
		OnDeactivatedEvent -= deactivatedEvent;
		OnDeactivatedEvent += deactivatedEvent;
	}
	#endregion

	#region LOCATION
	/// <summary>
	/// CenterScreen moves an existing object under the AR camera (once); Target puts it back.
	/// </summary>
	public void SetLocation(ExperienceLocation newLocation)
	{
		// The prepersistObjectState check stops a second CenterScreen call from overwriting the
		// saved pose; any other location value does nothing.
		if(newLocation == ExperienceLocation.CenterScreen && gameObject != null && prepersistObjectState == null)
		{
			DoBeginPersist();
		}
		else if(newLocation == ExperienceLocation.Target)
		{
			DoEndPersist();
		}
	}
	#endregion
	
	#region PROTECTED FUNCTIONS
	protected virtual void DoActivate()
	{ 
		gameObject.SetActive(true); 
	}
	
	protected virtual void DoDeactivate()
	{
		if(gameObject != null)
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns true only when the object already exists. A missing target or reactor is reported
	/// through the stored callback. Otherwise Create is started and false is returned, leaving the
	/// callback stored for HandleExperienceCreated.
	/// </summary>
	protected virtual bool DoPrepare()
	{
		//make sure we have target values
		if(targetGameObject == null)
		{
			Log.Error("AExperience: DoPrepare: Target Game Object is null");
			PreparationFailed();
		}
		else if(reactor == null)
		{
			Log.Error("AExperience: DoPrepare: Reactor is null");
			PreparationFailed();
		}
		else
		{	
			if(gameObject != null)
			{
				return true;
			}
			else
			{
				if(gameObject == null)
				{
					Create();
				}
			}
		}
		
		return false;
	}

	protected abstract void Create();

	protected virtual void DoBeginDisable()
	{}
	
	protected virtual void DoEndDisable()
	{}
	
	protected virtual void DoBeginPersist()
	{
		prepersistObjectState = new GameObjectState(gameObject);
		gameObject.transform.parent = ApplicationManager.ARCamera.transform;
		// Local coordinates are now camera-relative, so (0.3, 0.1, 2.0) becomes (0, 0, 2.0): the
		// object sits on the view axis at the same depth.
		gameObject.transform.localPosition = new Vector3(0.0f, 0.0f, gameObject.transform.localPosition.z);
		gameObject.BroadcastMessage("BeginPersist", SendMessageOptions.DontRequireReceiver);
	}
	
	protected virtual void DoEndPersist()
	{
		if(prepersistObjectState != null)
		{
			gameObject.transform.parent = transitionGameObject.transform;
			prepersistObjectState.Restore();
			prepersistObjectState = null;
			gameObject.BroadcastMessage("EndPersist", SendMessageOptions.DontRequireReceiver);
		}
	}
	#endregion
	
	#region PUBLIC FUNCTIONS
	public void PrepareToActivate(Action<ITransitionable, GameObject> preparationCompleteCallback)
	{
		if(this == null)
		{
			return;
		}
		
		// Stored before DoPrepare, because both PreparationFailed and the later
		// HandleExperienceCreated read this field.
		this.preparationCompleteCallback = preparationCompleteCallback;

		if(DoPrepare())
		{
			this.preparationCompleteCallback = null;

			if(preparationCompleteCallback != null)
			{
				preparationCompleteCallback(this, this.gameObject);
			}
		}
	}

	/// <summary>
	/// Hands the stored callback no object, so a transition waiting on this experience goes on.
	/// </summary>
	private void PreparationFailed()
	{
		// Copied and cleared first, so the callback cannot fire twice, and a callback that starts
		// another preparation keeps its new callback.
		Action<ITransitionable, GameObject> callback = preparationCompleteCallback;
		preparationCompleteCallback = null;
		if(callback != null)
		{
			callback(this, null);
		}
	}

	public void Activate(ExperienceLocation location)
	{
		// A persisting experience is still active: only its location changes.
		SetLocation(location);

		// Runs only for an inactive experience whose object is missing or disabled. It needs
		// analyticsDefaultParams from SetTargetValues, and reads chapterChanger only when
		// analyticsExperience is set.
		if(!active && (gameObject == null || !gameObject.activeSelf))
		{
			//increment the experience counter. prevents accidental overwite in the case "experiences" persist in parallel.
			analyticsDefaultParams.experienceCount = AnalyticsDefaultExperienceParameters.experienceCounter.IncrementCount();
			analyticsDefaultParams.targetCount = AnalyticsDefaultTargetParameters.targetCounter.Count;
			
			if(analyticsExperience != null)
			{
				analyticsExperience.LogExperienceStarted(analyticsDefaultParams, chapterChanger.index);
			}

			DoActivate();
			
			active = true;
		}
	}
	
	public void Deactivate(DeactivationReason reason)
	{
		if(!active)
		{
			return;
		}
		
		active = false;
		
		// Listeners run before DoDeactivate, while the object is still enabled.
		if(OnDeactivatedEvent != null)
		{
			OnDeactivatedEvent(reason);
		}
		
		DoDeactivate();
		
		if(reason == DeactivationReason.EndChapter)
		{
			if(gameObject != null)
			{
				if(gameObject.transform != null)
				{
					BehaviorController.ResetChildren(gameObject);
				}
				else
				{
					Log.Warning("AExperience: Deactivate: GameObject's transform was null.");
				}
			}
			else
			{
				Log.Warning("AExperience: Deactivate: GameObject was null.");
			}
		}

		if (analyticsExperience != null) {
			// The chapter index is logged only for EndChapter; other reasons log -1 along with the
			// reason's name.
			analyticsExperience.LogExperienceEnded (analyticsDefaultParams, reason == DeactivationReason.EndChapter ? chapterChanger.index : -1, reason.ToString());
		}
	}
	#endregion	
}
