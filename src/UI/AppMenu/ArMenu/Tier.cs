/*
 * Keeps a sorted list of button records for one tier of a radial menu. Subclasses decide which
 * records exist. For each record the base passes a named branch and the shared button prefab path
 * to SetBranchElements, and passes an empty path list when the record is removed. After any change
 * it recomputes the angular spacing once, on a later call. Each record reads the tier's live
 * rotation through a delegate, so buttons follow scrolling without the tier driving them. Activate
 * subscribes to experience card events before the subclass fills the list, and OnDestroy
 * unsubscribes. SetToClose restarts a coroutine that shrinks all rotations toward zero frame by
 * frame.
 */
namespace UI.AppMenu.ArMenu {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UI.Cards;
	using UnityEngine;

	public abstract class Tier : ViewElementBranch {
		/// <summary>
		/// Branch names for buttons without a card use this prefix plus the type name; buttons with
		/// a card are named by card ID instead.
		/// </summary>
		private const string buttonPrefix = "ButtonType ~ ";
		private readonly List<TierButtonData> buttonDataList = new List<TierButtonData>();

		[SerializeField]
		string tierButtonPath = "_ArMenu/_MenuElements/Tier Button";

		public float closingLerp = 0;

		[SerializeField]
		float finalLocalRotation = 0;

		float offset = 0;

		public abstract TierLevel tierLevel { get; }

		/// <summary>
		/// Indexed by (int)ButtonType, so the order must match the enum: Photo, Share, FlashLight,
		/// Empty, Experience.
		/// </summary>
		static readonly string[] buttonIconsNames = new string[] {
			"iconCamera",
			"iconShare",
			"iconFlashlight",
			"iconCard",
			"iconCard"
		};

		/// <summary>
		/// Only the first four button types have an entry; GetButtonLocalizationKey guards the
		/// index with &lt; 4, so Experience gets no key.
		/// </summary>
		static readonly string[] staticButtonLocalizationKeys = new string[] {
			"photo",
			"share",
			"flame",
			"scanATarget"
		};

		/// <summary>
		/// One component list per button type, in enum order; TierButton.SetButtonData adds these
		/// components to the button object.
		/// </summary>
		static readonly Type[][] additionalComponents = new Type[][] {
			new Type[] { typeof( TierButtonPhoto ) },
			new Type[] { typeof( TierButtonShare ) },
			new Type[] { typeof( TierButtonFlashlight ) },
			new Type[] { typeof( TierButtonEmpty ) },
			new Type[] { typeof( TierButtonExperience ) }
		};

		public float localRotation {
			get { return finalLocalRotation; }
			set {
				// The value is clamped half a step beyond each end so a drag can overshoot a
				// little. For example, with step 0.1667 and rotationMax 0.1667, the range is
				// -0.0833 to 0.25.
				finalLocalRotation = Mathf.Clamp( value, -halfStep, rotationMax + halfStep );
			}
		}

		protected float halfStep {
			get;
			private set;
		}

		protected float step {
			get;
			private set;
		}

		/// <summary>
		/// Each button adds its own targetLocalRotation to this value; offset is set in
		/// SetupRotationSetting and shrunk by HideElements.
		/// </summary>
		public float rotation {
			get { return -finalLocalRotation + offset; }
		}

		public float rotationMax {
			get;
			private set;
		}

		public int buttonCount {
			get { return buttonDataList.Count; }
		}

		/// <summary>
		/// Returns the data object for the given button branch name.
		/// </summary>
		/// <param name="buttonBranchName">Button branch name.</param>
		public TierButtonData RegisterButton( string buttonBranchName ) {
			// Only looks up an existing record and never creates one; it returns null if
			// AddButtonData has not made a record for this branch name.
			var buttonData = buttonDataList.Find( ( bd ) => { return bd.branchName == buttonBranchName; } );

			return buttonData;
		}

		public void Activate() {
			// Subscribes only if an Experience column was configured, which matches the check in
			// OnDestroy.
			if ( CardManager.HasCardColumn( CardColumnType.Experience ) ) {
				CardManager.experiences.cardAddedEvent += CardAdded;
				CardManager.experiences.cardRemovedEvent += CardRemoved;
			}

			DoActivate();
		}

		public void SetToClose() {
			// Stopping first keeps repeated close calls from running two coroutines that would
			// scale the rotations twice per frame.
			StopCoroutine( "HideElements" );
			StartCoroutine( "HideElements" );
		}

		protected abstract void DoActivate();
		protected abstract int ButtonSort( TierButtonData a, TierButtonData b );

		protected virtual void CardAdded( CardBase cardBase ) { }
		protected virtual void CardRemoved( CardBase cardBase ) { }

		protected TierButtonData AddButtonData( TierButtonData.ButtonType buttonType ) {
			return AddButtonData( buttonType, null );
		}

		protected TierButtonData AddButtonData( TierButtonData.ButtonType buttonType, CardBase cardBase ) {
			// A repeated type, or a repeated card ID, finds the same branch name and returns the
			// existing record unchanged.
			string buttonBranchName = cardBase != null ? cardBase.ID.ToString() : buttonPrefix + buttonType.ToString();
			var buttonData = buttonDataList.Find( ( bd ) => { return bd.branchName == buttonBranchName; } );

			if ( buttonData == null ) {
				var key = string.Empty;
				var text = string.Empty;
				GetButtonLocalizationKey( buttonType, cardBase, out key, out text );
				buttonData = new TierButtonData(
					type: buttonType,
					branchName: buttonBranchName,
					iconName: buttonIconsNames[ (int)buttonType ],
					key: key,
					text: text,
					additionalComponents: additionalComponents[ (int)buttonType ],
					card: cardBase,
					getGlobalRotation: delegate () {
						// Evaluated on every read, so a button's targetRotation reflects later
						// drags and closing.
						return rotation;
					} );

				buttonDataList.Add( buttonData );
				// Sorting after each add keeps list positions, and therefore each slot's
				// targetLocalRotation, in the subclass's order.
				buttonDataList.Sort( ButtonSort );

				SetBranchElements(
					buttonData.branchName,
					new string[] { tierButtonPath },
					null
				);

				// A zero-delay Invoke plus the IsInvoking check merges several adds or removes
				// into one recompute.
				if ( IsInvoking( "SetupRotationSetting" ) == false ) {
					Invoke( "SetupRotationSetting", 0 );
				}
			}

			return buttonData;
		}

		protected void RemoveButtonData( TierButtonData.ButtonType buttonType ) {
			RemoveButtonData( buttonType, null );
		}

		protected void RemoveButtonData( TierButtonData.ButtonType buttonType, CardBase cardBase ) {
			string buttonBranchName = cardBase != null ? cardBase.ID.ToString() : buttonPrefix + buttonType.ToString();
			var buttonData = buttonDataList.Find( ( bd ) => { return bd.branchName == buttonBranchName; } );

			if ( buttonData == null ) {
				Utilities.Log.Warning( string.Format( "Tier: RemoveButtonData: Could not find the button data for type \"{0}\" which would have been under the branch \"{1}\".", buttonType.ToString(), buttonBranchName ) );

				return;
			}

			buttonDataList.Remove( buttonData );

			// An empty element list for the branch takes the button's prefab back out of the
			// hierarchy.
			SetBranchElements(
				buttonData.branchName,
				new string[] { },
				null
			);

			if ( IsInvoking( "SetupRotationSetting" ) == false ) {
				Invoke( "SetupRotationSetting", 0 );
			}
		}

		void OnDestroy() {
			if ( CardManager.HasCardColumn( CardColumnType.Experience ) ) {
				CardManager.experiences.cardAddedEvent -= CardAdded;
				CardManager.experiences.cardRemovedEvent -= CardRemoved;
			}
		}

		void SetupRotationSetting() {
			// At most three buttons share the visible arc; any beyond that scroll. With 5 buttons,
			// visible is 3, step = (1/3)*0.5 ≈ 0.1667, halfStep ≈ 0.0833, offset ≈ 0.3333 and
			// rotationMax = 2*0.1667 ≈ 0.3333. With 2 buttons, step is 0.25 and rotationMax is 0.
			var visibleElementCount = buttonDataList.Count < 4 ? buttonDataList.Count : 3.0f;
			// With no buttons, step stays zero and no division by zero happens.
			step = buttonDataList.Count != 0 ? ( 1.0f / visibleElementCount ) * 0.5f : 0;
			halfStep = step * 0.5f;
			offset = 0.25f + step * 0.5f;

			var excessButtonCount = buttonDataList.Count - visibleElementCount;
			var extraRotation = excessButtonCount * step;
			rotationMax = extraRotation;

			for ( var i = 0 ; i < buttonDataList.Count ; ++i ) {
				// Slot i sits i steps along; this is the value each button adds to the tier
				// rotation.
				buttonDataList[ i ].targetLocalRotation = step * i;
			}
		}

		void GetButtonLocalizationKey( TierButtonData.ButtonType buttonType, CardBase cardBase, out string key, out string text ) {
			key = (int)buttonType < 4 ? staticButtonLocalizationKeys[ (int)buttonType ] : string.Empty;
			// Only Experience buttons with a card get display text, namely the card title; all
			// others get an empty string.
			text = buttonType == TierButtonData.ButtonType.Experience && cardBase != null ? cardBase.Title : string.Empty;
		}

		IEnumerator HideElements() {
			// Runs until the component is disabled. Each frame multiplies every rotation by 1 -
			// closingLerp, so closingLerp 0.2 keeps 80% per frame and closingLerp 0 changes
			// nothing.
			while ( enabled ) {
				var delta = 1.0f - closingLerp;

				foreach ( TierButtonData buttonData in buttonDataList ) {
					buttonData.targetLocalRotation *= delta;
				}

				finalLocalRotation *= delta;
				offset *= delta;

				yield return new WaitForEndOfFrame();
			}
		}
	}
}
