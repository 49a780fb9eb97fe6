/*
 * Runs on each instance of the shared button prefab. On Start it takes its parent branch's name as
 * its key, fetches its record from the enclosing Tier, then sets the icon and label and adds the
 * type's components. Each frame it springs its rotation toward the record's targetRotation. It
 * samples its tier level's clip at that value, clamped to 0..1.
 */
namespace UI.AppMenu.ArMenu {
	using UI.Cards;
	using UnityEngine;

	public class TierButton : MonoBehaviour {
		/// <summary>
		/// One clip per tier level, indexed by (int)TierLevel.
		/// </summary>
		[EnumerateArray( typeof( TierLevel ) )]
		[SerializeField]
		AnimationClip[] rotationClips = new AnimationClip[ 2 ];

		[SerializeField]
		float animationLerp;

		string branchName;

		TierButtonData data;

		float currentRotation;

		TierLevel level;

		CardBase cardBase;

		Tier tier;

		Transform rootTransform;

		Transform transformCache;

		public UISprite icon {
			get;
			private set;
		}

		float rotation {
			get { return currentRotation; }
			set {
				currentRotation = value;

				// The rotation doubles as the normalized clip time, so values outside 0..1 hold
				// the end poses.
				gameObject.SampleAnimation( rotationClips[ (int)level ], Mathf.Clamp01( currentRotation ) );
			}
		}

		public CardBase card {
			get { return cardBase; }
		}

		void Awake() {
			transformCache = transform;
			icon = GetComponentInChildren< UISprite >();
		}

		void Start() {
			rootTransform = transformCache.parent;
			// The parent's name must equal the branch name the tier used in AddButtonData, or
			// RegisterButton finds nothing.
			branchName = rootTransform.name;
			tier = NGUITools.FindInParents< Tier >( transformCache );

			if ( tier ) {
				SetButtonData( tier );
			}
		}

		void Update() {
			if ( data != null ) {
				// Springs with strength 10; without a record the button never moves.
				rotation = NGUIMath.SpringLerp( rotation, data.targetRotation, 10, Time.deltaTime );
			}
		}

		void SetButtonData( Tier tier ) {
			level = tier.tierLevel;
			data = tier.RegisterButton( branchName );
			if ( data == null ) {
				Utilities.Log.Error( string.Format( "TierButton: SetButtonData: Failed to aquire data for button under branch \"{0}\".", branchName ) );
				return;
			}

			cardBase = data.card;
			icon.spriteName = data.iconName;
			icon.MakePixelPerfect();

			var localizer = GetComponentInChildren< UILocalize >();
			// Static buttons use the localization key. Experience buttons disable the localizer so
			// it cannot overwrite the card title written to the label.
			if ( string.IsNullOrEmpty( data.key ) == false ) {
				localizer.key = data.key;
				localizer.Localize();
			} else {
				localizer.enabled = false;
				var label = GetComponentInChildren< UILabel >();
				label.text = data.text;
			}

			// The components added here run their own setup afterwards, which is why Tier1 polls
			// for TierButtonPhoto.
			foreach ( var type in data.additionalComponents ) {
				gameObject.AddComponent( type );
			}
		}
	}
}
