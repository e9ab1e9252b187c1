using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Assets.Code;
using MusicXml;
using MusicXml.Domain;
using MusicXml.Helpers;

public partial class create_buildings : MonoBehaviour {

    void check_notes_order(string title, List<JNoteData> notes_data) {

        if (notes_data == null) {
            return; 
        }
        if (notes_data.Count == 0) {
            return;
        }
        StringBuilder sb = new StringBuilder();

        sb.Append(title+": \r\n");
        int prev_measure = -1;
        string prev_note_str = "";
        double prev_note_pos = -1;
        foreach (JNoteData nd in notes_data) {
            string note_str = string.Format("Measure={0} key_num={1} pos={2} voice={3} staff={4}; \r\n", nd.measure_number, nd.piano_key_number_normalized, nd.quarters_from_beginning, nd.voice, nd.part_staff);
            // Logs three ordering rules: measures never go down, positions never go down, and the
            // first note of a new measure never shares the previous note's position. Every breach
            // is added to the error message, and checking goes on.
            if (nd.measure_number<prev_measure) {
                string s = string.Format("{0} - Measure order mismatch. note with measure {1} comes after note with a higher measure {2}. note info={3} prev note info={4}", title, nd.measure_number, prev_measure, note_str, prev_note_str);
                m_building_order_error_message += s;
                Debug.LogError(s);
            }
            double this_pos = nd.quarters_from_beginning;
            if (this_pos < prev_note_pos) {
                string s=string.Format("{0} - Note order mismatch. note with pos {1} comes after note with a higher pos {2}. note info={3} prev note info={4}", title, this_pos, prev_note_pos, note_str, prev_note_str);
                m_building_order_error_message += s;
                Debug.LogError(s);
            }
            // The first note has prev_measure -1 and prev_note_pos -1, so none of the checks can
            // fire for it.
            if (nd.measure_number != prev_measure && this_pos == prev_note_pos) {
                string s = string.Format("{0} - Problem with note position. note in a new measure cant be in the same position as last note on prev measure. both notes have pos={1}. note info={2} prev note info={3}", title, this_pos, note_str, prev_note_str);
                m_building_order_error_message += s;
                Debug.LogError(s);
            }
            sb.Append(note_str);
            prev_measure = nd.measure_number;
            prev_note_str = note_str;
            prev_note_pos = this_pos;
            }
        }

    void create_one_big_white_squad_for_background(float street_length) {
        m_white_quad_background_gobj= GameObject.Instantiate(m_white_quad_prefab, Vector3.zero, Quaternion.identity);
        m_white_quad_background_gobj.transform.SetParent(m_top_level_gameObject.transform);
        m_white_quad_background_gobj.transform.position = new Vector3(0, 0, -0.1f);
        m_white_quad_background_gobj.SetActive(false);
        }

    private Dictionary<int, GameObject> build_stripe_quads(float start_x, float stripe_length, float z, float pillar_height, float building_box_height, bool we_have_the_G_staff, bool we_have_the_F_staff, bool wide_stripes_with_overlapping) {
        // Without a G staff the range goes only up to 64. Without an F staff it starts at 55. Only
        // white pitches get stripes, from high to low.
        int high_midi_num = 84; // C in octave 6 (definition is higher then how it will be used. a staff doesnt have overlapping notes like this)
        if (!we_have_the_G_staff) {
            high_midi_num = 64; //if no G staff stop the higher notes like C in octave 6 and start with 64
            }
        int low_midi_num = 36; // C in octave 2 (definition is lower then how it will be used. a staff doesnt have overlapping notes like this)
        if (!we_have_the_F_staff) {
            low_midi_num = 55; //if no F staff stop the lower notes like C in octave 2 and start with 55
            }
        Dictionary<int, GameObject> midi_stripe_gobj = new Dictionary<int, GameObject>(high_midi_num - low_midi_num + 1);
        int white_key_index = -1;            // the white stripes are placed one next to the other, and black keys are 'over' the identation between the stripes
        float stripe_height;
        // Overlapping stripes are a quarter of the box height. Touching stripes are an eighth.
        if (wide_stripes_with_overlapping) {
            stripe_height = building_box_height / 4; //hard to say what a nice height is for overlappnig stripes, need to try on a device
        }
        else {
            stripe_height = building_box_height / 8;  // standard stripes will touch eachother, so they will be thinner.
        }
        for (int pitch = high_midi_num; pitch >= low_midi_num; pitch--) {
            if (JMusic.is_midi_number_white(pitch)) {
                white_key_index++;
                GameObject one_white_key_stripe = GameObject.Instantiate(m_stripe_quad_prefab, Vector3.zero, Quaternion.identity);
                one_white_key_stripe.transform.SetParent(m_stripes_parent.transform);
                midi_stripe_gobj.Add(pitch, one_white_key_stripe);
                float y_center = car.get_staff_y_coord(pitch, we_have_the_F_staff, pillar_height, building_box_height);
                one_white_key_stripe.transform.localScale = new Vector3(stripe_length, stripe_height, 1);
                one_white_key_stripe.transform.position = new Vector3(start_x + stripe_length / 2, y_center, z);
                // Stripes start hidden. show_stripe turns them on.
                one_white_key_stripe.SetActive(false);
                Color c = JMusic.get_color_for_midi_note(pitch);
                JUtilities.set_object_color(one_white_key_stripe, c);
                }
            }
        return midi_stripe_gobj;
        }

    internal static void show_stripe(JNoteData target_note, int midi_number, bool show) {

        if (GameDataManager.m_game_data.stripes_mode == StripeMode.Never) {
            return;
        }

        // In OnlyWhenWrongNote mode stripes appear only when there is no target note.
        if (GameDataManager.m_game_data.stripes_mode == StripeMode.OnlyWhenWrongNote) {
            if (target_note != null) { //target_note==null , happens at the beginning when no note is played / no target note determined. in this case stripes are shown (if stripes mode is OnlyWhenWrongNote)
                return;
            }
        }

        if (target_note != null) {
            // Stripes are stored under the pitch without its alteration, which is the white key
            // beside it.
            if (!m_midi_stripe_gobj.TryGetValue(target_note.midi_number_without_alter, out GameObject stripe_gobj) || stripe_gobj == null) { //Shouldnt happen
                return;
                }
            if (show) {
                JAnimateAlphaJob.do_job(stripe_gobj, 1, 0, 1, false);
                }
            else {
                stripe_gobj.SetActive(false);
                }
            }
        else //target_note==null, -> this is end of game. arrived a the end and now activating the firework , and show stripes if stripes mode is 'OnlyWhenWrongNote'
            {
            // A black pitch is moved down one semitone to the white stripe below it, because only
            // white pitches have stripes.
            if (!JMusic.is_midi_number_white(midi_number)) {
                midi_number -= 1;
                }
            if (!m_midi_stripe_gobj.TryGetValue(midi_number, out GameObject stripe_gobj) || stripe_gobj == null) { //this shouldnt happen, but seems like it is happening -changed to this logic til finding the bug
                return;
                }
            if (show) {
                JAnimateAlphaJob.do_job(stripe_gobj, 1, 0, 1,false);
                }
            else {
                stripe_gobj.SetActive(false);
                }
            }
        }

    private Color get_random_color(int i) {
        if (i % 5 == 0) {
            return Color.red;
        }
        if (i % 5 == 1) {
            return Color.green;
        }
        if (i % 5 == 2) {
            return Color.blue;
        }
        if (i % 5 == 3) {
            return Color.white;
        }
        return Color.black;
    }

    private bool is_measure_array_all_null(JMeasureData[] arr) {
        foreach (JMeasureData md in arr) {
            if (md != null) {
                return false;
            }
        }
        return true;
    }
    private string check_staff_G_and_F_mismatch(JMeasureData[] m_G_staff_measure_data, JMeasureData[] m_F_staff_measure_data) {

        if (m_G_staff_measure_data == null || m_F_staff_measure_data == null) {
            return null;
        }

        if (m_G_staff_measure_data.Length == 0 || m_F_staff_measure_data.Length == 0) {
            return null;
        }
        
        // If either staff has no measures at all, no comparison is made.
        if (is_measure_array_all_null(m_G_staff_measure_data) || is_measure_array_all_null(m_F_staff_measure_data)) {
            return null;
        }
            
        StringBuilder sb = new StringBuilder(200);
        int errors_found = 0;
        int i;
        // Only indices both staves have are compared. Extra measures on the longer staff are not
        // reported.
        for (i=0; i< Math.Min(m_G_staff_measure_data.Length, m_F_staff_measure_data.Length); i++) {
            JMeasureData G_md=m_G_staff_measure_data[i];
            JMeasureData F_md = m_F_staff_measure_data[i];
            if (G_md==null && F_md==null) {
                continue;
                }
            int measure_num = i + 1;
            if (G_md != null && F_md == null) {
                errors_found += 1;
                sb.Append(string.Format("{0}) Measure {1} doesnt exist in the F Clef, ",errors_found,measure_num));
                continue;
                }
            if(G_md==null && F_md != null) {
                errors_found += 1;
                sb.Append(string.Format("{0}) Measure {1} doesnt exist in the G Clef, ", errors_found, measure_num));
                continue;
                }
            // Widths are rounded to the nearest whole unit before comparing, so differences below
            // half a unit are ignored.
            int g_widthint = (int)(G_md.width_x + 0.5f);
            int f_widthint = (int)(F_md.width_x + 0.5f);
            if (g_widthint != f_widthint) {
                errors_found += 1;
                string weidth_problem_staff_name = "F";
                // The staff with the larger width is named as the one that needs more room.
                if (g_widthint > f_widthint) {
                    weidth_problem_staff_name = "G";
                    }
                sb.Append(string.Format("{0}) Measure {1} is different between the F Clef and the G clef. Measure {2} in the {3} clef needs more space to draw the elements. This could happen if a measure doesn’t match the staff time signature. For example in one clef we might have 4 quarter notes but in the other clef the same measure has only 3 (with no rest symbol to make it fit the time signature ). To fix it, edit the used MusicXML text and fix the measure so both the G and the F measure have the same length (add a note or a rest symbol etc) . The length of G clef (in pixels ...) is {4}, The length of the F clef is {5})., ", errors_found, measure_num,measure_num,weidth_problem_staff_name,g_widthint,f_widthint));
                }
            }
        if (errors_found==0) {
            return null;
            }
        //remove last ", ", (2 chars)
        sb.Length -= 2;
        string message_for_user = string.Format("Error in MusicXML file. File need to be edited. (Measure numbering starts with 1. Productid={0} Ver={1}). {2} errors were found: {3}",GameDataManager.m_product.ProductId, GameDataManager.m_product.Version, errors_found, sb);
        JLogger.Instance.JDebug_Error(message_for_user);
        return message_for_user;
        }

    private void build_grandStaf_gobj_heirarchy(int score_number_of_staves) {

        m_top_level_gameObject = new GameObject("LevelParent");
        m_terrain_parent = new GameObject("TerrainParent");
        m_road_parent = new GameObject("RoadParent");
        m_terrain_parent.transform.SetParent(m_top_level_gameObject.transform);
        m_road_parent.transform.SetParent(m_top_level_gameObject.transform);

        m_grand_staff_gobj = new GameObject("GrandStaff");
        m_grand_staff_gobj.transform.SetParent(m_top_level_gameObject.transform);

        m_staff_top_gobj_list = Create_Gobj_list(score_number_of_staves, m_grand_staff_gobj, "Staff");
        m_staff_notes_parent_list = Create_Gobj_list(score_number_of_staves, m_staff_top_gobj_list, "NotesOfStaff");
        m_staff_building_parent_list = Create_Gobj_list(score_number_of_staves, m_staff_top_gobj_list, "BuildingsOfStaff");

        m_staff_notes_data_list = new List<List<JNoteData>>(score_number_of_staves);

        m_stripes_parent = new GameObject("StripesParent");
        m_stripes_parent.transform.SetParent(m_grand_staff_gobj.transform);

        m_Tied_curves_parent = new GameObject("TiedCurvesParent");
        m_Tied_curves_parent.transform.SetParent(m_grand_staff_gobj.transform);

        m_Slur_curves_parent = new GameObject("SlurCurvesParent");
        m_Slur_curves_parent.transform.SetParent(m_grand_staff_gobj.transform);

        m_ThumbUnder_tips_parent = new GameObject("ThumbUnderTipsParent");
        m_ThumbUnder_tips_parent.transform.SetParent(m_grand_staff_gobj.transform);

        m_inferred_finger_numbers_parent = new GameObject("InferredFingerNumbersParent");
        m_inferred_finger_numbers_parent.transform.SetParent(m_grand_staff_gobj.transform);
    }

    private List<GameObject> Create_Gobj_list(int score_number_of_staves, GameObject parent, string base_name) {
        List<GameObject> return_list = new List<GameObject>(score_number_of_staves);
        for (int i = 0; i < score_number_of_staves; i++) {
            GameObject new_gobj = new GameObject(base_name + i.ToString());
            new_gobj.transform.SetParent(parent.transform);
            return_list.Add(new_gobj);
        }
        return return_list;
    }

    /// <summary>
    /// parents must hold at least score_number_of_staves items. Child i is placed under parents[i].
    /// </summary>
    private List<GameObject> Create_Gobj_list(int score_number_of_staves, List<GameObject> parents, string base_name) {
        List<GameObject> return_list = new List<GameObject>(score_number_of_staves);
        for (int i = 0; i < score_number_of_staves; i++) {
            GameObject new_gobj = new GameObject(base_name + i.ToString());
            new_gobj.transform.SetParent(parents[i].transform);
            return_list.Add(new_gobj);
        }
        return return_list;
    }
    public static void init_level_set_lighting_settings() {
        RenderSettings.skybox.SetFloat("_Exposure", 1);//init, for android background
        JUtilities.set_light_intensity("Directional Light", 1.0f);//for the statue. I want to normlize all lights
        RenderSettings.ambientIntensity = 1; //for the statue. I want to normlize all lights
        RenderSettings.reflectionIntensity = 1; //for the statue. I want to normlize all lights

        RenderSettings.ambientSkyColor = new Color(0.375f, 0.375f, 0.375f); // for middle intensity. Hopefully. 

        }
    private static bool destroy_prev_level_built(int level_number) {
        if (m_top_level_gameObject == null) {
            return false;
        }
        // Returns true, keeping the hierarchy, only when the same level is already built.
        // Otherwise the old hierarchy is destroyed and false is returned.
        if (level_number == m_level_built ) {
            return true;
        }
        // Destroy takes effect at the end of the frame. The reference is cleared at once.
        Destroy(m_top_level_gameObject, 0);
        m_top_level_gameObject = null;
        return false;
    }

    private List<JNotePitch> get_music_unique_notes(List<JNoteData> notes_data, out int music_note_min_octave) {
        // Without notes the output octave is 4 and the list is empty.
        music_note_min_octave = 4; //can be a preior if there is not data
        List<JNotePitch> ret = new List<JNotePitch>(100);
        if (notes_data == null || notes_data.Count == 0) {
            return ret;
            }
        HashSet<int> hs = new HashSet<int>();
        music_note_min_octave = notes_data.Min(x => x.octave);
        foreach(JNoteData nd in notes_data) {
            // Octave*12 plus the letter enum identifies a unique pitch. The normalized key number
            // counts from the lowest octave present, so the lowest octave maps to 0-11.
            int hash = nd.octave * 12 + (int)nd.note_letter_enum;
            nd.piano_key_number_normalized = (nd.octave - music_note_min_octave) * 12 + (int)nd.note_letter_enum;
            if (!hs.Contains(hash)) {
                hs.Add(hash);
                JNotePitch np = new JNotePitch(nd.note_letter_enum, nd.octave, nd.octave - music_note_min_octave);
                ret.Add(np);
                }
            }
        // Sorts by octave*12 plus the letter, lowest pitch first.
        ret.Sort((a, b) => (((int)a.note_num + a.octave*12) - ((int)b.note_num + b.octave*12)));
        return ret;
        }

    private void show_master_objects(bool show) {

        hide_object(m_master_cube,show);
        hide_object(m_master_pillar, show);
        hide_object(m_master_house_body,show);
        }
    private void hide_object(GameObject gobj, bool show) {
        if (gobj != null) {
            gobj.SetActive(show);
            }
        }


    string load_MusicXml_from_file(string musicXml_filename) {
        TextAsset musicXml_TextAsset = Resources.Load<TextAsset>("MusicXml/" + musicXml_filename);
        if (musicXml_TextAsset == null) {
            JLogger.Instance.JDebug_Error("Didnt find MusicXml file in Resources file=" + musicXml_filename);
            return null;
            }
        return musicXml_TextAsset.ToString();
        }
    private double fill_music_notes(Score score, int staff_i, Level_data level, int pillar_height, float building_box_height, int quarter_note_x_space, List<JNoteData> notes_data) {
        notes_data.Clear();
        int part_num = 0;
        foreach (Part part in score.Parts) {
            // Parts whose staves all come before staff_i are skipped but still counted, so
            // part_num stays 1-based for the part that contains staff_i.
            if (part.LastScoreStaff <= staff_i) {
                part_num++;
                continue; //no need to check this one
                }
            if (part.FirstScoreStaff > staff_i + 1) {
                break; //no need to check these , just quit
                }
            part_num++;

            double measure_length_in_quarters = Fill_music_notes_from_part(part_num, staff_i, level.MeasureStart, level.MeasureEnd, pillar_height, building_box_height, quarter_note_x_space, notes_data, part, level.Title);
            // Only the first part that gives notes for this staff is used. Its result is the total
            // x width, even though the variable is named as a measure length.
            if (notes_data.Count > 0) {
                return measure_length_in_quarters;
                }
            }
        return 0;
        }
    /// <summary>
    /// On most scores Score only has one part and the score starts in the first measure. Some scores have measureStart>0Some score is large.
    /// For debugging purpose , allow a part of the score that starts with measureStart and ends with measureEnd.
    /// (another reason for measureStart>0&measureEnd<max may be a large score that will take to much memory in some platforms)
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    static MusicXml.Domain.Score get_score_from_level_MusicXML(Level_data level) {
        string scoreString = level.Xml;
        if (scoreString == null) {
            string title = "Failed processing musicXML";
            string informative = "musicXML is null";
            JLogger.Instance.JDebug_Error(title + informative);
            MessageBox.Show(title, informative);
            return null;
            }

        Score score = null;
        try {
            score = MusicXmlParser.GetScoreFromString(scoreString, level.Hands, level.MeasureStart, level.MeasureEnd);
            // A score with no parts is treated as a failure, and the user sees a message.
            if (score == null || score.Parts == null || score.Parts.Count == 0) {
                string s = "Failed processing musicXML of Level: " + level.Title;
                JLogger.Instance.JDebug_Error(s);
                MessageBox.Show(s, "Level canceled");
                return null;
                }
            }
        catch (Exception ex) {
            string title = "Failed processing musicXML";
            string informative = string.Format(" catch={0} musicXmlStr={1}", ex, scoreString);
            JLogger.Instance.JDebug_Error(title + informative);
            MessageBox.Show(title, string.Format(" exception/error={0}", ex));
            return null;
            }
        return score;
        }

    private double Fill_music_notes_from_part(int part_num, int staff_i, int measureStart, int measureEnd, int pillar_height, float building_box_height, int quarter_note_x_space, List<JNoteData> notes_data, MusicXml.Domain.Part part, string level_title) {

        List<MeasureElement> measure_elements = new List<MeasureElement>(16);
        List<Note> measure_notes = new List<MusicXml.Domain.Note>(16); //like c# lists, this varaible will be reused the new measure

        int numOfMeasuesAdded = 0;

        // Holds the last displayed clef for each staff index. It starts empty for each part, so
        // the first clef found is always drawn.
        Dictionary<int, Clef_Data> staff_lastClefData_dic = new Dictionary<int, Clef_Data>(4); // which Clef data was the last for each staff, so we wont use a clef that was already displayed eg, remove nebundnte clefs
        int fifths = 0;
        (int beats, int beat_type) timeSignature = (4, 4);
        double total_x = 0;
        int quarter_normelized_x_space = quarter_note_x_space;

        // Builds a lead-in building placed one quarter space plus 10 units left of x=0, before the
        // first measure.
        create_a_measure_building(staff_i, pillar_height, building_box_height, quarter_normelized_x_space, -quarter_normelized_x_space-10 , false);

        double last_time_in_q_from_start=0;
        JMeasureData[] measure_data_array = get_measure_data_array(staff_i, part.Measures.Count);
        int measure_normalized_number = 0;
        // A measureStart or range that is out of bounds is reset to -1, which turns off that
        // limit. Play then starts from the first measure instead of failing.
        if (measureStart > part.Measures.Count) {
            Debug.LogError(string.Format("measureStart={0} is bigger then the number of measures in the part={1}", measureStart, part.Measures.Count));
            measureStart = -1;
        }
        if (measureEnd > 0 && measureStart > measureEnd) {
            Debug.LogError(string.Format("measureStart={0} is bigger then measureEnd={1}", measureStart, measureEnd));
            measureStart = -1;
            measureEnd = -1;
        }
        StringBuilder sb_words = new StringBuilder(200);
        sb_words.AppendLine("Level: " + level_title + " Words:");
        int num_of_words_found = 0;

        int last_measure_num_from_xml=0;
        foreach (MusicXml.Domain.Measure measure in part.Measures) {
            try {
                measure_normalized_number++;
                // Called before the measureEnd and measureStart checks, so words are collected
                // even from measures that are skipped.
                num_of_words_found = add_words_to_sb( staff_i, measure_normalized_number, sb_words, num_of_words_found, measure, m_staff_i_contains_notes);


                int fifths_fromLastMeasure=0;
                // Fifths is updated for every measure, including skipped ones, so the first
                // measure shown can carry the key that was in force.
                Key ak = measure.Attributes?.Key ;
                if (ak != null ) {
                    fifths_fromLastMeasure = ak.Fifths;
                    fifths = fifths_fromLastMeasure;
                    }

                //for debugging purposes use only a part of score. measureEnd with a number bigger then 0 will stop after measureEnd
                if (measureEnd > 0) {
                    if (measure_normalized_number > measureEnd) {
                        break;
                        }
                    }
                    
                // Divisions are read before the measureStart skip, so the static last-division
                // value follows every measure, even ones that are not shown.
                int divisions = get_divisions(measure);
                    
                double current_x = collect_measure_notes(measure_normalized_number, measure_elements, measure_notes, measure, divisions);
                // The gap is taken out of the measure's own width here and added back after the
                // building when total_x advances, so every measure keeps the same spacing overall.
                current_x -= m_gap_between_buildings_in_quarters;

                Clef_Data clefData = get_clef_data(staff_i, measure, staff_lastClefData_dic, ref current_x);

                //sometimes there is a staff clef change as the first trible clef in the measure under we need to force a clef change here
                if (clefData == null) {
                    // Even when the clef matches the last one, measures listed as having a clef
                    // change still get the last clef and 0.5 quarter of room.
                    if (Score.Measures_with_ClefChange.Contains(measure.MeasureNumber)) {
                        current_x += 0.5;
                        if (staff_lastClefData_dic.TryGetValue(staff_i, out Clef_Data gclef_data) && gclef_data != null) {
                            clefData = gclef_data;
                        }
                        }

                    }


                // The time signature is tracked before the skip, so a measureStart later in the
                // score still knows the current signature.
                bool is_change_of_time_signature = get_time_signature(measure, out int beats, out int beat_type);
                if (is_change_of_time_signature) {
                    timeSignature = (beats, beat_type);
                }



                if (measureStart > 0) {
                    if (measure_normalized_number < measureStart) {
                        continue;
                    }
                }
                numOfMeasuesAdded++;
                //add clef, key,time signature, barline if needed
                //measures may start with a clef, barline, fifths, time signature etc but some measures may not have them, need to show this info when this is the first measure
                if (measureStart > 0 && numOfMeasuesAdded == 1) { 
                    if (clefData == null) {
                        if (staff_lastClefData_dic.TryGetValue(staff_i, out Clef_Data gclef_data) && gclef_data != null) {
                            clefData = gclef_data;
                            current_x += 0.5;
                            }
                        }
                    if (fifths_fromLastMeasure == 0) {
                        fifths_fromLastMeasure = fifths;
                        }
                    if (!is_change_of_time_signature) {
                        if (timeSignature.beats > 0) {
                            (beats, beat_type) = timeSignature;
                            is_change_of_time_signature = true;
                            }
                        }
                    }

                if (fifths_fromLastMeasure != 0) {
                    // Only a key signature with no clef before it gets the 0.2 spacer. After a
                    // clef, the clef's 0.5 already separates them.
                    if (clefData == null) { //seems some key signature changes after a change_in_clef also, remove this clause if we find exceptions in the future
                        current_x += 0.2f; //An extra space between 'key signature' and 'time signature' pretty saver for transitions between key signatures that need to use a different building instance.
                        }
                    current_x += (float)get_quarters_allocated_for_fifths(fifths_fromLastMeasure); //An extra space between 'key signature' and 'time signature' pretty saver for transitions between key signatures that need to use a different building instance
                }
                if (is_change_of_time_signature) {
                    if (clefData == null && fifths_fromLastMeasure == 0) { //2021: sometimes there are Time signauter changes that come after a change of clef and Key, Dont have an example of a change of time signautre by itself. will comment this line if i find out that Time signatures can ome alone
                        current_x += 0.2f; //An extra space between 'key signature' and 'time signature' pretty saver for transitions between key signatures that need to use a different building instance.
                    }
                    
                                      
                    current_x += (float)get_time_signature_space_in_quarters(beats, beat_type);
                }
                // Width is in quarters times the quarter spacing. Example: 4 quarters - 0.04 gap +
                // 0.5 clef + 0.8 key of 3 fifths + 0.4 time, with 100 per quarter, gives 566.
                double width_x = current_x * quarter_normelized_x_space;

                // A measure number lower than the previous one, such as after a repeat copy, adds
                // one quarter of space before the new building.
                if (measure.MeasureNumber < last_measure_num_from_xml) {
                    total_x += 1 * quarter_normelized_x_space; //make some room between the last measure and the new measure. this room is for the backgorund for the measure counter number.
                    }
                JMeasureData md = new JMeasureData(total_x, width_x, quarter_note_x_space);
                // Indexed by the running measure count, not the number in the XML. The array is
                // sized from part.Measures.Count, so the index stays in range.
                measure_data_array[measure_normalized_number - 1] = md;
                last_measure_num_from_xml = measure.MeasureNumber;

                create_measure(part_num, staff_i, ref last_time_in_q_from_start, clefData, fifths_fromLastMeasure, beats, beat_type, measure_elements, measure_notes, measure_normalized_number, total_x, quarter_note_x_space, divisions, pillar_height, building_box_height, width_x, notes_data, measure, staff_lastClefData_dic);

                // total_x moves forward only for measures that were built. The gap added here
                // gives back what was taken from current_x.
                total_x += width_x + m_gap_between_buildings_in_quarters * quarter_note_x_space; // 4% gap for pitch lines between buildings a colors
            } catch (Exception ex) {
                JLogger.Instance.JDebug_Error(string.Format("fill_music_notes() catch in measure loop measure_num={0} ex={1}",measure_normalized_number,ex));
                }

            }
        if (num_of_words_found > 0) {
            Debug.Log(sb_words);
            }
        return total_x;
    }

    private double get_time_signature_space_in_quarters(int beats, int beat_type) {
        // Single-digit signatures get 0.4 quarter of room. Any two-digit beat count or beat type
        // gets 0.8.
        if (beats < 10 && beat_type < 10) {
            return 0.4f;
            }

        //2021 new: 34/4 and 44/4 are very compact. and 54/4 is over the staff limits.
        return (float)0.8;
        }

    private static bool ShouldMakeAGapBetweenBuildings(MusicXml.Domain.Measure measure) {
        // The check for last repeat copy comes first, so it wins over the repeat rules below.
        if (measure.IsLastRepeatCopy) { //make sure never to make a gap between the last repeat measure of the measure and a copy of a measure to be replayed. because then it looks like the building was recreated.
            return false;
            }
        if (measure.RepeatBackwardTimes>=2) { //if this is a repeated measure, make a gap, this measure building is copied to reappear in some steps.
            return true;
            }
        if (measure.RepaeatEndingEnd != null && measure.RepaeatEndingEnd.Count > 0) { // / end    
            return true;
            }
        return false;
        }

    public static int get_last_staff_i_containig_notes(List<bool> staff_i_contains_notes) {
        if (staff_i_contains_notes==null) {
            return -1;
            }
        // Returns -1 when the list is null or no staff has notes.
        for (int i = staff_i_contains_notes.Count-1; i >= 0; i--) {
            if (staff_i_contains_notes[i]) {
                return i;
                }
            }
        return -1; //not founed
        }
    public static int get_first_staff_i_containig_notes(List<bool> staff_i_contains_notes) {
        if (staff_i_contains_notes == null) {
            return -1;
            }
        for (int i = 0; i < staff_i_contains_notes.Count; i++) {
            if (staff_i_contains_notes[i]) {
                return i;
                }
            }
        return -1; //not founed
        }
    private static int add_words_to_sb( int staff_i, int measure_counter, StringBuilder sb_words, int num_of_words_found, MusicXml.Domain.Measure measure, List<bool> staff_i_contains_notes) {
        int first_staff_i = get_first_staff_i_containig_notes(staff_i_contains_notes);
        if (first_staff_i < 0) {
            return num_of_words_found;
            }
        // Words are logged only once, from the first staff that has notes, so they are not
        // repeated for each staff.
        if (first_staff_i != staff_i) {
            return num_of_words_found;
            }
        if (measure.Words == null) {
            return num_of_words_found;
            }
        foreach (MusicXml.Domain.MeasureWord mw in measure.Words) {
            string default_xy_text="";
            // float.MinValue marks a coordinate that is not set, and those coordinates are left
            // out.
            if (mw.defaultX!=float.MinValue) {
                default_xy_text = string.Format("(X, Y) = ({0},{1})", mw.defaultX, mw.defaultY);
                }
            string relative_xy_text = "";
            if (mw.relativeX != float.MinValue) {
                relative_xy_text = string.Format("REL(X, Y) = ({0},{1})", mw.relativeX, mw.relativeY);
                }
            sb_words.AppendLine(string.Format("measure {0} words={1} staff={2} valign={3} halign={4} {5} {6}", measure_counter,  mw.Word, mw.staff, mw.valign, mw.halign, default_xy_text, relative_xy_text));
            num_of_words_found++;
            }
        return num_of_words_found;
        }
    double get_quarters_allocated_for_fifths(int fifths) {
        if (fifths== 0) {
            return 0;
        }
        int fifths_abs = Math.Abs(fifths);
        // Example: 3 sharps or 3 flats give 0.2 + 0.6 = 0.8 quarter.
        return (float)0.2 + (float)0.2 * fifths_abs;
    }

    JMeasureData[] get_measure_data_array(int ScoreStaff_index, int number_of_measures = -1) {
        // The array is made once for each staff and reused. A later call with a different measure
        // count gets the first array back.
        if (m_staff_measure_data[ScoreStaff_index] == null && number_of_measures < 0) { //shouldnt happen
            return null;
        }
        if (m_staff_measure_data[ScoreStaff_index] == null) { //create a new array
            m_staff_measure_data[ScoreStaff_index] = new JMeasureData[number_of_measures];
        }
        return m_staff_measure_data[ScoreStaff_index];
    }
    private static double collect_measure_notes(int measure_num, List<MusicXml.Domain.MeasureElement> measure_elements, List<MusicXml.Domain.Note> measure_notes, MusicXml.Domain.Measure measure, int divisions) {
        measure_elements.Clear();
        measure_notes.Clear();
        double measure_duration_in_quarters = 0;
        double measure_duration_turnover_candidate=0;
        m_voice_duration_debugDic.Clear();
        // Runs the measure clock in quarters. A note adds MaxDuration/divisions, a backup
        // subtracts and a forward adds. Example: with divisions=2, a note of duration 4 adds 2
        // quarters and a backup of 4 takes the clock back 2 quarters.
        for (int i = 0; i < measure.MeasureElements.Count; i++) {
            MusicXml.Domain.MeasureElement measure_element = measure.MeasureElements[i];
            if (measure_element.Type != MusicXml.Domain.MeasureElementType.Note) {
                if (measure_element.Type == MusicXml.Domain.MeasureElementType.Backup) {
                    Backup backup = (Backup)measure_element.Element;
                    measure_duration_in_quarters -= ((double)backup.Duration / (double)divisions);
                    // A negative clock means the backup goes back past the start of the measure.
                    // The error is recorded and the loop goes on with the negative value.
                    if (measure_duration_in_quarters<0) {
                        string s2 = string.Format(" - measure {0} backup goues to previous measure ! backup={1} backup in quarters={2} current negative measure_duration_in_quarters={3} ", measure_num, backup.Duration, measure_duration_in_quarters, measure_duration_in_quarters);
                        m_building_voices_error_message += s2;
                        JLogger.Instance.JDebug_Error("collect_measure_notes() "+s2);
                    }
                    }
                else if (measure_element.Type == MusicXml.Domain.MeasureElementType.Forward) {
                    Forward forward = (Forward)measure_element.Element;
                    measure_duration_in_quarters += ((double)forward.Duration / (double)divisions);
                    }
                measure_elements.Add(measure_element);
                }
            else {
                Note note = (Note)measure_element.Element;
                
                // Keeps the highest clock value reached before each note. The value is kept but is
                // not returned or read later in this method.
                if (measure_duration_turnover_candidate < measure_duration_in_quarters) {
                    measure_duration_turnover_candidate = measure_duration_in_quarters;
                    }

                measure_duration_in_quarters = move_time_forward_if_not_a_chord(measure, divisions, measure_duration_in_quarters, i, note);

                update_voice_duration(note.Voice, measure_duration_in_quarters, m_voice_duration_debugDic);
                measure_elements.Add(measure_element);
                measure_notes.Add(note);
                }
            }
        // The result is only reported. The measure width returned is still the clock position
        // after the last element, not the longest voice.
        bool error_exist = check_that_all_voices_are_the_same_size(m_voice_duration_debugDic, measure_num, measure_duration_in_quarters);
        return measure_duration_in_quarters;
    }

    /// <summary>
    /// for debugging only
    /// </summary>
    /// <param name="voice_duration_dic"></param>
    /// <param name="measure_num"></param>
    /// <param name="measure_duration_outcome"></param>
    /// <returns></returns>
    private static bool check_that_all_voices_are_the_same_size(Dictionary<int, double> voice_duration_dic, int measure_num, double measure_duration_outcome) { //is here for debugging
        // With zero or one voice there is nothing to compare. Otherwise each voice is compared
        // with the first voice's duration, and an error is reported only when a voice ends later
        // than the final clock, rounded to 3 decimals. A voice that is shorter is not reported.
        if (voice_duration_dic.Count <= 1) {
            return true;
            }
        double prev_duration = voice_duration_dic.First().Value;
        bool error_exist = false;
        double mdo_round = Math.Round(measure_duration_outcome,3);
        foreach (KeyValuePair<int,double> kvp in voice_duration_dic) {
            double this_duration = kvp.Value;
            int voice_num = kvp.Key;
            if (this_duration != prev_duration) {
                double trnd = Math.Round(this_duration,3);
                if (mdo_round < trnd) {
                    string s2 = string.Format(" - measure {0} Voice {1} has a duration of {2} which is bigger than the duration outcome of the measure {3} (after following all backwards and forward instructions). MusicXML file need to be fixed !", measure_num, voice_num, trnd, mdo_round);
                    m_building_voices_error_message += s2;
                    Debug.LogError("collect_measure_notes() " + s2);
                    error_exist = true;
                }
            }
        }
        return error_exist;
        }
    private static void update_voice_duration(int voice, double voice_duration_in_quarters, Dictionary<int, double> m_voice_duration_debugDic) {
        // Keeps the furthest end time seen for each voice. The first note of a voice sets its
        // starting value.
        if (!m_voice_duration_debugDic.TryGetValue( voice, out var val)) {
            m_voice_duration_debugDic[voice] = voice_duration_in_quarters;
            return;
            }
        if (voice_duration_in_quarters > val) {
            m_voice_duration_debugDic[voice] = voice_duration_in_quarters;
            }
        }


    private static double move_time_forward_if_not_a_chord(MusicXml.Domain.Measure measure, int divisions, double measure_duration_in_quarters, int i, Note note) {
        try {
            return move_time_forward_if_not_a_chord_internal(measure, divisions, ref measure_duration_in_quarters, i, note);
            }
        catch (Exception ex) {
            JLogger.Instance.JDebug_Error(string.Format("collect_measure_notes() catch ex={0}",ex));
            }
        return measure_duration_in_quarters;
        }

    /// <summary>
    /// Time advances by this note's MaxDuration unless the next element is a note that does not
    /// move time, so a chord's notes share one start and the measure clock steps once. The last
    /// element, or a note followed by a backup, forward or other non-note element, always moves
    /// time forward.
    /// </summary>
    private static double move_time_forward_if_not_a_chord_internal(MusicXml.Domain.Measure measure, int divisions, ref double measure_duration_in_quarters, int i, Note note) {
        if (i == measure.MeasureElements.Count - 1 || measure.MeasureElements[i + 1].Type != MeasureElementType.Note) {
            measure_duration_in_quarters += ((double)note.MaxDuration / (double)divisions);
            return measure_duration_in_quarters;
            }
        Note next_note = (Note)measure.MeasureElements[i + 1].Element;
        if (!does_this_note_NOT_move_time(note, next_note)) {
            measure_duration_in_quarters += ((double)note.MaxDuration / (double)divisions);
            }
        return measure_duration_in_quarters;
        }
   

    private static Clef_Data get_clef_data(int staff_i, MusicXml.Domain.Measure measure, Dictionary<int, Clef_Data> staff_lastClefData_dic, ref double measure_duration_in_quarters) {
        (string clef_file_name, MusicXml.Domain.Clef mxml_clef) = get_clef_prefab_name(staff_i, measure);
        if (clef_file_name == null) {
            return null;
        }

        // A clef whose sign matches the last clef recorded for this staff is not drawn again, so
        // repeated clef attributes add no space.
        if (staff_lastClefData_dic.TryGetValue(staff_i, out Clef_Data lastClef) && lastClef != null) {
            if (mxml_clef.Sign == lastClef.clef_letter) { //no need to display a clef if it is the same, (tested with the grand staf test)!
                return null;
            }
        }
        int score_staff_num = mxml_clef.ScoreStaffNumber;
        int staff_number = mxml_clef.StaffNumber;
        // Half a quarter of width is reserved for the clef symbol. The same 0.5 is stored in
        // Clef_Data, so the two values should change together.
        measure_duration_in_quarters += 0.5; //leave a space between the last time signature if exist and the new clef.
        Clef_Data clef_data = new Clef_Data(score_staff_num, staff_number, clef_file_name, mxml_clef, 0.5f);
        // The dictionary is updated only when a new clef is drawn. Later measures compare against
        // the last clef that was displayed.
        staff_lastClefData_dic[staff_i] = clef_data;
        return clef_data;

        }


    private static int get_divisions(MusicXml.Domain.Measure measure) {
        // Measures without a divisions attribute, or with zero or negative divisions, take the
        // last valid value kept in static state. It carries over between measures and also between
        // calls.
        if (measure.Attributes?.Divisions == null) {
            return m_last_division;
        }

        int divisions = (int)measure.Attributes.Divisions;
        if (divisions <= 0) {
            return m_last_division;
            }
        m_last_division = divisions;
        return divisions;
        }
}
