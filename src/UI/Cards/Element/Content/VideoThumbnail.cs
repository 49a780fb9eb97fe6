using UnityEngine;
using Utilities;

namespace UI.Cards.Element.Content
{
    /// <summary>
    /// Play button over a card's video preview: shown only when the card has a video, a click
    /// plays it (YouTube, Vimeo, or the direct link in a web page).
    /// </summary>
    public class VideoThumbnail : MonoBehaviour
    {
        IVideoCard videoCard;

        public IVideoCard card
        {
            set
            {
                videoCard = value;
                gameObject.SetActive(value != null && !(string.IsNullOrEmpty(value.YoutubeURL) && string.IsNullOrEmpty(value.VimeoURL) && string.IsNullOrEmpty(value.VideoURL)));
            }
        }

        void OnClick()
        {
            if (videoCard == null || UIManager.Transitioning) return;

            AExperience e = videoCard.Experience;
            string experienceID = e != null ? e.id : string.Empty;
            string targetID = e != null ? e.TargetID : string.Empty;
            string projectID = e != null ? e.ProjectID : string.Empty;
            string contentID = e != null ? e.ContentID : string.Empty;

            if (!string.IsNullOrEmpty(videoCard.YoutubeURL))
                Presentations.PresentYoutubeWithURL(videoCard.YoutubeURL, experienceID, targetID, projectID, contentID);
            else if (!string.IsNullOrEmpty(videoCard.VimeoURL))
                Presentations.PresentVimeoWithURL(videoCard.VimeoURL, experienceID, targetID, projectID, contentID);
            else
                Presentations.PresentWebPage(videoCard.VideoURL, string.Empty, GlobalDataKeys.ShareType.NONE, false, experienceID, targetID, projectID, contentID);
        }
    }
}
