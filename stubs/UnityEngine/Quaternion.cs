// Stand-in for UnityEngine.Quaternion and Matrix4x4: rotations as the engine does them (Euler order Z, X, Y; degrees).
using System;

namespace UnityEngine
{
  public struct Quaternion
  {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    /// <summary>
    /// Read only here; Unity's indexer can also set a component.
    /// </summary>
    public float this[int i]
    {
      get { switch (i) { case 0: return x; case 1: return y; case 2: return z; case 3: return w; default: throw new IndexOutOfRangeException("Invalid Quaternion index!"); } }
    }
    public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
      axis = axis.normalized;
      float h = angle * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
      return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
    }
    public static Quaternion Euler(float x, float y, float z)
    {
      return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    }
    public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

    public Vector3 eulerAngles
    {
      get
      {
        float m12 = 2 * (y * z - w * x), ax, ay, az;
        if (Math.Abs(m12) > 0.99999f)
        {
          ax = (float)Math.Asin(-Mathf.Clamp(m12, -1, 1)); az = 0;
          ay = (float)Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
        }
        else
        {
          ax = (float)Math.Asin(-m12);
          ay = (float)Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
          az = (float)Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
        }
        return new Vector3(Wrap(ax * Mathf.Rad2Deg), Wrap(ay * Mathf.Rad2Deg), Wrap(az * Mathf.Rad2Deg));
      }
      set { this = Euler(value); }
    }
    static float Wrap(float a) { a %= 360f; return a < 0 ? a + 360f : a; }

    public static Quaternion Inverse(Quaternion q)
    {
      float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
      return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }
    public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
      from = from.normalized; to = to.normalized;
      float d = Mathf.Clamp(Vector3.Dot(from, to), -1f, 1f);
      Vector3 axis = Vector3.Cross(from, to);
      if (axis.sqrMagnitude < 1e-12f)
      {
        if (d > 0) return identity;
        axis = Vector3.Cross(from, Vector3.right);
        if (axis.sqrMagnitude < 1e-12f) axis = Vector3.Cross(from, Vector3.up);
      }
      return AngleAxis((float)Math.Acos(d) * Mathf.Rad2Deg, axis);
    }

    public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
    {
      t = Mathf.Clamp01(t);
      float d = Dot(a, b);
      if (d < 0) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); d = -d; }
      float wa, wb;
      if (d > 0.9995f) { wa = 1 - t; wb = t; }
      else
      {
        float th = (float)Math.Acos(d), s = (float)Math.Sin(th);
        wa = (float)Math.Sin((1 - t) * th) / s; wb = (float)Math.Sin(t * th) / s;
      }
      var r = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
      float n = (float)Math.Sqrt(Dot(r, r));
      return new Quaternion(r.x / n, r.y / n, r.z / n, r.w / n);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      var u = new Vector3(q.x, q.y, q.z);
      Vector3 t = 2f * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }
    /// <summary>
    /// Equals compares exactly, as Unity's does; there is no == operator here, so == on two
    /// Quaternions does not compile, while Unity's == treats nearly equal rotations as equal.
    /// </summary>
    public override bool Equals(object o) { return o is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
    public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
  }

  /// <summary>Row-major 4x4 matrix, only the entries a perspective projection sets (the rest are zero); the
  /// camera's projection is the only one the code passes around.</summary>
  public struct Matrix4x4
  {
    /// <summary>
    /// Unity's struct carries all sixteen entries with multiplication, inverse and point
    /// transforms; none of those are here, so a matrix can only be built and read field by field.
    /// </summary>
    public float m00, m11, m22, m23, m32;

    /// <summary>The engine's (OpenGL style) perspective projection; fov in degrees, vertical.</summary>
    public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
    {
      float f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad / 2f);
      return new Matrix4x4
      {
        m00 = f / aspect, m11 = f,
        m22 = -(zFar + zNear) / (zFar - zNear), m23 = -2f * zFar * zNear / (zFar - zNear), m32 = -1f
      };
    }
  }
}
