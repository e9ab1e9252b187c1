/*
 * Builds the 3D notation objects for one note on a staff: the note body prefab, augmentation and
 * staccato dots, ledger lines, accidentals, finger numbers and note-name labels, plus the beams
 * and stems that join beamed notes. add_note is the per-note entry point: it picks a prefab,
 * scales and rotates it from the box height, places it at the y from get_note_y, then calls
 * helpers that place each decoration from the same x, y and step. Beamed notes append their
 * positions to caller-owned lists, and draw_beam or draw_sub_beam writes beam_start and beam_end
 * into BeamData, which draw_middle_beam_stems and later sub-beams read, so main beams must be
 * drawn before their stems and sub-beams. Created objects are recorded on JNoteData (note_gobj,
 * locations, ledger lines, labels, stem_line) and are parented under
 * m_staff_notes_parent_list[staff_i].
 */
using MusicXml;
using MusicXml.Domain;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public partial class create_buildings : MonoBehaviour
{
    /// <summary>
    /// Creates one note or rest and its decorations; any failure to resolve or measure the prefab
    /// logs and returns before later objects are made. Non-rest notes read note_data.note with no
    /// null check, so note_data must be passed for every non-rest, while rests may pass null. When
    /// beam_data is non-null, the note's shifted x and y are appended to beam_middle_notes_xy and
    /// beam_middle_notes_data.
    /// </summary>
    private void add_note(int staff_i, JNoteData note_data, int voice, HashSet<int> voices, int pillar_height, float building_box_height, int note_number, double duration_in_quarters, double x_placement, bool is_rest, bool is_sharp, bool is_flat, string note_musicXML_name, string accidental, BeamData beam_data, bool is_our_note_in_the_middle_of_beam1, List<Vector2> beam_middle_notes_xy, List<JNoteData> beam_middle_notes_data, int quarter_note_x_space, Chord_Data chord_data)
    {
        // Add note
        MusicXml.Domain.Note.StemDirection stem_direction = Note.StemDirection.undefined;
        // With no note data the stem direction stays undefined, which the prefab lookup and the
        // staccato rules below both receive.
        if (note_data != null)
        {
            stem_direction = note_data.stem_direction;
        }
        string note_prefab_name = get_note_prefab_name(note_number, stem_direction, duration_in_quarters, is_rest, beam_data, is_our_note_in_the_middle_of_beam1, chord_data);
        // The exact-match lookup may fail for unusual durations, so a nearest-prefab lookup is
        // tried before giving up.
        if (note_prefab_name == null)
        {
            note_prefab_name = get_note_closest_prefab_name(note_number, stem_direction, duration_in_quarters, is_rest, chord_data);
        }
        if (note_prefab_name == null)
        {
            Debug.Log(string.Format("Failed to find note model name. note_number={0}, duration_in_quarters={1}, is_rest={2}", note_number, duration_in_quarters, is_rest));
            return;
        }
        bool need_to_add_a_dot = do_we_need_to_add_a_dot(note_data, duration_in_quarters);

        GameObject music_note_prefab = get_music_note(note_prefab_name);
        if (music_note_prefab == null)
        {
            Debug.Log("Failed to find prefab " + note_prefab_name + " musicXML name=" + note_musicXML_name);
            return;
        }
        // Created at the origin with no rotation so the scaling and rotations below start from a
        // known pose; the final position is applied afterwards with a world-space Translate.
        GameObject new_note = Instantiate(music_note_prefab, Vector3.zero, Quaternion.identity);
        new_note.transform.SetParent(m_staff_notes_parent_list[staff_i].transform);
        Renderer renderer = new_note.GetComponent<Renderer>();
        if (renderer == null)
        {
            Debug.LogError("prefab " + note_prefab_name + " has no renderer musicXML name=" + note_musicXML_name);
            return;
        }
        // A zero width would make the scale factor below divide by zero.
        if (renderer.bounds.size.x == 0)
        {
            Debug.LogError("prefab " + note_prefab_name + " has no bounds or bounds.size==0 musicXML name=" + note_musicXML_name);
            return;
        }
        // Sizes the note so its width becomes a quarter of the box height, taking the prefab at
        // unit scale. Example: box height 8 and prefab width 0.5 give scale 4, so the note is 2
        // units wide.
        float scale_factor = building_box_height / 4 / renderer.bounds.size.x;
        if (note_prefab_name == "Eighth_Note_1")
            scale_factor *= 1.7f;
        if (is_rest)
        {
            // Rests longer than 1.7 quarters, for example a 2-quarter or 4-quarter rest, get an
            // extra 1.5 times scale.
            if (duration_in_quarters > 1.7)
                scale_factor *= 1.5f;

            // Only rests of a second voice are recolored here; notes keep their prefab color.
            if (is_second_voice(voice, voices))
            {
                // make second voice notes lighter/transperent so we can see players first voice
                Color prefabe_color = car.m_active_color_scheme.default_note_color;
                prefabe_color.a = m_space_added_at_measure_start_in_quarters; // some uncleared reason that color seems to be the alpha chanel value (only half way opaqe)
                JUtilities.set_object_color(new_note, prefabe_color);
                JUtilities.set_object_alpha_renderer(new_note, m_space_added_at_measure_start_in_quarters); // with alpha = zero some how me mecanical hand is not visible
            }
        }
        // The y axis is stretched to three times the x and z scale, except for the eighth rest,
        // which keeps uniform scale.
        float vertical_ratio_elongation = 3;
        if (note_prefab_name == "eighth_rest")
            vertical_ratio_elongation = 1;
        Vector3 localScale = new Vector3(scale_factor, scale_factor * vertical_ratio_elongation, scale_factor);
        new_note.transform.localScale = localScale;
        // Only a note inside a beam whose line is not up takes the down-stem rotation; every other
        // note, beamed or not, goes through the up branch.
        bool is_our_note_down_stem = false;
        if (is_our_note_in_the_middle_of_beam1)
        {
            if (beam_data != null && !beam_data.is_beam_line_up)
            {
                is_our_note_down_stem = true;
            }
        }
        if (!is_our_note_down_stem)
        {
            if (note_prefab_name == "eighth_rest")
            {
                new_note.transform.rotation *= Quaternion.AngleAxis(180f, Vector3.right);
                new_note.transform.rotation *= Quaternion.AngleAxis(180f, Vector3.forward);
            }
            else
            {
                new_note.transform.rotation *= Quaternion.AngleAxis(-90f, Vector3.right);
                new_note.transform.rotation *= Quaternion.AngleAxis(180f, Vector3.forward);
            }
        }
        else
        {
            new_note.transform.rotation *= Quaternion.AngleAxis(90f, Vector3.right);
        }

        // Rounds to hundredths so the range test compares integers. Example: a 3-quarter rest
        // gives 300, which lies in [200, 400) and is flipped; a 4-quarter rest gives 400 and is
        // not.
        int duration_in_100_of_a_quarter = (int)Math.Round(duration_in_quarters * 100);
        if (is_rest && duration_in_100_of_a_quarter >= 2 * 100 && duration_in_100_of_a_quarter < 4 * 100)
        {
            new_note.transform.rotation *= Quaternion.AngleAxis(180f, Vector3.right);
        }

        // step is the vertical distance between adjacent note numbers; dots, staccato, ledger
        // lines and finger numbers all space themselves by it.
        float y = get_note_y(pillar_height, building_box_height, note_number, out float step);
        // Bounds are read after scaling and rotation, so max.z is the note's current front extent,
        // and the note is moved by -max.z in z.
        Vector3 vector3 = renderer.bounds.max;
        if (note_prefab_name == "eighth_rest")
        {
            // The eighth rest is lowered by its top so it sits below the computed note y.
            y -= renderer.bounds.max.y;
        }
        // Moves the note right by half its world width; the dot, staccato, finger number,
        // accidental and beam position all use this shifted x.
        float x_adjster = (renderer.bounds.size.x) / 2;
        Vector3 new_placement = new Vector3((float)x_placement + x_adjster, y, -vector3.z);
        new_note.transform.Translate(new_placement, Space.World);
        // The stored start location has x at x_placement, not the shifted value used to place the
        // object.
        new_placement.x -= x_adjster;
        if (need_to_add_a_dot)
        {
            add_a_dot_to_music_note(staff_i, x_placement + x_adjster, y, note_number, step);
        }
        if (!is_rest)
        {
            Note our_note = note_data.note;
            bool is_chord_note = false;
            // A positive chord count marks the note as a chord member, which changes the staccato
            // rule.
            if (our_note.JJ_notes_in_chord > 0)
            {
                is_chord_note = true;
            }
            bool put_staccato_dot = should_put_a_staccato_dot(is_chord_note, our_note.IsStaccato, our_note.IsStaccatoChord, our_note.IsHighestInChord, our_note.IsLowestInChord, stem_direction);
            if (put_staccato_dot)
            {
                add_a_staccato_to_music_note(staff_i, x_placement + x_adjster, y, note_number, step, stem_direction);
            }
        }
        // Ledger lines are parented to the note object itself, not to the staff parent.
        add_ledger_lines(note_data, note_number, x_placement, y, step, new_note);
        // Both beam lists grow together, so the same index refers to the same note in
        // draw_middle_beam_stems.
        if (beam_data != null) {
            beam_middle_notes_xy.Add(new Vector2((float)x_placement + x_adjster, y));
            beam_middle_notes_data.Add(note_data);
        }
        if (note_data != null)
            add_note_finger_number(staff_i, note_data.fingering, x_placement + x_adjster, y, step, pillar_height);

        // Returns true only when an accidental object was created.
        bool flag_colored_note = add_accidental(staff_i, accidental, x_placement + x_adjster, note_number, step, pillar_height, building_box_height);

        add_note_gobj_to_note_data(note_data, new_note, new_placement, quarter_note_x_space);
        if (note_data != null && !flag_colored_note) // if flag colored we have letter inside note object that is used to identify and to apply the proper material
        {
            add_note_text(new_note, note_data, renderer.bounds);
        }
    }

    /// <summary>
    /// A lone note follows IsStaccato. In a chord only one dot is drawn and only when
    /// IsStaccatoChord is set: the highest note gets it when the stem is up, the lowest when the
    /// stem is down, and an undefined stem gets none.
    /// </summary>
    private bool should_put_a_staccato_dot(bool is_chord_note, bool isStaccato, bool isStaccatoChord, bool isHighestInChord, bool isLowestInChord, Note.StemDirection stem_direction)
    {
        if (is_chord_note == false)
            return isStaccato;

        if (isStaccatoChord == false)
            return false;

        if (isHighestInChord && stem_direction == Note.StemDirection.up)
            return true;
        if (isLowestInChord && stem_direction == Note.StemDirection.down)
            return true;

        return false;

    }

    /// <summary>
    /// Makes two labels on the note: the letter name, stored as text_CDE and hidden, and a Do-Re-Mi
    /// name, stored as text_DoReMi and left active. note_alter of 1 adds "#", -1 adds "b", and any
    /// other value adds nothing; for example letter F with alter 1 gives "F#".
    /// </summary>
    private void add_note_text(GameObject note_gobj, JNoteData note_data, Bounds note_bounds)
    {
        string duffix = "";
        if (note_data.note_alter == 1)
            duffix = "#";
        else if (note_data.note_alter == -1)
            duffix = "b";

        String txt = note_data.note_letter.ToString() + duffix;
        GameObject text_gobj = create_note_name_gobj(note_gobj, note_bounds, txt);
        note_data.text_CDE = text_gobj;
        text_gobj.SetActive(false);

        // The letter is mapped to a 0 to 6 index and cast to the Do-Re-Mi enum; the same
        // accidental suffix is appended.
        txt = ((The7NotesEnum_DoReMi)Assets.Code.JMusic.convert_note_char_to_0_to_6_number(note_data.note_letter)).ToString() + duffix;
        text_gobj = create_note_name_gobj(note_gobj, note_bounds, txt);
        note_data.text_DoReMi = text_gobj;
    }

    /// <summary>
    /// Places a TMP label at the note's position moved toward the viewer by the note's front extent
    /// plus 0.5, then parents it with world position kept so it follows the note afterwards.
    /// </summary>
    private GameObject create_note_name_gobj(GameObject note_gobj, Bounds note_bounds, String text)
    {
        GameObject gobj = Instantiate(m_tmp_text_prefab, Vector3.zero, Quaternion.identity);
        TMP_Text tmp = gobj.GetComponent<TMP_Text>();
        tmp.text = text;
        gobj.transform.position = note_gobj.transform.position;
        Vector3 new_placement = new Vector3(0, 0, -note_bounds.max.z - 0.5f);
        gobj.transform.Translate(new_placement, Space.World);
        gobj.transform.SetParent(note_gobj.transform, true);
        return gobj;

    }

    /// <summary>
    /// Note numbers -1 through 9 need no ledger lines; 10 and above draw lines above the staff and
    /// -2 and below draw lines below. Lines are two steps apart because only even note numbers lie
    /// on lines.
    /// </summary>
    private void add_ledger_lines(JNoteData note_data, int note_number, double x_placement, float note_y, float step, GameObject parent_note)
    {
        if (note_number > -2 && note_number < 10)
            return;
        float staff_line_height = step * 2;
        float y = note_y;
        int note_number_start = note_number;
        if (note_number >= 10) // This is upper ledger lines need to go up
            do_upper_ledger(note_data, x_placement, step, staff_line_height, y, note_number_start, parent_note);
        else
            do_lower_ledger(note_data, x_placement, step, staff_line_height, y, note_number_start, parent_note);
    }

    /// <summary>
    /// Our note letter or number starts above the staff so we need to go down to the first number on the staff lines
    /// </summary>
    private void do_upper_ledger(JNoteData note_data, double x_placement, float step, float staff_line_height, float y, int note_number_start, GameObject parent_note)
    {
        // An odd note number lies in a space, so the first ledger line is one step lower, on the
        // next even number. Example: 13 starts at 12 and the loop draws lines for 12 and 10.
        if (note_number_start % 2 != 0) // leger lines go one by one - but only the even number are on staff line
        {
            note_number_start--;    // leger lines go one by one - but only the even number are on staff line
            y -= step;
        }

        // Each pass moves two note numbers and one line height toward the staff, stopping after
        // the line for note number 10.
        for (int note_number = note_number_start; note_number >= 10; note_number -= 2)
        {
            add_a_ledger_line(note_data, x_placement + step, y, parent_note);
            y -= staff_line_height;
        }
    }

    /// <summary>
    /// Our note letter or number starts below the staff so we need to go up to the first number on the staff lines
    /// </summary>
    private void do_lower_ledger(JNoteData note_data, double x_placement, float step, float staff_line_height, float y, int note_number_start, GameObject parent_note)
    {
        // Mirror of the upper case: an odd number moves up one step to the next even number.
        // Example: -5 starts at -4 and lines are drawn for -4 and -2.
        if (note_number_start % 2 != 0) // leger lines go one by one - but only the even number are on staff line
        {
            note_number_start++;    // leger lines go one by one - but only the even number are on staff line
            y += step;
        }

        for (int i = note_number_start; i <= -2; i += 2)
        {
            // Ledger lines sit one step right of the unshifted note x.
            add_a_ledger_line(note_data, x_placement + step, y, parent_note);
            y += staff_line_height;
        }
    }
    
    /// <summary>
    /// Update the JNoteData with the leger lines. This is so we can identify leger lines if they are in the path between notes.
    /// Leger lines are another trigger
    /// </summary>
    private void add_a_ledger_line(JNoteData note_data, double x_placement, float y, GameObject parent_note)
    {
        GameObject clone = JUtilities.get_GameObject(m_notes_prefabs, "CLine", true);
        if (clone == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("cant find prefab CLine", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }

        // Only when the squeeze factor differs from 1 is the line rescaled, to 8 wide and
        // squeeze-factor high; otherwise it keeps its prefab scale.
        if (m_squeez_factor != 1)
        {
            Vector3 scale = new Vector3(4f * 2, m_squeez_factor, 1);
            clone.transform.localScale = scale;
        }
        if (note_data.leger_lines == null)
            note_data.leger_lines = new List<GameObject>();
        note_data.leger_lines.Add(clone);

        Renderer renderer = clone.GetComponent<Renderer>();

        // Set the position of this clone.
        Vector3 newPosition = new Vector3((float)x_placement, y, -renderer.bounds.max.z);
        // The world position is set before parenting, and SetParent keeps world position, so the
        // line stays where it was placed.
        clone.transform.position = newPosition;
        clone.transform.SetParent(parent_note.transform, true);
    }

    private void add_a_ledger_line_gemini_didnt_work_code(JNoteData note_data, double x_placement, float y, GameObject parent_note)
    {
        GameObject clone = JUtilities.get_GameObject(m_notes_prefabs, "CLine", true);
        if (clone == null) {
            Assets.Code.JLogger.Instance.JDebug_Error("cant find prefab CLine", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }

        clone.transform.SetParent(parent_note.transform, false);
        
        // A. Normalize the local scale first to counteract heavy parent stretching
        clone.transform.localScale = new Vector3(1f, 0.5f, 1f);
        
        // B. Local Z offset to put the line in front of the parent
        float local_z_offset_needed_for_front = -0.1f;
        
        // C. Set the location mathematically
        clone.transform.localPosition = new Vector3((float)x_placement, y, local_z_offset_needed_for_front);
        if (note_data.leger_lines == null)
            note_data.leger_lines = new List<GameObject>();
        note_data.leger_lines.Add(clone);
    }

    /// <summary>
    /// A null note_data is ignored. The end location lies duration times quarter_note_x_space to
    /// the right of the start; for example 1.5 quarters at 20 units per quarter ends 30 units
    /// later. The duration comes from note_data, not from add_note's parameter.
    /// </summary>
    private void add_note_gobj_to_note_data(JNoteData note_data, GameObject note_gobj, Vector3 location, int quarter_note_x_space)
    {
        if (note_data == null)
            return;
        note_data.note_gobj = note_gobj;
        note_data.locationStart = location;
        float note_length = (float)note_data.duration_in_quarters * quarter_note_x_space;
        note_data.locationEnd = new Vector3(location.x + note_length, location.y, location.z);
    }

    /// <summary>
    /// Draws a stem from each collected note to the main beam. It reads beam_start and beam_end
    /// from beam_data_1, which draw_beam fills, so that beam must already be drawn. The data list
    /// must be at least as long as the position list.
    /// </summary>
    private void draw_middle_beam_stems(int staff_i, List<Vector2> beam_middle_notes_xy, List<JNoteData> beam_middle_notes_data, BeamData beam_data_1, float building_box_height)
    {
        if (beam_middle_notes_xy == null || beam_data_1 == null)
            return;

        // Example with box height 8: the base gap is 1; up beams shift the stem 1.5 right, and
        // down beams shift it 0.2 left.
        float beam_to_note_gap_x = building_box_height / 8;
        if (beam_data_1.is_beam_line_up)
        {
            beam_to_note_gap_x *= 1.5f; // For thioe line up notes like eigth's.. the stem connection to note is low
        }
        else
        {
            beam_to_note_gap_x = -beam_to_note_gap_x / 5; // for down line the stem connect to the note right side
        }
        for (int i = 0; i < beam_middle_notes_xy.Count; i++)
        {
            Vector2 note_xy = beam_middle_notes_xy[i];
            JNoteData note_data = beam_middle_notes_data[i];
            draw_note_stem(staff_i, note_data, note_xy.x + beam_to_note_gap_x, note_xy.y, beam_data_1.beam_start, beam_data_1.beam_end);
        }
    }

    /// <summary>
    /// Finds the beam's height at the stem's x by linear interpolation. Example: beam from (0,10)
    /// to (10,14) and note_x 5 give t 0.5 and y 12. A beam whose ends share x would divide by zero,
    /// so it is skipped.
    /// </summary>
    private void draw_note_stem(int staff_i, JNoteData note_data, float note_x, float note_bottom_y, Vector3 beam_start, Vector3 beam_end)
    {
        Vector3 beam_direction = beam_end - beam_start;
        if (beam_direction.x == 0)
        {
            Debug.Log("beam start and end have the same X !");
            return;
        }
        GameObject musicNotePrefab = get_music_note("Line");
        if (musicNotePrefab == null)
        {
            Debug.Log("Failed to find prefab Line2");
            return;
        }
        Vector3 new_position = new Vector3(0, 0, 0);
        GameObject new_note = Instantiate(musicNotePrefab, new_position, Quaternion.identity);
        new_note.transform.SetParent(m_staff_notes_parent_list[staff_i].transform);
        // note_data is dereferenced here, so every collected beam note must have note data.
        note_data.stem_line = new_note;
        float t = (note_x - beam_start.x) / beam_direction.x;
        float beam_y_for_our_note = beam_start.y + (t * beam_direction.y);

        LineRenderer lr = new_note.GetComponent<LineRenderer>();
        // Both stem ends are offset 1.5 left of note_x and placed at the beam's z divided by 1.4.
        lr.SetPosition(0, new Vector3(note_x - 1.5f, note_bottom_y, beam_start.z / 1.4f));
        lr.SetPosition(1, new Vector3(note_x - 1.5f, beam_y_for_our_note, beam_start.z / 1.4f));
        if (m_beam_stam_material != null)
            lr.material = m_beam_stam_material;
    }

    /// <summary>
    /// Beams numbered above 1 go to draw_sub_beam. For the main beam the computed ends are written
    /// back into beam_data so stems and sub-beams can reuse them. Any exception is logged and null
    /// is returned.
    /// </summary>
    private GameObject draw_beam(int staff_i, int beam_number, BeamData beam_data, BeamData beam1_data, int pillar_height, float building_box_height, bool is_backward_hook = false, bool is_front_hook = false)
    {
        try {
            if (beam_number > 1)
                return draw_sub_beam(staff_i, beam_number, beam_data, beam1_data, pillar_height, building_box_height, is_backward_hook, is_front_hook);
            if (beam_data == null)
                return null;
            if (beam_data.num_of_notes_in_beam <= 0)
                return null;
            GameObject musicNotePrefab = get_music_note("Line");
            if (musicNotePrefab == null) {
                Debug.Log("Failed to find prefab Line");
                return null;
            }
            Vector3 new_position = new Vector3(0, 0, 0);
            GameObject new_beam = Instantiate(musicNotePrefab, new_position, Quaternion.identity);
            new_beam.transform.SetParent(m_staff_notes_parent_list[staff_i].transform);

            get_beam_start_and_end_position(staff_i, building_box_height, pillar_height, 
                beam_data.start_x_placement, 
                beam_data.end_x_placement, 
                beam_data.is_beam_line_up, 
                beam_data.start_note_number, 
                beam_data.end_note_number, out Vector3 beam_start_pos, out Vector3 beam_end_pos, 
                m_staff_i_contains_notes);
            beam_data.beam_start = beam_start_pos;
            beam_data.beam_end = beam_end_pos;


            LineRenderer lr = new_beam.GetComponent<LineRenderer>();

            // A hook keeps only a stub 2.5 eighths of the box height long: a backward hook ends at
            // beam_end, a front hook starts at beam_start. Example: box height 8 gives a stub 2.5
            // long. Since the shortened ends are also written into beam_data, later readers see
            // the stub.
            if (is_backward_hook)
            {
                float beam_to_note_gap_draw = building_box_height / 8;
                Vector3 diff = beam_data.beam_start - beam_data.beam_end;
                diff.Normalize();
                beam_data.beam_start = beam_data.beam_end + (diff * beam_to_note_gap_draw * 2.5f);
            }
            else if (is_front_hook)
            {
                float beam_to_note_gap_draw = building_box_height / 8;
                Vector3 diff = beam_data.beam_end - beam_data.beam_start;
                diff.Normalize();
                beam_data.beam_end = beam_data.beam_start + (diff * beam_to_note_gap_draw * 2.5f);
            }
            lr.SetPosition(0, beam_data.beam_start);
            lr.SetPosition(1, beam_data.beam_end);

            if (m_beam_stam_material != null)
                lr.material = m_beam_stam_material;
            lr.widthMultiplier = m_beam_line_width;

            return new_beam;
        }
        catch (Exception ex) {
            Assets.Code.JLogger.Instance.JDebug_Error(string.Format("draw_beam() catch={0}", ex), null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return null;
        }
    }

    /// <summary>
    /// Each end's y is the note y plus a stem length given in quarters of the box height; down
    /// beams negate it. Example: box height 8 and a length of 2 units give 4 world units. Both ends
    /// use the stem length for start_note_number, so the beam keeps the slope of the line between
    /// the two note heads.
    /// </summary>
    private static void get_beam_start_and_end_position(int staff_i, float building_box_height, int pillar_height, double beam_start_x, double beam_end_x, bool is_beam_line_up, int start_note_number, int end_note_number, out Vector3 beam_start_pos, out Vector3 beam_end_pos, List<bool> staff_i_contains_notes)
    {
        float beam_start_y, beam_end_y;
        beam_start_y = get_note_y(pillar_height, building_box_height, start_note_number, out float start_step);
        beam_end_y = get_note_y(pillar_height, building_box_height, end_note_number, out float end_step);
        int get_note_stem_length_in_bar_line_units_pixels = get_note_stem_length_in_bar_line_units(is_beam_line_up, start_note_number, staff_i, staff_i_contains_notes);
        float get_note_stem_length_in_bar_line_units_unity_units = building_box_height * get_note_stem_length_in_bar_line_units_pixels / 4;
        // The x offsets scale with the end note's step, so both ends shift right for up beams; the
        // down-beam branch replaces them.
        float beam_to_note_gap_x = end_step * 1.5f;
        float beam_to_note_gap_end_x = end_step * 1.9f;
        if (is_beam_line_up == false) {
            beam_to_note_gap_x = -end_step * m_space_added_at_measure_start_in_quarters;
            beam_to_note_gap_end_x = end_step * 0.2f;
            get_note_stem_length_in_bar_line_units_unity_units = -get_note_stem_length_in_bar_line_units_unity_units;
        }
        beam_start_pos = new Vector3((float)beam_start_x + beam_to_note_gap_x, beam_start_y + get_note_stem_length_in_bar_line_units_unity_units, -0.5f);
        beam_end_pos = new Vector3((float)beam_end_x + beam_to_note_gap_end_x, beam_end_y + get_note_stem_length_in_bar_line_units_unity_units, -0.5f);
    }

   

    /// <summary>
    /// Needs the main beam's computed ends in beam1_data, so the main beam must be drawn first.
    /// Each extra beam lies on a line parallel to the main one, 0.6 quarter-box-heights per level
    /// toward the notes. Example: box height 8 and beam 2 give a 1.2 offset, below the main beam
    /// when it is up.
    /// </summary>
    private GameObject draw_sub_beam(int staff_i, int beam_number, BeamData beam_data, BeamData beam1_data, int pillar_height, float building_box_height, bool is_backward_hook = false, bool is_front_hook = false)
    {
        try {
            if (beam_data == null)
                return null;
            if (beam_data.num_of_notes_in_beam <= 0)
                return null;
            if (beam1_data == null) {
                Assets.Code.JLogger.Instance.JDebug_Error("draw_beam() beam1_data==null. Cannot render sub beam without the main beam", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                return null;
            }
            GameObject musicNotePrefab = get_music_note("Line");
            if (musicNotePrefab == null) {
                Debug.Log("Failed to find prefab Line");
                return null;
            }
            Vector3 new_position = new Vector3(0, 0, 0);
            GameObject new_beam = Instantiate(musicNotePrefab, new_position, Quaternion.identity);
            new_beam.transform.SetParent(m_staff_notes_parent_list[staff_i].transform);
            float gap_between_beams = building_box_height / 4;
            float extentingSubBeamBeyndStaving = 0.6f;
            beam_data.beam_start = get_sub_beam_point(beam_data.start_x_placement, beam1_data.beam_start, beam1_data.beam_end, extentingSubBeamBeyndStaving * gap_between_beams, beam_number, beam1_data.is_beam_line_up);
            beam_data.beam_end = get_sub_beam_point(beam_data.end_x_placement, beam1_data.beam_start, beam1_data.beam_end, extentingSubBeamBeyndStaving * gap_between_beams, beam_number, beam1_data.is_beam_line_up);

            float beam_to_note_gap_x = 0, beam_to_note_gap_end_x = 0;
            float beam_to_note_gap_draw = building_box_height / 8;
            // Only up beams get extra x offsets, larger at the end than at the start; down-beam
            // sub-beams keep the x taken from the main beam line.
            if (beam_data.is_beam_line_up == true)
            {
                beam_to_note_gap_x = beam_to_note_gap_draw * 1.5f;
                beam_to_note_gap_end_x = beam_to_note_gap_draw * 1.8f;
            }
            beam_data.beam_start.x += beam_to_note_gap_x;
            beam_data.beam_end.x += beam_to_note_gap_end_x;
            LineRenderer lr = new_beam.GetComponent<LineRenderer>();

            if (is_backward_hook)
            {
                Vector3 diff = beam_data.beam_start - beam_data.beam_end;
                diff.Normalize();
                beam_data.beam_start = beam_data.beam_end + (diff * beam_to_note_gap_draw * 2.5f);
            }
            else if (is_front_hook)
            {
                Vector3 diff = beam_data.beam_end - beam_data.beam_start;
                diff.Normalize();
                beam_data.beam_end = beam_data.beam_start + (diff * beam_to_note_gap_draw * 2.5f);
            }

            lr.SetPosition(0, beam_data.beam_start);
            lr.SetPosition(1, beam_data.beam_end);


            if (m_beam_stam_material != null)
                lr.material = m_beam_stam_material;
            lr.widthMultiplier = m_beam_line_width;
            return new_beam;
        }
        catch (Exception ex) {
            Assets.Code.JLogger.Instance.JDebug_Error(string.Format("draw_sub_beam() catch={0}", ex), null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return null;
        }
    }

    /// <summary>
    /// Finds where start_x_placement falls along the main beam (0 at its start, 1 at its end) and
    /// interpolates y there. For up beams the gap is negated so deeper levels move down toward the
    /// note heads, and each level beyond the first adds one gap.
    /// </summary>
    private Vector3 get_sub_beam_point(double start_x_placement, Vector3 beam_start, Vector3 beam_end, float gap_between_beams, int beam_number, bool is_beam_line_up)
    {
        // When the main beam's ends share x, the ratio would divide by zero, so the main beam's
        // start y is returned.
        if (beam_start.x == beam_end.x)
        {
            return new Vector3((float)start_x_placement, beam_start.y, beam_start.z); // no need to calcualte, as it is a straight line
        }
        // value from 0 to 1
        float start_x_ratio_place_on_beam = (float)(start_x_placement - beam_start.x) / (beam_end.x - beam_start.x);
        float x_sub_beam_except_gap = beam_start.y + start_x_ratio_place_on_beam * (beam_end.y - beam_start.y);
        if (is_beam_line_up)
            gap_between_beams = -gap_between_beams;
        return new Vector3((float)start_x_placement, x_sub_beam_except_gap + (gap_between_beams * (beam_number - 1)), beam_start.z);
    }

    /// <summary>
    /// Uses the shorter rule for an up beam on the last staff with notes and for a down beam on the
    /// first staff with notes; everything else uses the regular rule. Example: an up beam starting
    /// at note 7 gets 1 on the last staff but 2 elsewhere.
    /// </summary>
    private static int get_note_stem_length_in_bar_line_units(bool is_beam_line_up, 
        int start_note_number, int staff_i, List<bool> staff_i_contains_notes)
    {
        int last_staff_i_with_notes = get_last_staff_i_containig_notes(staff_i_contains_notes);
        if (is_beam_line_up && last_staff_i_with_notes == staff_i)
            return get_note_stem_length_in_bar_line_units_minimum(is_beam_line_up, start_note_number);
        int staffi_0_or_1 = get_first_staff_i_containig_notes(staff_i_contains_notes);
        if (is_beam_line_up==false && staffi_0_or_1==staff_i)
            return get_note_stem_length_in_bar_line_units_minimum(is_beam_line_up, start_note_number);
        return get_note_stem_length_in_bar_line_units(is_beam_line_up, start_note_number);
    }
    /// <summary>
    /// Up beams starting at note 8 or higher, and down beams starting at 0 or lower, get 1 unit;
    /// all others get 2.
    /// </summary>
    private static int get_note_stem_length_in_bar_line_units(bool is_beam_line_up, int start_note_number)
    {
        if (is_beam_line_up)
        {
            if (start_note_number >= 8)// it is B and above extend x length so that the beam is closr to the note
                return 1;
            else
                return 2;
        }
        else
        {
            if (start_note_number <= 0) // it is C and below extend x length so that the beam is closr to the note
                return 1;
            else
                return 2;
        }
    }
    /// <summary>
    /// The thresholds move toward the staff: up beams from note 6 and down beams up to note 2 get 1
    /// unit, others 2.
    /// </summary>
    private static int get_note_stem_length_in_bar_line_units_minimum(bool is_beam_line_up, int start_note_number)
    {
        if (is_beam_line_up)
        {
            if (start_note_number >= 6) // for up lines we want to keep the note high so the note is closr to staff up
                return 1;
            else
                return 2;
        }
        else
        {
            if (start_note_number <= 2) // for down lines we want to keep the note low so the note is closr to staff below
                return 1;
            else
                return 2;
        }
    }

    /// <summary>
    /// The dot sits two steps from the note y, or three for even, nonzero note numbers up to 6, and
    /// is mirrored below for down stems. Example: step 1, note 4, stem down gives -3. The dot is
    /// half a step wide and colored black.
    /// </summary>
    private void add_a_staccato_to_music_note(int staff_i, double x_placement, float note_y, int note_number, float step, Note.StemDirection stem_direction)
    {
        float half_or_one_step = 2 * step; // because find y add a static half line step
        if (note_number % 2 == 0 && note_number != 0 && note_number <= 6)
        {
            half_or_one_step += step;
        }
        if (stem_direction == Note.StemDirection.down)
            half_or_one_step *= -1;
        GameObject musicNotePrefab = get_music_note("Sphere");
        if (musicNotePrefab == null)
        {
            Debug.Log("Failed to find prefab Sphere needed for notes dot");
            return;
        }
        GameObject new_dot = Instantiate(musicNotePrefab, Vector3.zero, Quaternion.identity);
        new_dot.transform.SetParent(m_staff_notes_parent_list[staff_i].transform);
        Vector3 localScale = new Vector3(step / 2, step / 2, step / 2);
        new_dot.transform.localScale = localScale;
        new_dot.transform.Translate((float)x_placement, note_y + half_or_one_step, -0.5f * step, Space.World);
        JUtilities.set_object_color(new_dot, Color.black);
    }

    /// <summary>
    /// Makes a primitive sphere at a world position and parents it with world position kept, so its
    /// world scale stays at the given value when the parent is not rotated.
    /// </summary>
    public static GameObject add_sphere(GameObject parent, Vector3 position, float scale, Color color, string name)
    {
        GameObject jSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        jSphere.transform.position = position;
        jSphere.transform.localScale = new Vector3(scale, scale, scale);
        jSphere.name = name;
        jSphere.transform.SetParent(parent.transform, true);
        JUtilities.set_object_color(jSphere, color);
        return jSphere;
    }

    /// <summary>
    /// Even note numbers lie on a line, so the dot is raised one step into the space above. It is
    /// placed 1.5 steps right of the note x.
    /// </summary>
    private void add_a_dot_to_music_note(int staff_i, double x_placement, float note_y, int note_number, float step)
    {
        if (note_number % 2 == 0)
        {
            note_y += step;
        }
        GameObject musicNotePrefab = get_music_note("Sphere");
        if (musicNotePrefab == null)
        {
            Debug.Log("Failed to find prefab Sphere needed for notes dot");
            return;
        }
        GameObject new_dot = Instantiate(musicNotePrefab, Vector3.zero, Quaternion.identity);
        new_dot.transform.SetParent(m_staff_notes_parent_list[staff_i].transform);
        Vector3 localScale = new Vector3(step / 2, step / 2, step / 2);
        new_dot.transform.localScale = localScale;
        new_dot.transform.Translate((float)x_placement + (step * 1.5f), note_y, -0.5f * step, Space.World);
    }

    /// <summary>
    /// Returns false when the accidental text maps to no prefab, and true once one is placed 2.5
    /// steps left of the note x. get_accidental_prefab_name reports NoAccidental for "flat", so
    /// flats take the first branch with its raised 1.2 y offset.
    /// </summary>
    private bool add_accidental(int staff_i, string accidental, double x_placement, int note_number, float step, int pillar_height, float building_box_height)
    {
        AccidentalEnum accidental_enum;
        string accidental_name = get_accidental_prefab_name(accidental, out accidental_enum);
        if (string.IsNullOrEmpty(accidental_name))
            return false;
        Vector3 hack_to_make_the_text_the_same_size_for_all_accidentals_and_notes = new Vector3(1f, 2f, 1f);

        if (accidental_enum == AccidentalEnum.NoAccidental)
        {
            Vector3 design_time_flat_found = new Vector3(-.54f, 1.2f, 0);
            add_note_generic(staff_i, note_number, accidental_name, 5f, x_placement - step * 2.5f, pillar_height, 
                building_box_height, hack_to_make_the_text_the_same_size_for_all_accidentals_and_notes, design_time_flat_found);
            return true;
        }
        Vector3 design_time = new Vector3(-.54f, 0, 0);
        add_note_generic(staff_i, note_number, accidental_name, 5f, x_placement - step * 2.5f, pillar_height, 
            building_box_height, hack_to_make_the_text_the_same_size_for_all_accidentals_and_notes, design_time);
        return true;
    }

    /// <summary>
    /// Get accidental prefab name needed to be instantiated
    /// </summary>
    private string get_accidental_prefab_name(string accidental, out AccidentalEnum accidental_enum)
    {
        accidental_enum = AccidentalEnum.NoAccidental;
        if (string.IsNullOrEmpty(accidental))
            return null;
        accidental = accidental.ToLower();
        if (accidental == "sharp")
        {
            accidental_enum = AccidentalEnum.Sharp;
            return "Sharp";
        }
        else if (accidental == "flat")
        {
            accidental_enum = AccidentalEnum.NoAccidental;
            return "Flat";
        }
        else if (accidental == "natural")
        {
            accidental_enum = AccidentalEnum.Natural;
            return "Netural";
        }
        return null;
        
    }

    /// <summary>
    /// The size (int)(2*step+0.5) rounds twice the step to the nearest integer for positive steps;
    /// for example step 1.3 gives 3.
    /// </summary>
    private void add_note_finger_number(int staff_i, Fingering finger_tip, double x_placement, float note_y, float step, float pillar_height)
    {
        if (finger_tip == null)
            return;
        float finger_tip_y = get_finger_tip_number_y(staff_i, note_y, finger_tip.Placement, step, pillar_height);
        add_3d_number(staff_i, finger_tip.FingerNumber, (int)(2 * step + 0.5), x_placement, finger_tip_y);
    }

    /// <summary>
    /// Stacks several finger numbers for one note. It reads note_data.locationStart, so it must run
    /// after add_note has stored the note location. On part_staff 2 the spacing is negative and the
    /// start is raised by (count-1) spacings, so the last number lands at the base y. Example: step
    /// 1 and three numbers give heights +5, +2.5 and 0.
    /// </summary>
    private void add_word_finger_numbers(int staff_i, List<int> finger_numbers, int measure_number, GameObject parent_gobj, JNoteData note_data, bool we_have_two_floors, int pillar_height, float building_box_height)
    {
        if (finger_numbers == null)
            return;
        if (finger_numbers.Count == 0)
            return;
        float note_y = get_note_y(pillar_height, building_box_height, note_data.note_number, out float step);
        string clef = "G";
        float y_space_between_finger_number = 2.5f * step;
        float x_space_between_finger_number = step;
        if (note_data.part_staff == 2)
        {
            clef = "F";
            y_space_between_finger_number = -y_space_between_finger_number;
            if (note_data.stem_direction != Note.StemDirection.down)
            {
                if (note_data.duration_in_quarters < 4)
                {
                    x_space_between_finger_number = step * 1.5f;
                }
            }
        }
        float first_finger_number_y = get_finger_tip_number_y(staff_i, note_y, FingerPlacement.top, step, pillar_height);
        // With two floors the G-clef numbers are lifted by a pillar and a box height, and lowered
        // half a spacing when there are several.
        if (we_have_two_floors && clef == "G")
        {
            first_finger_number_y += pillar_height + building_box_height;
            if (finger_numbers.Count > 1)
            {
                float half_step = y_space_between_finger_number * .5f; // .5 because we have a lot of space
                first_finger_number_y -= half_step; // this is charisma for moving it a bit lower and not be close to the staff line
            }
        }
        if (note_data.part_staff== 2 && finger_numbers.Count>1)
        {
            first_finger_number_y -= (y_space_between_finger_number *(finger_numbers.Count-1));
        }
        for (int i = 0; i < finger_numbers.Count; i++)
        {
            int finger_number = finger_numbers[i];
            GameObject gobj = add_3d_number(staff_i, finger_number, (int)(2 * step + 0.5), note_data.locationStart.x + x_space_between_finger_number, first_finger_number_y, parent_gobj);
            JUtilities.set_object_color(gobj, Color.white);
            first_finger_number_y += y_space_between_finger_number;
        }
    }

    /// <summary>
    /// On the G staff the number goes at the higher of the offset note y and a floor ten steps
    /// above the lower pillar, raised further by the between-floors height plus 8 steps when there
    /// are two floors. Other staves place it at height step. The number is yellow and parented to
    /// m_inferred_finger_numbers_parent.
    /// </summary>
    private void add_inferred_finger_number(int staff_i, int inferred_finger_number, double x_placement, float note_y, float step, string clef, float lower_building_pillar_height, float pillar_height_between_floors, string staff, bool do_we_have_two_floors)
    {
        float finger_tip_y, finger_tip_y_relative;
        if (staff == "G")
        {
            float finger_tip_y_for_G_song_above_note = lower_building_pillar_height + (10 * step); // 10 is magic number depends on the height of the 3d number creates later
            if (do_we_have_two_floors)
                finger_tip_y_for_G_song_above_note += pillar_height_between_floors + 8 * step;
            note_y += GameDataManager.m_game_data.finger_number_tip_offset * step;
            finger_tip_y = Math.Max(note_y, finger_tip_y_for_G_song_above_note);
            finger_tip_y_relative = finger_tip_y;
        }
        else
        {
            finger_tip_y = step;
            finger_tip_y_relative = finger_tip_y;
        }

        GameObject gobj = add_3d_number(staff_i, inferred_finger_number, (int)(2 * step + 0.5), x_placement, finger_tip_y_relative, m_inferred_finger_numbers_parent);
        JUtilities.set_object_color(gobj, Color.yellow);
    }

    /// <summary>
    /// The flag forces top placement. The number goes above when placement is above, or when it is
    /// top and the staff is the first staff with notes; every other case goes below.
    /// </summary>
    private float get_finger_tip_number_y(int staff_i, float note_y, FingerPlacement placement, float step, float pillar_height)
    {
        if (m_ignorwe_sheet_music_fingerPlacement) // This is set for example to True for the first feedback at the beginner song where the first    situp might be mistakens
            placement = FingerPlacement.top;
        int staff_i_0_or_1 = get_first_staff_i_containig_notes(m_staff_i_contains_notes);
        if ((placement == FingerPlacement.top && staff_i == staff_i_0_or_1) || (placement == FingerPlacement.above))
            return get_finger_tip_y_above(note_y, step, pillar_height);
        return get_finger_tip_y_below(note_y, step, pillar_height);
    }

    /// <summary>
    /// Example: pillar 20, step 1, tip offset 3 and note y 25 give max(28, 30) = 30.
    /// </summary>
    private static float get_finger_tip_y_above(float note_y, float step, float pillar_height)
    {
        float finger_tip_y_for_G_song_above_note = pillar_height + (10 * step); // 10 is magic number depends on the height of the 3d number creates later
        note_y += GameDataManager.m_game_data.finger_number_tip_offset * step;
        return Math.Max(note_y, finger_tip_y_for_G_song_above_note);
    }

    /// <summary>
    /// Returns step whatever the note y or pillar height.
    /// </summary>
    private static float get_finger_tip_y_below(float note_y, float step, float pillar_height)
    {
        return step;
    }
}
