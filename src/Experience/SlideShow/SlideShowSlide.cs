/*
 * Forwards a slide's press and drag events to the slide show interfaces passed to Init. Events are
 * dropped until Init has run, and drags pass on only their horizontal component.
 */
using UnityEngine;

namespace Experience.SlideShow
{
    /// <summary>
    /// An individual slide show slide.
    /// </summary>
    public class SlideShowSlide : MonoBehaviour
    {
        public const string preFix = "Slide ";

        private ITouchableSlideShow touchableSlideShow;
        private IDraggableSlideShow draggableSlideShow;

        /// <summary>
        /// Builds the object name for a slide; for example, index 3 gives "Slide 3".
        /// </summary>
        public static string NameForIndex(int index)
        {
            return string.Format("{0}{1}", preFix, index);
        }

        public void Init(ITouchableSlideShow touchableSlideShow, IDraggableSlideShow draggableSlideShow)
        {
            this.touchableSlideShow = touchableSlideShow;
            this.draggableSlideShow = draggableSlideShow;
        }

        private void OnPress(bool pressed)
        {
            if(this.touchableSlideShow != null)
            {
                this.touchableSlideShow.SlidePressed(pressed);
            }
        }

        private void OnDragStart()
        {
            if(this.draggableSlideShow != null)
            {
                this.draggableSlideShow.SlideDragStarted();
            }
        }

        private void OnDrag(Vector2 delta)
        {
            if(this.draggableSlideShow != null)
            {
                this.draggableSlideShow.SlideDrag(delta.x);
            }
        }
    }
}
