using System.Collections.Generic;
using System.Linq;
using Targets.Chapters.Data;
using Targets.Chapters.Transitions.Animations;
using Targets.Chapters.Transitions.Generic;
using Targets.Chapters.Transitions.Procedural;
using Utilities;
using TrackingEffects;
using System.Threading;

namespace Targets.Chapters.Transitions
{

	/// <summary>
	/// Controlles the topic transitions.
	/// </summary>
	public class TransitionController
	{

		/// <summary>
		/// Leaving and entering items are removed as their animations finish, and an empty list is
		/// what moves the sequence on.
		/// </summary>
		private readonly List<ITransitionable> transitionablesLeaving;
		private readonly List<ITransitionable> transitionablesEntering;
		/// <summary>
		/// Both lists one after the other, so an item that both leaves and enters counts once for
		/// each direction it is prepared in, and every item must report ready before anything plays.
		/// </summary>
		private readonly List<ITransitionable> transitionablesNotReady;
		private readonly TransitionType transitionOut;
		private readonly TransitionType transitionIn;
		private readonly System.Action finishedTransitionAction;
		private readonly System.Nullable<ExperienceLocation> activateLocation;
		private readonly System.Nullable<AExperience.DeactivationReason> deactivationReason;
		private readonly ITrackingEffectsCallbacks effectsCallbacks;

		/// <summary>
		/// Starts as a no-op so it can be invoked with no subscribers; Activate adds one handler
		/// per loaded Transition.
		/// </summary>
		private event System.Action playLeaving = DefaultAction;

		private event System.Action playEntering = DefaultAction;

		public TransitionController(IEnumerable<ITransitionable> transitionablesLeaving, 
		                            TransitionType transitionOut, 
		                            IEnumerable<ITransitionable> transitionablesEntering, 
		                            TransitionType transitionIn,
		                            System.Nullable<ExperienceLocation> activateLocation,
		                            System.Nullable<AExperience.DeactivationReason> deactivationReason,
		                            ITrackingEffectsCallbacks effectsCallbacks,
		                            System.Action finishedTransitionAction)
		{
			this.transitionablesLeaving = new List<ITransitionable>(transitionablesLeaving);
			this.transitionablesEntering = new List<ITransitionable>(transitionablesEntering);
			// Concat uses the sequences passed in, which are enumerated again here after being
			// copied above.
			this.transitionablesNotReady = new List<ITransitionable>(transitionablesLeaving.Concat(transitionablesEntering));
			this.transitionOut = transitionOut;
			this.transitionIn = transitionIn;
			this.activateLocation = activateLocation;
			this.deactivationReason = deactivationReason;
			this.effectsCallbacks = effectsCallbacks;
			// A null finish action becomes a no-op so it can be called without a check.
			this.finishedTransitionAction = (finishedTransitionAction != null) ? finishedTransitionAction : () => { };
		}

		private static readonly System.Action DefaultAction = () => { };
		private DelayedCall currentDelayedCall;

		/// <summary>
		/// Starts a delayed call that will activate the "Experience is changing"
		/// indicator.
		/// </summary>
		private void StartDelayedCall()
		{
			// Only one indicator timer may run at a time; a second request is logged and dropped.
			if (currentDelayedCall != null)
			{
				Log.Error("TransitionController: StartDelayedCall: has a call that has not finilized.");
				return;
			}

			currentDelayedCall = new DelayedCall(ChapterChangingIndicator.MilliSecondDelay, StartChapterChangeIndicator);
		}

		/// <summary>
		/// Called in the delayed call, if the chapter is still changing by
		/// the time the delayed call is finished, the chapter stared decompressing
		/// method of the Image Targets Chapters.
		/// Because this is on a seperate thread, the effect callbacks must be invoked
		/// on the main thread.
		/// </summary>
		private void StartChapterChangeIndicator()
		{
			// DelayedCall fires on a worker thread, but the effects callbacks touch Unity objects,
			// so the work is queued onto the main thread.
			Loom.QueueOnMainThread(() =>
			{
				// In case the delay took so long to fire, that it was trying to access
				// a value that is no longer there.
				if (effectsCallbacks != null)
					effectsCallbacks.ChapterStartedDecompressing();
				else
					Log.Warning("TransitionController: StartChapterChangeIndicator: Lost access to the effects callback.");
			});
		}

		/// <summary>
		/// Starts the transition. Animations, or procedural transitions, 
		/// are first prepared, then played out, and then uploaded to finish
		/// the topic transition.
		/// This requires that the IntroTransitionables and
		/// OutroTransitionables have been activated, otherwise there's nothing
		/// to transition.
		/// </summary>
		public void Activate()
		{
			// With nothing to leave or enter, finish at once; otherwise no ready callback would
			// ever arrive to move things on.
			if (transitionablesLeaving.Count == 0 && transitionablesEntering.Count == 0)
			{
				finishedTransitionAction();
				return;
			}

			TransitionConstant leavingConstant = new TransitionConstant
				(Direction.Out,
				 null,
				 deactivationReason,
				 TransitionIsReadyToPresent,
				 LeavingTransitionFinished);


			// The indicator timer is first in the multicast chain, so it starts before any
			// preparing begins; with no effects callbacks there is nothing to show.
			System.Action prepareCallback = (effectsCallbacks != null) 
				? StartDelayedCall 
					: DefaultAction;

			foreach (ITransitionable trans in transitionablesLeaving.ToArray())
			{
				Transition transition = Transition.Load(leavingConstant, trans, GetTransitionFromType(transitionOut));

				if (transition != null)
				{
					prepareCallback += transition.PrepareTransition;
					playLeaving += transition.Activate;
				}
				else
				{
					// Left out of the counts too, or they would never reach zero.
					transitionablesNotReady.Remove(trans);
					transitionablesLeaving.Remove(trans);
				}
			}

			TransitionConstant enterConstant = new TransitionConstant
				(Direction.In,
				 activateLocation,
				 null,
				 TransitionIsReadyToPresent,
				 EnteringTransitionFinished);

			foreach (ITransitionable trans in transitionablesEntering.ToArray())
			{
				Transition transition = Transition.Load(enterConstant, trans, GetTransitionFromType(transitionIn));

				if (transition != null)
				{
					prepareCallback += transition.PrepareTransition;
					playEntering += transition.Activate;
				}
				else
				{
					transitionablesNotReady.Remove(trans);
					transitionablesEntering.Remove(trans);
				}
			}

			// With every item left out, no ready callback would come to move things on.
			if (transitionablesNotReady.Count == 0)
			{
				finishedTransitionAction();
				return;
			}

			// Every PrepareTransition runs here. A transitionable that reports ready at once can
			// bring the count to zero during this call.
			prepareCallback();
		}

		public void DeActivate()
		{
			// Drops all pending play handlers, so a later ready signal plays nothing.
			playLeaving = playEntering = DefaultAction;
		}

		private ITransition GetTransitionFromType(TransitionType type)
		{
			switch (type)
			{
			case TransitionType.None:
				return new GenericTransition();
			case TransitionType.Slide:
				return new ProceduralTransition(new Procedural.SlideTransition());
			case TransitionType.Scale:
				return new AnimatedTransition(new ScaleTransition());
			case TransitionType.Flip:
				return new AnimatedTransition(new FlipTransition());
			default:
				// An unknown type gives null, which makes Transition.Load fail for that item and
				// leave it out of the play chains and the counts.
				Log.Warning(string.Format("Targets.Chapters.Transitions.TransitionController: GetTransitionFromType: Cannot generate a" +
					" transition for unhandled case of type \"{0}\".", type));
				return null;
			}
		}


		/// <summary>
		/// This is the method that is the callback for all the transitionables when they
		/// successfully navigate their way through the prepare process, which in essence is
		/// the initialization of making their gameobject, activateing it, and then performing
		/// what is needed in order to present said transition.
		/// This count is used to determine when the transition itself should play out... as
		/// that said, toggling the experience off is the responsibility of the experience,
		/// rather than the transition.
		/// </summary>
		/// <param name="transitionable">Transitionable.</param>
		private void TransitionIsReadyToPresent(ITransitionable transitionable)
		{
			if (!transitionablesNotReady.Remove(transitionable))
			{
				Log.Warning(string.Format("Targets.Chapters.Transitions.TransitionController: TransitionIsReadyToPresent: Was not waiting for this experience named {0}.", transitionable.name));
			}

			if (transitionablesNotReady.Count == 0)
			{
				// Cancelling before the delay runs out means the indicator never appears when
				// preparing is quick.
				if (currentDelayedCall != null)
				{
					// Cancel the delayed call... 
					// the callback, effects.ChapterStartedDecompressing 
					// will not be called.
					currentDelayedCall.Cancel();
					currentDelayedCall = null;
				}

				// If the delay was able to make it in time, the chapter
				// is done decompressing.
				if (effectsCallbacks != null)
					effectsCallbacks.ChapterDoneDecompressing();

				// The leaving transition will be played if there is an experience
				// leaving, otherwise the entrance transition should play.
				// Yes... an experience could theoritically never enter, and just leave.
				if (transitionablesLeaving.Count > 0)
				{
					// Leaving plays first; the entering chain starts from
					// LeavingTransitionFinished once the last item has left.
					playLeaving();
				}
				else
				{
					playEntering();
				}
			}
		}

		/// <summary>
		/// This is the method that is handed off to the experiences when all of the 
		/// transitionables leaving have finished presenting.
		/// </summary>
		/// <param name="transitionable">Transitionable.</param>
		private void LeavingTransitionFinished(ITransitionable transitionable)
		{
			if (transitionable == null)
			{
				Log.Error("Targets.Chapters.Transitions.TransitionController: OutroFinished: Finished experience was null");
				return;
			}

			// When the last leaving item finishes, the entering animations start, or the
			// transition ends when nothing enters.
			RemoveTransition(transitionable, transitionablesLeaving, transitionablesEntering.Count > 0 ? playEntering : finishedTransitionAction);
		}

		/// <summary>
		/// This is the method that is handed off to the experiences when all of the 
		/// transitionables entering have finished presenting.
		/// </summary>
		/// <param name="transitionable">Transitionable.</param>
		private void EnteringTransitionFinished(ITransitionable transitionable)
		{
			if (transitionable == null)
			{
				Log.Error("Targets.Chapters.Transitions.TransitionController: IntroFinished: Finished experience was null");
				return;
			}

			RemoveTransition(transitionable, transitionablesEntering, finishedTransitionAction);
		}

		private static void RemoveTransition(ITransitionable transitionable, List<ITransitionable> experienceList, System.Action finishedAction)
		{
			experienceList.Remove(transitionable);

			// This fires only on the removal that empties the list; removing an item that isn't
			// there leaves the count as it was.
			if (experienceList.Count == 0 && finishedAction != null)
			{
				finishedAction();
			}
		}



		/// <summary>
		/// Allows you to place an Action within a time frame that will also be able
		/// to be cancelled should the need arise.
		/// </summary>
		private class DelayedCall
		{
			/// <summary>
			/// Time in milliseconds to wait before the callback runs, unless Cancel comes first.
			/// </summary>
			private readonly int milliSecondDelay;
			private System.Action callback;

			/// <summary>
			/// Does nothing.
			/// Makes it easier to remove callbacks, because you don't have
			/// to check them for null.
			/// </summary>
			private static readonly System.Action DefaultAction = () => {};

			/// <summary>
			/// The thread that will be used to keep tract of, and then execute
			/// the DelayedCall.
			/// </summary>
			private Thread thread;
			/// <summary>
			/// A lock around the thread queue on the callback, for safe access
			/// to set it to the default action.
			/// </summary>
			private object callbackLock = false;

			/// <summary>
			/// A method that allows us to set a delay before
			/// we are visually informed of a chapter change.
			/// </summary>
			private ManualResetEvent resetThreadEvent = new ManualResetEvent(false);

			/// <summary>
			/// Initializes a new instance of the
			/// <see cref="Targets.Chapters.Transitions.TransitionController+DelayedCall"/> class.
			/// </summary>
			/// <param name="milliSecondDelay">Milliseconds to wait before calling the callback.</param>
			/// <param name="callback">The callback that will be invoked.</param>
			public DelayedCall(int milliSecondDelay, System.Action callback)
			{
				this.milliSecondDelay = milliSecondDelay;
				this.callback = callback;

				// Create the thread retaining queue.
				thread = new Thread (ThreadedDelayCall);

				// Start the thread, passing it this class.
				thread.Start (this);
			}

			/// <summary>
			/// Cancel the delayed call, which will
			/// release the thread waiting for the set period of time.
			/// When this is canceled, the enclosed callback will not be called.
			/// </summary>
			public void Cancel()
			{
				lock (callbackLock)
				{

					// After this, the worker finds a no-op and the indicator stays off even if the
					// wait already ran out.
					Clear();
				}

				// This will release the wait inside of the ThreadedDelayCall method.
				resetThreadEvent.Set();
			}

			private void Clear()
			{
				callback = DefaultAction;
			}

			/// <summary>
			/// Passed to a new thread, which will invoke the callback once the 
			/// wait time has passed or the call was cancelled.
			/// </summary>
			/// <param name="arguments">Argument set by the Thread.Start method.</param>
			private static void ThreadedDelayCall(object arguments)
			{
				DelayedCall call = (DelayedCall)arguments;

				// This lets us end the delayed call without the change indicator
				// actually happening... if we end it beforehand, the callback
				// has already been cleared and does nothing.
				call.resetThreadEvent.WaitOne(call.milliSecondDelay);
				call.resetThreadEvent.Reset();

				lock (call.callbackLock)
				{
					System.Action toCall = call.callback;
					// Cleared before the call, so no later path can run it again.
					call.Clear();

					toCall();
				}
			}
		}
	} // End TransitionController
}
