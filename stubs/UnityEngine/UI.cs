// Stand-in for the Unity engine's UI: UnityEvent, UnityEngine.UI widgets, EventSystems, Canvas and IMGUI,
// as state holders (a Button keeps its onClick listeners, a Text its text). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public abstract class UnityEventBase { public int GetPersistentEventCount() => 0; }
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction a) => m_calls.Add(a);
        public void RemoveListener(UnityAction a) => m_calls.Remove(a);
        public void RemoveAllListeners() => m_calls.Clear();
        public int listenerCount => m_calls.Count;
        public void Invoke() { foreach (var c in m_calls.ToArray()) c(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => m_calls.Add(a);
        public void RemoveListener(UnityAction<T0> a) => m_calls.Remove(a);
        public void RemoveAllListeners() => m_calls.Clear();
        public int listenerCount => m_calls.Count;
        public void Invoke(T0 a) { foreach (var c in m_calls.ToArray()) c(a); }
    }
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> m_calls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> a) => m_calls.Add(a);
        public void RemoveListener(UnityAction<T0, T1> a) => m_calls.Remove(a);
        public void RemoveAllListeners() => m_calls.Clear();
        public void Invoke(T0 a, T1 b) { foreach (var c in m_calls.ToArray()) c(a, b); }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z); set => anchoredPosition = value; }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        public enum Axis { Horizontal, Vertical }
        public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
        internal override void CopyLayout(Transform o)
        {
            base.CopyLayout(o);
            if (o is RectTransform r) { anchoredPosition = r.anchoredPosition; sizeDelta = r.sizeDelta; anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; offsetMin = r.offsetMin; offsetMax = r.offsetMax; }
        }
    }
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) { localPoint = rect.InverseTransformPoint(screenPoint); return true; }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => true;
    }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1;
        public Canvas rootCanvas => GetComponentInParent<Canvas>();
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
    public class CanvasRenderer : Component { public void SetAlpha(float a) { } public float GetAlpha() => 1; public void SetColor(Color c) { } }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other?.fontSize ?? 0; richText = other?.richText ?? false; wordWrap = other?.wordWrap ?? false; }
        public int fontSize { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public Font font { get; set; }
    }
    public class GUIStyleState { public Color textColor { get; set; } public Texture2D background { get; set; } }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle textArea { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
    }
    public class GUILayoutOption { }
    public class TextEditor { public string text = ""; public void SelectAll() { } public void Copy() => GUIUtility.systemCopyBuffer = text; public void Paste() => text = GUIUtility.systemCopyBuffer; }
    public static class GUIUtility { public static string systemCopyBuffer { get; set; } = ""; }
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }
        /// The texts OnGUI drew in the last frame, in order (nothing is drawn): what the immediate-mode GUI shows.
        public static readonly List<string> drawn = new List<string>();
        public static bool Button(Rect r, string text) { drawn.Add(text); return false; }
        public static bool Button(Rect r, string text, GUIStyle s) => Button(r, text);
        public static string TextArea(Rect r, string text) { drawn.Add(text); return text; }
        public static string TextArea(Rect r, string text, GUIStyle s) => TextArea(r, text);
        public static void Label(Rect r, string text) => drawn.Add(text);
        public static void Label(Rect r, string text, GUIStyle s) => drawn.Add(text);
        public static void Box(Rect r, string text) => drawn.Add(text);
        public static void Box(Rect r, string text, GUIStyle s) => drawn.Add(text);
    }
    public static class GUILayout
    {
        public static void BeginArea(Rect r) { }
        public static void BeginArea(Rect r, GUIStyle s) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 p, params GUILayoutOption[] o) => p;
        public static Vector2 BeginScrollView(Vector2 p, GUIStyle s, params GUILayoutOption[] o) => p;
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] o) => GUI.drawn.Add(text);
        public static void Label(string text, GUIStyle s, params GUILayoutOption[] o) => GUI.drawn.Add(text);
        public static bool Button(string text, params GUILayoutOption[] o) => false;
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool e) => new GUILayoutOption();
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6, Scroll = 7, UpdateSelected = 8, Select = 9, Deselect = 10, Move = 11, InitializePotentialDrag = 12, BeginDrag = 13, EndDrag = 14, Submit = 15, Cancel = 16 }
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject { get; set; }
        public bool used { get; private set; }
        public void Use() => used = true;
    }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public int clickCount { get; set; } = 1;
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public int pointerId { get; set; }
    }
    public struct RaycastResult { public GameObject gameObject; }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour { public virtual bool IsActive() => isActiveAndEnabled; }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        public static EventSystem current { get => s_current ? s_current : (s_current = FindObjectOfType<EventSystem>()); set => s_current = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject go) => currentSelectedGameObject = go;
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int id) => false;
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

    /// What a user's pointer does to an object: the start program's click goes through here.
    public static class ExecuteEvents
    {
        public static void Click(GameObject go)
        {
            var data = new PointerEventData(EventSystem.current) { pointerPress = go, pointerEnter = go, pointerCurrentRaycast = new RaycastResult { gameObject = go } };
            foreach (var h in go.GetComponents<IPointerEnterHandler>()) Execute(() => h.OnPointerEnter(data));
            foreach (var h in go.GetComponents<IPointerDownHandler>()) Execute(() => h.OnPointerDown(data));
            foreach (var h in go.GetComponents<IPointerUpHandler>()) Execute(() => h.OnPointerUp(data));
            foreach (var h in go.GetComponents<IPointerClickHandler>()) Execute(() => h.OnPointerClick(data));
            foreach (var h in go.GetComponents<IPointerExitHandler>()) Execute(() => h.OnPointerExit(data));
        }

        // as Unity's event system: a handler's exception is logged and the input goes on
        static void Execute(Action handler)
        {
            try { handler(); }
            catch (Exception e) { Debug.LogException(e); }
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
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        public Canvas canvas => GetComponentInParent<Canvas>();
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
        public void CrossFadeColor(Color c, float duration, bool ignoreTimeScale, bool useAlpha) => color = c;
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
    }
    public class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => sprite; set => sprite = value; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get; set; } = 1;
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public bool preserveAspect { get; set; }
        public void SetNativeSize() { }
    }
    public class RawImage : MaskableGraphic { public Texture texture { get; set; } public Rect uvRect { get; set; } }
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray, selectedColor = Color.white, disabledColor = Color.gray, colorMultiplier = 1, fadeDuration = 0.1f };
    }
    public struct Navigation { public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 } public Mode mode; }
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Navigation navigation { get; set; }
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
        public Graphic graphic;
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
        public void RegisterToggle(Toggle t) => Register(t);
        public void UnregisterToggle(Toggle t) => Unregister(t);
        public bool AnyTogglesOn() => m_toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => m_toggles.Where(t => t.isOn);
        public void SetAllTogglesOff(bool sendCallback = true) { foreach (var t in m_toggles.ToArray()) if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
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
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float value { get => m_Value; set => Set(value, true); }
        public float normalizedValue { get => maxValue == minValue ? 0 : (m_Value - minValue) / (maxValue - minValue); set => this.value = minValue + value * (maxValue - minValue); }
        public void SetValueWithoutNotify(float v) => Set(v, false);
        void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, minValue, maxValue); if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v; if (notify) onValueChanged.Invoke(v);
        }
    }
    public class Scrollbar : Selectable { public float value { get; set; } public float size { get; set; } = 1; public UnityEvent<float> onValueChanged = new UnityEvent<float>(); }
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float verticalNormalizedPosition { get; set; } = 1;
        public float horizontalNormalizedPosition { get; set; }
        public Vector2 normalizedPosition { get; set; }
        public Vector2 velocity { get; set; }
        public float scrollSensitivity { get; set; } = 1;
        public Scrollbar verticalScrollbar { get; set; }
        public UnityEvent<Vector2> onValueChanged = new UnityEvent<Vector2>();
        public void StopMovement() => velocity = Vector2.zero;
    }
    public class InputField : Selectable
    {
        public string text { get; set; } = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }
    public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
    public class RectMask2D : UIBehaviour { }
    public class LayoutElement : UIBehaviour { public float preferredWidth { get; set; } = -1; public float preferredHeight { get; set; } = -1; public float minHeight { get; set; } = -1; public float minWidth { get; set; } = -1; public bool ignoreLayout { get; set; } public float flexibleWidth { get; set; } = -1; public float flexibleHeight { get; set; } = -1; }
    public class ContentSizeFitter : UIBehaviour { public enum FitMode { Unconstrained, MinSize, PreferredSize } public FitMode horizontalFit { get; set; } public FitMode verticalFit { get; set; } }
    public class LayoutGroup : UIBehaviour { public RectOffset padding { get; set; } = new RectOffset(); public TextAnchor childAlignment { get; set; } }
    public class RectOffset { public int left, right, top, bottom; public RectOffset() { } public RectOffset(int l, int r, int t, int b) { left = l; right = r; top = t; bottom = b; } }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing { get; set; } public bool childControlWidth { get; set; } public bool childControlHeight { get; set; } public bool childForceExpandWidth { get; set; } public bool childForceExpandHeight { get; set; } }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup { public Vector2 cellSize { get; set; } public Vector2 spacing { get; set; } }
    public class CanvasScaler : UIBehaviour { public Vector2 referenceResolution { get; set; } }
    public class GraphicRaycaster : UIBehaviour { }
    public class Outline : UIBehaviour { public Color effectColor { get; set; } public Vector2 effectDistance { get; set; } }
    public class Shadow : UIBehaviour { public Color effectColor { get; set; } }
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform r) { }
        public static void MarkLayoutForRebuild(RectTransform r) { }
    }
    public class Dropdown : Selectable
    {
        public class OptionData { public string text; public Sprite image; public OptionData() { } public OptionData(string t) { text = t; } }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public int value { get; set; }
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        public void AddOptions(List<string> o) => options.AddRange(o.Select(s => new OptionData(s)));
        public void ClearOptions() => options.Clear();
        public void RefreshShownValue() { }
    }
}
