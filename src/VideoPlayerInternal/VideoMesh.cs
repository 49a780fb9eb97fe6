using UnityEngine;

namespace VideoPlayerInternal
{
	/// <summary>
	/// Builds the plane a video or its key frame is shown on: a quad of the given size around
	/// center, grown by the border on each side, with the picture mapped to the inner area.
	/// </summary>
	public class VideoMesh
	{
		public VideoMesh(Vector2 center, Vector3 size, float depth, MeshRenderer renderer, Texture2D keyFrame, Color keyFrameColor, Color borderColor, float borderWidth, float borderHeight, out Mesh mesh)
		{
			float halfWidth = size.x * 0.5f + borderWidth;
			float halfHeight = size.y * 0.5f + borderHeight;
			// Outside the picture the texture coordinates run past 0 and 1, into the border.
			float uBorder = size.x != 0f ? borderWidth / size.x : 0f;
			float vBorder = size.y != 0f ? borderHeight / size.y : 0f;

			mesh = new Mesh();
			mesh.vertices = new Vector3[]
			{
				new Vector3(center.x - halfWidth, center.y - halfHeight, depth),
				new Vector3(center.x + halfWidth, center.y - halfHeight, depth),
				new Vector3(center.x - halfWidth, center.y + halfHeight, depth),
				new Vector3(center.x + halfWidth, center.y + halfHeight, depth)
			};
			mesh.uv = new Vector2[]
			{
				new Vector2(-uBorder, -vBorder),
				new Vector2(1f + uBorder, -vBorder),
				new Vector2(-uBorder, 1f + vBorder),
				new Vector2(1f + uBorder, 1f + vBorder)
			};
			mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
			mesh.RecalculateNormals();

			// A clear colour leaves the material's own colour.
			renderer.material.mainTexture = keyFrame;
			Color tint = (borderWidth > 0f || borderHeight > 0f) ? borderColor : keyFrameColor;
			if (tint != Color.clear)
			{
				renderer.material.color = tint;
			}
		}
	}
}
