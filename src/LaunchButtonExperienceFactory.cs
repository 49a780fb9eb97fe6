/*
 * Builds a tappable plane that shows an image over a rectangular region of a target.
 * CreateExperience turns the region into a size and a position, and the constructor starts loading
 * the image right away. When the bytes arrive, a texture and mesh are made and placed under the
 * parent. The object then gets a collider, a TouchTrigger and a Redirect, and is passed to the
 * callback while inactive. A missing image URL or a load error reports null instead.
 */
using System;

using UnityEngine;

using Utilities;

public class LaunchButtonExperienceFactory : ExperienceFactory
{
	//we create a GameObject Plane
	private static readonly Vector3 PLANE_ROTATION = new Vector3(-90.0f, 180.0f, 0.0f);
	private readonly Vector3 size;
	private readonly string imageURL;
	
	
	
	public static void CreateExperience(Transform parent, Vector2 targetSize, string imageURL, Vector4 region, Action<GameObject> callback)
	{
		// Width and height are the region's fractions of the target size: an extent of (0.5, 0.25)
		// on a 2 by 1 target gives a 1 by 0.25 plane.
		Vector3 size = new Vector3( (region.z*targetSize.x), (region.w*targetSize.y), 0.0f );
		
		new LaunchButtonExperienceFactory(parent,
		                                             GeneratePositionFromRegion(targetSize, region, parent.lossyScale),
		                                             targetSize,
		                                             imageURL,
		                                             region,
		                                             size,
		                                             callback);
	}
		
	
	private LaunchButtonExperienceFactory(Transform parent, Vector3 positionOverride, Vector2 targetSize,
	                                               string imageURL, Vector4 region, Vector3 size, Action<GameObject> callback)
	                                               : base(parent, positionOverride, PLANE_ROTATION, (parent.lossyScale.x != 0.0f? Vector3.one/parent.lossyScale.x : default(Nullable<Vector3>)), callback )
	{
		this.size = size;
		this.imageURL = imageURL;
		GetTexture();
	}
	
	
	private void GetTexture()
	{
		if(!string.IsNullOrEmpty(imageURL))
		{
			IOManager.GetBytes( IOManager.GetLocalPath(imageURL, false), GenerateTexture, false);
		}
		else
		{
			creationFinished(null);
		}
	}
	
	private void GenerateTexture(byte[] bytes, string localPath, string error)
	{
		if(!string.IsNullOrEmpty(error))
		{
			creationFinished(null);
			return;
		}
		
		// Starts at 0 by 0; LoadImage replaces the size and contents with the decoded image.
		Texture2D keyFrameTexture = new Texture2D(0, 0, TextureFormat.RGB565, false);
		keyFrameTexture.filterMode = FilterMode.Bilinear;
		keyFrameTexture.wrapMode = TextureWrapMode.Clamp;
		keyFrameTexture.LoadImage(bytes);
		keyFrameTexture.Apply();
		
		CreateGameObject(keyFrameTexture);
	}
	
	private void CreateGameObject(Texture2D keyFrameTexture)
	{
		GameObject launchButton = new GameObject("Launch Button");
		MeshFilter meshFilter = launchButton.AddComponent<MeshFilter>();
		MeshRenderer renderer = launchButton.AddComponent<MeshRenderer>();
		
		Mesh videoPlayerPlane = null;
		new VideoPlayerInternal.VideoMesh(Vector2.zero 
		                                            , size
		                                            , 0.0f
		                                            , renderer
		                                            , keyFrameTexture
		                                            , Color.clear   
		                                            , Color.clear
		                                            , 0.0f
		                                            , 0.0f
		                                            , out videoPlayerPlane);
		
		
		meshFilter.mesh = videoPlayerPlane;
		renderer.enabled = true;
		
		
		
		ApplyTransformations(launchButton.transform);
		
		//Let's setup some colliers.
		launchButton.AddComponent<BoxCollider>();
		TouchTrigger tt = launchButton.AddComponent<TouchTrigger>();
		tt.triggerObject = launchButton.gameObject;
		
		Redirect r = launchButton.AddComponent<Redirect>();
		tt.fires.Add(r);
		
		//start things off inactive.
		launchButton.gameObject.SetActive(false);
		
		creationFinished(launchButton.gameObject);
	}
	
}
