/*
 * Experience that downloads nothing. When activated, it presents its URL through
 * Presentations.PresentVimeoWithURL with the target, project and content ids from
 * analyticsDefaultParams. Create makes an empty, inactive placeholder under the target and reports
 * it at once, so preparation succeeds without loading anything.
 */
using UnityEngine;

using Utilities;

public class VimeoExperience : AExperience
{
	private string url;
	
	public VimeoExperience() {}
	
	public VimeoExperience(string id, string url)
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
		Presentations.PresentVimeoWithURL(url, id, analyticsDefaultParams.targetId, analyticsDefaultParams.projectId, analyticsDefaultParams.contentId);
	}
	
	protected override void Create()
	{
		GameObject vimeo = new GameObject("Vimeo Experience: " + url);
		vimeo.transform.parent = targetGameObject.transform;
		
		vimeo.SetActive(false);
		
		HandleExperienceCreated(vimeo);
	}
}
