/*
 * Listens to a PianoKeyboard's press and release events and mirrors them as UI text, a fading note
 * history and console logs, and can also drive the keyboard from code for tests. Start finds the
 * keyboard and subscribes both handlers, and OnDestroy removes them. Each event updates the
 * pressed-note list and press-time table first, then refreshes the displays that read them. Every
 * UI reference is optional: a null text field or history container only switches that output off.
 * The test methods call PressKey and ReleaseKey on the keyboard from coroutines on this component.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace VirtualPiano.Demo
{
    /// <summary>
    /// Demo controller for testing Virtual 2D Piano functionality
    /// Displays key press information in real-time
    /// </summary>
    public class PianoDemoController : MonoBehaviour
    {
        /// <summary>
        /// Resolved in Start if left empty: first from this GameObject, then from the first
        /// PianoKeyboard found in the scene.
        /// </summary>
        [Header("Piano Reference")]
        [SerializeField] private PianoKeyboard pianoKeyboard;
        
        [Header("UI Feedback (Optional)")]
        [SerializeField] private TextMeshProUGUI currentNoteText;
        [SerializeField] private TextMeshProUGUI pressedNotesText;
        [SerializeField] private Transform noteHistoryContainer;
        [SerializeField] private GameObject noteHistoryItemPrefab;
        
        [Header("Visual Settings")]
        [SerializeField] private bool showNoteHistory = true;
        /// <summary>
        /// Upper bound on live history objects; once the queue grows past it, the oldest items are
        /// destroyed first.
        /// </summary>
        [SerializeField] private int maxHistoryItems = 20;
        /// <summary>
        /// Total lifetime of the fade: half of it is spent waiting at full opacity and half fading.
        /// With 2 seconds, an item stays opaque for 1 s, then fades over 1 s.
        /// </summary>
        [SerializeField] private float historyFadeTime = 2f;
        
        [Header("Debug Options")]
        [SerializeField] private bool logToConsole = true;
        [SerializeField] private bool showMidiNumbers = true;
        
        /// <summary>
        /// Holds each held MIDI number once, in press order, which is the order the pressed-notes
        /// text lists them in.
        /// </summary>
        private List<int> currentlyPressedNotes = new List<int>();
        /// <summary>
        /// The history objects in creation order, so Dequeue always returns the oldest one.
        /// </summary>
        private Queue<GameObject> noteHistoryItems = new Queue<GameObject>();
        /// <summary>
        /// Time.time of the first press of each held note, read on release to compute the hold
        /// time.
        /// </summary>
        private Dictionary<int, float> notePressTimes = new Dictionary<int, float>();
        
        private void Start()
        {
            // Auto-find PianoKeyboard if not assigned
            if (pianoKeyboard == null)
            {
                pianoKeyboard = GetComponent<PianoKeyboard>();
                if (pianoKeyboard == null)
                {
                    pianoKeyboard = FindFirstObjectByType<PianoKeyboard>();
                }
            }
            
            // If every lookup fails, the method returns without subscribing, so no event will
            // reach this controller.
            if (pianoKeyboard == null)
            {
                Debug.LogError("PianoKeyboard not found! Please assign it in the inspector.");
                return;
            }
            
            // Subscribe to key events
            pianoKeyboard.OnKeyPressed += HandleKeyPressed;
            pianoKeyboard.OnKeyReleased += HandleKeyReleased;
            
            Debug.Log("Piano Demo Controller initialized. Ready to receive key events.");
        }
        
        /// <summary>
        /// Unsubscribing means the keyboard no longer holds delegates pointing at this destroyed
        /// controller.
        /// </summary>
        private void OnDestroy()
        {
            if (pianoKeyboard != null)
            {
                pianoKeyboard.OnKeyPressed -= HandleKeyPressed;
                pianoKeyboard.OnKeyReleased -= HandleKeyReleased;
            }
        }
        
        /// <summary>
        /// A press of a note that is already held is not added again, so its press time stays at
        /// the first press and the list keeps no duplicates.
        /// </summary>
        private void HandleKeyPressed(Virtual2DPianoKeyInfo keyInfo)
        {
            // Add to pressed notes if not already there
            if (!currentlyPressedNotes.Contains(keyInfo.MidiNoteNumber))
            {
                currentlyPressedNotes.Add(keyInfo.MidiNoteNumber);
                notePressTimes[keyInfo.MidiNoteNumber] = Time.time;
            }
            
            // Update current note display
            UpdateCurrentNoteDisplay(keyInfo, true);
            UpdatePressedNotesDisplay();
            
            // Add to history
            if (showNoteHistory)
            {
                AddToNoteHistory(keyInfo, true);
            }
            
            // Console logging
            if (logToConsole)
            {
                string message = $"Key Pressed: {keyInfo.NoteName}";
                if (showMidiNumbers)
                {
                    message += $" (MIDI: {keyInfo.MidiNoteNumber}) SemitoneOffset:{keyInfo.SemitoneOffset}";
                }
                Debug.Log(message);
            }
        }
        
        /// <summary>
        /// Removing the note before the display update matters: UpdateCurrentNoteDisplay checks the
        /// list count to decide whether to show "None". A release with no recorded press leaves the
        /// list unchanged and logs a hold time of 0.
        /// </summary>
        private void HandleKeyReleased(Virtual2DPianoKeyInfo keyInfo)
        {
            // Remove from pressed notes
            currentlyPressedNotes.Remove(keyInfo.MidiNoteNumber);

            float pressDuration = 0f;
            if (notePressTimes.TryGetValue(keyInfo.MidiNoteNumber, out float startTime))
            {
                // Example: pressed at 3.25 s and released at 4.00 s gives 0.75, logged as "0.75s".
                pressDuration = Time.time - startTime;
                notePressTimes.Remove(keyInfo.MidiNoteNumber);
            }
            
            // Update displays
            UpdateCurrentNoteDisplay(keyInfo, false);
            UpdatePressedNotesDisplay();
            
            // Add to history
            if (showNoteHistory)
            {
                AddToNoteHistory(keyInfo, false);
            }
            
            // Console logging
            if (logToConsole)
            {
                string message = $"Key Released: {keyInfo.NoteName}";
                if (showMidiNumbers)
                {
                    message += $" (MIDI: {keyInfo.MidiNoteNumber})";
                }
                message += $" - Hold time: {pressDuration:F2}s";
                Debug.Log(message);
            }
        }
        
        /// <summary>
        /// On a press the text shows the new note, in dark gray for a black key and light gray for
        /// a white key. On a release it is reset only when no notes remain, so while others are
        /// still held it keeps the last pressed name.
        /// </summary>
        private void UpdateCurrentNoteDisplay(Virtual2DPianoKeyInfo keyInfo, bool isPressed)
        {
            if (currentNoteText != null)
            {
                if (isPressed)
                {
                    currentNoteText.text = $"Current: {keyInfo.NoteName}";
                    currentNoteText.color = keyInfo.IsBlackKey ? 
                        new Color(0.2f, 0.2f, 0.2f) : new Color(0.8f, 0.8f, 0.8f);
                }
                else if (currentlyPressedNotes.Count == 0)
                {
                    currentNoteText.text = "Current: None";
                    currentNoteText.color = Color.gray;
                }
            }
        }
        
        private void UpdatePressedNotesDisplay()
        {
            if (pressedNotesText != null)
            {
                if (currentlyPressedNotes.Count == 0)
                {
                    pressedNotesText.text = "No notes pressed";
                }
                else
                {
                    string notesText = "Pressed: ";
                    // Names come from GetNoteNameFromMidi rather than from the event data, because
                    // only MIDI numbers are stored. Each name is followed by a space, so the text
                    // ends with one.
                    foreach (int midiNote in currentlyPressedNotes)
                    {
                        string noteName = GetNoteNameFromMidi(midiNote);
                        notesText += $"{noteName} ";
                    }
                    pressedNotesText.text = notesText;
                }
            }
        }
        
        /// <summary>
        /// Does nothing unless both the container and the prefab are set. The prefab's first
        /// TextMeshProUGUI child gets the text; without one the item is still queued and faded.
        /// </summary>
        private void AddToNoteHistory(Virtual2DPianoKeyInfo keyInfo, bool isPressed)
        {
            if (noteHistoryContainer == null || noteHistoryItemPrefab == null)
                return;
            
            // Create history item
            GameObject historyItem = Instantiate(noteHistoryItemPrefab, noteHistoryContainer);
            TextMeshProUGUI historyText = historyItem.GetComponentInChildren<TextMeshProUGUI>();
            
            if (historyText != null)
            {
                // A down arrow marks a press and an up arrow a release. Press entries are black or
                // white to match the key, and release entries are gray.
                string prefix = isPressed ? "▼" : "▲";
                historyText.text = $"{prefix} {keyInfo.NoteName}";
                historyText.color = isPressed ? 
                    (keyInfo.IsBlackKey ? Color.black : Color.white) : Color.gray;
            }
            
            // Add to queue
            noteHistoryItems.Enqueue(historyItem);
            
            // Remove old items if too many
            while (noteHistoryItems.Count > maxHistoryItems)
            {
                GameObject oldItem = noteHistoryItems.Dequeue();
                Destroy(oldItem);
            }
            
            // Start fade coroutine
            StartCoroutine(FadeHistoryItem(historyItem));
        }
        
        private IEnumerator FadeHistoryItem(GameObject item)
        {
            // A CanvasGroup is added when missing, so the alpha change covers the whole item,
            // children included.
            CanvasGroup canvasGroup = item.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = item.AddComponent<CanvasGroup>();
            }
            
            // Wait before fading
            yield return new WaitForSeconds(historyFadeTime * 0.5f);
            
            // Fade out
            float fadeTime = historyFadeTime * 0.5f;
            float elapsed = 0f;
            
            while (elapsed < fadeTime)
            {
                // The item may be destroyed by the queue limit while fading. Unity's null
                // comparison detects this and ends the coroutine.
                if (item == null)
                    yield break;
                elapsed += Time.deltaTime;
                // Alpha falls linearly. With fadeTime 1 s and elapsed 0.25 s, alpha is 0.75. The
                // final frame can overshoot below 0, which the set after the loop replaces with
                // exactly 0.
                canvasGroup.alpha = 1f - (elapsed / fadeTime);
                yield return null;
            }
            
            if (item != null)
            {
                canvasGroup.alpha = 0f;
            }
        }
        
        private string GetNoteNameFromMidi(int midiNote)
        {
            string[] noteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
            // Uses the numbering where MIDI 60 is octave 4. For 60: 60 / 12 - 1 = 4 and 60 % 12 =
            // 0, giving "C4". For 61 the index is 1, giving "C#4".
            int octave = (midiNote / 12) - 1;
            int noteIndex = midiNote % 12;
            return $"{noteNames[noteIndex]}{octave}";
        }
        
        #region Test Methods
        /// <summary>
        /// Test method to play a chord programmatically
        /// </summary>
        public void PlayChord(int[] midiNotes)
        {
            StartCoroutine(PlayChordSequence(midiNotes));
        }
        
        /// <summary>
        /// Presses and releases are staggered 0.02 s apart. For three notes, the presses span about
        /// 0.06 s, then the chord is held for 1 s before the releases start.
        /// </summary>
        private IEnumerator PlayChordSequence(int[] midiNotes)
        {
            // Press all notes in chord
            foreach (int note in midiNotes)
            {
                pianoKeyboard.PressKey(note);
                yield return new WaitForSeconds(0.02f); // Slight stagger for realistic chord
            }
            
            // Hold chord
            yield return new WaitForSeconds(1f);
            
            // Release all notes
            foreach (int note in midiNotes)
            {
                pianoKeyboard.ReleaseKey(note);
                yield return new WaitForSeconds(0.02f);
            }
        }
        
        /// <summary>
        /// Test method to play a sequence of notes
        /// </summary>
        public void PlaySequence(int[] midiNotes, float noteDuration = 0.5f, float gap = 0.1f)
        {
            StartCoroutine(PlaySequenceCoroutine(midiNotes, noteDuration, gap));
        }
        
        /// <summary>
        /// Each note takes noteDuration plus gap. For the C major scale test that is 8 × (0.3 +
        /// 0.05) = 2.8 s in total.
        /// </summary>
        private IEnumerator PlaySequenceCoroutine(int[] midiNotes, float noteDuration, float gap)
        {
            foreach (int note in midiNotes)
            {
                pianoKeyboard.PressKey(note);
                yield return new WaitForSeconds(noteDuration);
                pianoKeyboard.ReleaseKey(note);
                yield return new WaitForSeconds(gap);
            }
        }
        
        /// <summary>
        /// Example: Play C Major chord
        /// </summary>
        [ContextMenu("Test C Major Chord")]
        public void TestCMajorChord()
        {
            // C Major chord: C4, E4, G4
            int[] cMajor = { 60, 64, 67 };
            PlayChord(cMajor);
        }
        
        /// <summary>
        /// Example: Play C Major scale
        /// </summary>
        [ContextMenu("Test C Major Scale")]
        public void TestCMajorScale()
        {
            // C Major scale: C4 to C5
            int[] scale = { 60, 62, 64, 65, 67, 69, 71, 72 };
            PlaySequence(scale, 0.3f, 0.05f);
        }
        
        /// <summary>
        /// Example: Rapid note playing (glissando test)
        /// </summary>
        [ContextMenu("Test Glissando")]
        public void TestGlissando()
        {
            // Play all semitones rapidly
            int[] allNotes = new int[12];
            // Fills MIDI 60 through 71, the twelve semitones from C4 to B4. At 0.06 s per note the
            // run lasts about 0.72 s.
            for (int i = 0; i < 12; i++)
            {
                allNotes[i] = 60 + i; // C4 to B4
            }
            PlaySequence(allNotes, 0.05f, 0.01f);
        }
        #endregion
    }
}
