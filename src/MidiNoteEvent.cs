/*
 * Holds one MIDI note-on or note-off event; velocity defaults to 0, and the quarter-note time
 * stays -1 until it is assigned.
 */
using UnityEngine;


public class MidiNoteEvent
{
    public int midi_num;
    public int velocity;
    public bool IsNoteOnEvent;

    public double time_from_start_in_quarters = -1;
    public MidiNoteEvent(int midi_num, bool IsNoteOnEvent, int velocity = 0)
    {
        this.midi_num = midi_num;
        this.IsNoteOnEvent = IsNoteOnEvent;
        this.velocity = velocity;
    }
}
