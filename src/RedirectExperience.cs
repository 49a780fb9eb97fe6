/*
 * Experience that downloads nothing and, when activated, asks the reactor to follow its redirect
 * string. Create only makes an empty, inactive placeholder under the target, so the base
 * preparation and activation flow can run.
 */
using UnityEngine;

using Utilities;

public class RedirectExperience : AExperience
{
	public string redirect;
	
	private string experienceName = string.Empty;

	public RedirectExperience() {}
	
	public RedirectExperience(string id, string redirect)
	{
		this.id = id;
		this.redirect = redirect;
	}
	
	public override string Redirect
	{
		get
		{
			return redirect;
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
	
	
	public override string ExperienceName
	{
		get
		{
			// Built once and cached; even a null type yields a non-empty name such as "x: ", so
			// later reads reuse it.
			if(string.IsNullOrEmpty(experienceName))
			{
				string type;
				GetRedirectType(redirect, out type);
				
				experienceName = string.Format("{0}: {1}", base.ExperienceName, type);
			}
			
			return experienceName;
		}
	}
	
	public static void GetRedirectType(string redirect, out string type)
	{
		char[] split = "://".ToCharArray();
		string[] results = string.IsNullOrEmpty(redirect) ? null : redirect.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
		
		type = (results != null && results.Length > 0)? results[0] : null;
	}
	
	public static void GetRedirectType(string redirect, out string type, out string chapter)
	{
		if(string.IsNullOrEmpty(redirect))
		{
			type = null;
			chapter = null;
			Log.Error("RedirectExperience: GetRedirectType: redirect path was null");
			return;
		}
		
		char[] split = "://".ToCharArray();
		string[] results = redirect.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
		
		type    = (results != null && results.Length > 0)? results[0] : null;
		chapter = (results != null && results.Length > 1)? results[1] : null;
	}
	
	protected override void DoDestory()
	{
	}
	
	protected override void DoActivate()
	{
		Reactor.Redirect(redirect, id);
	}
	
	protected override void Create()
	{
		GameObject redirect = new GameObject("Redirect Experience: " + this.redirect);
		redirect.transform.parent = targetGameObject.transform;
		
		redirect.SetActive(false);
		
		HandleExperienceCreated(redirect);
	}
}
