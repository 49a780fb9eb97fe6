using System;
using System.Collections.Generic;
using UnityEngine;

namespace Experience.SlideShow
{
	/// <summary>
	/// A public API to create AR slide shows.
	/// </summary>
	public class SlideshowExperienceFactory : ExperienceFactory
	{
		// Constants
		private const string SLIDE_SHOW_PREFAB_PATH = "_SlideShow/SlideShow";
		/// <summary>
		/// The clip name is not read anywhere in this file; the clips built by BuildAnimations are
		/// passed to AnimationController as an array.
		/// </summary>
		private const string CLIP_NAME = "run";

		// Static Data
		private static readonly Vector3 DEFAULT_POSITION = Vector3.zero;
		/// <summary>
		/// Turns the slide show 90 degrees about x so the NGUI plane lies flat on the target.
		/// </summary>
		private static readonly Vector3 DEFAULT_ROTATION = Vector3.right * 90;
		/// <summary>
		/// At 0.01 scale, 100 NGUI units span one parent unit, which matches the x100 applied to
		/// regionSize.
		/// </summary>
		private static readonly Vector3 DEFAULT_SCALE = Vector3.one * 0.01f;

		// Data
		private readonly SlideshowData data;
		/// <summary>
		/// Keyed by URL, so duplicate URLs share one entry and are downloaded and assigned only
		/// once; a null value marks a texture not yet retrieved.
		/// </summary>
		private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

		/// <summary>
		/// Makes sure creationFinished(null) is reported only once when several texture retrievals
		/// fail, and that no later success builds a slide show afterwards.
		/// </summary>
		private bool receivedErrorRetrievingImages;

		/// <summary>
		/// The constructor registers the image URL's and starts their download.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="creationFinished"></param>
		private SlideshowExperienceFactory(SlideshowData data, Action<GameObject> creationFinished)
			: base(data.targetGameObject, GeneratePositionFromRegion(data.targetSize, data.region, data.targetGameObject.transform.lossyScale), null, null, creationFinished)
		{
			this.data = data;
			foreach (string url in this.data.imageURLs)
			{
				if (!textures.ContainsKey(url))
				{
					// The null placeholder matters: TextureRetrieved treats any remaining null
					// value as an outstanding download.
					textures.Add(url, null);
				}
			}
			IOManager.Download(this.data.imageURLs, DownloadRequestComplete);
		}

		/// <summary>
		/// A static method to create the an experience from the passed in data.
		/// </summary>
		/// <param name="data"></param>
		public static void CreateExperience(SlideshowData data, Action<GameObject> creationFinished)
		{
			// null check the image urls, also null check the array being valid
			if (data.imageURLs == null || data.imageURLs.Length < 1)
			{
				Utilities.Log.Error("SlideshowExperienceFactory: CreateExperience: The image urls where not defined.");
				creationFinished(null);
				return;
			}
			// One null or empty entry rejects the whole set, because every URL becomes a
			// dictionary key and a slide.
			if (Array.FindIndex(data.imageURLs, (s) => string.IsNullOrEmpty(s)) != -1)
			{
				Utilities.Log.Error("SlideshowExperienceFactory: CreateExperience: The image urls had a value that was null or empty.");
				creationFinished(null);
				return;
			}

			new SlideshowExperienceFactory(data, creationFinished);
		}

		/// <summary>
		/// After the download is complete, we now request each of the textures that we need.
		/// </summary>
		/// <param name="error"></param>
		private void DownloadRequestComplete(string error)
		{
			// check for empty error, if un-empty, display error and return for early exit
			if (!string.IsNullOrEmpty(error))
			{
				Utilities.Log.Error($"SlideshowExperienceFactory: DownloadRequestComplete: The image urls download failed, error=\"{error}\".");
				creationFinished(null);
				return;
			}

			// request every texture from the IOManager
			foreach (string url in textures.Keys)
			{
				IOManager.GetTexture(url, TextureRetrieved);
			}
		}

		/// <summary>
		/// Once a texture has been retrieved, we store it in the collection of textures and check if they are all retrieved.
		/// </summary>
		/// <param name="textureData"></param>
		/// <param name="url"></param>
		/// <param name="error"></param>
		private void TextureRetrieved(Texture2D textureData, string url, string error)
		{
            // check for empty error, if un-empty, display error and return for early exit
            if (!string.IsNullOrEmpty(error))
			{
				Utilities.Log.Error($"SlideshowExperienceFactory: TextureRetrieved: Image retrieval failed for image with url of \"{url}\", error=\"{error}\".");
				if (!receivedErrorRetrievingImages)
				{
					receivedErrorRetrievingImages = true;
					creationFinished(null);
				}
				return;
			}

			if (receivedErrorRetrievingImages)
			{
				return;
			}

			// A URL that was not registered in the constructor would add a new key here rather
			// than fill a placeholder.
			textures[url] = textureData;

			// The slide show is built only once every registered URL has a texture. If a retrieval
			// returns a null texture without an error, this never succeeds and creationFinished is
			// never called.
			if (!textures.ContainsValue(null))
			{
				GenerateSlideShow();
			}
		}

		/// <summary>
		/// Once all the image's URLs are retrieved, we then load the prefab(setup in the resources folder) required to create the slide show.
		/// </summary>
		private void GenerateSlideShow()
		{
			GameObject slideShowPrefab = Resources.Load<GameObject>(SLIDE_SHOW_PREFAB_PATH);

			// check for null, if null means resource failed to load prefab, return early
			if (slideShowPrefab == null)
			{
				Utilities.Log.Error($"SlideshowExperienceFactory: GenerateSlideShow: Failed to load the prefab at the resource path \"{SLIDE_SHOW_PREFAB_PATH}\"");
				creationFinished(null);
				return;
			}

			GameObject instantiatedGameObject = UnityEngine.Object.Instantiate(slideShowPrefab);

			// Parenting comes before the region maths because the division below uses the parent's
			// lossyScale.
			ParentSlideShow(instantiatedGameObject.transform, parent);

			// calc region size, calc based on targetSize(width,height) times region(x|width|height), since region percentages in relation to the size
			Vector2 regionSize = new Vector2(data.region.z * data.targetSize.x, data.region.w * data.targetSize.y);

            // check if the local scale is 0 and prevent division by zero, if local scale is zero, no need to divide by zero
            if (parent.lossyScale.x != 0)
                regionSize.x /= parent.lossyScale.x;

            // check if the local scale is 0 and prevent division by zero, if local scale is zero, no need to divide by zero
            if (parent.lossyScale.z != 0)
                regionSize.y /= parent.lossyScale.z;

            // times by "one hundred" as this is the pixel width|height it will scale to
            regionSize *= 100;

			// The panels clip to the whole region. With a 0.5 x 0.5 region on a 2 x 1 target at
			// unit scale, the region is 100 x 50 units.
			SetClipRegions(instantiatedGameObject, regionSize);
			SetupSlideShow(instantiatedGameObject, regionSize, data, textures);
			ApplyTransformations(instantiatedGameObject.transform);

			// The slide show is handed back inactive; showing it is left to the creationFinished
			// receiver.
			instantiatedGameObject.SetActive(false);

			creationFinished(instantiatedGameObject);
		}

		/// <summary>
		/// Parent the slide show to the parent and set default transformations.
		/// </summary>
		/// <param name="transform">The transform for the new game object</param>
		/// <param name="parent">The parent transform for the new game object</param>
		private static void ParentSlideShow(Transform transform, Transform parent)
		{
			transform.parent = parent;
			transform.localPosition = DEFAULT_POSITION;
			transform.localEulerAngles = DEFAULT_ROTATION;
			transform.localScale = DEFAULT_SCALE;
		}

		/// <summary>
		/// Set the size of the masking panels.
		/// </summary>
		/// <param name="gameObject"></param>
		/// <param name="size"></param>
		private static void SetClipRegions(GameObject gameObject, Vector2 size)
		{
			UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>(true);
			for (int i = 0; i < panels.Length; i++)
			{
				panels[i].baseClipRegion = new Vector4(0, 0, size.x, size.y);
			}
		}

		/// <summary>
		/// Sets up the slide show by finding components and registering our functionality.
		/// </summary>
		/// <param name="gameObject"></param>
		/// <param name="size"></param>
		/// <param name="data"></param>
		/// <param name="textures"></param>
		private static void SetupSlideShow(GameObject gameObject, Vector2 size, SlideshowData data, Dictionary<string, Texture2D> textures)
		{
			SlideShowBehavior slideShow = gameObject.GetComponent<SlideShowBehavior>();
			if (slideShow == null)
			{
				Utilities.Log.Error("SlideshowExperienceFactory: SetupSlideShow: Failed to locate the base SlideShowBehavior.");
				return;
			}
			Animation animation = gameObject.GetComponent<Animation>();
			if (animation == null)
			{
				Utilities.Log.Error("SlideshowExperienceFactory: SetupSlideShow: Failed to locate the base Animation component.");
				return;
			}

			UISprite background;
			Transform root;
			Transform slideContainer;
			Action<int> startOfSlideCallback;
			Action<int> endOfSlideCallback;
			Action redirectMethod;
			slideShow.Register(out background, out root, out slideContainer, out startOfSlideCallback, out endOfSlideCallback, out redirectMethod);

			if (background != null)
			{
				background.color = data.backgroundColor;
			}
			else
			{
				Utilities.Log.Error("SlideshowExperienceFactory: SetupSlideShow: Failed to locate the background.");
			}

			// Passing the behaviour sets up touch pause/resume and swipe handling on each slide;
			// passing null leaves that handling off.
			SlideshowExperienceFactory.InstantiateSlides(slideShow, size, slideContainer, data, textures, size.x, data.touchPauseResumeDisabled ? null : slideShow, data.allowSwipe ? slideShow : null);

			// The animation curves address slides by a path relative to the Animation component,
			// so root and container names have to match the prefab hierarchy.
			string rootName = $"{root.name}/{slideContainer.name}";
			AnimationClip[] animationClips = SlideshowExperienceFactory.BuildAnimations(rootName, data, size.x, startOfSlideCallback.Method.Name, endOfSlideCallback.Method.Name, redirectMethod.Method.Name);
			slideShow.Init(data.transitionInterval, new AnimationController(animation, animationClips, data.endOptions.option == SlideshowExperience.EndOptions.Option.Replay, data.endOptions.option == SlideshowExperience.EndOptions.Option.Redirect));
		}

		/// <summary>
		/// Instantiates the number of slides based on the url count.
		/// </summary>
		/// <param name="slideShow"></param>
		/// <param name="size"></param>
		/// <param name="slideContainer"></param>
		/// <param name="data"></param>
		/// <param name="textures"></param>
		/// <param name="cellWidth"></param>
		/// <param name="touchableSlideShow"></param>
		/// <param name="draggableSlideShow"></param>
		private static void InstantiateSlides(SlideShowBehavior slideShow, Vector2 size, Transform slideContainer, SlideshowData data, Dictionary<string, Texture2D> textures, float cellWidth, ITouchableSlideShow touchableSlideShow, IDraggableSlideShow draggableSlideShow)
		{
			UITexture slideTexture = slideShow.gameObject.GetComponentInChildren<UITexture>(true);
			if (slideTexture == null)
			{
				Utilities.Log.Error("SlideshowExperienceFactory: InstantiateSlides: Failed to locate the base UITexture to duplicate per slide.");
				return;
			}
			slideTexture.width = Mathf.CeilToInt(size.x);
			slideTexture.height = Mathf.CeilToInt(size.y);

			// Redirect adds one extra slide with no texture, so the final transition scrolls into
			// a blank cell before redirecting.
			int slideCount = data.imageURLs.Length + (data.endOptions.option == SlideshowExperience.EndOptions.Option.Redirect ? 1 : 0);
			for (int i = 0; i < slideCount; i++)
			{
				GameObject newSlide = UnityEngine.MonoBehaviour.Instantiate(slideTexture.gameObject);
				newSlide.transform.parent = slideContainer;
				newSlide.transform.localScale = Vector3.one;
				newSlide.transform.localRotation = Quaternion.identity;
				// New slides start two cell widths to the right, outside the clip region, until a
				// curve moves them in.
				newSlide.transform.localPosition = Vector3.right * (cellWidth * 2);

				UITexture newSlideUITexture = newSlide.GetComponent<UITexture>();
				// Slides past the image list get a null texture, and SetUVToFit returns early for
				// them.
				Texture2D texture = i < data.imageURLs.Length ? textures[data.imageURLs[i]] : null;
				newSlideUITexture.mainTexture = texture;
				newSlide.name = SlideShowSlide.NameForIndex(i);
				SlideShowSlide slideShowSlide = newSlide.GetComponent<SlideShowSlide>();
				slideShowSlide.Init(touchableSlideShow, draggableSlideShow);
				newSlide.SetActive(true);

				SetUVToFit(newSlideUITexture, texture);
			}
			// The slide is detached before Destroy because Destroy only takes effect at the end of
			// the frame. This keeps the template out of the container in the meantime.
			slideTexture.transform.parent = null;

			UnityEngine.Object.Destroy(slideTexture.gameObject);
		}

		/// <summary>
		/// Change the aspect ratio of the texture to fit within the UITexture, based on target provided by the API (uiTexture's width and height).
		/// </summary>
		/// <param name="texture"></param>
		private static void SetUVToFit(UITexture uiTexture, Texture texture)
		{
			if (uiTexture == null)
			{
				Utilities.Log.Warning("SlideshowExperienceFactory: SetUVToFit: uiTexture was not set.");
				return;
			}

			if (texture == null)
			{
				Utilities.Log.Warning("SlideshowExperienceFactory: SetUVToFit: texture was not set.");
				return;
			}

			// Store the size of the image itself and the size of the UITexture
			Vector2 originalSize = new Vector2(texture.width, texture.height);
			Vector2 uiTextureSize = new Vector2(uiTexture.width, uiTexture.height);

			// Store original and target aspect ratios
			float originalImageAspectRatio = originalSize.x / originalSize.y;
			float uiTextureAspectRatio = uiTextureSize.x / uiTextureSize.y;

			// Shrink the UITexture along one axis so the image keeps its aspect ratio
			if (uiTextureAspectRatio < originalImageAspectRatio)
			{
				// Texture Too Tall
				uiTexture.aspectRatio = originalImageAspectRatio;
				// Example: a 400x400 widget with a 2:1 image becomes 400x200. The int cast
				// truncates.
				uiTexture.height = (int)(uiTexture.width / originalImageAspectRatio);
			}
			else if (uiTextureAspectRatio > originalImageAspectRatio)
			{
				// Texture Too Wide
				uiTexture.aspectRatio = originalImageAspectRatio;
				// Example: a 400x200 widget with a 1:1 image becomes 200x200.
				uiTexture.width = (int)(uiTexture.height * originalImageAspectRatio);
			}
		}

		/// <summary>
		/// Build the slide animations
		/// </summary>
		/// <param name="rootName">The name to the root node for building the relative path to the slides</param>
		/// <param name="data">The slideshow data provided by the user</param>
		/// <param name="cellWidth">The width of the cells, the parent should provide this</param>
		/// <param name="startOfSlideCallbackName">The name of the starting of slide callback method</param>
		/// <param name="endOfSlideCallbackName">The name of the ending of slide callback method</param>
		/// <param name="redirectMethodName">The name of the redirect callback method if enabled(method can be empty)</param>
		/// <returns></returns>
		private static AnimationClip[] BuildAnimations(string rootName, SlideshowData data, float cellWidth, string startOfSlideCallbackName, string endOfSlideCallbackName, string redirectMethodName)
		{
			bool allowReplay = data.endOptions.option == SlideshowExperience.EndOptions.Option.Replay;
			bool hasRedirect = data.endOptions.option == SlideshowExperience.EndOptions.Option.Redirect;

			// Without replay or redirect, the last slide has no next slide, so there is one fewer
			// clip. With 3 images that gives 2 clips, otherwise 3.
			int animationCount = allowReplay || hasRedirect ? data.imageURLs.Length : data.imageURLs.Length - 1;
			AnimationClip[] animationClips = new AnimationClip[animationCount];

			AnimationEvent startEvent = new AnimationEvent();
			AnimationEvent endEvent = new AnimationEvent();
			AnimationEvent redirectEvent = new AnimationEvent();
			startEvent.functionName = startOfSlideCallbackName;
			endEvent.functionName = endOfSlideCallbackName;
			redirectEvent.functionName = redirectMethodName;
			startEvent.time = 0;
			endEvent.time = redirectEvent.time = data.transitionDuration;

			for (int i = 0; i < animationCount; i++)
			{
				int slideIndex = i;
				// With replay, the last clip wraps back to slide 0. With redirect, it targets the
				// extra blank slide whose index equals the image count.
				int nextSlideIndex = allowReplay && i + 1 >= animationCount ? 0 : i + 1;

				animationClips[i] = new AnimationClip();
				// The current slide slides one cell to the left while the next comes in from one
				// cell to the right. Both take transitionDuration seconds.
				AnimationCurve currentSlide = AnimationCurve.EaseInOut(0, 0, data.transitionDuration, -cellWidth);
				AnimationCurve nextSlide = AnimationCurve.EaseInOut(0, cellWidth, data.transitionDuration, 0);
				animationClips[i].SetCurve($"{rootName}/{SlideShowSlide.NameForIndex(slideIndex)}", typeof(Transform), "localPosition.x", currentSlide);
				animationClips[i].SetCurve($"{rootName}/{SlideShowSlide.NameForIndex(nextSlideIndex)}", typeof(Transform), "localPosition.x", nextSlide);
				startEvent.intParameter = slideIndex;
				endEvent.intParameter = nextSlideIndex;
				// AddEvent is called on the same event objects each loop, with the parameters
				// changed before each call; each clip holds the parameters set for it.
				animationClips[i].AddEvent(startEvent);
				animationClips[i].AddEvent(endEvent);
				// ClampForever holds the last frame, so slides stay in place after a transition
				// ends.
				animationClips[i].wrapMode = WrapMode.ClampForever;
				if (hasRedirect && i + 1 == animationCount)
				{
					animationClips[i].AddEvent(redirectEvent);
				}
			}
			return animationClips;
		}
	}
}
