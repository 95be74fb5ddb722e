// Stand-in for Unity's camera, screen, physics and rendering types (Camera, Screen, Physics,
// Collider, Renderer, Material, Mesh, MeshFilter, GUI): one plain perspective projection and box
// colliders from each object's position and scale. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Resolution { public int width, height; }

    public static class Screen
    {
        public static int width = 1080, height = 1920;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
    }

    /// <summary>A pinhole camera at its transform, looking along its forward, 60 degrees of vertical view.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public float aspect => (float)Screen.width / Screen.height;
        float focal => Screen.height / 2f / (float)Math.Tan(fieldOfView * Math.PI / 360);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = transform.rotation.Unrotate(p - transform.position);
            return new Vector3(Screen.width / 2f + local.x / local.z * focal, Screen.height / 2f + local.y / local.z * focal, local.z);
        }
        public Ray ScreenPointToRay(Vector3 screen) =>
            new Ray(transform.position, transform.rotation * new Vector3((screen.x - Screen.width / 2f) / focal, (screen.y - Screen.height / 2f) / focal, 1f));
        public Ray ViewportPointToRay(Vector3 v) => ScreenPointToRay(new Vector3(v.x * Screen.width, v.y * Screen.height, 0));
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // The box is axis-aligned and sized by the object's scale alone, ignoring
                // rotation, unlike Unity, whose bounds enclose the rotated collider. A zero scale
                // still gives a box 0.002 wide.
                return new Bounds(transform.position, new Vector3(Math.Max(Math.Abs(s.x), 0.002f), Math.Max(Math.Abs(s.y), 0.002f), Math.Max(Math.Abs(s.z), 0.002f)));
            }
        }
    }
    public class BoxCollider : Collider { }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray.origin, ray.direction, out hit, maxDistance);

        /// <summary>Nearest enabled collider of an active object whose box the ray enters.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit { distance = float.MaxValue };
            foreach (Collider c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled))
            {
                Bounds b = c.bounds;
                // near starts at 0, so a ray whose origin lies inside a box hits that box at
                // distance 0, unlike Unity, which skips colliders that contain the ray's origin.
                float near = 0, far = maxDistance;
                bool missed = false;
                for (int i = 0; i < 3 && !missed; i++)
                {
                    float o = origin[i], d = direction[i], lo = b.min[i], hi = b.max[i];
                    if (Math.Abs(d) < 1e-9) { missed = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    missed = near > far;
                }
                if (!missed && near < hit.distance)
                    hit = new RaycastHit { collider = c, distance = near, point = origin + direction * near };
            }
            return hit.collider != null;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Keeps the values set on it, by property name.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; foreach (var v in source.values) values[v.Key] = v.Value; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string property, Texture t) => values[property] = t;
        public Texture GetTexture(string property) => values.TryGetValue(property, out object v) ? v as Texture : null;
        public void SetFloat(string property, float f) => values[property] = f;
        public float GetFloat(string property) => values.TryGetValue(property, out object v) ? (float)v : 0f;
        public void SetVector(string property, Vector4 v) => values[property] = v;
        public Vector4 GetVector(string property) => values.TryGetValue(property, out object v) ? (Vector4)v : default;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        Material instance;
        /// <summary>
        /// Unity counts a renderer as visible only while some camera sees it; here any enabled
        /// renderer on an active object counts.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        /// <summary>This renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get { if (instance == null && sharedMaterial != null) instance = sharedMaterial = new Material(sharedMaterial); return instance; }
        }
    }
    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color32[] colors32 = new Color32[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class GUI
    {
        /// <summary>Nothing is drawn here; the texture is kept so the host can show what was asked.</summary>
        public static Texture lastDrawn;
        public static void DrawTexture(Rect position, Texture image, ScaleMode mode) => lastDrawn = image;
    }
}
