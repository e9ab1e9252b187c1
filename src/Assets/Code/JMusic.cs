/*
 * Maps MIDI note numbers and note letters to pitch-class colors, positions on a staff and piano
 * key color. The MIDI helpers reduce a note to its place within the octave with % 12.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code
{
    public static class JMusic
    {
        /// <summary>
        /// Indexed by pitch class, 0 for C through 11 for B; get_color_for_midi_note scales each
        /// byte by 1/255.
        /// </summary>
        public static (byte, byte, byte)[] m_12notes_colors = new (byte, byte, byte)[12] //array of 12 basic notes colors
        {
            (247, 45, 63), //C  // red
                (251, 99, 52), 
                (255, 153, 41), 
                (255, 189, 21), 
                (255, 225, 0),
            (119, 202, 52),
                (60, 176, 94),
                (0, 150, 136), 
                (51, 104, 159), 
                (103, 58, 183),
            (159, 63, 172),
                (216, 67, 161)
        };

        /// <summary>
        /// Gives each natural note's semitone offset above C within the octave.
        /// </summary>
        public static Dictionary<char, int> m_NoteChar_to_num_0_11 = new Dictionary<char, int>()
        {
            { 'C', 0 },
            { 'D', 2 },
            { 'E', 4 },
            { 'F', 5 },
            { 'G', 7 },
            { 'A', 9 },
            { 'B', 11 }                        
        };

        /// <summary>
        /// Gives each natural note's letter position, counting from C as 0.
        /// </summary>
        public static Dictionary<char, int> m_NoteChar_to_num_0_6 = new Dictionary<char, int>()
        {
            { 'C', 0 },
            { 'D', 1 },
            { 'E', 2 },         
            { 'F', 3 },
            { 'G', 4 },
            { 'A', 5 },
            { 'B', 6 }                        
        };        

        /// <summary>
        /// Accepts either letter case and returns -1 for anything but A to G.
        /// </summary>
        public static int convert_note_char_to_0_to_6_number(char note_char)
        {
            note_char = char.ToUpper(note_char);

            if (!JMusic.m_NoteChar_to_num_0_6.TryGetValue(note_char, out int num))
            {
                return -1;
            }

            return num;
        }

        public static Color get_color_for_midi_note(int midi_num)
        {
            // The pitch class indexes the color table, so midi_num must be non-negative to stay in
            // range.
            int color_index = midi_num % 12;
            var col_tuple = m_12notes_colors[color_index];
            float half = 255;
            float R = (float)col_tuple.Item1 / half;
            float G = (float)col_tuple.Item2 / half;
            float B = (float)col_tuple.Item3 / half;

            Color color = new Color(R, G, B);
            return color;
        }

        /// <summary>
        /// Counts staff line-and-space steps from middle C (MIDI 60), shifted by −2, and a sharp
        /// shares its natural's step. Examples: 60 gives −2, 64 gives 0, 65 gives (int)(2.5 + 0.9)
        /// − 2 = 1, 72 gives 7 + 0 − 2 = 5, and 59 gives −7 + 6 − 2 = −3.
        /// </summary>
        public static int midi_number_to_staff_steps(int midi_number)
        {
            int base_midi_num = midi_number - 60;
            int base_steps = (int)(Math.Floor(base_midi_num / 12.0) * 7);
            int num = base_midi_num % 12;

            // C#'s % keeps the sign of a negative operand, so the remainder is moved back into 0
            // to 11 for notes below middle C.
            if (num < 0) num = 12 + num;

            if (num <= 4)
            {
                return base_steps + num / 2 - 2;
            }
            else
            {
                return base_steps + ((int)(num / 2.0 + 0.9f)) - 2;
            }
        }

        /// <summary>
        /// Only pitch classes 1, 3, 6, 8 and 10 count as black keys; every other value is reported
        /// white.
        /// </summary>
        public static bool is_midi_number_white(int midi)
        {
            int midi_num = midi % 12;
            if (//0 C
                midi_num == 1 || //1 c#
                midi_num == 3 || //3 d#
                                 //4 E
                midi_num == 6 || //6 f#,
                midi_num == 8 || //8 g#
                midi_num == 10   //10 a#
                                 //11 B
            )
            {
                return false;
            }

            return true;
        }
    }
}
