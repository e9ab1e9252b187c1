// Replacement of the MusicXML library the game calls: reads a partwise MusicXML text with System.Xml
// into the MusicXml.Domain model (only the members the game reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MusicXml.Domain;
using static MusicXml.Helpers.XmlRead;

namespace MusicXml
{
    public static class MusicXmlParser
    {
        /// <summary>
        /// measureStart/measureEnd: 1-based positions in a part, 0 = no limit. hands: the level's staff
        /// mask, tested as the game tests its staves (one bit a staff: staff 1 is bit 0, create_buildings.init_level),
        /// 0 = every staff. They only bound the statics: Score_min_midi/Score_max_midi count the notes
        /// of the range on those staves; ScoreStaff_ClefSign_dic and DoesHaveBeams the range on every
        /// staff. Every measure stays in the score: the game cuts the range itself (create_buildings.Fill_music_notes_from_part).
        /// </summary>
        public static Score GetScoreFromString(string xml, int hands, int measureStart, int measureEnd)
        {
            var doc = new XmlDocument();
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(xml), settings)) doc.Load(reader);
            XmlElement root = doc.DocumentElement;

            Score.Score_min_midi = 127; Score.Score_max_midi = 0; Score.DoesHaveBeams = false;
            Score.ScoreStaff_ClefSign_dic = new Dictionary<int, ClefSign>();
            Score.Measures_with_ClefChange = new HashSet<int>();

            var score = new Score { Tenths = Num(root, "defaults/scaling/tenths", 40) };
            foreach (XmlNode s in root.SelectNodes("identification/encoding/software")) score.SoftwareName.Add(s.InnerText);
            if (score.SoftwareName.Any(s => s.Contains("ThinkTime"))) score.SoftwareNameIdentifier |= 2;

            int nextStaff = 1;
            foreach (XmlElement partEl in root.SelectNodes("part"))
            {
                var part = new Part { FirstScoreStaff = nextStaff };
                int staves = 1;
                var clefs = new Dictionary<int, Clef>();                 // part staff -> clef in force
                var pending = new List<(object item, int staff)>();     // words/dynamics waiting for their note
                foreach (XmlElement m in partEl.SelectNodes("measure"))
                {
                    var measure = new Measure();
                    measure.MeasureNumber = int.TryParse(m.GetAttribute("number"), out int num) ? num
                        : part.Measures.Count == 0 ? 1 : part.Measures[part.Measures.Count - 1].MeasureNumber + 1;
                    int position = part.Measures.Count + 1;
                    bool inRange = (measureStart <= 0 || position >= measureStart) && (measureEnd <= 0 || position <= measureEnd);
                    List<Note> chord = null;

                    foreach (XmlNode el in m.ChildNodes)
                    {
                        switch (el.Name)
                        {
                            case "attributes":
                                var a = measure.Attributes ??= new MeasureAttributes();
                                a.Divisions = (int)Num(el, "divisions", a.Divisions);
                                if (el["key"] != null) a.Key = new Key { Fifths = (int)Num(el, "key/fifths", 0) };
                                if (el["time"] != null) a.Time = new Time { Beats = (int)Num(el, "time/beats", 0), Mode = Text(el, "time/beat-type") };
                                staves = Math.Max(staves, (int)Num(el, "staves", 1));
                                foreach (XmlElement c in el.SelectNodes("clef"))
                                {
                                    int staff = int.TryParse(c.GetAttribute("number"), out int n) ? n : 1;
                                    var clef = NewClef(Text(c, "sign"), (int)Num(c, "line", 0), staff, part.FirstScoreStaff);
                                    if (clefs.TryGetValue(staff, out Clef old) && old.Sign != clef.Sign)
                                        Score.Measures_with_ClefChange.Add(measure.MeasureNumber);
                                    clefs[staff] = clef;
                                    a.Clef_list.Add(clef);
                                }
                                break;

                            case "backup":
                            case "forward":
                                int d = (int)Num(el, "duration", 0);
                                measure.MeasureElements.Add(el.Name == "backup"
                                    ? new MeasureElement { Type = MeasureElementType.Backup, Element = new Backup { Duration = d } }
                                    : new MeasureElement { Type = MeasureElementType.Forward, Element = new Forward { Duration = d } });
                                break;

                            case "direction":
                                int dStaff = (int)Num(el, "staff", 0);            // 0: no <staff>, goes to any staff's note
                                int scoreStaff = part.FirstScoreStaff + Math.Max(dStaff, 1) - 1;
                                foreach (XmlElement w in el.SelectNodes("direction-type/words"))
                                    pending.Add((new MeasureWord
                                    {
                                        Word = w.InnerText, placement = Attr(el, "placement"), staff = scoreStaff,
                                        defaultX = Float(Attr(w, "default-x")), defaultY = Float(Attr(w, "default-y")),
                                        relativeX = Float(Attr(w, "relative-x")), relativeY = Float(Attr(w, "relative-y")),
                                        fontSize = Float(Attr(w, "font-size"), 0), halign = Attr(w, "halign"), valign = Attr(w, "valign")
                                    }, dStaff));
                                foreach (XmlElement dyn in el.SelectNodes("direction-type/dynamics"))
                                    pending.Add((NewDynamic(dyn, Attr(el, "placement"), scoreStaff), dStaff));
                                break;

                            case "barline":
                                if (el["repeat"] is XmlElement rep)
                                {
                                    if (rep.GetAttribute("direction") == "forward") measure.RepeatForward = true;
                                    else measure.RepeatBackwardTimes = (int)Float(Attr(rep, "times"), 2);
                                }
                                if (el["ending"] is XmlElement end)
                                {
                                    var numbers = end.GetAttribute("number").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                        .Select(x => int.TryParse(x.Trim('.'), out int v) ? v : 0).Where(v => v > 0).ToList();
                                    if (end.GetAttribute("type") == "start") measure.RepeatEndingStart = numbers;
                                    else measure.RepaeatEndingEnd = numbers;      // stop or discontinue
                                }
                                break;

                            case "note":
                                if (el["grace"] != null) break;                    // grace notes take no time: left out
                                var note = ReadNote(el, part.FirstScoreStaff, clefs);
                                staves = Math.Max(staves, note.PartStaff);
                                measure.voices.Add(note.Voice);
                                measure.MeasureElements.Add(new MeasureElement { Type = MeasureElementType.Note, Element = note });

                                if (!note.IsChordTone || chord == null) chord = new List<Note>();
                                chord.Add(note);
                                SetChord(chord);

                                if (note.Pitch != null && !note.IsRest && note.IsVisible)
                                {
                                    foreach (var p in pending.Where(p => p.staff == 0 || p.staff == note.PartStaff).ToList())
                                    {
                                        if (p.item is MeasureWord word) (note.Words ??= new List<MeasureWord>()).Add(word);
                                        else note.Dynamics ??= (MeasureDynamic)p.item;
                                        pending.Remove(p);
                                    }
                                    if (inRange && (hands <= 0 || (hands & (1 << (note.ScoreStaff - 1))) != 0))
                                    {
                                        int midi = Midi(note.Pitch);
                                        Score.Score_min_midi = Math.Min(Score.Score_min_midi, midi);
                                        Score.Score_max_midi = Math.Max(Score.Score_max_midi, midi);
                                    }
                                }
                                if (inRange)
                                {
                                    Score.ScoreStaff_ClefSign_dic.TryGetValue(note.ScoreStaff, out ClefSign signs);
                                    Score.ScoreStaff_ClefSign_dic[note.ScoreStaff] = signs | note.Clef.Sign;
                                    Score.DoesHaveBeams |= note.BeamList.Count > 0;
                                }
                                break;
                        }
                    }

                    // Words that found no note stay on the measure; dynamics wait for the next note.
                    foreach (var p in pending.Where(p => p.item is MeasureWord).ToList())
                    {
                        measure.Words.Add((MeasureWord)p.item);
                        pending.Remove(p);
                    }
                    part.Measures.Add(measure);
                }
                part.LastScoreStaff = part.FirstScoreStaff + staves - 1;
                nextStaff = part.LastScoreStaff + 1;
                score.Parts.Add(part);
            }
            score.NumberOfScoreStaves = nextStaff - 1;
            return score;
        }

        static Note ReadNote(XmlNode el, int firstScoreStaff, Dictionary<int, Clef> clefs)
        {
            var note = new Note
            {
                IsChordTone = el["chord"] != null,
                IsRest = el["rest"] != null,
                Voice = (int)Num(el, "voice", 1),
                PartStaff = (int)Num(el, "staff", 1),
                Type = Text(el, "type"),
                Accidental = Text(el, "accidental"),
                DotElement = el["dot"] != null,
                IsVisible = Attr(el, "print-object") != "no",
                IsStaccato = el.SelectSingleNode("notations/articulations/staccato") != null,
            };
            note.Duration = note.MaxDuration = (int)Num(el, "duration", 0);
            note.ScoreStaff = firstScoreStaff + note.PartStaff - 1;
            string stem = Text(el, "stem");
            note.Stem = stem == "up" ? Note.StemDirection.up : stem == "down" ? Note.StemDirection.down : Note.StemDirection.undefined;
            if (el["pitch"] is XmlElement p)
                note.Pitch = new Pitch { Step = char.ToUpperInvariant(Text(p, "step")[0]), Octave = (int)Num(p, "octave", 4), Alter = (int)Math.Round(Num(p, "alter", 0)) };
            if (!clefs.TryGetValue(note.PartStaff, out note.Clef))   // no clef given yet: treble
                note.Clef = clefs[note.PartStaff] = NewClef("G", 2, note.PartStaff, firstScoreStaff);

            foreach (XmlElement t in el.SelectNodes("tie|notations/tied"))
                note.Tied |= t.GetAttribute("type") switch { "start" => 1, "stop" => 2, "continue" => 4, "let-ring" => 8, _ => 0 };
            if ((note.Tied & 3) == 3) note.Tied = (note.Tied & ~3) | 4;   // stops one tie and starts the next: continue

            foreach (XmlElement s in el.SelectNodes("notations/slur"))
            {
                string type = s.GetAttribute("type");
                if (type != "start" && type != "stop") continue;
                var slur = new Slur { slur_number = (int)Float(Attr(s, "number"), 1), is_start = type == "start", placement = Attr(s, "placement") };
                note.SlurList.Insert(slur.is_start ? note.SlurList.Count : 0, slur);   // a stop before a start on one note
            }

            foreach (XmlElement b in el.SelectNodes("beam"))
                note.BeamList.Add(new Beam
                {
                    BeamNumber = (int)Float(Attr(b, "number"), 1),
                    Phase = b.InnerText.Trim() switch
                    {
                        "begin" => BeamPhase.Begin, "end" => BeamPhase.End, "forward hook" => BeamPhase.Forward_hook,
                        "backward hook" => BeamPhase.Backward_hook, _ => BeamPhase.Continue
                    }
                });

            if (el.SelectSingleNode("notations/technical/fingering") is XmlElement f)
            {
                string place = Attr(f, "placement");
                note.FingerTip = new Fingering(int.TryParse(f.InnerText.Trim(), out int finger) ? finger : 0,
                    place == "above" ? FingerPlacement.above : place == "below" ? FingerPlacement.below : FingerPlacement.top);
            }

            if (el.SelectSingleNode("notations/dynamics") is XmlElement dyn)
                note.Dynamics = NewDynamic(dyn, null, note.ScoreStaff);
            return note;
        }

        /// <summary>Chord members, the first note (no &lt;chord/&gt;) then its &lt;chord/&gt; notes.</summary>
        static void SetChord(List<Note> chord)
        {
            var pitches = chord.Where(n => n.Pitch != null).Select(n => Midi(n.Pitch)).ToList();
            for (int i = 0; i < chord.Count; i++)
            {
                Note n = chord[i];
                n.JJ_chord_index = i;
                n.JJ_notes_in_chord = chord.Count > 1 ? chord.Count : 0;
                n.MaxDuration = chord.Max(x => x.Duration);
                n.IsStaccatoChord = chord.Any(x => x.IsStaccato);
                n.IsHighestInChord = n.Pitch != null && Midi(n.Pitch) == pitches.Max();
                n.IsLowestInChord = n.Pitch != null && Midi(n.Pitch) == pitches.Min();
            }
        }

        static Clef NewClef(string sign, int line, int staff, int firstScoreStaff)
        {
            var s = sign == "G" ? ClefSign.G : sign == "F" ? ClefSign.F : sign == "C" ? ClefSign.C : ClefSign.None;
            if (line <= 0) line = s == ClefSign.F ? 4 : s == ClefSign.C ? 3 : 2;
            return new Clef { Sign = s, Line = line, StaffNumber = staff, ScoreStaffNumber = firstScoreStaff + staff - 1 };
        }

        static MeasureDynamic NewDynamic(XmlElement dyn, string placement, int scoreStaff) => new MeasureDynamic
        {
            Type = dyn.FirstChild is XmlElement e ? e.Name : null,
            placement = Attr(dyn, "placement") ?? placement,
            RelativeX = Float(Attr(dyn, "relative-x")), RelativeY = Float(Attr(dyn, "relative-y")),
            Staff = scoreStaff
        };

        /// <summary>MIDI number, C4 = 60.</summary>
        static int Midi(Pitch p) => (p.Octave + 1) * 12 + "C D EF G A B".IndexOf(p.Step) + p.Alter;
    }
}
