/*
 * Loads one card-header thumbnail on demand, under control of a parent ThumbnailManager.
 * Initialize caches the UITexture, Animation, rendering camera and manager, and with a non-empty
 * URL registers with the manager after two end-of-frame waits. The manager then sorts thumbnails
 * by distanceFromCenter and toggles shouldShow. True downloads the URL and then fetches its
 * texture; false clears the texture. The texture setter crops the image to a centred square and
 * fades it in. A failed download or texture load disables the thumbnail, removes its card ID from
 * the Discover and Offers lists, and queues the close action.
 */
using UnityEngine;
using System.Collections;
using Utilities;

namespace UI.Cards.Element.Header
{
    [RequireComponent(typeof(UITexture))]
    public class Thumbnail: MonoBehaviour
    {
        #region Fields
        private string url = string.Empty;
        private ThumbnailManager thumbnailManager;
        private Transform cameraTansform;

        private UITexture uiTexture;
        private Animation animation;

        /// <summary>
        /// The UV window shown by the UITexture; it starts as the whole image (0, 0, 1, 1).
        /// </summary>
        private Rect uvRect = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Holds the horizontal crop as x = left edge and y = width in UV units. Vector2.up means
        /// left 0 and width 1, the full width.
        /// </summary>
        private Vector2 basePosWidth = Vector2.up;

        private float distanceFromCamera;

        /// <summary>
        /// Fraction of the cropped width that shifts the window right and narrows it.
        /// </summary>
        private float _offset;

        /// <summary>
        /// The no-op default lets closeAction be invoked before Initialize without a null delegate.
        /// </summary>
        private System.Action<bool> closeAction = (bool destroy) => {};
        int cardID = -1;

        /// <summary>
        /// Frame number of the last distance calculation, used so the distance is computed at most
        /// once per frame.
        /// </summary>
        private int distanceUpdateFrame;

        /// <summary>
        /// True while a download or texture fetch is in flight; it stops shouldShow from starting a
        /// second one.
        /// </summary>
        private bool loading;
        private bool _shouldShow;
        #endregion


        #region Properties
        public float offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
                // Example: base (0.25, 0.5) with offset 0.2 gives x = 0.25 + 0.1 = 0.35 and width
                // = 0.5 - 0.1 = 0.4.
                uvRect.x = basePosWidth.x + (basePosWidth.y * _offset);
                uvRect.width = basePosWidth.y - (basePosWidth.y * _offset);

                // Before Initialize there is no UITexture, so the crop is only stored and is
                // applied when a texture is set.
                if (uiTexture != null)
                {
                    uiTexture.uvRect = uvRect;
                }
            }
        }

        public bool loaded
        {
            get
            {
                // True once the UITexture has any main texture; the manager polls this while
                // waiting for visible thumbnails.
                return texture != null;
            }
        }

        public bool shouldShow
        {
            get
            {
                return _shouldShow;
            }
            set
            {
                _shouldShow = value;
                if (_shouldShow)
                {
                    // While a load is in flight, setting true again does nothing. The completion
                    // callbacks reset loading.
                    if (!loading)
                    {
                        loading = true;
                        if (string.IsNullOrEmpty(url))
                        {
                            // With no URL the thumbnail disables itself and loading stays true, so
                            // no later request is made.
                            enabled = false;
                            Log.Error("UI.Cards.Element.Header.Thumbnail: loaded_set: url was invalid.");
                            return;
                        }

                    IOManager.Download(url, DownloadFinished);
                    }
                }
                else
                {
                    // Hiding drops the texture at once. A load still in flight is discarded when
                    // it finishes, because GotTexture checks _shouldShow.
                    texture = null;
                }
            }
        }

        public bool isVisable
        {
            get
            {
                // Uses NGUI's visibility flag; without a UITexture the thumbnail counts as
                // offscreen.
                return (uiTexture != null) ? uiTexture.isVisible : false;
            }
        }

        public float distanceFromCenter
        {
            get
            {
                if (uiTexture)
                {
                    // Sorting compares each thumbnail many times per pass, so the squared distance
                    // to world corner 0 is cached for the current frame.
                    if (distanceUpdateFrame < Time.frameCount)
                    {
                        distanceUpdateFrame = Time.frameCount;

                        distanceFromCamera = Vector3Extensions.DistanceSquared(cameraTansform.position,
                                                                               uiTexture.worldCorners[0]);
                    }

                    return distanceFromCamera;
                }

                return 0;
            }
        }

        Texture texture
        {
            get
            {
                return (uiTexture != null) ? uiTexture.mainTexture : null;
            }
            set
            {
                if (value != null)
                {
                    // Example, 200x100: ratio 0.5, so basePosWidth becomes (0.25, 0.5), a centred
                    // square. For 100x200, uvRect.y becomes 0.25 and its height 0.5, and the full
                    // width is kept.
                    bool horizontal = value.width > value.height;

                    if (horizontal)
                    {
                        float ratio = (float) value.height / (float) value.width;
                        basePosWidth.Set((1 - ratio) * 0.5f, ratio);
                    }
                    else
                    {
                        basePosWidth = Vector2.up;

                        float ratio = (float) value.width / (float) value.height;
                        uvRect.y = ((1 - ratio) * 0.5f);
                        uvRect.height = ratio;
                    }

                    // The same crop as the offset setter.
                    uvRect.x = basePosWidth.x + (basePosWidth.y * _offset);
                    uvRect.width = basePosWidth.y * (1 - _offset);
                    uiTexture.uvRect = uvRect;
                }

                // The fade-in plays only on a change from no texture to a texture, not when one
                // texture replaces another or when the texture is cleared.
                bool toggle = uiTexture.mainTexture == null;
                uiTexture.mainTexture = value;

                if (toggle
                    && uiTexture.mainTexture != null)
                {
                    animation.Play("fadeIn", PlayMode.StopAll);
                }
            }
        }
        #endregion

        #region Methods
        public void Initialize(string url, System.Action<bool> closeAction, int cardID)
        {
            this.url = url;
            this.closeAction = closeAction;
            this.cardID = cardID;


            animation = GetComponent<Animation>();
            if (animation == null)
            {
                Log.Warning("UI.Cards.Element.Header.Thumbnail: Initialize: Could not access the aniamtion.");
            }

            // Without a UITexture nothing can be drawn, so the component disables itself and does
            // not register.
            uiTexture = GetComponent<UITexture>();

            if (uiTexture == null)
            {
                Log.Error("UI.Cards.Element.Header.Thumbnail: Initialize: Could not access the UITexture.");

                enabled = false;
                return;
            }

            var renderingCamera = NGUITools.FindCameraForLayer(gameObject.layer);
            if (renderingCamera == null)
            {
                Log.Error("UI.Cards.Element.Header.Thumbnail: Initialize: Could not access the rendering camera.");
                enabled = false;
                return;
            }

            cameraTansform = renderingCamera.transform;


            // The manager is looked up on the parents; without one the thumbnail would never be
            // told to load, so it disables.
            thumbnailManager = NGUITools.FindInParents<ThumbnailManager>(transform);

            if (thumbnailManager == null)
            {
                Log.Error("UI.Cards.Element.Header.Thumbnail: Initialize: Could not access the ThumbnailManager.");
                enabled = false;
                return;
            }

            if (!string.IsNullOrEmpty(this.url))
            {
                // Stopping first keeps only one pending registration if Initialize is called
                // again.
                StopCoroutine("Register");
                StartCoroutine("Register");
            }
        }

        void OnDisable()
        {
            // Cancels a pending registration and deregisters, so a disabled thumbnail is no longer
            // sorted or loaded.
            StopAllCoroutines();

            if (thumbnailManager != null)
            {
                thumbnailManager.DeRegisterThumbnail(this);
            }
        }

        IEnumerator Register()
        {
            // Registration waits two frame ends after Initialize before the manager sorts this
            // thumbnail.
            yield return new WaitForEndOfFrame();

            yield return new WaitForEndOfFrame();

            thumbnailManager.RegisterThumbnail(this);
        }

        void DownloadFinished(string error)
        {
            // this == null uses Unity's destroyed-object check, so callbacks arriving after
            // destruction or disabling do nothing.
            if (this == null || !enabled)
            {
                return;
            }

            // A failed download removes the card from the streamed columns and closes it. The close is
            // queued on the main thread because this callback may arrive on another thread.
            if (!string.IsNullOrEmpty(error))
            {
                enabled = false;
                ClearCardFromManager(cardID);

                Loom.QueueOnMainThread(() => { closeAction(true); });

                Log.Warning("UI.Cards.Element.Header.Thumbnail: DownloadFinished: Failed to download " + url + " with error [" + error + "], removing card #" + cardID + ".");
                return;
            }

            if (_shouldShow)
            {
                IOManager.GetTexture(url, GotTexture);
            }
            else
            {
                // If the thumbnail was hidden during the download, loading is cleared so a later
                // shouldShow = true starts again.
                loading = false;
            }
        }

        void GotTexture(Texture2D data, string url, string error)
        {
            if (this == null || !enabled)
            {
                return;
            }

            // Cleared before the error check, so the loading flag ends the same way on both paths.
            loading = false;
            if (!string.IsNullOrEmpty(error))
            {
                enabled = false;
                ClearCardFromManager(cardID);

                Loom.QueueOnMainThread(() => { closeAction(true); });

                Log.Warning("UI.Cards.Element.Header.Thumbnail: GotTexture: Failed to load texture " + url + " with error [" + error + "], removing card #" + cardID + ".");

                return;
            }

            // Applied only if still wanted, so a thumbnail hidden meanwhile gets no texture back.
            if (_shouldShow)
            {
                texture = data;
            }
        }

        /// <summary>
        /// Each column may be absent, so it is checked before its list is touched. Stored
        /// favourites are kept: a failed download may be only a passing network fault.
        /// </summary>
        static void ClearCardFromManager(int cardID)
        {
            if (CardManager.HasCardColumn(CardColumnType.Discover) && 
                CardManager.discover.Contains(cardID))
            {
                CardManager.discover.Remove(cardID); 
            }
            if (CardManager.HasCardColumn(CardColumnType.Offers) && 
                CardManager.offers.Contains(cardID))
            {
                CardManager.offers.Remove(cardID);
            }
        }
        #endregion
    }
}
