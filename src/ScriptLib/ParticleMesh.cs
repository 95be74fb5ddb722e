using UnityEngine;

namespace ScriptLib {
    /// <summary>
    /// What a pooled particle exposes to the mesh: where its quad sits and how large it is.
    /// </summary>
    public interface IMeshParticle {
        Vector3 position { get; set; }
        float scale { get; set; }
    }

    /// <summary>
    /// A fixed pool of particles drawn as one mesh of quads on this object's MeshFilter. Active
    /// particles stay packed at the front of the pool, so freeing one moves the last into its slot.
    /// </summary>
    public class ParticleMesh<T> : MonoBehaviour where T : struct, IMeshParticle {
        public int maxParticles = 256;
        public T[] particles;
        public int activeParticles;
        Mesh mesh;
        Vector3[] vertices;
        Color32[] colors;

        public virtual void OnEnable() {
            particles = new T[maxParticles];
            activeParticles = 0;
            vertices = new Vector3[maxParticles * 4];
            colors = new Color32[maxParticles * 4];
            Vector2[] uv = new Vector2[maxParticles * 4];
            int[] triangles = new int[maxParticles * 6];
            for (int i = 0; i < maxParticles; i++) {
                uv[i * 4] = new Vector2(0, 0);
                uv[i * 4 + 1] = new Vector2(0, 1);
                uv[i * 4 + 2] = new Vector2(1, 1);
                uv[i * 4 + 3] = new Vector2(1, 0);
                int[] quad = { 0, 1, 2, 0, 2, 3 };
                for (int k = 0; k < 6; k++) triangles[i * 6 + k] = i * 4 + quad[k];
            }
            mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.colors32 = colors;
            mesh.triangles = triangles;
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null) filter = gameObject.AddComponent<MeshFilter>();
            filter.mesh = mesh;
        }

        /// <summary>
        /// Takes the next free slot, cleared and transparent; -1 when the pool is full.
        /// </summary>
        public int Alloc() {
            if (activeParticles >= particles.Length) return -1;
            particles[activeParticles] = default(T);
            SetColors(activeParticles, new Color32(0, 0, 0, 0));
            return activeParticles++;
        }

        public void Free(int index) {
            activeParticles--;
            particles[index] = particles[activeParticles];
            for (int k = 0; k < 4; k++) colors[index * 4 + k] = colors[activeParticles * 4 + k];
        }

        public void SetColors(int index, Color32 color) {
            for (int k = 0; k < 4; k++) colors[index * 4 + k] = color;
        }

        /// <summary>
        /// Lays each active particle's quad around its position; free quads collapse to a point.
        /// </summary>
        public virtual void Update() {
            for (int i = 0; i < particles.Length; i++) {
                Vector3 p = i < activeParticles ? particles[i].position : Vector3.zero;
                float s = i < activeParticles ? particles[i].scale * 0.5f : 0f;
                vertices[i * 4] = p + new Vector3(-s, -s, 0);
                vertices[i * 4 + 1] = p + new Vector3(-s, s, 0);
                vertices[i * 4 + 2] = p + new Vector3(s, s, 0);
                vertices[i * 4 + 3] = p + new Vector3(s, -s, 0);
            }
            mesh.vertices = vertices;
            mesh.colors32 = colors;
        }
    }
}
