using Assets.Code;
using MusicXml;
using MusicXml.Domain;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;


public partial class create_buildings : MonoBehaviour
{
    public static create_buildings Instance;

    // Volume of each dynamic, 0-128 (note_volume). 100 is the level notes have before any dynamic
    // and the one the loudness check skips, so mf (the usual default) is 100: softer marks are
    // below it, louder ones above. "ff" is the top of the scale that set_notes_volume maps onto
    // velocities 0-127; fff is as loud.
    public static Dictionary<string, int> m_dynamicsVolume = new Dictionary<string, int>()
    {
        { "ppp", 44 },
        { "pp", 58 },
        { "p", 72 },
        { "mp", 86 },
        { "mf", 100 },
        { "f", 114 },
        { "ff", 128 },
        { "fff", 128 }
    };
    public float m_beam_line_width = 4f;

    void Start()
    {
        
    }

    void Awake()
    {
        Instance = this;
    }

    void one_time_init()
    {
        try
        {
            if (m_master_cube == null)
            {
                m_master_cube = gl_mesh.create_unit_box("master_cube", get_material("wall_material"));
                m_master_cube.transform.SetParent(transform);
            }

            if (m_master_pillar == null)
            {
                m_master_pillar = Instantiate(m_master_cube, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
                m_master_pillar.transform.SetParent(transform);
                // The pillar is cloned from the cube so its texture scale can differ. With a
                // 10-unit pillar and a 20-unit tile, the scale is 0.5 on both axes.
                gl_mesh.set_gameObject_mainTextureScale(m_master_pillar, m_pillar_height_between_floors / m_width_for_one_texture_tile, m_pillar_height_between_floors / m_width_for_one_texture_tile);
            }
            if (m_master_house_body == null)
            {
                m_master_house_body = gl_mesh.create_unit_box("building_top_box", get_material("wall_material"));
                m_master_house_body.transform.SetParent(transform);
            }

            
            // Bounds are read on every call, even when the masters already existed.
            var temp_box_renderer = m_master_pillar.GetComponent<Renderer>();
            m_master_pillar_size = temp_box_renderer.bounds.size;
            m_master_pillar_min = temp_box_renderer.bounds.min;
            m_master_pillar_max = temp_box_renderer.bounds.max;
            m_master_pillar_center = temp_box_renderer.bounds.center;

            m_one_time_init_was_done = true;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }


   [SerializeField] private Material m_beam_stam_material;

    // gap_between_buildings_in_quarters is the same for saxphone and piano.
    const float m_gap_between_buildings_in_quarters = 0.04f;
    const float m_space_added_at_measure_start_in_quarters = 0.1f;  // about 1 mm
    const float m_quarters_add_before_time_signature = 0.2f; // about 2.0mm
    const float m_quarters_add_for_time_signature = 0.4f;     // about 4.0mm   

    // G Clef takes 6 steps Pillar1.x - Pillar2.x and extends by half a step in each side
    // 0.04/1*(7/6)
    const float m_quaters_allocated_for_clef_sign = 0.5f;


    // In order not to overlap we need to add some space. Because we don't know how many bemol/dieses are there we must calculate
    //    the maximum possible and add that
    // this is the maximum possible width for bemol/diese
    // 0.04/1*1/5
    const float m_quaters_allocated_for_flat_sharp_signs = 0.2f;


    public GameObject m_master_cube;
    public GameObject m_master_pillar;
    public GameObject m_master_house_body;

    [SerializeField] private GameObject m_stripe_quad_prefab;
    [SerializeField] private GameObject m_white_quad_prefab;
    [SerializeField] private GameObject m_crossOver_text_prefab;
    [SerializeField] private GameObject m_tmp_text_prefab;
    [SerializeField] private GameObject m_tmp_text_words_prefab;
    [SerializeField] private GameObject m_tmp_text_dynamics_prefab;

    public static GameObject m_top_level_gameObject;
    public static GameObject m_terrain_parent;
    public static GameObject m_road_parent;

    // -1: no level is kept (0 is the first level). init_level does not record the level it builds:
    // starting the same level again must rebuild it, since CreateCity lays a new terrain and road
    // under LevelParent and the level's end hides LevelParent.
    static int m_level_built = -1;

    GameObject m_grand_staff_gobj;
    List<GameObject> m_staff_top_gobj_list;
    List<GameObject> m_staff_building_parent_list;
    List<GameObject> m_staff_notes_parent_list;
    int m_score_number_of_staves;

    GameObject m_stripes_parent;
    GameObject m_Tied_curves_parent;
    GameObject m_Slur_curves_parent;
    public static GameObject m_ThumbUnder_tips_parent;
    public static GameObject m_inferred_finger_numbers_parent;

    public List<Material> m_materials;
    public List<GameObject> m_notes_prefabs;
    public List<GameObject> m_number_prefabs;

    public List<JNoteData> m_grand_staff_notes_data = new List<JNoteData>();
    public List<GameObject> m_gameObjects_of_staff_cleff_time_key_signature = new List<GameObject>();
    public List<List<JNoteData>> m_staff_notes_data_list = new List<List<JNoteData>>();
    public List<JNotePitch> m_grand_staff_unique_notes;
    public List<JNotePitch> m_G_staff_unique_notes;
    public List<JNotePitch> m_F_staff_unique_notes;

    public static Dictionary<int, GameObject> m_midi_stripe_gobj;
    public static GameObject m_white_quad_background_gobj;
    public static List<GameObject> m_repeat_signs = new List<GameObject>();

    public static int m_number_of_staves_with_notes;
    public static bool m_add_word_text_for_RH_LH;

    public double m_musicXML_tenths;
    public List<string> m_softwareNames;
    public ulong m_softwareIdentification;
    public int m_music_note_min_octave;

    public Vector3 m_master_pillar_size;
    public Vector3 m_master_pillar_min;
    public Vector3 m_master_pillar_max;
    public Vector3 m_master_pillar_center;

    public static string m_building_error_message = "";
    public static string m_building_voices_error_message = "";
    public static string m_building_order_error_message = "";

    public static float m_building_box_height;
    public static float m_staff_step;
    public static int m_pillar_height_between_floors;
    public static int m_lower_building_pillar_height;
    public static float m_squeez_factor;
    public static int m_number_of_steps_above_top_staff;
    public const int m_quarter_note_x_space = 40;
    public const float m_width_for_one_texture_tile = 20;

    public const float m_quaters_allocated_after_key_signature = 0.2f;  // about 2.0mm;

    public static double m_street_x_length = 0;

    const float m_quarters_gap_between_buildings_after_backward_repeat_sign = 1.0f; // about 10 cm
    bool m_one_time_init_was_done = false;

    // Text scale of the cross-over hints: 1 is a regular (12 point) MusicXML word.
    float CROSS_OVER_TEXT_FACTOR = 1f;
    JAnimateAlpha m_cross_over_text_blink = JAnimateAlpha.BLINK;
    Dictionary<CrossOverType, string> m_cross_over_text = new Dictionary<CrossOverType, string>()
    {
        { CrossOverType.Nothing, "" },
        { CrossOverType.ThumbUnder, "Thumb Under" },
        { CrossOverType.FingerOver, "Finger Over" },
        { CrossOverType.Jump, "Jump" }
    };
    // Light blue, set apart from the orange (255, 178, 102) of the note words.
    Color32 m_dynamics_color = new Color32(102, 178, 255, 255);

    static Dictionary<int, double> m_voice_duration_debugDic = new Dictionary<int, double>();
    static int m_last_division;

    // Step letter to note number (see get_note_number): with the G clef's +6, E4, the bottom line
    // of the treble staff, is 0 and B4, the middle line, is 4. C=-8 D=-7 E=-6 F=-5 G=-4 A=-3 B=-2.
    Dictionary<char, int> m_char_to_note_number = JMusic.m_NoteChar_to_num_0_6.ToDictionary(kv => kv.Key, kv => kv.Value - 8);


    public void init_level(int level_number)
    {
        m_building_error_message = "";
        m_building_voices_error_message = "";    // any warning about staffs with more than 3 voices
        m_building_order_error_message = "";     // any warning about bad note/time or duration order

        // first destroy all buildings if there are some.      
        if (destroy_prev_level_built(level_number)) return;

        Level_data this_level = GameDataManager.m_all_levels[level_number];
 
        // Load the Xml file and extract all notes from it.
        m_street_x_length = 0;

        // m_score_number_of_staves will equal the parts with the most number of staves
        Score score = get_score_from_level_MusicXML(this_level);

        // save xml file info
        m_musicXML_tenths = score.Tenths;  // save this value because we may add notes with infrred cleff to the score and we don't want to change this value
        m_softwareNames = score.SoftwareName;
        m_softwareIdentification = score.SoftwareNameIdentifier;
        m_score_number_of_staves = score.NumberOfScoreStaves;

        Debug.Log($"Midi range = [{Score.Score_min_midi}, {Score.Score_max_midi}] hands={this_level.Hands} Measures range = [{this_level.MeasureStart}, {this_level.MeasureEnd}]");
        // This must run before one_time_init. That method scales the pillar texture using
        // m_pillar_height_between_floors, which this call sets.
        calculate_pillars_height_and_step_size(Score.Score_min_midi, Score.Score_max_midi, this_level.Hands, this_level.Title, this_level.LevelId);
       
        if (Score.DoesHaveBeams)
        {
            // dark backround
            car.m_active_color_scheme = car.m_name_colorScheme_dic["BlackScheme"];                            

        }
        else
        {
            // white backround
            car.m_active_color_scheme = car.m_name_colorScheme_dic["WhiteScheme"];                            

        }

        // do this one time only
        if (m_one_time_init_was_done == false)
            one_time_init();

        init_level_set_lighting_settings();

        // we use this grand staff gobj ass a parnet for all staff tops. This is done mainly for file size because we can use only one note prefab for the whole level.
        build_grandStaf_gobj_heirarchy(m_score_number_of_staves);



        show_master_objects(true);




        // this happens when included_staves was 0 (not defined in the app database).
        // This is a hack because we never save all staves being 0
        if (this_level.included_staves == 0)
        {
            // All bits set, so the included_staves test a few lines below never skips a staff.
            this_level.included_staves = UInt32.MaxValue;
            this_level.grand_staff_mode = GrandStaffMode.Both_G_AND_F;

        }

        m_grand_staff_notes_data.Clear();        
        m_gameObjects_of_staff_cleff_time_key_signature.Clear();
        


        m_staff_notes_data_list.Clear();
        for (int staffI = 0; staffI < m_score_number_of_staves; staffI++)
        {
            m_staff_notes_data_list.Add(new List<JNoteData>(1000));
        }

        m_repeat_signs.Clear();
        

        m_staff_measure_data = null;
        m_midi_stripe_gobj = null;
        m_white_quad_background_gobj = null;



        // Both lists are filled to one entry per staff so that they can be indexed by staffI
        // before every staff has been visited.
        m_staff_i_contains_notes = new List<bool>(m_score_number_of_staves);
        for (int staffI = 0; staffI < m_score_number_of_staves; staffI++)
        {
            m_staff_i_contains_notes.Add(false);
        }

        m_staff_measure_data = new List<JMeasureData[]>(m_score_number_of_staves);

        for (int staffI = 0; staffI < m_score_number_of_staves; staffI++)
        {
            m_staff_measure_data.Add(null);
        }


        // used to inspect 2 staff consecutive ccps
        JMeasureData[] last_staff_measure_data = null;

        UnfoldScore.UnfoldRepeatSign(score);
        
        m_number_of_staves_with_notes = 0;
        bool first_building_to_be_built = true;
        for (int staffI = 0; staffI < m_score_number_of_staves; staffI++)
        {
            // included_staves holds one bit per staff. Staff 0 tests bit 0, staff 1 tests bit 1,
            // and staff 2 tests bit 2. UInt32.MaxValue passes every staff.
            if (((this_level.included_staves) & (1u << staffI)) == 0) continue;

            // if there are two or more staves the upper staff stands on the middle pillars
            int lower_floors_height = m_lower_building_pillar_height;
            // Only staff 0 of a multi-staff score stands on the middle pillars. Every other staff
            // uses the lower pillar height, measured from the ground.
            if (m_score_number_of_staves > 1 && staffI == 0)
            {                
                lower_floors_height = m_pillar_height_between_floors;
            }
            
            // The street length is the longest staff, so the stripes and background cover every
            // staff.
            double x_length = fill_music_notes(score, staffI, this_level, lower_floors_height, m_building_box_height, m_quarter_note_x_space, m_staff_notes_data_list[staffI]);
            if (x_length > m_street_x_length)
            {
                m_street_x_length = x_length;
            }

            if (m_staff_notes_data_list[staffI].Count > 0)
            {
                m_staff_i_contains_notes[staffI] = true;
                m_staff_top_gobj_list[staffI].SetActive(true);
                m_number_of_staves_with_notes ++;

                foreach(var note in m_staff_notes_data_list[staffI])
                {
                    m_grand_staff_notes_data.Add(note);
                }

                // The first staff with notes stays in place, because there is nothing below it yet
                // to raise it over.
                if (first_building_to_be_built == true)
                {
                    // reset
                    first_building_to_be_built = false;

                }
                else
                {
                    // we could have two staff_i with notes but not the first m_score_number_of_staves
                    for (int staffJ = 0; staffJ < staffI; staffJ++)
                    {
                        // Each later staff that has notes lifts every earlier staff top by one
                        // floor (middle pillars plus box height). The first staff with notes ends
                        // up on top, and its height grows with the number of later staves that
                        // hold notes.
                        if(m_staff_i_contains_notes[staffI] == true)    
                            m_staff_top_gobj_list[staffJ].transform.Translate(0, lower_floors_height + m_building_box_height, 0, UnityEngine.Space.World);

                    }
                    
                }


               JMeasureData[] current_staff_measure_data = get_measure_data_array(staffI);               

                m_building_error_message += check_staff_G_and_F_mismatch(last_staff_measure_data, get_measure_data_array(staffI));

                // A staff with no measure data keeps the previous staff as the reference for the
                // next G/F mismatch check.
                if (current_staff_measure_data != null)
                    last_staff_measure_data = current_staff_measure_data;

            }
            else
            {
                m_staff_top_gobj_list[staffI].SetActive(false);
                m_staff_i_contains_notes[staffI] = false;
            }           
        }

        // Two staves with notes mean two hands, so the beginner program is switched off here and
        // again below when there are four or more unique pitches.
        if (m_number_of_staves_with_notes > 1)
        {
            GameDataManager.m_product_game_data.is_beginner_program = false;  // since the user has to play two hands we cannot allow him to change that.
        }



        // we need to know this information to know where to place text for RH/LH also for Midi stripe to be printed        
        var ClefsInUse = get_clefSigns_used_in_active_staves();
        int top_staff_i = get_first_staff_i_containig_notes(m_staff_i_contains_notes);
        int bottom_staff_i = get_last_staff_i_containig_notes(m_staff_i_contains_notes);
        Debug.Log($"score staves={m_score_number_of_staves} staves_with_notes={m_number_of_staves_with_notes}  ClefsInUse:{ClefsInUse.Count}  ClefSign.G={ClefsInUse.Contains(ClefSign.G)}  ClefSign.F={ClefsInUse.Contains(ClefSign.F)}  ClefSign.C={ClefsInUse.Contains(ClefSign.C)} top_staff_i={top_staff_i} bottom_staff_i={bottom_staff_i}");


        // The ties, slurs, words, fingering and dynamics steps below are all handed lists that
        // were sorted here, so this sort must come first.
        Sort_all_notes();
        
        // Slurs receive the tie curves built here, so ties must be added before slurs.
        var curves = add_tied_notes_curves(m_grand_staff_notes_data);        
        add_slur_curves(m_grand_staff_notes_data, curves);        
        add_note_associated_words(m_grand_staff_notes_data, m_number_of_staves_with_notes >= 2);        

        GameObject top_staff_top_gobj = null;
        List<JNoteData> top_staff_notes = null;
        if (top_staff_i >= 0)
        {
            top_staff_top_gobj = m_staff_top_gobj_list[top_staff_i];
            top_staff_notes = m_staff_notes_data_list[top_staff_i];
        }

        GameObject bottom_staff_top_gobj = null;
        List<JNoteData> bottom_staff_notes = null;
        if (bottom_staff_i >= 0)
        {
            bottom_staff_top_gobj = m_staff_top_gobj_list[bottom_staff_i];
            bottom_staff_notes = m_staff_notes_data_list[bottom_staff_i];
        }

        add_RH_LH_words(top_staff_top_gobj, bottom_staff_top_gobj, -13, UnityEngine.Color.black, m_number_of_staves_with_notes, ClefsInUse, m_building_box_height, m_pillar_height_between_floors, m_lower_building_pillar_height);



        bool ltr_image_for_2_hand_G_and_F_one_staff_level = m_number_of_staves_with_notes == 1 && !ClefsInUse.Contains(ClefSign.G) && ClefsInUse.Contains(ClefSign.F);
        add_inferred_fingering(ClefsInUse, m_number_of_staves_with_notes, top_staff_i, bottom_staff_i, top_staff_notes, bottom_staff_notes);

        add_cross_over_texts(ClefsInUse, top_staff_notes, bottom_staff_notes, m_building_box_height, m_pillar_height_between_floors, m_number_of_staves_with_notes);

        Buttons_panel.Instance.set_show_tips_text();


        add_dynamics(m_grand_staff_notes_data, (m_number_of_staves_with_notes >= 2));
        set_notes_volume(m_grand_staff_notes_data, m_dynamicsVolume);

        bool right_hand_used;
        bool left_hand_used;
        what_hands_will_be_used(ClefsInUse, m_number_of_staves_with_notes, out right_hand_used, out left_hand_used);
        // Add midi stripes
        float x = -50f;
        // The stripes start 50 units before x = 0 and run to the end of the longest staff.
        float x_width = (float)(m_street_x_length - x);
        float z = -0.2f;
        m_midi_stripe_gobj = build_stripe_quads(x, x_width, z, m_pillar_height_between_floors, m_building_box_height, right_hand_used,
                                                                                                                     left_hand_used,
                                                                                                                     false);

        // The masters are hidden again only after every building has been cloned from them.
        show_master_objects(false);


        if (right_hand_used)
        {
            int def_note_index;
            m_G_staff_unique_notes = get_music_unique_notes(top_staff_notes, out def_note_index);
        }
        else
        {
            m_G_staff_unique_notes = new List<JNotePitch>();
        }

        if (left_hand_used)
        {
            int def_note_index;
            m_F_staff_unique_notes = get_music_unique_notes(bottom_staff_notes, out def_note_index);
        }
        else
        {
            m_F_staff_unique_notes = new List<JNotePitch>();
        }


        // set it before calling get_music_unique_notes
        set_is_beginners_program(m_number_of_staves_with_notes, level_number);

        // Here the out value is stored as the lowest octave, unlike the per-hand calls above that
        // throw it away.
        m_grand_staff_unique_notes = get_music_unique_notes(m_grand_staff_notes_data, out m_music_note_min_octave);
        // Four or more distinct pitches in the whole score turn off the beginner program, whatever
        // set_is_beginners_program decided.
        if (m_grand_staff_unique_notes.Count >= 4)
        {
            GameDataManager.m_product_game_data.is_beginner_program = false;
        }



        //check for notes out of order.
        for (int staffI = 0; staffI < m_score_number_of_staves; staffI++)
        {
            if (m_staff_i_contains_notes[staffI])
            {
                check_notes_order($"staff{staffI} notes pos:", m_staff_notes_data_list[staffI]);
            }
            
            
        }

        check_notes_order($"Grand staff notes pos:", m_grand_staff_notes_data);
    }




    void calculate_pillars_height_and_step_size(int score_min_midi, int score_max_midi, int hands, string level_title, int level_db_id)
    {
        // initialize to default values
        m_building_box_height = m_width_for_one_texture_tile;
        m_lower_building_pillar_height = 10;
        m_squeez_factor = 1;

        // ref -> https://sv.wikipedia.org/wiki/Mittr%C3%A4den_c
        int g_clef_bottom_staff_midi = 64;           // E
        int g_clef_top_staff_midi = 77;              // F
        int f_clef_bottom_staff_midi = 43;           // G
        int f_clef_top_staff_midi = 57;              // A  

        // lets collect evidence of cleffs in use. This method adjust the heights to accomodate the arange of border cleff notes
        // Note that score_min and score_max values depend on whether the level has determined which staves are included or not.
        bool found2ndclef = false;
        ClefSign staff1ClefSign = 0;
        ClefSign staff2ClefSign = 0;
        // A missing clef map, or a map with a single staff, forces the one-hand path whatever the
        // level says. This means the hands == 2 and else branches always find a map with at least
        // two entries.
        if (Score.ScoreStaff_ClefSign_dic == null || Score.ScoreStaff_ClefSign_dic.Count <= 1)
            hands = 1;   // one staff or no cleff levels so we must treat them as one hand.

        if (hands == 1)
        {
            bool found1stclef = Score.ScoreStaff_ClefSign_dic != null && Score.ScoreStaff_ClefSign_dic.TryGetValue(1, out staff1ClefSign);            
            int bottomStaffToUse = g_clef_bottom_staff_midi;
            int topStaffToUse = g_clef_top_staff_midi;
            if (found1stclef == true)
            {
                // Any F in staff 1 lowers the bottom to the F-clef line. The top is lowered only
                // when staff 1 has F and no G, so a staff mixing G and F spans both ranges.
                if ((staff1ClefSign & ClefSign.F) > 0)
                    bottomStaffToUse = f_clef_bottom_staff_midi;

                if ((staff1ClefSign & ClefSign.F) > 0 && (staff1ClefSign & ClefSign.G) == 0)
                    topStaffToUse = f_clef_top_staff_midi;
            }           
            set_height_values_according_to_sheet_music_min_max_notes(score_min_midi, score_max_midi, bottomStaffToUse, topStaffToUse, m_width_for_one_texture_tile, false);
        }
        else if (hands == 2)
        {
            found2ndclef = Score.ScoreStaff_ClefSign_dic.TryGetValue(2, out staff2ClefSign);

            int bottomStaffToUse = f_clef_bottom_staff_midi;
            int topStaffToUse = f_clef_top_staff_midi;
            if (found2ndclef == true)
            {
                // This mirrors the one-hand case for staff 2. A G clef raises the top, and only a
                // pure G staff also raises the bottom.
                if ((staff2ClefSign & ClefSign.G) > 0)
                    topStaffToUse = g_clef_top_staff_midi;

                if ((staff2ClefSign & ClefSign.G) > 0 && (staff2ClefSign & ClefSign.F) == 0)
                    bottomStaffToUse = g_clef_bottom_staff_midi;
            }            
            set_height_values_according_to_sheet_music_min_max_notes(score_min_midi, score_max_midi, bottomStaffToUse, topStaffToUse, m_width_for_one_texture_tile, false);
        }
        // 2 floors and two hand
        else
        {
            bool found1stclef = Score.ScoreStaff_ClefSign_dic.TryGetValue(1, out staff1ClefSign);   
            found2ndclef = Score.ScoreStaff_ClefSign_dic.TryGetValue(2, out staff2ClefSign);

            bool enough_space_for_G_staff = true;
            bool enough_space_for_F_staff = true;

            // G space is dropped only when both staves were found and neither carries a G clef. A
            // staff missing from the map counts as possibly G.
            if (found1stclef == true && (staff1ClefSign & ClefSign.G) == 0)
            {
                if (found2ndclef == true && (staff2ClefSign & ClefSign.G) == 0)
                {
                    enough_space_for_G_staff = false;
                }
            }        
            
            if (found1stclef == true && (staff1ClefSign & ClefSign.F) == 0)
            {
                if (found2ndclef == true && (staff2ClefSign & ClefSign.F) == 0)
                {
                    enough_space_for_F_staff = false;
                }
            }           

            if (enough_space_for_G_staff && enough_space_for_F_staff)
            {
                // Two floors allow 27 steps by default, against 20 for one floor.
                set_height_values_according_to_sheet_music_min_max_notes(score_min_midi, score_max_midi, f_clef_bottom_staff_midi, g_clef_top_staff_midi, 27, true);
            }
            else if (enough_space_for_G_staff)
            {
                set_height_values_according_to_sheet_music_min_max_notes(score_min_midi, score_max_midi, g_clef_bottom_staff_midi, g_clef_top_staff_midi, 27, true);
            }
            else if (enough_space_for_F_staff)
            {
                set_height_values_according_to_sheet_music_min_max_notes(score_min_midi, score_max_midi, f_clef_bottom_staff_midi, f_clef_top_staff_midi, 27, true);
                JLogger.Instance.JDebug_Error("Adjusting step heigh issues", JLogger.WarningLevel.L4_Warning, $"Weird. We got a levels with two staves . both are F clef. Level={level_title} level_db_id={level_db_id}");
            }
            else
            {
                // Neither G nor F was found, so no height values are set here. The defaults from
                // the top of this method stay in place, along with the step and middle pillar
                // height left over from the previous level.
                JLogger.Instance.JDebug_Error("Adjusting step heigh issues", JLogger.WarningLevel.L3_Important, $"This level has two staves but we didnt find nor G clef Nor F clef !!! looks like a bug. Level={level_title} level_db_id={level_db_id}");
            }


        }
    }

    int[] m_fifths_flat_note_numbers_G_clef = { -7, -6, -5, -4, -3, -2, -1 };
    int[] m_fifths_sharp_note_numbers_G_clef = { -11, -10, -9, -8, -7, -6, -5 };

    static void set_height_values_according_to_sheet_music_min_max_notes(int score_min_midi, int score_max_midi, int lower_staff_bottom_midi, int top_staff_top_midi, float steps_available_with_default_settings, bool is_two_floors)
    {
        int lower_pillar_steps_needed = get_lower_building_pillar_height_steps(score_min_midi, lower_staff_bottom_midi);
        // One step here is 20/8 = 2.5 units before any squeezing. The 4-step minimum gives 10, the
        // same as the default set just before this call.
        m_lower_building_pillar_height = (int)Math.Round(lower_pillar_steps_needed * m_width_for_one_texture_tile / 8.0);

        int top_steps_needed = get_number_of_extra_steps_need_above_staff(score_max_midi, top_staff_top_midi);
        m_number_of_steps_above_top_staff = top_steps_needed;

        // set defaults:
        m_building_box_height = m_width_for_one_texture_tile;  // texture tile between beams is 20m


        // total steps needed from top building box to the lower ledger line below staff
        float total_steps_needed = lower_pillar_steps_needed + 8 + top_steps_needed;  // 8 is the 5 staff + 3 ledged lines below
        if (is_two_floors)
            total_steps_needed += 12; // two middle floors are 5+5+2

        Debug.Log($"Steps needed={total_steps_needed} steps_available_with_default_settings={steps_available_with_default_settings} ");
        // Heights are squeezed only when the steps needed exceed what the default box height
        // allows. Otherwise the squeeze factor stays 1 and the box height stays 20.
        if (total_steps_needed > steps_available_with_default_settings)
        {
            squeez_height_values(lower_pillar_steps_needed, total_steps_needed, steps_available_with_default_settings);
        }

        // set extra step values
        set_step_and_middle_pillars();
        Debug.Log($"m_building_box_height={m_building_box_height} Step={m_staff_step} m_lower_building_pillar_height={m_lower_building_pillar_height} m_squeez_factor={m_squeez_factor}");
    }

    static void squeez_height_values(int lower_pillar_steps_needed, float total_steps_needed, float steps_needed_by_default)
    {
        // This evaluates to 2.5, one unsqueezed step, so the box height below is 20 * squeeze
        // factor.
        float max_building_box_height = m_width_for_one_texture_tile / m_width_for_one_texture_tile * 2.5f;

        // calculate squeez rate and squize_building and lower_building_pillar_heights with it
        m_squeez_factor = steps_needed_by_default / total_steps_needed;
        // Example: 30 steps needed and 27 available gives a factor of 0.9, so 2.5 * 0.9 * 8 = 18.
        // That value is already even, so the step becomes 2.25.
        m_building_box_height = max_building_box_height * m_squeez_factor * 8;

        // round the box height and make it an even number to guarantee same height for buildings in every measure/ccp
        m_building_box_height = (float)Math.Round(m_building_box_height);
        // After rounding, an odd height such as 19 is pushed up to 20. This keeps box / 2 whole
        // for the middle pillars and keeps every building the same height.
        if (((int)m_building_box_height % 2) == 1) m_building_box_height++;
        m_staff_step = m_building_box_height / 8;

        // do not let pixel distance be decimal        
        m_lower_building_pillar_height = (int)Math.Round(m_staff_step * lower_pillar_steps_needed);

    }

    static int get_number_of_extra_steps_need_above_staff(int score_max_midi, int top_staff_top_midi)
    {
        // Notes that never go above the top staff line still get 2 steps of headroom.
        if (score_max_midi <= top_staff_top_midi)
            return 2;

        int master_top_staff_step = JMusic.midi_number_to_staff_steps(top_staff_top_midi);

        int number_of_steps_above_top_staff = JMusic.midi_number_to_staff_steps(score_max_midi) - master_top_staff_step;
        // Clamping at 0 keeps the result at 2 or more, even when the step mapping puts the highest
        // note below the staff top.
        if (number_of_steps_above_top_staff < 0) number_of_steps_above_top_staff = 0;
        number_of_steps_above_top_staff += 2;
        return number_of_steps_above_top_staff;
    }

    static int get_lower_building_pillar_height_steps(int score_min_midi, int lower_staff_bottom_midi)
    {
        // Four steps is the floor for the lower pillar. Scores whose lowest note is on or above
        // the bottom staff line always get exactly 4.
        if (score_min_midi >= lower_staff_bottom_midi)
            return 4;

        int master_bottom_staff_step = JMusic.midi_number_to_staff_steps(lower_staff_bottom_midi);

        // There are 2 steps of margin below the lowest note. Example: a note 5 steps under the
        // bottom line needs 7 steps, and anything that works out below 4 is raised to 4.
        int number_of_steps_lower_staff_pillar = 2 + (master_bottom_staff_step - JMusic.midi_number_to_staff_steps(score_min_midi));
        if (number_of_steps_lower_staff_pillar < 4) number_of_steps_lower_staff_pillar = 4;
        return number_of_steps_lower_staff_pillar;
    }

    static void set_step_and_middle_pillars()
    {
        m_staff_step = m_building_box_height / 8f;
        // The middle pillars are half the box height, truncated to an int. A box of 20 gives 10.
        m_pillar_height_between_floors = (int)(m_building_box_height / 2f);
    }








    /// <summary>
    /// Sort every staff's notes by quarters_from_beginning, then sort the grand staff notes with sort_two_notes_func.
    /// </summary>
    void Sort_all_notes()
    {
        // sort each staff by quarters            
        for (int staffi = 0; staffi < m_score_number_of_staves; staffi++)
        {
            if (m_staff_notes_data_list[staffi] != null)
            {
                // Each staff is ordered by time alone. List.Sort is not stable, so notes starting
                // at the same quarter may come out in any order.
                m_staff_notes_data_list[staffi].Sort((JNoteData a, JNoteData b) => 
                { 
                    return a.quarters_from_beginning.CompareTo(b.quarters_from_beginning);
                });
            }
        }


        // sort the final list
        m_grand_staff_notes_data.Sort(sort_two_notes_func);
    }





    private int m_last_building_material_index = -1; // -1= use the first one hst has wall flag



    HashSet<int> m_durations1000_that_dont_need_a_dot = new HashSet<int>
        {300, 1680, 1760, 480, 3800, 2120, 2720, 1840, 1920, 2240, 2480, 2800, 1200, 6720, 2320, 3440, 1440, 5440, 960, 3720};


    /// <summary>
    /// Get Clef sign for all staves that contain notes.
    /// </summary>
    /// <returns></returns>
    HashSet<ClefSign> get_clefSigns_used_in_active_staves()
    {
        HashSet<ClefSign> ClefsInUse = new HashSet<ClefSign>(3);
        for (int staffi = 0; staffi < m_score_number_of_staves; staffi++)
        {          
            // score 
            if (m_staff_i_contains_notes[staffi] && Score.ScoreStaff_ClefSign_dic.TryGetValue(staffi + 1, out ClefSign clefsInMusicStaff))
            {
                if ((clefsInMusicStaff & ClefSign.G) > 0)
                {
                    ClefsInUse.Add(ClefSign.G);  
                }
                if ((clefsInMusicStaff & ClefSign.F) > 0)
                {
                    ClefsInUse.Add(ClefSign.F);  
                }
                if ((clefsInMusicStaff & ClefSign.C) > 0)
                {
                    ClefsInUse.Add(ClefSign.C);  
                }
            }
        }
        return ClefsInUse;
    }



    const float m_beam_z = -0.5f;

    private List<bool> m_staff_i_contains_notes = null;
    List<JMeasureData[]> m_staff_measure_data = null;
    bool m_ignorwe_sheet_music_fingerPlacement = false;

    void add_inferred_fingering(HashSet<ClefSign> ClefsInUse, int number_of_staves_with_notes, int top_staff_i, int bottom_staff_i, List<JNoteData> top_staff_notes, List<JNoteData> bottom_staff_notes)
    {
        // With one staff, the hand follows the clef. A staff without a G clef is fingered as the F
        // (left hand) staff.
        if (number_of_staves_with_notes == 1)
        {
            string staves_used_string = "G";
            if (!ClefsInUse.Contains(ClefSign.G))
            {
                staves_used_string = "F";
            }

            calculate_inferred_fingering(top_staff_notes, staves_used_string);
            add_inferred_finger_numbers(top_staff_i, top_staff_notes, staves_used_string, false);
        }
        else
        {
            calculate_inferred_fingering(top_staff_notes, "G");
            calculate_inferred_fingering(bottom_staff_notes, "F");
            add_inferred_finger_numbers(top_staff_i, top_staff_notes, "G", m_number_of_staves_with_notes >= 2);
            add_inferred_finger_numbers(bottom_staff_i, bottom_staff_notes, "F", m_number_of_staves_with_notes >= 2);
        }

    }


    private void add_inferred_finger_numbers(int staff_i, List<JNoteData> notes_data, string staff, bool do_we_have_two_floors)
    {
        // This is the same step as m_staff_step when the box height was squeezed, so the numbers
        // line up with the floors.
        float building_staff_step = m_building_box_height / 8;

        foreach (JNoteData note_data in notes_data)
        {
            // A note with a written fingering gets no inferred number drawn, because its own
            // number is already shown.
            if (note_data.fingering == null && note_data.inferred_finger_number > 0)
            {

                add_inferred_finger_number(staff_i, note_data.inferred_finger_number, note_data.note_gobj.transform.position.x, note_data.note_gobj.transform.position.y, building_staff_step, staff, m_lower_building_pillar_height, m_pillar_height_between_floors, staff, do_we_have_two_floors);
            }
        }
    }


    /// <summary>
    /// Notes are split into sections that run from one written fingering to the next. Each note
    /// with a written fingering closes one section and opens the following one. Notes after the
    /// last written fingering are never given an inferred number.
    /// </summary>
    private void calculate_inferred_fingering(List<JNoteData> staff_notes_data, string staff)
    {
        if (staff_notes_data == null) return;

        var notes_between_fingers = new List<JNoteData>();
        for (int i = 0; i < staff_notes_data.Count; i++)
        {
            JNoteData note_data = staff_notes_data[i];
            notes_between_fingers.Add(note_data);

            if (note_data.fingering != null)
            {
                // Copying the written finger first lets the next section start from it, and lets
                // the passes treat it as already set.
                note_data.inferred_finger_number = note_data.fingering.FingerNumber;
                calculate_inferred_fingering_section(notes_between_fingers, staff);
                notes_between_fingers.Clear();
                notes_between_fingers.Add(note_data);

            }
        }
    }

    private bool calculate_inferred_fingering_section(List<JNoteData> notes_between_fingers, string staff)
    {
        int count = notes_between_fingers.Count;
        // A section of one note has nothing between two fingerings, so it counts as done.
        if (count < 2)
        {
            return true;
        }


        // extract fingers at the end pos
        int finger_at_start = -1;
        if (notes_between_fingers[0].fingering != null)
            finger_at_start = notes_between_fingers[0].fingering.FingerNumber;

        int finger_at_end = -1;
        if (notes_between_fingers[count - 1].fingering != null)
            finger_at_end = notes_between_fingers[count - 1].fingering.FingerNumber;

        // try one way. Forward
        if (finger_at_start >= 1 && finger_at_start <= 5)
        {
            if (calculate_inferred_fingering_forward(notes_between_fingers, staff))
                return true;
        }

        // try other way. Backwards
        if (finger_at_end >= 1 && finger_at_end <= 5)
        {
            if (calculate_inferred_fingering_reversed(notes_between_fingers, staff))
                return true;
        }
        // False means some notes in the section stay without an inferred number. The caller
        // ignores the result.
        return false;
    }

    private bool calculate_inferred_fingering_forward(List<JNoteData> notes_between_fingers, string staff)
    {
        int count = notes_between_fingers.Count;

        if (count < 2)
        {
            return true;
        }


        if (notes_between_fingers[0].fingering == null)
            return false;

        // This holds the midi number of the note, not a finger number. The pass compares pitches
        // and tracks fingers separately.
        int finger_at_start = notes_between_fingers[0].midi_number;
        int finger_number_at_start = notes_between_fingers[0].fingering.FingerNumber;

        int finger_at_end = finger_at_start;

        {
            JNoteData note_data;
            bool sign = true;
            // On the G staff a higher pitch means the next finger up. On the F staff the direction
            // is reversed, so a higher pitch means the next finger down.
            if (staff == "F") sign = false;
            for (int i = 1; i <= count - 1; i++)
            {
                note_data = notes_between_fingers[i];

                int finger_i = note_data.midi_number;

                // An already known number resets both the finger and the reference pitch, so later
                // notes step on from it.
                if (note_data.inferred_finger_number >= 1)
                {
                    //we already set it when we did the other direction, lets trust the other calculations
                    finger_number_at_start = note_data.inferred_finger_number;
                    finger_at_end = finger_i;

                }
                else
                {
                    // A jump of more than 2 semitones from the last fingered pitch ends the pass.
                    // The rest of the section is left unset for the backward pass.
                    if (Math.Abs(finger_i - finger_at_end) > 2)
                    {
                        // notes too displeaced
                        return false;
                    }

                    // A repeated pitch keeps the same finger.
                    if (finger_i == finger_at_end)
                    {
                        // leave the same result
                        note_data.inferred_finger_number = finger_number_at_start;
                    }
                    else
                    {
                        // the new note is higher/lower (midi function) than previos.
                        if (finger_i > finger_at_end)
                        {
                            note_data.inferred_finger_number = finger_number_at_start + (sign == true ? 1 : -1);
                        }
                        else
                        {
                            note_data.inferred_finger_number = finger_number_at_start - (sign == true ? 1 : -1);
                        }

                        // not possible.
                        if (note_data.inferred_finger_number < 1 || note_data.inferred_finger_number > 5)
                        {
                            // restore original setting
                            note_data.inferred_finger_number = -1;
                            return false;
                        }
                        else
                        {
                            finger_number_at_start = note_data.inferred_finger_number;
                            finger_at_end = finger_i;

                        }
                    }
                }
            }
            return true;

        }

    }

    private bool calculate_inferred_fingering_reversed(List<JNoteData> notes_between_fingers, string staff)
    {
        int count = notes_between_fingers.Count;

        if (count < 2)
        {
            return true;
        }


        if (notes_between_fingers[count - 1].fingering == null)
            return false;

        // This is a pitch, as in the forward pass, but walked from the last note back toward the
        // first. On G, a higher earlier note gets a higher finger.
        int finger_at_end = notes_between_fingers[count - 1].midi_number;
        int finger_number_at_end = notes_between_fingers[count - 1].fingering.FingerNumber;

        int finger_at_start = finger_at_end;

        {
            JNoteData note_data;
            bool sign = true;
            if (staff == "F") sign = false;
            for (int i = count - 2; i >= 0; i--)
            {
                note_data = notes_between_fingers[i];

                int finger_i = note_data.midi_number;

                // Numbers left by the forward pass, or copied from a written fingering, are taken
                // as they are and not checked against this pass.
                if (note_data.inferred_finger_number >= 1)
                {
                    //we already set it when we did the other direction, lets trust the other calculations
                    finger_number_at_end = note_data.inferred_finger_number;
                    finger_at_start = finger_i;

                }
                else
                {
                    // As in the forward pass, a jump of more than 2 semitones stops the walk.
                    // Notes already set remain.
                    if (Math.Abs(finger_i - finger_at_start) > 2)
                    {
                        // notes too displeaced
                        return false;
                    }

                    if (finger_i == finger_at_start)
                    {
                        // leave the same result
                        note_data.inferred_finger_number = finger_number_at_end;
                    }
                    else
                    {
                        // the new note is higher/lower (midi function) than previos.
                        if (finger_i > finger_at_start)
                        {
                            note_data.inferred_finger_number = finger_number_at_end + (sign == true ? 1 : -1);
                        }
                        else
                        {
                            note_data.inferred_finger_number = finger_number_at_end - (sign == true ? 1 : -1);
                        }

                        // not possible.
                        if (note_data.inferred_finger_number < 1 || note_data.inferred_finger_number > 5)
                        {
                            // restore original setting
                            note_data.inferred_finger_number = -1;
                            return false;
                        }
                        else
                        {
                            finger_number_at_end = note_data.inferred_finger_number;
                            finger_at_start = finger_i;

                        }
                    }
                }
            }
            return true;

        }

    }
}
