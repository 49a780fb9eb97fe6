// Stand-in for UnityEngine's Rect, Bounds, Ray, Plane and GeometryUtility.
using System;

namespace UnityEngine
{
  public struct Rect
  {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
  }

  public struct Bounds
  {
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
    public Vector3 min { get { return center - extents; } }
    public Vector3 max { get { return center + extents; } }
    void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
    public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
    public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
  }

  public struct Ray
  {
    Vector3 dir;
    public Vector3 origin;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
    /// <summary>Kept normalized, as the engine does.</summary>
    public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
    public Vector3 GetPoint(float distance) { return origin + dir * distance; }
  }

  public struct Plane
  {
    Vector3 n;
    public float distance;
    public Plane(Vector3 inNormal, Vector3 inPoint) { n = inNormal.normalized; distance = -Vector3.Dot(n, inPoint); }
    public Vector3 normal { get { return n; } set { n = value; } }
    /// <summary>True when the ray meets the plane in front of its origin; enter is the distance along it.</summary>
    public bool Raycast(Ray ray, out float enter)
    {
      float vdot = Vector3.Dot(ray.direction, n), ndot = -Vector3.Dot(ray.origin, n) - distance;
      if (Math.Abs(vdot) < 1e-6f) { enter = 0f; return false; }
      enter = ndot / vdot;
      return enter > 0f;
    }
  }

  public static class GeometryUtility
  {
    /// <summary>The six planes of the camera's view frustum, normals inward: left, right, bottom, top, near, far.</summary>
    public static Plane[] CalculateFrustumPlanes(Camera camera)
    {
      Transform t = camera.transform;
      Quaternion r = t.rotation; Vector3 p = t.position, f = r * Vector3.forward;
      // The planes come only from fieldOfView, aspect and the clip planes; Unity builds them from
      // the camera's projection matrix, so a set projectionMatrix or an orthographic camera gives
      // other planes there.
      float hv = camera.fieldOfView * Mathf.Deg2Rad / 2f, hh = (float)Math.Atan(Math.Tan(hv) * camera.aspect);
      float ch = (float)Math.Cos(hh), sh = (float)Math.Sin(hh), cv = (float)Math.Cos(hv), sv = (float)Math.Sin(hv);
      return new Plane[] {
        new Plane(r * new Vector3(ch, 0, sh), p), new Plane(r * new Vector3(-ch, 0, sh), p),
        new Plane(r * new Vector3(0, cv, sv), p), new Plane(r * new Vector3(0, -cv, sv), p),
        new Plane(f, p + f * camera.nearClipPlane), new Plane(-f, p + f * camera.farClipPlane)
      };
    }
  }
}
