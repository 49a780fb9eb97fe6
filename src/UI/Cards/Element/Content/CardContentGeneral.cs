/*
 * Shows a general card: sets its description, downloads the preview and optional full image, and
 * sets the preview as the front texture.
 */
namespace UI.Cards.Element.Content {
    using System;
    using Utilities;
    using UnityEngine;

    public class CardContentGeneral : CardContent
    {
        [SerializeField]
        private UITexture
            frontTexture;

        [SerializeField]
        private UILabel
            description;

        private string[] urls = new string[0];

        public GeneralCard generalCard {
            get { return (GeneralCard) card; }
        }

        protected override string[] neededURLs {
            get { return urls; }
        }

        protected override void SetInitialValues()
        {
            if( description != null )
            {
                description.text = generalCard.Description;
            }

            // Only urls[0] is fetched as a texture; the full image, if any, is only downloaded.
            urls = new string[]{
                card.PreviewURL
            };

            if( !string.IsNullOrEmpty( card.FullImageUrl ) ) {
                Array.Resize( ref urls, urls.Length + 1 );
                urls[urls.Length - 1] = card.FullImageUrl;
            }
        }

        protected override void AllDownloadsDone()
        {
            if( urls.Length > 0 ) IOManager.GetTexture( urls[0], GotTexture, false );
        }

        /// <summary>
        /// Finishes loading on every callback; with an error SetTexture only logs and the error is
        /// passed on.
        /// </summary>
        void GotTexture(Texture2D data, string url, string error)
        {
            if( Destroyed ) return;

            SetTexture( frontTexture, data, true, error );
            CallInitFinshed( error );
        }
    }
}
