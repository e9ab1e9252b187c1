using UnityEngine;
using UnityEngine.InputSystem;

namespace VirtualPiano
{
    /// <summary>
    /// Utility class for cross-platform input handling in the piano project
    /// </summary>
    public class PianoInputHandler : MonoBehaviour
    {
        // Singleton instance
        private static PianoInputHandler instance;

        // Input System actions
        private InputAction pointerPressAction;
        private bool isPointerDown = false;

        // Singleton access
        public static PianoInputHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    // Prefers an instance already in the scene; one is only created if none
                    // exists.
                    instance = FindFirstObjectByType<PianoInputHandler>();
                    if (instance == null)
                    {
                        GameObject go = new GameObject("PianoInputHandler");
                        instance = go.AddComponent<PianoInputHandler>();
                        DontDestroyOnLoad(go);
                    }
                }
                return instance;
            }
        }

        // Input events
        public static event System.Action OnGlobalPointerDown;
        public static event System.Action OnGlobalPointerUp;

        private void Awake()
        {
            // A second copy destroys itself so only one handler raises the global pointer events.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
            SetupInputSystem();
        }

        private void OnEnable()
        {
            pointerPressAction?.Enable();
        }

        private void OnDisable()
        {
            pointerPressAction?.Disable();
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
            pointerPressAction?.Dispose();
        }

        /// <summary>
        /// Events fire only on changes, so a held pointer raises one down and one up event.
        /// </summary>
        private void Update()
        {
            // Check pointer state each frame - works for all platforms
            if (pointerPressAction != null)
            {
                bool currentlyPressed = pointerPressAction.IsPressed();

                // Handle press start
                if (currentlyPressed && !isPointerDown)
                {
                    isPointerDown = true;
                    OnGlobalPointerDown?.Invoke();
                }
                // Handle press end
                else if (!currentlyPressed && isPointerDown)
                {
                    isPointerDown = false;
                    OnGlobalPointerUp?.Invoke();
                }
            }
        }

        /// <summary>
        /// Set up the Input System actions
        /// </summary>
        private void SetupInputSystem()
        {
            // Create primary pointer press action for any pointer device
            pointerPressAction = new InputAction("PointerPress", InputActionType.Button);

            // Mouse support
            pointerPressAction.AddBinding("<Mouse>/leftButton");

            // Touch support
            pointerPressAction.AddBinding("<Touchscreen>/primaryTouch/press");

            pointerPressAction.Enable();
        }

        /// <summary>
        /// Get the current pointer position (mouse or touch)
        /// </summary>
        public Vector2 GetPointerPosition()
        {
            Mouse mouse = Mouse.current;
            Touchscreen touch = Touchscreen.current;

            // Touch wins only while it is pressed; otherwise the mouse position is used, and zero
            // if neither device exists.
            if (touch != null && touch.primaryTouch.press.isPressed)
            {
                return touch.primaryTouch.position.ReadValue();
            }
            else if (mouse != null)
            {
                return mouse.position.ReadValue();
            }
            return Vector2.zero;
        }

        /// <summary>
        /// Check if any pointer is currently pressed down
        /// </summary>
        public bool IsPointerPressed()
        {
            return pointerPressAction != null && pointerPressAction.IsPressed();
        }
    }


    /// <summary>
    /// Integration component that turns virtual key presses into press/release note events
    /// </summary>
    public class VirtualPianoIntegration : MonoBehaviour
    {
        // Reference to the PianoKeyboard component
        public PianoKeyboard pianoKeyboard;

        private void Start()
        {
            // Subscribe to the key press events
            pianoKeyboard.OnKeyPressed += HandleKeyPressed;
            pianoKeyboard.OnKeyReleased += HandleKeyReleased;
        }

        private void HandleKeyPressed(Virtual2DPianoKeyInfo keyInfo)
        {
            create_press_release_event(keyInfo.SemitoneOffset, true);
        }

        private void HandleKeyReleased(Virtual2DPianoKeyInfo keyInfo)
        {
            create_press_release_event(keyInfo.SemitoneOffset, false);
        }
        private static void create_press_release_event(int SemitoneOffset, bool is_press_event)
        {
            // The key offset is taken from the C one octave above the lowest C, for example offset
            // 0 with lowest C at 36 gives MIDI note 48.
            int midi_number = SemitoneOffset + 12 + GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C;

            // While mouse clicks are paused the key still moves on screen, but no note event is
            // queued.
            if (Buttons_panel.m_pause_piano_mouse_clicks)
                return;

            MidiNoteEvent note_event = new MidiNoteEvent(midi_number, is_press_event, 128);
            car.m_midi_note_event_queue.Enqueue(note_event);
        }
    }
}
