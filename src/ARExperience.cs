/*
 * Builds an experience from an asset bundle URL through ARExperienceFactory, with optional
 * position, rotation and scale overrides and a list of video URLs. Create starts the factory and
 * sets a creating flag that DoHandleExperienceCreated clears, so preparing again while the build
 * is pending does not start a second one. DoDestory destroys the built object.
 */
using System;
using System.Linq;

using UnityEngine;
using Utilities;
using Targets.Chapters.Assets;

public class ARExperience : AExperience
{
	#region VIDEO DATA
	public class VideoData 
	{
		public VideoData()
		{
		}

		public VideoData(string url, bool streaming)
		{
			this.url = url;
			this.streaming = streaming;
		}

		private string url;
		public string URL { get { return url; } }
		
		private bool streaming;
		public bool Streaming { get { return streaming; } }
	}
	#endregion
	
	#region SERIALIZABLE EXPERIENCE DATA
	//serialize these values
	public string bundleURL;
	public Vector3? positionOverride;
	public Vector3? rotationOverride;
	public Vector3? scaleOverride;
	
	public string redirect;
	public VideoData[] videoURLs;
	#endregion
	
	#region ACTIVATE / DEACTIVATE
	
	/// <summary>
	/// True only between starting the factory and its completion callback.
	/// </summary>
	private bool creating = false;
	
	#endregion
	
	
	#region CONSTRUCTORS
	public ARExperience() {}
	
	public ARExperience(string bundleURL, VideoData[] videoURLs, Vector3? positionOverride, Vector3? rotationOverride, Vector3? scaleOverride, string redirect)
	{
		this.bundleURL = bundleURL;
		this.redirect  = redirect;
		
		this.positionOverride = positionOverride;
		this.rotationOverride = rotationOverride;
		this.scaleOverride    = scaleOverride;
		this.videoURLs		  = videoURLs;
	}
	#endregion
	
	#region PROPERTIES
	public override string Redirect
	{
		get
		{
			return redirect;
		}
	}
	
	/// <summary>
	/// Lists the non-streaming video URLs followed by the bundle URL. For videos [A streaming, B
	/// not], the result is [B, bundleURL]. Without a video array, only the bundle URL is returned.
	/// </summary>
	public override string[] Downloads
	{
		get
		{
			string[] downloads = null;
			if(videoURLs != null)
			{
				downloads = 
					(from videoData in videoURLs
					where videoData.Streaming == false
					select videoData.URL
					).ToArray();  

				Array.Resize(ref downloads, downloads.Length+1);
				downloads[downloads.Length-1] = bundleURL;
			}
			else
			{
				downloads = new string[] { bundleURL };
			}
			
			return downloads;
		}
	}
	#endregion

	#region CREATE EXPERIENCE
	protected override void Create()
	{
		if(!creating)
		{
			if( !string.IsNullOrEmpty(bundleURL) )
			{	
				creating = true;
				ARExperienceFactory.CreateExperience(analyticsExperience, analyticsDefaultParams, targetGameObject.transform, TargetSize, 
				                                  bundleURL, positionOverride, rotationOverride, scaleOverride, redirect,
				                                  HandleExperienceCreated);
			}
			else
			{
				// An empty bundle URL ends preparation at once with no object, which the base
				// passes to the waiting callback as a failure.
				HandleExperienceCreated(null);
			}
		}
	}
	
	protected override void DoHandleExperienceCreated(GameObject experience)
	{
		creating = false;
	}
	#endregion

	#region DESTROY EXPERIENCE
	protected override void DoDestory()
	{
		if(gameObject == null)
		{ return; }
		
		UnityEngine.Object.Destroy(gameObject);
	}
	#endregion
}
