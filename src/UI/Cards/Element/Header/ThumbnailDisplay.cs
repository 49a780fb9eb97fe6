using UnityEngine;

namespace UI.Cards.Element.Header
{
    /// <summary>
    /// The header's thumbnail picture; while the card content is shown it is hidden and the flip
    /// button takes its place.
    /// </summary>
    public class ThumbnailDisplay : MonoBehaviour
    {
        CardFlipButton flipButton;

        public void Initialize(CardFlipButton flipButton)
        {
            this.flipButton = flipButton;
            hide = false;
        }

        public bool hide
        {
            set
            {
                gameObject.SetActive(!value);
                if (flipButton) flipButton.gameObject.SetActive(value);
            }
        }
    }
}
