using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace VirtualPiano
{
    /// <summary>
    /// The on-screen 2D piano. It builds its keys (Virtual2D_PianoKey) as its own children, from
    /// the lowest C up, and raises OnKeyPressed/OnKeyReleased when a key is pressed or released by
    /// the pointer or through PressKey/ReleaseKey.
    /// </summary>
    public class PianoKeyboard : MonoBehaviour
    {
        /// <summary>
        /// Same values as the game's global NoteNaming, so PianoButtons can cast one into the
        /// other. None (0) shows no names on the keys.
        /// </summary>
        public enum NoteNaming
        {
            None = 0,
            CDE,
            DoReMi
        }

        public static PianoKeyboard Instance;

        // Events
        public event System.Action<Virtual2DPianoKeyInfo> OnKeyPressed;
        public event System.Action<Virtual2DPianoKeyInfo> OnKeyReleased;

        [Header("Keyboard Range")]
        // The first key is a C and has SemitoneOffset 0. 60 to 72 (C4 to C5) is one octave and
        // the C above it, the upper 13 keys of the car's 25-key piano when its lowest C is 48.
        [SerializeField] private int m_lowest_C_midi_number = 60;
        [SerializeField] private int m_number_of_keys = 13;

        [Header("Key Size")]
        [SerializeField] private float m_white_key_width = 40f;
        [SerializeField] private float m_white_key_height = 160f;
        [SerializeField] private float m_black_key_width = 24f;
        [SerializeField] private float m_black_key_height = 100f;

        [Header("Key Colors")]
        [SerializeField] private Color m_white_key_color = Color.white;
        [SerializeField] private Color m_white_key_pressed_color = new Color(0.7f, 0.7f, 0.7f);
        [SerializeField] private Color m_black_key_color = Color.black;
        [SerializeField] private Color m_black_key_pressed_color = new Color(0.35f, 0.35f, 0.35f);
        [SerializeField] private Color m_highlight_color = Color.yellow;

        [Header("Key Animation")]
        [SerializeField] private float m_animation_duration = 0.1f;
        [SerializeField] private float m_press_depth = 5f;

        [Header("Note Names")]
        [SerializeField] private NoteNaming m_note_naming = NoteNaming.CDE;
        [SerializeField] private float m_note_label_font_size = 18f;

        internal static readonly string[] NOTE_NAMES_CDE = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        private static readonly string[] NOTE_NAMES_DoReMi = { "Do", "Do#", "Re", "Re#", "Mi", "Fa", "Fa#", "Sol", "Sol#", "La", "La#", "Si" };

        private Dictionary<int, Virtual2D_PianoKey> m_midi_key_dic = new Dictionary<int, Virtual2D_PianoKey>();

        private void Awake()
        {
            Instance = this;
            create_keys();
            set_piano_key_names(m_note_naming);
        }

        /// <summary>
        /// Creates one child per key, named after its note (e.g. "C4", "C#4"). White keys sit side
        /// by side, centred on the keyboard; a black key sits on the border between the white key
        /// before it and the next one, aligned to the top of the white keys. Only white keys get a
        /// note label, as on the car's 3D piano.
        /// </summary>
        private void create_keys()
        {
            int number_of_white_keys = 0;
            for (int i = 0; i < m_number_of_keys; i++)
            {
                if (!is_black_key(m_lowest_C_midi_number + i))
                    number_of_white_keys++;
            }
            float left_edge_x = -number_of_white_keys * m_white_key_width / 2f;
            float black_key_y = (m_white_key_height - m_black_key_height) / 2f;

            int white_keys_placed = 0;
            List<Virtual2D_PianoKey> keys = new List<Virtual2D_PianoKey>(m_number_of_keys);
            List<Virtual2DPianoKeyInfo> key_infos = new List<Virtual2DPianoKeyInfo>(m_number_of_keys);
            for (int semitone_offset = 0; semitone_offset < m_number_of_keys; semitone_offset++)
            {
                Virtual2DPianoKeyInfo key_info = new Virtual2DPianoKeyInfo(m_lowest_C_midi_number + semitone_offset, semitone_offset);

                GameObject key_gobj = new GameObject(key_info.NoteName, typeof(RectTransform));
                key_gobj.transform.SetParent(transform, false);
                RectTransform key_rect = key_gobj.GetComponent<RectTransform>();
                if (key_info.IsBlackKey)
                {
                    key_rect.sizeDelta = new Vector2(m_black_key_width, m_black_key_height);
                    key_rect.anchoredPosition = new Vector2(left_edge_x + white_keys_placed * m_white_key_width, black_key_y);
                }
                else
                {
                    key_rect.sizeDelta = new Vector2(m_white_key_width, m_white_key_height);
                    key_rect.anchoredPosition = new Vector2(left_edge_x + (white_keys_placed + 0.5f) * m_white_key_width, 0f);
                    white_keys_placed++;
                }

                // The Image goes on first: the key reads it in its Awake.
                key_gobj.AddComponent<Image>();
                keys.Add(key_gobj.AddComponent<Virtual2D_PianoKey>());
                key_infos.Add(key_info);
            }

            // Initialised only once all keys exist: Initialize moves a black key to the last
            // sibling, so the black keys end up after (drawn over) every white key.
            for (int i = 0; i < keys.Count; i++)
            {
                Virtual2D_PianoKey key = keys[i];
                Virtual2DPianoKeyInfo key_info = key_infos[i];
                if (key_info.IsBlackKey)
                {
                    key.Initialize(key_info, m_black_key_color, m_black_key_pressed_color, m_animation_duration, m_press_depth);
                }
                else
                {
                    key.Initialize(key_info, m_white_key_color, m_white_key_pressed_color, m_animation_duration, m_press_depth);
                    key.SetNoteLabelComponent(create_note_label(key.gameObject));
                }

                key.OnKeyInteraction += on_key_interaction;
                m_midi_key_dic[key_info.MidiNoteNumber] = key;
            }
        }

        private TextMeshProUGUI create_note_label(GameObject key_gobj)
        {
            GameObject label_gobj = new GameObject("NoteLabel", typeof(RectTransform));
            label_gobj.transform.SetParent(key_gobj.transform, false);
            RectTransform label_rect = label_gobj.GetComponent<RectTransform>();
            label_rect.sizeDelta = new Vector2(m_white_key_width, m_note_label_font_size * 1.5f);
            // Near the bottom of the key, where the fingers are.
            label_rect.anchoredPosition = new Vector2(0f, -m_white_key_height / 2f + m_note_label_font_size);

            TextMeshProUGUI label = label_gobj.AddComponent<TextMeshProUGUI>();
            label.fontSize = m_note_label_font_size;
            label.alignment = TextAlignmentOptions.Center;
            label.color = Color.black;
            label.raycastTarget = false;   // clicks go to the key under the label
            return label;
        }

        /// <summary>
        /// A pointer press or release on a key is reported as the keyboard's event. Enter and exit
        /// only change the key's look.
        /// </summary>
        private void on_key_interaction(Virtual2D_PianoKey key, Virtual2D_PianoKey.InteractionType interaction)
        {
            if (interaction == Virtual2D_PianoKey.InteractionType.PointerDown)
            {
                OnKeyPressed?.Invoke(key.m_KeyInfo);
            }
            else if (interaction == Virtual2D_PianoKey.InteractionType.PointerUp)
            {
                OnKeyReleased?.Invoke(key.m_KeyInfo);
            }
        }

        private static bool is_black_key(int midi_number)
        {
            return NOTE_NAMES_CDE[midi_number % 12].Length > 1;
        }

        /// <summary>
        /// null when the MIDI number is outside the keyboard.
        /// </summary>
        private Virtual2D_PianoKey get_key(int midi_number)
        {
            m_midi_key_dic.TryGetValue(midi_number, out Virtual2D_PianoKey key);
            return key;
        }

        /// <summary>
        /// Presses the key of this MIDI number as if the pointer did. Like the pointer, a key that
        /// is already down raises no second event; a number outside the keyboard is ignored.
        /// </summary>
        public void PressKey(int midi_number)
        {
            Virtual2D_PianoKey key = get_key(midi_number);
            if (key == null || key.m_IsPressed)
                return;

            key.ForcePress();
            OnKeyPressed?.Invoke(key.m_KeyInfo);
        }

        public void ReleaseKey(int midi_number)
        {
            Virtual2D_PianoKey key = get_key(midi_number);
            if (key == null || !key.m_IsPressed)
                return;

            key.ForceRelease();
            OnKeyReleased?.Invoke(key.m_KeyInfo);
        }

        /// <summary>
        /// Only shows the key down, e.g. for a note played on the MIDI keyboard, which the game
        /// already received: no event, so the note does not reach the game twice.
        /// </summary>
        public void PressKey_without_creating_an_event(int midi_number)
        {
            Virtual2D_PianoKey key = get_key(midi_number);
            if (key != null)
                key.ForcePress();
        }

        public void ReleaseKey_without_creating_an_event(int midi_number)
        {
            Virtual2D_PianoKey key = get_key(midi_number);
            if (key != null)
                key.ForceRelease();
        }

        /// <summary>
        /// Writes the note names on the white keys: C D E… or Do Re Mi…, or nothing for None.
        /// </summary>
        public void set_piano_key_names(NoteNaming note_naming)
        {
            m_note_naming = note_naming;
            foreach (Virtual2D_PianoKey key in m_midi_key_dic.Values)
            {
                int note_index = key.m_KeyInfo.MidiNoteNumber % 12;
                switch (note_naming)
                {
                    case NoteNaming.CDE:
                        key.SetNoteLabel(NOTE_NAMES_CDE[note_index]);
                        break;
                    case NoteNaming.DoReMi:
                        key.SetNoteLabel(NOTE_NAMES_DoReMi[note_index]);
                        break;
                    default:
                        key.SetNoteLabel("");
                        break;
                }
            }
        }

        /// <summary>
        /// Pulses the lowest C, the key the player presses to start.
        /// </summary>
        public void HighlightStartingKey()
        {
            Virtual2D_PianoKey key = get_key(m_lowest_C_midi_number);
            if (key != null)
                key.StartHighlightEffect(m_highlight_color);
        }

        public void StopHighlightingStartingKey()
        {
            Virtual2D_PianoKey key = get_key(m_lowest_C_midi_number);
            if (key != null)
                key.StopHighlightEffect();
        }
    }


    /// <summary>
    /// What a key of the on-screen piano is: its MIDI number, its distance in semitones from the
    /// keyboard's lowest C, its name with octave (MIDI 60 is "C4", 61 is "C#4") and its colour.
    /// </summary>
    public class Virtual2DPianoKeyInfo
    {
        public int MidiNoteNumber { get; private set; }
        public int SemitoneOffset { get; private set; }
        public string NoteName { get; private set; }
        public bool IsBlackKey { get; private set; }

        public Virtual2DPianoKeyInfo(int midiNoteNumber, int semitoneOffset)
        {
            MidiNoteNumber = midiNoteNumber;
            SemitoneOffset = semitoneOffset;
            string name = PianoKeyboard.NOTE_NAMES_CDE[midiNoteNumber % 12];
            NoteName = name + (midiNoteNumber / 12 - 1);
            IsBlackKey = name.Length > 1;
        }
    }
}
