// Stand-in for the Unity engine's UI: UnityEvent, UnityEngine.UI widgets, EventSystems, Canvas and IMGUI,
// as state holders (a Button keeps its onClick listeners, a Text its text). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    /// <summary>
    /// Unity events, UI widgets, event-system input and the immediate-mode GUI kept as plain state:
    /// listeners are stored and called in the order they were added, widget values change through
    /// their setters, and pointer input reaches handler components through ExecuteEvents.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public abstract class UnityEventBase { }
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction a) => m_calls.Add(a);
        public void RemoveAllListeners() => m_calls.Clear();
        public void Invoke() { foreach (var c in m_calls.ToArray()) c(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => m_calls.Add(a);
        public void Invoke(T0 a) { foreach (var c in m_calls.ToArray()) c(a); }
    }
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> m_calls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> a) => m_calls.Add(a);
        public void Invoke(T0 a, T1 b) { foreach (var c in m_calls.ToArray()) c(a, b); }
    }
}

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Plain values here; in Unity, offsetMin and offsetMax are derived from anchoredPosition,
        /// sizeDelta and pivot, and setting them changes those values.
        /// </summary>
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        /// <summary>
        /// The size comes from sizeDelta alone; Unity adds the parent's size times (anchorMax −
        /// anchorMin), so stretched anchors give a different rect there.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        internal override void CopyLayout(Transform o)
        {
            base.CopyLayout(o);
            if (o is RectTransform r) { anchoredPosition = r.anchoredPosition; sizeDelta = r.sizeDelta; anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; offsetMin = r.offsetMin; offsetMax = r.offsetMax; }
        }
    }
    public class Canvas : Behaviour
    {
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only fontSize, richText and wordWrap; Unity's copy constructor copies the whole
        /// style.
        /// </summary>
        public GUIStyle(GUIStyle other) { fontSize = other?.fontSize ?? 0; richText = other?.richText ?? false; wordWrap = other?.wordWrap ?? false; }
        public int fontSize { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public Font font { get; set; }
    }
    public class GUIStyleState { public Color textColor { get; set; } public Texture2D background { get; set; } }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle textArea { get; set; } = new GUIStyle();
    }
    public class GUILayoutOption { }
    /// <summary>
    /// Replaces the whole text with the copy buffer; Unity's TextEditor inserts at the cursor.
    /// </summary>
    public class TextEditor { public string text = ""; public void Paste() => text = GUIUtility.systemCopyBuffer; }
    public static class GUIUtility { public static string systemCopyBuffer { get; set; } = ""; }
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        /// The texts OnGUI drew in the last frame, in order (nothing is drawn): what the immediate-mode GUI shows.
        public static readonly List<string> drawn = new List<string>();
        /// The label of the button a user clicked: GUI.Button returns true for it on the next OnGUI.
        internal static string s_clicked;
        public static void Click(string label) => s_clicked = label;
        public static bool Button(Rect r, string text) { drawn.Add(text); return text == s_clicked; }
        public static bool Button(Rect r, string text, GUIStyle s) => Button(r, text);
        /// <summary>
        /// Returns the given text unchanged; Unity returns the text as the user edited it.
        /// </summary>
        public static string TextArea(Rect r, string text) { drawn.Add(text); return text; }
        public static string TextArea(Rect r, string text, GUIStyle s) => TextArea(r, text);
    }
    public static class GUILayout
    {
        public static void BeginArea(Rect r, GUIStyle s) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 p, params GUILayoutOption[] o) => p;
        public static void EndScrollView() { }
        public static void Label(string text, GUIStyle s, params GUILayoutOption[] o) => GUI.drawn.Add(text);
        /// <summary>
        /// Always false here; Unity returns true when the button is clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] o) => false;
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16 }
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }
    public struct RaycastResult { public GameObject gameObject; }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour { public virtual bool IsActive() => isActiveAndEnabled; }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        /// <summary>
        /// Found on first use with FindObjectOfType and then cached; in Unity, the enabled
        /// EventSystem sets itself as current.
        /// </summary>
        public static EventSystem current { get => s_current ? s_current : (s_current = FindObjectOfType<EventSystem>()); set => s_current = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject go) => currentSelectedGameObject = go;
    }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public class TriggerEvent : UnityEngine.Events.UnityEvent<BaseEventData> { }
        public class Entry { public EventTriggerType eventID = EventTriggerType.PointerClick; public TriggerEvent callback = new TriggerEvent(); }
        [SerializeField] List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ??= new List<Entry>(); set => m_Delegates = value; }
        void Execute(EventTriggerType id, BaseEventData data) { foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback?.Invoke(data); }
        public virtual void OnPointerClick(PointerEventData d) => Execute(EventTriggerType.PointerClick, d);
        public virtual void OnPointerDown(PointerEventData d) => Execute(EventTriggerType.PointerDown, d);
        public virtual void OnPointerUp(PointerEventData d) => Execute(EventTriggerType.PointerUp, d);
        public virtual void OnPointerEnter(PointerEventData d) => Execute(EventTriggerType.PointerEnter, d);
        public virtual void OnPointerExit(PointerEventData d) => Execute(EventTriggerType.PointerExit, d);
    }

    /// What a user's pointer does to an object: the start program's click, press, release and pointing go through here.
    public static class ExecuteEvents
    {
        /// A click: the pointer comes over the object, presses, releases and leaves at once.
        public static void Click(GameObject go) { PointerEnter(go); PointerDown(go); PointerUp(go); PointerExit(go); }
        public static void PointerEnter(GameObject go) => Send<IPointerEnterHandler>(go, (h, d) => h.OnPointerEnter(d));
        public static void PointerExit(GameObject go) => Send<IPointerExitHandler>(go, (h, d) => h.OnPointerExit(d));
        public static void PointerDown(GameObject go) => Send<IPointerDownHandler>(go, (h, d) => h.OnPointerDown(d));
        /// The release, then the click on the object that was pressed.
        public static void PointerUp(GameObject go) { Send<IPointerUpHandler>(go, (h, d) => h.OnPointerUp(d)); Send<IPointerClickHandler>(go, (h, d) => h.OnPointerClick(d)); }

        static void Send<T>(GameObject go, Action<T, PointerEventData> handle)
        {
            var data = new PointerEventData(EventSystem.current) { pointerPress = go, pointerEnter = go, pointerCurrentRaycast = new RaycastResult { gameObject = go } };
            // Every component implementing T gets the event, whether enabled or not; Unity's
            // ExecuteEvents skips disabled behaviours.
            foreach (var h in go.GetComponents<T>())
            {
                // as Unity's event system: a handler's exception is logged and the input goes on
                try { handle(h, data); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Ignores CanvasGroup.interactable, which Unity's Selectable also checks.
        /// </summary>
        public bool IsInteractable() => interactable && isActiveAndEnabled;
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
        public virtual void OnPointerDown(PointerEventData d) { }
        public virtual void OnPointerUp(PointerEventData d) { }
        public virtual void OnPointerEnter(PointerEventData d) { }
        public virtual void OnPointerExit(PointerEventData d) { }
    }
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        public virtual void OnPointerClick(PointerEventData d) { if (IsInteractable()) m_OnClick.Invoke(); }
    }
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group { get => m_Group; set { m_Group?.Unregister(this); m_Group = value; m_Group?.Register(this); } }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool v) => Set(v, false);
        void Set(bool v, bool notify)
        {
            if (m_IsOn == v) return;
            m_IsOn = v;
            if (v && m_Group != null) m_Group.NotifyToggleOn(this, notify);
            if (notify) onValueChanged.Invoke(v);
        }
        public virtual void OnPointerClick(PointerEventData d) { if (IsInteractable() && !(m_IsOn && m_Group != null && !m_Group.allowSwitchOff)) isOn = !isOn; }
        void OnEnable() => m_Group?.Register(this);
    }
    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        internal void Register(Toggle t) { if (!m_toggles.Contains(t)) m_toggles.Add(t); }
        internal void Unregister(Toggle t) => m_toggles.Remove(t);
        internal void NotifyToggleOn(Toggle on, bool notify) { foreach (var t in m_toggles.ToArray()) if (t != on) { if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false); } }
        public IEnumerable<Toggle> ActiveToggles() => m_toggles.Where(t => t.isOn);
    }
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue { get; set; } = 0;
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public Direction direction { get; set; }
        public float value { get => m_Value; set => Set(value, true); }
        void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, minValue, maxValue); if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v; if (notify) onValueChanged.Invoke(v);
        }
    }
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        /// <summary>
        /// Plain values here: setting them moves no content and raises no onValueChanged, unlike
        /// Unity's ScrollRect.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1;
        public float horizontalNormalizedPosition { get; set; }
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();
    }
}
