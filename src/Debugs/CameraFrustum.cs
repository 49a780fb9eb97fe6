/*
 * Draws the view volume of the camera on this object as a translucent magenta box mesh, and marks
 * the frustum planes of ApplicationManager.ObjectCamera with spheres. Each Update compares the
 * camera's field of view and clip distances with the values cached at the last build. When they
 * match, it only refreshes the material colour. Otherwise it rebuilds the mesh, reuses or creates
 * the renderer's material, and recreates the plane markers. The lazy properties fetch the camera,
 * and fetch or add the mesh filter and renderer, on first use.
 */
namespace Debugs {
    using System.Collections.Generic;
    using UnityEngine;

    [RequireComponent(typeof(CameraDevice))]
    public class CameraFrustum : MonoBehaviour {
        private Camera _camera;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;
        /// <summary>
        /// Null until the first UpdateMesh, so the first frame always builds the mesh; afterwards
        /// they hold the camera values the current mesh was built from.
        /// </summary>
        private float? lastFov;
        private float? lastNearClipPlane;
        private float? lastFarClipPlane;
        /// <summary>
        /// Taken from the renderer in UpdateMesh; stays null if the renderer had none and the
        /// tinted transparent shader could not be found.
        /// </summary>
        private Material material;

        [RangeProperty(0f, 1f)]
        [SerializeField]
        private float alpha;

        /// <summary>
        /// Spheres created by the last rebuild; each rebuild destroys them and creates a new set.
        /// </summary>
        private readonly List<GameObject> planeMarkers = new List<GameObject>();

        /// <summary>
        /// Four corners per face for six faces, as indices into the eight corners built in
        /// UpdateMesh (0 to 3 near, 4 to 7 far). The faces come in this order: near, far, the x = 0
        /// side, the x = 1 side, top, bottom. Corners are repeated per face so each face carries
        /// its own normal.
        /// </summary>
        private static readonly int[] vertOrder = new int[] {
            0, 1, 2, 3, 6, 5, 4, 7,
            0, 4, 5, 1, 3, 2, 6, 7,
            1, 5, 6, 2, 0, 3, 7, 4
        };

        /// <summary>
        /// Two triangles per quad, (a, b, c) and (d, a, c) for the face's four vertices a to d; for
        /// the second face that gives 4, 5, 6 and 7, 4, 6.
        /// </summary>
        private static readonly int[] indices = new int[] {
            0, 1, 2, 3, 0, 2,
            4, 5, 6, 7, 4, 6,
            8, 9, 10, 11, 8, 10,
            12, 13, 14, 15, 12, 14,
            16, 17, 18, 19, 16, 18,
            20, 21, 22, 23, 20, 22
        };

        /// <summary>
        /// Cached after the first lookup; the comparison uses Unity's null check, so a destroyed
        /// camera is looked up again.
        /// </summary>
        private Camera camera {
            get {
                if (this._camera != null)
                    return this._camera;
                else
                    return this._camera = this.GetComponent<Camera>();
            }
        }

        private MeshFilter meshFilter {
            get {
                // Returns the cached filter, otherwise an existing one on the object, otherwise a
                // newly added one.
                return this._meshFilter != null ? this._meshFilter : this._meshFilter = this.GetComponent<MeshFilter>() != null ? this.GetComponent<MeshFilter>() : this.gameObject.AddComponent<MeshFilter>();
            }
        }

        private MeshRenderer meshRenderer {
            get {
                // Same lookup order as meshFilter, for the MeshRenderer.
                return this._meshRenderer != null ? this._meshRenderer : this._meshRenderer = this.GetComponent<MeshRenderer>() != null ? this.GetComponent<MeshRenderer>() : this.gameObject.AddComponent<MeshRenderer>();
            }
        }

        private void Update() {
            UpdateMesh();
        }

        private void UpdateMesh() {
            // Skips the rebuild only when every cached value exists and exactly equals the
            // camera's current one.
            if ((this.camera != null) && this.lastFov.HasValue && this.lastNearClipPlane.HasValue && this.lastFarClipPlane.HasValue && (this.lastFov == this.camera.fieldOfView) && (this.lastNearClipPlane == this.camera.nearClipPlane) && (this.lastFarClipPlane == this.camera.farClipPlane)) {
                if (this.material != null) {
                    this.material.SetColor("_Color", new Color(1f, 0f, 1f, this.alpha));
                }
                return;
            }
            // Cached before building, so the next frame compares against these values and skips
            // the rebuild.
            this.lastFov = this.camera.fieldOfView;
            this.lastNearClipPlane = this.camera.nearClipPlane;
            this.lastFarClipPlane = this.camera.farClipPlane;
            // When a shared mesh already exists, it is overwritten in place rather than replaced.
            var mesh = this.meshFilter.sharedMesh;
            if (mesh == null)
                mesh = new Mesh();

            this.material = this.meshRenderer.sharedMaterial;
        
            if (material == null) {
                Shader unlitTransparent = Shader.Find("Unlit/Tinted Transparent");
                if (unlitTransparent != null) {
                    material = new Material(unlitTransparent);
                    material.shader = unlitTransparent;

                    // A 1×1 white texture, so the tint alone decides the colour.
                    material.mainTexture = new Texture2D(1, 1, TextureFormat.ARGB32, true);
                    (material.mainTexture as Texture2D).SetPixels(new Color[] {
                        Color.white
                    });
                    (material.mainTexture as Texture2D).Apply();
                }
            }

            // Viewport corners (0,0), (0,1), (1,1), (1,0). The z set below is the distance from
            // the camera used by ViewportToWorldPoint: near for corners 0 to 3, far for 4 to 7.
            var verts = new Vector3[8];
            verts[0] = verts[4] = Vector3.zero;
            verts[1] = verts[5] = Vector3.up;
            verts[2] = verts[6] = new Vector3(1f, 1f, 0f);
            verts[3] = verts[7] = Vector3.right;
            verts[0].z = verts[1].z = verts[2].z = verts[3].z = this.lastNearClipPlane.Value;
            verts[4].z = verts[5].z = verts[6].z = verts[7].z = this.lastFarClipPlane.Value;
            for (int i = 0, l = 8; i < l; ++i) {
                // Into the camera transform's local space; the camera comes from this object, so
                // the mesh follows the view as the object moves.
                verts[i] = this.camera.transform.InverseTransformPoint(this.camera.ViewportToWorldPoint(verts[i]));
            }

            var verts_real = new Vector3[24];
            var normals = new Vector3[24];
            for (int i = 0, l = verts_real.Length; i < l; ++i) {
                verts_real[i] = verts[vertOrder[i]];
            }
            // One flat normal per face, from its first three vertices. For the near face, v2 minus
            // v1 points along local +x and v0 minus v1 along -y, so the cross product points along
            // -z, out of the box toward the camera.
            for (int i = 0, l = normals.Length/4; i < l; ++i) {
                var normal = Vector3.Cross(verts_real[i*4+2] - verts_real[i*4+1], verts_real[i*4] - verts_real[i*4+1]);
                normals[i*4] = normal;
                normals[i*4 + 1] = normal;
                normals[i*4 + 2] = normal;
                normals[i*4 + 3] = normal;
            }
            // Vertices are assigned before triangles so the indices refer to the 24 new vertices.
            mesh.vertices = verts_real;
            mesh.normals = normals;
            mesh.triangles = indices;

            meshFilter.sharedMesh = mesh;
            this.meshRenderer.sharedMaterial = material;

            //Debugging of plane creation
            foreach (GameObject go in planeMarkers) {
                // Destroy takes effect at the end of the frame.
                Destroy(go);
            } 
            planeMarkers.Clear();

            // Planes of ApplicationManager.ObjectCamera, in world space.
            Plane[] cameraPlanes = GeometryUtility.CalculateFrustumPlanes(ApplicationManager.ObjectCamera);
            int planeIndex = 0;
            foreach (var plane in cameraPlanes) {
                GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                sphere.name = string.Format("Plane {0}", planeIndex);
                // For a Unity plane, -normal * distance is the point on the plane nearest the
                // world origin; setting the parent afterwards keeps that world position.
                sphere.transform.position = -plane.normal * plane.distance;
                // Turns the sphere's up axis onto the plane normal.
                sphere.transform.rotation = Quaternion.FromToRotation(Vector3.up, plane.normal);
                sphere.transform.parent = this.transform;
                planeMarkers.Add(sphere);
                planeIndex++;
            }
        }
    }
}
