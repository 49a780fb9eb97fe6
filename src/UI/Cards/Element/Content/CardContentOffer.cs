/*
 * Shows an offer card's description and front image. SetInitialValues sets the label and builds
 * the URLs exposed through neededURLs. AllDownloadsDone loads the first URL as a texture, and
 * GotTexture applies it and reports init-finished, passing on any load error.
 */
using System;
using UnityEngine;

namespace UI.Cards.Element.Content
{

    public class CardContentOffer : CardContent
    {

        #region Fields

        /// <summary>
        /// Empty until SetInitialValues, so neededURLs never returns null.
        /// </summary>
        string[] urls = new string [0];

        [SerializeField]
        UITexture frontTexture;

        [SerializeField]
        UILabel description;

        #endregion


        #region Properties

        public OfferCard offerCard
        {
            get
            {
                return (OfferCard) card;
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
                description.text = offerCard.Description;
            }


            // Entry 0 is the preview and is the one displayed. With a full image URL the array
            // grows to two entries; otherwise it stays at one.
            urls = new string[1]{  card.PreviewURL };

            if (!String.IsNullOrEmpty(card.FullImageUrl))
            {
                Array.Resize(ref urls, urls.Length + 1);
                urls[urls.Length - 1] = card.FullImageUrl;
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
            // A destroyed element neither sets the texture nor reports that init finished.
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
