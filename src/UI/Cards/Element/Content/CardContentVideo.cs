/*
 * Shows a video card's description, passes the card to an optional video thumbnail, and loads its
 * front image. SetInitialValues prepares the label, thumbnail and the URL list returned by
 * neededURLs. AllDownloadsDone then requests the first URL's texture, and GotTexture applies it
 * and reports init-finished with any error.
 */
using System;
using UnityEngine;


namespace UI.Cards.Element.Content
{

    public class CardContentVideo : CardContent
    {

        #region Fields

        /// <summary>
        /// Starts empty so neededURLs yields an empty array before initial values are set.
        /// </summary>
        string[] urls = new string [0];

        [SerializeField]
        UITexture frontTexture;

        [SerializeField]
        UILabel description;

        [SerializeField]
        VideoThumbnail thumbnail;

        #endregion


        #region Properties

        public VideoCard videoCard
        {
            get
            {
                return (VideoCard) card;
            }
        }

        protected override string[] neededURLs
        {
            get
            {
                return urls;
            }
        }

        #endregion

        #region Methods

        protected override void SetInitialValues()
        {
            if(description != null)
            {
                description.text = videoCard.Description;
            }

            // The thumbnail is optional; when it is assigned it receives the whole video card.
            if (thumbnail != null)
            {
                thumbnail.card = videoCard;
            }

            // The preview URL comes first and is the one shown; a non-empty full image URL is
            // added as a second entry.
            urls = new string[1]{ videoCard.PreviewURL };

            if (!String.IsNullOrEmpty(videoCard.FullImageUrl))
            {
                Array.Resize(ref urls, urls.Length + 1);
                urls[urls.Length - 1] = videoCard.FullImageUrl;
            }
        }

        protected override void AllDownloadsDone()
        {
            if (urls.Length > 0)
            {
                IOManager.GetTexture (urls[0], GotTexture);
            }
        }


        void GotTexture (Texture2D data, string url, string error)
        {
            // A destroyed element skips both the texture and the init-finished report.
            if (Destroyed)
            {
                return;
            }

            SetTexture(frontTexture, data, true, error);
            CallInitFinshed(error);
        }
        #endregion
    }
}
