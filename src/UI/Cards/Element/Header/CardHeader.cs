/*
 * Sets up a card header from a card. Initialize finds the child Thumbnail and ThumbnailDisplay,
 * sets the title, wires the flip button and starts the thumbnail with a URL, close action and card
 * ID. It then hands SwitchStates back through the out parameter so the owner can report content
 * state. A click opens the card only when the content state is None, no UI transition is running
 * and headerCanOpenCard returns true.
 */
using System;
using UnityEngine;

namespace UI.Cards.Element.Header
{

    public class CardHeader : MonoBehaviour
    {
        #region Fields
        [SerializeField]
        CardFlipButton flipButton;

        [SerializeField]
        UILabel label;

        Thumbnail thumbnail;
        ThumbnailDisplay thumbnailDisplay;
        Action open;

        CardState contentState;

        /// <summary>
        /// Returns false by default, so clicks open nothing until Initialize supplies the real
        /// predicate.
        /// </summary>
        Func<bool> headerCanOpenCard = () => { return false;};
        #endregion


        #region Methods
        public void Initialize(CardBase cardBase, Action open, Action flip,
                               Func<bool> headerCanOpenCard, Action<bool> closeAction,
                               out Action<CardState> switchStates)
        {
            // Passing true also finds components on inactive child objects.
            thumbnail = gameObject.GetComponentInChildren<Thumbnail>(true);
            thumbnailDisplay = gameObject.GetComponentInChildren<ThumbnailDisplay>(true);

            // The display is initialised before flipButton.Initialize.
            thumbnailDisplay.Initialize(flipButton);

            this.open = open;
            this.headerCanOpenCard = headerCanOpenCard;

            if (cardBase != null)
            {
                label.text = cardBase.Title;
            }

            flipButton.Initialize(flip);

            // The thumb image URL is used when set, otherwise the preview URL; without a card
            // there is no URL, so nothing is loaded.
            thumbnail.Initialize(
                cardBase == null ? null
                : !string.IsNullOrEmpty(cardBase.ThumbImageUrl)
                    ? cardBase.ThumbImageUrl 
                    : cardBase.PreviewURL,
                closeAction,
                cardBase != null ? cardBase.ID : -1); 

            // The out delegate is how the owner pushes content state into this header afterwards.
            switchStates = SwitchStates;
        }

        void OnClick()
        {
            // Clicks during a UI transition are ignored entirely.
            if (UIManager.Transitioning)
            {
                return;
            }
            if (contentState == CardState.None)
            {
                if (!headerCanOpenCard())
                {
                    return;
                }
                open();
            }
        }

        void SwitchStates(CardState contentState)
        {
            this.contentState = contentState;
            // The thumbnail display is hidden for every state except None, and shown again when
            // the state returns to None.
            thumbnailDisplay.hide = (this.contentState != CardState.None);
        }
        #endregion
    }
}
