/*
 * Turns compact level definitions for a piano practice game into MusicXML score text and packages
 * them as courses. create_basic_course walks a list of Level_data_simple entries, drops those that
 * fail is_level_def_legal, and has create_level pick one of three outputs: a stored score string
 * used as-is, a single treble part, or a two-part score when bass notes exist. Generated parts go
 * through generate_song, which uses create_song_measures to cut the flat note and duration lists
 * into 4/4 measures. create_measure then writes each measure's attributes and calls create_note
 * for every note string. All state is static: the placeholder templates, the duration-name table
 * and the predefined course lists are shared, and each builder fills its templates with
 * StringBuilder.Replace.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Assets.Code
{
    /// <summary>
    /// Static and internal, so nothing is instantiated and the templates and course lists are
    /// shared by the whole process. The public nested types and lists can only be reached from
    /// inside the same assembly.
    /// </summary>
    internal static class CourseGenerator
    {
        /// <summary>
        /// Tempo passed by most predefined levels. It is public so other code can use the same
        /// value, while the slow tempo below stays private to these lists.
        /// </summary>
        public const int DEFAULT_BPM_FOR_STARTING_LEVELS = 40;
        /// <summary>
        /// Half the default tempo, so each beat lasts twice as long. The very first level and the
        /// "slowly" variants use it.
        /// </summary>
        private const int SLOW_BPM_FOR_STARTING_LEVELS = 20;
        /// <summary>
        /// Full attribute block, written only in the first measure of each part. It holds divisions
        /// per quarter note, key as a count of fifths, time signature, and clef sign with its staff
        /// line. create_attributes fills every #placeholder#; StringBuilder.Replace replaces all
        /// occurrences of each.
        /// </summary>
        private const string FULL_ATTRIBUTES_TEMPLATE = @"
<attributes>
    <divisions>#divisions#</divisions>
    <key>
        <fifths>#fifths#</fifths>
    </key>
    <time>
        <beats>#beats#</beats>
        <beat-type>#beat-type#</beat-type>
    </time>
    <clef>
        <sign>#clef#</sign>
        <line>#clef_line#</line>
    </clef>
</attributes>";
        /// <summary>
        /// Reduced attribute block for every measure after the first. It restates only the
        /// divisions, so each measure carries its own duration scale while clef, key and time carry
        /// over from measure 1.
        /// </summary>
        private const string DIVISION_ATTRIBUTES_TEMPLATE = @"
<attributes>
    <divisions>#divisions#</divisions>
</attributes>";
        /// <summary>
        /// One pitched note. create_note_internal deletes the whole alter element when the
        /// alteration is zero and fills step, octave, duration and type. It replaces #finger_XML#
        /// with either nothing or a filled FINGER_TEMPLATE.
        /// </summary>
        private const string NOTE_TEMPLATE = @"
<note>
    <pitch>
        <step>#note_letter#</step>
        <alter>#alter#</alter>
        <octave>#octave#</octave>
    </pitch>
    <duration>#duration#</duration>
    <type>#duration_name#</type>
    #finger_XML#
</note>";
        /// <summary>
        /// MusicXML fingering nested in notations/technical. It is inserted into a note only when a
        /// finger from 1 to 5 was parsed from the note string.
        /// </summary>
        private const string FINGER_TEMPLATE = @"
        <notations>
          	<technical>
            	<fingering>#finger_number#</fingering>
            </technical>
        </notations>";
        /// <summary>
        /// Rest element used for every note string equal to exactly R. Only duration and type vary;
        /// the voice is fixed at 1.
        /// </summary>
        private const string REST_TEMPLATE = @"
        <note>
   <rest/>
   <duration>#duration#</duration>
   <voice>1</voice>
   <type>#duration_name#</type>
</note>";


        /// <summary>
        /// Header of a single-part score: XML declaration, MusicXML 4.0 partwise doctype and one
        /// part P1. The part element is still open at the end, so measures are appended after it
        /// and MusicXML_END_TEMPLATE must close it.
        /// </summary>
        private const string MusicXML_START_TEMPLATE = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""no""?>
<!DOCTYPE score-partwise PUBLIC ""-//Recordare//DTD MusicXML 4.0 Partwise//EN""  ""http://www.musicxml.org/dtds/partwise.dtd"">
<score-partwise version=""4.0"" >
  <part-list>
    <score-part id=""P1"">
      <part-name>Music</part-name>
    </score-part>
  </part-list>
  <part id=""P1"">";

        /// <summary>
        /// Closes the part opened by MusicXML_START_TEMPLATE and then the score root. It is
        /// appended after the last measure.
        /// </summary>
        private const string MusicXML_END_TEMPLATE = @"</part></score-partwise>";


        /// <summary>
        /// Whole two-part document: P1 for the treble-clef hand and P2 for the bass-clef hand.
        /// Unlike the single-part header, nothing is appended after it; each part's measure text
        /// replaces its own placeholder, so both parts must be built before substitution.
        /// </summary>
        private const string MusicXML_START_TEMPLATE_GRAND_CLEF = @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""no""?>
<!DOCTYPE score-partwise PUBLIC ""-//Recordare//DTD MusicXML 4.0 Partwise//EN""  ""http://www.musicxml.org/dtds/partwise.dtd"">
<score-partwise version=""4.0"" >
  <part-list>
    <score-part id=""P1"">
      <part-name>Right Hand</part-name>
    </score-part>
    <score-part id=""P2"">
      <part-name>Left Hand</part-name>
    </score-part>

  </part-list>
  <part id=""P1"">
    #RightHandContent# 
</part>
  <part id=""P2"">
#LeftHandContent# 
</part></score-partwise>";


        #region basic course predefine data
        /// <summary>
        /// Compact authoring form of one level. Either music_xml holds a finished score, or
        /// notes/durations describe the treble part, optionally with F_notes/F_durations for the
        /// bass part. A note string is a letter, an optional # or b, one octave digit and an
        /// optional -finger suffix (C4-1), or R for a rest. Durations are in divisions per quarter
        /// note, so with divisions 1 a value of 2 is a half note.
        /// </summary>
        public class Level_data_simple
        {
            public string title;
            public string description;
            /// <summary>
            /// Number of 4/4 measures to emit. Zero or negative plays the note list once and cuts
            /// measures as the durations add up. A positive count loops the list until exactly that
            /// many measures are filled.
            /// </summary>
            public int num_of_measures;
            public List<string> notes;
            public List<int> durations;
            /// <summary>
            /// When not blank, the level passes validation without note lists, and this text
            /// becomes the level's Xml unchanged.
            /// </summary>
            public string music_xml;

            /// <summary>
            /// Tempo handed to Level_data. The initializers here only take effect for constructors
            /// that do not assign these fields.
            /// </summary>
            public int bpm = 60;
            /// <summary>
            /// Units per quarter note for the durations list. A 4/4 measure holds 4 * divisions
            /// units, for example 8 when divisions is 2.
            /// </summary>
            public int divisions = 1;

            /// <summary>
            /// Bass-clef part. When null or empty the level is generated as a single treble part,
            /// and these lists are never read.
            /// </summary>
            public List<string> F_notes;
            public List<int> F_durations;
            /// <summary>
            /// Passed through create_level. The two-part path reads it only when the treble part
            /// yields no measures and it falls back to a bass-only score.
            /// </summary>
            public int F_divisions = 1;

            /// <summary>
            /// Optional video arrays forwarded unchanged to Level_data. Constructors that do not
            /// take them leave them null.
            /// </summary>
            public Video_data[] StartVideos;
            public Video_data[] EndVideos;

            /// <summary>
            /// Base constructor for a treble-only level; the other note-list constructors chain to
            /// it. music_xml stays null, so create_level generates the score from the lists.
            /// </summary>
            public Level_data_simple(string title, string description,
                   List<string> notes, List<int> durations, int bpm, int divisions = 1, int num_of_measures = -1)
            {
                this.title = title;
                this.description = description;
                this.num_of_measures = num_of_measures;
                this.notes = notes;
                this.durations = durations;
                this.bpm = bpm;
                this.divisions = divisions;
            }
            /// <summary>
            /// Adds both start and end videos on top of the base constructor.
            /// </summary>
            public Level_data_simple(string title, string description,
                  List<string> notes, List<int> durations, int bpm, Video_data[] StartVideos, Video_data[] EndVideos, int divisions = 1, int num_of_measures = -1) :
                  this(title, description, notes, durations, bpm, divisions, num_of_measures)

            {
                this.StartVideos = StartVideos;
                this.EndVideos = EndVideos;
            }
            /// <summary>
            /// The trailing params array becomes StartVideos and EndVideos stays null. The first
            /// basic level binds here by listing three Video_data values after its named arguments.
            /// Calls that pass no videos bind to the first constructor instead, because C# prefers
            /// a candidate that applies without expanding params, so StartVideos stays null for
            /// them.
            /// </summary>
            public Level_data_simple(string title, string description,
                List<string> notes, List<int> durations, int bpm, int divisions = 1, int num_of_measures = -1, params Video_data[] StartVideos) :
                this(title, description, notes, durations, bpm, divisions, num_of_measures)
            {
                this.StartVideos = StartVideos;
            }

            /// <summary>
            /// For a level given as a finished MusicXML string. Notes and durations stay null and
            /// num_of_measures keeps its default of zero. That is harmless because
            /// is_level_def_legal and create_level both look at music_xml first.
            /// </summary>
            public Level_data_simple(string title, string description, string music_xml, int bpm = 60)
            {
                this.title = title;
                this.description = description;
                this.music_xml = music_xml;
                this.bpm = bpm;
            }

            /// <summary>
            /// Two-hand constructor: the first lists drive the treble part, the F_ lists the bass
            /// part. num_of_measures applies to both parts, so with a positive count both loop to
            /// the same number of measures.
            /// </summary>
            public Level_data_simple(string title, string description,
                List<string> notes, List<int> durations, int bpm, int divisions,
                List<string> F_notes, List<int> F_durations, int F_divisions = 1, int num_of_measures = -1) :
                this(title, description, notes, durations, bpm, divisions, num_of_measures)
            {
                this.F_notes = F_notes;
                this.F_durations = F_durations;
                this.F_divisions = F_divisions;
            }
        }

        /// <summary>
        /// One generated measure: the notes that fit in it, their matching durations, and the
        /// divisions used to write those durations. generate_song gives every measure of a part the
        /// same divisions.
        /// </summary>
        public class MeasureNotes
        {
            public List<string> notes_list;
            public List<int> duration_list;
            public int divisions;
        }

        /// <summary>
        /// Values for the full attribute block of a part's first measure: key as fifths, time
        /// signature as beats over beat_type, and a clef sign with the staff line it sits on.
        /// </summary>
        public class MeasureAttributes
        {
            public int fifths;
            public int beats = 4;
            public int beat_type = 4;
            public string clef = "G";
            public int clef_line = 2;           

            public MeasureAttributes(int _fifths, int _beats, int _beat_type, string _clef)
            {
                fifths = _fifths;
                beats = _beats;
                beat_type = _beat_type;
                clef = _clef;

                if (clef == "F")
                {
                    clef_line = 4;
                }
                else if (clef == "G")
                {
                    clef_line = 2;
                }
            }
        }

        #endregion


        #region notes constants data
        /// <summary>
        /// Duration names from shortest to longest. get_duration_name pairs index 13 (maxima) with
        /// 32 quarter notes and halves the threshold at each step down. So index 10 is whole (4
        /// quarters), 8 is quarter (1), 7 is eighth (0.5), and index 0 is 1/256 of a quarter.
        /// </summary>
        static string[] NOTE_DURATION_NAMES = new string[]
        {
            "1024th", "512th", "256th",
            "128th",  "64th",  "32th",
            "16th", "eighth", "quarter",
            "half", "whole", "breve",
            "long", "maxima"
        };

        #endregion


        #region predefine courses



        /// <summary>
        /// Treble-only course, compiled in list order by create_basic_course. With divisions 1 each
        /// duration counts quarter notes. The "second note" entry has durations 2,2,2,2, so each
        /// 4-quarter measure holds two notes, and num_of_measures 6 loops the four-note pattern
        /// three times. Entries with -1 play their list once; the 26-note entries whose durations
        /// sum to 32 quarters fill exactly 8 measures. The stored-score entry has measures with
        /// divisions 2 holding 3 + 1 + 4 = 8 units, again four quarters.
        /// </summary>
        public static List<Level_data_simple> m_basic_course_definition =
            new List<Level_data_simple>()
            {

                new Level_data_simple("Learn how to shoot the notes",
                      @"When the blue bar gets close to the note, the note will turn green and the blue bar will turn red.
This is when you can shoot the note. Press the @@C note on your keybord",

                         new List<string> { "C4-1", "R", "C4-1", "R",},

                         new List<int> { 1, 1, 1, 1 },
// slow beat at the beggining
                         SLOW_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 3, 
                         new Video_data("PlayLevel1.mp4" , "How to play level 1"),
                         new Video_data("FindingMiddleC.mp4" , "Finding Middle @@C"),
                         new Video_data("How to play PianoPatrol.mp4" , "How to play part 2")   ),

                new Level_data_simple( "Shoot 4 @@C notes", @"Now a bit faster. When shooting a note, hold the key down till it is almost time to play the next note. When you release the note the missile explodes. If you hold the note and release it at the right time according to the music notes (quarter of a note , half a note, full note etc) then you get some extra coins)",
                         new List<string> { "C4-1", "C4-1", "C4-1", "C4-1",},
                         new List<int> { 2, 2, 2, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "Last lesson before we start","Hit the @@C note. This time it is going to be faster !",

                         new List<string> { "C4-1", "C4-1", "C4-1"},
                         new List<int> { 1, 2, 1},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 4),


     
                new Level_data_simple("The second note @@D",
                      "Two notes @@C and @@D", 

                         new List<string> { "C4-1", "D4-2", "D4-2","C4-1"},
                         new List<int> { 2, 2, 2, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),


                new Level_data_simple( "@@D with no numbering","Two notes @@C and @@D", new List<string> { "C4-1", "D4", "D4","C4-1"},

                         new List<int> { 2, 2, 2, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),


                new Level_data_simple("Lets practice @@D","Two notes @@C and @@D a bit faster.", new List<string> { "C4-1", "D4-2", "C4-1", "D4-2", "D4-2","C4-1", "C4-1", "D4-2", "C4-1"},
                         new List<int> { 1, 2, 1, 1,1, 1, 1, 2, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 4),


                new Level_data_simple("Lets practice @@D with no numbering","Two notes @@C and @@D a bit faster.", new List<string> { "C4-1", "D4", "C4", "D4", "D4","C4", "C4", "D4", "C4"},
                         new List<int> { 1, 2, 1, 1,1, 1, 1, 2, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 4),


                new Level_data_simple( "@@D, Long practice", "Two notes @@C and @@D a bit faster and longer.", new List<string> { "C4-1", "D4", "D4", "C4", "D4","C4", "C4", "D4", "C4"},
                         new List<int> { 1, 2, 1, 1,1, 1, 1, 2, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),


                new Level_data_simple("The third note @@E",
                      "Three notes @@C, @@D and @@E", 

                         new List<string> { "C4-1", "D4-2", "E4-3", "D4-2"},
                         new List<int> { 2, 2, 2, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),


                new Level_data_simple( "Practice @@E part 2",
                    "Three notes @@C, @@D and @@E a bit longer", new List<string> { "C4-1", "D4", "E4", "D4"},
                         new List<int> { 2, 2, 2, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),


                new Level_data_simple( "Practice @@E part 3", "Three notes @@C, @@D and @@E slowly", new List<string> { "C4-1", "C4", "E4", "C4", "C4","E4", "C4", "C4", "D4"},
                         new List<int> { 1, 1, 2, 1, 1,2, 1, 1, 2},
                         SLOW_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),


                new Level_data_simple( "Practice @@E part 3 faster", "Three notes @@C, @@D and @@E", new List<string> { "C4-1", "C4", "E4", "C4", "C4","E4", "C4", "C4", "D4"},
                         new List<int> { 1, 1, 2, 1, 1,2, 1, 1, 2},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),


                new Level_data_simple( "@@E practice part 4 slowly",
                      "The three notes @@C, @@D and @@E a bit faster.",

                         new List<string> {  "C4-1", "D4", "E4", "D4", "E4", "C4", "E4", "D4", "C4" },
                         new List<int> { 1, 2, 1, 1,1, 1, 1, 2, 2},
                         SLOW_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 4),


                    new Level_data_simple( "@@E practice part 4 faster",
                      "The three notes @@C, @@D and @@E a bit faster.",

                          new List<string> {  "C4-1", "D4", "E4", "D4", "E4", "C4", "E4", "D4", "C4" },
                          new List<int> { 1, 2, 1, 1,1, 1, 1, 2, 2},
                          DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 4),


                new Level_data_simple( "Marry had a little lamb",
                      "Marry had a little lamb Using the notes @@C, @@D and @@E", new List<string> {  "E4-3", "D4-2", "C4-1", "D4-2", "E4-3","E4-3","E4-3","D4-2", "D4-2" , "D4-2" , "E4-3", "E4-3", "E4-3", "E4-3", "D4-2","C4-1", "D4-2", "E4-3", "E4-3", "E4-3", "E4-3", "D4-2", "D4-2", "E4-3","D4-2","C4-1"},
                         new List<int> { 1, 1, 1, 1,1, 1, 2, 1, 1, 2, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1 ,1 ,1 ,1 , 1, 1, 4},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),


                new Level_data_simple( "Marry had a little lamb, no numbering",
                      "Marry had a little lamb Using the notes @@C, @@D and @@E", new List<string> {  "E4-3", "D4", "C4", "D4", "E4-3","E4", "E4", "D4", "D4" , "D4" , "E4-3", "E4", "E4", "E4", "D4","C4", "D4", "E4-3", "E4", "E4", "E4", "D4", "D4", "E4", "D4", "C4"},
                         new List<int> { 1, 1, 1, 1,1, 1, 2, 1, 1, 2, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1 ,1 ,1 ,1 , 1, 1, 4},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),


                new Level_data_simple("The fourth note @@F",
                      "Four notes @@C, @@D, @@E and @@F", 

                         new List<string> { "C4-1", "D4-2", "E4-3", "F4-4", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 2, 2, 2, 2,2, 2, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "Practice @@F some more",
                    "Four notes @@C, @@D, @@E and @@F a bit longer", new List<string> { "C4-1", "D4-2", "E4-3", "F4-4", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 2, 2, 2, 2,2, 2, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),


                new Level_data_simple( "Practice @@F faster",
                    "Four notes @@C, @@D, @@E and @@F a bit faster", new List<string> { "C4-1", "D4-2", "E4-3", "F4-4", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1, 2 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),

                       new Level_data_simple( "Can you handle this ?",
                    "Four notes @@C, @@D, @@E and @@F a bit more difficult", new List<string> { "C4-1", "E4-3", "D4-2", "F4-4", "C4-1", "F4-4", "F4-4", "D4-2", "E4-3", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1, 1, 1, 1, 3 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),

                new Level_data_simple( "Can you handle this with no numbering ?",
                    "Four notes @@C, @@D, @@E and @@F a bit more difficult", new List<string> { "C4-1", "E4", "D4", "F4", "C4", "F4", "F4", "D4", "E4", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1, 1, 1, 1, 3 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),


                   new Level_data_simple( "J. Dalnovo - Back from the cruise",
                      "Using the notes @@C, @@D @@E and @@F", new List<string> { "C4-1", "D4-2", "E4-3", "E4-3", "C4-1", "D4-2", "E4-3", "C4-1", "D4-2", "F4-4",
                                                                                    "D4-2", "E4-3", "F4-4", "D4-2", "E4-3", "E4-3", "F4-4", "E4-3", "D4-2", "E4-3", "F4-4", "F4-4", "F4-4", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1, 2, 1, 1, 2, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1 ,1 ,1 ,1 , 1, 1, 4},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                   new Level_data_simple( "Back from the cruise - nu numbering",
                      "Using the notes @@C, @@D @@E and @@F", new List<string> { "C4-1", "D4", "E4", "E4", "C4-1", "D4", "E4", "C4-1", "D4", "F4", "D4", "E4", "F4", "D4", "E4", "E4", "F4", "E4", "D4", "E4", "F4", "F4", "F4", "E4", "D4", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1, 2, 1, 1, 2, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1 ,1 ,1 ,1 , 1, 1, 4},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),


                new Level_data_simple("The fifth note @@G",
                      "Five notes @@C, @@D, @@E, @@F and @@G", 

                         new List<string> { "C4-1", "D4-2", "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 2, 2, 2, 2,2, 2, 2, 2, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),


                new Level_data_simple( "Practice @@G some more",
                    "Five notes @@C, @@D, @@E, @@F and @@G a bit longer", new List<string> { "C4-1", "D4-2", "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 2, 2, 2, 2,2, 2, 2, 2, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),


                new Level_data_simple( "Practice @@G faster",
                    "Five notes @@C, @@D, @@E, @@F and @@G a bit faster", new List<string> { "C4-1", "D4-2", "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1, 1, 1, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),

                         new Level_data_simple( "Up and down it goes",
                    "Using the notes @@C, @@D, @@E, @@F and  @@G", new List<string> { "C4-1", "D4-2", "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2", "C4-1",
                                                                                    "D4-2", "E4-3", "F4-4" ,"G4-5", "F4-4", "E4-3", "D4-2", 
                                                                                    "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2", "C4-1", 
                                                                                    "D4-2", "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2", 
                                                                                    "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2", "C4-1", 
                                                                                    "D4-2", "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),


                         new Level_data_simple( "Can you handle this @@G ?",
                    "Five notes @@C, @@D, @@E, @@F and @@G a bit more difficult", new List<string> { "C4-1", "E4-3", "G4-5", "D4-2", "F4-4", "G4-5", "C4-1", "F4-4", "G4-5", "E4-3", "D4-2", "E4-3", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1, 1, 1, 1, 1, 1, 1, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),

                         new Level_data_simple( "Can you handle this @@G, no numbering",
                    "Five notes @@C, @@D, @@E, @@F and @@G a bit more difficult", new List<string> { "C4-1", "E4", "G4", "D4", "F4", "G4", "C4-1", "F4", "G4", "E4", "D4", "E4", "C4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1, 1, 1, 1, 1, 1, 1, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),

       new Level_data_simple( "Beethoven - Ode To Joy",
                    "Ode To Joy by Ludwig van Beethoven is part of the final (fourth) movement of his Ninth Symphony, completed in 1824. Using the notes @@C, @@D ,@@E, @@F, @@G",

                       @"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""no""?>
<!DOCTYPE score-partwise PUBLIC ""-//Recordare//DTD MusicXML 3.0 Partwise//EN"" ""http://www.musicxml.org/dtds/partwise.dtd"">
<score-partwise version=""3.0"">
	<work>
		<work-title>Beethoven - Ode to Joy</work-title>
	</work>
	<identification>
		<encoding>
			<encoding-date>2022-10-14</encoding-date>
			<software>Sheet Music Scanner for iOS</software>
		</encoding>
	</identification>
	<part-list>
		<score-part id=""P1"">
			<part-name>Piano</part-name>
			<score-instrument id=""P1-I1"">
				<instrument-name>Piano</instrument-name>
			</score-instrument>
			<midi-instrument id=""P1-I1"">
				<midi-channel>1</midi-channel>
				<midi-program>1</midi-program>
			</midi-instrument>
		</score-part>
	</part-list>
	<part id=""P1"">
		<measure number=""1"">
			<attributes>
				<divisions>1</divisions>
				<time>
					<beats>4</beats>
					<beat-type>4</beat-type>
				</time>
				<clef>
					<sign>G</sign>
					<line>2</line>
				</clef>
			</attributes>
			<direction placement=""above"">
				<direction-type>
					<metronome>
						<beat-unit>quarter</beat-unit>
						<per-minute>80</per-minute>
					</metronome>
				</direction-type>
				<sound tempo=""80""/>
			</direction>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>F</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>G</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""2"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>G</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>F</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""3"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""4"">
			<attributes>
				<divisions>2</divisions>
			</attributes>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>3</duration>
				<voice>1</voice>
				<type>quarter</type>
				<dot />
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>eighth</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>4</duration>
				<voice>1</voice>
				<type>half</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""5"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>F</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>G</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""6"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>G</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>F</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""7"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""8"">
			<attributes>
				<divisions>2</divisions>
			</attributes>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>3</duration>
				<voice>1</voice>
				<type>quarter</type>
				<dot />
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>eighth</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>4</duration>
				<voice>1</voice>
				<type>half</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""9"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>2</duration>
				<voice>1</voice>
				<type>half</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""10"">
			<attributes>
				<divisions>2</divisions>
			</attributes>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>2</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>eighth</type>
				<staff>1</staff>
				<beam number=""1"">begin</beam>
			</note>
			<note>
				<pitch>
					<step>F</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>eighth</type>
				<staff>1</staff>
				<beam number=""1"">end</beam>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>2</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>2</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""11"">
			<attributes>
				<divisions>2</divisions>
			</attributes>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>2</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>eighth</type>
				<staff>1</staff>
				<beam number=""1"">begin</beam>
			</note>
			<note>
				<pitch>
					<step>F</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>eighth</type>
				<staff>1</staff>
				<beam number=""1"">end</beam>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>2</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>2</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""12"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>G</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>2</duration>
				<voice>1</voice>
				<type>half</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""13"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>F</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>G</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""14"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>G</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>F</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""15"">
			<attributes>
				<divisions>1</divisions>
			</attributes>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>E</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>quarter</type>
				<staff>1</staff>
			</note>
		</measure>
		<measure number=""16"">
			<attributes>
				<divisions>2</divisions>
			</attributes>
			<note>
				<pitch>
					<step>D</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>3</duration>
				<voice>1</voice>
				<type>quarter</type>
				<dot />
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>1</duration>
				<voice>1</voice>
				<type>eighth</type>
				<staff>1</staff>
			</note>
			<note>
				<pitch>
					<step>C</step>
					<alter>0</alter>
					<octave>4</octave>
				</pitch>
				<duration>4</duration>
				<voice>1</voice>
				<type>half</type>
				<staff>1</staff>
			</note>
			<barline location=""right"">
				<bar-style>light-heavy</bar-style>
			</barline>
		</measure>
	</part>
</score-partwise>
", DEFAULT_BPM_FOR_STARTING_LEVELS),


                new Level_data_simple( "Learning @@A and @@B",
                    "Using the notes @@F, @@G, @@A and @@B. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "G4-2", "A4-3", "B4-4", "A4-3", "G4-2", "F4-1" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 2 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "@@A and @@B part2",
                    "Using the notes @@F, @@G, @@A, and @@B. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "A4-3", "G4-2", "B4-4", "G4-2", "F4-1", "B4-4", "F4-1" },
                         new List<int> { 1, 1, 2, 1, 1, 2, 1, 3 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),

                new Level_data_simple( "@@A and @@B without numbering",
                    "Using the notes @@F, @@G, @@A and @@B. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "A4", "G4", "B4", "G4", "F4-1", "B4", "F4" },
                         new List<int> { 1, 1, 2, 1, 1, 2, 1, 3 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),

                new Level_data_simple( "@@A and @@B part 3",
                    "Using the notes @@F, @@G, @@A and @@B. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "G4-2", "A4-3", "B4-4", "G4-2", "B4-4", "A4-3", "G4-2", "F4-1",
                                                                                    "G4-2", "A4-3", "B4-4", "A4-3", "B4-4", "A4-3", "G4-2",
                                                                                    "A4-3", "B4-4", "F4-1", "B4-4", "A4-3", "G4-2", "F4-1",
                                                                                    "G4-2", "A4-3", "B4-4", "A4-3", "B4-4", "A4-3", "G4-2",
                                                                                    "A4-3", "B4-4", "G4-2", "B4-4", "A4-3", "G4-2", "F4-1",
                                                                                    "G4-2", "A4-3", "B4-4", "G4-2", "B4-4", "A4-3", "G4-2", "F4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "@@A, @@B part 3, no numbering",
                    "Using the notes @@F, @@G, @@A and @@B. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "G4", "A4", "B4", "G4", "B4", "A4", "G4", "F4-1",
                                                                                    "G4", "A4", "B4", "A4", "B4", "A4", "G4",
                                                                                    "A4", "B4", "F4-1", "B4", "A4", "G4", "F4-1",
                                                                                    "G4", "A4", "B4", "A4", "B4", "A4", "G4",
                                                                                    "A4", "B4", "G4", "B4", "A4", "G4", "F4-1",
                                                                                    "G4", "A4", "B4", "G4", "B4", "A4", "G4", "F4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "Higher @@C",
                    "Using the notes @@F, @@G, @@A, @@B and higher @@C. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "G4-2", "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2", "F4-1" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "Higher @@C part2",
                    "Using the notes @@F, @@G, @@A, @@B, and higher @@C. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "G4-2", "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2", "F4-1" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),

                new Level_data_simple( "Higher @@C without numbering",
                    "Using the notes @@F, @@G, @@A, @@B and higher @@C. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "G4", "A4", "B4", "C5-5", "B4", "A4", "G4", "F4-1" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 6),

                new Level_data_simple( "Higher @@C part 3",
                    "Using the notes @@F, @@G, @@A, @@B and  @@C. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "G4-2", "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2", "F4-1",
                                                                                    "G4-2", "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2",
                                                                                    "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2", "F4-1",
                                                                                    "G4-2", "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2",
                                                                                    "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2", "F4-1",
                                                                                    "G4-2", "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2", "F4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "Higher @@C part 3,no numbering",
                    "Using the notes @@F, @@G, @@A, @@B, and higher @@C. Play @@F with the thumb (finger number 1)", new List<string> { "F4-1", "G4", "A4", "B4", "C5-5", "B4", "A4", "G4", "F4-1",
                                                                                    "G4", "A4", "B4", "C5-5", "B4", "A4", "G4",
                                                                                    "A4", "B4", "C5-5", "B4", "A4", "G4", "F4-1",
                                                                                    "G4", "A4", "B4", "C5-5", "B4", "A4", "G4",
                                                                                    "A4", "B4", "C5-5", "B4", "A4", "G4", "F4-1",
                                                                                    "G4", "A4", "B4", "C5-5", "B4", "A4", "G4", "F4-1" },
                         new List<int> { 1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2,
                                         1, 1, 1, 1,1, 1,1, 1, 1,1, 1, 1, 1,1, 2 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "Playing the full @@C major octave",
                    "Playing from @@C to upper @@C Using all the @@C major octave notes . Note the fingering, after playing @@E the thum moves and plays @@F", new List<string> { "C4-1", "D4-2", "E4-3", "F4-1", "G4-2", "A4-3", "B4-4", "C5-5" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "Full octave, now longer",
                    "Playing from @@C to upper @@C Using all the @@C major octave notes . Note the fingering, after playing @@E the thum moves and plays @@F", new List<string> { "C4-1", "D4-2", "E4-3", "F4-1", "G4-2", "A4-3", "B4-4", "C5-5", "R" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 12),

                new Level_data_simple( "Full octave going down",
                    "Playing from higher @@C to lower @@C Using all the @@C major octave notes . Note the fingering, after playing @@F with the thumb the index finger (third finger) moves and plays @@E", new List<string> { "C5-5", "B4-4", "A4-3", "G4-2", "F4-1", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: -1),

                new Level_data_simple( "Full octave going down longer",
                    "Playing from higher @@C to lower @@C Using all the @@C major octave notes . Note the fingering, after playing @@F with the thumb the index finger (third finger) moves and plays @@E", new List<string> { "C5-5", "B4-4", "A4-3", "G4-2", "F4-1", "E4-3", "D4-2", "C4-1", "R" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1, 4 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 12),

                new Level_data_simple( "Full @@C major octave up and down",
                    "Playing from @@C to upper @@C Using all the @@C major octave notes . Note the fingering, after playing @@E the thum moves and plays @@F", new List<string> { "C4-1", "D4-2", "E4-3", "F4-1", "G4-2", "A4-3", "B4-4", "C5-5", "B4-4", "A4-3", "G4-2", "F4-1", "E4-3", "D4-2", "C4-1" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, num_of_measures: 8),

        };

        #endregion

        #region basic course levels definition for the Piano Patrol now for bass clef F
        // ***** use G and F clefs !!
        public static List<Level_data_simple> m_basic_F_course_definition =
            new List<Level_data_simple>()
            {
                  new Level_data_simple( "Plying with the left hand. The F Clef", "You will see two floors. The top floor has the G clef and it is played with the right hand. The bottom floor has the F clef and is played with the left hand. We have here only one note: @@C, when it is part of the G clef (top floor) we play it with the right hand, and when the @@C is in the F clef (bottom floor) we play it with the left hand.",

                         new List<string> { "C4-1", "C4-1", "R", "R", "C4-1", "R", "C4-1", "R"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1 },
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1, 
                         new List<string> {  "R", "R", "C4-1", "C4-1", "R", "C4-1", "R", "C4-1"},
                         new List<int> {  1, 1, 1, 1, 1, 1, 1, 1}),
     
                        new Level_data_simple( "Playing @@C and @@B with the left hand",
                "Play these two notes with the left hand. Play @@C with the thumb (finger number 1). Play @@B with the index finger (finger number 2)",
                         new List<string> {  "R", "R" },
                         new List<int> {   4, 4 },
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> { "C4-1", "C4-1","B3-2",  "B3-2", 
                                            "C4-1","B3-2", "C4-1", "B3-2"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1 },
                         1,num_of_measures: 4),


                new Level_data_simple( "Playing @@C and @@B SUPER FAST",
                "Play these two notes with the left hand. Play @@C with the thumb (finger number 1). Play @@B with the index finger (finger number 2)",
                         new List<string> {  "R", "R" },
                         new List<int> {   4, 4 },
               80, divisions: 1,
                         new List<string> { "C4-1", "C4-1", "B3-2", "B3-2", "C4-1","B3-2", "C4-1", "B3-2"},
                         new List<int> {     1, 1, 1, 1, 1, 1, 1, 1 },
                         1,num_of_measures: 4),


                new Level_data_simple( "Playing @@C @@B and @@A with the left hand", "Use the middle finger (finger number 3) to play @@A",
                         new List<string> {  "R", "R" },
                         new List<int> {   4, 4 },
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> { "C4-1","B3-2", "A3-3","B3-2", "C4-1","A3-3", "B3-2", "C4-1"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1 },
                         1,num_of_measures: 4),



                new Level_data_simple( "Lets use both hands","Lets practice using both hands",
                          new List<string> { "E4-3", "D4-2", "C4-1", "R", "R", "R", "C4-1"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 2},
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {  "R", "R", "B3-2", "A3-3", "A3-3", "R"},
                         new List<int> {  2,1, 1, 1, 1,2},
                         1,num_of_measures: 8),


                new Level_data_simple( "Now both hands together","Note when both hands need to play together",
                          new List<string> { "E4-3",   "D4-2",   "C4-1",    "E4-3",   "D4",   "C4-1",   "F4-4"},
                         new List<int> {      1,         1,        1,        1,          1,     1,        2},
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {   "R",     "A3-3",     "R",      "A3-3"},
                         new List<int> {        2,       2,          1,       3},
                         1,num_of_measures: 8),


                new Level_data_simple( "Playing @@G with the left hand", "Use the ring finger (finger number 4) to play @@G",
                         new List<string> {  "R", "R", "R", "R" },
                         new List<int> {   4, 4, 4, 4 },
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {  "G3-4", "A3-3", "B3-2", "C4-1", "B3-2", "A3-3", "G3-4", "G3-4", "A3-3", "B3-2", "C4-1", "C4-1", "C4-1", "G3-4"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 2 },
                         1,num_of_measures: 8),


                new Level_data_simple( "Marry had a little lamb (F clef)",
                      "Marry had a little lamb Using the notes @@G, @@A and @@B. Play @@B with finger number 2 (the index finger)", new List<string> {  "R", "R", "R", "R", "R", "R", "R", "R"},
                         new List<int> {  4, 4,4, 4,4, 4,4, 4},
                         DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> { "B3-2", "A3-3", "G3-4", "A3-3", "B3-2", "B3-2", "B3-2",
                                             "A3-3", "A3-3", "A3-3", "B3-2", "B3-2", "B3-2", "B3-2", "A3-3",  "G3-4", "A3-3", "B3-2",   "B3-2",
                                              "B3-2", "B3-2", "A3-3", "A3-3", "B3-2", "A3-3", "G3-4"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 2, 1, 1, 2, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1 ,1 ,1 ,1 , 1, 1, 4},
                         1, num_of_measures: -1),


                new Level_data_simple( "Marry had a little lamb faster (F clef)",
                "Marry had a little lamb Using the notes @@G, @@A and @@B. Play @@B with finger number 2 (the index finger)",
                            new List<string> {  "R", "R", "R", "R", "R", "R", "R", "R"},
                         new List<int> {  4, 4,4, 4,4, 4,4, 4},
                             60, divisions: 1,
                            new List<string> { "B3-2", "A3-3", "G3-4", "A3-3", "B3-2", "B3-2", "B3-2",
                                             "A3-3", "A3-3", "A3-3", "B3-2", "B3-2", "B3-2", "B3-2", "A3-3",  "G3-4", "A3-3", "B3-2",   "B3-2",
                                              "B3-2", "B3-2", "A3-3", "A3-3", "B3-2", "A3-3", "G3-4"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 2, 1, 1, 2, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1 ,1 ,1 ,1 , 1, 1, 4},
                             1, num_of_measures: -1),


                new Level_data_simple( "Playing with both hands together part I",
                "Use the left hand ring finger (finger number 4) to play @@G. Use the right hand thumb (finger 1) to play @@D",
                          new List<string> { "D4-2", "E4-3", "F4-4", "G4-5", "R" },
                         new List<int> {   1, 1, 1, 1,  4},
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {  "G3-4", "A3-3", "B3-2", "C4-1",  "R"},
                         new List<int> {   1, 1, 1, 1,  4},
                         1,num_of_measures: 8),


                new Level_data_simple( "Playing with both hands together part II",
                "Use the left hand ring finger (finger number 4) to play @@G. Use the right hand thumb (finger 1) to play @@D",
                          new List<string> { "G4-5",  "F4-4",  "E4-3", "D4-2",  "R" },
                         new List<int> {   1,  1, 1, 1,  4},
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {  "C4-1",  "B3-2", "A3-3", "G3-4",   "R" },
                         new List<int> {   1,  1, 1, 1,  4},
                         1,num_of_measures: 8),


                new Level_data_simple( "Playing with both hands together part III",
                "Use the left hand ring finger (finger number 4) to play @@G. Use the right hand thumb (finger 1) to play @@D",
                          new List<string> { "D4-2", "E4-3", "F4-4", "G4-5", "F4-4", "E4-3", "D4-2",
                                              "D4-2", "E4-3", "F4-4", "G4-5","G4-5", "G4-5", "D4-2"},
                         new List<int> {   1, 1, 1, 1,1,    1, 2,
                                             1, 1,  1, 1, 1,    1, 2},
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {  "G3-4", "A3-3", "B3-2", "C4-1", "B3-2", "A3-3", "G3-4",
                                              "G3-4", "A3-3", "B3-2", "C4-1", "C4-1", "C4-1", "G3-4"},
                         new List<int> {   1, 1, 1, 1,1,    1, 2,
                                             1, 1,  1, 1, 1,    1, 2},
                         1,num_of_measures: 8),




        };

        #endregion


        #region second basic course levels definition for the F hand in the Piano Patrol

        /// <summary>
        /// Second two-hand course, with the bass notes from C3 to G3. The first three entries put
        /// two whole rests (R, duration 4) in the treble part with num_of_measures 4, so the treble
        /// staff loops to four whole-rest measures. Their bass lists last 8 quarters and loop twice
        /// to fill the same four measures.
        /// </summary>
        public static List<Level_data_simple> m_second_basic_F_course_definition =
            new List<Level_data_simple>()
            {


                       new Level_data_simple( "Playing @@C and @@D with the left hand",
                "Play these two notes with the left hand. Play @@C with the little finger (finger number 5). Play @@D with the ring finger (finger number 4)",
                         new List<string> {  "R", "R" },
                         new List<int> {   4, 4 },
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> { "C3-5", "C3-5","D3-4",  "D3-4", "C3-5","D3-4", "C3-5", "D3-4"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1 },
                         1,num_of_measures: 4),


                new Level_data_simple( "Playing @@C and @@D SUPER FAST",
                "Play these two notes with the left hand. Play @@C with the little finger (finger number 5). Play @@D with the ring finger (finger number 4)",
                         new List<string> {  "R", "R" },
                         new List<int> {   4, 4 },
               80, divisions: 1,
                         new List<string> { "C3-5", "C3-5", "D3-4", "D3-4", "C3-5","D3-4", "C3-5", "D3-4"},
                         new List<int> {     1, 1, 1, 1, 1, 1, 1, 1 },
                         1,num_of_measures: 4),


                new Level_data_simple( "Playing @@C @@D and @@E with the left hand", "Use the middle finger (finger number 3) to play @@E",
                         new List<string> {  "R", "R" },
                         new List<int> {   4, 4 },
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> { "C3-5","D3-4", "E3-3","D3-4", "C3-5","E3-3", "D3-4", "C3-5"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 1, 1 },
                         1,num_of_measures: 4),


                new Level_data_simple( "Lets use both hands","Lets practice using both hands",
                          new List<string> { "E4", "D4", "C4", "R", "R", "R", "C4"},
                         new List<int> { 1, 1, 1, 1, 1, 1, 2},
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {  "R", "R", "D3-4", "E3-3", "E3-3", "R"},
                         new List<int> {  2,1, 1, 1, 1,2},
                         1,num_of_measures: 8),



                new Level_data_simple( "Now both hands together","Note when both hands need to play together",
                          new List<string> { "E4",     "D4",     "C4",      "E4",     "D4",   "C4",    "F4"},
                         new List<int> {      1,         1,        1,        1,          1,     1,        2},
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {   "R",     "E3-3",     "R",      "E3-3"},
                         new List<int> {        2,       2,          1,       3},
                         1,num_of_measures: 8),


                new Level_data_simple( "Playing @@F with the left hand", "Use the index finger (finger number 2) to play @@F",
                         new List<string> {  "R", "R", "R", "R" },
                         new List<int> {   4, 4, 4, 4 },
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> { "G3-1", "E3-3", "D3-4", "C3-5", "D3-4", "E3-3", "G3-1", "G3-1", "E3-3", "D3-4", "C3-5", "C3-5", "C3-5", "G3-1" },
                         new List<int> { 1, 1, 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 2 },
                         1,num_of_measures: 8),


                new Level_data_simple( "Playing with both hands together","Use the left hand little finger (finger number 5) to play @@C. Use the right hand thumb (finger 1) to play @@C",
                          new List<string> { "C4",   "D4",   "E4",    "F4",   "G4",    "F4",   "E4", "D4", "C4"},
                         new List<int> {    1,         1,       1,        1,     1,       1,     1,    1,   4},
           DEFAULT_BPM_FOR_STARTING_LEVELS, divisions: 1,
                         new List<string> {  "C3-5",  "D3-4",   "E3-3",    "F3-2", "G3-1", "F3-2",  "E3-3",   "D3-4",   "C3-5" },
                         new List<int> {    1,         1,          1,        1,     1,       1,     1,    1,   4},
                         1,num_of_measures: 8),



                new Level_data_simple( "Both hands together SUPER FAST","Use the left hand little finger (finger number 5) to play @@C. Use the right hand thumb (finger 1) to play @@C",
                          new List<string> { "C4",   "D4",   "E4",    "F4",   "G4",    "F4",   "E4", "D4", "C4"},
                         new List<int> {    1,         1,       1,        1,     1,       1,     1,    1,   4},
           80, divisions: 1,
                         new List<string> {  "C3-5",  "D3-4",   "E3-3",    "F3-2", "G3-1", "F3-2",  "E3-3",   "D3-4",   "C3-5" },
                         new List<int> {    1,         1,          1,        1,     1,       1,     1,    1,   4},
                         1,num_of_measures: 8),



        };



        #endregion



        /// <summary>
        /// Builds a Course_data from a definition list. The levels come from
        /// create_basic_course_levels, and num_of_levels is the array length, so it counts only
        /// definitions that passed validation.
        /// </summary>
        public static Course_data create_basic_course(List<Level_data_simple> course_definition, string title, string description)
        {
            Course_data basic_course = new Course_data(title, description);

            basic_course.Levels = create_basic_course_levels(course_definition

            );

            basic_course.num_of_levels = basic_course.Levels.Length;

            return basic_course;
        }



        /// <summary>
        /// Gate applied before each level is compiled. A non-blank music_xml is accepted outright.
        /// Otherwise the treble note list must be non-null and non-empty, durations non-null, and
        /// both lists the same length, because create_song_measures reads durations by the note's
        /// position. The bass lists are not checked here. A rejected definition is logged with its
        /// index, title and description, and false is returned.
        /// </summary>
        private static bool is_level_def_legal(Level_data_simple level_def, int course_index)
        {
            if (string.IsNullOrWhiteSpace(level_def.music_xml) == false)
                return true;

            if (level_def.notes == null || level_def.notes.Count == 0 || level_def.durations == null || level_def.notes.Count != level_def.durations.Count)
            {
                JLogger.Instance.JDebug_Error("create_basic_course_levels() illegal level_def at course_index=" + course_index +
                    " Level title=" + level_def.title + " description=" + level_def.description,
                    null, JLogger.WarningLevel.L3_Important);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Compiles the definitions in order and skips illegal ones. course_index advances only for
        /// accepted levels, so the indices passed to create_level run 0, 1, 2… with no gaps and
        /// match positions in the returned array. If the third definition is rejected, the fourth
        /// gets index 2. The list is presized to the definition count, an upper bound.
        /// </summary>
        private static Level_data[] create_basic_course_levels(List<Level_data_simple> course_definition)
        {
            List<Level_data> levels_list = new List<Level_data>(course_definition.Count);

            int course_index = 0;

            foreach (Level_data_simple level_def in course_definition)
            {
                if (is_level_def_legal(level_def, course_index) == false)
                    continue;

                // Every field of the definition is forwarded. course_index here is the number of
                // levels accepted so far.
                Level_data level_data = CourseGenerator.create_level(level_def.title, level_def.description, level_def.num_of_measures,
                   level_def.notes, level_def.durations, course_index, level_def.music_xml,
                   level_def.bpm, level_def.divisions,
                   level_def.F_notes, level_def.F_durations, level_def.F_divisions,
                   level_def.StartVideos, level_def.EndVideos);

                levels_list.Add(level_data);

                course_index++;
            }


            return levels_list.ToArray();
        }


        private static Level_data create_level(string title, string description, int num_of_measures,
            List<string> notes, List<int> durations, int course_index, string level_music_xml,
            int bpm, int divisions,
            List<string> F_notes, List<int> F_durations, int F_divisions,
            Video_data[] StartVideos, Video_data[] EndVideos)
        {
            // Tempo, index and videos are set before the score is chosen, so every path below
            // returns the same object and only Xml differs.
            Level_data level = new Level_data(title, description, course_index, bpm, 3, StartVideos, EndVideos);

            // A stored score takes priority over any note lists and is used verbatim.
            if (level_music_xml != null)
            {
                level.Xml = level_music_xml;
                return level;
            }

            // Without bass notes the level is a single treble part with a G clef.
            // create_level_musicXml may return null if no measures were produced, and that null
            // becomes the Xml.
            if (F_notes == null || F_notes.Count == 0)
            {
                level.Xml = create_level_musicXml("G", num_of_measures, notes, durations, divisions);
                return level;
            }

            // With bass notes, both parts are generated into the two-part template.
            level.Xml = create_level_musicXml_G_and_F_clefs(num_of_measures, notes, durations, divisions, F_notes, F_durations, F_divisions);
            return level;
        }



        /// <summary>
        /// Produces the two-part score. Each part is split into measures on its own. With a
        /// positive num_of_measures both parts get that many measures; with -1 each part has as
        /// many measures as its own durations fill.
        /// </summary>
        private static string create_level_musicXml_G_and_F_clefs(int num_of_measures,
            List<string> notes, List<int> durations, int divisions,
            List<string> F_notes, List<int> F_durations, int F_divisions)
        {

            List<MeasureNotes> song = generate_song(num_of_measures, notes, durations, divisions);

            // No treble measures: fall back to a bass-only single part with the F clef and the
            // bass list's own divisions. Together with the check below, the result never has an
            // empty part.
            if (song == null || song.Count == 0)
                return create_level_musicXml("F", num_of_measures, F_notes, F_durations, F_divisions);

           

            List<MeasureNotes> F_song = CourseGenerator.generate_song(num_of_measures, F_notes, F_durations, divisions);

            // No bass measures: fall back to a treble-only score.
            if (F_song == null || F_song.Count == 0)
                return create_level_musicXml("G", num_of_measures, notes, durations, divisions);

            // G song
            string right_hand_content = create_part_musicXml(song, "G");

            // F song
            string left_hand_content = create_part_musicXml(F_song, "F");

            
            // The template already contains both part elements. Each placeholder appears once, so
            // each Replace drops one part's measure text into place. 4000 is only the builder's
            // starting capacity.
            StringBuilder level_content = new StringBuilder(4000);
            level_content.Append(MusicXML_START_TEMPLATE_GRAND_CLEF);

            level_content.Replace("#RightHandContent#",  right_hand_content);
            level_content.Replace("#LeftHandContent#", left_hand_content);

            return level_content.ToString();

        }

        /// <summary>
        /// Writes one part's measures, numbered from 1. It needs a non-empty song because song[0]
        /// is read unconditionally; the caller checks the count first. Only measure 1 gets the full
        /// attribute block (0 fifths, 4/4, the given clef); later measures get just their
        /// divisions.
        /// </summary>
        private static string create_part_musicXml(List<MeasureNotes> song, string G_or_F)
        {
            StringBuilder sb = new StringBuilder(4000);

            MeasureAttributes attributes = new MeasureAttributes(0, 4, 4, G_or_F);
            MeasureNotes measure = song[0];

            // Measure 1 is written with attributes so the part gets its clef. The loop then starts
            // at index 1 and numbers each measure m + 1.
            string res = create_measure(1, song[0].divisions, song[0].notes_list, song[0].duration_list, attributes);
            sb.Append(res);

            for (int m = 1; m < song.Count; m++)
            {
                measure = song[m];

                // the F measure uses the G divisions to create the note
                string F_res = create_measure(m + 1, measure.divisions, measure.notes_list, measure.duration_list, null);
                sb.Append(F_res);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Builds a single-part score: header, measures numbered from 1, then the closing template.
        /// It returns null when generate_song yields no measures. The first measure has key 0
        /// fifths (no sharps or flats), 4/4 time and the given clef. Later ones call create_measure
        /// without attributes, so they emit only divisions.
        /// </summary>
        private static string create_level_musicXml(string G_or_F, int num_of_measures, List<string> notes, List<int> durations, int divisions)
        {
            List<MeasureNotes> song = generate_song(num_of_measures,  notes, durations, divisions);
            if (song == null || song.Count == 0)
            {
                return null;
            }

          

            StringBuilder level_content = new StringBuilder(4000);

            level_content.Append(MusicXML_START_TEMPLATE);


            MeasureAttributes attributes = new MeasureAttributes(0, 4, 4, G_or_F);

            MeasureNotes measure = song[0];
            // Song index 0 becomes measure number 1; the loop below continues with i + 1.
            string res = create_measure(1, song[0].divisions, song[0].notes_list, song[0].duration_list, attributes);
            level_content.Append(res);

            for (int i = 1; i < song.Count; i++)
            {
                measure = song[i];
                string res2 = create_measure(i + 1, measure.divisions, measure.notes_list, measure.duration_list);
                level_content.Append(res2);
            }



            // Appended last, closing the part the header left open.
            level_content.Append(MusicXML_END_TEMPLATE);
            return level_content.ToString();

        }


        // the rule is - each measure must have no more than 4 quartets (in general is it duration/divisions).
        // if we encounter a section that will pass 4 lo thise measure, we cut it in two
        private static bool create_song_measures(int num_of_measures, List<string> all_notes, List<int> all_durations, int divisions,
                 out List<List<string>> measure_notes, out List<List<int>> measure_durations)
        {
            // Splits the flat lists into measures of 4 * divisions units, adding to the notes and
            // durations outputs together. Returns false if any note had to be cut at a bar line.
            // Both out lists are assigned on every path.
            bool is_ok = true;

            // The caller's value is kept because num_of_measures is overwritten next. Its original
            // sign later decides whether running out of notes stops the song or restarts the
            // pattern.
            int num_of_measures_init = num_of_measures;
            // With no fixed count, the note count bounds the loop. Each measure takes at least one
            // note, so there can never be more measures than notes, and the loop breaks once the
            // notes run out.
            if (num_of_measures <= 0)
                num_of_measures = all_notes.Count;

            measure_notes = new List<List<string>>(num_of_measures);
            measure_durations = new List<List<int>>(num_of_measures);

            int note_index = 0;
            int measure_duration = 4 * divisions;
            for (int i = 0; i < num_of_measures; i++)
            {
                // Running out of notes ends the song only in play-once mode; in loop mode the wrap
                // below refills the measure.
                if (note_index >= all_notes.Count && num_of_measures_init <= 0)
                    break;

                List<string> notes_measure = new List<string>(4);
                List<int> durations_measure = new List<int>(4);
                measure_notes.Add(notes_measure);
                measure_durations.Add(durations_measure);

                int temp_total_duration = 0;
                // Fills the measure until the durations reach capacity. If the notes run out first
                // in play-once mode, the inner break leaves the last measure short. Durations
                // 2,2,2 with divisions 1 give one full measure and a second holding only a half
                // note.
                while (temp_total_duration < measure_duration)
                {
                    if (note_index >= all_notes.Count)
                    {
                        if (num_of_measures_init <= 0)
                            break;
                        else
                        {
                            // Loop mode restarts the pattern, possibly mid-measure. Durations
                            // 1,1,1 fill measure 1 with all three notes plus the first again, and
                            // measure 2 starts from the second note.
                            note_index = 0;
                        }
                    }

                    // Durations are read with the same index as notes, so the two lists must have
                    // the same length. is_level_def_legal checks this for the treble lists.
                    int duration = all_durations[note_index];
                    temp_total_duration += duration;
                    notes_measure.Add(all_notes[note_index]);
                    durations_measure.Add(duration);
                    note_index++;

                    if (temp_total_duration >= measure_duration)
                    {
                        // An exact fit closes the measure with nothing carried over.
                        if (temp_total_duration == measure_duration)
                            break;
                        else if (temp_total_duration > measure_duration)
                        {
                            // Overflow: the note crosses the bar line. It is shortened to the room
                            // left, the rest of its length is dropped, and the next measure starts
                            // with the following note. With divisions 1 and durations 3,3,2, the
                            // second note brings the total to 6. additional_duration is 2, so that
                            // note becomes 1, and the next measure begins with the 2.
                            is_ok = false;
                            JLogger.Instance.JDebug_Error("create_song_measures() notes duration not divisable by 4. all_durations=" + string.Join(',', all_durations),
                             null, JLogger.WarningLevel.L3_Important);


                            int additional_duration = temp_total_duration - measure_duration;
                            int last_duration = duration - additional_duration;
                            if (last_duration < 0)
                            {
                                last_duration = 0;
                                JLogger.Instance.JDebug_Error("create_song_measures() internal error in an atempt to fix notes duration not divisable by 4. all_durations=" + string.Join(',', all_durations),
                         null, JLogger.WarningLevel.L3_Important);
                            }

                            // Overwrites the last duration in place. The note string stays; only
                            // its length changes.
                            durations_measure[durations_measure.Count - 1] = last_duration;

                            break;
                        }
                    }

                }


            }

            // False if any measure needed a cut. generate_song does not read this, so a cut shows
            // only in the log.
            return is_ok;
        }

        /// <summary>
        /// Wraps the parallel lists from create_song_measures into MeasureNotes, giving every
        /// measure the caller's divisions. The returned list is never null. Its count is the number
        /// of measures actually produced, which replaces the requested count.
        /// </summary>
        private static List<MeasureNotes> generate_song(int num_of_measures, List<string> notes, List<int> durations, int divisions)
        {
            create_song_measures(num_of_measures, notes, durations, divisions, out List<List<string>> measure_notes, out List<List<int>> measure_durations);

            num_of_measures = measure_notes.Count;

            

            List<MeasureNotes> song = new List<MeasureNotes>(num_of_measures);

                for (int i = 0; i < measure_notes.Count; i++)
                {
                    MeasureNotes mn = new MeasureNotes();

                    mn.divisions = divisions;
                    mn.notes_list = measure_notes[i];
                    mn.duration_list = measure_durations[i];

                    song.Add(mn);
                }

            return song;
        }
        /// <summary>
        /// Emits one measure element. With attrib given, the full attribute block is written;
        /// without it, only divisions. Each note string goes through create_note. A note that fails
        /// to parse gives an empty string or null, and StringBuilder.Append with a null string
        /// appends nothing.
        /// </summary>
        private static string create_measure(int measure_number, int divisions,
                                                                List<string> notes_list, List<int> duration_list,
                             MeasureAttributes attrib = null)
        {
            StringBuilder measure_content = new StringBuilder(400);

            measure_content.Append($"<measure number=\"{measure_number}\">");

            if (attrib != null)
            {
                measure_content.Append(create_attributes(divisions, attrib.fifths, attrib.beats, attrib.beat_type, attrib.clef, attrib.clef_line));
            }
            else
            {
                string att_text = DIVISION_ATTRIBUTES_TEMPLATE.Replace("#divisions#", divisions.ToString());
                measure_content.Append(att_text);
            }

            // duration_list must be at least as long as notes_list. create_song_measures adds to
            // both together, so within a generated measure they always match.
            for (int i = 0; i < notes_list.Count; i++)
            {
                string note = create_note(notes_list[i], duration_list[i], divisions);
                measure_content.Append(note);
            }

            measure_content.Append("</measure>");

            return measure_content.ToString();

        }

        private static string create_attributes(int divisions = 1, 
              int fifths = 0, 
                 int beats = 4, 
                 int beat_type = 4, 
                 string clef = "G",
                 int clef_line = 2)
        {
            StringBuilder sb = new StringBuilder(FULL_ATTRIBUTES_TEMPLATE);

            sb.Replace("#divisions#", divisions.ToString());
            sb.Replace("#fifths#", fifths.ToString());
            sb.Replace("#beats#", beats.ToString());
            sb.Replace("#beat-type#", beat_type.ToString());
            sb.Replace("#clef#", clef);
            sb.Replace("#clef_line#", clef_line.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Builds a pitched note from already parsed parts. An alter of 0 removes the whole alter
        /// element, so natural notes have no alter tag; +1 and -1 are written as given. A negative
        /// finger_number leaves out the notations block. The type name comes from
        /// get_duration_name, so duration 2 at divisions 1 is written as half.
        /// </summary>
        private static string create_note_internal(string note_letter, int duration, int divisions, int octave = 4, int alter = 0, int finger_number = -1)
        {
            StringBuilder sb = new StringBuilder(NOTE_TEMPLATE);
            sb.Replace("#note_letter#", note_letter);

            if (alter == 0)
                sb.Replace("<alter>#alter#</alter>", "");
            else
                sb.Replace("#alter#", alter.ToString());

            sb.Replace("#octave#", octave.ToString());
            sb.Replace("#duration#", duration.ToString());

            string duration_name = get_duration_name(duration, divisions);
            sb.Replace("#duration_name#", duration_name);

            // finger_number is -1 when get_note_finger found no valid finger.
            if (finger_number < 0)
            {
                sb.Replace("#finger_XML#", "");
            }
            else
            {

                // Replace on the const template returns a new string, so FINGER_TEMPLATE itself
                // stays unchanged for the next note.
                string finger_XML = FINGER_TEMPLATE.Replace("#finger_number#", finger_number.ToString());
                sb.Replace("#finger_XML#", finger_XML);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Rest version of create_note_internal: same duration and type logic, but no pitch or
        /// fingering. Duration 4 at divisions 1 becomes a whole rest.
        /// </summary>
        private static string create_rest_node(int duration, int divisions)
        {
            StringBuilder sb = new StringBuilder(REST_TEMPLATE);

            sb.Replace("#duration#", duration.ToString());

            string duration_name = get_duration_name(duration, divisions);
            sb.Replace("#duration_name#", duration_name);

            return sb.ToString();
        }


        /// <summary>
        /// Parses one note string and returns its MusicXML. Exactly R gives a rest. Otherwise the
        /// -finger suffix is stripped, leaving two characters (letter, octave) or three (letter, #
        /// or b, octave). C4-1 gives finger 1, text C4, step C, octave 4. F#4-3 gives finger 3,
        /// text F#4, alter +1, and the octave from the third character. Other lengths return an
        /// empty string; an unknown middle character or bad octave returns null.
        /// </summary>
        private static string create_note(string note, int duration, int divisions)
        {
            // The comparison is exact. A lower-case r, or R-1, reaches the pitch parsing, ends up
            // one character long after stripping, and yields an empty string.
            if (note == "R")
            {
                return create_rest_node(duration, divisions);
            }

            // With no valid finger this is -1, so the replacement below searches for --1 and
            // normally changes nothing. C4-7 therefore keeps its suffix, is four characters long,
            // and returns an empty string.
            int finger = get_note_finger(note);


            // remove the - if and only if it is followed by a number
            note = note.Replace(string.Format("-{0}", finger), "");


            if (note.Length < 2 || note.Length > 3)
            {
                return "";
            }

            int alter = 0;
            string note_letter = note[0].ToString();
            int octave;
            int position = 1;

            // Three characters mean an accidental sits between letter and octave: # gives alter 1,
            // b gives alter -1.
            if (note.Length == 3)
            {
                if (note[1] == '#')
                {
                    alter = 1;
                }
                else if (note[1] == 'b')
                {
                    alter = -1;
                }
                else
                {
                    return null;
                }

                position = 2;
            }

            // Only one character is read, so octaves run from 0 to 9.
            octave = JUtilities.convert_to_int(note[position].ToString(), -99);

            // -99 is the fallback passed to convert_to_int, so any negative result counts as a
            // parse failure.
            if (octave < 0)
            {
                return null;
            }

            return create_note_internal(note_letter, duration, divisions, octave, alter, finger);
        }

        //returns the finger - if a valid number exists after the -
        private static int get_note_finger(string note)
        {
            // Reads the digit right after the first dash. Subtracting 48, the character code of
            // '0', turns it into its value. Only 1 to 5 (thumb to little finger) are accepted;
            // anything else is logged and gives -1, as does a missing dash. Only one digit is
            // read, so C4-12 gives finger 1.
            if (note == null)
                return -1;

            int dash_index = note.IndexOf('-');
            if (dash_index < 0)
                return -1;

            // True when nothing follows the dash, as in C4-.
            if (note.Length < (dash_index + 2))
            {
                JLogger.Instance.JDebug_Error("We have the dash but finger number is missing. note=" + note, null, JLogger.WarningLevel.L3_Important);
                return -1;
            }

            // Assigning the char to an int keeps its character code, which the next line turns
            // into a digit value.
            int finger_char = note[dash_index + 1];
            int val = finger_char - 48;
            if (val < 1 || val > 5)
            {
                JLogger.Instance.JDebug_Error($"illegal finger number={val}  note={note}", null, JLogger.WarningLevel.L3_Important);
                return -1;
            }

            return val;
        }


        /// <summary>
        /// Variant that takes the duration as a fraction string in quarter notes.
        /// convert_fraction_to_two_integers turns it into duration and divisions: 3/2 gives
        /// duration 3 and divisions 2, which get_duration_name names quarter.
        /// </summary>
        private static string create_note(string note, string duration_in_quarters)
        {
            if (note.Length < 2 || note.Length > 3)
            {
                return "";
            }

            int finger = get_note_finger(note);
            note = note.Replace(string.Format("-{0}", finger), "");


            int alter = 0;
            string note_letter = note[0].ToString();
            int octave;
            int position = 1;

            if (note.Length == 3)
            {
                if (note[1] == '#')
                {
                    alter = 1;
                }
                else if (note[1] == 'b')
                {
                    alter = -1;
                }
                else
                {
                    return null;
                }

                position = 2;
            }

            octave = JUtilities.convert_to_int(note[position].ToString(), -99);

            if (octave < 0)
            {
                return null;
            }


            // Pitch parsing above matches the other create_note. A fraction that fails to parse
            // returns null.
            if (!convert_fraction_to_two_integers(duration_in_quarters, out int duration, out int divisions))
            {
                return null;

            }

            return create_note_internal(note_letter, duration, divisions, octave, alter, finger);
        }

        // convert strings like 2/3, 4\2, 1 into two number for the duration and divisions
        private static bool convert_fraction_to_two_integers(string fraction, out int nomerator, out int denominator)
        {
            // Outputs start as 0 over 1 so they are set on every return path. A backslash counts
            // like a slash: 6\4 gives 6 and 4. More than one separator, as in 1/2/3, gives three
            // pieces and fails. A part that convert_to_int maps to a negative number fails. A
            // denominator of 0 is accepted, and get_duration_name then returns UNKNOWN for it.
            nomerator = 0;
            denominator = 1;

            // Either separator counts; the backslash form is changed to a slash before splitting.
            bool has_slash = (fraction.IndexOf("/") >= 0);
            bool has_backslash = (fraction.IndexOf("\\") >= 0);

            //no slash, so we have an integer
            if (!has_slash && !has_backslash)
            {
                denominator = 1;
                nomerator = JUtilities.convert_to_int(fraction, -1);
                if (nomerator < 0)
                    return false;

                return true;
            }

            // we have a slash(s)
            if (has_backslash)
                fraction = fraction.Replace("\\", "/");

            // Exactly two pieces are required, numerator then denominator.
            string[] num_denom = fraction.Split('/');

            if (num_denom == null || num_denom.Length != 2)
            {
                return false;
            }


            nomerator = JUtilities.convert_to_int(num_denom[0], -1);
            if (nomerator < 0)
                return false;

            denominator = JUtilities.convert_to_int(num_denom[1], -1);
            if (denominator < 0)
            {
                // The denominator is reset to 1 before failing, so callers never see a negative
                // value there.
                denominator = 1;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Maps a duration to the longest standard name it reaches, with NOTE_DURATION_NAMES read
        /// from index 13 down. Values between two names round down: a dotted quarter (duration 3,
        /// divisions 2, 1.5 quarters) is named quarter, and 3 quarters is named half. divisions of
        /// 0 or less returns UNKNOWN. A duration of 0 passes no threshold and returns UNKNOWN_2.
        /// </summary>
        private static string get_duration_name(int duration, int divisions)
        {
            if (divisions <= 0)
                return "UNKNOWN";

            // Floating-point division keeps fractions: duration 1 at divisions 4 is 0.25 quarters,
            // which the loop names 16th.
            double quarts = (double)duration / divisions;

            // The threshold starts at 32 quarters for the maxima at index 13 and halves at each
            // step: 16, 8, 4 (whole), 2, 1 (quarter), and on down to 1/256 at index 0.
            double devider = 32;
            for (int i = 13; i >= 0; i--)
            {
                if (quarts >= devider)
                    return NOTE_DURATION_NAMES[i];

                devider *= 0.5;
            }

            return "UNKNOWN_2";

        }

    }





}
