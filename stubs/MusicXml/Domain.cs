// Replacement of the MusicXML library the game calls: the score model (namespace MusicXml.Domain),
// written from its callers (create_buildings*.cs, JMusic.cs, UnfoldScore.cs, JBezierNoteCurve.cs).
// Filled by MusicXml.MusicXmlParser.
using System;
using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Score
    {
        public List<Part> Parts = new List<Part>();
        public double Tenths;                          // <defaults><scaling><tenths>, 40 when absent
        public List<string> SoftwareName = new List<string>();
        public ulong SoftwareNameIdentifier;           // bit 0x2: a "ThinkTime" export (create_buildings.is_up_slur_curve)
        public int NumberOfScoreStaves;                // staves of all parts, numbered 1.. across parts

        // Set by the last GetScoreFromString, over the measures and staves the level plays.
        public static int Score_min_midi, Score_max_midi;
        public static Dictionary<int, ClefSign> ScoreStaff_ClefSign_dic = new Dictionary<int, ClefSign>();
        public static HashSet<int> Measures_with_ClefChange = new HashSet<int>();
        public static bool DoesHaveBeams;
    }

    public class Part
    {
        public List<Measure> Measures = new List<Measure>();
        public int FirstScoreStaff, LastScoreStaff;    // score-wide staff numbers, from 1
    }

    public class Measure
    {
        public int MeasureNumber;
        public MeasureAttributes Attributes;           // null when the measure has no <attributes>
        public List<MeasureElement> MeasureElements = new List<MeasureElement>();
        public List<MeasureWord> Words = new List<MeasureWord>();  // words no note of the measure took
        public HashSet<int> voices = new HashSet<int>();
        public bool RepeatForward;
        public int RepeatBackwardTimes;                // times the section is played; 0 = no backward repeat
        public List<int> RepeatEndingStart, RepaeatEndingEnd;      // ending numbers starting / closing here
        public List<int> RepeatCopyBelongTo;           // filled by UnfoldScore
        public bool IsLastRepeatCopy;

        public Measure() { }

        public Measure(Measure m)
        {
            MeasureNumber = m.MeasureNumber; Attributes = m.Attributes; MeasureElements = m.MeasureElements;
            Words = m.Words; voices = m.voices; RepeatForward = m.RepeatForward;
            RepeatBackwardTimes = m.RepeatBackwardTimes; RepeatEndingStart = m.RepeatEndingStart;
            RepaeatEndingEnd = m.RepaeatEndingEnd; RepeatCopyBelongTo = m.RepeatCopyBelongTo;
            IsLastRepeatCopy = m.IsLastRepeatCopy;
        }
    }

    public class MeasureAttributes
    {
        public int Divisions;                          // 0 when not given
        public Key Key;
        public Time Time;
        public List<Clef> Clef_list = new List<Clef>();
    }

    public class Key { public int Fifths; }

    public class Time
    {
        public int Beats;
        public string Mode;                            // the <beat-type> text; callers read it as the beat type
    }

    [Flags]
    public enum ClefSign { None = 0, G = 1, F = 2, C = 4 }

    public class Clef
    {
        public ClefSign Sign;
        public int Line;
        public int StaffNumber, ScoreStaffNumber;      // staff in the part / across the score
    }

    public enum MeasureElementType { Note, Backup, Forward }

    public class MeasureElement
    {
        public MeasureElementType Type;
        public object Element;                         // Note, Backup or Forward
    }

    public class Backup { public int Duration; }

    public class Forward { public int Duration; }

    public class Note
    {
        public enum StemDirection { undefined, Undefined = undefined, up, down }

        public Pitch Pitch;                            // null for rests
        public int Duration, MaxDuration;              // MaxDuration: the longest note of its chord
        public int Voice = 1, PartStaff = 1, ScoreStaff = 1;
        public string Type, Accidental;
        public StemDirection Stem;
        public bool DotElement, IsStaccato, IsStaccatoChord, IsHighestInChord, IsLowestInChord;
        public bool IsVisible = true, IsRest, IsChordTone;
        public Fingering FingerTip;
        public List<Slur> SlurList = new List<Slur>();
        public int Tied;                               // bits: 1 start, 2 stop, 4 continue, 8 let-ring
        public Clef Clef;                              // clef in force on its staff
        public List<Beam> BeamList = new List<Beam>();
        public List<MeasureWord> Words;
        public MeasureDynamic Dynamics;
        public int JJ_chord_index, JJ_notes_in_chord;  // index in its chord; chord size (0 = no chord)
    }

    public class Pitch
    {
        public char Step;
        public int Octave, Alter;
    }

    public enum FingerPlacement { top, above, below } // top: no placement given

    public class Fingering
    {
        public int FingerNumber;
        public FingerPlacement Placement;
        public Fingering(int fingerNumber, FingerPlacement placement) { FingerNumber = fingerNumber; Placement = placement; }
    }

    public class Slur
    {
        public int slur_number;
        public bool is_start;
        public string placement;
    }

    public enum BeamPhase { Begin, Continue, End, Forward_hook, Backward_hook }

    public class Beam
    {
        public int BeamNumber;
        public BeamPhase Phase;
    }

    public class MeasureWord
    {
        public string Word, halign, valign, placement;
        public float defaultX = float.MinValue, defaultY = float.MinValue;   // float.MinValue: not given
        public float relativeX = float.MinValue, relativeY = float.MinValue;
        public float fontSize;
        public int staff;                              // score staff
    }

    public class MeasureDynamic
    {
        public string Type, placement;                 // Type: "p", "mf", "ff", ...
        public float RelativeX = float.MinValue, RelativeY = float.MinValue;
        public int Staff;                              // score staff
    }
}
