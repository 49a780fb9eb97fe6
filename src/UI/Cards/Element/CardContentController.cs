/*
 * Opens and closes a card's content area and hosts its type-specific content. Load instantiates
 * the content prefab named after the card's class and anchors it to this widget; the widget's
 * bottom edge then sits currentHeightRatio times openHeight below its anchor, and the content
 * panel fades in over the first few units. Initialize hands out FinishOpen, AnimateHeight and
 * SetState as delegates, and Awake must have cached the widget first because Initialize's height
 * reset uses it. SetState forwards states to the content and unloads it on None.
 */
using UnityEngine;
using System.Collections;
using Utilities;
using UI.AppMenu;
using UI.Cards.Element.Content;

namespace UI.Cards.Element
{
    [RequireComponent( typeof( UIWidget ) )]
    public class CardContentController : MonoBehaviour
    {
        [SerializeField]
        private int openHeight = 335;

        /// <summary>
        /// Fraction of openHeight, 0 closed to 1 open; CheckHeight pushes its current value through
        /// the property each frame while elementAnimation plays.
        /// </summary>
        [SerializeField]
        private float _currentHeightRatio;

        private Animation elementAnimation;
        private CardBase card;
        private Transform transformCache;
        private UIWidget widget;
        private UIPanel contentPanel;
        private System.Action<bool> closeCardMethod;
        private System.Action<CardState> contentSetStateMethod;
        private CardContent cardContent;

        private float currentHeightRatio
        {
            get
            {
                return _currentHeightRatio;
            }
            // Below 4 units of height the alpha follows an ease of height / 4, so 2 units passes
            // 0.5; from 4 up alpha is 1. The bottom anchor moves down by the rounded height, 0.5 ×
            // 335 = 167.5 giving 168, and the collider is resized to match.
            set
            {
                _currentHeightRatio = value;

                float newHeight = _currentHeightRatio * openHeight;

                if( contentPanel != null ) {
                    if( newHeight < 4.0f )
                    {
                        contentPanel.alpha = MathUtils.EaseLerp( newHeight == 0.0f ? 0.0f : newHeight / 4.0f,
                            MathUtils.EaseType.In, 2 );
                    }
                    else
                    {
                        contentPanel.alpha = 1.0f;
                    }
                }

                widget.bottomAnchor.absolute = -Mathf.RoundToInt( newHeight );
                widget.ResizeCollider();
            }
        }

        public void Initialize( CardBase cardBase, Animation elementAnimation, System.Action<bool> closeCardMethod,
            out System.Action finishOpen, out System.Action updateAnimation, out System.Action<CardState> setStateMethod )
        {
            card = cardBase;
            this.elementAnimation = elementAnimation;
            this.closeCardMethod = closeCardMethod;
            finishOpen = FinishOpen;
            updateAnimation = AnimateHeight;
            setStateMethod = SetState;
            currentHeightRatio = 0.0f;
        }

        public bool Load( System.Action<string> finishedLoad )
        {
            if (card == null) {
                Log.Error( "CardContentController: Load: Card was not set." );
                return false;
            }
            // Path uses the runtime class name, GeneralCard giving
            // _Cards/_ContentTypes/ContentGeneralCard; false returns when the card or prefab is
            // missing.
            string resourceName = string.Format( "_Cards/_ContentTypes/Content{0}", card.GetType().Name );
            GameObject template = Resources.Load<GameObject>( resourceName );
            if (template == null) {
                Log.Error( string.Format( "CardContentController: Load: Could not find the prefab for the content at {0}.", resourceName ) );
                return false;
            }

            GameObject cardGo = (GameObject) Instantiate( template );
            cardGo.transform.parent = transformCache;
            cardGo.transform.MakeLocalIdentity();
            contentPanel = cardGo.GetComponent<UIPanel>();
            contentPanel.leftAnchor.target = transformCache;
            contentPanel.rightAnchor.target = transformCache;
            contentPanel.bottomAnchor.target = transformCache;
            contentPanel.topAnchor.target = transformCache;

            // Reset to closed so the new panel starts at alpha 0.
            currentHeightRatio = 0.0f;

            UIScrollView scrollView = transformCache.FindInParents<UIScrollView>(); // get reference to our scrollview., the parent
            // Every drag component below this object, the new content and inactive ones included,
            // now scrolls the enclosing scroll view.
            foreach( UIDragScrollView drag in (gameObject.GetComponentsInChildren<UIDragScrollView>( true )) )
            {
                drag.scrollView = scrollView;
                drag.enabled = true;
            }

            cardGo.SetActive( true );
            contentPanel.Invalidate( true ); // ensure content is anchored correctly

            cardContent = cardGo.GetComponent<CardContent>();

            // Front content may reach openHeight and back 160; success means the content returned
            // its set-state delegate.
            contentSetStateMethod = cardContent.Load( card, openHeight, 160, closeCardMethod, finishedLoad );
            return contentSetStateMethod != null;
        }

        /// <summary>
        /// contentPanel is cleared before the ratio reset so the panel being destroyed is not
        /// faded, then the content is destroyed and unused assets freed.
        /// </summary>
        private void Unload()
        {
            contentSetStateMethod = null;
            contentPanel = null;
            currentHeightRatio = 0.0f;
            if( cardContent )
            {
                cardContent.gameObject.name = string.Empty;
                Destroy( cardContent.gameObject );
                cardContent = null;
                Resources.UnloadUnusedAssets();
            }
        }

        private void SetState( CardState state )
        {
            if( state != CardState.None )
            {
                if( contentSetStateMethod != null )
                {
                    contentSetStateMethod( state );
                }
                else
                {
                    Log.Error( "CardContent: SetState: Did not have access to the internal contents set state method." );
                }
            }
            else
            {
                Unload();
            }
        }

        private void AnimateHeight()
        {
            // Restarting by name keeps a single CheckHeight running; StopCoroutine by string only
            // stops coroutines started by string.
            StopCoroutine( "CheckHeight" );
            StartCoroutine( "CheckHeight" );
        }

        private void Awake()
        {
            transformCache = transform;
            widget = GetComponent<UIWidget>();
        }

        /// <summary>
        /// Waits to the end of the frame, then reapplies the ratio each frame until the animation
        /// stops.
        /// </summary>
        private IEnumerator CheckHeight()
        {
            yield return new WaitForEndOfFrame();

            while( elementAnimation.isPlaying )
            {
                currentHeightRatio = _currentHeightRatio;

                yield return new WaitForEndOfFrame();
            }
        }

        private void FinishOpen()
        {
            // Fully open: anchor at openHeight and alpha 1.
            currentHeightRatio = _currentHeightRatio = 1.0f;
        }
    }
}
