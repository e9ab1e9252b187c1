// Stand-in for the Unity engine: MonoBehaviour lifecycle, coroutines, Invoke, Time and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && mb.m_awoken && gameObject.activeInHierarchy) { if (value) mb.DoEnable(); else mb.DoDisable(); }
            }
        }
        public bool isActiveAndEnabled => m_enabled && gameObject != null && gameObject.activeInHierarchy;
        internal virtual void OnEnableInternal() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_all = new List<MonoBehaviour>();
        internal bool m_awoken, m_enabledCalled, m_startCalled;
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        internal readonly List<(string method, float time, float repeat)> m_invokes = new List<(string, float, float)>();

        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return s_methods[(type, name)] = m;
        }
        internal object CallMessage(string name, object arg)
        {
            var m = FindMethod(GetType(), name);
            if (m == null) return null;
            object r;
            try { r = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            if (r is IEnumerator en) return StartCoroutine(en);
            return r;
        }
        internal void DoEnable()
        {
            if (m_enabledCalled) return;
            m_enabledCalled = true;
            if (!s_all.Contains(this)) s_all.Add(this);
            CallMessage("OnEnable", null);
        }
        internal void DoDisable()
        {
            if (!m_enabledCalled) return;
            m_enabledCalled = false;
            if (!gameObject.activeInHierarchy || m_destroyed) { StopAllCoroutines(); }
            CallMessage("OnDisable", null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!"); return null; }
            var c = new Coroutine(this, routine);
            m_coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
            => StartCoroutine((IEnumerator)FindMethod(GetType(), methodName).Invoke(this, FindMethod(GetType(), methodName).GetParameters().Length == 0 ? null : new[] { value }));
        public void StopCoroutine(Coroutine c) { if (c != null) { c.m_done = true; m_coroutines.Remove(c); } }
        public void StopCoroutine(IEnumerator e) { foreach (var c in m_coroutines.Where(c => c.m_stack.Contains(e)).ToArray()) StopCoroutine(c); }
        public void StopCoroutine(string methodName) { foreach (var c in m_coroutines.Where(c => c.m_method == methodName).ToArray()) StopCoroutine(c); }
        public void StopAllCoroutines() { foreach (var c in m_coroutines.ToArray()) StopCoroutine(c); }

        public void Invoke(string methodName, float time) => m_invokes.Add((methodName, Time.time + time, -1));
        public void CancelInvoke() => m_invokes.Clear();
        public void CancelInvoke(string methodName) => m_invokes.RemoveAll(i => i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
    /// <summary>
    /// In this stub a coroutine that yields this resumes at its owner's step on the next frame,
    /// while Unity resumes it at the end of the same frame, after rendering.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_p; public WaitUntil(Func<bool> predicate) { m_p = predicate; }
        public override bool keepWaiting => !m_p();
    }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
        internal void Complete() { isDone = true; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal readonly string m_method;
        internal bool m_done;
        internal int m_lastFrame = -1;
        object m_wait;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner; m_stack.Push(routine);
            m_method = routine.GetType().Name.Split('>')[0].TrimStart('<');
        }
        bool Waiting()
        {
            switch (m_wait)
            {
                case null: return false;
                case float until: return Time.time < until;
                case Coroutine c: return !c.m_done;
                case AsyncOperation op: return !op.isDone;
                case Func<bool> f: return f();
                default: return false;
            }
        }
        /// Runs the routine until its next yield; false once it is over.
        internal void Step()
        {
            if (m_done || m_lastFrame == Time.frameCount || Waiting()) return;
            m_lastFrame = Time.frameCount;
            m_wait = null;
            while (m_stack.Count > 0)
            {
                var e = m_stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); m_done = true; break; }
                if (m_done) return;
                if (!more) { m_stack.Pop(); continue; }
                object y = e.Current;
                switch (y)
                {
                    case WaitForSeconds w: m_wait = Time.time + w.m_seconds; return;
                    case CustomYieldInstruction cy: if (cy.keepWaiting) { m_wait = (Func<bool>)(() => cy.keepWaiting); return; } continue;
                    case IEnumerator nested: m_stack.Push(nested); continue;
                    case Coroutine c: m_wait = c; return;
                    case AsyncOperation op: m_wait = op; return;
                    default: return; // null, WaitForEndOfFrame, anything else: next frame
                }
            }
            m_done = true;
            m_owner.m_coroutines.Remove(this);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();
    }

    /// The engine's player loop: the start program and the tests run frames through it.
    public static class PlayerLoop
    {
        static readonly Queue<Action> s_mainThread = new Queue<Action>();
        /// Work handed over from other threads (web requests) runs at the start of the next frame.
        public static void Post(Action a) { lock (s_mainThread) s_mainThread.Enqueue(a); }

        /// The player quits: every script gets OnApplicationQuit, before the scene is unloaded.
        public static void Quit() { foreach (var m in MonoBehaviour.s_all.ToArray()) if (!m.m_destroyed) m.CallMessage("OnApplicationQuit", null); }

        public static void RunFrame(float deltaSeconds)
        {
            Time.deltaTime = deltaSeconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            while (true) { Action a; lock (s_mainThread) { if (s_mainThread.Count == 0) break; a = s_mainThread.Dequeue(); } a(); }
            Input.BeginFrame();
            var all = MonoBehaviour.s_all.ToArray();
            bool Live(MonoBehaviour m) => !m.m_destroyed && m.enabled && m.gameObject.activeInHierarchy;
            foreach (var m in all) if (Live(m) && !m.m_startCalled) { m.m_startCalled = true; m.CallMessage("Start", null); }
            // FixedUpdate runs exactly once per frame here, whatever the frame's deltaTime and
            // fixedDeltaTime are, while Unity calls it zero or more times per frame to keep a
            // fixed timestep.
            foreach (var m in all) if (Live(m) && m.m_startCalled) m.CallMessage("FixedUpdate", null);
            foreach (var m in all) if (Live(m) && m.m_startCalled) m.CallMessage("Update", null);
            foreach (var m in all)
            {
                if (m.m_destroyed || !m.gameObject.activeInHierarchy) continue;
                foreach (var inv in m.m_invokes.Where(i => i.time <= Time.time).ToArray())
                {
                    m.m_invokes.Remove(inv);
                    if (inv.repeat >= 0) m.m_invokes.Add((inv.method, inv.time + Math.Max(inv.repeat, 0.0001f), inv.repeat));
                    m.CallMessage(inv.method, null);
                }
                foreach (var c in m.m_coroutines.ToArray()) c.Step();
            }
            foreach (var m in all) if (Live(m) && m.m_startCalled) m.CallMessage("LateUpdate", null);
            GUI.drawn.Clear();
            // OnGUI is called once per frame here, while Unity calls it at least twice per frame,
            // once for the layout event and once for the repaint, plus once per input event.
            foreach (var m in all) if (Live(m) && m.m_startCalled) m.CallMessage("OnGUI", null);
            GUI.s_clicked = null;
            Scene.ProcessDestroys();
        }
    }
}
