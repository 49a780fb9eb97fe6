/*
 * Keeps a list of registered thumbnails and reloads them when anything changes. Registering,
 * deregistering or a change on a registered panel schedules one deferred sort by
 * distanceFromCenter. The sort then restarts the LoadThumbnails coroutine. That coroutine first
 * shows visible thumbnails one at a time, waiting for each to load or disable. Offscreen
 * thumbnails are then kept showing up to the limit, in nearest-first order; the rest are hidden,
 * and unused assets are unloaded if any were.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Linq;

namespace UI.Cards.Element.Header
{
    public class ThumbnailManager: MonoBehaviour
    {
        #region Fields
        private const int maxOffsreenThumbnailsToLoad = 16;

        private readonly List<Thumbnail> thumbnails = new List<Thumbnail>();
        /// <summary>
        /// Counts textures hidden during a pass; it is non-zero only when the pass should finish
        /// with an asset unload.
        /// </summary>
        private int unloadedTextureCount;
        #endregion


        #region Methods
        public void RegisterThumbnail(Thumbnail thumbnail)
        {
            // Duplicates are ignored, and a change is signalled only when the list actually
            // changes.
            if (!thumbnails.Contains(thumbnail))
            {
                thumbnails.Add(thumbnail);
                UIChanged();
            }
        }

        public void DeRegisterThumbnail(Thumbnail thumbnail)
        {
            if (thumbnails.Contains(thumbnail))
            {
                thumbnails.Remove(thumbnail);
                UIChanged();
            }
        }

        public void RegisterPanel(UIPanel panel)
        {
            if (panel != null)
            {
                // Removing before adding keeps a panel registered twice from calling UIChanged
                // twice per change.
                panel.onChange -= UIChanged;
                panel.onChange += UIChanged;
            }
        }

        void UIChanged()
        {
            // Many changes in one frame collapse into a single deferred sort.
            if (!IsInvoking("SortThumbnails"))
            {
                Invoke("SortThumbnails", 0);
            }
        }

        void SortThumbnails()
        {
            if (thumbnails.Count < 1)
            {
                return;
            }

            // Nearest first, so the offscreen limit keeps the closest thumbnails showing.
            thumbnails.Sort(SortByDistanceSquared);

            // Restarting drops any pass still running in favour of one using the new order.
            StopCoroutine("LoadThumbnails");
            StartCoroutine("LoadThumbnails");
        }

        IEnumerator LoadThumbnails()
        {
            var visableThumbnails = thumbnails.FindAll(tn => { return tn.isVisable; });
            foreach (var thumbnail in visableThumbnails)
            {
                if (!thumbnail.shouldShow)
                {
                    thumbnail.shouldShow = true;
                    // Waits until the texture is present. If the thumbnail disables itself after a
                    // failure, the wait ends and the next one starts.
                    while (thumbnail.enabled && !thumbnail.loaded)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }

            var nonVisableThumbnails = thumbnails.FindAll(tn => { return !tn.isVisable; });
            int nonVisableThumbnailsLoaded = 0;
            foreach (var thumbnail in nonVisableThumbnails)
            {
                // The counter rises for every offscreen thumbnail. With 20 of them, the first 16
                // stay showing and the last 4 are hidden if they were showing.
                if (nonVisableThumbnailsLoaded++ < maxOffsreenThumbnailsToLoad)
                {
                    if (!thumbnail.shouldShow)
                    {
                        thumbnail.shouldShow = true;
                        while (!thumbnail.shouldShow)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                    }
                }
                else if (thumbnail.shouldShow)
                {
                    thumbnail.shouldShow = false;
                    unloadedTextureCount++;
                }
            }

            // Assets are unloaded only after a pass that actually hid something.
            if (unloadedTextureCount > 0)
            {
                unloadedTextureCount = 0;
                Resources.UnloadUnusedAssets();
            }
        }

        static int SortByDistanceSquared(Thumbnail a, Thumbnail b)
        {
            // Uses each thumbnail's per-frame cached squared distance from the camera.
            return a.distanceFromCenter.CompareTo(b.distanceFromCenter);
        }
        #endregion
    }

}
