// Stand-in for the Unity engine: renderers, meshes, materials, audio, camera, light, particles and terrain,
// as state holders only (nothing is drawn or played; an AudioSource records what it plays).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, whose Shader.Find returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public class Texture2D : Texture
    {
        Color[] m_pixels = new Color[1];
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; m_pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D(1, 1);
        /// A sprite and its blank image share the name, as an imported sprite and its texture do.
        public override string name { get => base.name; set => base.name = texture.name = value; }
        public Rect rect { get; private set; } = new Rect(0, 0, 1, 1);
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// Bounds here are the rect's pixel size centred on the origin, unlike Unity, which divides
        /// by pixels per unit and offsets by the pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
        /// <summary>
        /// pixelsPerUnit is ignored in this stub, while Unity scales the sprite by it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        internal Renderer m_owner;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; m_props = new Dictionary<string, object>(source.m_props); renderQueue = source.renderQueue; }
        public Material() { }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        T Get<T>(string k, T d) => m_props.TryGetValue(k, out var v) && v is T t ? t : d;
        public void SetColor(string name, Color c) => m_props[name] = c;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float f) => m_props[name] = f;
        public void SetTextureScale(string name, Vector2 s) => m_props[name + "_scale"] = s;
        public Vector2 GetTextureScale(string name) => Get(name + "_scale", Vector2.one);
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }
        public int vertexCount => m_vertices.Length;
        public void Clear() { m_vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; normals = new Vector3[0]; bounds = default; }
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (var v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = m_vertices[triangles[i]], b = m_vertices[triangles[i + 1]], c = m_vertices[triangles[i + 2]];
                Vector3 f = Vector3.Cross(b - a, c - a);
                n[triangles[i]] += f; n[triangles[i + 1]] += f; n[triangles[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }


    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        public bool enabled { get; set; } = true;
        /// Unity gives each renderer its own copy of its material the first time `material` is read.
        public Material material
        {
            get
            {
                var m = m_materials.Length > 0 ? m_materials[0] : null;
                if (m is null || ReferenceEquals(m.m_owner, this)) return m;
                return m_materials[0] = new Material(m) { name = m.name + " (Instance)", m_owner = this };
            }
            set => m_materials = new[] { value };
        }
        public Material[] materials { get => (Material[])m_materials.Clone(); set => m_materials = (Material[])value.Clone(); }
        /// World-space bounds of this object's mesh, from its MeshFilter and Transform.
        public virtual Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.mesh;
                if (mesh == null || mesh.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
                var v = mesh.vertices; var b = new Bounds(transform.TransformPoint(v[0]), Vector3.zero);
                foreach (var p in v) b.Encapsulate(transform.TransformPoint(p));
                return b;
            }
        }
    }
    public class MeshRenderer : Renderer { }
    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[2];     // a new line has two points, as in Unity
        public int positionCount { get => m_positions.Length; set => Array.Resize(ref m_positions, value); }
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public float widthMultiplier { get; set; } = 1;
        public AnimationCurve widthCurve { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public void SetPosition(int i, Vector3 p) => m_positions[i] = p;
        public Vector3 GetPosition(int i) => m_positions[i];
    }

    public struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    }
    public class Gradient
    {
    }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples => (int)(length * frequency);
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
        /// <summary>
        /// Neither SetData nor GetData copies any samples in this stub, unlike Unity; both just
        /// return true.
        /// </summary>
        public bool SetData(float[] data, int offset) => true;
        public bool GetData(float[] data, int offset) => true;
    }

    public class AudioSource : Behaviour
    {
        /// Every clip any source starts, in order: the record of what the game played.
        public static readonly List<string> played = new List<string>();
        double m_startedAt = -1;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public bool isPlaying => clip != null && m_startedAt >= 0 && (loop || Time.time - m_startedAt < clip.length / Math.Max(pitch, 0.01f));
        public float time { get => isPlaying ? (float)(Time.time - m_startedAt) : 0f; set => m_startedAt = Time.time - value; }
        public void Play() { if (clip == null) return; m_startedAt = Time.time; played.Add(clip.name); }
        /// <summary>
        /// The delay is ignored and the clip starts at once, unlike Unity, which delays it.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void Stop() => m_startedAt = -1;
        /// <summary>
        /// Pause and UnPause do nothing here, so isPlaying and time keep running, unlike Unity.
        /// </summary>
        public void Pause() { }
        public void UnPause() { }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// With no camera tagged MainCamera this stub falls back to any camera, unlike Unity, which
        /// returns null.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera") ?? FindObjectOfType<Camera>();
        public float fieldOfView { get; set; } = 60;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public enum LightType { Spot, Directional, Point, Area }
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
        public LightType type { get; set; }
    }

    /// <summary>
    /// Collider bounds are a zero-size box at the position in this stub, ignoring a box collider's
    /// size and center, unlike Unity.
    /// </summary>
    public class Collider : Component { public bool enabled { get; set; } = true; public Bounds bounds => new Bounds(transform.position, Vector3.zero); }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
    public enum ForceMode2D { Force, Impulse }
    public class Rigidbody2D : Component { public Vector2 linearVelocity { get; set; } public float mass { get; set; } = 1; public float linearDamping { get; set; } public float angularDamping { get; set; } public void AddForce(Vector2 f, ForceMode2D m = ForceMode2D.Force) => linearVelocity += m == ForceMode2D.Impulse ? f / mass : f * Time.fixedDeltaTime / mass; public float gravityScale { get; set; } = 1; public float angularVelocity { get; set; } }
    public class Animation : Behaviour { public bool isPlaying { get; private set; } public bool Play() { isPlaying = true; return true; } public bool Play(string n) => Play(); public void Stop() { isPlaying = false; } }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public struct ParticleCollisionEvent { public Component colliderComponent; }
    public class ParticleSystem : Component
    {
        bool m_playing;
        public bool isPlaying => m_playing;
        public void Play() => m_playing = true;
        public void Play(bool withChildren) => m_playing = true;
        public void Stop() => m_playing = false;
        public void Stop(bool withChildren) => m_playing = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior b) => m_playing = false;
        public void Clear() { }
        public MainModule main => new MainModule(this);
        internal float m_duration = 5;
        internal bool m_loop = true;
        internal ParticleSystemSimulationSpace m_space;
        public struct MainModule
        {
            readonly ParticleSystem p; internal MainModule(ParticleSystem p) { this.p = p; }
            public float duration { get => p.m_duration; set => p.m_duration = value; }
            public bool loop { get => p.m_loop; set => p.m_loop = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => p.m_space; set => p.m_space = value; }
        }
    }
    public static class ParticlePhysicsExtensions
    {
        /// <summary>
        /// Always 0 here, with the list left untouched, unlike Unity, which fills it with the
        /// collisions.
        /// </summary>
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> events) => 0;
    }

    public class TerrainData : Object
    {
        float[,] m_heights = new float[33, 33];
        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        public Bounds bounds => new Bounds(size * 0.5f, size);
        public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];
    }
    public class DetailPrototype { public Texture2D prototypeTexture { get; set; } public GameObject prototype { get; set; } public bool usePrototypeMesh { get; set; } }
    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain => FindObjectOfType<Terrain>();
        public TerrainData terrainData { get; set; }
        public static GameObject CreateTerrainGameObject(TerrainData data)
        {
            var go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = data;
            go.AddComponent<TerrainCollider>().terrainData = data;
            return go;
        }
    }
    public class TerrainCollider : Collider { public TerrainData terrainData { get; set; } }

    public class Font : Object { }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : UnityEngine.Object { }
}

namespace UnityEngine.Rendering
{
    // nothing of it is called, but a using of the game's (GameData.cs) needs the namespace to hold a type
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
