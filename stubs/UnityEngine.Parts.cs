// Stand-in for the Unity engine's parts that the plug-in touches: events, physics (rigidbodies with
// gravity and a ground at y = 0, overlap queries), lights, audio, meshes, materials, renderers and
// particle systems. They keep what they are given; the stand-in renders nothing, and its audio
// device writes each sound that starts to the log.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        readonly List<(Object target, string method)> calls = new List<(Object, string)>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public int GetPersistentEventCount() => calls.Count;
        public Object GetPersistentTarget(int index) => calls[index].target;
        public string GetPersistentMethodName(int index) => calls[index].method;

        /// <summary>Persistent calls whose target is gone are skipped.</summary>
        public void Invoke()
        {
            foreach (var (target, method) in calls.ToArray())
                if (target != null) target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }

        /// <summary>A call set on the asset, as the editor would.</summary>
        internal void AddPersistentListener(Object target, string method) => calls.Add((target, method));

        internal UnityEvent CopyPersistent(Dictionary<Object, Object> map)
        {
            var copy = new UnityEvent();
            foreach (var (target, method) in calls) copy.calls.Add((!ReferenceEquals(target, null) && map.TryGetValue(target, out Object clone) ? clone : target, method));
            return copy;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Placeholder: the plug-in imports this namespace and uses nothing in it.</summary>
    internal static class AudioNamespace { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum ForceMode { VelocityChange }
    public enum CollisionDetectionMode { Discrete, ContinuousDynamic }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic, useGravity = true;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// The mode is ignored and the force lands on velocity at once, so a read straight after
        /// the call already sees it; Unity applies added forces during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    }

    /// <summary>An axis-aligned box of size around its transform's position.</summary>
    public class Collider : Component
    {
        public Vector3 size = Vector3.one;
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public static class Physics
    {
        /// <summary>
        /// A fixed value here, whereas Unity's Physics.gravity is a property that can be set.
        /// </summary>
        public static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Array.FindAll(Object.FindObjectsOfType<Collider>(), c =>
            {
                Bounds b = c.bounds;
                Vector3 d = position - b.center;
                Vector3 outside = new Vector3(Math.Max(Math.Abs(d.x) - b.extents.x, 0f), Math.Max(Math.Abs(d.y) - b.extents.y, 0f), Math.Max(Math.Abs(d.z) - b.extents.z, 0f));
                return outside.sqrMagnitude <= radius * radius;
            });
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            return Array.FindAll(Object.FindObjectsOfType<Collider>(), c =>
            {
                Bounds b = c.bounds;
                return Math.Abs(center.x - b.center.x) <= halfExtents.x + b.extents.x && Math.Abs(center.y - b.center.y) <= halfExtents.y + b.extents.y && Math.Abs(center.z - b.center.z) <= halfExtents.z + b.extents.z;
            });
        }

        /// <summary>
        /// Moves every active, non-kinematic rigidbody by its velocity after gravity. A body whose
        /// collider reaches below y = 0 rests on the ground and loses speed along it.
        /// </summary>
        internal static void Step(float dt)
        {
            // Only velocity moves bodies here: angularVelocity never turns them, and bodies never
            // collide with one another or with other colliders, unlike Unity's simulation; the
            // built-in ground is the only contact.
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                Vector3 p = rb.position + rb.velocity * dt;
                Collider c = rb.GetComponent<Collider>();
                float bottom = c != null ? c.size.y * 0.5f : 0f;
                // For example, a body whose collider is 1 high stops with its position at y = 0.5,
                // loses any downward speed and keeps 80% of its x and z speed for each step it
                // spends on the ground; a body without a collider stops at y = 0.
                if (p.y <= bottom)
                {
                    p.y = bottom;
                    rb.velocity = new Vector3(rb.velocity.x * 0.8f, Math.Max(rb.velocity.y, 0f), rb.velocity.z * 0.8f);
                }
                rb.position = p;
            }
        }
    }

    public enum LightType { Point }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range, intensity = 1f;
    }

    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] samplesIn, int offsetSamples) { Array.Copy(samplesIn, 0, data, offsetSamples * channels, Math.Min(samplesIn.Length, data.Length - offsetSamples * channels)); return true; }
        public bool GetData(float[] samplesOut, int offsetSamples) { Array.Copy(data, offsetSamples * channels, samplesOut, 0, Math.Min(samplesOut.Length, data.Length - offsetSamples * channels)); return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float spatialBlend, minDistance = 1f, maxDistance = 500f;
        /// <summary>
        /// This stays true until Stop, even once a clip that does not loop would have ended,
        /// whereas Unity's isPlaying turns false when playback finishes.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play()
        {
            isPlaying = true;
            Debug.Log("sound: " + (clip != null ? clip.name : "nothing") + (loop ? " (loop)" : "") + " plays at " + transform.position);
        }
        public void Stop() => isPlaying = false;
    }

    public class Texture : Object { }

    public class Shader : Object
    {
        internal string[] properties;
        static readonly Dictionary<string, string[]> known = new Dictionary<string, string[]>
        {
            ["Standard"] = new[] { "_Color", "_MainTex", "_EmissionColor", "_Metallic", "_Glossiness" },
        };
        /// <summary>Null for a shader the stand-in doesn't have, as in the engine.</summary>
        public static Shader Find(string name) => known.TryGetValue(name, out string[] props) ? new Shader { name = name, properties = props } : null;
    }

    public class Material : Object
    {
        public Shader shader { get; }
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Texture mainTexture;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : "material"; }
        public Material(Material source) : this(source.shader)
        {
            name = source.name; mainTexture = source.mainTexture;
            foreach (var c in source.colors) colors[c.Key] = c.Value;
            foreach (var f in source.floats) floats[f.Key] = f.Value;
            keywords.UnionWith(source.keywords);
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string name) => shader != null && Array.IndexOf(shader.properties, name) >= 0;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : new Color(1f, 1f, 1f);
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        List<int[]> submeshes = new List<int[]> { new int[0] };
        public Vector3[] normals = new Vector3[0];
        public Bounds bounds;
        /// <summary>
        /// The same array is handed out and kept, so writing into it changes the mesh, whereas
        /// Unity copies the array on both get and set.
        /// </summary>
        public Vector3[] vertices { get => verts; set => verts = value; }
        public int subMeshCount
        {
            get => submeshes.Count;
            set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (submeshes.Count > value) submeshes.RemoveRange(value, submeshes.Count - value); }
        }
        /// <summary>Indices are checked against the vertices, as in the engine.</summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (triangles.Length % 3 != 0 || Array.Exists(triangles, i => i < 0 || i >= verts.Length)) throw new ArgumentException("triangle index out of range or not a multiple of 3");
            submeshes[submesh] = (int[])triangles.Clone();
        }
        public int[] GetTriangles(int submesh) => (int[])submeshes[submesh].Clone();

        /// <summary>Each vertex gets the normalized sum of its triangles' area-weighted normals.</summary>
        public void RecalculateNormals()
        {
            var sum = new Vector3[verts.Length];
            foreach (int[] tris in submeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 n = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                    for (int k = 0; k < 3; k++) sum[tris[i + k]] += n;
                }
            normals = Array.ConvertAll(sum, n => n.normalized);
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class TrailRenderer : Renderer { public Color startColor, endColor; }
    public class MeshFilter : Component { public Mesh sharedMesh; }

    public class ParticleSystem : Component
    {
        public Color startColor = new Color(1f, 1f, 1f);
        public float startSizeMultiplier = 1f;
        public bool isPlaying = true;

        /// <summary>A view of the system: what is written to a copy of it lands on the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public Color startColor { get => system.startColor; set => system.startColor = value; }
            public float startSizeMultiplier { get => system.startSizeMultiplier; set => system.startSizeMultiplier = value; }
        }

        public MainModule main => new MainModule(this);
        public void Stop() => isPlaying = false;
    }
}
