// Stand-in for the Unity engine: renderers, meshes, materials, audio, camera, light, particles and terrain,
// as state holders only (nothing is drawn or played; an AudioSource records what it plays).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public class Texture2D : Texture
    {
        Color[] m_pixels = new Color[1];
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; m_pixels = new Color[width * height]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        public static Texture2D whiteTexture => new Texture2D(1, 1);
        public void SetPixel(int x, int y, Color c) => m_pixels[y * width + x] = c;
        public Color GetPixel(int x, int y) => m_pixels[y * width + x];
        public void SetPixels(Color[] c) => m_pixels = (Color[])c.Clone();
        public Color[] GetPixels() => (Color[])m_pixels.Clone();
        public void Apply() { }
        public bool LoadImage(byte[] data) => data != null && data.Length > 0;
    }
    public class RenderTexture : Texture { }

    public enum SpriteMeshType { FullRect, Tight }
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D(1, 1);
        public Rect rect { get; private set; } = new Rect(0, 0, 1, 1);
        public Vector2 pivot { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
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
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public Vector2 mainTextureOffset { get => m_props.TryGetValue("_MainTex_ST_offset", out var v) ? (Vector2)v : Vector2.zero; set => m_props["_MainTex_ST_offset"] = value; }
        T Get<T>(string k, T d) => m_props.TryGetValue(k, out var v) && v is T t ? t : d;
        public bool HasProperty(string name) => true;
        public void SetColor(string name, Color c) => m_props[name] = c;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float f) => m_props[name] = f;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int i) => m_props[name] = i;
        public int GetInt(string name) => Get(name, 0);
        public void SetTexture(string name, Texture t) => m_props[name] = t;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureScale(string name, Vector2 s) => m_props[name + "_scale"] = s;
        public Vector2 GetTextureScale(string name) => Get(name + "_scale", Vector2.one);
        public void SetVector(string name, Vector4 v) => m_props[name] = v;
        public void EnableKeyword(string k) => m_props["kw:" + k] = true;
        public void DisableKeyword(string k) => m_props.Remove("kw:" + k);
        public bool IsKeywordEnabled(string k) => m_props.ContainsKey("kw:" + k);
        public void SetOverrideTag(string tag, string value) { }
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.m_props) m_props[kv.Key] = kv.Value; }
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        public int vertexCount => m_vertices.Length;
        public void Clear() { m_vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; normals = new Vector3[0]; bounds = default; }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetTriangles(int[] t, int submesh) => triangles = t;
        public void SetUVs(int channel, List<Vector2> u) => uv = u.ToArray();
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
        public void RecalculateTangents() { }
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }


    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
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
        public Material sharedMaterial { get => m_materials.Length > 0 ? m_materials[0] : null; set => m_materials = new[] { value }; }
        public Material[] materials { get => (Material[])m_materials.Clone(); set => m_materials = (Material[])value.Clone(); }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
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
        public Bounds localBounds => GetComponent<MeshFilter>()?.mesh?.bounds ?? default;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; public bool flipX { get; set; } }
    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];
        public int positionCount { get => m_positions.Length; set => Array.Resize(ref m_positions, value); }
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public float widthMultiplier { get; set; } = 1;
        public AnimationCurve widthCurve { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public void SetPosition(int i, Vector3 p) => m_positions[i] = p;
        public Vector3 GetPosition(int i) => m_positions[i];
        public void SetPositions(Vector3[] p) => m_positions = (Vector3[])p.Clone();
        public int GetPositions(Vector3[] p) { Array.Copy(m_positions, p, Math.Min(p.Length, m_positions.Length)); return m_positions.Length; }
    }
    public enum LineAlignment { View, TransformZ }
    public class TrailRenderer : Renderer { public float time { get; set; } public void Clear() { } }

    public struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => Linear(t0, v0, t1, v1);
        public void AddKey(float time, float value) => keys = keys.Append(new Keyframe(time, value)).OrderBy(k => k.time).ToArray();
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].value;
        }
    }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
        public Color Evaluate(float t)
        {
            Color c = colorKeys.Length == 0 ? Color.white : colorKeys.OrderBy(k => Math.Abs(k.time - t)).First().color;
            if (alphaKeys.Length > 0) c.a = alphaKeys.OrderBy(k => Math.Abs(k.time - t)).First().alpha;
            return c;
        }
    }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples => (int)(length * frequency);
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public bool LoadAudioData() => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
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
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public bool ignoreListenerPause { get; set; }
        public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => clip != null && m_startedAt >= 0 && (loop || Time.time - m_startedAt < clip.length / Math.Max(pitch, 0.01f));
        public float time { get => isPlaying ? (float)(Time.time - m_startedAt) : 0f; set => m_startedAt = Time.time - value; }
        public void Play() { if (clip == null) return; m_startedAt = Time.time; played.Add(clip.name); }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayScheduled(double time) => Play();
        public void SetScheduledEndTime(double time) { }
        public void PlayOneShot(AudioClip c) { if (c != null) played.Add(c.name); }
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayOneShot(c);
        public void Stop() => m_startedAt = -1;
        public void Pause() { }
        public void UnPause() { }
    }
    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; public static bool pause { get; set; } }
    public static class AudioSettings { public static double dspTime => Time.realtimeSinceStartupAsDouble; public static int outputSampleRate => 44100; }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera") ?? FindObjectOfType<Camera>();
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
        public Vector3 WorldToViewportPoint(Vector3 p) => p;
        public Ray ScreenPointToRay(Vector3 p) => new Ray(transform.position, transform.forward);
    }
    public struct Ray { public Vector3 origin, direction; public Ray(Vector3 o, Vector3 d) { origin = o; direction = d.normalized; } }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
        public float spotAngle { get; set; } = 30;
        public LightType type { get; set; }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1;
    }

    public class Collider : Component { public bool enabled { get; set; } = true; public bool isTrigger { get; set; } public Bounds bounds => new Bounds(transform.position, Vector3.zero); }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
    public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }
    public class Rigidbody : Component { public Vector3 velocity { get; set; } public bool isKinematic { get; set; } public bool useGravity { get; set; } = true; }
    public enum ForceMode2D { Force, Impulse }
    public class Rigidbody2D : Component { public Vector2 linearVelocity { get; set; } public float mass { get; set; } = 1; public float linearDamping { get; set; } public float angularDamping { get; set; } public void AddForce(Vector2 f, ForceMode2D m = ForceMode2D.Force) => linearVelocity += m == ForceMode2D.Impulse ? f / mass : f * Time.fixedDeltaTime / mass; public Vector2 velocity { get => linearVelocity; set => linearVelocity = value; } public float gravityScale { get; set; } = 1; public bool simulated { get; set; } = true; public float angularVelocity { get; set; } }
    public class Animation : Behaviour { public bool isPlaying { get; private set; } public bool Play() { isPlaying = true; return true; } public bool Play(string n) => Play(); public void Stop() { isPlaying = false; } }
    public class Animator : Behaviour { public void SetTrigger(string n) { } public void SetBool(string n, bool v) { } public void SetFloat(string n, float v) { } public void Play(string n) { } public float speed { get; set; } = 1; }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public struct ParticleCollisionEvent { public Vector3 intersection, normal, velocity; public Component colliderComponent; }
    public class ParticleSystem : Component
    {
        bool m_playing;
        public bool isPlaying => m_playing;
        public bool isStopped => !m_playing;
        public bool isEmitting => m_playing;
        public int particleCount => 0;
        public void Play() => m_playing = true;
        public void Play(bool withChildren) => m_playing = true;
        public void Stop() => m_playing = false;
        public void Stop(bool withChildren) => m_playing = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior b) => m_playing = false;
        public void Pause() => m_playing = false;
        public void Clear() { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        internal float m_duration = 5, m_startLifetime = 5, m_startSpeed = 5, m_startSize = 1, m_simulationSpeed = 1, m_rate = 10;
        internal bool m_loop = true, m_emissionEnabled = true;
        internal MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        internal ParticleSystemSimulationSpace m_space;
        public struct MinMaxCurve { public float constant; public MinMaxCurve(float c) { constant = c; } public static implicit operator MinMaxCurve(float c) => new MinMaxCurve(c); }
        public struct MinMaxGradient { public Color color; public MinMaxGradient(Color c) { color = c; } public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c); }
        public struct MainModule
        {
            readonly ParticleSystem p; internal MainModule(ParticleSystem p) { this.p = p; }
            public float duration { get => p.m_duration; set => p.m_duration = value; }
            public bool loop { get => p.m_loop; set => p.m_loop = value; }
            public MinMaxCurve startLifetime { get => p.m_startLifetime; set => p.m_startLifetime = value.constant; }
            public MinMaxCurve startSpeed { get => p.m_startSpeed; set => p.m_startSpeed = value.constant; }
            public MinMaxCurve startSize { get => p.m_startSize; set => p.m_startSize = value.constant; }
            public MinMaxGradient startColor { get => p.m_startColor; set => p.m_startColor = value; }
            public float simulationSpeed { get => p.m_simulationSpeed; set => p.m_simulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => p.m_space; set => p.m_space = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem p; internal EmissionModule(ParticleSystem p) { this.p = p; }
            public bool enabled { get => p.m_emissionEnabled; set => p.m_emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => p.m_rate; set => p.m_rate = value.constant; }
        }
    }
    public class ParticleSystemRenderer : Renderer { }
    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> events) => 0;
    }

    public class TerrainData : Object
    {
        float[,] m_heights = new float[33, 33];
        public int heightmapResolution { get => m_heights.GetLength(0); set => m_heights = new float[value, value]; }
        public Vector3 size { get; set; } = new Vector3(1000, 600, 1000);
        public int alphamapResolution { get; set; } = 16;
        public int alphamapWidth => alphamapResolution;
        public int alphamapHeight => alphamapResolution;
        public int alphamapLayers => terrainLayers.Length;
        public TerrainLayer[] terrainLayers { get; set; } = new TerrainLayer[0];
        public Bounds bounds => new Bounds(size * 0.5f, size);
        public DetailPrototype[] detailPrototypes { get; set; } = new DetailPrototype[0];
        public float[,] GetHeights(int x, int y, int w, int h) { var r = new float[h, w]; for (int i = 0; i < h; i++) for (int j = 0; j < w; j++) r[i, j] = m_heights[y + i, x + j]; return r; }
        public void SetHeights(int x, int y, float[,] h) { for (int i = 0; i < h.GetLength(0); i++) for (int j = 0; j < h.GetLength(1); j++) m_heights[y + i, x + j] = h[i, j]; }
        public float GetHeight(int x, int y) => m_heights[y, x] * size.y;
        public float[,,] GetAlphamaps(int x, int y, int w, int h) => new float[h, w, Math.Max(1, alphamapLayers)];
        public void SetAlphamaps(int x, int y, float[,,] map) { }
    }
    public class DetailPrototype { public Texture2D prototypeTexture { get; set; } public GameObject prototype { get; set; } public bool usePrototypeMesh { get; set; } }
    public class TerrainLayer : Object { public Texture2D diffuseTexture { get; set; } public Vector2 tileSize { get; set; } = Vector2.one; }
    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain => FindObjectOfType<Terrain>();
        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
        public bool drawTreesAndFoliage { get; set; } = true;
        public static GameObject CreateTerrainGameObject(TerrainData data)
        {
            var go = new GameObject("Terrain");
            go.AddComponent<Terrain>().terrainData = data;
            go.AddComponent<TerrainCollider>().terrainData = data;
            return go;
        }
        public float SampleHeight(Vector3 p) => 0;
    }
    public class TerrainCollider : Collider { public TerrainData terrainData { get; set; } }

    public class Font : Object { }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : UnityEngine.Object { }
    public class AudioMixer : UnityEngine.Object { public bool SetFloat(string n, float v) => true; }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

}
