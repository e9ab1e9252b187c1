// Stand-in for the Unity engine: Object, GameObject, Component, Transform and the scene they live in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Models a small scene graph in memory. Each object gets an increasing id and counts as equal
    /// to null once it is marked destroyed. A GameObject keeps its Transform as the first entry of
    /// its component list, and Transforms form the parent/child tree whose root objects sit in
    /// Scene's root list. Scene walks that tree depth-first, runs Awake and OnEnable or OnDisable
    /// as objects become active or inactive, queues and carries out destruction, and builds objects
    /// along slash-separated paths. It also fills unset serialized references with placeholder
    /// objects and clones object trees, remapping references inside the clone.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52 }
    public enum Space { World = 0, Self = 1 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        static int s_nextId;
        readonly int m_id = ++s_nextId;
        internal bool m_destroyed;
        string m_name = "";
        /// The assets (objects that are neither a GameObject nor a component) while they live: loaded or created.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Object, object> s_assets = new System.Runtime.CompilerServices.ConditionalWeakTable<Object, object>();
        public Object() { if (!(this is GameObject || this is Component)) s_assets.Add(this, null); }
        internal static IEnumerable<Object> LiveAssets() => s_assets.Select(a => a.Key).Where(o => o).ToArray();
        public virtual string name { get => m_name; set => m_name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_id;
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => o is null || o.m_destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && IsNull(this);
        public override int GetHashCode() => m_id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t <= 0f) Scene.s_pendingDestroy.Add(obj);
            else Scene.s_delayedDestroy.Add((Time.time + t, obj));
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Scene.DestroyNow(obj); }
        /// <summary>
        /// This stub does nothing here, and Scene.Clear still destroys the object with every other
        /// root. Unity keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Scene.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Scene.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        /// <summary>
        /// worldPositionStays is ignored, so the clone always keeps its local position, rotation
        /// and scale under the parent. Unity keeps the world position when this argument is true.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Scene.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Scene.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Scene.Clone(original, parent, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
            => Scene.AllObjects(includeInactive).SelectMany(g => typeof(T) == typeof(GameObject) ? new Object[] { g } : g.m_components.ToArray())
                    .OfType<T>().Where(o => o).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isPrefab;
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_components.Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            m_components[0].m_gameObject = this;
            Scene.s_roots.Add(this);
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && m_activeSelf && !m_isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This stub adds only a MeshFilter holding an empty Mesh named after the type and a
        /// MeshRenderer with a Material built from a null shader. Unity gives the object the
        /// shape's real mesh, the default material, and a collider that matches the primitive.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            return go;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            Scene.ActiveChanged(this, before);
        }

        public Component AddComponent(Type t)
        {
            if (t == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rt = new RectTransform(); rt.CopyFrom(transform);
                m_components[0] = rt; rt.m_gameObject = this; return rt;
            }
            var c = (Component)Activator.CreateInstance(t);
            c.m_gameObject = this;
            m_components.Add(c);
            if (activeInHierarchy && !Scene.s_loading) Scene.Awaken(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => m_components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.m_destroyed);
        public Component GetComponent(string type) => m_components.FirstOrDefault(c => c.GetType().Name == type && !c.m_destroyed);
        public T[] GetComponents<T>() => m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy && !(g.m_isPrefab && g.m_activeSelf)) return;
                list.AddRange(g.GetComponents<T>());
                foreach (var ch in g.transform.m_children.ToArray()) Walk(ch.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }
        /// <summary>
        /// includeInactive is ignored, and every ancestor is searched whether or not it is active.
        /// Unity skips components on inactive GameObjects unless includeInactive is true.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        /// Finds an active object by name or by path ("A/B/C"), as Unity does.
        public static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool rootOnly = path.StartsWith("/");
            var parts = path.Trim('/').Split('/');
            foreach (var go in Scene.AllObjects(false))
            {
                if (!go.activeInHierarchy) continue;
                Transform t = go.transform; int i = parts.Length - 1;
                while (i >= 0 && t != null && t.name == parts[i]) { t = t.parent; i--; }
                if (i < 0 && (!rootOnly || t == null)) return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public override string name { get => m_gameObject != null ? m_gameObject.name : base.name; set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => m_gameObject.GetComponent(t);
        public Component GetComponent(string t) => m_gameObject.GetComponent(t);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal virtual void CopyFrom(Transform o)
        {
            localPosition = o.localPosition; localRotation = o.localRotation; localScale = o.localScale;
            m_parent = o.m_parent; m_children.AddRange(o.m_children);
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(o)] = this;
            foreach (var c in m_children) c.m_parent = this;
        }

        internal virtual void CopyLayout(Transform o) { localPosition = o.localPosition; localRotation = o.localRotation; localScale = o.localScale; }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int i) => m_children[i];
        /// <summary>
        /// A Transform without a parent is left where it is. Unity reorders such a Transform among
        /// the scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int i) { var l = m_parent?.m_children; if (l == null) return; l.Remove(this); l.Insert(Math.Clamp(i, 0, l.Count), this); }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool before = gameObject.activeInHierarchy;
            if (m_parent != null) m_parent.m_children.Remove(this); else Scene.s_roots.Remove(gameObject);
            m_parent = p;
            if (p != null) { p.m_children.Add(this); gameObject.m_isPrefab = p.gameObject.m_isPrefab; }
            else if (!gameObject.m_isPrefab) Scene.s_roots.Add(gameObject);
            if (worldPositionStays)
            {
                rotation = wr; position = wp;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(D(ws.x, ps.x), D(ws.y, ps.y), D(ws.z, ps.z));
            }
            Scene.ActiveChanged(gameObject, before);
        }
        static float D(float a, float b) => b == 0 ? 0 : a / b;

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.m_children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(D(v.x, s.x), D(v.y, s.y), D(v.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space s) => Translate(new Vector3(x, y, z), s);
        public void Translate(Vector3 t, Space s) => position += s == Space.World ? t : TransformDirection(t);
        public void Rotate(Vector3 euler, Space s = Space.Self)
        {
            var q = Quaternion.Euler(euler);
            if (s == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space s = Space.Self) => Rotate(new Vector3(x, y, z), s);
        public void LookAt(Vector3 worldPosition) { var d = worldPosition - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d); }
    }

    /// The scene: roots, the frame loop's bookkeeping and the MonoBehaviour lifecycle.
    public static class Scene
    {
        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<Object> s_pendingDestroy = new List<Object>();
        internal static readonly List<(float, Object)> s_delayedDestroy = new List<(float, Object)>();

        public static IEnumerable<GameObject> AllObjects(bool includeInactive)
        {
            var stack = new Stack<Transform>();
            foreach (var r in s_roots.ToArray().Reverse()) stack.Push(r.transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.m_destroyed || t.gameObject.m_destroyed) continue;
                if (!includeInactive && !t.gameObject.activeSelf) continue;
                yield return t.gameObject;
                for (int i = t.m_children.Count - 1; i >= 0; i--) stack.Push(t.m_children[i]);
            }
        }

        internal static bool s_loading;
        /// Loads a scene as Unity does: the objects are made first, then Awake and OnEnable run on the active ones.
        public static void Load(Action build)
        {
            s_loading = true;
            try
            {
                build();
                foreach (var (c, leaveNull) in s_toFill) Fill(c, leaveNull);
            }
            finally { s_loading = false; s_toFill.Clear(); }
            foreach (var go in AllObjects(false).Where(g => g.activeInHierarchy).ToArray())
                foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed && go.activeInHierarchy) Awaken(c);
        }

        /// The object at a scene path, made with its parents along the path where they are missing.
        public static GameObject Path(string path)
        {
            Transform t = null;
            foreach (var part in path.Split('/'))
            {
                var next = t == null ? s_roots.FirstOrDefault(r => r.name == part)?.transform : t.Find(part);
                if (next == null) { next = NewChild(part, t).transform; }
                t = next;
            }
            return t.gameObject;
        }

        /// A new child object; under a UI object (RectTransform) it is a UI object too, as the editor makes it.
        static GameObject NewChild(string name, Transform parent)
        {
            var go = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// Adds a component at a scene path, its serialized references filled as a saved scene holds them.
        public static T Add<T>(string path, params string[] leaveNull) where T : Component
        {
            var go = Path(path);
            var c = go.GetComponent<T>() ?? go.AddComponent<T>();
            if (s_loading) s_toFill.Add((c, leaveNull)); else Fill(c, leaveNull);
            return c;
        }
        static readonly List<(Component, string[])> s_toFill = new List<(Component, string[])>();

        /// A serialized reference the scene would set and nobody set gets a blank placeholder of its type:
        /// a child object named after the field (a prefab, kept out of the scene, when the name says so).
        /// During a scene load this runs once the whole scene is built. A serialized list or array is never null.
        public static void Fill(Component c, params string[] leaveNull)
        {
            for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || f.IsInitOnly || leaveNull.Contains(f.Name)) continue;
                    if (f.GetValue(c) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(f.FieldType))
                    { f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType)); continue; }
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(c) is Object o && o) continue;
                    var v = Placeholder(f.FieldType, f.Name, c.transform);
                    if (v != null) f.SetValue(c, v);
                }
        }

        static bool IsSerializable(Type t)
        {
            var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
            return e.IsPrimitive || e.IsEnum || e == typeof(string) || typeof(Object).IsAssignableFrom(e) || e.IsDefined(typeof(SerializableAttribute), false);
        }

        static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>
        {
            { typeof(Renderer), typeof(MeshRenderer) }, { typeof(Collider), typeof(BoxCollider) }, { typeof(Behaviour), typeof(MonoBehaviour) },
        };

        static Object Placeholder(Type type, string name, Transform parent)
        {
            if (type == typeof(Object) || type.Assembly.GetName().Name == "Game") return null; // the game's own scripts: the scene wires them
            if (s_concrete.TryGetValue(type, out var concrete)) type = concrete;
            if (type.IsAbstract) type = type.Assembly.GetTypes().FirstOrDefault(x => type.IsAssignableFrom(x) && !x.IsAbstract);
            if (type == null) return null;
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                var asset = (Object)Activator.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            bool ui = type.Namespace != null && (type.Namespace.StartsWith("UnityEngine.UI") || type.Namespace == "TMPro") || type == typeof(RectTransform);
            bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            var go = ui ? new GameObject(name, typeof(RectTransform)) : NewChild(name, prefab ? null : parent);
            if (prefab) Prefabs.Make(go);
            else go.transform.SetParent(parent, false);
            if (type == typeof(GameObject)) return go;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            return go.AddComponent(type);
        }

        /// Unloads every object (a new scene, or between tests).
        public static void Clear()
        {
            foreach (var r in s_roots.ToArray()) DestroyNow(r);
            s_roots.Clear(); s_pendingDestroy.Clear(); s_delayedDestroy.Clear();
            MonoBehaviour.s_all.Clear();
        }

        internal static void Awaken(Component c)
        {
            if (c is MonoBehaviour mb && !mb.m_awoken)
            {
                mb.m_awoken = true;
                mb.CallMessage("Awake", null);
                if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.m_destroyed) mb.DoEnable();
            }
            else if (c is Behaviour b && b.enabled && !(c is MonoBehaviour)) b.OnEnableInternal();
        }

        internal static void ActiveChanged(GameObject go, bool before)
        {
            if (s_loading) return;
            bool now = go.activeInHierarchy;
            if (now == before) return;
            foreach (var c in Subtree(go).SelectMany(g => g.m_components).ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) { if (now && c is Behaviour b2) b2.OnEnableInternal(); continue; }
                if (now && !mb.gameObject.activeInHierarchy) continue;
                if (now) { if (!mb.m_awoken) Awaken(mb); else if (mb.enabled) mb.DoEnable(); }
                else if (mb.m_awoken && mb.enabled && mb.m_enabledCalled) mb.DoDisable();
            }
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.m_children.ToArray()) foreach (var g in Subtree(c.gameObject)) yield return g;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var ch in go.transform.m_children.ToArray()) DestroyNow(ch.gameObject);
                foreach (var c in go.m_components.ToArray()) DestroyComponent(c);
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                s_roots.Remove(go);
                go.m_destroyed = true;
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) { DestroyComponent(c); c.gameObject?.m_components.Remove(c); }
            else obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_enabledCalled) mb.DoDisable();
                mb.StopAllCoroutines(); mb.CancelInvoke();
                if (mb.m_awoken) mb.CallMessage("OnDestroy", null);
                MonoBehaviour.s_all.Remove(mb);
            }
            c.m_destroyed = true;
        }

        internal static void ProcessDestroys()
        {
            foreach (var d in s_delayedDestroy.Where(d => d.Item1 <= Time.time).ToArray()) { s_delayedDestroy.Remove(d); s_pendingDestroy.Add(d.Item2); }
            var list = s_pendingDestroy.ToArray(); s_pendingDestroy.Clear();
            foreach (var o in list) DestroyNow(o);
        }

        /// Instantiate: clones the object's tree and its components, remapping references inside the clone.
        internal static Object Clone(Object original, Transform parent, bool place, Vector3 pos, Quaternion rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject CloneGo(GameObject src, Transform p)
            {
                var dst = new GameObject(src.name) { tag = src.tag, layer = src.layer };
                dst.m_activeSelf = false;
                if (src.transform is RectTransform) dst.AddComponent<RectTransform>();
                map[src] = dst; map[src.transform] = dst.transform;
                if (p != null) { s_roots.Remove(dst); dst.transform.m_parent = p; p.m_children.Add(dst.transform); }
                foreach (var c in src.m_components.Skip(1))
                {
                    var nc = (Component)Activator.CreateInstance(c.GetType());
                    nc.m_gameObject = dst; dst.m_components.Add(nc); map[c] = nc;
                }
                foreach (var ch in src.transform.m_children) CloneGo(ch.gameObject, dst.transform);
                return dst;
            }
            var root = CloneGo(srcRoot, null);
            // Only a clone made from a GameObject gets the "(Clone)" suffix here. Unity appends it
            // to the cloned object's name also when a component is passed to Instantiate.
            if (original is GameObject) root.name = srcRoot.name + "(Clone)";
            foreach (var kv in map.Where(k => k.Key is Component).ToArray()) CopyFields((Component)kv.Key, (Component)kv.Value, map);
            root.transform.localPosition = srcRoot.transform.localPosition;
            root.transform.localRotation = srcRoot.transform.localRotation;
            root.transform.localScale = srcRoot.transform.localScale;
            if (parent != null) root.transform.SetParent(parent, place);
            if (place) { root.transform.position = pos; root.transform.rotation = rot; }
            foreach (var kv in map.Where(k => k.Key is GameObject).ToArray()) ((GameObject)kv.Value).m_activeSelf = ((GameObject)kv.Key).m_activeSelf;
            ActivateClone(root);
            return map[original];
        }

        static void ActivateClone(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            foreach (var go in Subtree(root).Where(x => x.activeInHierarchy).ToArray())
                foreach (var c in go.m_components.ToArray()) Awaken(c);
        }

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (!s_fields.TryGetValue(src.GetType(), out var fields))
            {
                var list = new List<FieldInfo>();
                bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
                for (var t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly && !engineType) continue;
                        bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                        bool engineField = t.Assembly == typeof(Object).Assembly;
                        if ((engineField || serialized) && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) || engineField) list.Add(f);
                    }
                s_fields[src.GetType()] = fields = list.ToArray();
            }
            if (src is Transform st) { ((Transform)dst).CopyLayout(st); return; }
            foreach (var f in fields)
            {
                if (f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Behaviour) && f.Name != "m_enabled") continue;
                f.SetValue(dst, Remap(f.GetValue(src), map));
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                return na;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) nl.Add(Remap(x, map));
                return nl;
            }
            return v;
        }
    }
}
