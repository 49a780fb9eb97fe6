/*
 * Carries an image between menu states for review. The static ShowReview records the path, the
 * menu to return to and the review type, then switches to the review state; the instance waiting
 * in that state loads the file as a texture and switches to the matching show state. Every
 * failure, and every review button action, goes back through ReturnToPreviousMenu.
 */
using System;
using System.Collections;
using UI.AppMenu.ImageReview;
using UnityEngine;

public class ReviewBehavior : MonoBehaviour
{
	[NonSerialized]
	public Texture2D texture;

	/// <summary>
	/// Static so the request survives from ShowReview until an instance's Start uses it up.
	/// </summary>
	private static string imagePath = string.Empty;
	private static string fullImagePath = string.Empty;
	private static string menuToReturnTo = string.Empty;
	private static ReviewType reviewType = ReviewType.Photo;
	/// <summary>
	/// Indexed by (int)reviewType, so each ReviewType value must be 0 or 1.
	/// </summary>
	private static readonly string[] menuStatesReview = new string[2]
	{
		"ReviewPhoto",
		"ReviewPrint"
	};
	private static readonly string[] menuStatesShow = new string[2]
	{
		"ShowPhoto",
		"ShowPrint"
	};

	public string pathToImageFile
	{
		get;
		set;
	}

	public string PrintImageFile
	{
		get
		{
			// Falls back to the loaded path when no full-size path was given.
			return string.IsNullOrEmpty(fullImagePath) ? pathToImageFile : fullImagePath;
		}
	}

	public static void ShowReview(string imagePath, string menuToReturnTo, ReviewType reviewType, string fullImagePath = null)
	{
		ReviewBehavior.imagePath = imagePath;
		ReviewBehavior.fullImagePath = fullImagePath;
		ReviewBehavior.menuToReturnTo = menuToReturnTo;
		ReviewBehavior.reviewType = reviewType;
		UIManager.ChangeMenuState(menuStatesReview[(int)ReviewBehavior.reviewType]);
	}

	public static void ReturnToPreviousMenu()
	{
		string menuState = menuToReturnTo;
		// Cleared before use, so a second call with no new ShowReview logs an error instead of
		// navigating again.
		menuToReturnTo = string.Empty;
		if (!string.IsNullOrEmpty(menuState))
		{
			UIManager.ChangeMenuState(menuState);
		}
		else
		{
			Utilities.Log.Error("ReviewBehavior: ReturnToPreviousMenu: Menu state was not set.");
		}
	}

	private IEnumerator Start()
	{
		// Waits until the review menu is current and no transition is running before loading.
		while (UIManager.CurrentState != menuStatesReview[(int)reviewType] || UIManager.Transitioning)
		{
			yield return new WaitForEndOfFrame();
		}
		string path = imagePath;
		// Cleared here so a later instance does not reload a stale path.
		imagePath = string.Empty;
		if (!string.IsNullOrEmpty(path))
		{
			pathToImageFile = path;
			StartCoroutine("LoadTexture");
		}
		else
		{
			Utilities.Log.Error("ReviewBehavior: AppMenuFinished: screenShotPath is null or empty");
			ReturnToPreviousMenu();
		}
	}

	private void OnDisable()
	{
		// Stops any load in progress, so GotTexture cannot change the menu after this object is
		// disabled.
		StopAllCoroutines();
	}

	private IEnumerator LoadTexture()
	{
		// The path is appended to the FILE protocol prefix so WWW reads it from local storage.
		using (WWW www = new WWW(GlobalDataKeys.IO.Protocols.FILE + pathToImageFile))
		{
			yield return www;
			GotTexture(www.texture, www.error);
		}
	}

	private void GotTexture(Texture2D data, string error)
	{
		if (string.IsNullOrEmpty(error))
		{
			texture = data;
			UIManager.ChangeMenuState(menuStatesShow[(int)reviewType]);
		}
		else
		{
			Utilities.Log.Warning("ReviewBehavior: GotTexture: Could not locate texture at: " + pathToImageFile + " error: " + error);
			ReturnToPreviousMenu();
		}
	}
}
