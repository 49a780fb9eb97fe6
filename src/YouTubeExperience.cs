/*
 * Experience that downloads nothing. When activated, it logs its URL at debug level and presents
 * it through Presentations.PresentYoutubeWithURL with the target, project and content ids from
 * analyticsDefaultParams. Create makes an empty, inactive placeholder under the target and reports
 * it at once, so preparation succeeds without loading anything.
 */
using UnityEngine;

using Utilities;

public class YouTubeExperience : AExperience
{
	private string url;

	public YouTubeExperience() {}

	public YouTubeExperience(string id, string url)
	{
		this.id = id;
		this.url = url;
	}
	
    public override string Redirect
    {
        get
        {
            return url;
        }
    }
	
	public override string[] Downloads
	{
		get
		{
			//we don't need to download anything for this experience
			return new string[0];
		}
	}
	
	protected override void DoDestory()
	{
	}

	protected override void DoActivate()
	{
		Log.Debug("ACTIVITATE: " + url);
		Presentations.PresentYoutubeWithURL(url, id, analyticsDefaultParams.targetId, analyticsDefaultParams.projectId, analyticsDefaultParams.contentId);
	}
	
	protected override void Create()
	{
		GameObject youTube = new GameObject("YouTube Experience: " + url);
		youTube.transform.parent = targetGameObject.transform;
		
		youTube.SetActive(false);
		
		HandleExperienceCreated(youTube);
	}
}
