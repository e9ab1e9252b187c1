using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code;
using MusicXml.Domain;
using TMPro;
using UnityEngine;

public partial class create_buildings : MonoBehaviour
{
    // prepare a GameObject for a measure
    private static (string, Clef) get_clef_prefab_name(int staff_i, Measure measure)
    {
        if (measure.Attributes == null)
        {
            return (null, null);
        }
        if (measure.Attributes.Clef_list == null)
        {
            return (null, null);
        }
        foreach(Clef clef in measure.Attributes.Clef_list)
        {
            if (clef == null)
            {
                continue;
            }

            // it looks like clefs returned from XML are all 1-based.
            // there is no "zero-staff" or anything like that
            if (clef.ScoreStaffNumber != staff_i + 1) 
            {
                continue;
            }
            if (clef.Sign == ClefSign.G)
            {
                return ("Treble_Clef_(G-clef)", clef);
            }
            if (clef.Sign == ClefSign.F)
            {
                return ("Bass_Clef_(F-clef)", clef);
            }

            Debug.Log(string.Format("Unsuppoorted Clef Sign. Clef sign={0} Line={1}", clef.Sign, clef.Line));
        }

        return (null, null);
    }

    private static bool get_time_signature(Measure measure, out int beats, out int beat_type)
    {
        beats = int.MinValue;
        beat_type = int.MinValue;

        if (measure.Attributes == null)
        {
            return false;
        }
        MusicXml.Domain.Time measure_time_info = measure.Attributes.Time;
        if (measure_time_info == null)
        {
            return false;
        }
        if (measure_time_info.Beats <= 0)
        {
            return false;
        }

        if (string.IsNullOrEmpty(measure_time_info.Mode))
        {
            return false;
        }
        beats = measure_time_info.Beats;
        beat_type = JUtilities.convert_to_int(measure_time_info.Mode, -1);
        if (beat_type == -1)
        {
            Debug.Log("non integer beat type = " + measure_time_info.Mode);
            return false;
        }

        return true;
    }
    private void create_measure(int part_num, int staff_i, ref double music_current_time_in_quarters,
        Clef_Data clef_data, int fifths, int beats, int beat_type,
        List<MeasureElement> measure_elements, List<Note> measure_notes,
        int measure_num, double x_placement, int quarter_note_x_space, int divisions,
        int pillar_height, float building_box_height, double building_x_width, List< JNoteData> notes_data,
        Measure measure, Dictionary<int, Clef_Data > staffI_lastClefData_dic)
    {
        try
        {
            // Sometimes, notes start before the 0 time of the measure. e.g. <backup><duration>1</duration></backup> . 
            // when this happens, we will modify only the X component (music_current_time_in_quarters) but not the y
            // so that we don't overshoot the measure & make building_box_height larger
            double music_current_time_in_quarters_at_start_of_measure = music_current_time_in_quarters;
            double x_placement_at_start_of_measure = x_placement;

            List<MeasureWord> words = measure.Words;

            // The building is created before the clef, key and time signature so that words and
            // repeat marks can be parented to it, and they are positioned from the unshifted
            // x_placement.
            GameObject measure_gobj = create_a_measure_building(staff_i, pillar_height, building_box_height, building_x_width, x_placement);
            add_words_to_building(staff_i, measure_num, measure_gobj, words, x_placement, pillar_height, building_box_height, building_x_width );

            // Fixed lead-in gap at the start of every measure, in scene units. Example:
            // quarter_note_x_space = 10 and m_space_added_at_measure_start_in_quarters = 0.5 give
            // 5.
            int gap_from_the_beginning = (int)Math.Round(quarter_note_x_space * m_space_added_at_measure_start_in_quarters);
            // Repeat signs use the measure's own x_placement plus the gap, so this call must come
            // before x_placement is advanced.
            add_repeat_sign(measure.RepeatForward, measure.RepeatBackwardTimes, measure.IsLastRepeatCopy, measure_gobj, building_x_width, x_placement, gap_from_the_beginning, pillar_height, building_box_height, measure_num);

            // From here on x_placement is a running cursor. Each header item (clef, key, time)
            // moves it right by the space that item takes.
            x_placement = x_placement + gap_from_the_beginning;

            if (clef_data != null)
            {
                GameObject clef_gobj = add_clef(staff_i, clef_data, x_placement, pillar_height, building_box_height);
                if (clef_gobj != null)
                {
                    m_gameObjects_of_staff_cleff_time_key_signature.Add(clef_gobj);
                }
                x_placement = x_placement + clef_data.cleff_quarters_space_allocated * quarter_note_x_space;
            }

            // fifths > 0 means sharps and fifths < 0 means flats. Zero draws no key signature.
            if (fifths != 0)
            {
                // With no clef before the key signature, a 0.2-quarter pad keeps the accidentals
                // off the measure start.
                if (clef_data == null)
                {
                    x_placement = x_placement + 0.2f * quarter_note_x_space;
                }
                add_key_signature(staff_i, fifths, x_placement, pillar_height, building_box_height, quarter_note_x_space, staffI_lastClefData_dic);
                x_placement = x_placement + get_quarters_allocated_for_fifths(fifths) * quarter_note_x_space;
            }

            if ((beats > 0) && (beat_type > 0))
            {
                // The pad is only needed when the time signature is the first header item in the
                // measure.
                if ((clef_data == null) && (fifths == 0))
                {
                    x_placement = x_placement + 0.2f * quarter_note_x_space;
                }
                add_time_signature(staff_i, beats, beat_type, x_placement, pillar_height, building_box_height);
                x_placement = x_placement + get_time_signature_space_in_quarters(beats, beat_type) * quarter_note_x_space;
            }

            double last_chord_start_time_in_quarters = 0;
            Dictionary<int, BeamData > staff_last_beam_data_dic = new Dictionary<int, BeamData>(4);

            List<Vector2> chord_notes_y_positions = new List<Vector2>(10);
            List<JNoteData> chord_notes_datas = new List<JNoteData>(10);

            // This list holds one entry per note in measure_notes, indexed by staff_notes_i. The
            // indexing only holds if staff_notes_i is advanced once for every note element.
            List<Chord_Data> measure_chords_data = create_measure_chords_data(measure_notes);

            int number_of_elements = measure_elements.Count;

            // the notes variable belong to the staff = staff_i
            int staff_notes_i = 0;

            for (int i = 0; i < number_of_elements; i++)
            {
                MeasureElement me = measure_elements[i];
                if (me.Type == MeasureElementType.Note)
                {
                    Note note = (Note)me.Element;

                    // An invisible note is not drawn, but it still takes up its time and width so
                    // later notes stay aligned.
                    if (note.IsVisible == false)
                    {
                        // Duration is in MusicXML divisions per quarter. Example: Duration 6 with
                        // divisions 4 gives 1.5 quarters.
                        double note_quarters_duration = ((double)note.Duration) / divisions;
                        if ((staff_notes_i == measure_notes.Count - 1) || (does_this_note_NOT_move_time(note, measure_notes[staff_notes_i + 1]) == false))
                        {
                            music_current_time_in_quarters += note_quarters_duration;
                            x_placement += note_quarters_duration * quarter_note_x_space;
                        }
                        staff_notes_i++;
                        continue;
                    }

                    // last_note tells whether a following note exists in measure_notes.
                    // Other-staff notes and process_note both depend on it.
                    bool last_note = (staff_notes_i == measure_notes.Count - 1);

                    bool our_staff_note = note.ScoreStaff == staff_i + 1;
                    if (our_staff_note == false)
                    {
                        // The note is for another staff
                        // since we are doing a scanning like stuff, we will update & increment only staff_note_i
                        // because maybe the note is a chord  such as two notes for staff one and one note for staff two                         

                        if (last_note)
                        {
                            // last note . there is no next note
                            double note_quarters_duration = ((double)note.MaxDuration) / divisions;
                            music_current_time_in_quarters += note_quarters_duration;
                            x_placement += note_quarters_duration * quarter_note_x_space;
                        }
                        else
                        {
                            // there is a next note
                            Note next_note = measure_notes[staff_notes_i + 1];
                            // Time is advanced only when the next note starts a new time. Chord
                            // tones that share a start time must not push the cursor once per
                            // tone.
                            if (does_this_note_NOT_move_time(note, next_note) == false)
                            {
                                // the note is the first tone of the chord or is a single tone , so we need to inc music_current_time_in_quarters and x_placement
                                // and NOT only staff_notes_i
                                double note_quarters_duration = ((double)note.MaxDuration) / divisions;
                                music_current_time_in_quarters += note_quarters_duration;
                                x_placement += note_quarters_duration * quarter_note_x_space;
                            }
                        }


                        staff_notes_i++;
                    }
                    else
                    {
                        process_note(staff_i, measure_num, measure.voices, ref music_current_time_in_quarters, measure_notes,
                                        divisions, last_note, pillar_height, building_box_height, quarter_note_x_space,
                                        ref x_placement, ref last_chord_start_time_in_quarters,
                                        staff_last_beam_data_dic, chord_notes_y_positions, chord_notes_datas,
                                        staff_notes_i, note, notes_data, measure_chords_data[staff_notes_i]);
                        staff_notes_i++;
                    }
                }
                else if (me.Type == MeasureElementType.Backup)
                {
                    Backup b = (Backup)me.Element;
                    // Backup rewinds time and x by its duration in quarters. Example: Duration 2
                    // with divisions 4 rewinds 0.5 quarters.
                    double b_time_in_quarters = ((double)b.Duration) / divisions;
                    music_current_time_in_quarters -= b_time_in_quarters;

                    // Rewinding past the measure start is clamped back to the start values, so
                    // notes never land in the previous building.
                    if (music_current_time_in_quarters < music_current_time_in_quarters_at_start_of_measure)
                    {
                        // backup goes to the previous measure
                        Debug.LogError(string.Format("backup goes to previous measure ! part={0} measure={1} backup.Duration={2} backup_duration_in_quarters={3}",
                            part_num, measure_num, b.Duration, b_time_in_quarters));

                        x_placement = x_placement_at_start_of_measure;

                        music_current_time_in_quarters = music_current_time_in_quarters_at_start_of_measure;
                    }
                    else
                    {
                        x_placement -= b_time_in_quarters * quarter_note_x_space;
                    }
                }
                else if (me.Type == MeasureElementType.Forward)
                {
                    // Forward advances time and x without drawing anything.
                    Forward f = (Forward)me.Element;
                    double f_time_in_quarters = ((double)f.Duration) / divisions;
                    music_current_time_in_quarters += f_time_in_quarters;
                    x_placement += f_time_in_quarters * quarter_note_x_space;
                }
            }
        }
        catch (Exception e)
        {
            // Any exception ends this measure only. Other measures are still built by the caller.
            JLogger.Instance.JDebug_Error($"create_measure() catch measure_num={measure_num} ex={e}");
        }
    }
    private void add_repeat_sign(bool repeatForward, int repeatBackwardTimes, bool isLastRepeatCopy,
        GameObject building, double building_x_width, double x_placement, int gap_from_the_beginning,
        int pillar_height, float building_box_height, int measure_num)
    {
        // Nothing is drawn when there is no forward repeat and fewer than 2 backward repeats. A
        // backward count of 1 draws nothing.
        if (repeatForward == false && repeatBackwardTimes < 2)
        {
            return;
        }

        Color32 repeat_color;
        // The colour differs for the last repeat copy, so the final pass can be told apart from
        // earlier passes.
        if (isLastRepeatCopy == true)
        {
            repeat_color = new Color32(139, 69, 19, 255); //"#8B4513"
        }
        else
        {
            repeat_color = new Color32(69, 139, 19, 255); //"#458B13"
        }

        // No forward-repeat mark is drawn in measure 1, even when repeatForward is set.
        if (repeatForward && measure_num > 1)
        {
            // The barline goes a third of the way into the lead-in gap, and the dots go at the end
            // of the gap.
            add_barline(building, x_placement + gap_from_the_beginning / 3.0, pillar_height, building_box_height, repeat_color);
            add_repeat_two_dots(building, x_placement + gap_from_the_beginning, pillar_height, building_box_height, repeat_color);
        }

        if (repeatBackwardTimes > 1)
        {
            // The backward repeat mirrors the forward one from the right edge of the building:
            // barline at width − gap/3, dots at width − gap.
            add_barline(building, x_placement + building_x_width - gap_from_the_beginning / 3.0, pillar_height, building_box_height, repeat_color);
            add_repeat_two_dots(building, x_placement + building_x_width - gap_from_the_beginning, pillar_height, building_box_height, repeat_color);
        }
    }

    Color32 get_random_color()
    {
        // Random.Range with ints excludes the upper bound, so each channel gets 0..254.
        byte r = (byte) UnityEngine.Random.Range(0, 255);
        byte g = (byte) UnityEngine.Random.Range(0, 255);
        byte b = (byte) UnityEngine.Random.Range(0, 255);
        return new Color32(r, g, b, 255);
    }

    private void add_repeat_two_dots( GameObject building, double x_pos, int pillar_height, float building_box_height, Color color)
    {
        // The staff height is split into 8 steps. Example: building_box_height 4 gives a spacing
        // of 0.5.
        float space_between_repeat_dots = building_box_height / 8f;

        GameObject sphere_prefab = get_music_note("Sphere");
        if (sphere_prefab == null)
        {
            Debug.Log("Failed to find prefab Sphere needed for notes dot");
            return; 
        }

        // There are 8 squares in the original stave. the bottom line is zero. the top line is 8
        // we will arrange the two dots in the third and fifth range lines

        add_repeat_dot(sphere_prefab, building, x_pos, pillar_height + 3 * space_between_repeat_dots, pillar_height, building_box_height, color);
        add_repeat_dot(sphere_prefab, building, x_pos, pillar_height + 5 * space_between_repeat_dots, pillar_height, building_box_height, color);
    }
    private void add_repeat_dot(GameObject sphere_prefab, GameObject building, double x_pos, float y_pos, int pillar_height, float building_box_height, Color color)
    {
        GameObject dot_gobj = UnityEngine.Object.Instantiate(sphere_prefab, Vector3.zero, Quaternion.identity);

        float space_between_repeat_dots = building_box_height / 8f;
        float d = space_between_repeat_dots;

        // Each dot's diameter equals one step, so the two dots are separated by one step.
        Vector3 scale = new Vector3(d, d, d);
        dot_gobj.transform.localScale = scale;

        dot_gobj.transform.position = new Vector3((float)x_pos, y_pos, 0);
        JUtilities.set_object_color(dot_gobj, color);
        // worldPositionStays is true, so the dot keeps the world position set above after it is
        // parented.
        dot_gobj.transform.SetParent(building.transform, true);

        m_repeat_signs.Add(dot_gobj);
    }

    private void add_barline(GameObject building, double x_pos, int pillar_height, float building_box_height, Color color)
    {
        GameObject barline_gobj = JUtilities.get_GameObject(m_notes_prefabs, "CLine");
        if (barline_gobj == null)
        {
            JLogger.Instance.JDebug_Error("cant find prefab CLine");
            return;
        }

        float barline_x_size = 0.2f;


        // The scale, position and parent are set on a new instance of the prefab. Its height
        // equals building_box_height and it is centred vertically on
        // the staff.
        barline_gobj.transform.localScale = new Vector3(barline_x_size, building_box_height, 1);

        Renderer r = barline_gobj.GetComponent<Renderer>();
        if (r == null)
        {
            JLogger.Instance.JDebug_Error("cant find renderer in prefab CLine");
            return;
        }

        // we use the same z placement as we do for the staves planes
        // The building depth from rear is r.bounds.max.z (because the building is mirrored in the z)
        // so we must use this value negative
        float barline_z = -r.bounds.max.z;

        barline_gobj.transform.position = new Vector3((float)x_pos, pillar_height + building_box_height / 2f, barline_z);

        barline_gobj.transform.SetParent(building.transform);
        JUtilities.set_object_color(barline_gobj, color);

        m_repeat_signs.Add(barline_gobj);
    }

    private void add_words_to_building(int staff_i, int measure_number, GameObject building, List<MeasureWord> words, double x_placement, int pillar_height, float building_box_height, double building_x_width )
    {
        if (words == null || words.Count == 0)
        {
            return;
        }

        foreach(MeasureWord word in words)
        {
            // A word whose staff is 0 is treated as belonging to staff 1. This writes the change
            // back into the word.
            if (word.staff == 0)
            {
                word.staff = 1; // sometimes the staff number = 0
            }
            if (word.staff != staff_i+1)
            {
                continue;
            }
            if (string.IsNullOrEmpty(word.Word))
            {  
                continue;
            }
            add_word_to_building(staff_i, measure_number, building, word, null /*no note */, false, x_placement, pillar_height, building_box_height, Color.yellow, false);
        }
    }
    
    private GameObject add_word_to_building(int staff_i, int measure_number, GameObject parent_gobj, MeasureWord word, JNoteData note_data, bool use_note_pos, double x_placement, int pillar_height, float building_box_height, Color color, bool we_have_two_floors, GameObject prefab = null)
    {
        if (string.IsNullOrEmpty(word.Word))
        {
            return null;
        }

        // R.H and L.H markers are never drawn. They only raise a flag that is read elsewhere.
        if (word.Word.Contains("R.H") || word.Word.Contains("L.H"))
        {
            m_add_word_text_for_RH_LH = true; 
            return null;
        }

        // Bit 2 of m_softwareIdentification hides the cross-over and cross-forward/backward
        // directions.
        if ((m_softwareIdentification & 2ul) > 0)
        {
            if ((word.Word.Contains("Cross over") || word.Word.Contains("Cross forward") || word.Word.Contains("Cross backward")))
            {
                return null;
            }
        }

        // Finger numbers are checked only when the word belongs to a note. A word made only of
        // digits 1–5 becomes finger numbers instead of text.
        if (note_data != null)
        {
            List<int> finger_numbers = is_finger_numbers_string(word.Word);
            if (finger_numbers != null)
            {
                add_word_finger_numbers(staff_i, finger_numbers, measure_number, parent_gobj, note_data, we_have_two_floors, pillar_height, building_box_height);

                return null;
            }
        }


        float scale = 1;
        // convert word font size to scale: musicxml: 12 means  regular text
        if (word.fontSize > 0)
        {
            // A MusicXML font size of 12 counts as scale 1. Example: fontSize 18 gives scale 1.5.
            scale = scale * word.fontSize / 12;
        }

        Vector3 note_pos = Vector3.zero;
        if (use_note_pos)
        {
            // use_note_pos needs note_data and its note_gobj to be non-null, because this line
            // dereferences them without checking.
            note_pos = note_data.note_gobj.transform.position;
        }

        Vector3 measure_top_left_corner = new Vector3((float)x_placement, pillar_height + building_box_height, -1);
        // For staff 1 in a two-floor building, the reference corner is raised one floor
        // (pillar_height plus box height) so that default offsets match normal note placement.
        if ((use_note_pos == true) &&(note_data != null) && (note_data.part_staff == 1) && (we_have_two_floors))
        {
            // we have two floors. We will place above the second floor so that the zero message ("default" = no relative) 
            // will be like the regular note position

            measure_top_left_corner.y = measure_top_left_corner.y + pillar_height + building_box_height;
        }

        if (prefab == null)
        {
            prefab = m_tmp_text_words_prefab;
        }

        GameObject text_gobj = create_text_gobj(word.Word, parent_gobj, new Vector3((float)x_placement, pillar_height + building_box_height, -1), scale, prefab);
        text_gobj.name = "word_" + word.Word;

        // Set words (relpsent text above\below bars) color
        JUtilities.set_GameObject_text_color(text_gobj, color);

        float w, h;
        // The text bounds are measured at prefab size, so they are multiplied by scale below.
        CalculateTextSize(text_gobj.GetComponent<TMP_Text>(), out w, out h);

        // the size is the original size => we must update it based on the current scale
        w = w * scale;
        h = h * scale;

        Vector3 pos = get_word_position(measure_number == 1, word, measure_top_left_corner, note_pos, use_note_pos, building_box_height, w, h);
        text_gobj.transform.position = pos;

        return text_gobj;
    }


    private void CalculateTextSize(TMP_Text textMeshPro, out float textWidth, out float textHeight)
    {
        // Force an update to get the latest text size
        textMeshPro.ForceMeshUpdate();

        // Get the size of the text
        Bounds textBounds = textMeshPro.textBounds;

        // Get the width and height of the text
        textWidth = textBounds.size.x;
        textHeight = textBounds.size.y;
    }
    
    /// <summary>
    /// Returns null when any non-space character is outside '1'..'5'. An empty or all-whitespace
    /// input returns an empty list, not null.
    /// </summary>
    public static List<int> is_finger_numbers_string(string input)
    {
        List<int> result = new List<int>();

        foreach (char c in input)
        {
            // Skip white spaces
            if (char.IsWhiteSpace(c))
                continue;

            // Check for valid range
            if (c < '1' || c > '5')
                return null;

            // Valid character, add to result list
            result.Add(int.Parse(c.ToString()));
        }

        return result;
    }

    
    private Vector3 get_word_position(bool is_first_measure, MeasureWord word, Vector3 measure_top_left_corner, Vector3 note_pos, bool use_note_pos, float building_box_height, float text_width, float text_height)
    {

        // musicXML defines the postion in "tenths". 40 tenths means 4 lines between the two middle bars.
        // we work in meters. so we must convert tenths to meters:
        // tenths / 10 = lines
        // lines / 4 = bars
        // the dividor of bars is the building_box_height
        // combining everything will be [ bars = building_box_height * tenths / 10 / 4 ]

        float tenths_to_meters = building_box_height / (4 * (float)m_musicXML_tenths);

        float building_box_height_quarter = building_box_height / 8; // each bar is composed of 8 quarters



        // The default positions is the top left - higher a little from the notes bars  

        Vector3 relative_position = Vector3.zero;
        // float.MinValue marks an absent value. The X and Y offsets are applied only when both of
        // a pair are present.
        if ((word.defaultX != float.MinValue) && (word.defaultY != float.MinValue))
        {
            relative_position = new Vector3(word.defaultX * tenths_to_meters, word.defaultY * tenths_to_meters,0);

        }

        if ((word.relativeX != float.MinValue) && (word.relativeY != float.MinValue))
        {
            relative_position.x = relative_position.x + word.relativeX * tenths_to_meters;
            relative_position.y = relative_position.y + word.relativeY * tenths_to_meters;
        }

        // Offsets shift the text's anchor to its bottom-left corner. Top and middle alignment
        // lower it by the full or half text height.
        if (word.valign == "top")
        {
            relative_position.y = relative_position.y - text_height;
        }

        if (word.valign == "middle")
        {
            relative_position.y = relative_position.y - text_height/2;
        }

        if (word.halign == "right")
        {
            relative_position.x = relative_position.x - text_width;
        }

        if (word.halign == "center")
        {
            relative_position.x = relative_position.x - text_width / 2;
        }

        // With no offsets and no note anchor, the text is indented one step so it is not cut at
        // the building's left edge.
        if ((relative_position == Vector3.zero) && (use_note_pos == false))
        {
            // we don't have any information re placement. But we still don't want the text to be cut as it may be the measure first measure so if the title is more lengthy than 
            // the measure width, we will be cut
            relative_position = new Vector3(building_box_height_quarter, 0, 0);
        }

        Vector3 final_pos;

        if (use_note_pos == true)
        {
            final_pos = note_pos + relative_position;
            final_pos.z = -1.8f; // near to the camera
        }
        else
        {
            final_pos = measure_top_left_corner + relative_position;
        }


        // In measure 1, text that would start left of the measure is pushed fully left of it, with
        // one step of clearance, and skips the above/below clamping.
        if (is_first_measure && final_pos.x < measure_top_left_corner.x)
        {
            // the word might be more lengthy than the gap between the start of the staff and the start of the first measure

            if (final_pos.x > measure_top_left_corner.x - text_width - building_box_height_quarter)
            {
                final_pos.x = measure_top_left_corner.x - text_width - building_box_height_quarter;
            }

            return final_pos;

        }

        // The blank gap between the measure and the text must be less than quarter of the bar => building_box_height_quarter in MCS
        float min_y_when_word_above = measure_top_left_corner.y + building_box_height_quarter;
        // The lowest allowed y below the staff leaves room for the text height, the staff height
        // and one step of clearance.
        float max_y_when_word_below = measure_top_left_corner.y - (text_height + building_box_height + building_box_height_quarter);

        string placement = get_placement(word, final_pos, min_y_when_word_above, max_y_when_word_below);

        // Above: text anchored on a note is lifted two steps, then held at least one step above
        // the staff top.
        if (placement == "above")
        {
            // at this point we did not know the note height - if the word has been given in relativeY terms => the word's bottom y will be exactly the note's top
            //so we don't have a gap
            if ((use_note_pos) && (final_pos.y == note_pos.y))
            {
                final_pos.y = final_pos.y + 2 * building_box_height_quarter;
            }

            // Enforce max allowed value
            if (final_pos.y < min_y_when_word_above)
            {
                final_pos.y = min_y_when_word_above;
            }
        }

        // Below: text anchored on a note is dropped by one step plus its height, then held no
        // higher than max_y_when_word_below.
        if (placement == "below")
        {
            // at this point we did not know the note height - if the word has been given in relativeY terms => the word's top y will be exactly the note's bottom
            if ((use_note_pos) && (final_pos.y == note_pos.y))
            {
                final_pos.y = final_pos.y - (building_box_height_quarter + text_height);
            }

            // Enforce max allowed value
            if (final_pos.y > max_y_when_word_below)
            {
                final_pos.y = max_y_when_word_below;
            }
        }

        return final_pos;

    }

    // In MCS this will always return above or below and not 'none'
    private static string get_placement(MeasureWord word, Vector3 final_pos, float min_y_when_word_above, float max_y_when_word_below)
    {
        string placement = word.placement;
        // Placement is matched without regard to case. null or any other value falls through to a
        // guess based on position.
        if (placement != null)
        {
            placement = placement.ToLower(); // we want "below" & "BELOW" to be identical
        }

        if (placement == "above")
        {
            return "above";
        }

        if (placement == "below")
        {
            return "below";
        }

        // if we not overshoot to neither above nor below => we will look deeper in the code for more cues

        if (final_pos.y >= min_y_when_word_above)
        {
            return "above";
        }
        if (final_pos.y <= max_y_when_word_below)
        {
            return "below";
        }

        // Between the two limits, the nearer side is chosen by comparing against their midpoint.
        float mid_y = (min_y_when_word_above + max_y_when_word_below) / 2;
        if (final_pos.y >= mid_y)
        {
            return "above";
        }
        else
        {
            return "below";
        }

    }

    GameObject create_text_gobj(string text, GameObject parent, Vector3 position, float scale, GameObject prefab)
    {
        if (parent == null)
        {
            JLogger.Instance.JDebug_Error("create_text_gobj() parent is null. text=" + text);
            return null;
        }

        // Instantiate needs a non-null prefab. The caller falls back to m_tmp_text_words_prefab.
        GameObject text_gobj = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);

        TMP_Text tmp_text = text_gobj.GetComponent<TMP_Text>();
        tmp_text.text = text;

        tmp_text.transform.localScale = new Vector3(scale, scale, scale);
        text_gobj.transform.position = position;
        // worldPositionStays is true, so the text keeps the world position set above after it is
        // parented.
        text_gobj.transform.SetParent(parent.transform, true);

        return text_gobj;
    }

    private List<Chord_Data> create_measure_chords_data(List<Note> measure_notes)
    {
        /*
         * MusicXML as an element for chords for the second note relative the previous note -> <chord>. 
         * please read the remark here:
         * 18.2.3 Chords: Please note that <chord/> uses the relationship of the current <note> 
         * element to the previous <note> element in document order within the same voice and staff. 
         * This usage affects the layout of the elements.
         * 
         * Examples 18-1: here :  https://www.w3.org/2021/06/musicxml40/tutorial/representing-chords/
         * Chords are displayed in MusicXML by using the "chord" element on all notes except for the first note of a chord.
         * [note pitch=G chord=no /] [note pitch=A chord=yes /]
         * 
         * In MCS (and older versions), we handle the chord details inside the process_note() function
         * where for notes ("chords) with the <chord> element = yes, we use the NoteData object of last note => we consider the time
         * as of the last note for all the "chord" notes
         * 
         * This algo will create a list for each note in the measure. However, this list will be filled only for chord notes with a pitch.
         * For the rest of notes it will stay as null
        */
        int n = measure_notes.Count;
        // One entry is added per note, so chords[i] lines up with measure_notes[i]. A non-null
        // entry means a pitched chord tone.
        List<Chord_Data> chords = new List<Chord_Data>(n);

        if (n == 0)
        {
            return chords; // empty list
        }

        // We will go over each note except the last from start to end.
        // a note belongs to a chord if it has the <chord> element or the next note has it
        for( int i = 0; i < n-1; i++)
        {
            Note current = measure_notes[i];
            Note next = measure_notes[i+1];

            // A note counts as part of a chord if it has the chord flag or the next note has it,
            // so the first tone of a chord is included.
            if ((current.IsChordTone == false) && ( next.IsChordTone == false))
            {
                // not part of a chord

                chords.Add(null);
                continue;
            }

            Chord_Data chord_data = new Chord_Data();
            // Chord tones without a pitch get null, which also breaks a run of chord tones in two.
            if (current.Pitch != null)
            {
                chord_data.note_number = get_note_number(current.Pitch.Step, current.Pitch.Octave, current.Clef.Sign);

                chords.Add(chord_data);

            }
            else
            {
                // this note is null - match with null chord_data
                chords.Add(null);
            }
        }

        // we handle the last note separatly because we run to the end of a "for" loop
        Note last_note = measure_notes[n - 1];

        // The last note has no next note, so only its own chord flag counts.
        if (( last_note .IsChordTone)&& (last_note.Pitch != null))
        {
            Chord_Data chord_data = new Chord_Data();
            chord_data.note_number = get_note_number(last_note.Pitch.Step, last_note.Pitch.Octave, last_note.Clef.Sign);

            chords.Add(chord_data);
        }
        else
        {
            chords.Add(null);
        }

        // Each run of consecutive non-null entries shares one min and max note number. Example:
        // numbers 10, 14, 12 give min 10 and max 14 for all three.
        for (int i = 0; i < n; i++)
        {
            if (chords[i] != null)
            {
                int max_note_number = int.MinValue;
                int min_note_number = int.MaxValue;

                // we run from here to 'n' (including n)
                for( int j = i; j <= n; j++)
                {
                    Chord_Data chord_data = null;
                    if (j < n)
                    {
                        chord_data = chords[j];
                    }

                    // end of the consecutive chord notes
                    if (chord_data == null)
                    {
                        // update all notes before to j (this) notes with data
                        for (int k = i; k < j; k++)
                        {
                            Chord_Data data_to_update = chords[k];
                            data_to_update.max_note_number = max_note_number;
                            data_to_update.min_note_number = min_note_number;
                        }

                        // Skipping to j avoids scanning the same run again. The loop's i++ then
                        // moves past the null entry that ended the run.
                        i = j; // no need to iterate i again on this j
                        break;
                    }

                    if (max_note_number < chord_data.note_number)
                    {
                        max_note_number = chord_data.note_number;
                    }
                    if (min_note_number > chord_data.note_number)
                    {
                        min_note_number = chord_data.note_number;
                    }
                }
            }

        }

        return chords;
    }

    private static void set_measure_num_to_last_added_note_data(int measure_num, int voice, int staff, List<JNoteData> notes_data)
    {
        if (notes_data.Count == 0)
        {
            return;
        }
        JNoteData last_added = notes_data[notes_data.Count-1];

        // Negative values mean unset. Fields the note already filled are kept.
        if (last_added.measure_number < 0)
        {
            last_added.measure_number = measure_num;
        }
        if (last_added.voice < 0)
        {
            last_added.voice = voice;
        }
        if (last_added.part_staff < 0)
        {
            last_added.part_staff = staff;
        }
    }

    private void add_key_signature(int staff_i, int fifths, double x_placement, int pillar_height, float building_box_height, int quarter_note_x_space,  Dictionary<int, Clef_Data> staffI_lastClefData_dic )
    {
        Vector3 scale_factor = new Vector3(1, 2, 1);
        GameObject sharp_note_gobj = null;
        ClefSign clef_sign = get_active_clefSign(staff_i, staffI_lastClefData_dic);

        int clef_note_pos_fix = 0;
        // The key signature uses treble-clef note numbers. On an F clef, the accidentals are
        // lowered by the fix value.
        if (clef_sign == ClefSign.F)
        {
            // We will use the same note number because we don't want to deal with unreadable positions. 
            // the treble clef note numbers are readable.
            // However, we see that the key signature should displayed lower then the treble clef.
            // we will fix it using this values
            const int three_steps_down = -2; 
            clef_note_pos_fix = three_steps_down; 
        }

        if (fifths < 0)
        {
            // we have flats
            int flats_to_add = -fifths;
            // Key signatures are capped at 7 accidentals, matching the 7-entry position tables.
            if (flats_to_add > 7)
            {
                flats_to_add = 7;
            }
            for( int i = 0; i < flats_to_add; i++)
            {
                // Flats get an extra upward fix compared with sharps. The fix is scaled by note
                // height in add_note_generic.
                Vector3 position_fix = new Vector3(-0.54f, 1.2f, 0);

                sharp_note_gobj = add_note_generic(staff_i, m_fifths_flat_note_numbers_G_clef[i] + clef_note_pos_fix, "Flat", 5f, x_placement, pillar_height, building_box_height, scale_factor, position_fix);
                m_gameObjects_of_staff_cleff_time_key_signature.Add(sharp_note_gobj);

                // Each accidental moves the cursor 0.2 quarters. This must match
                // get_quarters_allocated_for_fifths, or the next header item will overlap.
                x_placement = x_placement + 0.2f * quarter_note_x_space;
            }

            return;
        }

        // we add sharps

         fifths = Math.Min(fifths, 7);

        for (int i = 0; i < fifths; i++)
        {
            Vector3 position_fix = new Vector3(-0.54f, 0, 0); // the sharp displayed form the floor and higher to the drawing. we want to drown from zero
            sharp_note_gobj = add_note_generic(staff_i, m_fifths_sharp_note_numbers_G_clef[i] + clef_note_pos_fix, "Sharp", 5f, x_placement, pillar_height, building_box_height, scale_factor, position_fix);
            m_gameObjects_of_staff_cleff_time_key_signature.Add(sharp_note_gobj);
            x_placement = x_placement + 0.2f * quarter_note_x_space;
        }
    }

    private ClefSign get_active_clefSign(int staff_i, Dictionary<int, Clef_Data> staffI_lastClefData_dic)
    {
        if (staffI_lastClefData_dic == null)
        {
            return ClefSign.None;
        }
        if (staffI_lastClefData_dic.TryGetValue(staff_i, out Clef_Data clef_data))
        {
            return clef_data.clef_letter;
        }

        return ClefSign.None;
    }

    private GameObject add_note_generic(int staff_i, int note_number, string note_name, float height_in_steps, double x_placement, int pillar_height, float building_box_height, Vector3 scale_factor, Vector3 position_fix)
    {
        GameObject note_prototype = get_music_note(note_name);
        if (note_prototype == null)
        {
            JLogger.Instance.JDebug_Error("cant find prefab " + note_name);
            return null;
        }
        GameObject note_gobj = UnityEngine.Object.Instantiate(note_prototype, Vector3.zero, Quaternion.identity);
        note_gobj.transform.SetParent(m_staff_notes_parent_list[staff_i].transform);

        // determine the height by the box height
        Renderer r = note_gobj.GetComponent<Renderer>();
        // Scales the prefab so its depth spans height_in_steps eighths of the staff. A renderer
        // with zero bounds depth divides by zero here.
        float height_in_meters = building_box_height * height_in_steps / 8 / r.bounds.size.z;

        // The negative x scale mirrors the symbol. The rotation that follows tips it upright by
        // −90° around x.
        Vector3 scale = new Vector3(-height_in_meters * scale_factor.x, height_in_meters * scale_factor.y, height_in_meters * scale_factor.z);
        note_gobj.transform.localScale = scale;

        // rotate
        note_gobj.transform.rotation = note_gobj.transform.rotation * Quaternion.AngleAxis(-90, Vector3.right);

        // calculate the note's position
        float note_y = get_note_y(pillar_height, building_box_height, note_number, out float note_height);
        position_fix = position_fix * note_height;
        Vector3 max = r.bounds.max;
        // The object is offset by its bounds max so its corner lands at x_placement, with depth
        // matching the staff planes (−max.z).
        note_gobj.transform.Translate((float)x_placement + max.x + position_fix.x, note_y + position_fix.y, -max.z + position_fix.z, Space.World);

        return note_gobj;
    }

    private void add_time_signature(int staff_i, int beats, int beat_type, double x_placement, int pillar_height, float building_box_height)
    {
        List<int> beats_digits = JUtilities.GetNumberDigits(beats);
        List<int> beat_type_digits = JUtilities.GetNumberDigits(beat_type);

        double beat_x = x_placement;
        double beat_type_x = x_placement;

        // Move the top number when the bottom number has more digits
        if ((beat_type_digits.Count > 1) && (beats_digits.Count == 1))
        {
            beat_x = beat_x + (beat_type_digits.Count - 1) * building_box_height / 6;
        }

        foreach (int d in beats_digits)
        {
            // The numerator sits at note number 4 and the denominator at note number 0. Each digit
            // is half the box height tall.
            GameObject beat_gobj = add_3d_number_to_building(staff_i, d, 4, building_box_height / 2, beat_x, pillar_height, building_box_height);
            m_gameObjects_of_staff_cleff_time_key_signature.Add(beat_gobj);
            beat_x = beat_x + building_box_height / 3;

        }

        // Move the bottom number when the top number has more digits
        if ((beats_digits.Count > 1) && (beat_type_digits.Count == 1))
        {
            beat_type_x = beat_type_x + (beats_digits.Count - 1) * building_box_height / 6;
        }


        foreach (int d in beat_type_digits)
        {
            GameObject beat_type_gobj = add_3d_number_to_building(staff_i, d, 0, building_box_height / 2, beat_type_x, pillar_height, building_box_height);
            m_gameObjects_of_staff_cleff_time_key_signature.Add(beat_type_gobj);
            beat_type_x = beat_type_x + building_box_height / 3;
        }
    }

    private GameObject add_3d_number_to_building(int staff_i, int the_number, int note_number, float number_y_height, double x_placement, int pillar_height, float building_box_height)
    {
        float note_y = get_note_y(pillar_height, building_box_height, note_number, out float _);

        return add_3d_number(staff_i, the_number, number_y_height, x_placement, note_y);
    }

    private GameObject add_3d_number(int staff_i, int the_number, float number_y_height, double x_placement, float note_y, GameObject parent = null)
    {
        try
        {
            // Only single digits have prefabs, so multi-digit numbers must be split by the caller.
            if (the_number < 0 || the_number > 9)
            {
                Debug.Log(string.Format("add_3d_number_to_building() we support only [0 - 9] range. number={0}", the_number));
                return null;
            }

            GameObject prefab = null;
            try
            {
                prefab = m_number_prefabs[the_number];
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("m_number_prefabs is empty or too short. the number={0} ex={1}", the_number, e));
            }

            if (prefab == null)
            {
                Debug.Log(string.Format("Failed to find  number prefab. num=  {0}", the_number));
                return null;
            }
            GameObject number_gobj = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);

            if (parent != null)
            {
                number_gobj.transform.SetParent(parent.transform);
            }
            else
            {
                number_gobj.transform.SetParent(m_staff_top_gobj_list[staff_i].transform);
            }

            Renderer r = number_gobj.GetComponent<Renderer>();

            // The 0.9 factor leaves a small margin inside number_y_height. The depth is scaled to
            // a quarter so the digit stays thin.
            float scale = number_y_height / r.bounds.size.y * 0.9f;

            Vector3 s = new Vector3(scale, scale, scale / 4);
            number_gobj.transform.localScale = s;

            number_gobj.transform.rotation = number_gobj.transform.rotation * Quaternion.AngleAxis(180, Vector3.up); // text must be readable aroud the z direction

            Vector3 max = r.bounds.max; // x,y,z

            number_gobj.transform.Translate((float)x_placement, note_y, -max.z, Space.World);

            return number_gobj;
        }
        catch (Exception e)
        {
            JLogger.Instance.JDebug_Error("add_3d_number() catch=" + e);
            return null;
        }

    }

    private GameObject add_clef(int staff_i, Clef_Data clef_data, double x_placement, int pillar_height, float building_box_height)
    {
        // Any clef that is not F, including None, is drawn as a treble clef.
        if (clef_data.clef_letter == ClefSign.F)
        {
            return add_clef_F(staff_i, clef_data, x_placement, pillar_height, building_box_height);
        }
        else
        {
            // treble is default
            return add_clef_G(staff_i, clef_data, x_placement, pillar_height, building_box_height);
        }

    }
}
