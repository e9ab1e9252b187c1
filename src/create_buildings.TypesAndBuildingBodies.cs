/*
 * Supplies the helper types and geometry routines for building the score scene: small data holders
 * for curves, beams, clefs and chords, lookups that turn a note's duration and stem direction into
 * a prefab name, and the code that assembles a "measure building". A building is made by creating
 * a textured body under the chosen staff's parent, optionally laying a staff mesh on its face, and
 * adding four scaled pillars beneath it. The staff objects are remembered in a shared list so
 * their visibility can be toggled later. The building texture can be cycled through the loaded
 * materials. The static constructor derives box height, staff step and pillar heights from the
 * texture tile width.
 */
using MusicXml.Domain;
using System;
using UnityEngine;


/// <summary>
/// Here we create the buildings
/// </summary>
public partial class create_buildings : MonoBehaviour
{
    //--------------------ABC--------------------
    private class CurveInfo
    {
        public JNoteData start_note;
        public JNoteData end_note;
        public bool is_tied_curve;
        public double curve_length_in_quarters;
        public bool is_up_curve;

        /// <summary>
        /// Length is the distance between the two notes' positions in quarters, e.g. a curve from
        /// 2.0 to 3.5 quarters gives 1.5; is_up_curve is not set here and stays false until
        /// assigned elsewhere.
        /// </summary>
        public CurveInfo(JNoteData start_note, JNoteData end_note, bool is_tied_curve)
        {
            this.start_note = start_note;
            this.end_note = end_note;
            this.is_tied_curve = is_tied_curve;
            this.curve_length_in_quarters = end_note.quarters_from_beginning - start_note.quarters_from_beginning;
        }
    }
    //--------------------ABC--------------------
    private class BeamData
    {
        public int num_of_notes_in_beam;
        public bool is_beam_line_up;
        public int beam_inclination; // -1: when the first note is on a lower line and the last note is on different line, 0: when all notes are on the same line, +1: when the first note is on a higher line and the last note is on different line
        public int start_note_number;
        public int end_note_number;
        public int highest_note_number; // When beam direction is up the hightest note will have the biggest height in pixels. when beam direction is down, the hightest note number will be the lowest note
        public int lowest_note_number; // When beam direction is up the lowest note will have the smallest height in pixels. When beam direction is down, the lowest note number will be the highest note
        public double start_y;
        public double end_y;
        public JNoteData start_note_data;
        public double start_x_placement;
        public double end_x_placement;
        public UnityEngine.Vector3 beam_start;
        public UnityEngine.Vector3 beam_end;
    }
    public class Clef_Data
    {
        public string clef_prefab_name;
        public int clef_line;
        public float cleff_quarters_space_allocated;
        public ClefSign clef_letter;
        public int staff_i;
        public int part_staff;
        /// <summary>
        /// ScoreStaff is 1-based and stored 0-based in staff_i (staff 1 becomes 0), while PartStaff
        /// is kept unchanged; clef_line and clef_letter are copied from the given clef.
        /// </summary>
        public Clef_Data(int ScoreStaff, int PartStaff, string _clef_prefab_name, Clef clef, float _cleff_quarters_space_allocated)
        {
            clef_prefab_name = _clef_prefab_name;
            clef_line = clef.Line;
            cleff_quarters_space_allocated = _cleff_quarters_space_allocated;
            clef_letter = clef.Sign;
            staff_i = ScoreStaff - 1;
            part_staff = PartStaff;
        }
    }

    public class Chord_Data
    {
        /// <summary>
        /// Start values are sentinels; until a chord's notes update them, the midpoint used by the
        /// prefab-name methods is (MaxValue + MinValue) / 2 = -1 / 2 = 0 in integer arithmetic.
        /// </summary>
        public int min_note_number = Int32.MaxValue;
        public int max_note_number = Int32.MinValue;
        public int note_number = Int32.MinValue;//the note_numer of this note which is represneted

        public Chord_Data()
        {
        }
    }
    //--------------------ABC--------------------
    private enum AccidentalEnum
    {
        NoAccidental = 1,
        Flat = 1,
        Sharp = 2,
        Natural = 3
    }

    private enum CrossOverType
    {
        Nothing,
        ThumbUnder,
        FingerOver,
        Jump
    }
    //--------------------ABC--------------------
    private string get_note_closest_prefab_name(int note_number, MusicXml.Domain.Note.StemDirection stem_dir, double duration_in_quarters, bool is_rest, Chord_Data chord_data)
    {
        // Duration is scaled by 100, so a quarter is 100, a half 200 and a whole 400; rounding
        // absorbs floating error, e.g. 0.4999 quarters becomes 50.
        int duration_x1000 = (int)Math.Round(duration_in_quarters * 100.0);
        // Four quarters or more is answered before the chord midpoint is taken, because whole
        // notes and rests are chosen without a stem direction.
        if (duration_x1000 >= 100 * 4)
        {
            if (is_rest)
                return "Whole_Note_Rest";
            else
                return "Whole_Note";
        }
        // For a chord the stem is decided from the midpoint of its lowest and highest note
        // numbers, e.g. 2 and 7 give 4 with integer division.
        if (chord_data != null) // we have a chord
            note_number = (chord_data.max_note_number + chord_data.min_note_number) / 2;

        // Thresholds are checked from longest to shortest, so a duration takes the longest value
        // it reaches: 3 quarters (300) gives a half prefab and 1.5 quarters (150) a quarter
        // prefab.
        if (duration_x1000 >= 100 * 2)
        {
            if (is_rest)
                return "Whole_Note_Rest";
            else if (is_stem_down(stem_dir, note_number))
                return "Half_Note_2";
            else
                return "Half_Note_1";
        }
        if (duration_x1000 >= 100 * 1)
        {
            if (is_rest)
                return "Quarter_Note_Rest";
            else if (is_stem_down(stem_dir, note_number))
                return "Quarter_Note_2";
            else
                return "Quarter_Note_1";
        }
        // 100 / 2 is 50, an eighth; anything under 50, including zero, falls through to the
        // sixteenth prefabs below.
        if (duration_x1000 >= 100 / 2)
        {
            if (is_rest)
                return "eighth_rest";
            else if (is_stem_down(stem_dir, note_number))
                return "Eighth_Note_2";
            else
                return "Eighth_Note_1";
        }
        // Sixteenth note and shorter
        {
            if (is_rest)
                return "Sixteenth_Note_Rest";
            else if (is_stem_down(stem_dir, note_number))
                return "Sixteenth_Note_2";
            else
                return "Sixteenth_Note_1";
        }
    }
    private bool do_we_need_to_add_a_dot(JNoteData note_data, double duration_in_quarters)
    {
        if (note_data == null)
        {
            return true;
        }

        // A forced dot wins over the duration table.
        if (note_data != null && note_data.force_dot)
        {
            return true;
        }

        // Unlike the prefab lookups, this scales by 1000, so 1.5 quarters becomes 1500 and gets a
        // dot only if 1500 is missing from m_durations1000_that_dont_need_a_dot.
        int duration_x1000 = (int)Math.Round(duration_in_quarters * 1000.0);

        return !m_durations1000_that_dont_need_a_dot.Contains(duration_x1000);
    }
    /// <summary>
    /// An explicit up or down stem is obeyed; otherwise note numbers of 4 (40 / 10) or higher get a
    /// down stem and lower ones an up stem.
    /// </summary>
    public static bool is_stem_up(MusicXml.Domain.Note.StemDirection stem, int note_number)
    {
        if (stem == Note.StemDirection.up)
            return true;
        if (stem == Note.StemDirection.down)
            return false;
        if (note_number >= 40 / 10) // middle line
            return false;
        else
            return true;
    }
    public static bool is_stem_down(MusicXml.Domain.Note.StemDirection stem, int note_number)
    {
        return !is_stem_up(stem, note_number);
    }
    private string get_note_prefab_name(int note_number, MusicXml.Domain.Note.StemDirection stem_dir, double duration_in_quarters, bool is_rest, BeamData beam_data, bool is_our_note_in_the_middle_of_beam1, Chord_Data chord_data)
    {
        // Any beamed note gets the stemless head, whatever its duration or rest flag.
        if (beam_data != null)
            return "quarter_note_without_stem";

        // Same 100-per-quarter scale as get_note_closest_prefab_name, but only exact values match,
        // so dotted values such as 150 return null.
        int duration_x1000 = (int)Math.Round(duration_in_quarters * 100.0);

        if (chord_data != null) // we have a chord
            note_number = (chord_data.max_note_number + chord_data.min_note_number) / 2;

        if (duration_x1000 == 100)
        {
            if (is_rest)
                return "Quarter_Note_Rest";
            else if (is_stem_down(stem_dir, note_number))
                return "Quarter_Note_2";
            else
                return "Quarter_Note_1";
        }
        if (duration_x1000 == 200)
        {
            if (is_rest)
                return "Whole_Note_Rest";
            else if (is_stem_down(stem_dir, note_number))
                return "Half_Note_2";
            else
                return "Half_Note_1";
        }
        if (duration_x1000 == 400)
        {
            if (is_rest)
                return "Whole_Note_Rest";
            else
                return "Whole_Note";
        }
        if (duration_x1000 == 50)
        {
            if (is_rest)
                return "eighth_rest";
            else if (is_stem_down(stem_dir, note_number))
                return "Eighth_Note_2";
            else
                return "Eighth_Note_1";
        }
        if (duration_x1000 == 25)
        {
            if (is_rest)
                return "Sixteenth_Note_Rest";
            else if (is_stem_down(stem_dir, note_number))
                return "Sixteenth_Note_2";
            else
                return "Sixteenth_Note_1";
        }

        // A null name makes get_music_note return null as well.
        return null;
    }
    /// <summary>
    /// Eight steps fill one box height and the result is pillar height plus note_number steps: box
    /// 40, pillar 20 and note 4 give step 5 and y 40.
    /// </summary>
    private static float get_note_y(int pillar_height, float building_box_height, int note_number, out float step)
    {
        step = building_box_height / 8f;
        return step * note_number + pillar_height;
    }
    /// <summary>
    /// Linear search of m_notes_prefabs by exact name; a null name, null entries and no match all
    /// yield null.
    /// </summary>
    private GameObject get_music_note(string name)
    {
        if (name == null)
            return null;

        foreach (GameObject prefab in m_notes_prefabs)
        {
            if (prefab != null && prefab.name == name)
                return prefab;
        }
        return null;
    }
    /// <summary>
    /// Returns the first material with this name, or null if none matches.
    /// </summary>
    private Material get_material(string name)
    {
        foreach (Material material in m_materials)
        {
            if (material.name == name)
                return material;
        }
        return null;
    }
    /// <summary>
    /// The building is built at the origin and then shifted along x, using the y size of
    /// m_master_pillar_size as the master pillar height.
    /// </summary>
    private GameObject create_a_measure_building(int staff_i, float pillar_height, float building_height, double building_x_width, double x_placement, bool create_staff = true)
    {
        GameObject building_gobj = create_a_building(staff_i, m_master_pillar_size.y, pillar_height, (float)building_x_width, m_width_for_one_texture_tile, building_height, create_staff);
        building_gobj.transform.Translate((float)x_placement, 0f, 0f);
        return building_gobj;
    }
    private GameObject create_a_building(int staff_i, float master_pillar_height, float pillar_wanted_height, float building_x_width, float building_z_width, float building_body_height, bool create_staff = true)
    {
        // A non-positive master height returns null before anything is created; the pillar code
        // divides by this value.
        if (master_pillar_height <= 0f)
            return null;

        // The body is made first because the staff and the pillars are parented to it.
        GameObject building_gobj = do_building_main_body(staff_i, pillar_wanted_height, building_x_width, building_z_width, building_body_height);
        if (create_staff)
        {
            GameObject staff_gobj = add_staff_object(pillar_wanted_height, building_x_width, building_z_width, building_body_height, building_gobj);
            // Recording the staff lets show_staff_cleff_time_and_key_signature toggle it later.
            if (staff_gobj != null)
                m_gameObjects_of_staff_cleff_time_key_signature.Add(staff_gobj);
        }
        do_building_4_pillars(master_pillar_height, pillar_wanted_height, building_x_width, building_z_width, building_gobj);
        return building_gobj;
    }
    private GameObject add_staff_object(float pillar_wanted_height, float building_x_width, float building_z_width, float building_body_height, GameObject building_gobj)
    {
        GameObject staff_prefab = get_music_note("Staff");
        if (staff_prefab == null)
            return null;

        //=== the staff lies flat on the front of the building ===
        Quaternion rotation = Quaternion.AngleAxis(-90f, Vector3.right);
        // Rotated -90 degrees about x, so local y points into world depth and local z into world
        // height.
        GameObject staff_gobj = Instantiate<GameObject>(staff_prefab, Vector3.zero, rotation);
        staff_gobj.transform.SetParent(building_gobj.transform, true);

        MeshRenderer staff_renderer = staff_gobj.GetComponent<MeshRenderer>();
        if (staff_renderer == null)
            return staff_gobj;

        //=== stretch the staff over the whole building body ===
        staff_gobj.transform.localScale = Vector3.one;
        Vector3 staff_size = staff_renderer.bounds.size;
        staff_gobj.transform.localScale = new Vector3((float)((double)building_x_width / staff_size.x), (float)(1d / staff_size.z), (float)((double)building_body_height / staff_size.y));

        Vector3 bounds_max = staff_renderer.bounds.max;
        Vector3 bounds_min = staff_renderer.bounds.min;
        // Moves the staff so its left edge is at x 0, its bottom at pillar height and its far side
        // at z 0, the body's front face.
        staff_gobj.transform.Translate(-bounds_min.x, -bounds_min.y + pillar_wanted_height, -bounds_max.z, Space.World);

        // Setting the color through .material gives this staff its own material instance.
        staff_renderer.material.color = new Color(0.1f, 0.1f, 0.1f);
        return staff_gobj;
    }
    public void show_staff_cleff_time_and_key_signature(Buttons_panel.ShowStaffElements show)
    {
        // ShowAll and HideStaffAndClef switch every recorded object; any other value keeps only
        // objects whose name contains "Staff", which instantiated copies of the "Staff" prefab do.
        if (show == Buttons_panel.ShowStaffElements.ShowAll)
        {
            foreach (GameObject gobj in m_gameObjects_of_staff_cleff_time_key_signature)
                gobj.SetActive(true);
            return;
        }
        if (show == Buttons_panel.ShowStaffElements.HideStaffAndClef)
        {
            foreach (GameObject gobj in m_gameObjects_of_staff_cleff_time_key_signature)
                gobj.SetActive(false);
            return;
        }

        //=== show only the staff ===
        foreach (GameObject gobj in m_gameObjects_of_staff_cleff_time_key_signature)
        {
            if (gobj.name.Contains("Staff"))
                gobj.SetActive(true);
            else
                gobj.SetActive(false);
        }
    }
    public void switch_building_texture()
    {
        J_sound_manager.play_sound("Simple Click Sound 5", false, 0);

        // Cycles through the materials and wraps to 0, e.g. with 3 materials index 2 moves to 0.
        m_last_building_material_index++;
        if (m_last_building_material_index >= m_materials.Count)
            m_last_building_material_index = 0;

        Material material = m_materials[m_last_building_material_index];
        // The chosen material is passed to every staff building parent.
        foreach (GameObject staff_building_parent in m_staff_building_parent_list)
            gl_mesh.set_material_recursive(staff_building_parent, material, null, "Staff", m_width_for_one_texture_tile);
    }
    private GameObject do_building_main_body(int staff_i, float pillar_wanted_height, float building_x_width, float building_z_width, float building_body_height)
    {
        GameObject body_gobj = Instantiate<GameObject>(m_master_house_body, Vector3.zero, Quaternion.identity);
        // m_staff_building_parent_list must hold an entry for staff_i.
        body_gobj.transform.SetParent(m_staff_building_parent_list[staff_i].transform);

        Renderer body_renderer = body_gobj.GetComponent<Renderer>();
        // One texture repeat per m_width_for_one_texture_tile units, e.g. width 100 with tile 40
        // repeats 2.5 times across.
        body_renderer.material.mainTextureScale = new Vector2(building_x_width / m_width_for_one_texture_tile, building_body_height / m_width_for_one_texture_tile);

        Vector3 body_size = body_renderer.bounds.size;
        // Scale is the wanted size divided by the current renderer size on each axis.
        body_gobj.transform.localScale = new Vector3(building_x_width / body_size.x, building_body_height / body_size.y, building_z_width / body_size.z);

        //=== move the body so its lower corner sits on top of the pillars ===
        Vector3 offset = -1f * body_renderer.bounds.min;
        // Subtracting the bounds minimum puts the lower corner at the origin, then the body is
        // raised by the pillar height so it sits on the pillars.
        body_gobj.transform.Translate(offset.x, offset.y + pillar_wanted_height, offset.z);
        return body_gobj;
    }
    private void do_building_4_pillars(float master_pillar_height, float pillar_wanted_height, float building_x_width, float building_z_width, GameObject building_gobj)
    {
        float pillar_width_x, pillar_width_z;

        GameObject pillar1 = create_pillar_at_the_origin(building_gobj, master_pillar_height, pillar_wanted_height, out pillar_width_x, out pillar_width_z);
        // Pillars are inset from each corner by 10% of a pillar's width.
        float margin = pillar_width_x * 0.1f;
        pillar1.transform.Translate(margin, 0f, margin);
        // SetParent keeps world position, so the corner translation survives parenting.
        pillar1.transform.SetParent(building_gobj.transform, true);

        GameObject pillar2 = create_pillar_at_the_origin(building_gobj, master_pillar_height, pillar_wanted_height, out pillar_width_x, out pillar_width_z);
        pillar2.transform.Translate(building_x_width - pillar_width_x - margin, 0f, margin);
        pillar2.transform.SetParent(building_gobj.transform, true);

        GameObject pillar3 = create_pillar_at_the_origin(building_gobj, master_pillar_height, pillar_wanted_height, out pillar_width_x, out pillar_width_z);
        pillar3.transform.Translate(margin, 0f, building_z_width - pillar_width_z - margin);
        pillar3.transform.SetParent(building_gobj.transform, true);

        GameObject pillar4 = create_pillar_at_the_origin(building_gobj, master_pillar_height, pillar_wanted_height, out pillar_width_x, out pillar_width_z);
        pillar4.transform.Translate(building_x_width - pillar_width_x - margin, 0f, building_z_width - pillar_width_z - margin);
        pillar4.transform.SetParent(building_gobj.transform, true);
    }
    private GameObject create_pillar_at_the_origin(GameObject parent, float master_pillar_height, float pillar_wanted_height, out float pillar_width_x, out float pillar_width_z)
    {
        GameObject pillar_gobj = Instantiate<GameObject>(m_master_pillar, Vector3.zero, Quaternion.identity);

        // Pillar width is half the box height; with master height 10, wanted 20 and box 40 the
        // width is 20, the y scale 2 and the x and z scale 2.
        float pillar_width = m_building_box_height * 0.5f;
        float y_scale = pillar_wanted_height / master_pillar_height;
        float xz_scale = pillar_width / master_pillar_height;
        pillar_gobj.transform.localScale = new Vector3(xz_scale, y_scale, xz_scale);

        //=== move the pillar so its lower corner is at the origin ===
        Renderer pillar_renderer = pillar_gobj.GetComponent<Renderer>();
        Vector3 bounds_min = pillar_renderer.bounds.min;
        // Shifting by the negative bounds minimum puts the pillar's lower corner at the origin so
        // the caller can place it by corner offsets.
        pillar_gobj.transform.Translate(-1f * bounds_min);

        // Measured after scaling so the returned widths are the real x and z sizes used for corner
        // placement.
        Vector3 pillar_size = pillar_renderer.bounds.size;
        pillar_width_x = pillar_size.x;
        pillar_width_z = pillar_size.z;

        gl_mesh.set_gameObject_mainTextureScale(pillar_gobj, pillar_width / m_width_for_one_texture_tile, pillar_wanted_height / m_width_for_one_texture_tile);
        return pillar_gobj;
    }
    static create_buildings()
    {
        // Everything derives from the tile width: a tile of 40 gives a box height of 40, a staff
        // step of 5 and 20 between floors (truncated to int).
        m_building_box_height = m_width_for_one_texture_tile;
        m_staff_step = m_building_box_height / 8;
        m_pillar_height_between_floors = (int)(m_building_box_height / 2);
        m_lower_building_pillar_height = 20; // we dont want it to be lower than 20, so there will be a pace to see the text
        m_squeez_factor = 1;
        m_number_of_steps_above_top_staff = 2;

        // The street x length starts at zero.
        m_street_x_length = 0;
    }
    public create_buildings()
    {
    }
}
