using Assets.Code;
using MusicXml.Domain;
using System.Collections.Generic;
using UnityEngine;

// Defines a note, its properties, colors and material
public class JNoteData
{
  public int measure_number = -1;
  public int voice = -1;
  public int part_staff = -1;
  public int score_staff = -1;
  public Note.StemDirection stem_direction = Note.StemDirection.Undefined;
  public int inferred_finger_number = -1;

  public JNoteData(double music_current_time_in_quarters, double duration_in_quarters, Note note1, int measure_number
  ,
  int note_number,

  List<MeasureWord> words,
  MeasureDynamic dynamics)
  {
    // Rests and notes without pitch stay invalid, and every other field keeps its default.
    if (note1 == null || note1.Pitch == null)
    {
      isValid = false;
      return;
    }

    note = note1;

    part_staff = note1.PartStaff;
    score_staff = note1.ScoreStaff;
    voice = note1.Voice;

    stem_direction = note1.Stem;
    this.measure_number = measure_number;
    force_dot = note1.DotElement;

    IsStaccato = note1.IsStaccato;

    Pitch pitch = note1.Pitch;
    note_letter = pitch.Step;
    note_alter = pitch.Alter;

    quarters_from_beginning = music_current_time_in_quarters;
    this.duration_in_quarters = duration_in_quarters;

    octave = pitch.Octave;

    // Step is the natural letter; Alter is applied after the table lookup.
    bool success = JMusic.m_NoteChar_to_num_0_11.TryGetValue(pitch.Step, out int value);
    if (!success)
    {
      isValid = false;
      return;
    }

    // MIDI numbering puts C of octave -1 at 0, e.g. C4 gives (4+1)*12 = 60.
    midi_number_without_alter = ((octave + 1) * 12) + value;

    // Alterations that cross B/C move the octave, e.g. B#3 gives value 0 in octave 4, MIDI 60, and
    // Cb4 gives value 11 in octave 3, MIDI 59.
    value += pitch.Alter;
    // Only one wrap in each direction is handled, so Alter must keep the value within -12..23.
    if (value >= 12)
    {
      value -= 12;
      octave++;
    }

    if (value < 0)
    {
      value += 12;
      octave--;
    }

    // The enum values must be 0..11 in the same order as the lookup table.
    note_letter_enum = (The12NotesEnum)value;
    this.note_number = note_number;

    midi_number = ((octave + 1) * 12) + value;


    // Finger numbers below 1 are ignored and fingering stays null.
    if (note1.FingerTip != null && note1.FingerTip.FingerNumber >= 1)
    {
      Fingering fingering1 = new Fingering(note1.FingerTip.FingerNumber, note1.FingerTip.Placement);
      this.fingering = fingering1;
    }

    SlurList = note1.SlurList;
    Tied = note1.Tied;
    this.words = words;
    this.dynamics = dynamics;

    isValid = true;
  }

  //Each note has a unique id. This is its timestamp.
  public int id;

  public The12NotesEnum note_letter_enum;
  public int note_number;


  public int octave;
  public char note_letter;

  // key(-1), white(0), jey(1, #, sostenido)
  public int note_alter;

  public double duration_in_quarters;

  public int piano_key_number_normalized;

  public Vector3 locationStart;
  public Vector3 locationEnd;

  public double quarters_from_beginning;

  public GameObject note_gobj;
  public GameObject stem_line;
  public List<GameObject> beam_line_gobj_list;
  public List<GameObject> leger_lines;

  public GameObject text_DoReMi;
  public GameObject text_CDE;

  public GameObject fruit_gobj;    // to make learning more interesting !

  public bool isValid;

  public int midi_number;
  public int midi_number_without_alter;

  public Fingering fingering;


  public bool force_dot;
  public bool IsStaccato;

  public List<Slur> SlurList;      // http://usermanuals.musicxml.net/MusicXMLDefinition/HTMLSource/ASlur.htm ... curve on top of notes
  public bool is_part_of_slur;

  public int Tied;    // 0 - hmm,  tiedtype values 1 and 2.  I think 1 is the start, 2 is the end, which means I should skip the note.

  public bool SkipBecauseOfTie;

  public bool letRing; // Let-ring: A note is allowed to ring past the end of its notated duration  http://usermanuals.musicxml.net/MusicXMLDefinition/HTMLSource/LetRing.htm
  public double letRing_max_length;

  // words to show on top of note
  public List<MeasureWord> words;

  // forte, pianos
  public MeasureDynamic dynamics;
  public bool dynamics_affect_both_staffs;

  public int note_volume;    // original volume 0-128
  public int note_volume127;     // 0-127

  public Note note;
}


/* My own data structure to define each note pitch from C=0 to B=11.
 * ex:  for note C4 note_num=0 but for D4 note_num=1, D#4=3, F5=5, etc
 */
public class JNotePitch
{
  public The12NotesEnum note_num;
  public int octave;
  public int octave_normalized;

  public int midi;

  public JNotePitch(The12NotesEnum note, int octave, int octave_normalized)
  {
    note_num = note;
    this.octave = octave;
    this.octave_normalized = octave_normalized;

    // Same MIDI formula as JNoteData, e.g. note 2 in octave 4 gives 62. The note is not wrapped,
    // so it must already be 0..11.
    midi = ((octave + 1) * 12) + (int)note;
  }
}


public class JMeasureData
{
  public double start_x;
  public double width_x;
  public double width_in_quarter_notes;

  public JMeasureData(double start_x, double width_x, double width_in_quarter_notes)
  {
    this.start_x = start_x;
    this.width_x = width_x;
    this.width_in_quarter_notes = width_in_quarter_notes;
  }
}
