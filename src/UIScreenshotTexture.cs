using System.Collections;
using UnityEngine;
using Utilities;

public class UIScreenshotTexture :UITexture
{
	private bool loadingScreenshot = false;
	
	protected override void OnUpdate ()
	{
		base.OnUpdate ();
		
		if(mainTexture == null && !loadingScreenshot)
		{
			loadingScreenshot = true;
			StartCoroutine("LoadScreenshot");
		}
	}

	IEnumerator LoadScreenshot()
	{
		string path = "file://" + TakeScreenshotReactorImpl.lastScreenshotPath;
		WWW loadScreenshot = new WWW(path);
		yield return loadScreenshot;
		if(string.IsNullOrEmpty(loadScreenshot.error))
		{
			mainTexture = loadScreenshot.texture;
		}
		else
		{
			UnityEngine.Debug.LogError("Screenshot loading error " + path +" " + loadScreenshot.error);
			// The placeholder keeps mainTexture non-null, so OnUpdate does not start a new load
			// every frame.
			mainTexture = new Texture2D(100, 100);
		}
		loadingScreenshot = false;
	}
}
