using Assets.Code;
using SuperSynth;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages the panels, which are its direct children. Only one panel is active at a time, and a
/// back history is kept.
/// </summary>
public class PanelsManager : MonoBehaviour
{
    public GameObject m_loading_panel;
    public static PanelsManager Instance;
    public GameObject m_piano_gobj;
    SuperSynthExample m_piano_script_obj;

    void Awake()
    {
        Instance = this;

        // If the piano object has no SuperSynthExample, MIDI key sounds are skipped entirely.
        m_piano_script_obj = m_piano_gobj.GetComponent<SuperSynthExample>();
    }

    // Start is called before the first frame update
    void Start()
    {
        try
        {
            m_loading_panel_static = m_loading_panel;

            bool first = true;
            // Only the first child starts active, so child order decides the opening panel.
            foreach (Transform child in transform)
            {
                m_panels.Add(child.gameObject);

                // panels should be set making sure only one panel is active at start, to indicate where to start and show near aspect ratio, especially in the editor.
                child.gameObject.SetActive(first);
                first = false;
            }
        }
        catch (System.Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("PanelsManager Start() ex=" + ex);
        }
    }

    void Update()
    {
        process_midi_keyboard_events_collected_just_sounds(car.m_midi_note_event_queue);
    }

    private void process_midi_keyboard_events_collected_just_sounds(ConcurrentQueue<MidiNoteEvent> midi_note_event_queue)
    {
        {
            if (m_piano_script_obj == null)
                return;
        }

        // A missing lowest-C value is replaced with 48, and that value is written back into the
        // game data.
        if (GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C <= 0)
        {
            Debug.LogWarning("lowest keyboard key midi num is not defined !!!");
            GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C = 48;
        }

        // Drains every queued MIDI event each frame, so notes are not spread across frames.
        while (!midi_note_event_queue.IsEmpty)
        {
            // This is useful to see whether we have a problem that the period in which this function processes the notes is less than incoming midi events     
            car.Debug_Log_if_value_is_big("Note event queue size=" + midi_note_event_queue.Count, midi_note_event_queue.Count, 7);

            if (!midi_note_event_queue.TryDequeue(out var midiNoteEvent))
                break;

            try
            {
                if (midiNoteEvent.IsNoteOnEvent)
                {
                    int velocity = midiNoteEvent.velocity;
                    // With sound off, note-on events are dropped, but note-off events still
                    // release notes.
                    if (!should_make_sound_when_key_pressed())
                    {
                        continue;
                    }

                    JPianoSounds.PlayNote(midiNoteEvent.midi_num, velocity);
                }
                else
                {
                    JPianoSounds.ReleaseNote(midiNoteEvent.midi_num);
                }
            }
            catch (System.Exception ex)
            {
                Assets.Code.JLogger.Instance.JDebug_Error($"process_midi_keyboard_events_collected_just_sounds or released IsNoteOnEvent={midiNoteEvent.IsNoteOnEvent} midi_num={midiNoteEvent.midi_num} ex=" + ex);
            }
        }
    }

    public bool should_make_sound_when_key_pressed()
    {
        return GameDataManager.m_game_data.make_piano_sound_when_connected_to_midi;
    }

    public static void go_to_prev_panel()
    {
        // An empty history falls back to a default panel.
        GameObject prev_panel = m_GoBack_history.Count > 0 ? m_GoBack_history.Pop() : null;
        if(prev_panel == null)
        {
            prev_panel = get_default_panel();
            if (prev_panel == null)
                return;
        }

        // Goes through the name-based overload, which does not push onto the history, so going
        // back does not add a new entry.
        switch_panels(prev_panel.name);
    }

	static GameObject get_default_panel()
	{
		// Fallback order is Character_Select, then Courses, then Title. The result may still be
		// null.
		GameObject default_panel = get_panel("Character_Select");
		if (default_panel != null)
			return default_panel;

		JLogger.Instance.JDebug_Error("Failed to find Character_Select needed to go back");

		default_panel = get_panel("Courses");
		if (default_panel != null)
			return default_panel;

		// If all else fails return the title panel
		default_panel = get_panel("Title");

		return default_panel;
	}

    public static void switch_panels(GameObject current_panel, GameObject target_panel)
    {
        J_sound_manager.play_sound("Simple Click Sound 5");

        if (target_panel == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("new_panel is null. Connect it from the inspector. coming from current_panel=" + current_panel.name);
            return;
        }

        target_panel.SetActive(true);

        // Hide current menu panel only after new panel of menu was openned, otherwise there will be a temporary black glichy empty view in the process switching panels
        if (current_panel != null)
        {
            current_panel.SetActive(false);
            // Only this two-panel overload records history, and only when a current panel is
            // given.
            m_GoBack_history.Push(current_panel);
        }
    }


    public static void switch_panels(string current_panel, string target_panel)
    {
        var current_panel_gobj = get_panel(current_panel);
        var target_panel_gobj = get_panel(target_panel);

        switch_panels(current_panel_gobj, target_panel_gobj);
    }

    public static void switch_panels(string target_panel)
    {
        var target_panel_gobj = PanelsManager.get_panel(target_panel);
        
        if (target_panel_gobj == null)
        {
            JLogger.Instance.JDebug_Error("switch_panels() did not find panel " + target_panel);
            return;
        }

        switch_panels(target_panel_gobj);
    }

    /// <summary>
    /// Deactivates every other panel and pushes no history. target_panel must not be null.
    /// </summary>
    public static void switch_panels(GameObject target_panel)
    {
        foreach (var gobj in Instance.m_panels)
        {
            if (gobj != target_panel)
            {
                gobj.SetActive(false);
            }
        }

        target_panel.SetActive(true);

        // Since GameObject.SetActive is not ending immediately when doing re-enabling, I am adding this workaround which aims to disable and then re-enable the Settings panel, effectively call OnEnable() again, THIS WHILE NOT CALLING ANY OUTSIDE UNITY EVENT
        // THAT CAN ILLUSTRATE THE FLICKERING I AM TRYING TO SOLVE
        // ALSO NOTICE THAT OnEnable() OF THE !!!!UPGRADED LEFT PANEL!!!! 
        // (WILL NOT BE CALLED, NOR OnDisable()) WHICH QUITE CURIOUS - HOWEVER I HAVE ADDED A BACKDOOR WITH LeftPanel.force_enable_after_panels_loaded()
        if (target_panel.name=="Settings")
        {
            target_panel.SetActive(false);
            target_panel.SetActive(true);
        }

        J_sound_manager.do_mouse_click();
    }

    public static GameObject get_panel(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        foreach (var gobj in Instance.m_panels)
        {
            // Names are compared case-insensitively, and the first match wins.
            if(string.Equals(gobj.name, name, System.StringComparison.OrdinalIgnoreCase))
                return gobj; 
        }
        return null;
	}

    // This is a hack to show the loading from one of my panels. There is a special loading panel which needs to be switched as current, and then moved to next panel.
    public static void switch_to_Loading_panel(GameObject current_panel, GameObject target_panel)
    {
        // The targets are stored even if no loading panel exists. In that case the panel does not
        // change.
        GameDataManager.panel_waiting_for_loading_to_complete = target_panel;
        GameDataManager.m_loading_panel_back_button_target_panel = current_panel;

        if(m_loading_panel_static!=null)
        {
            switch_panels(current_panel, m_loading_panel_static);
        }
    }

    List<GameObject> m_panels = new();                   // not including this gobj (Game_root), this is a list of all the panels
    public static Stack<GameObject> m_GoBack_history = new Stack<GameObject>(); // contains all former panels, only one instance is relevant, static is for convenience of easy access from here

    // As long as there is one loading panel is the game, we preserve a reference to it here as a static for easy access
    private static GameObject m_loading_panel_static = null; 
}
