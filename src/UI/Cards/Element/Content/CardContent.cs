/*
 * Base for card content prefabs. Load stores the card, height limits and callbacks, lets the
 * subclass fill its URL list in SetInitialValues, then downloads that list through IOManager.
 * ADownloadFinished sends success to AllDownloadsDone, where subclasses fetch textures and end
 * with CallInitFinshed, and failure straight to CallInitFinshed. Load returns SetState, which
 * switches between the front and back objects, and the Destroyed flag lets late download callbacks
 * return once the object is gone.
 */
using UnityEngine;
using System;
using System.Linq;
using UI.AppMenu;

namespace UI.Cards.Element.Content
{
    public abstract class CardContent : MonoBehaviour
    {
        [SerializeField]
        private GameObject frontContent;
        [SerializeField]
        private GameObject backContent;

        public CardBase card { get; private set; }
        private System.Action<string> initFinishedCallback;
        private int maxHeightFront;
        private int maxHeightBack;
        private System.Action<bool> closeCardMethod;
        private CancelButtonSubscriber cancelButtonSubscriber;
        private bool destroyed;

        protected bool Destroyed { get { return destroyed; } }

        /// <summary>
        /// Read right after SetInitialValues, so subclasses fill it there.
        /// </summary>
        protected abstract string[] neededURLs { get; }

        public System.Action<CardState> Load( CardBase card, int maxHeightFront, int maxHeightBack, System.Action<bool> closeCardMethod, System.Action<string> initFinishedCallback )
        {
            this.card = card;
            this.maxHeightFront = maxHeightFront;
            this.maxHeightBack = maxHeightBack;
            this.closeCardMethod = closeCardMethod;
            this.initFinishedCallback = initFinishedCallback;
            cancelButtonSubscriber = GetComponent<CancelButtonSubscriber>();

            SetInitialValues();

            // A null or empty list starts no download and calls neither AllDownloadsDone nor
            // CallInitFinshed here; any null or empty entry reports an error through
            // CallInitFinshed without downloading.
            string[] urls = neededURLs;
            if( urls == null )
            {
                Utilities.Log.Warning( "UI.Cards.Element.Content.CardContent: Load: neededURLs returned a null array." );
            }
            else if( urls.Length > 0 )
            {
                if( urls.Count( string.IsNullOrEmpty ) > 0 )
                {
                    CallInitFinshed( "UI.Cards.Element.Content.CardContent: Load: neededURLs contains null or empty values." );
                    return SetState;
                }

                if( urls != null && urls.Length > 0 ) // should always be true
                {
                    IOManager.Download( urls, ADownloadFinished );
                }
            }

            return SetState;
        }

        /// <summary>
        /// Any state other than Front or Back hides both sides.
        /// </summary>
        public void SetState( CardState state )
        {
            if( frontContent != null ) frontContent.SetActive( state == CardState.Front );
            if( backContent != null ) backContent.SetActive( state == CardState.Back );
        }

        protected abstract void SetInitialValues();
        protected abstract void AllDownloadsDone();

        public void CloseContent()
        {
            if( closeCardMethod != null ) closeCardMethod( false );
        }

        /// <summary>
        /// Reports completion once: the callback is cleared after use, so later calls only
        /// re-enable the cancel button. A null or empty error means success.
        /// </summary>
        protected void CallInitFinshed( string error )
        {
            // Enable back button for when the card receives focus.
            cancelButtonSubscriber.enabled = true;

            // Invoke the callback informing the parent card that it has loaded.
            if( initFinishedCallback != null ) initFinishedCallback( error );
            initFinishedCallback = null;
        }

        /// <summary>
        /// Tall images (width &lt; height) are sized by height to the side's limit, so 300×600 on
        /// the front gets maxHeightFront. Wide or square ones keep width-based aspect, are centered
        /// and lifted by half the limit in integer division, 160 giving y = 80. aspectRatio is
        /// width / height, 800×400 giving 2.
        /// </summary>
        protected void SetTexture( UITexture uiTexture, Texture2D data, bool front, string error )
        {
            if( !string.IsNullOrEmpty( error ) )
            {
                Utilities.Log.Warning( "CardContent: SetTexture: Recieved error \"" + error + "\"" );
                return;
            }

            if( uiTexture == null )
            {
                Utilities.Log.Error( "CardContent: SetTexture: uiTexture is null" );
                return;
            }

            if( data == null )
            {
                Utilities.Log.Warning( "CardContent: SetTexture: data is null" );
                return;
            }

            if( uiTexture.transform == null )
            {
                Utilities.Log.Warning( "CardContent: SetTexture: uiTexture.transform is null" );
                return;
            }

            uiTexture.mainTexture = data;
            float aspectRatio = data.width / (float)data.height;
            var currHeightChecked = front ? maxHeightFront : maxHeightBack;
            if( data.width < data.height )  // image is tall based on width
            {
                uiTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                uiTexture.height = currHeightChecked;
            }
            else
            {
                uiTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
                uiTexture.pivot = UIWidget.Pivot.Center;
                Vector3 newPos = uiTexture.transform.localPosition;
                newPos.y = currHeightChecked / 2;
                uiTexture.transform.localPosition = newPos;
            }
            uiTexture.aspectRatio = aspectRatio;
        }

        private void OnDestroy()
        {
            destroyed = true;
        }

        /// <summary>
        /// An empty error means every URL arrived.
        /// </summary>
        private void ADownloadFinished( string error )
        {
            if( Destroyed ) return;

            if( string.IsNullOrEmpty( error ) )
            {
                AllDownloadsDone();
            }
            else
            {
                ErrorSystem.RaiseSoftError( new System.IO.IOException( "CardContent: ADownloadFinished: " + error ) );
                CallInitFinshed( error );
            }
        }
    }
}
