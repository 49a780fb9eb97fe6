// Stand-in for UnityEngine's rendering types: Camera, Light, Shader, Material, Mesh, MeshFilter, Renderer,
// MeshRenderer, LayerMask, Font. Nothing is drawn: they keep what is set on them, and the camera does its
// projections with plain math from its transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Camera : Behaviour
  {
    public float fieldOfView { get; set; } = 60f;
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000f;
    public int cullingMask { get; set; } = -1;
    /// <summary>The viewport rectangle, 0..1 of the screen.</summary>
    public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
    public bool isOrthoGraphic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public float aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }

    Matrix4x4? projection;
    /// <summary>Set: used as is; else the perspective of fieldOfView, aspect and the clip planes.</summary>
    public Matrix4x4 projectionMatrix
    {
      get { return projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
      set { projection = value; }
    }

    /// <summary>The first enabled camera tagged MainCamera.</summary>
    public static Camera main
    {
      get
      {
        foreach (Camera c in FindObjectsOfType(typeof(Camera))) if (c.enabled && c.CompareTag("MainCamera")) return c;
        return null;
      }
    }

    /// <summary>No renderer here: a render draws nothing.</summary>
    public void Render() { }

    // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
    float HalfHeight(float z) { return isOrthoGraphic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f); }

    /// <summary>x, y: 0..1 across the view; z: distance in front of the camera.</summary>
    public Vector3 WorldToViewportPoint(Vector3 position)
    {
      Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
      float hh = HalfHeight(p.z);
      return new Vector3(0.5f + p.x / (2f * hh * aspect), 0.5f + p.y / (2f * hh), p.z);
    }
    public Vector3 ViewportToWorldPoint(Vector3 position)
    {
      float hh = HalfHeight(position.z);
      var p = new Vector3((position.x - 0.5f) * 2f * hh * aspect, (position.y - 0.5f) * 2f * hh, position.z);
      return transform.position + transform.rotation * p;
    }
    /// <summary>Pixels from the bottom left of the screen; z: distance in front of the camera.</summary>
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
      Vector3 v = WorldToViewportPoint(position);
      return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
    }
  }

  public class Light : Behaviour { }

  public class Shader : Object
  {
    /// <summary>Every shader is taken as built in: a shader of that name.</summary>
    public static Shader Find(string name) { return new Shader { name = name }; }
  }

  public class Material : Object
  {
    readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
    readonly Dictionary<string, float> floats = new Dictionary<string, float>();
    readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

    public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
    public Material(Material source)
    {
      shader = source.shader; name = source.name;
      colors = new Dictionary<string, Color>(source.colors);
      floats = new Dictionary<string, float>(source.floats);
      textures = new Dictionary<string, Texture>(source.textures);
    }

    public Shader shader { get; set; }
    public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    public Texture mainTexture { get { Texture t; return textures.TryGetValue("_MainTex", out t) ? t : null; } set { textures["_MainTex"] = value; } }
    public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
    public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
    public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
  }

  public class Mesh : Object
  {
    public Vector3[] vertices { get; set; } = new Vector3[0];
    public Vector3[] normals { get; set; } = new Vector3[0];
    public int[] triangles { get; set; } = new int[0];
    public Vector2[] uv { get; set; } = new Vector2[0];
    /// <summary>Each vertex normal: the mean of the normals of the triangles that use the vertex.</summary>
    public void RecalculateNormals()
    {
      var n = new Vector3[vertices.Length];
      for (int i = 0; i + 2 < triangles.Length; i += 3)
      {
        int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
        Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]).normalized;
        n[a] += face; n[b] += face; n[c] += face;
      }
      for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
      normals = n;
    }
    /// <summary>The box around the vertices, in the mesh's own space.</summary>
    public Bounds bounds
    {
      get
      {
        if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        var b = new Bounds(vertices[0], Vector3.zero);
        foreach (var v in vertices) b.Encapsulate(v);
        return b;
      }
    }
  }

  public class MeshFilter : Component
  {
    Mesh shared;
    bool own;
    public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }
    /// <summary>The filter's own copy of the shared mesh, made on first use.</summary>
    public Mesh mesh
    {
      get
      {
        if (shared != null && !own)
          shared = new Mesh { name = shared.name + " Instance", vertices = (Vector3[])shared.vertices.Clone(), normals = (Vector3[])shared.normals.Clone(),
            triangles = (int[])shared.triangles.Clone(), uv = (Vector2[])shared.uv.Clone() };
        own = true;
        return shared;
      }
      set { shared = value; own = true; }
    }
  }

  public class Renderer : Component
  {
    Material[] shared = new Material[0];
    bool own;
    public bool enabled { get; set; } = true;
    public Material[] sharedMaterials { get { return shared; } set { shared = value; own = false; } }
    public Material sharedMaterial
    {
      get { return shared.Length > 0 ? shared[0] : null; }
      set { sharedMaterials = shared.Length > 0 ? Replace(value) : new[] { value }; }
    }
    Material[] Replace(Material first) { var m = (Material[])shared.Clone(); m[0] = first; return m; }
    /// <summary>The renderer's own copy of its first material, made on first use (a default one when it has none).</summary>
    public Material material
    {
      get
      {
        if (!own || sharedMaterial == null)
        {
          Material source = sharedMaterial;
          sharedMaterial = source != null ? new Material(source) { name = source.name + " (Instance)" } : new Material(Shader.Find("Diffuse"));
          own = true;
        }
        return shared[0];
      }
      set { sharedMaterial = value; own = true; }
    }

    /// <summary>The world-space box around the mesh of the MeshFilter beside it.</summary>
    public Bounds bounds
    {
      get
      {
        var filter = GetComponent<MeshFilter>();
        if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
        Bounds local = filter.sharedMesh.bounds;
        var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
        for (int i = 1; i < 8; i++)
          world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
        return world;
      }
    }
  }

  public class MeshRenderer : Renderer { }

  public struct LayerMask
  {
    /// <summary>Layer names by number: the engine's built-in ones; the host names the project's layers (8..31).</summary>
    public static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
      "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };
    /// <summary>The layer's number, or -1 when no layer has that name.</summary>
    public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
  }

  public class Font : Object { }
}
