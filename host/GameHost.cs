// The start: what the engine does when it loads the game's first scene, runs frames and passes on a user's input.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Assets.Code;
using System.Text;
using jp.kshoji.unity.midi.win32;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GameHost : IDisposable
{
    public const float FrameSeconds = 0.02f;
    readonly Stopwatch m_clock = Stopwatch.StartNew();
    double m_last;
    Servers.StandInServer m_gameServer, m_signInServer;
    GameObject m_pointed;
    const string MidiKeyboard = "MIDI keyboard";

    /// Starts the server stand-ins and loads the scene, with the saved data in dataFolder.
    public GameHost(string dataFolder, bool startServers = true)
    {
        Application.persistentDataPath = System.IO.Path.GetFullPath(dataFolder);
        System.IO.Directory.CreateDirectory(dataFolder);
        if (startServers)
        {
            m_gameServer = Servers.GameServerStandIn.Start();
            m_signInServer = Servers.SignInStandIn.Start(0, System.IO.Path.Combine(dataFolder, "SignInStandIn.json"));
        }
        try
        {
            UnityEngine.Scene.Clear();
            FreshStatics();
            UnityEngine.Scene.Load(() => GameScene.Build(m_signInServer?.Url));
        }
        catch { Dispose(); throw; }
        MidiPlugin.Instance.ConnectDevice(MidiKeyboard);
        Frame();
    }

    /// Each start is a new process: the game's static state begins afresh, also when tests start it again.
    static void FreshStatics()
    {
        var types = typeof(LevelManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToList();
        foreach (var t in types)
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        // a static initializer may read another type's statics: run again those that failed until all have run
        var pending = types.Where(t => t.TypeInitializer != null).ToList();
        for (int left = -1; pending.Count > 0 && pending.Count != left;)
        {
            left = pending.Count;
            pending = pending.Where(t => { try { Rerun(t.TypeInitializer)(); return false; } catch (Exception) { return true; } }).ToList();
        }
    }

    // a type initializer called as a plain method (reflection's Invoke does not run it twice)
    static Action Rerun(ConstructorInfo cctor)
    {
        var dm = new System.Reflection.Emit.DynamicMethod("rerun", null, Type.EmptyTypes, cctor.Module, true);
        var il = dm.GetILGenerator();
        il.Emit(System.Reflection.Emit.OpCodes.Call, cctor);
        il.Emit(System.Reflection.Emit.OpCodes.Ret);
        return (Action)dm.CreateDelegate(typeof(Action));
    }

    public void StopGameServer() { m_gameServer?.Stop(); m_gameServer = null; }

    /// One frame, with the time that really passed since the last one.
    public void Frame()
    {
        double now = m_clock.Elapsed.TotalSeconds;
        PlayerLoop.RunFrame((float)Math.Max(now - m_last, 0.001));
        m_last = now;
    }

    /// Runs frames in real time for the given seconds.
    public void Wait(double seconds)
    {
        var until = m_clock.Elapsed.TotalSeconds + seconds;
        do { System.Threading.Thread.Sleep((int)(FrameSeconds * 1000)); Frame(); } while (m_clock.Elapsed.TotalSeconds < until);
    }

    /// One input line: click, point, slide, type, key, wheel, note, release, midi, wait, show. Returns what it prints.
    public string Command(string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        string arg = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            case "click":
                string press = arg.EndsWith(" down") ? "down" : arg.EndsWith(" up") ? "up" : null;     // held: pointer down, later up and the click
                if (press != null) arg = arg.Substring(0, arg.Length - press.Length - 1);
                if (arg.StartsWith("GUI:")) { GUI.Click(arg.Substring(4)); break; }                      // an OnGUI button, by its label
                var go = Find(arg);
                if (go == null) return "no active object " + arg;
                if (press == "down") ExecuteEvents.PointerDown(go);
                else if (press == "up") ExecuteEvents.PointerUp(go);
                else ExecuteEvents.Click(go);
                break;
            case "point":
                var over = Find(arg);
                if (over == null) return "no active object " + arg;
                if (over != m_pointed) { if (m_pointed != null) ExecuteEvents.PointerExit(m_pointed); ExecuteEvents.PointerEnter(over); }
                m_pointed = over;
                break;
            case "slide":
                int at = arg.LastIndexOf(' ');
                var slider = at > 0 ? Find(arg.Substring(0, at))?.GetComponent<Slider>() : null;
                if (slider == null) return "no slider at " + arg;
                slider.value = float.Parse(arg.Substring(at + 1), System.Globalization.CultureInfo.InvariantCulture);   // as a drag sets it
                break;
            case "type":
                var sp = arg.Split(' ', 2);
                var field = GameObject.Find(sp[0]);
                if (field == null) return "no active object " + sp[0];
                var input = field.GetComponent<TMP_InputField>();
                if (input == null) return "no input field at " + sp[0];
                input.text = sp.Length > 1 ? sp[1] : "";
                break;
            case "key":
                var k = arg.Split(' ');
                var keys = k[0].Split('+').Select(Keyboard.current.Key).ToArray();     // "escape+digit0": pressed together
                if (k.Length > 1) foreach (var key in keys) key.Set(k[1] == "down");
                else { foreach (var key in keys) key.Set(true); Frame(); Frame(); foreach (var key in keys) key.Set(false); }
                break;
            case "wheel":     // Input.GetAxis("Mouse ScrollWheel") over the next frame
                Mouse.current.scroll.Set(new Vector2(0, float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)));
                Frame();
                Mouse.current.scroll.Set(Vector2.zero);
                break;
            case "note":
                var n = arg.Split(' ');
                MidiPlugin.Instance.NoteOn(int.Parse(n[0]), n.Length > 1 ? int.Parse(n[1]) : 100);
                break;
            case "release":
                MidiPlugin.Instance.NoteOff(int.Parse(arg));
                break;
            case "midi":      // the keyboard unplugged, or plugged in by its name (one that is in is unplugged a frame before)
                var plug = arg.Split(' ', 2);
                if (plug[0] != "off" && plug[0] != "on") return "midi off | midi on [name]";
                MidiPlugin.Instance.DisconnectDevice();
                if (plug[0] == "on") { Frame(); MidiPlugin.Instance.ConnectDevice(plug.Length > 1 ? plug[1] : MidiKeyboard); }
                break;
            case "wait":
                Wait(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "show":
                return Screen();
            default:
                return "unknown command: " + parts[0];
        }
        Frame();
        return "";
    }

    static GameObject Find(string path) => path.Contains("/#") ? NthChild(path) : GameObject.Find(path);

    /// "parent/#n": the n-th active child of parent (clones of one prefab share a name).
    static GameObject NthChild(string arg)
    {
        int i = arg.LastIndexOf("/#");
        var parent = GameObject.Find(arg.Substring(0, i));
        return parent == null || !int.TryParse(arg.Substring(i + 2), out int n) ? null
            : parent.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ElementAtOrDefault(n - 1)?.gameObject;
    }

    /// The screen as text: every active object, indented by depth, with what it shows.
    public static string Screen()
    {
        var sb = new StringBuilder();
        void Walk(Transform t, int depth)
        {
            if (!t.gameObject.activeSelf) return;
            var line = new StringBuilder(new string(' ', depth * 2) + t.name);
            foreach (var c in t.gameObject.GetComponents<Component>())
            {
                switch (c)
                {
                    case TMP_Text txt when txt.text != "": line.Append($" \"{txt.text.Replace("\n", "\\n")}\""); break;
                    case Text txt when txt.text != "": line.Append($" \"{txt.text.Replace("\n", "\\n")}\""); break;
                    case TMP_InputField f: line.Append($" [input \"{f.text}\"]"); break;
                    case Toggle tg: line.Append(tg.isOn ? " [on]" : " [off]"); break;
                    case Slider sl: line.Append($" [slider {sl.value}]"); break;
                    case Button b when !b.interactable: line.Append(" [disabled]"); break;
                    case Image img when img.sprite != null: line.Append($" [{img.sprite.name}]"); break;
                }
            }
            sb.AppendLine(line.ToString());
            foreach (Transform ch in t) Walk(ch, depth + 1);
        }
        foreach (var root in UnityEngine.Scene.AllObjects(false).Where(g => g.transform.parent == null).ToArray()) Walk(root.transform, 0);
        foreach (var drawn in GUI.drawn) sb.AppendLine($"GUI \"{drawn.Replace("\n", "\\n")}\"");   // what OnGUI drew last frame (the on-screen log)
        return sb.ToString();
    }

    public void Dispose()
    {
        PlayerLoop.Quit();
        UnityEngine.Scene.Clear();
        m_gameServer?.Stop();
        m_signInServer?.Stop();
    }
}
