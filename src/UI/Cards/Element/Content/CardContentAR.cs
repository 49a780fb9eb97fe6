/*
 * Shows an AR card: downloads its preview, video preview and optional full image, sets the first
 * two as front and back textures, and reports loading finished once both are set.
 */
namespace UI.Cards.Element.Content {
    using System;
    using System.IO;
    using Utilities;
    using UnityEngine;

    public class CardContentAR : CardContent
    {
        [SerializeField]
        private UITexture
            frontTexture;

        [SerializeField]
        private UITexture
            backTexture;

        [SerializeField]
        private UILabel
            description;

        [SerializeField]
        private VideoThumbnail thumbnail;

        private string[] urls = new string[0];

        /// <summary>
        /// Throws InvalidCastException when the card is not an ARCard.
        /// </summary>
        public ARCard arCard {
            get { return (ARCard) card; }
        }

        protected override string[] neededURLs {
            get { return urls; }
        }

        protected override void SetInitialValues()
        {
            if( description != null )
            {
                description.text = arCard.Description;
            }

            if( thumbnail != null ) {
                thumbnail.card = arCard;
            }

            // Both preview URLs must be non-empty, or CardContent.Load reports an error instead of
            // downloading; the optional full image goes last and is downloaded but never set as a
            // texture.
            urls = new string[]{
                arCard.PreviewURL,
                arCard.VideoPreviewURL
            };

            if( !string.IsNullOrEmpty( arCard.FullImageUrl ) ) {
                Array.Resize( ref urls, urls.Length + 1 );
                urls[urls.Length - 1] = arCard.FullImageUrl;
            }
        }

        protected override void AllDownloadsDone()
        {
            if( urls.Length > 0 ) IOManager.GetTexture( urls[0], GotTexture, false );
            if( urls.Length > 1 ) IOManager.GetTexture( urls[1], GotTexture, false );
        }

        private void GotTexture(Texture2D data, string url, string error)
        {
            if( Destroyed ) return;

            if( string.IsNullOrEmpty( error ) )
            {
                // A URL matching both fields fills both textures.
                if( url == arCard.PreviewURL )
                {
                    SetTexture( frontTexture, data, true, error );
                }
                if( url == arCard.VideoPreviewURL )
                {
                    SetTexture( backTexture, data, false, error );
                }

                // Completion waits until every side with a URL has its texture.
                if( frontTexture.mainTexture != null || string.IsNullOrEmpty( arCard.PreviewURL ) )
                {
                    if( backTexture.mainTexture != null || string.IsNullOrEmpty( arCard.VideoPreviewURL ) )
                    {
                        CallInitFinshed( error );
                    }
                }
            }
            else
            {
                ErrorSystem.RaiseSoftError( new IOException( "CardContentVideo: GotTexture: " + error ) );
                CallInitFinshed( error );
            }
        }
    }
}
