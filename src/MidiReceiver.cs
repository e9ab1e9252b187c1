using jp.kshoji.unity.midi.win32;
using UnityEngine;

/// <summary>
/// The MIDI keyboard's side of the game: takes the MIDI plugin's device and note events (raised on the
/// main thread) and hands them to LeftPanel (connection icon, velocity slider, keys held for the
/// C + E wait) and to car's note queue (sounds in the menus, notes in a level).
/// </summary>
public class MidiReceiver : MonoBehaviour
{
    void OnEnable()
    {
        MidiPlugin.Instance.DeviceAttached += device_attached;
        MidiPlugin.Instance.DeviceDetached += device_detached;
        MidiPlugin.Instance.NoteOnReceived += note_on;
        MidiPlugin.Instance.NoteOffReceived += note_off;
    }

    void OnDisable()
    {
        MidiPlugin.Instance.DeviceAttached -= device_attached;
        MidiPlugin.Instance.DeviceDetached -= device_detached;
        MidiPlugin.Instance.NoteOnReceived -= note_on;
        MidiPlugin.Instance.NoteOffReceived -= note_off;
    }

    void device_attached(string device_id, string device_name)
    {
        LeftPanel.register_midi_connection_status(true, device_name);
    }

    void device_detached(string device_id, string device_name)
    {
        LeftPanel.register_midi_connection_status(false, device_name);
    }

    void note_on(string device_id, int channel, int midi_num, int velocity)
    {
        LeftPanel.received_note_on_or_off_from_midi(midi_num, true, velocity);
        car.m_midi_note_event_queue.Enqueue(new MidiNoteEvent(midi_num, true, velocity));
    }

    void note_off(string device_id, int channel, int midi_num, int velocity)
    {
        LeftPanel.received_note_on_or_off_from_midi(midi_num, false, velocity);
        car.m_midi_note_event_queue.Enqueue(new MidiNoteEvent(midi_num, false, velocity));
    }
}
