/*
 * Runs one level of a piano game in which each key press fires a pooled missile at the matching
 * written note while a blue bar sweeps along x. Update drains static concurrent queues of note
 * events into piano_key_was_pressed and piano_key_was_released; the events come from a MIDI source
 * or from auto-play events built out of the score. The missile's flight progress at release
 * decides whether the note was hit, released too early or released too late. Music time is active
 * elapsed minutes times m_bpm, counted in quarters, and it drives the bar, piano, camera, firing
 * window and auto-player. init_level must run before a start button calls
 * set_game_stage_started_play_metronome.
 */
using Michsky.MUIP;
using Mirelix;
using SuperSynth;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code;
using Debug = UnityEngine.Debug;

/// <summary>
/// Most members act on the scene object that Awake stores in Instance. The static fields hold the
/// stage, tempo, mode flags and event queues, which other scripts read and write directly and which
/// all instances share.
/// </summary>
public class car : MonoBehaviour
{

    /// <summary>
    /// Player note events wait here until Update drains them. It is a ConcurrentQueue, so a
    /// producer may enqueue from another thread while the main thread dequeues. It is cleared when
    /// the count-in starts, when play starts and when switching back from auto-play, so presses
    /// made before those moments are never judged.
    /// </summary>
    public static ConcurrentQueue<MidiNoteEvent> m_midi_note_event_queue = new ConcurrentQueue<MidiNoteEvent>();
    /// <summary>
    /// Auto-play events are moved here from m_AutoPlayer_left_note_events once their quarter time
    /// has passed. They are then drained by the same handler as real presses, so auto-play is
    /// scored and animated exactly like a player.
    /// </summary>
    public static ConcurrentQueue<MidiNoteEvent> m_autoPlay_midi_note_event_queue = new ConcurrentQueue<MidiNoteEvent>();

    /// <summary>
    /// Holds the six colours a note shows as it moves through its states: idle, inside the firing
    /// window, fired at, missile inside the release window, released at the wrong time, and
    /// destroyed.
    /// </summary>
    public class ColorScheme
    {
        public UnityEngine.Color default_note_color;
        public UnityEngine.Color note_InRangeOfFire_color;
        public UnityEngine.Color note_fired_at_color;
        public UnityEngine.Color note_kill_zone_color;
        public UnityEngine.Color fired_at_note_but_didnt_release_in_time;
        public UnityEngine.Color note_killed_color;

        public ColorScheme(UnityEngine.Color default_note_color,
                           UnityEngine.Color note_InRangeOfFire_color,
                           UnityEngine.Color note_fired_at_color,
                           UnityEngine.Color note_kill_zone_color,
                           UnityEngine.Color fired_at_note_but_didnt_release_in_time,
                           UnityEngine.Color note_killed_color)
        {
            this.default_note_color = default_note_color;
            this.note_InRangeOfFire_color = note_InRangeOfFire_color;
            this.note_fired_at_color = note_fired_at_color;
            this.note_kill_zone_color = note_kill_zone_color;
            this.fired_at_note_but_didnt_release_in_time = fired_at_note_but_didnt_release_in_time;
            this.note_killed_color = note_killed_color;
        }
    }

    /// <summary>
    /// Two fixed schemes. BlackScheme differs from WhiteScheme only in the idle, kill-zone and
    /// destroyed colours, which keeps notes readable on a dark background.
    /// </summary>
    public static Dictionary<string, ColorScheme> m_name_colorScheme_dic = new Dictionary<string, ColorScheme>()
    {
        {"WhiteScheme",new ColorScheme(UnityEngine.Color.white,             UnityEngine.Color.green,         UnityEngine.Color.yellow, new UnityEngine.Color(1f,0f,0f),        new UnityEngine.Color(0.5f,0.25f,0f),UnityEngine.Color.black)},
        {"BlackScheme",new ColorScheme(UnityEngine.Color.black,             UnityEngine.Color.green,         UnityEngine.Color.yellow, new UnityEngine.Color(1f,0.4f,0.05f),   new UnityEngine.Color(0.5f,0.25f,0f),UnityEngine.Color.red)}
    };
    /// <summary>
    /// m_active_color_scheme below is looked up from this name once, when the type initializes.
    /// That is why it must be declared after the dictionary and this name. Assigning a new name
    /// later does not by itself swap the active scheme.
    /// </summary>
    public static string m_active_color_scheme_name = "WhiteScheme";
    public static ColorScheme m_active_color_scheme = m_name_colorScheme_dic[m_active_color_scheme_name];

    /// <summary>
    /// Set in Awake. Used by other scripts and by do_Retry_button_initialization to reach the live
    /// scene object.
    /// </summary>
    public static car Instance;

    public GameObject m_piano_gobj;
    private SuperSynthExample m_piano_script_obj;

    public GameObject m_Wheels_gobj;
    private Wheels m_wheels_script_obj;

    public GameObject m_metronome_button;
    [SerializeField] private GameObject m_metronome_button_image;
    public GameObject m_metronome_numberButton;
    [SerializeField] private TMP_Text m_metronome_number_text;

    public GameObject m_BgMusic_button;
    [SerializeField] private GameObject m_BgMusic_button_image;
    public GameObject m_BgMusic_numberButton;
    public TMP_Text m_BgMusic_number_text;

    /// <summary>
    /// Lowest y that a shot at the blue bar may aim at. do_one_time_init sets it to three missile
    /// heights, so shots at very low pitches do not skim the ground.
    /// </summary>
    private float m_min_aiming_height;

    [SerializeField] private GameObject m_finger_holdIt_image;
    [SerializeField] private GameObject m_finger_holdIt_text;
    [SerializeField] private GameObject m_finger_ReleaseKey_text;
    [SerializeField] private GameObject m_finger_Shoot_text;
    [SerializeField] private GameObject m_destroyed_text;

    [SerializeField] public GameObject m_TimeLeft_parent;
    [SerializeField] private UIManagerProgressBarLoop m_TimeLeft_spinner;
    [SerializeField] private TMP_Text m_TimeLeft_text;
    [SerializeField] private GameObject m_TimeLeft_finished_symbol;
    [SerializeField] private Image m_TimeLeft_spinner_edge_image;
    [SerializeField] private Image m_TimeLeft_spinner_fill_image;
    /// <summary>
    /// Makes the "time is running out" sound play once per countdown. reset_timeLeft_spinner clears
    /// it again.
    /// </summary>
    private bool m_Timeleft_did_we_play_sound_timeIsRunningOut;

    [SerializeField] public TMP_Text m_score_text;
    [SerializeField] public TMP_Text m_final_score_text;

    [SerializeField] private GameObject m_course_completed_gobj;
    [SerializeField] private GameObject m_course_trophy_gobj;
    [SerializeField] private TMP_Text m_course_name_text;

    [SerializeField] private GameObject m_button_play_locked;
    [SerializeField] private GameObject m_button_play_unlocked;
    [SerializeField] private GameObject m_button_play_unlocked_image;

    [SerializeField] private GameObject m_start_panel;
    [SerializeField] private GameObject m_play_options_panel;
    [SerializeField] private GameObject m_retry_panel;
    [SerializeField] private GameObject m_press_C_and_E_to_retry_text;
    [SerializeField] private GameObject m_press_Do_and_Mi_to_retry_text;

    [SerializeField] private GameObject m_success_text;

    [SerializeField] private GameObject m_note_skipped_text;
    [SerializeField] private GameObject m_wrong_note_text;
    [SerializeField] private GameObject m_released_too_early_text;
    [SerializeField] private GameObject m_released_too_late_text;

    [SerializeField] private GameObject m_play_louder_text;
    [SerializeField] private GameObject m_play_softer_text;

    [SerializeField] private GameObject m_eye_button;
    [SerializeField] public GameObject m_eye_settings_button;
    [SerializeField] private TMP_Text m_camera_number_text;
    [SerializeField] public GameObject m_camera_settings_top_gobj;

    public Camera m_camera;
    private camera_script m_camera_script_obj;

    /// <summary>
    /// Horizontal offsets kept while everything moves. Camera x equals blue bar x minus
    /// m_gap_x_beween_camera_and_blueBar, and piano x equals camera x plus
    /// m_gap_x_beween_piano_and_camera. The slider and preset methods rewrite both, and
    /// get_current_game_preset stores them in place of absolute x values.
    /// </summary>
    private float m_gap_x_beween_camera_and_blueBar = 30.2f;
    private float m_gap_x_beween_piano_and_camera = -10f;

    /// <summary>
    /// Camera field of view captured in do_one_time_init. Only the older slider mapping methods use
    /// it as their zero point.
    /// </summary>
    private float m_field_of_view_original;

    public GameObject m_create_buildings_empty_obj;
    public create_buildings m_create_buildings_script;

    private GameObject m_createCity_gobj;
    private CreateCity m_createCity_class;

    private GameObject m_BlueBar_gobj;
    /// <summary>
    /// Rendered width of the blue bar. m_blueBar_location is the bar position plus this width, so
    /// shots and first-note checks use the bar's far edge.
    /// </summary>
    private float m_BlueBar_width_x;
    /// <summary>
    /// Current tempo, shared statically. It sets quarter length in seconds (60 / m_bpm), piano
    /// speed before the first note, and the default missile flight time. force_bpm and
    /// set_bpm_params keep those derived values in step.
    /// </summary>
    public static int m_bpm = 60;
    /// <summary>
    /// The tempo after the level BPM was scaled by the character speed in set_bpm_params.
    /// </summary>
    private static int m_original_bpm_set_on_level_start = 60;
    /// <summary>
    /// Floor for the decrease button. With a step of 10, the lowest tempo it can reach is 10.
    /// </summary>
    private static int m_min_bpm = 10;

    /// <summary>
    /// Distance the bar starts before the first-note position. At 40 world units per quarter, 50
    /// units is 1.25 quarters; calculate_metronome_end_time uses this to time the count-in.
    /// </summary>
    private float m_blueBar_start_X_distance_from_first_note = 50f;
    private Vector3 m_blueBar_start_position = Vector3.zero;
    /// <summary>
    /// m_blueBar_x_position_for_first_note is where the bar's far edge meets the first note.
    /// m_blueBar_x_position_where_can_start_mark_notes lies 0.4 quarters (16 units) before it.
    /// set_blueBar_at_start_position computes both.
    /// </summary>
    private float m_blueBar_x_position_for_first_note;
    private double m_music_start_x;
    private float m_blueBar_x_position_where_can_start_mark_notes;

    /// <summary>
    /// Firing window around the current music time. A note at quarter q is a target while now is
    /// between q - 0.4 and q + 0.7, so it can be hit up to 0.4 quarters early or 0.7 quarters late.
    /// </summary>
    public static float m_quarters_allowed_before_blueBar = 0.7f;
    public static float m_quarters_allowed_after_blueBar = 0.4f;

    /// <summary>
    /// World units per second that the bar moves before the first note. It is 40 units per quarter
    /// times m_bpm / 60, so at 60 BPM it is 40 units per second.
    /// </summary>
    private float m_piano_speed;

    /// <summary>
    /// Flight time of a missile with no target note: one quarter. The initializer reads the static
    /// m_bpm when the object is created; set_bpm_params and force_bpm recompute it for the real
    /// tempo.
    /// </summary>
    private TimeSpan m_default_missile_fly_time_when_no_target = TimeSpan.FromSeconds(60.0 / m_bpm);

    /// <summary>
    /// Release windows in flight progress. A normal note counts as destroyed when released between
    /// 0.5 and 1.2, a staccato note between 0.01 and 0.6, and a slurred note between 0.8 and the
    /// normal upper bound of 1.2.
    /// </summary>
    private double m_min_progress_needed_to_hit_target = 0.5d;
    private double m_max_progress_needed_to_hit_target = 1.2d;
    private double m_min_progress_needed_to_hit_target_staccato = 0.01d;
    private double m_max_progress_needed_to_hit_target_staccato = 0.6d;
    private double m_min_progress_needed_to_hit_target_legato = 0.8d;

    /// <summary>
    /// The piano keys returned by the synth script. They fill m_keyNumber_PianoKey_dic and decide
    /// which standby missiles exist.
    /// </summary>
    private SuperSynth.PianoKey[] m_all_piano_keys;
    public Material m_ray_of_light_material;
    public GameObject m_missile_prefab_white_key;
    public GameObject m_missile_prefab_black_key;
    public GameObject m_big_explosion_prefab;
    public GameObject m_small_explosion_prefab;
    public GameObject m_smoke_prefab;
    public GameObject m_crosshair_prefab;
    public GameObject m_character_profile_gobj;
    public GameObject m_character_profile_image;
    public GameObject m_character_profile_gobj2;
    public GameObject m_character_profile_image2;
    [SerializeField] private GameObject m_speed_parent_gobj;
    [SerializeField] private TMP_Text m_speed_text;
    [SerializeField] private TMP_Text m_BPM_text;
    [SerializeField] private GameObject m_speed_slider;

    /// <summary>
    /// Largest pool sizes seen so far. update_pool_size_stats logs a new maximum only once it
    /// reaches m_min_queue_size_to_report.
    /// </summary>
    private int m_max_white_missile_queue = 0;
    private int m_max_black_missile_queue = 0;
    private int m_max_big_explosion_queue = 0;
    private int m_max_small_explosion_queue = 0;
    private int m_max_smoke_queue = 0;
    private int m_min_queue_size_to_report = 30;

    /// <summary>
    /// Piano key component by key number. Key numbers start at 0 and equal the midi number minus
    /// GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C.
    /// </summary>
    private Dictionary<int, SuperSynth.PianoKey> m_keyNumber_PianoKey_dic = new Dictionary<int, SuperSynth.PianoKey>(GameDataManager.keyboard3D_num_of_keys);
    /// <summary>
    /// These dictionaries are keyed by key number. They hold the parked missile for each key the
    /// score uses, whether it has finished recharging, its offset from the piano, when it last
    /// fired, and the missile in flight. A key can have at most one missile in flight.
    /// </summary>
    private Dictionary<int, GameObject> m_keyNum_StandByMissile = new Dictionary<int, GameObject>(100);
    private Dictionary<int, bool> m_keyNum_IsStandByMissileReady = new Dictionary<int, bool>(100);
    private Dictionary<int, Vector3> m_keyNum_StandByMissile_start_position = new Dictionary<int, Vector3>(GameDataManager.keyboard3D_num_of_keys);
    private Dictionary<int, DateTime> m_keyNum_StandByMissileStartRechargeTime = new Dictionary<int, DateTime>(GameDataManager.keyboard3D_num_of_keys);
    private Dictionary<int, FlyingMissileData> m_keyNum_FlyingMissiles_dic = new Dictionary<int, FlyingMissileData>(GameDataManager.keyboard3D_num_of_keys);

    /// <summary>
    /// Added to every incoming midi number except in auto-play. Auto-play events are already
    /// written at score pitch.
    /// </summary>
    public static int m_midi_keyboard_shift = 0;

    /// <summary>
    /// State of one fired missile. It lives in m_keyNum_FlyingMissiles_dic from the key press until
    /// the key release, even after it reaches its target.
    /// </summary>
    private class FlyingMissileData
    {
        public bool is_active = true;
        public GameObject missile;
        /// <summary>
        /// When the shot goes at the blue bar instead of a note, target_note is null and
        /// target_note_id is -1. make_explosion_effect then never counts a hit.
        /// </summary>
        public GameObject target_note;
        public int target_note_id;
        public Vector3 start_location;
        public Vector3 target_location;
        public bool did_reach_target;
        /// <summary>
        /// The last known in-release-window state. set_target_note_color_if_in_killing_zone
        /// recolours the note only when this value changes.
        /// </summary>
        public bool is_in_DestroyTargetRange;

        public float distance_from_target = float.MaxValue;
        public int key_number;
        public DateTime startUtc = DateTime.UtcNow;
        public TimeSpan flight_duration = TimeSpan.Zero;
        /// <summary>
        /// Updated every frame by handle_missiles. Read when the key is released to judge timing.
        /// </summary>
        public double flight_progress;

        public FlyingMissileData(GameObject missile, int key_number, GameObject target_note, int target_note_id, Vector3 start_location, Vector3 target_Location, TimeSpan flight_duration)
        {
            this.missile = missile;
            this.key_number = key_number;
            this.target_note = target_note;
            this.target_note_id = target_note_id;
            this.start_location = start_location;
            this.target_location = target_Location;
            // The distance is measured from where the missile is now, not from the start_location
            // argument.
            distance_from_target = Vector3.Magnitude(target_Location - missile.transform.position);
            this.flight_duration = flight_duration;
        }
    }
    /// <summary>
    /// How notes in the firing window are marked: by recolouring the note, or by placing a pooled
    /// crosshair in front of it.
    /// </summary>
    private enum RangeOfFireMarks
    {
        Color,
        Crosshair
    }
    /// <summary>
    /// Notes currently marked as in range, keyed by note id. In Crosshair mode the values are
    /// pooled crosshair objects; in Color mode they are null. The keys also serve as the set that
    /// set_InRangeOfFire_marks compares against to detect skipped notes.
    /// </summary>
    private Dictionary<int, GameObject> m_noteId_croshair_dic = new Dictionary<int, GameObject>();

    /// <summary>
    /// Note ids already fired at, and those fired at again. A second shot at the same note counts
    /// as a wrong note, and later suppresses the early or late release message for that note.
    /// </summary>
    private HashSet<int> m_notesIds_already_fired_at = new HashSet<int>();
    private HashSet<int> m_notesIds_already_fired_at_more_than_once = new HashSet<int>();
    /// <summary>
    /// Notes that slid out of the window unplayed. find_target_note moves them here when it trims
    /// m_left_note_targets.
    /// </summary>
    private List<JNoteData> m_notes_missed = new List<JNoteData>(100);
    /// <summary>
    /// Training-mode notes the player skipped. While in wait mode, presses are matched only against
    /// this list, and the music resumes when it empties.
    /// </summary>
    private List<JNoteData> m_training_mode_notes_missed = new List<JNoteData>(100);
    /// <summary>
    /// Midi numbers used by the treble and bass staves. They choose the missile material for a key.
    /// </summary>
    private HashSet<int> m_G_staff_used_midi_notes = new HashSet<int>();
    private HashSet<int> m_F_staff_used_midi_notes = new HashSet<int>();

    private Vector3 m_piano_size;
    private Vector3 m_missile_size;
    /// <summary>
    /// Set to the piano width. Standby missiles sit this far along x from their key, and the
    /// recharge animation starts 70% of this distance behind that spot.
    /// </summary>
    private float m_missile_charged_delta_x;
    /// <summary>
    /// Notes not yet played or passed, excluding tied continuations, in score order. The search
    /// methods stop at the first note beyond the window, so the list must stay sorted by
    /// quarters_from_beginning.
    /// </summary>
    private List<JNoteData> m_left_note_targets;
    /// <summary>
    /// Auto-player press and release events sorted by quarter time. fill_autoPlay_queue_with_events
    /// consumes them from the front as music time passes.
    /// </summary>
    private List<MidiNoteEvent> m_AutoPlayer_left_note_events;
    /// <summary>
    /// Subtracted from press times only, when auto-play events are built.
    /// </summary>
    private double m_autoPlayer_quarter_offset = 0;
    /// <summary>
    /// Every note keyed by its id. init_level sets each id to the note's index in
    /// m_grand_staff_notes_data.
    /// </summary>
    private Dictionary<int, JNoteData> m_all_notes;
    private List<GameObject> m_piano_keys_text_CDE_gobjs;
    private List<GameObject> m_piano_keys_text_DoReMi_gobjs;

    /// <summary>
    /// One eighth of a building box height. It also serves as the far-end half width of a ray of
    /// light.
    /// </summary>
    private float m_building_staff_step;

    /// <summary>
    /// do_one_time_init sets this only when it completes without an exception, so a failed attempt
    /// is retried on the next init_level.
    /// </summary>
    private bool m_one_time_init_was_done = false;

    private int m_prev_score_updated = -1;

    /// <summary>
    /// Static mode flags read by other scripts. m_is_in_wait_mode freezes music time; see
    /// get_active_time_passed_from_beginning.
    /// </summary>
    public static bool m_is_auto_play = false;
    public static bool m_is_train_mode = false;
    public static bool m_is_in_wait_mode = false;
    /// <summary>
    /// Total time spent in wait mode during this run. It is subtracted from elapsed time, so waits
    /// do not advance the music.
    /// </summary>
    private TimeSpan m_time_spent_in_wait_mode = TimeSpan.Zero;
    public static bool m_is_mission_failed = false;
    /// <summary>
    /// Rays of light are created and updated only when this flag is set.
    /// </summary>
    private bool m_create_ray_of_light = false;

    /// <summary>
    /// Offset added to the point below the camera to get the point the camera looks at. (0, 0, 1)
    /// looks one unit ahead along z at ground height.
    /// </summary>
    private Vector3 m_camera_look_direction_vector = new Vector3(0f, 0f, 1f);
    private Vector3 m_camera_look_direction_vector_original = new Vector3(0f, 0f, 1f);
    /// <summary>
    /// Where the bar is relative to the first note. BeforeFirstNote moves it at constant speed with
    /// no targets. CloseToFirstNote already marks targets with music time held at zero.
    /// AfterFirstNote drives it from music time.
    /// </summary>
    public enum BlueBarStage
    {
        BeforeFirstNote,
        CloseToFirstNote,
        AfterFirstNote,
    }
    /// <summary>
    /// The usual flow is WaitForStartButton, then PlayMetronome for the count-in, then Started. The
    /// run ends in WaitForRetry after Stop or failure, or in FireWorks and ScoreSummary after
    /// success. Update does nothing in PrepareForNextLevel.
    /// </summary>
    public enum GameStage
    {
        Unknown,
        WaitForStartButton,
        Calibrate_lower_key,
        Wait_for_no_key_is_pressed,
        Wait_for_C_key_to_start,
        Wait_for_C_key_release_to_start,
        PlayMetronome,
        Started,
        WaitForRetry,
        FireWorks,
        ScoreSummary,
        MiniGame,
        PrepareForNextLevel,
    }
    public static GameStage m_game_stage = GameStage.WaitForStartButton;
    public BlueBarStage m_blurBarStage = BlueBarStage.BeforeFirstNote;
    public DateTime m_time_car_start_to_move;
    /// <summary>
    /// Zero point of music time. It is reset when the count-in starts, when play starts and when
    /// the bar reaches the first note, and force_bpm shifts it so the current quarter survives a
    /// tempo change.
    /// </summary>
    private DateTime m_game_start_timeUTC;
    /// <summary>
    /// When the current wait began. While waiting, music time is computed up to this moment.
    /// </summary>
    private DateTime m_time_last_wait_mode_started_UTC;
    public static DateTime m_metronome_stage_start_time;
    public static DateTime m_metronome_stage_end_time;
    /// <summary>
    /// When the background track should begin. calculate_metronome_end_time sets it; MaxValue means
    /// no track start is scheduled.
    /// </summary>
    public static DateTime m_bg_music_start_time = DateTime.MaxValue;
    /// <summary>
    /// Baseline count-in length in seconds when the metronome is on. It is then rounded up to whole
    /// quarters.
    /// </summary>
    private static double m_number_of_seconds_in_PlayMetronome_stage = 2.0;
    /// <summary>
    /// Aim point for shots that have no target note. Its x is the bar's far edge, or the x that
    /// set_blue_bar_position computes.
    /// </summary>
    private Vector3 m_blueBar_location = Vector3.zero;

    private bool m_always_interpolate_between_two_points = true;

    //debug 
    private int m_debug_num_of_frames_after_start;

    //debug
    private bool m_found_target_notes;

    /// <summary>
    /// Awake runs before OnEnable and Start, so other components can use Instance from their own
    /// Start.
    /// </summary>
    public void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Refreshes the character portrait, speed labels and reward icon each time the object becomes
    /// active.
    /// </summary>
    private void OnEnable()
    {
        set_character_profile_image();
    }

    /// <summary>
    /// Counts missiles whose keys are still held, including those that already reached their
    /// target.
    /// </summary>
    public int get_number_of_flying_missiles()
    {
        return m_keyNum_FlyingMissiles_dic.Count;
    }

    /// <summary>
    /// Finds scene objects by path and measures the piano and missile meshes. The order matters:
    /// piano size is needed for the charge offset, missile size for the aiming height, and the key
    /// dictionary for the key labels. An exception is only logged, and the done flag stays false.
    /// </summary>
    private void do_one_time_init()
    {
        try
        {
            m_BlueBar_gobj = GameObject.Find("MainGame/BlueQuad");
            Renderer blue_bar_renderer = m_BlueBar_gobj.GetComponent<Renderer>();
            m_BlueBar_width_x = blue_bar_renderer.bounds.size.x;

            // The reference terrain is hidden when present; it is allowed to be absent.
            GameObject Terrain_reference = GameObject.Find("MainGame/Terrain_reference");
            if (Terrain_reference != null)
            {
                //hide reference
                Terrain_reference.SetActive(false);
            }

            m_camera_script_obj = m_camera.GetComponent<camera_script>();

            m_piano_script_obj = m_piano_gobj.GetComponent<SuperSynthExample>();

            m_field_of_view_original = m_camera.fieldOfView;

            m_Wheels_gobj = GameObject.Find("MainGame/Wheels");
            m_wheels_script_obj = m_Wheels_gobj.GetComponent<Wheels>();

            m_createCity_gobj = GameObject.Find("MainGame/CreateCity");
            m_createCity_class = m_createCity_gobj.GetComponent<CreateCity>();

            GameObject piano_size_mesh_gobj = JUtilities.GameObject_get_son(m_piano_gobj, "SuperSynthBoxMesh");
            m_piano_size = JUtilities.GameObject_get_size(piano_size_mesh_gobj);

            m_create_buildings_script = m_create_buildings_empty_obj.GetComponent<create_buildings>();

            // The missile prefabs are placed at the piano and turned toward a far point on +x, so
            // every copy Instantiate makes starts facing down the street.
            m_missile_prefab_white_key.transform.position = m_piano_gobj.transform.position;
            m_missile_prefab_white_key.transform.LookAt(new Vector3(1000000f, 0f, 0f));

            m_missile_prefab_black_key.transform.position = m_piano_gobj.transform.position;
            m_missile_prefab_black_key.transform.LookAt(new Vector3(1000000f, 0f, 0f));

            GameObject missile_mesh_gobj = JUtilities.GameObject_get_son(m_missile_prefab_white_key, "missile");
            m_missile_size = JUtilities.GameObject_get_size(missile_mesh_gobj);
            // Shots with no target are never aimed lower than three missile heights.
            m_min_aiming_height = m_missile_size.y * 3f;

            m_missile_charged_delta_x = m_piano_size.x;

            m_building_staff_step = create_buildings.m_building_box_height / 8f;

            m_all_piano_keys = m_piano_script_obj.get_all_piano_keys();

            // Dictionary.Add throws on a repeated key number, which makes the whole one-time init
            // fail, so the keys must have unique numbers.
            foreach (SuperSynth.PianoKey key in m_all_piano_keys)
            {
                m_keyNumber_PianoKey_dic.Add(key.m_key_number, key);
            }

            create_piano_keys_text(m_keyNumber_PianoKey_dic);

            m_wheels_script_obj.create_4_wheels(m_piano_gobj.transform.position, m_piano_size, m_piano_gobj);

            // Done here as well as on retry, so the countdown widgets start hidden and green
            // before any run.
            reset_timeLeft_spinner();

            hide_holdeIt_and_ReleaseKey_text();

            init_metronome();

            m_one_time_init_was_done = true;
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Applies the saved metronome sound and mode to the metronome and to its buttons.
    /// </summary>
    private void init_metronome()
    {
        Metronome.change_metronome_sound(GameDataManager.m_game_data.metronome_number);
        m_metronome_number_text.text = GameDataManager.m_game_data.metronome_number.ToString();
        set_metronome_button_color(GameDataManager.m_game_data.metronome_mode);
    }

    public void set_metronome_number(int number)
    {
        m_metronome_number_text.text = number.ToString();
    }

    /// <summary>
    /// Grey means off, yellow means until the first note, white means the entire song. Only Off
    /// pushes a mode to the Metronome at once; the other modes reach it when a run starts in
    /// set_game_stage_started_play_metronome.
    /// </summary>
    public void set_metronome_button_color(MetronomeMode mode)
    {
        switch (mode)
        {
            case MetronomeMode.Off:
                JUtilities.set_object_color_generic(m_metronome_button, UnityEngine.Color.gray);
                m_metronome_numberButton.SetActive(false);
                Metronome.set_metronome_mode(Metronome.MetronomeTimingMethod.Off);
                break;

            case MetronomeMode.TillFirstNote:
                JUtilities.set_object_color_generic(m_metronome_button, UnityEngine.Color.yellow);
                m_metronome_numberButton.SetActive(true);
                break;

            case MetronomeMode.EntireSong:
                JUtilities.set_object_color_generic(m_metronome_button, UnityEngine.Color.white);
                m_metronome_numberButton.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// The track-number button is shown only when the active background music has more than one
    /// track to choose from.
    /// </summary>
    public void set_BgMusic_button_color(bool isActive, int number_of_bg_tracks)
    {

        if (!isActive)
        {
            JUtilities.set_object_color_generic(m_BgMusic_button, UnityEngine.Color.gray);
            m_BgMusic_numberButton.SetActive(false);
        }
        else
        {
            JUtilities.set_object_color_generic(m_BgMusic_button, UnityEngine.Color.white);
            if (number_of_bg_tracks > 1)
            {
                m_BgMusic_numberButton.SetActive(true);
            }
            else
            {
                m_BgMusic_numberButton.SetActive(false);
            }
        }
    }

    public void set_BgMusic_number(int number)
    {
        m_BgMusic_number_text.text = number.ToString();
    }

    /// <summary>
    /// Creates two labels under each key's "key" child, one with letter names and one with solfège
    /// names, and hides the one the user's naming setting does not use. Keys whose object name ends
    /// in 's' get no label. The solfège text comes from casting the note value to
    /// The12NotesEnum_DoReMi, which relies on both enums sharing numeric values.
    /// </summary>
    private void create_piano_keys_text(Dictionary<int, SuperSynth.PianoKey> keyNumber_PianoKey_dic)
    {

        m_piano_keys_text_CDE_gobjs = new List<GameObject>(keyNumber_PianoKey_dic.Count);
        m_piano_keys_text_DoReMi_gobjs = new List<GameObject>(keyNumber_PianoKey_dic.Count);
        Vector3 scale_CDE = new Vector3(0.07f, 0.07f, 0.07f);
        Vector3 scale_DoReMi = new Vector3(0.06f, 0.06f, 0.06f);
        Vector3 pos_CDE = new Vector3(0.11f, -0.97f, 0f);
        Vector3 pos_DoReMi = new Vector3(0.09f, -0.84f, 0f);

        NoteNaming naming = GameDataManager.get_user_note_naming();

        foreach (SuperSynth.PianoKey key in keyNumber_PianoKey_dic.Values)
        {
            // A key without an object or name is logged and skipped, so the label lists can hold
            // fewer entries than there are keys.
            if (key.gameObject == null || key.gameObject.name == null)
            {
                Debug.LogError("PianoKey gobj is null or have no name");
                continue;
            }

            string key_name = key.gameObject.name;
            if (key_name.Length >= 2 && key_name.Last() == 's') continue;

            GameObject key_child_gobj = JUtilities.GameObject_get_son_recursive(key.gameObject, "key");
            if (key_child_gobj == null)
            {
                Debug.LogError("key not found in " + key.gameObject.name);
                continue;
            }

            GameObject gobj_CDE = create_piano_text_object(key.m_key_number.ToString(), key.note.ToString(), key_child_gobj, pos_CDE, scale_CDE);
            m_piano_keys_text_CDE_gobjs.Add(gobj_CDE);

            GameObject gobj_DoReMi = create_piano_text_object(key.m_key_number.ToString(), ((The12NotesEnum_DoReMi)key.note).ToString(), key_child_gobj, pos_DoReMi, scale_DoReMi);
            m_piano_keys_text_DoReMi_gobjs.Add(gobj_DoReMi);

            if (naming == NoteNaming.CDE)
            {
                gobj_DoReMi.SetActive(false);
            }
            else
            {
                gobj_CDE.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Replaces "_sharp" with "#", so "C_sharp" becomes "C#". The label is parented with
    /// worldPositionStays false, so the scale and position given are local to the key, and the two
    /// rotations turn the text to face the camera along the key.
    /// </summary>
    private static GameObject create_piano_text_object(string gobj_name, string text, GameObject parent, Vector3 local_position, Vector3 scale)
    {
        text = text.Replace("_sharp", "#");

        GameObject text_gobj_CDE = JUtilities.create_gobj_with_text_component(gobj_name, text, UnityEngine.Color.red, 18);
        text_gobj_CDE.SetActive(true);
        text_gobj_CDE.transform.localScale = scale;

        text_gobj_CDE.transform.SetParent(parent.transform, false);
        text_gobj_CDE.transform.Rotate(0f, -180f, 0f);
        text_gobj_CDE.transform.Rotate(0f, 0f, -90f);
        text_gobj_CDE.transform.localPosition = local_position;
        return text_gobj_CDE;
    }

    /// <summary>
    /// Places a small copy of the master cube under each key that would get a label, and reuses
    /// m_piano_keys_text_CDE_gobjs to hold them, replacing any labels listed there.
    /// </summary>
    private void create_piano_keys_fruit_object(Dictionary<int, SuperSynth.PianoKey> keyNumber_PianoKey_dic)
    {

        m_piano_keys_text_CDE_gobjs = new List<GameObject>(keyNumber_PianoKey_dic.Count);
        Vector3 scale = new Vector3(0.1f, 0.1f, 0.1f);
        Vector3 pos = new Vector3(0f, 0f, 0f);

        foreach (SuperSynth.PianoKey key in keyNumber_PianoKey_dic.Values)
        {
            if (key.gameObject == null || key.gameObject.name == null)
            {
                Debug.LogError("PianoKey gobj is null or have no name");
                continue;
            }

            string key_name = key.gameObject.name;
            if (key_name.Length >= 2 && key_name.Last() == 's') continue;

            GameObject new_gameobj = GameObject.Instantiate(create_buildings.Instance.m_master_cube, Vector3.zero, Quaternion.identity);
            new_gameobj.SetActive(true);
            new_gameobj.transform.localScale = scale;

            m_piano_keys_text_CDE_gobjs.Add(new_gameobj);
            new_gameobj.transform.SetParent(key.gameObject.transform, false);
            new_gameobj.transform.localPosition = new Vector3(0f, -1.9f, 0f);
        }
    }

    /// <summary>
    /// A negative index from GamePreset means there is no next preset, and nothing changes.
    /// </summary>
    private void set_next_preset()
    {
        int preset_index = GamePreset.get_next_preset(out GamePreset new_preset, create_buildings.m_number_of_staves_with_notes >= 2);
        
        if (preset_index < 0)
        {
            return;
        }

        apply_game_preset(new_preset, preset_index);
    }

    /// <summary>
    /// Prepares a level whose buildings are already built. It sets the tempo, runs the one-time
    /// init if needed, resets the score and missile state, sets the key-to-midi offset before
    /// placing standby missiles, numbers the notes, applies the display options, parks the bar, and
    /// places the camera. It ends with a keyboard size check.
    /// </summary>
    public void init_level(int level_number)
    {
        // t1 and longest_section_in_seconds feed log_if_took_too_long, which logs slow sections of
        // this method.
        DateTime t1 = DateTime.UtcNow;
        double longest_section_in_seconds = 0;

        int productId = GameDataManager.m_product.ProductId;
        frames_per_second.reset_before_new_level(level_number, productId);

        Level_data level_data = GameDataManager.m_all_levels[level_number];
        JToolTip.Blink(level_data.Title, level_data.Description, 1f, 3f);

        Assets.Code.JLogger.Instance.JDebug_Log("LevelPlayed", Assets.Code.JLogger.WarningLevel.L7_Comment,
            $"program={GameDataManager.m_product.Title} Level={level_data.Title} LevelIndex={level_number} programId={productId}", true);


        hide_holdeIt_and_ReleaseKey_text();
        // The tempo must be set before the bar and camera are placed, since piano speed and flight
        // times derive from it.
        set_bpm_params(level_number);

        if (!m_one_time_init_was_done)
        {
            do_one_time_init();
        }

        GameScore.m_level_score_results.reset(m_create_buildings_script.m_grand_staff_notes_data.Count);
        t1 = LevelManager.log_if_took_too_long("car.init_level() do_one_time_init()", t1, DateTime.UtcNow, 1, ref longest_section_in_seconds);

        init_dictionaries();

        // Must run before fill_staff_uniqueue_pitch_hashSet and
        // put_a_missile_foreach_used_piano_key, since both turn key numbers into midi numbers with
        // this offset.
        GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C = midi_number_to_match_3dKeyboard_key_number_0(m_create_buildings_script.m_grand_staff_unique_notes, GameDataManager.keyboard3D_num_of_keys);
        fill_staff_uniqueue_pitch_hashSet();
        put_a_missile_foreach_used_piano_key(m_all_piano_keys, m_create_buildings_script.m_grand_staff_unique_notes, m_create_buildings_script.m_G_staff_unique_notes, m_create_buildings_script.m_F_staff_unique_notes);

        t1 = LevelManager.log_if_took_too_long("init_level() section2", t1, DateTime.UtcNow, 1, ref longest_section_in_seconds);

        int number_of_notes = m_create_buildings_script.m_grand_staff_notes_data.Count;
        GameScore.set_number_of_notes_in_music(number_of_notes);

        GameObject score_radials_gobj = GameObject.Find("MainGame/Canvas/ScoreRadials");
        JUtilities.set_CanvasGroup_alpha(score_radials_gobj, 1);

        m_all_notes = new Dictionary<int, JNoteData>(number_of_notes);
        // Note ids are reassigned to list indexes on every init. m_all_notes, the crosshair
        // dictionary and the fired-at sets all rely on id equalling the index.
        for (int i = 0; i < number_of_notes; i++)
        {
            m_create_buildings_script.m_grand_staff_notes_data[i].id = i;
            m_all_notes.Add(i, m_create_buildings_script.m_grand_staff_notes_data[i]);
        }
        // Runs after m_all_notes is filled; set_notes_name_text does nothing while that dictionary
        // is null.
        set_notes_name_text(Buttons_panel.m_show_note_text, GameDataManager.get_user_note_naming());

        show_repeat_signs(create_buildings.m_repeat_signs, GameDataManager.m_game_data.show_repeat_sign);
        create_buildings.m_terrain_parent.SetActive(GameDataManager.m_product_game_data.do_terrain);
        create_buildings.m_road_parent.SetActive(GameDataManager.m_product_game_data.do_road);
        m_piano_gobj.SetActive(GameDataManager.m_product_game_data.do_car);

        if (m_wheels_script_obj.m_4_wheels_gobj != null)
            foreach (GameObject wheel_gobj in m_wheels_script_obj.m_4_wheels_gobj)
            {
                wheel_gobj.SetActive(GameDataManager.m_product_game_data.do_wheels);
            }

        // Resets every note to the idle colour and parks the bar at its start, BeforeFirstNote.
        set_notes_color(m_active_color_scheme.default_note_color);
        set_blueBar_at_start_position();

        bool do_we_have_F_staff = create_buildings.m_number_of_staves_with_notes >= 2;

        // When a preset has to be applied, it also places the camera and piano; otherwise only
        // their x positions follow the parked bar.
        if (GamePreset.do_we_need_to_change_preset(do_we_have_F_staff))
        {
            int last_used_preset_index = GamePreset.get_last_used_preset(do_we_have_F_staff, out GamePreset last_used_preset);
            apply_game_preset(last_used_preset, last_used_preset_index);
        }
        else
        {
            set_piano_and_camera_X_position_according_to_blueBar(true);
        }

        t1 = LevelManager.log_if_took_too_long("init_level() section3", t1, DateTime.UtcNow, 1, ref longest_section_in_seconds);
        Debug.Log($"start_level_internal() longest section took {Math.Round(longest_section_in_seconds, 2)} seconds");

        // PlayMode 2 marks a watch-only level, which needs no physical keyboard.
        if (level_data.PlayMode != 2)
        {
            Check_midi_keyboard_is_big_enough_for_song(m_create_buildings_script.m_grand_staff_unique_notes, GameDataManager.m_game_data.num_of_midi_keyboard_keys, !GameDataManager.m_game_data.keyboard_manual_caliberation_is_needed, level_number);
        }
    }

    private void show_repeat_signs(List<GameObject> repeat_signs, bool show_repeat_sign)
    {
        foreach (var repeat_sign in repeat_signs)
        {
            repeat_sign.SetActive(show_repeat_sign);
        }
    }

    /// <summary>
    /// Shows a two-button message only when a MIDI device is connected and too small. "Move to next
    /// level" calls skip_level with this level number.
    /// </summary>
    public void Check_midi_keyboard_is_big_enough_for_song(List<JNotePitch> grand_staff_unique_notes, int num_of_midi_keyboard_keys, bool do_we_know_midi_keyboard_num_of_keys, int level_number)
    {
        if (!LeftPanel.is_midi_connected())
        {
            return;
        }
        bool keyboard_is_big_enough = is_midi_keyboard_big_enough_for_the_song(grand_staff_unique_notes, num_of_midi_keyboard_keys, do_we_know_midi_keyboard_num_of_keys, out int keyboard_size_needed);
        if (!keyboard_is_big_enough)
        {
            MessageBox.Show2Btns("Midi keyboard too small", string.Format("This song requiers a midi keyboard of at least {0} keys. Click skip level or cancel to continue this song", keyboard_size_needed), "Move to next level", "Continue", skip_level, level_number);
            return;
        }
    }

    /// <summary>
    /// Leaves training mode first, so the success path treats the level as played and records it.
    /// </summary>
    public void skip_level(int level_number)
    {
        m_is_train_mode = false;
        level_finished_successfully();
    }

    public void animate_text_alpha(GameObject gobj, float duration_in_seconds, float end_alpha)
    {
        StartCoroutine(JUtilities.animate_text_alpha(gobj, duration_in_seconds, end_alpha));
    }

    /// <summary>
    /// Changing the tempo mid-run keeps the current quarter. For example, going from 60 to 90 BPM
    /// after 30 s at quarter 30 moves the start time 10 s later, so 20 s elapsed at 90 BPM is still
    /// quarter 30.
    /// </summary>
    public void force_bpm(int bpm)
    {
        int old_bpm = m_bpm;
        m_bpm = bpm;
        m_default_missile_fly_time_when_no_target = TimeSpan.FromSeconds(60.0 / m_bpm);
        m_piano_speed = 40f * m_bpm / 60f;

        LevelComplitedBonus.set_speed_data_values(GameDataManager.GetSubPlayer(), m_speed_text, m_BPM_text, m_speed_slider, m_speed_parent_gobj, m_bpm);
        JPianoSounds.SetBgMusicBPM(bpm);

        if (m_game_stage == GameStage.Started)
        {
            double bpm_factor = (double)m_bpm / old_bpm;   //increased ? bpm=1.5   Decreased ? bpm=0.666
            double passed_seconds = get_active_time_passed_from_beginning().TotalSeconds;
            double passed_seconds_in_adjusted_reference_frame = passed_seconds / bpm_factor;

            // Only the start time moves; the time spent waiting is left as it is.
            m_game_start_timeUTC = m_game_start_timeUTC.AddSeconds(passed_seconds - passed_seconds_in_adjusted_reference_frame);
        }
    }

    /// <summary>
    /// There is no upper limit. The background track and metronome are restarted if they are not
    /// playing, since they may have been stopped by the tempo change.
    /// </summary>
    public void button_increase_bpm_pressed()
    {

        force_bpm(m_bpm + 10);

        J_sound_manager.do_mouse_click();
        if (GameDataManager.get_current_level().bg_music_isActive)
        {
            JPianoSounds.PlayBgMusic_if_not_already_playing(0);
            if (GameDataManager.m_show_warning_when_changing_bpm_while_bg_track_is_used)
            {
                GameDataManager.m_show_warning_when_changing_bpm_while_bg_track_is_used = false;
                MessageBox.Show("Changing Tempo with Background Track", "Please note that changing the BPM tempo while the level's accompaniment background track is in use may cause the pitch of the background track to differ, resulting in it being out of harmony with the played sheet music.");
            }
        }
        if (Metronome.m_metronome_mode != Metronome.MetronomeTimingMethod.Off)
        {
            Metronome.PlayMetronome_if_not_already_playing();
        }
    }

    public void button_decrease_bpm_pressed()
    {
        // Refuses when one more step would go below the minimum. With a minimum of 10, a tempo of
        // 19 is refused, while 20 drops to 10.
        if (m_bpm < m_min_bpm + 10)
        {
            J_sound_manager.play_sound("Special Click Sound 10");
            return;
        }
        J_sound_manager.do_mouse_click();
        decrease_bpm();
        if (GameDataManager.get_current_level().bg_music_isActive)
        {
            JPianoSounds.PlayBgMusic_if_not_already_playing(0);
            if (GameDataManager.m_show_warning_when_changing_bpm_while_bg_track_is_used)
            {
                GameDataManager.m_show_warning_when_changing_bpm_while_bg_track_is_used = false;
                MessageBox.Show("Changing Tempo with Background Track", "Please note that changing the BPM tempo while the level's accompaniment background track is in use may cause the pitch of the background track to differ, resulting in it being out of harmony with the played sheet music.");
            }
        }
        if (Metronome.m_metronome_mode != Metronome.MetronomeTimingMethod.Off)
        {
            Metronome.PlayMetronome_if_not_already_playing();
        }
    }

    /// <summary>
    /// The same floor check as the button, for callers that bypass the button.
    /// </summary>
    private void decrease_bpm()
    {
        if (m_bpm >= m_min_bpm + 10)
        {
            force_bpm(m_bpm - 10);
        }
    }

    /// <summary>
    /// Tempo equals the level BPM times the active character's speed percent, divided by 100, using
    /// integer math. For example, level 80 with speed 75 gives 60. A level BPM of 0 or less is
    /// treated as 40.
    /// </summary>
    public void set_bpm_params(int level_number)
    {
        Level_data level_data = GameDataManager.m_all_levels[level_number];

        m_bpm = level_data.BPM;
        if (m_bpm <= 0)
        {
            m_bpm = 40;
        }

        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        // The same speed value is stored as m_lowest_level_speed, which the finish path records
        // and the 3-stars bonus compares against 100.
        int speed_value = PlayerCharactersSet.m_player_characters[sub_player.active_character_index].speed;

        GameDataManager.m_lowest_level_speed = speed_value;
        m_bpm = m_bpm * speed_value / 100;
        m_original_bpm_set_on_level_start = m_bpm;

        Debug.Log($"BPM was set to {m_bpm}  Level index={level_number}, level BPM={level_data.BPM} character index={sub_player.active_character_index} character speed factor={speed_value}");

        m_default_missile_fly_time_when_no_target = TimeSpan.FromSeconds(60.0 / m_bpm);
        m_piano_speed = 40f * m_bpm / 60f;
    }

    /// <summary>
    /// Rebuilds the midi sets that decide missile materials. It must run after
    /// keyboard3D_midi_of_lowest_C is set for the level.
    /// </summary>
    private void fill_staff_uniqueue_pitch_hashSet()
    {
        m_G_staff_used_midi_notes.Clear();
        foreach (JNotePitch jpitch in m_create_buildings_script.m_G_staff_unique_notes)
        {
            m_G_staff_used_midi_notes.Add(jpitch.midi);
        }

        m_F_staff_used_midi_notes.Clear();
        foreach (JNotePitch jpitch in m_create_buildings_script.m_F_staff_unique_notes)
        {
            m_F_staff_used_midi_notes.Add(jpitch.midi);
        }
    }

    /// <summary>
    /// Returns every standby and flying missile to its pool before clearing, so missiles from the
    /// previous level are reused and not left in the scene.
    /// </summary>
    private void init_dictionaries()
    {
        foreach (KeyValuePair<int, GameObject> pair in m_keyNum_StandByMissile)
        {
            return_missile_to_pool(pair.Key, pair.Value);
        }
        m_keyNum_StandByMissile.Clear();
        m_keyNum_IsStandByMissileReady.Clear();
        m_keyNum_StandByMissile_start_position.Clear();
        m_keyNum_StandByMissileStartRechargeTime.Clear();

        foreach (KeyValuePair<int, FlyingMissileData> pair in m_keyNum_FlyingMissiles_dic)
        {
            return_missile_to_pool(pair.Key, pair.Value.missile);
        }
        m_keyNum_FlyingMissiles_dic.Clear();

        // The missile counters restart at zero, so update_missile_stats' check that in-flight
        // equals added minus removed holds for the new level.
        m_number_of_added_missiles = 0;
        m_number_of_removed_missiles = 0;
        m_number_of_flying_missiles = 0;

        m_noteId_croshair_dic.Clear();
        m_notesIds_already_fired_at.Clear();
        m_notesIds_already_fired_at_more_than_once.Clear();
        m_notes_missed.Clear();
        m_training_mode_notes_missed.Clear();
    }

    /// <summary>
    /// An empty note list reports 8 keys, which is always small enough.
    /// </summary>
    private static int get_min_size_keyboard_needed_for_song(List<JNotePitch> music_unique_notes)
    {
        if (music_unique_notes.Count == 0)
        {
            return 8;
        }
        // Midi number is (octave + 1) * 12 plus the note number, so C4 gives 60.
        int music_max_midi = music_unique_notes.Max(x => (x.octave + 1) * 12 + (int)x.note_num);
        int music_min_midi = music_unique_notes.Min(x => (x.octave + 1) * 12 + (int)x.note_num);
        return get_min_size_keyboard_needed_for_song(music_min_midi, music_max_midi);
    }

    /// <summary>
    /// Counts keys from the C at or below the lowest note up to the highest note. For example,
    /// lowest 50 and highest 74 start at C 48, and 74 - 48 + 1 gives 27 keys.
    /// </summary>
    private static int get_min_size_keyboard_needed_for_song(int music_min_midi, int music_max_midi)
    {
        int first_C = (music_min_midi / 12) * 12;
        int last_note_relative_to_first_C = music_max_midi - first_C;

        int min_size_keyboard_needed = last_note_relative_to_first_C + 1;

        return min_size_keyboard_needed;
    }

    /// <summary>
    /// Any song needing 25 keys or fewer passes, even when the keyboard size is unknown. A larger
    /// song passes only when the size is known and large enough.
    /// </summary>
    public static bool is_midi_keyboard_big_enough_for_the_song(List<JNotePitch> music_unique_notes, int midi_keyboard_num_of_notes, bool do_we_know_midi_keyboard_size, out int keyboard_size_needed)
    {
        keyboard_size_needed = get_min_size_keyboard_needed_for_song(music_unique_notes);
        if (keyboard_size_needed <= 25)
        {
            return true; //if its a small size no worry we will have c up to b
        }
        else
        {
            if (do_we_know_midi_keyboard_size && (keyboard_size_needed <= midi_keyboard_num_of_notes))
            {
                return true;
            }
        }
        return false; //1)either we are sure its too small  or   2) we dont know the number of keys and the needed is more than 25
    }

    /// <summary>
    /// Picks the midi number that 3D key 0 stands for. Every branch returns a multiple of 12, so
    /// key 0 is always a C and key numbers share pitch class with midi numbers.
    /// </summary>
    private int midi_number_to_match_3dKeyboard_key_number_0(List<JNotePitch> music_unique_notes, int Keyboard3D_num_of_keys)
    {
        if (music_unique_notes.Count == 0)
        {
            return 48;
        }
        int music_max_midi = music_unique_notes.Max(x => (x.octave + 1) * 12 + (int)x.note_num);
        int music_min_midi = music_unique_notes.Min(x => (x.octave + 1) * 12 + (int)x.note_num);

        // Keeps 48 when the whole song fits from there. For example, notes 60 to 67 on a 37-key
        // model fit, because 67 < 85.
        if (music_min_midi >= 48 & music_max_midi < 48 + Keyboard3D_num_of_keys)
        {
            return 48; //lowest key on the piano is C1 both on the 3D keyboard and on the music, and music max midi can be reached from it
        }

        // A song that stays inside one octave at octave 5 or above, such as 72 to 79, starts the
        // keyboard one octave below its own C, which is 60.
        int music_min_octave = music_min_midi / 12;
        int music_max_octave = music_max_midi / 12;
        if (music_min_octave == music_max_octave && music_min_octave >= 5)
        {
            //2 hands case a 1 octave piece like CEG
            return (music_min_octave - 1) * 12; // we use the octave of the 5 if its higher
        }

        int min_size_keyboard_needed = get_min_size_keyboard_needed_for_song(music_min_midi, music_max_midi);

        if (Keyboard3D_num_of_keys < min_size_keyboard_needed)
        {
            Debug.Log(string.Format("3D keyboard is too small for the music. music min midi={0}  Music max midi={1} so we need a 3d keyboard in size:{2} but we have a 3D keyboard in size:{3}", music_min_midi, music_max_midi, min_size_keyboard_needed, Keyboard3D_num_of_keys));
        }

        // Otherwise the keyboard starts at the C at or below the lowest note. A model that is too
        // small is only logged.
        return (music_min_midi / 12) * 12;
    }

    /// <summary>
    /// Rebuilds the target list from the score, without tied continuations, and then the auto-play
    /// events. It runs on every retry.
    /// </summary>
    private void set_target_notes()
    {
        try
        {
            if (m_left_note_targets == null)
            {
                m_left_note_targets = new List<JNoteData>(m_create_buildings_script.m_grand_staff_notes_data.Count);
            }
            else
            {
                m_left_note_targets.Clear();
            }
            foreach (JNoteData note_data in m_create_buildings_script.m_grand_staff_notes_data)
            {
                if (note_data.SkipBecauseOfTie)
                {
                    continue;
                }
                m_left_note_targets.Add(note_data);
            }

            set_autoPlayer_events();
        }
        catch (Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"set_target_notes() catch: {ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
        }
    }

    /// <summary>
    /// Builds one press and one release per playable note in quarters. A release comes at 90% of
    /// the note length, or 99.9% when slurred, and that value is quartered for staccato. For
    /// example, a one-quarter note at quarter 4 releases at 4.9, at 4.999 when slurred, or at 4.225
    /// when staccato. Let-ring notes use letRing_max_length as their length.
    /// </summary>
    private void set_autoPlayer_events()
    {
        try
        {
            if (m_AutoPlayer_left_note_events == null)
            {
                m_AutoPlayer_left_note_events = new List<MidiNoteEvent>(m_create_buildings_script.m_grand_staff_notes_data.Count);
            }
            else
            {
                m_AutoPlayer_left_note_events.Clear();
            }

            foreach (JNoteData note_data in m_create_buildings_script.m_grand_staff_notes_data)
            {
                if (note_data.SkipBecauseOfTie)
                {
                    continue;
                }

                int midi = ((note_data.octave + 1) * 12) + (int)note_data.note_letter_enum;
                MidiNoteEvent press_event = new MidiNoteEvent(midi, true, note_data.note_volume127);
                press_event.time_from_start_in_quarters = note_data.quarters_from_beginning - m_autoPlayer_quarter_offset;
                m_AutoPlayer_left_note_events.Add(press_event);

                MidiNoteEvent release_event = new MidiNoteEvent(midi, false, 0);
                double relative_duration;
                if (note_data.letRing)
                {
                    relative_duration = note_data.letRing_max_length;
                }
                else
                {
                    relative_duration = note_data.duration_in_quarters;
                }
                double end_time = relative_duration * 0.9;
                if (note_data.is_part_of_slur)
                {
                    end_time = relative_duration * 0.999;
                }
                if (note_data.IsStaccato)
                {
                    end_time = end_time * 0.25;
                }
                release_event.time_from_start_in_quarters = note_data.quarters_from_beginning + end_time;
                m_AutoPlayer_left_note_events.Add(release_event);
            }

            // Differences are scaled by 10000 and truncated, so events under 0.0001 quarters apart
            // compare equal. List.Sort is not stable, so such events may end up in either order.
            m_AutoPlayer_left_note_events.Sort(delegate (MidiNoteEvent x, MidiNoteEvent y)
            {
                return (int)((x.time_from_start_in_quarters - y.time_from_start_in_quarters) * 10000);
            });

            // The first call moves releases so that no pitch is pressed twice without a release
            // between, and returns how many it moved. The second call should move nothing and
            // confirms the order now holds.
            int variable_for_debug = check_that_that_no_press_event_when_key_is_down(m_AutoPlayer_left_note_events);
            if (variable_for_debug > 0)
            {
                Debug.Log($"AutoPlayer {variable_for_debug} events needed fixing");
                int num_of_wrong_events = check_that_that_no_press_event_when_key_is_down(m_AutoPlayer_left_note_events);
                if (num_of_wrong_events > 0)
                {
                    Assets.Code.JLogger.Instance.JDebug_Error($"AutoPlayer Failed fixing events. We had {variable_for_debug} events that needed fixing. We try to fix them but now we still have {num_of_wrong_events} that need to be fixed", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                }
                else
                {
                    Debug.Log($"AutoPlayer Fixed {variable_for_debug} events");
                }
            }

        }

        catch (Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"set_autoPlayer_events() catch: {ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
        }
    }

    /// <summary>
    /// Volumes at or above the ff level map to the maximum; others scale linearly with integer
    /// division. For example, 64 with max 127 and ff 96 gives 8128 / 96, which is 84.
    /// </summary>
    public static int scale_note_volume(int note_volume, int max_volume, int dynamic_ff_volume)
    {
        if (note_volume >= dynamic_ff_volume)
        {
            return max_volume;
        }
        return note_volume * max_volume / dynamic_ff_volume;
    }

    /// <summary>
    /// Walks the sorted events keeping the pitches that are down. When a pitch is pressed again
    /// while still down, its next release later in the list is moved to just before this press, so
    /// each pitch alternates press and release. Returns the number of releases moved; exceptions
    /// are logged and the count so far is returned.
    /// </summary>
    private int check_that_that_no_press_event_when_key_is_down(List<MidiNoteEvent> m_AutoPlayer_left_note_events)
    {
        int num_of_fixed_events = 0;
        try
        {
            Dictionary<int, MidiNoteEvent> notes_pressed_midi_dic = new Dictionary<int, MidiNoteEvent>(16);
            for (int i = 0; i < m_AutoPlayer_left_note_events.Count; i++)
            {
                MidiNoteEvent note_event = m_AutoPlayer_left_note_events[i];
                if (note_event.IsNoteOnEvent)
                {
                    //This is a pressed event. Normally we should encounter a release event but it could be the case that there is a bug in the music data so that we have press event but no release event in between
                    if (notes_pressed_midi_dic.TryGetValue(note_event.midi_num, out MidiNoteEvent prev_note_pressed_event))
                    {
                        bool found_a_release_event_to_fix = false;
                        for (int j = i + 1; j < m_AutoPlayer_left_note_events.Count; j++)
                        {
                            if (m_AutoPlayer_left_note_events[j].midi_num == note_event.midi_num)
                            {
                                if (!m_AutoPlayer_left_note_events[j].IsNoteOnEvent) //found a release event
                                {
                                    //squeeze the release event in between the event but promote it by time a little bit
                                    m_AutoPlayer_left_note_events[j].time_from_start_in_quarters = note_event.time_from_start_in_quarters - 0.0001d;
                                    MidiNoteEvent release_event_to_fix = m_AutoPlayer_left_note_events[j];
                                    m_AutoPlayer_left_note_events.RemoveAt(j);
                                    m_AutoPlayer_left_note_events.Insert(i, release_event_to_fix); //i is the index of note_event  
                                    // Inserting at i pushes the press to i + 1, and the increment
                                    // keeps the loop on that press. For example, a second press at
                                    // 8.0 pulls the pitch's release from 8.9 to 7.9999, ahead of
                                    // it.
                                    i++;
                                    num_of_fixed_events++;
                                    found_a_release_event_to_fix = true;
                                    break;
                                }
                            }
                        }
                        if (!found_a_release_event_to_fix)
                        {
                            Assets.Code.JLogger.Instance.JDebug_Error($"Failed to find the original release: AutoPlayer Created events: Note index={i}. Note {note_event.midi_num} created another pressed event without a release event in between. Press Event Time in quarters={note_event.time_from_start_in_quarters}.", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                        }

                        // The old press entry is removed first, because Dictionary.Add below
                        // throws on a key that is already present.
                        notes_pressed_midi_dic.Remove(note_event.midi_num);
                    }
                    notes_pressed_midi_dic.Add(note_event.midi_num, note_event);
                }
                else
                {
                    //release event
                    if (notes_pressed_midi_dic.ContainsKey(note_event.midi_num))
                    {
                        notes_pressed_midi_dic.Remove(note_event.midi_num);
                    }
                    else
                    {
                        // A release with no matching press is only logged and left in place.
                        Assets.Code.JLogger.Instance.JDebug_Error($"AutoPlayer Created events: Note index={i}. Note {note_event.midi_num} a release event before press event. Release Event Time in quarters={note_event.time_from_start_in_quarters}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                    }
                }
            }
        }

        catch (Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"check_that_that_no_press_event_when_key_is_down() catch: {ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
        }
        return num_of_fixed_events;
    }

    private void set_notes_color(UnityEngine.Color color)
    {
        foreach (JNoteData note_data in m_create_buildings_script.m_grand_staff_notes_data)
        {
            set_note_color(note_data, color);
        }
    }

    /// <summary>
    /// Ends the held shot for a key. It removes the flying missile, returns it to its pool, and
    /// judges the release through make_explosion_effect using the missile's flight progress at this
    /// moment. A release with no missile in flight only hides the note stripe.
    /// </summary>
    private void piano_key_was_released(int key_number)
    {
        hide_holdeIt_and_ReleaseKey_text();
        // Key numbers become midi numbers by adding the lowest-C offset; with an offset of 48, key
        // 12 is midi 60.
        int midi_num = key_number + GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C;
        bool flying_missile_exists = m_keyNum_FlyingMissiles_dic.TryGetValue(key_number, out FlyingMissileData missile_data);
        if (!flying_missile_exists)
        {
            create_buildings.show_stripe(null, midi_num, show: false);
            Debug.Log("Key was released but no flying missile found ! key_number=" + key_number.ToString() + " LeftPanel currently pressed=" + LeftPanel.get_currently_pressed_keys() +
                "   m_game_stage =" + m_game_stage.ToString() + " num of missiles in dic=" + m_keyNum_FlyingMissiles_dic.Count.ToString() + " missiles key number in dic=" + string.Join(",", m_keyNum_FlyingMissiles_dic.Keys.ToArray()));
            return;
        }
        // A missile shot at the bar has id -1, so target_note_data stays null here and the release
        // is judged as a plain note.
        m_all_notes.TryGetValue(missile_data.target_note_id, out JNoteData target_note_data);
        create_buildings.show_stripe(target_note_data, midi_num, show: false);

        bool removed_ok = m_keyNum_FlyingMissiles_dic.Remove(key_number);
        if (!removed_ok) Debug.LogError("missile was not removed from m_keyNum_FlyingMissiles_dic !!! key_number=" + key_number.ToString());
        else m_number_of_removed_missiles++;

        return_missile_to_pool(key_number, missile_data.missile);

        make_explosion_effect(missile_data, target_note_data, should_make_explosion_sound_on_target_hit(), should_make_Destroyed_banner_on_target_hit());
    }


    /// <summary>
    /// The "destroyed" banner and explosion sound help beginners only. They appear while the level
    /// being played is at or below the product's configured index.
    /// </summary>
    private bool should_make_Destroyed_banner_on_target_hit()
    {
        if (!GameDataManager.m_product_game_data.is_beginner_program) return false;
        return GameDataManager.m_product_game_data.subPlayers[GameDataManager.m_product_game_data.active_subPlayer].current_played_levelIndex <= GameDataManager.m_product_game_data.show_destroyed_banner_till_levelIndex;
    }

    private bool should_make_explosion_sound_on_target_hit()
    {
        if (!GameDataManager.m_product_game_data.is_beginner_program) return false;
        return GameDataManager.GetSubPlayer().current_played_levelIndex <= GameDataManager.m_product_game_data.make_explosion_sound_on_target_hit_till_levelIndex;
    }

    private void release_all_flying_missiles()
    {
        foreach (int key_num in m_keyNum_FlyingMissiles_dic.Keys.ToArray()) //ToArray is needed because piano_key_was_released modify it so you cant iterate on it you will get an exception
        {
            piano_key_was_released(key_num);
        }
    }

    /// <summary>
    /// Turns a release into an outcome. A missile with a target note that is released inside the
    /// note's window destroys it. Any other release marks the note as released at the wrong time
    /// and, once per note, reports early or late. An explosion is then placed at the missile, big
    /// for a hit and small otherwise, when explosions are enabled.
    /// </summary>
    private void make_explosion_effect(FlyingMissileData missile_data, JNoteData note_data, bool make_explosion_sound_on_target_hit, bool show_destroyed_text_on_target_hit)
    {
        GameObject standBy_missile = missile_data.missile;

        if (standBy_missile == null)
        {
            return;
        }

        bool target_was_hit = false;
        // Timing is judged even without a target; then only the colour change and message are
        // skipped, because target_note is null.
        GameScore.WasKeyReleasedInTime release_timing_result = target_hit_timing(missile_data.flight_progress, note_data);
        if (missile_data.target_note != null)
        {
            target_was_hit = release_timing_result == GameScore.WasKeyReleasedInTime.InTime;
        }

        if (target_was_hit)
        {
            set_note_color(note_data, m_active_color_scheme.note_killed_color);
            if (show_destroyed_text_on_target_hit)
            {
                JAnimateAlphaJob.do_job(m_destroyed_text, 1f, 0f, speed: 2f / 3);
            }
            if (make_explosion_sound_on_target_hit)
            {
                J_sound_manager.play_sound("Explosion Small 5", false, 3);
            }
        }
        else
        {
            set_note_color(note_data, m_active_color_scheme.fired_at_note_but_didnt_release_in_time);
            // Notes already fired at twice were already scored as wrong, so they get no early or
            // late message.
            if ((missile_data.target_note != null) && !m_notesIds_already_fired_at_more_than_once.Contains(missile_data.target_note_id))
            {
                Debug.Log($"{release_timing_result} progress={missile_data.flight_progress}");
                GameScore.note_released_not_in_time(m_released_too_early_text, m_released_too_late_text, release_timing_result);
            }
        }

        if (!GameDataManager.m_product_game_data.do_explosions)
        {
            return;
        }

        Queue<GameObject> explosion_pool = get_explosion_pool(target_was_hit, out GameObject explosion_prefab);
        create_autoExpired_pooled_GameObject(standBy_missile.transform.position, explosion_pool, explosion_prefab, seconds_to_expire: 2, parent: gameObject);
    }

    /// <summary>
    /// Takes an object from the pool, or instantiates it, places it, and lets JUtilities put it
    /// back in the queue after the given seconds.
    /// </summary>
    private static void create_autoExpired_pooled_GameObject(Vector3 position, Queue<GameObject> queue, GameObject prefab, double seconds_to_expire, GameObject parent)
    {
        GameObject explosion_gobj = get_GameObject_from_pool(queue, prefab, parent);
        explosion_gobj.transform.position = position;
        JUtilities.Set_GameObject_Auto_expiration(explosion_gobj, queue, seconds_to_expire);
    }

    /// <summary>
    /// A null note is judged with the normal window.
    /// </summary>
    private GameScore.WasKeyReleasedInTime target_hit_timing(double flight_progress, JNoteData note_data)
    {
        if (note_data == null)
        {
            return target_hit_timing(flight_progress, false, false);
        }
        return target_hit_timing(flight_progress, note_data.IsStaccato, note_data.is_part_of_slur);
    }

    /// <summary>
    /// Staccato takes precedence over slur when a note is both.
    /// </summary>
    private GameScore.WasKeyReleasedInTime target_hit_timing(double flight_progress, bool isStaccato, bool isLegato)
    {
        if (isStaccato)
        {
            return target_hit_timing(flight_progress, m_min_progress_needed_to_hit_target_staccato, m_max_progress_needed_to_hit_target_staccato);
        }
        else if (isLegato)
        {
            return target_hit_timing(flight_progress, m_min_progress_needed_to_hit_target_legato, m_max_progress_needed_to_hit_target);
        }

        else return target_hit_timing(flight_progress, m_min_progress_needed_to_hit_target, m_max_progress_needed_to_hit_target);


    }

    /// <summary>
    /// Compares flight progress with the window. Using the normal 0.5 to 1.2 window, progress 0.4
    /// is too early, 0.75 is in time, and 1.3 is too late. Both bounds count as in time.
    /// </summary>
    private GameScore.WasKeyReleasedInTime target_hit_timing(double flight_progress, double min_progress, double max_progress)
    {
        if (flight_progress < min_progress)
        {
            return GameScore.WasKeyReleasedInTime.TooEarly;
        }
        else
        {
            if (flight_progress <= max_progress)
                return GameScore.WasKeyReleasedInTime.InTime;
            else return GameScore.WasKeyReleasedInTime.TooLate;
        }
    }

    /// <summary>
    /// Big explosions mark hits and small ones mark misses. Each prefab has its own pool.
    /// </summary>
    private Queue<GameObject> get_explosion_pool(bool target_was_hit, out GameObject prefab)
    {

        if (target_was_hit)
        {
            prefab = m_big_explosion_prefab;
            return m_big_explosions_pool;
        }
        else
        {
            prefab = m_small_explosion_prefab;
            return m_small_explosions_pool;
        }
    }
    /// <summary>
    /// Registers the missile under its key, counts it for update_missile_stats, and moves the left
    /// panel's velocity slider for this press.
    /// </summary>
    private void add_flying_missile(int key_number, FlyingMissileData missile_data, int velocity)
    {
        check_that_there_is_no_missile_flying_for_the_key_number(key_number);

        m_keyNum_FlyingMissiles_dic.Add(key_number, missile_data);
        m_number_of_added_missiles++;

        LeftPanel.Instance.set_slider_position_for_inGame_key_pressed(velocity, missile_data.flight_duration.TotalSeconds);
    }

    /// <summary>
    /// Returns true when the key has no missile in flight. Otherwise it logs the clash and releases
    /// the old missile, which removes it from the dictionary, so the Add in the caller still
    /// succeeds.
    /// </summary>
    private bool check_that_there_is_no_missile_flying_for_the_key_number(int key_number)
    {
        if (!m_keyNum_FlyingMissiles_dic.ContainsKey(key_number)) return true; //good - there is not missile overriding here !

        string LeftPanel_currently_midi_keys_pressed = string.Join(",", LeftPanel.m_currently_midi_keys_pressed);
        Assets.Code.JLogger.Instance.JDebug_Error($"2 flying missiles for the same key number !!!" + $"key_number={key_number}.  LeftPanel currently pressed={LeftPanel_currently_midi_keys_pressed} (" + "If the same key is pressed twice then before the second press we will have the release of the first press ...)", null, Assets.Code.JLogger.WarningLevel.L3_Important);

        if (!m_keyNum_FlyingMissiles_dic.TryGetValue(key_number, out FlyingMissileData missile_data))
        {
            return false;
        }

        if (missile_data == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("We dont actually have 2 flying missiles for the same key number, the prev one was null ... Weird ... should never happen ...", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            m_keyNum_FlyingMissiles_dic.Remove(key_number);
            return true; //good - there is no overriding of a missile
        }

        Debug.LogError($"Here is some info on the bad missile that didnt get exploaded:\r\n" + $"note index={missile_data.target_note_id} flight progress={Math.Round(missile_data.flight_progress, 3)}");

        //make this key explode so that its not flying forever ...
        piano_key_was_released(key_number);

        return false; //we called piano_key_was_released() which deleted the overriding missile - but we overrode in the dictionary, which is not good so we halt here and try new press_key event..
    }

    /// <summary>
    /// Fires a missile for a pressed midi note. With no standby missile on an in-range key, it
    /// shoots at the blue bar and, once started, counts a wrong note. Otherwise it looks for a
    /// matching note in the firing window and aims at it, or at the bar when there is none, and
    /// then scores the press as a first hit, a repeated hit or a wrong note.
    /// </summary>
    public void piano_key_was_pressed(int midi_number, int velocity)
    {
        m_finger_Shoot_text.SetActive(false);
        // A key outside the 3D keyboard still fires. Its start position comes from the offsets
        // that add_missile_start_position_to_all_possible_keys filled for keys -96 to 95.
        int key_number = midi_number - GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C;
        bool number_in_range = true;
        if (key_number < 0 || key_number >= GameDataManager.keyboard3D_num_of_keys)
        {
            number_in_range = false;
        }

        m_keyNum_StandByMissile.TryGetValue(key_number, out GameObject standBy_missile);

        DateTime now = DateTime.UtcNow;
        // Recorded for every press, so a standby missile hidden below starts its one-second
        // recharge from now.
        m_keyNum_StandByMissileStartRechargeTime[key_number] = now;

        // A key in range without a standby missile is a pitch the score never uses, so it can
        // never match a note.
        if (standBy_missile == null && number_in_range == true)
        {
            //there is no standby missile so lets shoot directly to the location of the blueBar
            create_buildings.show_stripe(null, midi_number, show: true);
            Vector3 blueBar_target_location = get_target_location_according_to_blueBar(midi_number);

            GameObject missile = get_missile_and_set_its_position(key_number, standBy_missile);
            missile.transform.LookAt(blueBar_target_location);
            FlyingMissileData missile_data = new FlyingMissileData(missile, key_number, null, -1, missile.transform.position, blueBar_target_location, m_default_missile_fly_time_when_no_target);
            add_flying_missile(key_number, missile_data, velocity);

            //if we are in Started stage mark wrong note
            if (m_game_stage == GameStage.Started)
            {
                // Losing the last allowed wrong note ends the run through mission_failed.
                int incorrect_notes_left = GameScore.note_is_incorrect(m_wrong_note_text);
                if (incorrect_notes_left <= 0)
                {
                    mission_failed();
                }
            }

            return;
        }

        // Music time here is the same active clock that moves the bar, so what counts as a target
        // matches what is marked on screen.
        JNoteData target_note_data = find_target_note(midi_number, m_quarters_allowed_before_blueBar, m_quarters_allowed_after_blueBar, m_left_note_targets, get_active_time_passed_from_beginning(), m_bpm, out Vector3 target_location);

        create_buildings.show_stripe(target_note_data, midi_number, show: true);

        TimeSpan missile_fly_time = m_default_missile_fly_time_when_no_target;
        GameObject target_note_gobj = null;
        int note_id = -1;
        if (target_note_data != null)
        {
            note_id = target_note_data.id;
            // Flight time equals the note length, and half of it for staccato. For example, a
            // quarter note at 60 BPM flies 1 s and a staccato one flies 0.5 s, so holding the key
            // for the note's length reaches the release window.
            missile_fly_time = TimeSpan.FromSeconds((target_note_data.duration_in_quarters * 60) / m_bpm);
            if (target_note_data.IsStaccato)
            {
                missile_fly_time = missile_fly_time * 0.5;
            }
            target_note_gobj = target_note_data.note_gobj;
        }

        GameObject missile2 = get_missile_and_set_its_position(key_number, standBy_missile);
        missile2.transform.LookAt(target_location);
        FlyingMissileData missile_data2 = new FlyingMissileData(missile2, key_number, target_note_gobj, note_id, missile2.transform.position, target_location, missile_fly_time);

        add_flying_missile(key_number, missile_data2, velocity);

        if (target_note_data != null)
        {
            // The note leaves the in-range set and is recoloured as fired at, so the skip check in
            // set_InRangeOfFire_marks will not count it.
            remove_RangeOfFire_mark(target_note_data.id, m_noteId_croshair_dic, RangeOfFireMarks.Color);
            set_note_color(target_note_data, m_active_color_scheme.note_fired_at_color);
            if (m_notesIds_already_fired_at.Contains(target_note_data.id))
            {
                m_notesIds_already_fired_at_more_than_once.Add(target_note_data.id);
                int incorrect_notes_left = GameScore.note_is_incorrect(m_wrong_note_text);
                // Leaving early happens only when mission_failed stopped the run, meaning it
                // returned false. In training it returns true and play goes on.
                if (incorrect_notes_left <= 0 && !mission_failed())
                {
                    return;
                }
            }
            else
            {
                GameScore.note_was_hit();
                m_notesIds_already_fired_at.Add(target_note_data.id);
                // In training wait mode, the target came from the skipped-notes list and was
                // removed from it there, so the music resumes once every skipped note has been
                // played.
                if (m_is_train_mode && m_is_in_wait_mode)
                {
                    if (m_training_mode_notes_missed.Count == 0)
                    {
                        exit_wait_mode();
                    }
                }
                show_hold_it_signs();

                check_if_velocity_was_good(velocity, target_note_data);
            }
        }
        else
        {
            // pressed key outside notes time window
            //if we are in Started stage mark wrong note
            if (m_game_stage == GameStage.Started)
            {
                int incorrect_notes_left = GameScore.note_is_incorrect(m_wrong_note_text);
                if (incorrect_notes_left <= 0 && !mission_failed())
                {
                    return;
                }
            }
        }

        create_ray_of_light(key_number, target_location);

        // The standby missile is hidden and marked as recharging; move_standBy_missile_to_position
        // brings it back.
        if (standBy_missile == null) return;
        standBy_missile.SetActive(false);
        m_keyNum_IsStandByMissileReady[key_number] = false;
    }


    /// <summary>
    /// A note volume of 100 means no dynamic to check. Too loud is tested first, and at most one of
    /// the two messages is shown.
    /// </summary>
    private void check_if_velocity_was_good(int velocity, JNoteData target_note)
    {
        if (target_note.note_volume == 100) return;

        //using tolerance
        bool played_too_loud = GameScore.did_played_too_loud(velocity, target_note.note_volume, target_note.note_volume127);
        if (played_too_loud)
        {
            Debug.Log($"played too loudly, velocity={velocity} needed to play {target_note.note_volume127} percent={target_note.note_volume}");
            GameScore.player_played_incorrect_volume(m_play_softer_text, "Play_softer");
            return;
        }

        //using tolerance
        bool played_too_softly = GameScore.did_played_too_softly(velocity, target_note.note_volume, target_note.note_volume127);
        if (played_too_softly)
        {
            Debug.Log($"played too softly, velocity={velocity} needed to play {target_note.note_volume127} percent={target_note.note_volume}");
            GameScore.player_played_incorrect_volume(m_play_louder_text, "Play_louder");
        }
    }

    /// <summary>
    /// The hold, release and shoot hints are exclusive; each show method turns off the other two
    /// and stops their colour animations before starting its own.
    /// </summary>
    private void show_hold_it_signs()
    {
        if (!should_make_HoldIt_visual_hint())
        {
            return;
        }
        m_finger_holdIt_image.SetActive(true);
        m_finger_holdIt_text.SetActive(true);
        m_finger_ReleaseKey_text.SetActive(false);
        m_finger_Shoot_text.SetActive(false);

        JAnimateColorJob.stop_job(m_finger_ReleaseKey_text, m_finger_Shoot_text);
        UnityEngine.Color start_color = new UnityEngine.Color(0.77255f, 0.96471f, 0.062745f);
        UnityEngine.Color end_color = new UnityEngine.Color(0.1545f, 0.19294f, 0.01255f);
        JAnimateColorJob.do_job(m_finger_holdIt_text, start_color, end_color);

        if (should_make_HoldIt_voice_hint())
        {
            J_sound_manager.play_sound("Hold It", false, 1);
        }
    }

    


    /// <summary>
    /// The voice hints for shoot, hold and release share one level threshold; the visual hints use
    /// another.
    /// </summary>
    private bool should_make_HoldIt_voice_hint()
    {
        if (!GameDataManager.m_product_game_data.is_beginner_program) return false;
        return GameDataManager.GetSubPlayer().current_played_levelIndex <= GameDataManager.m_product_game_data.make_sound_hints_for_shoot_hold_and_release_till_levelIndex;
    }

    private bool should_make_HoldIt_visual_hint()
    {
        if (!GameDataManager.m_product_game_data.is_beginner_program) return false;
        return GameDataManager.GetSubPlayer().current_played_levelIndex <= GameDataManager.m_product_game_data.make_visual_hints_for_shoot_hold_and_release_till_levelIndex;
    }

    private void show_ReleaseKey_text()
    {
        if (!should_make_HoldIt_visual_hint())
        {
            return;
        }
        m_finger_holdIt_image.SetActive(false);
        m_finger_holdIt_text.SetActive(false);
        m_finger_ReleaseKey_text.SetActive(true);
        m_finger_Shoot_text.SetActive(false);

        JAnimateColorJob.stop_job(m_finger_holdIt_text, m_finger_Shoot_text);
        UnityEngine.Color start_color = new UnityEngine.Color(1f, 0.5f, 0f);
        UnityEngine.Color end_color = new UnityEngine.Color(0.2f, 0.1f, 0f);
        JAnimateColorJob.do_job(m_finger_ReleaseKey_text, start_color, end_color, speed: 2f / 5);

        if (should_make_Release_voice_hint())
        {
            J_sound_manager.play_sound("Release", false, 1);
        }
    }

    private bool should_make_Release_voice_hint()
    {
        if (!GameDataManager.m_product_game_data.is_beginner_program) return false;
        return GameDataManager.GetSubPlayer().current_played_levelIndex <= GameDataManager.m_product_game_data.make_sound_hints_for_shoot_hold_and_release_till_levelIndex;
    }

    private void show_Shoot_text()
    {
        if (!should_make_HoldIt_visual_hint())
        {
            return;
        }
        m_finger_holdIt_image.SetActive(false);
        m_finger_holdIt_text.SetActive(false);
        m_finger_ReleaseKey_text.SetActive(false);
        m_finger_Shoot_text.SetActive(true);

        JAnimateColorJob.stop_job(m_finger_holdIt_text, m_finger_ReleaseKey_text);
        UnityEngine.Color start_color = new UnityEngine.Color(1f, 0f, 0f);
        UnityEngine.Color end_color = new UnityEngine.Color(0.2f, 0f, 0f);
        JAnimateColorJob.do_job(m_finger_Shoot_text, start_color, end_color, speed: 2f / 5);

        if (should_make_shoot_voice_hint())
        {
            J_sound_manager.play_sound("Shoot", false, 2);
        }
    }

    private bool should_make_shoot_voice_hint()
    {
        if (!GameDataManager.m_product_game_data.is_beginner_program) return false;
        return GameDataManager.GetSubPlayer().current_played_levelIndex <= GameDataManager.m_product_game_data.make_sound_hints_for_shoot_hold_and_release_till_levelIndex;
    }

    /// <summary>
    /// Also stops any running colour animations, so a hidden text is not left mid-fade when it is
    /// shown again.
    /// </summary>
    private void hide_holdeIt_and_ReleaseKey_text()
    {
        m_finger_holdIt_image.SetActive(false);
        m_finger_holdIt_text.SetActive(false);
        m_finger_ReleaseKey_text.SetActive(false);
        m_finger_Shoot_text.SetActive(false);
        m_destroyed_text.SetActive(false);

        JAnimateColorJob.stop_job(m_finger_holdIt_text, m_finger_ReleaseKey_text, m_finger_Shoot_text);
    }

    /// <summary>
    /// The inverse pair of the offset mapping. For example, with 48, key 12 is midi 60 and midi 60
    /// is key 12.
    /// </summary>
    private int key_number_to_midi(int key_number)
    {
        return key_number + GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C;
    }
    private int midi_to_key_number(int midi_number)
    {
        return midi_number - GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C;
    }

    /// <summary>
    /// Takes a pooled missile with its fire on and the material for its staves, and forces it to
    /// scale 0.1. It starts at the standby missile when there is one, or else at the key's stored
    /// offset from the piano moved back by half a missile length. Particles are switched to world
    /// space while it flies.
    /// </summary>
    private GameObject get_missile_and_set_its_position(int key_number, GameObject standBy_missile)
    {
        bool is_white = is_key_number_white(key_number);

        int midi = key_number_to_midi(key_number);
        bool is_used_by_G_staff = m_G_staff_used_midi_notes.Contains(midi);
        bool is_used_by_F_staff = m_F_staff_used_midi_notes.Contains(midi);

        GameObject new_missile = get_missile(is_white, true, true, is_used_by_G_staff, is_used_by_F_staff);
        new_missile.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        // In world simulation space, emitted particles stay where they were emitted, so a flying
        // missile leaves a trail instead of dragging its flame with it.
        set_missile_simulationMode(new_missile, "fire", ParticleSystemSimulationSpace.World);
        set_missile_simulationMode(new_missile, "smoke", ParticleSystemSimulationSpace.World);

        if (standBy_missile != null)
        {
            new_missile.transform.position = standBy_missile.transform.position;
        }
        else
        {
            new_missile.transform.position = m_piano_gobj.transform.position + m_keyNum_StandByMissile_start_position[key_number];
            new_missile.transform.Translate(-m_missile_size.x / 2, 0f, 0f);
        }
        if (new_missile.transform.position.z < -500)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"missile.transform.position.z<-500    = {new_missile.transform.position.z}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
        }

        return new_missile;
    }

    /// <summary>
    /// Each ray gets its own copy of the material, so fading one ray's alpha does not change the
    /// shared material or any other ray.
    /// </summary>
    private void create_ray_of_light(int key_number, Vector3 target_location)
    {
        if (!m_create_ray_of_light)
        {
            return;
        }

        Vector3 start_location = get_3D_keyboard_key_position(key_number);

        Material material = new Material(m_ray_of_light_material);
        RayOfLight ray = new RayOfLight(key_number, 4.0, start_location, target_location, start_half_width: 0.01f, m_building_staff_step, material);
        m_active_ray_of_lights.Add(ray);
    }

    /// <summary>
    /// Rays still fading. handle_rays_of_light updates them each frame and drops each one once its
    /// end time has passed.
    /// </summary>
    public List<RayOfLight> m_active_ray_of_lights = new List<RayOfLight>(100);

    /// <summary>
    /// A quad from the key to the shot's target that narrows or widens between two half widths and
    /// fades out over its duration.
    /// </summary>
    public class RayOfLight
    {
        public GameObject gobj;
        public int key_number;
        public DateTime start_time;
        public DateTime end_time;
        public float start_half_width;
        public float end_half_width;
        public Vector3 target_position;
        public double duration_in_seconds;

        public RayOfLight(int key_number, double duration_in_seconds, Vector3 start_position, Vector3 target_position, float start_half_width, float end_half_width, Material material)
        {
            this.start_time = DateTime.UtcNow;
            this.end_time = this.start_time + TimeSpan.FromSeconds(duration_in_seconds);

            this.key_number = key_number;
            this.start_half_width = start_half_width;
            this.end_half_width = end_half_width;
            this.target_position = target_position;
            this.duration_in_seconds = duration_in_seconds;
            Vector3[] vertices = get_rayOfLight_vertices(start_position, target_position, start_half_width, end_half_width);

            this.gobj = gl_mesh.create_quadrilateral("ray_" + key_number, material, vertices);
        }

        /// <summary>
        /// Only the start edge follows the key, because the piano keeps moving; the target end
        /// stays fixed.
        /// </summary>
        public void update_ray_start_location(Vector3 start_position)
        {
            MeshFilter meshFilter = gobj.GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.mesh == null)
            {
                return;
            }

            Vector3[] vertices = get_rayOfLight_vertices(start_position, target_position, start_half_width, end_half_width);
            meshFilter.mesh.vertices = vertices;
        }

        /// <summary>
        /// Alpha falls linearly from 0.4 to 0. Halfway through a 4-second ray it is 0.2.
        /// </summary>
        public void update_ray_transparency(DateTime UtcNow)
        {
            float transparency = get_transparency_level(UtcNow);
            JUtilities.set_object_alpha_renderer(gobj, transparency * 0.4f);
        }

        private float get_transparency_level(DateTime UtcNow)
        {
            if (UtcNow >= end_time)
            {
                return (0f);
            }

            double progress = (UtcNow - start_time).TotalSeconds / duration_in_seconds;
            float alpha = (float)(1.0f - progress);
            return alpha;
        }

        /// <summary>
        /// The vertices go in the order bottom start, top start, top target, bottom target;
        /// create_quadrilateral and the later vertex updates rely on that order.
        /// </summary>
        private Vector3[] get_rayOfLight_vertices(Vector3 start_location, Vector3 target_location, float start_half_width, float end_half_width)
        {

            return new Vector3[]
            {
                new Vector3(start_location.x,      start_location.y - start_half_width,  start_location.z),
                new Vector3(start_location.x,      start_location.y + start_half_width,  start_location.z),
                new Vector3(target_location.x,     target_location.y + end_half_width ,  target_location.z),
                new Vector3(target_location.x,     target_location.y - end_half_width ,  target_location.z)
            };
        }
    }

    /// <summary>
    /// The key's centre moved ahead by the charge offset, which is where a standby missile sits.
    /// </summary>
    private Vector3 get_3D_keyboard_key_position(int key_number)
    {
        if (!m_keyNumber_PianoKey_dic.TryGetValue(key_number, out SuperSynth.PianoKey pianoKey))
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"Very strange ... key_number {key_number} pressed but we cant find the associated PianoKey !", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return Vector3.zero;
        }

        Vector3 start_location = pianoKey.transform.position; //the position is the center of the pianoKey 
        start_location.x += m_missile_charged_delta_x;
        return start_location;
    }

    /// <summary>
    /// Runs each frame after the targets are found. Marked notes that left the window count as
    /// skipped, new targets get marked, and an empty window counts every marked note as skipped at
    /// once. In training, skipped notes go to m_training_mode_notes_missed and start wait mode, and
    /// lives are not checked.
    /// </summary>
    private void set_InRangeOfFire_marks(List<JNoteData> target_notes, Dictionary<int, GameObject> noteId_croshair_dic, RangeOfFireMarks mark_type)
    {

        if (m_is_in_wait_mode)
        {
            return; //exit the function - we are not interested in target notes but in the notes which were skipped
        }

        // The list is null before the first note and empty when nothing is in the window. In both
        // cases, every note still marked was skipped.
        if (target_notes == null || target_notes.Count == 0)
        {
            int count = noteId_croshair_dic.Count;
            int incorrect_notes_left = GameScore.note_was_skipped(m_note_skipped_text, count);
            if (m_is_train_mode && count > 0)
            {
                add_all_notes_inRangeOfFire_to_miised_notes_list(noteId_croshair_dic);
                switch_into_wait_mode();
            }
            else
            {
                remove_all_RangeOfFire_marks(noteId_croshair_dic, mark_type);
                if (incorrect_notes_left <= 0)
                {
                    mission_failed();
                }
            }

            return;
        }

        //remove the marks of notes we skipped ..which are no longer inside the tolerance window
        HashSet<int> target_notes_ids = new HashSet<int>();
        foreach (JNoteData note_data in target_notes)
        {
            target_notes_ids.Add(note_data.id);
        }

        // The keys are copied first, because removing marks changes the dictionary being read.
        List<int> marked_note_ids = new List<int>(noteId_croshair_dic.Count);
        foreach (int id in noteId_croshair_dic.Keys)
        {
            marked_note_ids.Add(id);
        }

        foreach (int id in marked_note_ids)
        {
            if (!target_notes_ids.Contains(id))
            {
                //this is a note that we skipped
                int incorrect_notes_left = GameScore.note_was_skipped(m_note_skipped_text, 1);

                // In training, skipped notes keep their mark, and the rest of the loop does not
                // run for them.
                if (m_is_train_mode)
                {
                    if (m_all_notes.TryGetValue(id, out JNoteData residing_Note))
                    {
                        m_training_mode_notes_missed.Add(residing_Note);
                    }
                    else
                    {
                        Assets.Code.JLogger.Instance.JDebug_Error($"didnt find note id={id} + note={residing_Note.note_letter_enum}{residing_Note.octave} midi={residing_Note.midi_number}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                    }

                    switch_into_wait_mode();
                    continue;
                }

                remove_RangeOfFire_mark(id, noteId_croshair_dic, mark_type);

                // Stopping early happens only when mission_failed stopped the run.
                if (incorrect_notes_left <= 0 && !mission_failed())
                {
                    return;
                }
            }
        }

        //mark the new target notes
        foreach (JNoteData note_data in target_notes)
        {
            if (!noteId_croshair_dic.ContainsKey(note_data.id))
            {
                add_RangeOfFire_mark(note_data, noteId_croshair_dic, mark_type);
            }
        }
    }

    /// <summary>
    /// Notes already removed from m_all_notes are ignored.
    /// </summary>
    private void add_all_notes_inRangeOfFire_to_miised_notes_list(Dictionary<int, GameObject> noteId_croshair_dic)
    {
        foreach (int id in noteId_croshair_dic.Keys)
        {
            if (m_all_notes.TryGetValue(id, out JNoteData residing_Note))
            {
                m_training_mode_notes_missed.Add(residing_Note);
            }
        }
    }
    /// <summary>
    /// Freezes music time until the skipped notes are played. It needs at least one waited note and
    /// must not already be waiting. It shows the countdown, updates it with the time already spent
    /// waiting, and pauses the metronome and background track.
    /// </summary>
    private void switch_into_wait_mode()
    {
        if (m_is_in_wait_mode)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("switch_into_wait_mode() Weired ! already in wait mode", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }
        if (m_training_mode_notes_missed.Count == 0)
        {
            //notify user to play all the notes
            Assets.Code.JLogger.Instance.JDebug_Error("switch_into_wait_mode() no notes in m_training_mode_notes_missed so there is no key to wait for !!!", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }
        m_is_in_wait_mode = true;
        m_time_last_wait_mode_started_UTC = DateTime.UtcNow;
        m_TimeLeft_spinner.gameObject.SetActive(true); //normally its turned off at the end of the shoot callback - but the first note that we try to shoot (which isnt a match) does not have a shoot callback ...

        update_text_time_left_seconds(m_time_spent_in_wait_mode);

        Metronome.PauseMetronome();
        JPianoSounds.PauseBgMusic();
    }

    /// <summary>
    /// Lists waited notes as letter, octave and midi number, for example "C4-60, E4-64", with the
    /// trailing separator cut off.
    /// </summary>
    private string get_waited_notes_str()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < m_training_mode_notes_missed.Count; i++)
        {
            JNoteData note_data = m_training_mode_notes_missed[i];
            sb.Append(note_data.note_letter_enum.ToString() + note_data.octave.ToString() + "-" + note_data.midi_number.ToString() + ", ");
        }
        sb.Length -= 2;
        return sb.ToString();
    }

    /// <summary>
    /// Adds this wait to the total, so get_active_time_passed_from_beginning resumes from where it
    /// froze instead of jumping ahead.
    /// </summary>
    private void exit_wait_mode()
    {
        if (!m_is_in_wait_mode)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("exit_wait_mode() Weired ! we are not in wait mode", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }
        DateTime current_time = DateTime.UtcNow;
        m_time_spent_in_wait_mode += (current_time - m_time_last_wait_mode_started_UTC);

        m_is_in_wait_mode = false;

        m_TimeLeft_spinner.gameObject.SetActive(false);
        Metronome.UnPauseMetronome();
        JPianoSounds.UnPauseBgMusic();
    }

    /// <summary>
    /// Crosshairs go back to their pool. Colour marks are reset to the idle colour, which
    /// set_note_color looks up by id.
    /// </summary>
    private void remove_all_RangeOfFire_marks(Dictionary<int, GameObject> noteId_croshair_dic, RangeOfFireMarks mark_type)
    {
        if (mark_type == RangeOfFireMarks.Crosshair)
        {
            remove_all_crosshairs_crosshairMode(noteId_croshair_dic);
        }
        else
        {
            foreach (int id in noteId_croshair_dic.Keys)
            {
                set_note_color(id, m_active_color_scheme.default_note_color);
            }
            noteId_croshair_dic.Clear();
        }
    }

    private void remove_RangeOfFire_mark(int note_id, Dictionary<int, GameObject> noteId_croshair_dic, RangeOfFireMarks mark_type)
    {
        if (mark_type == RangeOfFireMarks.Crosshair)
        {
            remove_crosshair(note_id, noteId_croshair_dic);
        }
        else
        {
            set_note_color(note_id, m_active_color_scheme.default_note_color);
            noteId_croshair_dic.Remove(note_id);
        }
    }

    /// <summary>
    /// In auto-play, notes are not tinted as in range, but they are still recorded so skip
    /// detection works. A colour mark also shows the "shoot" hint.
    /// </summary>
    private void add_RangeOfFire_mark(JNoteData note_data, Dictionary<int, GameObject> noteId_croshair_dic, RangeOfFireMarks mark_type)
    {
        if (mark_type == RangeOfFireMarks.Crosshair)
        {
            add_crosshair(note_data, noteId_croshair_dic);
        }
        else
        {
            if (!m_is_auto_play)
            {
                set_note_color(note_data, m_active_color_scheme.note_InRangeOfFire_color);
            }
            noteId_croshair_dic.Add(note_data.id, null);
            show_Shoot_text();
        }
    }

    private void remove_all_crosshairs_crosshairMode(Dictionary<int, GameObject> noteId_croshair_dic)
    {

        foreach (GameObject croshair_object in noteId_croshair_dic.Values)
        {
            if (croshair_object == null)
            {
                continue;
            }
            croshair_object.SetActive(false);
            m_crosshair_pool.Enqueue(croshair_object);
        }
        noteId_croshair_dic.Clear();
    }

    private void remove_crosshair(int id, Dictionary<int, GameObject> noteId_croshair_dic)
    {
        bool ok = noteId_croshair_dic.TryGetValue(id, out GameObject croshair_object);
        if (!ok)
        {
            return;
        }
        if (croshair_object == null)
        {
            return;
        }

        croshair_object.SetActive(false);
        m_crosshair_pool.Enqueue(croshair_object);
        noteId_croshair_dic.Remove(id);
    }

    /// <summary>
    /// The crosshair is placed 5 units toward the camera on z, so it draws in front of the note.
    /// </summary>
    private void add_crosshair(JNoteData note_data, Dictionary<int, GameObject> noteId_croshair_dic)
    {

        GameObject crosshair_object = get_GameObject_from_pool(m_crosshair_pool, m_crosshair_prefab, gameObject);

        Vector3 note_gobj_pos = note_data.note_gobj.transform.position;
        crosshair_object.transform.position = new Vector3(note_gobj_pos.x, note_gobj_pos.y, note_gobj_pos.z - 5);
        noteId_croshair_dic.Add(note_data.id, crosshair_object);
    }

    /// <summary>
    /// Returns the notes not yet fired at whose start lies inside the firing window. At 60 BPM
    /// after 30 s, music time is 0.5 minutes times 60, which is 30 quarters, so notes from 29.3 to
    /// 30.4 qualify. It returns null before the first note and the waited list in training wait
    /// mode.
    /// </summary>
    private List<JNoteData> find_all_possible_target_notes(float max_time_miss_allowed_in_quarters_before_note, float max_time_miss_allowed_in_quarters_after_note, List<JNoteData> left_note_targets, TimeSpan time_from_beginning, float bpm, HashSet<int> notesIds_already_fired_at)
    {
        if (m_is_train_mode && m_is_in_wait_mode)
        {
            return m_training_mode_notes_missed;//exit the function - we are not interested in target notes but in the notes which were skipped
        }

        if (m_blurBarStage == BlueBarStage.BeforeFirstNote)
        {
            return null;
        }

        if (m_blurBarStage == BlueBarStage.CloseToFirstNote)
        {
            // Close to the first note the clock has not started, so the window is centred on
            // quarter 0 and the first notes can be marked before the bar reaches them.
            time_from_beginning = TimeSpan.Zero;
        }

        double us_quarters_till_now = time_from_beginning.TotalMinutes * bpm;
        double end_timeWindow = us_quarters_till_now + max_time_miss_allowed_in_quarters_after_note;
        double start_timeWindow = us_quarters_till_now - max_time_miss_allowed_in_quarters_before_note;

        List<JNoteData> candidateNotes = new List<JNoteData>();

        for (int i = 0; i < left_note_targets.Count; i++)
        {
            JNoteData note_data = left_note_targets[i];
            if (note_data.SkipBecauseOfTie)
            {
                continue;
            }

            if (note_data.quarters_from_beginning < start_timeWindow)
            {
                continue;
            }

            if (note_data.quarters_from_beginning > end_timeWindow)
            {
                break;
            }

            if (!notesIds_already_fired_at.Contains(note_data.id) && (!note_data.SkipBecauseOfTie))
            {
                candidateNotes.Add(note_data);
            }
        }

        return candidateNotes;
    }

    /// <summary>
    /// Chooses which note a press aims at and trims notes that have passed. Its window starts 0.3
    /// quarters earlier than the marking window, so a note still fades out on screen before it can
    /// no longer be hit. Notes before that window are moved to m_notes_missed. It aims at the bar
    /// when there is no match.
    /// </summary>
    private JNoteData find_target_note(int midi_number, float max_time_miss_allowed_in_quarters_before_note, float max_time_miss_allowed_in_quarters_after_note, List<JNoteData> left_note_targets, TimeSpan time_from_beginning, float bpm, out Vector3 target_location)
    {
        if (m_blurBarStage == BlueBarStage.BeforeFirstNote)
        {
            target_location = get_target_location_according_to_blueBar(midi_number);
            return null;
        }

        if (m_blurBarStage == BlueBarStage.CloseToFirstNote)
        {
            time_from_beginning = TimeSpan.Zero;
        }

        if (m_is_train_mode && m_is_in_wait_mode)
        {
            return find_target_note_train_wait_mode(midi_number, max_time_miss_allowed_in_quarters_before_note, max_time_miss_allowed_in_quarters_after_note, left_note_targets, time_from_beginning, bpm, out target_location);
        }

        double us_quarters_till_now = time_from_beginning.TotalMinutes * bpm;
        double end_timeWindow = us_quarters_till_now + max_time_miss_allowed_in_quarters_after_note;
        double start_timeWindow = us_quarters_till_now - max_time_miss_allowed_in_quarters_before_note;
        //add a little grace margin we dont want to mark a note as skipped right away ... 
        start_timeWindow -= 0.3f;

        find_target_note_internal(midi_number, left_note_targets, out target_location, end_timeWindow, start_timeWindow, out int remove_notes_till_this_i, out JNoteData target_note);

        //if notes were missed and not played - count them as missed
        for (int i = remove_notes_till_this_i; i >= 0; i--)
        {
            JNoteData missed_note = left_note_targets[i];
            left_note_targets.RemoveAt(i);
            m_notes_missed.Add(missed_note);
        }

        if (target_note != null)
        {
            return target_note;
        }
        else
        {
            target_location = get_target_location_according_to_blueBar(midi_number);
            return null;
        }
    }

    /// <summary>
    /// In training wait mode, only the skipped notes are searched, with the same window shape and
    /// frozen music time. A match is removed from the list, which lets exit_wait_mode happen once
    /// the list is empty.
    /// </summary>
    private JNoteData find_target_note_train_wait_mode(int midi_number, float max_time_miss_allowed_in_quarters_before_note, float max_time_miss_allowed_in_quarters_after_note, List<JNoteData> left_note_targets, TimeSpan time_from_beginning, float bpm, out Vector3 target_location)
    {
        double us_quarters_till_now = time_from_beginning.TotalMinutes * bpm;
        double end_timeWindow = us_quarters_till_now + max_time_miss_allowed_in_quarters_after_note;
        //is start of a window useful in case we are in train wait mode ? no we clicked a note withing the window anyway it will match to the skipped notes...
        double start_timeWindow = us_quarters_till_now - max_time_miss_allowed_in_quarters_before_note;
        //add a little grace margin we dont want to mark a note as skipped right away ... 
        start_timeWindow -= 0.3f;

        find_target_note_internal(midi_number, m_training_mode_notes_missed, out target_location, end_timeWindow, start_timeWindow, out int remove_notes_till_this_i, out JNoteData target_note);
        if (target_note == null)
        {
            target_location = get_target_location_according_to_blueBar(midi_number);
            return null;
        }

        m_training_mode_notes_missed.RemoveAll(x => x == target_note);

        return target_note;

    }

    /// <summary>
    /// Returns the smallest non-negative key distance from the pressed key down to a note of the
    /// same pitch class in the window, or int.MaxValue when there is none. For example, key 26 with
    /// normalized notes 14 and 2 gives shifts of 12 and 24, and returns 12.
    /// </summary>
    private int find_music_notes_shift(int key_number, List<JNoteData> left_note_targets, double end_timeWindow, double start_timeWindow)
    {
        //we start the song but the notes are 4 notes lower means we need to shift all notes
        int best_shift = int.MaxValue;
        int key_number_div_12 = key_number % 12;
        for (int i = 0; i < left_note_targets.Count; i++)
        {
            JNoteData note_data = left_note_targets[i];
            if (note_data.SkipBecauseOfTie)
            {
                continue;
            }

            if (note_data.quarters_from_beginning < start_timeWindow)
            {
                continue;
            }

            if (note_data.quarters_from_beginning > end_timeWindow)
            {
                break;
            }

            if (note_data.piano_key_number_normalized % 12 == key_number_div_12)
            {
                int shift = key_number - note_data.piano_key_number_normalized;
                if (shift >= 0) //if shift < 0 it means that its better to lift up notes then slide down
                {
                    if (shift < best_shift)
                    {
                        best_shift = shift;
                    }
                }
            }
        }
        return best_shift;
    }

    /// <summary>
    /// Scans the list in order. It remembers the last index before the window for the caller to
    /// trim, and stops at the first note past the window. A matching midi number becomes the
    /// target. It keeps scanning past a note already fired at, so a later unplayed repeat of the
    /// same pitch can be chosen; if every match was fired at, the last one stays the target.
    /// </summary>
    private void find_target_note_internal(int midi_number, List<JNoteData> left_note_targets, out Vector3 target_location, double end_timeWindow, double start_timeWindow, out int remove_notes_till_this_i, out JNoteData target_note)
    {
        target_note = null;
        target_location = Vector3.zero;
        remove_notes_till_this_i = -1;

        for (int i = 0; i < left_note_targets.Count; i++)
        {
            JNoteData note_data = left_note_targets[i];
            if (note_data.SkipBecauseOfTie)
            {
                continue;
            }

            if (note_data.quarters_from_beginning < start_timeWindow)
            {
                remove_notes_till_this_i = i;
                continue;
            }

            if (note_data.quarters_from_beginning > end_timeWindow)
            {
                break;
            }

            if (note_data.midi_number == midi_number)
            {
                target_note = note_data;
                try
                {
                    // A note without an object keeps its match but leaves target_location at zero.
                    if (target_note.note_gobj == null)
                    {
                        Assets.Code.JLogger.Instance.JDebug_Error($"target_note.note_gobj==null in find_target_note_internal() left_note_targets.Count={left_note_targets.Count} i={i} target_note.isValid={target_note.isValid} note_num={target_note.note_letter_enum} octave={target_note.octave} id={target_note.id}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                        break;
                    }
                    target_location = target_note.note_gobj.transform.position;

                }
                catch (Exception ex)
                {
                    Assets.Code.JLogger.Instance.JDebug_Error($"catch in find_target_note_internal() left_note_targets.Count={left_note_targets.Count} i={i} target_note.isValid={target_note.isValid} note_num={target_note.note_letter_enum} octave={target_note.octave} id={target_note.id} ex={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);

                }

                if (!m_notesIds_already_fired_at.Contains(target_note.id))
                {
                    break;
                }
            }

            //we dont remove the note because we want to keep track in Update method if the note was skipped and need to hide the mark
        }
    }

    /// <summary>
    /// Aims at the bar's far edge at the staff height of the pitch, clamped up to the minimum
    /// aiming height; z is 0.
    /// </summary>
    private Vector3 get_target_location_according_to_blueBar(int midi_number)
    {
        bool do_we_have_F_staff = create_buildings.m_number_of_staves_with_notes >= 2;
        float y_coordinate = get_staff_y_coord(midi_number, do_we_have_F_staff, create_buildings.m_pillar_height_between_floors, create_buildings.m_building_box_height);

        if (y_coordinate < m_min_aiming_height)
        {
            y_coordinate = m_min_aiming_height;
        }

        return new Vector3(m_blueBar_location.x, y_coordinate, 0);
    }

    /// <summary>
    /// Height equals the pillar height plus staff steps times one eighth of a box. With a pillar of
    /// 2, a box of 8 and 5 steps, that is 2 + 5 = 7. A bass staff lifts everything by one more
    /// pillar and box, giving 17.
    /// </summary>
    public static float get_staff_y_coord( int midi_number, bool do_we_have_F_staff, float pillar_height, float building_box_height)
    {
        int staff_steps_abs = Assets.Code.JMusic.midi_number_to_staff_steps(midi_number);
        float step_size = building_box_height / 8f;
        float y_coordinate = pillar_height + staff_steps_abs * step_size;

        if (do_we_have_F_staff)
        {
            y_coordinate += pillar_height + building_box_height;
        }

        return y_coordinate;
    }
    private int key_number_to_staff_steps_old(int key_number)
    {
        int octave = key_number / 12;
        int key_normalized = key_number % 12;  //A Bb B C Db D Eb E F Gb G Ab

        int steps_item1 = octave * 7;
        if (key_normalized <= 4)//A, Bb, B, C, Db
        {
            return steps_item1 + key_normalized / 2 - 2;
        }
        else
        {//D, Eb, E, F, Gb, G
            float result = key_normalized / 2f + 0.9f;//D-2.9, Eb=2.9, E=3.9, F=3.9, Gb=4.9, G=4.9
            return steps_item1 + (int)result - 2;
        }
    }

    /// <summary>
    /// Uses the pillar height from create_buildings with an already known step count and step size.
    /// </summary>
    private static float get_note_y_coordinate(int staff_steps, float step_size)
    {
        return create_buildings.m_pillar_height_between_floors + staff_steps * step_size;
    }

    /// <summary>
    /// This works for key numbers because key 0 is a C, so key numbers have the same pitch class as
    /// midi numbers.
    /// </summary>
    public bool is_key_number_white(int key_number)
    {
        return Assets.Code.JMusic.is_midi_number_white(key_number);
    }


    /// <summary>
    /// Stores each key's missile offset from the piano, extends those offsets across 16 octaves,
    /// then parks a standby missile, coloured by staff use, at every key whose midi number appears
    /// in the score. Offsets are relative to the piano, so missiles can follow it when it moves.
    /// </summary>
    private void put_a_missile_foreach_used_piano_key(SuperSynth.PianoKey[] all_piano_keys, List<JNotePitch> grand_staff_unique_notes, List<JNotePitch> G_staff_unique_notes, List<JNotePitch> F_staff_unique_notes)
    {
        if (all_piano_keys == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("all_piano_keys==null", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }

        if (grand_staff_unique_notes == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("music_unique_notes==null", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }


        HashSet<int> grand_staff_used_midi = new HashSet<int>();
        foreach (JNotePitch notePitch in grand_staff_unique_notes)
        {
            grand_staff_used_midi.Add(notePitch.midi);
        }

        HashSet<int> G_staff_used_midi = new HashSet<int>();
        foreach (JNotePitch notePitch in G_staff_unique_notes)
        {
            G_staff_used_midi.Add(notePitch.midi);
        }

        HashSet<int> F_staff_used_midi = new HashSet<int>();
        foreach (JNotePitch notePitch in F_staff_unique_notes)
        {
            F_staff_used_midi.Add(notePitch.midi);
        }

        foreach (SuperSynth.PianoKey key in all_piano_keys)
        {
            int key_number = key.Octave_0_1_2 * 12 + ((int)key.note);
            // The offset puts a missile the charge distance ahead of the key and 0.6 missile
            // lengths further along z.
            Vector3 adjusted_position = new Vector3(key.transform.position.x + m_missile_charged_delta_x, key.transform.position.y, key.transform.position.z + m_missile_size.z * 0.6f);
            m_keyNum_StandByMissile_start_position[key_number] = adjusted_position - m_piano_gobj.transform.position;
        }

        add_missile_start_position_to_all_possible_keys();

        foreach (SuperSynth.PianoKey key in all_piano_keys)
        {
            int key_num_0_1_2 = key.Octave_0_1_2 * 12 + ((int)key.note);
            int key_midi = key_num_0_1_2 + GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C;

            // Keys the score never uses get no standby missile, which is how piano_key_was_pressed
            // knows to count a press as wrong.
            if (grand_staff_used_midi.Contains(key_midi))
            {
                bool exists = m_keyNum_StandByMissile.TryGetValue(key_num_0_1_2, out GameObject standBy_missile);
                if (!exists)
                {
                    bool is_white = is_key_number_white((int)key.note);
                    bool is_used_by_G_staff = G_staff_used_midi.Contains(key_midi);
                    bool is_used_by_F_staff = F_staff_used_midi.Contains(key_midi);
                    standBy_missile = get_missile(is_white, fire: false, smoke: false, is_used_by_G_staff, is_used_by_F_staff);
                    if (is_white)
                    {
                        standBy_missile.transform.localScale = m_missile_prefab_white_key.transform.localScale;
                    }
                    else
                    {
                        standBy_missile.transform.localScale = m_missile_prefab_black_key.transform.localScale;
                    }
                    // A standby missile faces +x down the street, at the prefab's own scale for
                    // its key colour.
                    standBy_missile.transform.rotation = Quaternion.Euler(0, 90f, 0);
                    GameObject missile_gobj = JUtilities.GameObject_get_son(standBy_missile, "missile");
                    missile_set_material(missile_gobj, is_white, is_used_by_G_staff, is_used_by_F_staff);
                    m_keyNum_StandByMissile[key_num_0_1_2] = standBy_missile;
                }
                m_keyNum_IsStandByMissileReady[key_num_0_1_2] = true;
                standBy_missile.transform.position = m_keyNum_StandByMissile_start_position[key_num_0_1_2] + m_piano_gobj.transform.position;
            }
        }
    }

    /// <summary>
    /// Copies the 12 offsets of the first octave to keys -96 through 95 by adding whole steps
    /// between key 0 and key 12. For example, key 25 is key 1's offset plus twice that octave step.
    /// It needs keys 0 and 12 to exist, and it never overwrites an existing offset.
    /// </summary>
    private void add_missile_start_position_to_all_possible_keys()
    {
        //repeat the pattern of 12 keys to all 80 keys on the piano. The pattern is 12 increments on x and some const z distance difference

        if (!m_keyNum_StandByMissile_start_position.ContainsKey(12) || !m_keyNum_StandByMissile_start_position.ContainsKey(0))
        {
            Assets.Code.JLogger.Instance.JDebug_Error("add_missile_start_position_to_all_possible_keys() How come 3D keyboard doesnt even have a single octave ??", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }
        Vector3 octave_diff = m_keyNum_StandByMissile_start_position[12] - m_keyNum_StandByMissile_start_position[0];

        for (int i = 0; i < 12; i++)
        {
            for (int j = -8; j < 8; j++)
            {
                int new_key_number = j * 12 + i;

                if (!m_keyNum_StandByMissile_start_position.ContainsKey(new_key_number))
                {
                    if (!m_keyNum_StandByMissile_start_position.ContainsKey(i))
                    {
                        Assets.Code.JLogger.Instance.JDebug_Error($"add_missile_start_position_to_all_possible_keys() How come 3D keyboard doesnt even have a single full octave ?? key_number {i} is missing", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                        continue;
                    }
                    m_keyNum_StandByMissile_start_position[new_key_number] = m_keyNum_StandByMissile_start_position[i] + j * (octave_diff);
                }
            }
        }
    }

    /// <summary>
    /// A missing material or renderer is logged, and the missile keeps its current material.
    /// </summary>
    private void missile_set_material(GameObject missile, bool is_white, bool is_used_by_G_staff, bool is_used_by_F_staff)
    {
        if (missile == null)
        {
            return;
        }
        Material material = get_missile_material(is_white, is_used_by_G_staff, is_used_by_F_staff);
        if (material == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"Didnt find material for missile is_white={is_white}, is_used_by_G_staff={is_used_by_G_staff}, is_used_by_F_staff={is_used_by_F_staff}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }
        Renderer renderer = missile.GetComponent<Renderer>();
        if (renderer == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("Didnt find missile renderer", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return;
        }
        renderer.material = material;
    }

    public List<Material> m_missile_materials = new List<Material>(6);
    public List<GameObject> m_canvases = new List<GameObject>(5);
    /// <summary>
    /// Red means no staff uses the key. White keys are purple for both staves, green for treble
    /// only and brown for bass only. Black keys are blue for both, "missile_material" for treble
    /// only and gray for bass only.
    /// </summary>
    private Material get_missile_material(bool is_white, bool is_used_by_G_staff, bool is_used_by_F_staff)
    {
        if (!is_used_by_G_staff && !is_used_by_F_staff)
        {
            return get_material(m_missile_materials, "missile_material_red");
        }
        if (is_white)
        {
            if (is_used_by_G_staff)
            {
                if (is_used_by_F_staff)
                {
                    return get_material(m_missile_materials, "missile_material_purple");
                }
                else
                {
                    return get_material(m_missile_materials, "missile_material_green");
                }
            }
            else
            {
                return get_material(m_missile_materials, "missile_material_brown");
            }
        }
        else//is_black
        {
            if (is_used_by_G_staff)
            {
                if (is_used_by_F_staff)
                {
                    return get_material(m_missile_materials, "missile_material_blue");
                }
                else//is_used_by_F_staff=false && is_used_by_G_staff=true
                {
                    return get_material(m_missile_materials, "missile_material");
                }
            }
            else
            {
                return get_material(m_missile_materials, "missile_material_gray");
            }
        }
    }

    /// <summary>
    /// A linear search by asset name; it returns null when no material has that name.
    /// </summary>
    private Material get_material(List<Material> materials, string name)
    {
        foreach (Material material in materials)
        {
            if (material.name == name)
            {
                return material;
            }
        }
        return null;
    }

    /// <summary>
    /// Moves standby missile entries up by shift_size keys. It keeps each missile's x and z and
    /// takes the y of its new key's offset, marks every moved missile as ready, and stops at the
    /// first key that would pass the top of the 3D keyboard.
    /// </summary>
    private void shift_standby_missiles(int shift_size)
    {
        if (shift_size == 0)
        {
            return;
        }

        Dictionary<int, GameObject> new_dic = new Dictionary<int, GameObject>(m_keyNum_StandByMissile.Count);
        Dictionary<int, bool> new_IsStandByMissileReady_dic = new Dictionary<int, bool>(100);
        Dictionary<int, DateTime> new_StandByMissileStartRechargeTime_dic = new Dictionary<int, DateTime>(GameDataManager.keyboard3D_num_of_keys);

        foreach (KeyValuePair<int, GameObject> pair in m_keyNum_StandByMissile)
        {
            try
            {
                int old_key_number = pair.Key;
                GameObject standBy_missile = pair.Value;
                int new_key_number = old_key_number + shift_size;

                if (new_key_number >= GameDataManager.keyboard3D_num_of_keys)
                {
                    break; //dont show missiles above our keyboard
                }

                new_dic.Add(new_key_number, standBy_missile);

                if (m_keyNum_IsStandByMissileReady.ContainsKey(old_key_number))
                {
                    new_IsStandByMissileReady_dic[new_key_number] = m_keyNum_IsStandByMissileReady[old_key_number];
                }
                else
                {
                    Assets.Code.JLogger.Instance.JDebug_Error("m_keyNum_IsStandByMissileReady dic should have a value for each standby missile", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                }


                if (m_keyNum_StandByMissileStartRechargeTime.ContainsKey(old_key_number))
                {
                    new_StandByMissileStartRechargeTime_dic[new_key_number] = m_keyNum_StandByMissileStartRechargeTime[old_key_number];
                }

                Vector3 new_position = m_keyNum_StandByMissile_start_position[new_key_number] + m_piano_gobj.transform.position;
                Vector3 old_pos = standBy_missile.transform.position;
                standBy_missile.transform.position = new Vector3(old_pos.x, new_position.y, old_pos.z);

                new_IsStandByMissileReady_dic[new_key_number] = true;
            }
            catch (Exception ex)
            {
                Assets.Code.JLogger.Instance.JDebug_Error($"shift_standby_missiles() shift_size={shift_size} key_number={pair.Key}  shifted_key_number={pair.Key + shift_size} ex={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            }
        }

        m_keyNum_StandByMissile.Clear();
        m_keyNum_StandByMissile = new_dic;

        m_keyNum_IsStandByMissileReady.Clear();
        m_keyNum_IsStandByMissileReady = new_IsStandByMissileReady_dic;

        m_keyNum_StandByMissileStartRechargeTime.Clear();
        m_keyNum_StandByMissileStartRechargeTime = new_StandByMissileStartRechargeTime_dic;
    }

    /// <summary>
    /// Reuse queues for missiles by key colour, explosions, smoke and crosshairs, so objects are
    /// enqueued when done and not destroyed.
    /// </summary>
    public Queue<GameObject> m_whiteKey_missile_pool = new Queue<GameObject>(100);
    public Queue<GameObject> m_blackKey_missile_pool = new Queue<GameObject>(100);
    public Queue<GameObject> m_big_explosions_pool = new Queue<GameObject>(100);
    public Queue<GameObject> m_small_explosions_pool = new Queue<GameObject>(100);
    public Queue<GameObject> m_smoke_pool = new Queue<GameObject>(100);
    public Queue<GameObject> m_crosshair_pool = new Queue<GameObject>(100);

    private Queue<GameObject> get_missile_pool(bool isWhiteKey)
    {
        if (isWhiteKey)
        {
            return m_whiteKey_missile_pool;
        }
        else
        {
            return m_blackKey_missile_pool;
        }
    }

    /// <summary>
    /// Hides the missile and sets its particles back to local space before queueing it by key
    /// colour, so the next user gets a clean, inactive object.
    /// </summary>
    private void return_missile_to_pool(int key_number, GameObject missile)
    {

        if (missile == null)
        {
            return;
        }
        missile.SetActive(false);
        set_missile_simulationMode(missile, "fire", ParticleSystemSimulationSpace.Local);
        set_missile_simulationMode(missile, "smoke", ParticleSystemSimulationSpace.Local);

        if (is_key_number_white(key_number))
        {
            m_whiteKey_missile_pool.Enqueue(missile);
        }
        else
        {
            m_blackKey_missile_pool.Enqueue(missile);
        }
    }



    /// <summary>
    /// Reuses a queued object, keeping its current parent, or instantiates the prefab under parent.
    /// Either way the object is returned active.
    /// </summary>
    public static GameObject get_GameObject_from_pool(Queue<GameObject> queue, GameObject prefab, GameObject parent)
    {
        GameObject new_obj = null;
        if (queue.Count > 0)
        {
            new_obj = queue.Dequeue();
        }

        if (new_obj == null)
        {
            new_obj = GameObject.Instantiate(prefab);
            new_obj.transform.SetParent(parent.transform);
        }

        if (new_obj == null)
        {
            return null;
        }

        new_obj.SetActive(true);
        return new_obj;
    }

    /// <summary>
    /// Reuses a pooled missile of the key colour or instantiates the matching prefab under this
    /// object. It activates it only when missiles are enabled, sets fire as asked with smoke always
    /// off, and applies the staff material.
    /// </summary>
    private GameObject get_missile(bool isWhiteKey, bool fire, bool smoke, bool is_used_by_G_staff, bool is_used_by_F_staff)
    {
        smoke = false;
        Queue<GameObject> queue = get_missile_pool(isWhiteKey);

        GameObject new_missile = null;
        if (queue.Count > 0)
        {
            new_missile = queue.Dequeue();
        }

        if (new_missile == null)
        {
            if (isWhiteKey)
            {
                new_missile = GameObject.Instantiate(m_missile_prefab_white_key);
            }
            else
            {
                new_missile = GameObject.Instantiate(m_missile_prefab_black_key);
            }
            new_missile.transform.SetParent(gameObject.transform);
        }

        if (new_missile == null)
        {
            return null;
        }

        new_missile.SetActive(GameDataManager.m_product_game_data.do_missiles);
        set_missile_fire_and_smoke(new_missile, fire, smoke);

        GameObject missile_gobj = JUtilities.GameObject_get_son(new_missile, "missile");
        missile_set_material(missile_gobj,  isWhiteKey,   is_used_by_G_staff,  is_used_by_F_staff);

        return new_missile;
    }

    private void set_particleSystem_simulationMode(GameObject gobj, ParticleSystemSimulationSpace mode)
    {
        ParticleSystem particle_system = gobj.GetComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particle_system.main;
        main.simulationSpace = mode;
    }

    /// <summary>
    /// Missiles without a child of that name are left as they are.
    /// </summary>
    private void set_missile_simulationMode(GameObject missile, string son_name, ParticleSystemSimulationSpace mode)
    {
        GameObject gobj = JUtilities.GameObject_get_son(missile, son_name);
        if (gobj == null)
        {
            return;
        }

        set_particleSystem_simulationMode(gobj, mode);
    }

    /// <summary>
    /// Either child may be absent.
    /// </summary>
    private static void set_missile_fire_and_smoke(GameObject missile, bool fire, bool smoke)
    {
        GameObject gobj_fire = JUtilities.GameObject_get_son(missile, "fire");
        if (gobj_fire != null)
        {
            gobj_fire.SetActive(fire);
        }

        GameObject gobj_smoke = JUtilities.GameObject_get_son(missile, "smoke");
        if (gobj_smoke != null)
        {
            gobj_smoke.SetActive(smoke);
        }
    }

    private void write_to_log_piano_size()
    {
        GameObject piano_size_mesh_gobj = JUtilities.GameObject_get_son(m_piano_gobj, "SuperSynthBoxMesh");
        Vector3 bounds = JUtilities.GameObject_get_size(piano_size_mesh_gobj);
        Debug.Log("Piano size=" + bounds.ToString());
    }

    /// <summary>
    /// Logs the text only when x reaches the threshold.
    /// </summary>
    public static void Debug_Log_if_value_is_big(string text, int x, int min_x_to_report)
    {

        if (x < min_x_to_report)
        {
            return;
        }
        Debug.Log(text);

    }

    /// <summary>
    /// Checks each pool against its highest size so far, and logs a new maximum once it reaches the
    /// report size.
    /// </summary>
    private void update_pool_size_stats()
    {
        if (m_whiteKey_missile_pool.Count > m_max_white_missile_queue)
        {
            m_max_white_missile_queue = m_whiteKey_missile_pool.Count;
            Debug_Log_if_value_is_big("m_max_white_missile_queue=" + m_max_white_missile_queue.ToString(), m_max_white_missile_queue, m_min_queue_size_to_report);
        }
        if (m_blackKey_missile_pool.Count > m_max_black_missile_queue)
        {
            m_max_black_missile_queue = m_blackKey_missile_pool.Count;
            Debug_Log_if_value_is_big("m_max_black_missile_queue=" + m_max_black_missile_queue.ToString(), m_max_black_missile_queue, m_min_queue_size_to_report);

        }
        if (m_big_explosions_pool.Count > m_max_big_explosion_queue)
        {
            m_max_big_explosion_queue = m_big_explosions_pool.Count;
            Debug_Log_if_value_is_big("m_max_big_explosion_queue=" + m_max_big_explosion_queue.ToString(), m_max_big_explosion_queue, m_min_queue_size_to_report);
        }
        if (m_small_explosions_pool.Count > m_max_small_explosion_queue)
        {
            m_max_small_explosion_queue = m_small_explosions_pool.Count;
            Debug_Log_if_value_is_big("m_max_small_explosion_queue=" + m_max_small_explosion_queue.ToString(), m_max_small_explosion_queue, m_min_queue_size_to_report);
        }
        if (m_smoke_pool.Count > m_max_smoke_queue)
        {
            m_max_smoke_queue = m_smoke_pool.Count;
            Debug_Log_if_value_is_big("m_max_smoke_queue=" + m_max_smoke_queue.ToString(), m_max_smoke_queue, m_min_queue_size_to_report);
        }
    }

    private static int m_number_of_flying_missiles = 0;
    private static int m_number_of_added_missiles = 0;
    private static int m_number_of_removed_missiles = 0;
    private static int m_number_of_flying_missiles_reported = -1;

    /// <summary>
    /// Logs whenever the missiles in flight differ from added minus removed, which happens if
    /// something changes the dictionary without going through add_flying_missile or
    /// piano_key_was_released.
    /// </summary>
    private void update_missile_stats()
    {
        if (m_keyNum_FlyingMissiles_dic.Count != m_number_of_flying_missiles)
        {
            m_number_of_flying_missiles = m_keyNum_FlyingMissiles_dic.Count;
        }

        if (m_number_of_flying_missiles_reported != m_number_of_flying_missiles)
        {
            m_number_of_flying_missiles_reported = m_number_of_flying_missiles;
        }

        if (m_number_of_flying_missiles != m_number_of_added_missiles - m_number_of_removed_missiles)
        {
            Debug.LogError($"missile number mismatch: m_number_of_flying_missiles={m_number_of_flying_missiles}  total added={m_number_of_added_missiles} total removed={m_number_of_removed_missiles}");
        }
    }
    private bool m_exit_car_engine_sound = false;
    /// <summary>
    /// Each frame, preloads audio clips. Then, unless the level is loading or moving to the next
    /// level, it updates pools and missiles, ends the count-in when its time comes, and handles
    /// queued note events. Only while Started does it go on to timing, scoring, marks and the
    /// movement of the bar, piano and camera. Each of the two blocks logs its own exceptions.
    /// </summary>
    private void Update()
    {
        JPianoSounds.preload_some_audio_clips(GameDataManager.m_game_data.selected_sound, 4);

        // Records the last step reached, so an exception log names where the exception came from.
        int comment = 1;

        if (m_game_stage == GameStage.PrepareForNextLevel)
        {
            return;
        }

        // Retry sets this flag during its reset, so a frame never runs on half-reset state.
        if (LevelManager.m_level_is_being_initialized)
        {
            return;
        }

        DateTime UtcNow = DateTime.UtcNow;

        try
        {
            comment = 2;

            JUtilities.Check_GameObjects_ready_to_return_to_pools();

            comment = 3;

            update_pool_size_stats();

            comment = 4;

            update_missile_stats();

            comment = 5;
            // Missiles keep flying and recharging in every stage past this point, including the
            // count-in and after a stop.
            handle_missiles(UtcNow);

            // The count-in ends at the time calculate_metronome_end_time gave, and the level starts.
            if (m_game_stage == GameStage.PlayMetronome && UtcNow >= m_metronome_stage_end_time)
            {
                metronome_stage_finish_start_game();
            }

            comment = 6;

            // While waiting for the C key, queued note events stay in the queue and nothing below
            // runs.
            if (m_game_stage == GameStage.Wait_for_C_key_to_start || m_game_stage == GameStage.Wait_for_C_key_release_to_start)
            {
                return;
            }
            comment = 7;

            process_collected_events(UtcNow);

            // In other stages, presses still sound and fire missiles, but nothing is scored. The
            // return leaves Update entirely, so the second block runs only in Started or after the
            // first block throws.
            if (m_game_stage != GameStage.Started)
            {
                return;
            }

            frames_per_second.record_fps_using_delta_time(Time.deltaTime);

            // During a training wait the countdown replaces the score display; the time includes
            // the wait in progress.
            if (m_is_in_wait_mode)
            {
                update_text_time_left_seconds(m_time_spent_in_wait_mode + (UtcNow - m_time_last_wait_mode_started_UTC));
            }
            else
            {
                update_score_text();
            }

            m_debug_num_of_frames_after_start++;
        }
        catch (Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"Update()1 comment={comment} ex={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
        }

        try
        {
            comment = 8;

            write_comment(comment);

            // Targets, marks and bar colour use the same active clock and window, so what is
            // marked matches what a press can hit.
            List<JNoteData> target_notes = find_all_possible_target_notes(m_quarters_allowed_before_blueBar, m_quarters_allowed_after_blueBar, m_left_note_targets, get_active_time_passed_from_beginning(), m_bpm, m_notesIds_already_fired_at);

            set_InRangeOfFire_marks(target_notes, m_noteId_croshair_dic, RangeOfFireMarks.Color);

            set_blueBar_color(target_notes);

            comment = 9;

            // Before the first note the bar moves at constant speed; after it, music time sets its
            // position.
            if (m_blurBarStage == BlueBarStage.AfterFirstNote)
            {
                comment = 10;
                move_blueBar_Piano_and_camera(UtcNow);
            }
            else
            {
                comment = 11;
                move_blueBar_Piano_and_camera_before_first_note(UtcNow);
            }

            comment = 12;

            write_comment(comment);
        }
        catch (Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"Update()2 comment={comment} ex={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
        }
    }

    /// <summary>
    /// Writes the score text only when the score differs from m_prev_score_updated.
    /// </summary>
    private void update_score_text()
    {
        int score = GameScore.m_level_score_results.m_score;
        if (score == m_prev_score_updated)
        {
            return;
        }
        m_score_text.text = "SCORE: " + score;
    }

    /// <summary>
    /// Shows the training time left in tenths of a second and ends the run at zero. For example, a
    /// limit of 10 gives 100; after 7.5 s of waiting it shows 25, and below 30 the warning sound
    /// plays once. Colour moves from (0, 1, 0.2) at 100 to (1, 0, 0.2) at 0.
    /// </summary>
    private void update_text_time_left_seconds(TimeSpan time_spen_in_wait_mode)
    {
        // Once zero has been shown, the display stays frozen until reset_timeLeft_spinner rewrites
        // the text.
        if (m_TimeLeft_text.text == "TIME:0")
        {
            return;
        }

        int time_left = (int)(GameDataManager.get_current_level().TrainingMaxWait * 10 - time_spen_in_wait_mode.TotalSeconds * 10);
        if (time_left < 30 && !m_Timeleft_did_we_play_sound_timeIsRunningOut)
        {
            m_Timeleft_did_we_play_sound_timeIsRunningOut = true;
            J_sound_manager.play_sound("Time is running out!");
        }

        if (time_left <= 0)
        {
            time_left = 0;
            // Setting the failed flag alone does not stop the level; get_blue_bar_position calls
            // mission_failed(true) when the bar reaches the street end.
            m_is_mission_failed = true;
            m_TimeLeft_spinner.gameObject.SetActive(false);
            m_TimeLeft_finished_symbol.SetActive(true);
            GameScore.set_life_panel_number_of_hearts(0, true);
            J_sound_manager.play_sound("Debuff_Power Down 40", false, 1);
        }

        m_TimeLeft_text.text = "TIME:" + time_left;

        float red_factor = (float)time_left / 100f;
        float green_factor = 1 - red_factor;
        UnityEngine.Color color = new UnityEngine.Color(green_factor, red_factor, 0.2f);
        m_TimeLeft_spinner_edge_image.color = color;
        m_TimeLeft_spinner_fill_image.color = color;
        m_TimeLeft_text.color = color;
    }

    /// <summary>
    /// Turns the bar orange while any note is in range and blue otherwise, touching the material
    /// only when that state changes.
    /// </summary>
    private void set_blueBar_color(List<JNoteData> notes_in_fire_range)
    {
        if (notes_in_fire_range != null && notes_in_fire_range.Count > 0)
        {
            if (m_found_target_notes == false)
            {
                JUtilities.set_object_color(m_BlueBar_gobj, new UnityEngine.Color(0.957f, 0.3242f, 0f, 0.3906f));
                m_found_target_notes = true;
            }
            return;
        }

        if (m_found_target_notes == false) return;

        m_found_target_notes = false;
        JUtilities.set_object_color(m_BlueBar_gobj, new UnityEngine.Color(0f, 0.3242f, 0.957f, 0.3906f));
    }

    /// <summary>
    /// In auto-play, scheduled events are fed only after the first note, and player events stay
    /// queued until switch_to_I_play_pressed clears them. Otherwise the player queue is handled
    /// directly.
    /// </summary>
    private void process_collected_events(DateTime UtcNow)
    {
        if (m_is_auto_play)
        {
            if (m_game_stage != GameStage.Started)
            {
                return;
            }
            if (m_blurBarStage != BlueBarStage.AfterFirstNote)
            {
                return;
            }

            fill_autoPlay_queue_with_events(m_autoPlay_midi_note_event_queue, m_AutoPlayer_left_note_events, UtcNow, m_bpm);

            process_midi_keyboard_events_collected_internal(m_autoPlay_midi_note_event_queue);
        }
        else
        {
            process_midi_keyboard_events_collected_internal(m_midi_note_event_queue);
        }
    }

    /// <summary>
    /// Drops target notes whose start has already passed, so after leaving auto-play the player is
    /// judged from the current moment on.
    /// </summary>
    private void clear_left_note_targets_till_current_time()
    {
        if (m_game_stage != GameStage.Started)
        {
            return;
        }

        if (m_blurBarStage != BlueBarStage.AfterFirstNote)
        {
            return;
        }

        TimeSpan time_from_beginning = get_active_time_passed_from_beginning();
        double us_quarters_till_now = time_from_beginning.TotalMinutes * m_bpm;
        int last_i_to_clear = -1;
        for (int i = 0; i < m_left_note_targets.Count; i++)
        {
            if (m_left_note_targets[i].quarters_from_beginning > us_quarters_till_now)
            {
                break;
            }
            last_i_to_clear = i;
        }

        for (int i = last_i_to_clear; i >= 0; i--)
        {
            m_left_note_targets.RemoveAt(i);
        }
    }

    /// <summary>
    /// Drops auto-play events already due. Without this, fill_autoPlay_queue_with_events would
    /// replay every past event at once on switching to auto-play.
    /// </summary>
    private void clear_left_AutoPlay_events_till_current_time()
    {
        if (m_game_stage != GameStage.Started)
        {
            return;
        }

        if (m_blurBarStage != BlueBarStage.AfterFirstNote)
        {
            return;
        }

        TimeSpan time_from_beginning = get_active_time_passed_from_beginning();
        double until_now = time_from_beginning.TotalMinutes * m_bpm;
        int last_i_to_clear = -1;
        for (int i = 0; i < m_AutoPlayer_left_note_events.Count; i++)
        {
            if (m_AutoPlayer_left_note_events[i].time_from_start_in_quarters > until_now)
            {
                break;
            }
            last_i_to_clear = i;
        }

        for (int i = last_i_to_clear; i >= 0; i--)
        {
            m_AutoPlayer_left_note_events.RemoveAt(i);
        }
    }

    /// <summary>
    /// Moves every event due by now from the front of the sorted list into the queue, in order,
    /// then removes them from the list. For example, at 60 BPM after 5 s, every event up to quarter
    /// 5 is sent.
    /// </summary>
    private void fill_autoPlay_queue_with_events(ConcurrentQueue<MidiNoteEvent> autoPlay_midi_note_event_queue, List<MidiNoteEvent> AutoPlayer_left_note_events, DateTime utcNow, int bpm)
    {
        if (m_game_stage != GameStage.Started)
        {
            return;
        }

        TimeSpan time_from_beginning = get_active_time_passed_from_beginning();
        double until_now = time_from_beginning.TotalMinutes * bpm;
        int last_i_to_clear = -1;
        for (int i = 0; i < AutoPlayer_left_note_events.Count; i++)
        {
            MidiNoteEvent note_event = AutoPlayer_left_note_events[i];
            if (note_event.time_from_start_in_quarters > until_now)
            {
                break;
            }
            last_i_to_clear = i;
            autoPlay_midi_note_event_queue.Enqueue(note_event);
        }

        if (last_i_to_clear < 0)
        {
            return;
        }

        for (int i = last_i_to_clear; i >= 0; i--)
        {
            AutoPlayer_left_note_events.RemoveAt(i);
        }
    }

    private void write_comment(int comment)
    {
    }

    /// <summary>
    /// Holding key 1 selects Piano1 and holding key 2 selects Synth, saving the session data each
    /// time.
    /// </summary>
    private void handle_sound_type()
    {
        if (Input.GetKey(KeyCode.Alpha1))
        {
            GameDataManager.m_game_data.selected_sound = JAudioSourceType.Piano1;
            GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
        }
        else if (Input.GetKey(KeyCode.Alpha2))
        {
            GameDataManager.m_game_data.selected_sound = JAudioSourceType.Synth;
            GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
        }
    }

    /// <summary>
    /// Updates each ray's start to its key and its fading, collects the indexes of finished rays,
    /// and removes them from the highest index down so the lower indexes stay valid.
    /// </summary>
    private void handle_rays_of_light(DateTime UtcNow)
    {
        if (!m_create_ray_of_light)
        {
            return;
        }

        List<int> m_i_of_rays_to_remove = null;
        for (int i = 0; i < m_active_ray_of_lights.Count; i++)
        {
            RayOfLight ray = m_active_ray_of_lights[i];

            Vector3 start_location = get_3D_keyboard_key_position(ray.key_number);
            ray.update_ray_start_location(start_location);
            ray.update_ray_transparency(UtcNow);

            if (ray.end_time <= UtcNow)
            {
                //add to the ray list so that it will be removed ...
                if (m_i_of_rays_to_remove == null)
                {
                    m_i_of_rays_to_remove = new List<int>();
                }
                m_i_of_rays_to_remove.Add(i);
            }
        }

        if (m_i_of_rays_to_remove == null || m_i_of_rays_to_remove.Count == 0)
        {
            return;
        }

        for (int i = m_i_of_rays_to_remove.Count - 1; i >= 0; i--)
        {
            m_active_ray_of_lights.RemoveAt(m_i_of_rays_to_remove[i]);
        }
    }

    /// <summary>
    /// The older zoom mapping, relative to the field of view captured at init. Negative slider
    /// values use adjust_slider_field_of_view_value.
    /// </summary>
    public void apply_zoom_sliders_old(Vector3 slider_value)
    {
        float cameraMoveOut = adjust_slider_field_of_view_value(slider_value.x);
        m_camera.fieldOfView = m_field_of_view_original + cameraMoveOut;
    }
    /// <summary>
    /// Field of view equals (slider + 55) * 1.4, so slider 0 gives 77; restore_slider_zoom inverts
    /// this.
    /// </summary>
    public void apply_zoom_sliders(Vector3 slider_value)
    {
        m_camera.fieldOfView = (slider_value.x + 55) * 1.4f;
    }
    public Vector3 restore_slider_zoom()
    {
        float fov_change = m_camera.fieldOfView / 1.4f - 55f;
        return new Vector3(fov_change, 0, 0);
    }

    public Vector3 restore_slider_zoom_old()
    {
        float fov_change = m_camera.fieldOfView - m_field_of_view_original;
        float slider_x_value = restore_slider_from_field_of_view_change(fov_change);
        return new Vector3(slider_x_value, 0, 0);
    }

    private float adjust_slider_field_of_view_value_old(float slider_field_of_view_value)
    {
        if (slider_field_of_view_value < 0)
        {
            //map -50 --> 0    ==>  m_field_of_view_original-3   -->   m_field_of_view_original 
            return (slider_field_of_view_value * (m_field_of_view_original - 3f) / 50f);
        }
        return slider_field_of_view_value;
    }

    /// <summary>
    /// Slider values from -50 to 0 map to field of view changes from -(original - 3) to 0, so the
    /// field of view never drops below 3. Positive values are used unchanged.
    /// </summary>
    private float adjust_slider_field_of_view_value(float slider_field_of_view_value)
    {
        if (slider_field_of_view_value < 0)
        {
            //map -50 --> 0    ==>  m_field_of_view_original-3   -->   m_field_of_view_original 
            return (slider_field_of_view_value * (m_field_of_view_original - 3f) / 50f);
        }
        return slider_field_of_view_value;
    }
    /// <summary>
    /// Inverts the negative half of that mapping. The positive half divides by 3, while the forward
    /// mapping does not scale positive values.
    /// </summary>
    private float restore_slider_from_field_of_view_change(float fov_change)
    {
        if (fov_change >= 0)
        {
            return fov_change / 3;
        }

        return fov_change * 50 / (m_field_of_view_original - 3);
    }

    /// <summary>
    /// Slider x moves the look point twice as far as y or z; restore_slider_position_from_PointAt
    /// halves it back.
    /// </summary>
    public void apply_view_sliders(Vector3 slider_value)
    {
        m_camera_look_direction_vector.x = m_camera_look_direction_vector_original.x + slider_value.x * 2;
        m_camera_look_direction_vector.y = m_camera_look_direction_vector_original.y + slider_value.y;
        m_camera_look_direction_vector.z = m_camera_look_direction_vector_original.z + slider_value.z;

        camera_look_at(m_camera_look_direction_vector);
    }

    public Vector3 restore_slider_position_from_PointAt()
    {
        float x = (m_camera_look_direction_vector.x - m_camera_look_direction_vector_original.x) * 0.5f;
        float y = (m_camera_look_direction_vector.y - m_camera_look_direction_vector_original.y);
        float z = (m_camera_look_direction_vector.z - m_camera_look_direction_vector_original.z);
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Gap to the bar equals (x + 25) * 3. Height equals 0.1 plus (y + 50)% of one floor, pillar
    /// plus box. Depth equals z - 73.1. The camera script is told the new start, and the piano
    /// follows the camera's x.
    /// </summary>
    public void apply_camera_sliders(Vector3 slider_value)
    {
        if (m_camera_script_obj == null)
        {
            return;
        }

        m_gap_x_beween_camera_and_blueBar = (slider_value.x + 25) * 3;
        Debug.Log("m_desired_distance_beween_piano_and_camera=" + m_gap_x_beween_piano_and_camera);

        float camera_y = (0.1f + (slider_value.y + 50) * ((create_buildings.m_pillar_height_between_floors + create_buildings.m_building_box_height)) * 0.010f);

        float z_from_zero = (-73.1f + slider_value.z);
        m_camera_script_obj.update_camera_start_position(camera_y, z_from_zero);
        m_camera.transform.position = new Vector3(m_camera.transform.position.x, camera_y, z_from_zero);


        set_piano_x_position_according_to_camera(m_camera.transform.position.x);
    }

    /// <summary>
    /// Inverts apply_camera_sliders. For example, a gap of 75 gives slider x 0.
    /// </summary>
    public Vector3 restore_slider_position_from_camera()
    {
        float x = (m_gap_x_beween_camera_and_blueBar) / 3 - 25;

        float y = (m_camera.transform.position.y * 100 - 10f) / ((create_buildings.m_pillar_height_between_floors + create_buildings.m_building_box_height)) - 50f;

        float z = m_camera.transform.position.z + 73.1f;
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// The piano gap equals 3.2 - 3x, height equals 2 + y/5, and depth equals -66.8 + z; then the
    /// piano and camera are placed from the bar again.
    /// </summary>
    public void apply_piano_sliders(Vector3 slider_value)
    {
        m_gap_x_beween_piano_and_camera = 3.2f - slider_value.x * 3;

        float y = m_piano_gobj.transform.position.x;
        m_piano_gobj.transform.position = new Vector3(y, 2f + slider_value.y / 5, -66.8f + slider_value.z);

        set_piano_and_camera_X_position_according_to_blueBar(true);
    }

    public Vector3 restore_slider_position_from_piano()
    {
        float x = (m_gap_x_beween_piano_and_camera - 3.2f) / 3;
        float y = (m_piano_gobj.transform.position.y - 2f) * 5;
        float z = m_piano_gobj.transform.position.z + 66.8f;
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Shows the preset's number and colour on the eye button, then applies camera height and
    /// depth, piano height and depth, the two gaps, look direction and zoom. The piano is moved
    /// with move_piano_forward_vec so its standby missiles and wheels follow. The x positions are
    /// set last from the bar and the gaps.
    /// </summary>
    public void apply_game_preset(GamePreset preset, int preset_index)
    {
        UnityEngine.Color color = GamePreset.get_preset_color(preset_index);
        JUtilities.set_object_image_color(m_eye_button, color);
        m_camera_number_text.text = (preset_index + 1).ToString();
        m_camera_number_text.color = color;

        //camera x
        m_camera.transform.position = new Vector3(m_camera.transform.position.x, preset.camera.y, preset.camera.z);
        m_gap_x_beween_camera_and_blueBar = preset.camera.x;

        //piano
        move_piano_forward_vec(new Vector3(m_piano_gobj.transform.position.x, preset.piano.y - m_piano_gobj.transform.position.y, preset.piano.z - m_piano_gobj.transform.position.z), m_piano_gobj, m_keyNum_StandByMissile, m_wheels_script_obj.m_4_wheels_gobj, m_wheels_script_obj.m_wheels_sizes);

        m_gap_x_beween_piano_and_camera = preset.piano.x;

        //camera look_at
        m_camera_look_direction_vector = preset.view;

        //zoom
        m_camera.fieldOfView = preset.zoom.x;

        set_piano_and_camera_X_position_according_to_blueBar();
        camera_look_at(m_camera_look_direction_vector);
    }
    /// <summary>
    /// The x fields hold the two gaps, not positions, matching how apply_game_preset reads them
    /// back.
    /// </summary>
    public GamePreset get_current_game_preset()
    {
        GamePreset new_preset = new GamePreset();
        new_preset.camera = m_camera.transform.position;
        new_preset.camera.x = m_gap_x_beween_camera_and_blueBar;

        new_preset.piano = m_piano_gobj.transform.position;
        new_preset.piano.x = m_gap_x_beween_piano_and_camera;

        new_preset.view = m_camera_look_direction_vector;

        new_preset.zoom = new Vector3(m_camera.fieldOfView, 0, 0);

        return new_preset;
    }


    private void move_blueBar_Piano_and_camera(DateTime UtcNow)
    {
        set_blue_bar_position(UtcNow, m_create_buildings_script.m_grand_staff_notes_data, m_bpm);
        set_piano_and_camera_X_position_according_to_blueBar();
    }

    /// <summary>
    /// Places the camera at bar x minus its gap, then the piano relative to the camera.
    /// </summary>
    private void set_piano_and_camera_X_position_according_to_blueBar(bool do_camera_look_at = true)
    {
        float bar_x = m_BlueBar_gobj.transform.position.x;
        float camera_x = bar_x - m_gap_x_beween_camera_and_blueBar;
        m_camera_script_obj.set_camera_position_x(camera_x);

        set_piano_x_position_according_to_camera(camera_x);

        if (do_camera_look_at)
        {
            camera_look_at(m_camera_look_direction_vector);
        }
    }

    /// <summary>
    /// Moves the piano by the difference to its target x, so standby missiles and wheels move and
    /// turn with it.
    /// </summary>
    private void set_piano_x_position_according_to_camera(float camera_x)
    {
        float piano_x_pos_before_change = m_piano_gobj.transform.position.x;
        move_piano_forward_x((camera_x + m_gap_x_beween_piano_and_camera) - piano_x_pos_before_change, m_piano_gobj, m_keyNum_StandByMissile, m_wheels_script_obj.m_4_wheels_gobj, m_wheels_script_obj.m_wheels_sizes);
    }

    /// <summary>
    /// Before the first note the bar moves by piano speed times frame time. Once its far edge
    /// reaches the first note, blueBar_reaches_first_note restarts the clock and the bar is placed
    /// from music time in the same frame. Within 16 units of the first note, the stage becomes
    /// CloseToFirstNote so targets can be marked.
    /// </summary>
    private void move_blueBar_Piano_and_camera_before_first_note(DateTime UtcNow)
    {
        float dist = m_piano_speed * Time.deltaTime;
        m_BlueBar_gobj.transform.Translate(new Vector3(dist, 0f, 0f));

        m_blueBar_location = m_BlueBar_gobj.transform.position;
        m_blueBar_location.x += m_BlueBar_width_x;
        set_piano_and_camera_X_position_according_to_blueBar();

        Vector3 blueBar_position = m_BlueBar_gobj.transform.position;
        if (blueBar_position.x - m_BlueBar_width_x >= m_blueBar_x_position_for_first_note)
        {
            blueBar_reaches_first_note();
            move_blueBar_Piano_and_camera(UtcNow);
            return;
        }
        else if (blueBar_position.x - m_BlueBar_width_x >= m_blueBar_x_position_where_can_start_mark_notes)
        {
            m_blurBarStage = BlueBarStage.CloseToFirstNote;
            m_exit_car_engine_sound = true;
            J_sound_manager.stop_sound(0);
        }
    }

    /// <summary>
    /// Looks at the point level with the camera's x, at height 0 and z 0, plus the look offset.
    /// Moving the camera along x keeps the same view angle.
    /// </summary>
    private void camera_look_at(Vector3 look_at_vec)
    {
        Vector3 cam_position = m_camera_script_obj.transform.position;
        m_camera_script_obj.transform.LookAt(new Vector3(cam_position.x, 0, 0) + look_at_vec);
    }

    /// <summary>
    /// Splits a queue into releases and presses and handles all releases first. A key released and
    /// pressed again within one frame then ends its old missile before the new one is added.
    /// </summary>
    private void process_midi_keyboard_events_collected(ConcurrentQueue<MidiNoteEvent> midi_note_event_queue)
    {
        if (midi_note_event_queue.IsEmpty)
        {
            return;
        }

        midi_note_event_queue_pressed.Clear();
        midi_note_event_queue_released.Clear();

        while (!midi_note_event_queue.IsEmpty)
        {
            if (!midi_note_event_queue.TryDequeue(out MidiNoteEvent note_event))
            {
                break;
            }

            if (note_event.IsNoteOnEvent)
            {
                midi_note_event_queue_pressed.Enqueue(note_event);
            }
            else
            {
                midi_note_event_queue_released.Enqueue(note_event);
            }

        }

        //handle release event first so if a pianist released a note and press it again in the same update frame loop we wont miss the release
        process_midi_keyboard_events_collected_internal(midi_note_event_queue_released);
        process_midi_keyboard_events_collected_internal(midi_note_event_queue_pressed);

    }

    private ConcurrentQueue<MidiNoteEvent> midi_note_event_queue_released = new ConcurrentQueue<MidiNoteEvent>();
    private ConcurrentQueue<MidiNoteEvent> midi_note_event_queue_pressed = new ConcurrentQueue<MidiNoteEvent>();

    /// <summary>
    /// Applies the keyboard shift, outside auto-play, to each event. Presses play a sound when
    /// allowed and fire, while releases stop the sound and end the shot. An offset of 0 or less is
    /// replaced by 48 first. Each event's exceptions are logged, so one bad event does not drop the
    /// rest.
    /// </summary>
    private void process_midi_keyboard_events_collected_internal(ConcurrentQueue<MidiNoteEvent> midi_note_event_queue)
    {
        if (m_piano_script_obj == null)
        {
            return;
        }

        if (GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C <= 0)
        {
            GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C = 48;
        }

        while (!midi_note_event_queue.IsEmpty)
        {
            Debug_Log_if_value_is_big("Note event queue size=" + midi_note_event_queue.Count, midi_note_event_queue.Count, 7);

            if (!midi_note_event_queue.TryDequeue(out MidiNoteEvent note_event))
            {
                break;
            }

            int midi_num = note_event.midi_num;

            //We dont shift midi for autoplay means we leave the captured midi as it is !
            if (!m_is_auto_play)
            {
                midi_num += m_midi_keyboard_shift;
            }

            try
            {
                if (note_event.IsNoteOnEvent)
                {
                    if (should_make_sound_when_key_pressed())
                    {
                        JPianoSounds.PlayNote(midi_num, note_event.velocity);
                    }

                    piano_key_was_pressed(midi_num, note_event.velocity);
                }
                else
                {
                    JPianoSounds.ReleaseNote(midi_num);

                    int key_number = midi_num - GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C;
                    piano_key_was_released(key_number);
                }
            }
            catch (Exception e)
            {
                Assets.Code.JLogger.Instance.JDebug_Error($"piano_key_was_pressed or released IsNoteOnEvent={note_event.IsNoteOnEvent} midi_num={note_event.midi_num} midi_num_with_shift_correction={midi_num} ex=" + e, null, Assets.Code.JLogger.WarningLevel.L3_Important);
            }
        }
    }

    /// <summary>
    /// Auto-play and play without a MIDI connection always sound. With a connected keyboard it
    /// follows the user setting, since the keyboard may make its own sound.
    /// </summary>
    public bool should_make_sound_when_key_pressed()
    {
        if (m_is_auto_play)
        {
            return true;
        }

        if (LeftPanel.m_current_connection_state == false)
        {
            return true;
        }

        return GameDataManager.m_game_data.make_piano_sound_when_connected_to_midi;
    }


    private float get_distance_between_blueBar_and_piano()
    {
        return m_BlueBar_gobj.transform.position.x - m_piano_gobj.transform.position.x;
    }
    /// <summary>
    /// Converts active time to quarters, with time held at zero outside Started and WaitForRetry,
    /// tells the metronome, and moves the bar to the x that get_blue_bar_position returns while
    /// keeping its y and z.
    /// </summary>
    private float set_blue_bar_position(DateTime utcNow, List<JNoteData> music_notes, float bpm)
    {
        TimeSpan time_from_beginning = get_active_time_passed_from_beginning();

        if (m_game_stage != GameStage.Started && m_game_stage != GameStage.WaitForRetry)
        {
            time_from_beginning = TimeSpan.Zero;
        }
        double us_quarters_till_now = time_from_beginning.TotalMinutes * bpm;

        Metronome.set_quarters_from_the_beginning(us_quarters_till_now); //this should be before GetBlueBarPosition() because get_blue_bar_position may trigger stopMetronome which need quarters_from_the_beginning  to
        //set it as the last quarter played 
        float new_x = get_blue_bar_position(us_quarters_till_now, music_notes);
        Vector3 before = m_BlueBar_gobj.transform.position;
        m_blueBar_location.x = new_x;
        m_BlueBar_gobj.transform.position = new Vector3(new_x, before.y, before.z);
        return m_blueBar_location.x;

    }

    /// <summary>
    /// Interpolates the bar's x between the start x values of the notes around the current quarter.
    /// For example, with notes at quarters 10 and 12 at x 400 and 480, quarter 11 gives 440. Past
    /// the last note it extrapolates along that note's length, and at the street end it stops the
    /// sound and ends the run.
    /// </summary>
    private float get_blue_bar_position(double current_position_in_quarters, List<JNoteData> music_notes)
    {

        if (music_notes.Count == 0)
        {
            return m_blueBar_location.x;
        }

        JNoteData first_note = music_notes[0];
        // Up to the first note's time, the position comes from that note's own start and end x.
        if (current_position_in_quarters <= first_note.quarters_from_beginning)
        {
            JNoteData last_note = first_note;
            double duration_of_movement_in_quarters = (current_position_in_quarters - last_note.quarters_from_beginning) / last_note.duration_in_quarters;
            return last_note.locationStart.x + ((float)duration_of_movement_in_quarters) * (last_note.locationEnd.x - last_note.locationStart.x);
        }

        int index = get_index_of_first_note_afterOrEquel_time(current_position_in_quarters, music_notes, out bool passed_last_note);

        if (index == 0)
        {
            return music_notes[0].locationStart.x;
        }

        // On reaching the street end during play, a run marked as failed ends as failed and any
        // other run ends as finished successfully. The recorded bar x is clamped to the street
        // length.
        if (passed_last_note)
        {
            JNoteData last_note = music_notes[music_notes.Count - 1];
            double duration_of_movement_in_quarters = (current_position_in_quarters - last_note.quarters_from_beginning) / last_note.duration_in_quarters;
            float x_location = last_note.locationStart.x + ((float)duration_of_movement_in_quarters) * (last_note.locationEnd.x - last_note.locationStart.x);

            if (x_location >= create_buildings.m_street_x_length)
            {
                //If we reached the end of the street...
                //Stop the time so no new missiles will be shot
                Metronome.StopMetronome();
                JPianoSounds.StopBgMusic();
                if (m_game_stage == GameStage.Started)
                {
                    if (m_is_mission_failed)
                    {
                        mission_failed(true);
                    }
                    else
                    {
                        level_finished_successfully();
                    }
                }


                m_blueBar_location.x = (float)create_buildings.m_street_x_length;
            }
            return x_location;
        }

        int prev_i = index - 1;
        JNoteData prev_note = music_notes[prev_i];
        JNoteData next_note = music_notes[index];
        Vector3 prev_locStart = prev_note.locationStart;
        Vector3 next_locStart = next_note.locationStart;
        double prev_time = prev_note.quarters_from_beginning;
        double next_time = next_note.quarters_from_beginning;
        double time_ratio = (current_position_in_quarters - prev_time) / (next_time - prev_time);

        return (prev_locStart + (float)time_ratio * (next_locStart - prev_locStart)).x;
    }

    /// <summary>
    /// The first note's position extrapolated from its length, using time since start_time
    /// converted to quarters.
    /// </summary>
    private static float get_bluebar_x_position_before_first_note(DateTime start_time, DateTime UtcNow, int bpm, JNoteData first_note)
    {
        TimeSpan spenttime = (UtcNow - start_time);
        double duration_of_movement_in_quarters = (bpm * spenttime.TotalMinutes - first_note.quarters_from_beginning) / first_note.duration_in_quarters;

        return first_note.locationStart.x + ((float)duration_of_movement_in_quarters) * (first_note.locationEnd.x - first_note.locationStart.x);
    }

    //stop game and unload
    private void clear_main_game_canvas()
    {
        GuiManager.deactivate_all_game_panels();
        GameScore.show_life_panel(show: false);
        LeftPanel.show_left_panel(show: false);
        m_eye_settings_button.SetActive(false);
        m_camera_settings_top_gobj.SetActive(false);
        m_TimeLeft_parent.SetActive(false);
        m_score_text.gameObject.SetActive(false);
        m_final_score_text.gameObject.SetActive(false);
        m_speed_parent_gobj.SetActive(false);
        Buttons_panel.Instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Show time, the Play button, is locked only on the next level to unlock, which is the highest
    /// finished level plus one, until its training is passed. Other levels always report unlocked.
    /// </summary>
    public static bool is_showTime_unlocked_in_played_level(int levelIndex = -1)
    {

        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        if (levelIndex < 0)
        {
            levelIndex = sub_player.current_played_levelIndex;
        }
        if (levelIndex != sub_player.highest_levelIndex_finished + 1)
        {
            return true;
        }
        return sub_player.passed_training_in_highest_unlocked_level;
    }

    /// <summary>
    /// Ends the training success sounds: applause, then the transition that resets the level.
    /// </summary>
    private void callback_finished_training()
    {
        JAnimateColorJob.stop_job(m_success_text);
        m_success_text.SetActive(false);

        J_sound_manager.play_sound("Auditorium_Applause09");
        StartCoroutine(make_retry_transition());
    }

    /// <summary>
    /// Darkens over 3 seconds, stops and resets the level for a new run, brightens over 3 seconds,
    /// and restores the level lighting. If show time was not yet unlocked, it plays the unlock
    /// sounds and fades the locked button, and callback_to_unlock_ShowTime unlocks it once they
    /// end.
    /// </summary>
    private IEnumerator make_retry_transition()
    {
        yield return JUtilities.coroutine_interpolate(3f, "Directional Light", make_world_darker_frameStep);
        Stop_button_pressed();
        Retry_button_pressed(is_auto_play: false);
        yield return JUtilities.coroutine_interpolate(3f, "Directional Light", make_world_brighter_frameStep);
        
        create_buildings.init_level_set_lighting_settings();
        
        if (is_showTime_unlocked_in_played_level(levelIndex: -1))
        {
            yield break; //looks like this was already unlocked so no need to play and show anything
        }
       
        J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string> { "success 1", "show_time_unlocked", "unlocked 2" }, false, callback: callback_to_unlock_ShowTime);
        UnityEngine.Color end_color = new UnityEngine.Color(0.7f, 0.85f, 1f);
        JAnimateColorJob.do_job(m_button_play_locked, UnityEngine.Color.gray, end_color, speed: 2f / 5);
    }


    /// <summary>
    /// When show time is already unlocked, it only shows the success text and sounds. Otherwise it
    /// clears the game canvas and runs fireworks with nothing recorded or unlocked.
    /// </summary>
    private void level_finished_successfully_train_mode_with_fireworks(Level_data level_data)
    {
        //check if unlocking of show time happened

        if (is_showTime_unlocked_in_played_level(levelIndex: -1))
        {
            UnityEngine.Color start_color = new UnityEngine.Color(0.1875f, 0.71875f, 1f);
            UnityEngine.Color end_color = new UnityEngine.Color(0.1875f / 2, 0.71875f / 2, 1f / 2);
            JAnimateColorJob.do_job(m_success_text, start_color, end_color, 2f);
            J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string> { "success 1", "UA_Mission_Complete" }, false, callback:  callback_finished_training);
            return;
        }

        m_game_stage = GameStage.FireWorks;

        Vector3 fireworks_location = m_camera.transform.position + m_camera.transform.forward * 20f;
        fireworks_location.y = 0;

        clear_main_game_canvas();

        bool do_midi_shortcut_detected = true;
        StartCoroutine(do_fireworks(3, 10, fireworks_location, do_fireworks: true, do_epic_victory: false, do_score_summary: false, hide_score_radials: do_midi_shortcut_detected,
            unlock_new_level: false, course_completed: false, current_course: null, free_game_completed: false, all_game_level_finished: false, num_of_stars_achieved: 0,
            new_star_count_high_score: false, false, false));
    }

    /// <summary>
    /// Training success records no score; the callback then runs the retry transition.
    /// </summary>
    private void level_finished_successfully_train_mode(Level_data level_data)
    {
        UnityEngine.Color start_color = new UnityEngine.Color(0.1875f, 0.71875f, 1f);
        UnityEngine.Color end_color = new UnityEngine.Color(0.1875f / 2, 0.71875f / 2, 1f / 2);
        JAnimateColorJob.do_job(m_success_text, start_color, end_color, 2f);
        J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string> { "success 1", "UA_Mission_Complete" }, false, callback: callback_finished_training);
    }


    /// <summary>
    /// Ends a completed run. Demo play of a normal level just stops, and training goes to the
    /// training success path. Otherwise it records the finish, high score and stars, unlocks the
    /// next level the first time, saves, sends progress when signed in, and starts do_fireworks
    /// with flags for the celebration and the panel to show next.
    /// </summary>
    private void level_finished_successfully()
    {
        hide_holdeIt_and_ReleaseKey_text();
        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        Level_data level_data = GameDataManager.m_all_levels[sub_player.current_played_levelIndex];
        bool is_auto_play_level = level_data.PlayMode == 2;

        if (GameDataManager.m_is_playing_in_demo_mode && !is_auto_play_level)
        {
            Stop_button_pressed();
            return;
        }

        m_game_stage = GameStage.FireWorks;

        if (m_is_train_mode && !is_auto_play_level)
        {
            level_finished_successfully_train_mode(level_data);
            return;
        }
        GameScore.mark_level_as_finished(sub_player, GameDataManager.m_lowest_level_speed);
        bool new_high_score = update_if_new_high_score(out int score_achieved, out int prev_score);

        bool new_star_count_high_score = GameScore.update_level_number_of_stars(out int num_of_stars_achieved, out int prev_num_of_stars);

        bool three_stars_for_the_first_time = false;
        if (num_of_stars_achieved == 3 && prev_num_of_stars < 3)
        {
            three_stars_for_the_first_time = true;
        }

        if (num_of_stars_achieved > prev_num_of_stars)
        {
            Mirelix.MapController.Instance.set_level_stars(GameDataManager.GetSubPlayer().current_played_levelIndex, num_of_stars_achieved);
        }

        bool did_user_finished_a_new_level_for_the_first_time = LevelManager.did_user_finished_a_new_level_for_the_first_time();
        GameScore.m_level_score_results.m_finished_level_for_the_first_time = did_user_finished_a_new_level_for_the_first_time;

        // A first finish raises the highest finished level and clears the passed-training flag, so
        // the new next level needs training before its Play button unlocks.
        if (did_user_finished_a_new_level_for_the_first_time)
        {
            GameDataManager.GetSubPlayer().highest_levelIndex_finished = GameDataManager.GetSubPlayer().current_played_levelIndex;
            if (GameDataManager.GetSubPlayer().highest_levelIndex_finished > GameDataManager.m_product_game_data.highest_levelIndex_finished_memory)
            {
                GameDataManager.m_product_game_data.highest_levelIndex_finished_memory = GameDataManager.GetSubPlayer().highest_levelIndex_finished;
            }
            GameDataManager.GetSubPlayer().passed_training_in_highest_unlocked_level = false;
        }
        GameDataManager.SaveGameDataJson(JFileDataType.ProductSession);
        if (AuthManager.Instance.IsAuthenticated())
        {
            AuthBasedPlayerWebServices.Instance.SaveProgress(level_data.LevelId.ToString(), score_achieved, num_of_stars_achieved);
        }

        bool all_game_level_finished = LevelManager.isLastLevel(GameDataManager.GetSubPlayer().current_played_levelIndex);
        bool unlock_new_level = false;
        // A new level is unlocked only on a first finish, and never after the last level.
        if (did_user_finished_a_new_level_for_the_first_time && !all_game_level_finished)
        {
            unlock_new_level = true;
            GameDataManager.m_need_to_unlock_a_new_level = true;
        }

        Vector3 fireworks_location = m_camera.transform.position + m_camera.transform.forward * 20f;
        fireworks_location.y = 0;

        clear_main_game_canvas();

        bool free_game_completed = LevelManager.should_do_free_game_complited_party(GameDataManager.GetSubPlayer().current_played_levelIndex);
        Course_data current_course = GameDataManager.get_current_course(-1, out _, out bool course_completed, out _);
        course_completed = false; //debug !

        // Full fireworks run only for a free-game, course or whole-game completion.
        bool do_big_celebration = free_game_completed || all_game_level_finished || course_completed;
        StartCoroutine(do_fireworks(darkeness_effect_seconds: 3f, firework_duration_in_seconds: 10, fireworks_location: fireworks_location, do_fireworks: do_big_celebration, do_epic_victory: !is_auto_play_level, do_score_summary: false, hide_score_radials: do_big_celebration,
            unlock_new_level: unlock_new_level, course_completed: course_completed, current_course: current_course, free_game_completed: free_game_completed, all_game_level_finished: all_game_level_finished, num_of_stars_achieved: num_of_stars_achieved,
            new_star_count_high_score:new_star_count_high_score, three_stars_for_the_first_time: three_stars_for_the_first_time, new_high_score: new_high_score));
    }

    /// <summary>
    /// The map shows the new score whenever it beats the previous one; the return value is the
    /// score module's high score result.
    /// </summary>
    private bool update_if_new_high_score(out int score_achieved, out int prev_score)
    {
        bool new_high_score = GameScore.update_level_score(m_create_buildings_script.m_grand_staff_notes_data.Count, out score_achieved, out prev_score);

        if (score_achieved > prev_score)
        {
            Mirelix.MapController.Instance.set_level_score(GameDataManager.GetSubPlayer().current_played_levelIndex, score_achieved);
        }

        return new_high_score;
    }

    /// <summary>
    /// Ends or marks a failed run; it does nothing outside Started. In training without force, it
    /// sets the flag, plays the sound once and returns true, and later calls return true silently.
    /// Otherwise it stops the run, shows the final score outside training, saves a new high score,
    /// and returns false. Callers return early on false.
    /// </summary>
    private bool mission_failed(bool force_stop = false)
    {
        if (m_game_stage != GameStage.Started)
        {
            return false;
        }

        if (m_is_train_mode && !force_stop && m_is_mission_failed)
        {
            return true;
        }

        m_is_mission_failed = true;
        if (m_is_train_mode && !force_stop)
        {
            J_sound_manager.play_sound("UA_Mission_Failed");
            return true;
        }

        Stop_button_pressed();

        if (!m_is_train_mode)
        {
            bool new_high_score = update_if_new_high_score(out int score_achieved, out int prev_score);
           
            show_final_score(GameScore.m_level_score_results.m_score, new_high_score);

            if (new_high_score)
            {
                GameDataManager.SaveGameDataJson(JFileDataType.ProductSession);
                J_sound_manager.play_sound("UA_Mission_Failed");
                return false;
            }
        }

        J_sound_manager.play_sound("UA_Mission_Failed");
        return false;
    }

    /// <summary>
    /// Hides the in-game hints and fades in the final score, with a different message for a new
    /// high score.
    /// </summary>
    private void show_final_score(int score, bool is_high_score) 
    {
        hide_in_game_text_signs();
        if (is_high_score == false)
        {
            m_final_score_text.text = "SCORE: " + score.ToString();
        }
        else
        {
            m_final_score_text.text = "New High Score: " + score.ToString() + "  😀";
        }
        JAnimateAlphaJob.do_job(m_final_score_text.gameObject, 1, alpha2: 0);
    }

    /// <summary>
    /// Shows the score, then over darkeness_effect_seconds dims the world while the piano keeps
    /// rolling and the score radials fade. It hides the city, shows the course banner when a course
    /// was completed, and runs fireworks at a fixed zoom when asked. It then waits for the C+E
    /// chord, the end of the sounds, or 18 s after an epic victory, and switches to the next panel.
    /// </summary>
    private IEnumerator do_fireworks(float darkeness_effect_seconds, int firework_duration_in_seconds, Vector3 fireworks_location, bool do_fireworks, bool do_epic_victory, bool do_score_summary, bool hide_score_radials, bool unlock_new_level, bool course_completed, Course_data current_course, bool free_game_completed, bool all_game_level_finished, int num_of_stars_achieved, bool new_star_count_high_score, bool three_stars_for_the_first_time, bool new_high_score)
    {
        show_final_score(GameScore.m_level_score_results.m_score, new_high_score);
        J_sound_manager.play_sound("UA_Mission_Complete");

        GameObject score_radials = null;
        if (hide_score_radials)
        {
            score_radials = GameObject.Find("MainGame/Canvas/ScoreRadials");
        }

        PrepareForFireWorkData prepare_for_fireworks_data = new PrepareForFireWorkData("Directional Light", m_piano_gobj, m_piano_speed, m_keyNum_StandByMissile, score_radials, m_wheels_script_obj.m_4_wheels_gobj, m_wheels_script_obj.m_wheels_sizes);
        yield return JUtilities.coroutine_interpolate(darkeness_effect_seconds, prepare_for_fireworks_data, prepare_for_fireworks_frameStep);
       
        m_createCity_class.hide_terrain();
        create_buildings.m_top_level_gameObject.SetActive(false);

        if (course_completed&& current_course!=null)
        {
            J_sound_manager.play_sound("Auditorium_Applause09");
            m_course_completed_gobj.SetActive(true);
            m_course_name_text.text = current_course.Title;
            JUtilities.set_CanvasGroup_alpha(m_course_completed_gobj, 1);
            Mirelix.MapController.Instance.update_CourseInfoShieldMark_after_course_completed(GameDataManager.GetSubPlayer().current_played_levelIndex, all_game_level_finished);

            yield return JUtilities.animate_object_zero_to_endScale(m_course_completed_gobj, 1f, 1f);
        }

       

        // The zoom is set to 40 for the fireworks and restored afterwards.
        if (do_fireworks)
        {
            float save_zoom = m_camera.fieldOfView;
            this.m_camera.fieldOfView = 40;
            yield return J_Fireworks.Instance.do_fireworks_coroutine(firework_duration_in_seconds, fireworks_location);
            this.m_camera.fieldOfView = save_zoom;

            if (course_completed)
            {
                yield return JUtilities.animate_CanvasGroup_alpha(m_course_completed_gobj, 4, 0);
            }
        }
        
        if (free_game_completed)
        {
            LevelManager.switch_to_Panels("FreeGameCompleted");
            yield break;
        }

        if (do_epic_victory)
        {
            LeftPanel.show_press_C_and_E_text();
            LevelManager.Instance.switch_to_EpicVictory(num_of_stars_achieved, new_star_count_high_score, unlock_new_level, all_game_level_finished, do_score_summary);

            LeftPanel.wait_for_keys_pressed_event(null, The12NotesEnum.C, The12NotesEnum.E);
            DateTime start_wait = DateTime.UtcNow;
            // Waits until the sounds stop, 18 seconds pass, or C and E are pressed together,
            // whichever comes first.
            yield return new WaitUntil(() => !J_sound_manager.is_playing() || (DateTime.UtcNow - start_wait).TotalSeconds > 18 || LeftPanel.has_keys_pressed_event_occured());
            vfxController.m_exit_flag[0] = true;
        }

        if (do_score_summary)
        {
            JUtilities.SetActive(m_canvases, "ScoreSummary_Canvas");
            m_game_stage = GameStage.ScoreSummary;
        }
        else
        {
            CollectedRewards.m_unlock_new_level = unlock_new_level;

            // Finishing the last level opens the program-completed panel. A plain finish returns
            // to the map. Three stars for the first time at speed 100 or more opens the bonus
            // panel, and any other case opens the level-complete bonus.
            if (all_game_level_finished)
            {
                LevelManager.switch_to_Panels("ProgramCompleted");
                yield break;
            }
            else if (!do_epic_victory)
            {
                LevelManager.Instance.switch_to_LevelMap();
            }
            else if (three_stars_for_the_first_time && GameDataManager.m_lowest_level_speed >= 100 && !all_game_level_finished)
            {
                LevelManager.switch_to_Panels("3_Stars_Bonus");
                yield break;
            }
            else
            {
                LevelManager.switch_to_Panels("Level_Complited_Bonus");
            }
        }
    }

    /// <summary>
    /// While hovering over the eye button before a run or at retry, the panels over the scene are
    /// hidden so the view can be seen. The exit handler shows them again.
    /// </summary>
    public void eye_sign_pointer_enter()
    {
        if ((m_game_stage != GameStage.WaitForStartButton) && (m_game_stage != GameStage.WaitForRetry))
        {
            return;
        }
        J_sound_manager.play_sound("Light Drone Sound (button hover) 15", false, 1);
        if (m_game_stage == GameStage.WaitForStartButton)
        {
            m_play_options_panel.SetActive(false);
            m_start_panel.SetActive(false);
        }
        else
        {
            m_retry_panel.SetActive(false);
        }
    }

    public void eye_sign_pointer_exit()
    {
        if ((m_game_stage != GameStage.WaitForStartButton) && (m_game_stage != GameStage.WaitForRetry))
        {
            return;
        }
        J_sound_manager.play_sound("Light Drone Sound (button hover) 15", false, 1);
        if (m_game_stage == GameStage.WaitForStartButton)
        {
            m_play_options_panel.SetActive(true);
            m_start_panel.SetActive(true);
        }
        else
        {
            m_retry_panel.SetActive(true);
        }
    }

    /// <summary>
    /// Called when the unlock sounds end. It swaps the locked Play button for the unlocked one,
    /// saves that training was passed, restores the game widgets, and puts the character's icon on
    /// the button.
    /// </summary>
    private void callback_to_unlock_ShowTime()
    {

        JAnimateColorJob.stop_job(m_button_play_locked);
        JUtilities.set_object_color_generic(m_button_play_locked, UnityEngine.Color.white);
        m_button_play_locked.SetActive(false);
        m_button_play_unlocked.SetActive(true);

        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        sub_player.passed_training_in_highest_unlocked_level = true;
        GameDataManager.SaveGameDataJson(JFileDataType.ProductSession);

        GameScore.show_life_panel(show: true);
        m_eye_settings_button.SetActive(true);
        m_camera_settings_top_gobj.SetActive(true);
        Buttons_panel.Instance.gameObject.SetActive(true);

        Sprite character_sprite = PlayerCharactersSet.m_player_characters[sub_player.active_character_index].icon_sprite;
        JUtilities.set_GameObject_sprite(m_button_play_unlocked_image, character_sprite);
    }

    private void epic_victory_animation(int num_of_stars_achieved, bool new_star_count_high_score, bool unlock_new_level, bool all_game_level_finished)
    {

    }

    /// <summary>
    /// The data that prepare_for_fireworks_frameStep needs on every frame of the dimming: the
    /// light, the starting sky colour, and the piano with its missiles, wheels and speed.
    /// </summary>
    public class PrepareForFireWorkData
    {
        public Light light;
        public Color skybox_start_color;
        public GameObject piano;
        public float piano_speed;

        public Dictionary<int, GameObject> keyNum_standByMissiles_dic;
        public GameObject ScoreRadials;
        public List<GameObject> wheels_gobj;
        public List<UnityEngine.Vector3> wheels_sizes;

        public PrepareForFireWorkData(string light_name, GameObject piano, float piano_speed, Dictionary<int, GameObject> keyNum_standByMissiles_dic, GameObject ScoreRadials, List<GameObject> wheels_gobj, List<UnityEngine.Vector3> wheels_sizes)
        {
            this.skybox_start_color = RenderSettings.ambientSkyColor;
            this.light = JUtilities.get_light_by_name(light_name);
            this.piano = piano;
            this.piano_speed = piano_speed;
            this.keyNum_standByMissiles_dic = keyNum_standByMissiles_dic;
            this.ScoreRadials = ScoreRadials;
            this.wheels_gobj = wheels_gobj;
            this.wheels_sizes = wheels_sizes;
        }
    }

    /// <summary>
    /// Progress arrives going from one to zero, and this method inverts it, so light, skybox
    /// exposure, ambient and reflections rise from 0 to 1. The data object must be the light's
    /// name.
    /// </summary>
    public static void make_world_brighter_frameStep(float one_to_zero_progress, object data_obj)
    {
        string light_name = (string)data_obj;
        if (string.IsNullOrEmpty(light_name))
        {
            return;
        }

        Light light = JUtilities.get_light_by_name(light_name);

        float towards_one_progress = 1 - one_to_zero_progress;
        Color skyColor = new Color(0.375f, 0.375f, 0.375f);
        light.intensity = towards_one_progress;
        RenderSettings.skybox.SetFloat("_Exposure", towards_one_progress);
        RenderSettings.ambientSkyColor = JUtilities.factor_color(skyColor, towards_one_progress);
        RenderSettings.reflectionIntensity = towards_one_progress;
    }

    /// <summary>
    /// The mirror of make_world_brighter_frameStep: every value follows the progress directly, so
    /// the world fades from 1 to 0.
    /// </summary>
    public static void make_world_darker_frameStep(float one_to_zero_progress, object data_obj)
    {
        string light_name = (string)data_obj;
        if (string.IsNullOrEmpty(light_name))
        {
            return;
        }

        Light light = JUtilities.get_light_by_name(light_name);
        Color skyColor = new Color(0.375f, 0.375f, 0.375f);
        light.intensity = one_to_zero_progress;
        RenderSettings.skybox.SetFloat("_Exposure", one_to_zero_progress);
        RenderSettings.ambientSkyColor = JUtilities.factor_color(skyColor, one_to_zero_progress);
        RenderSettings.reflectionIntensity = one_to_zero_progress;
    }

    /// <summary>
    /// Fades lighting from the saved sky colour down to zero, moves the piano by a fifth of its
    /// per-frame distance with the sign negated, and fades the score radials when they are given.
    /// </summary>
    public static void prepare_for_fireworks_frameStep(float one_to_zero_progress, object data_obj)
    {
        if (data_obj == null)
        {
            return;
        }
        PrepareForFireWorkData prepare_for_fireworks_data = (PrepareForFireWorkData)data_obj;
        prepare_for_fireworks_data.light.intensity = one_to_zero_progress;
        RenderSettings.skybox.SetFloat("_Exposure", one_to_zero_progress);
        RenderSettings.ambientSkyColor = JUtilities.factor_color(prepare_for_fireworks_data.skybox_start_color, one_to_zero_progress);
        RenderSettings.reflectionIntensity = one_to_zero_progress;

        //keep piano moving
        move_piano_forward_x(-(prepare_for_fireworks_data.piano_speed * Time.deltaTime) * 0.2f, prepare_for_fireworks_data.piano,prepare_for_fireworks_data.keyNum_standByMissiles_dic, prepare_for_fireworks_data.wheels_gobj, prepare_for_fireworks_data.wheels_sizes);

        if (prepare_for_fireworks_data.ScoreRadials != null)
        {
            JUtilities.set_CanvasGroup_alpha(prepare_for_fireworks_data.ScoreRadials, one_to_zero_progress);
        }
    }

    /// <summary>
    /// Returns the note with the latest start at or before the given quarter, or the first note
    /// when none starts that early; the list must not be empty.
    /// </summary>
    private JNoteData get_closest_note_before_time(double current_position_in_quarters, List<JNoteData> music_notes)
    {

        JNoteData prev_note = music_notes[0];
        foreach (JNoteData note_data in music_notes)
        {
            if (note_data.quarters_from_beginning > current_position_in_quarters)
            {
                return prev_note;
            }
            else
            {
                if (note_data.quarters_from_beginning > prev_note.quarters_from_beginning)
                    prev_note = note_data;
            }
        }
        return prev_note;
    }

    /// <summary>
    /// Returns the index of the first playable note starting at or after the quarter. When every
    /// note is earlier it returns Count and sets passed_last_note.
    /// </summary>
    private int get_index_of_first_note_afterOrEquel_time(double current_position_in_quarters, List<JNoteData> music_notes, out bool passed_last_note)
    {
        passed_last_note = false;

        for (int i = 0; i < music_notes.Count; i++)
        {
            JNoteData note_data = music_notes[i];
            if (note_data.SkipBecauseOfTie)
            {
                continue;
            }
            if (note_data.quarters_from_beginning >= current_position_in_quarters)
            {
                return i;
            }
        }
        passed_last_note = true;
        return music_notes.Count;
    }

    /// <summary>
    /// Falls back to the last note when every note starts before the quarter; the list must not be
    /// empty.
    /// </summary>
    private JNoteData get_closest_note_after_time(double current_position_in_quarters, List<JNoteData> music_notes)
    {

        foreach (JNoteData note_data in music_notes)
        {
            if (note_data.quarters_from_beginning >= current_position_in_quarters)
            {
                return note_data;
            }
        }

        //passed the last note so return it !
        return music_notes[music_notes.Count - 1];
    }
    /// <summary>
    /// Returns the first playable note whose span, start to start plus length, contains the
    /// quarter, counting both ends, or null.
    /// </summary>
    private JNoteData get_one_note_at_given_time(double time_in_quarters, List<JNoteData> music_notes)
    {

        foreach (JNoteData note_data in music_notes)
        {
            if (note_data.SkipBecauseOfTie)
            {
                continue;
            }
            if (note_data.quarters_from_beginning + note_data.duration_in_quarters >= time_in_quarters && note_data.quarters_from_beginning <= time_in_quarters)
            {
                return note_data;
            }
        }

        //time not found in any note   
        return null;
    }

    /// <summary>
    /// Recharges standby missiles, then moves every missile in flight along its path. On arrival it
    /// leaves smoke and hides the missile once, but the entry stays until the key is released. Each
    /// missile's exceptions are logged on their own.
    /// </summary>
    private void handle_missiles(DateTime UtcNow)
    {
        move_standBy_missile_to_position(UtcNow);

        foreach (FlyingMissileData missile_data in m_keyNum_FlyingMissiles_dic.Values)
        {
            try
            {
                if (missile_data.missile.transform.position.z < -500)
                {
                    Assets.Code.JLogger.Instance.JDebug_Error($"handle_missiles: missile.transform.position.z<-500    = {missile_data.missile.transform.position.z} progress={missile_data.flight_progress} missile_data.did_reach_target={ missile_data.did_reach_target}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                }

                missile_data.flight_progress = JUtilities.interpolate_position(missile_data.start_location, missile_data.target_location, missile_data.startUtc, UtcNow, missile_data.flight_duration, out Vector3 interpolated_position);

                set_target_note_color_if_in_killing_zone(missile_data);

                // The missile is moved only while progress is below 1, so it stops exactly at the
                // target.
                if (missile_data.flight_progress < 1f)
                {
                    missile_data.missile.transform.position = interpolated_position;
                }
                else if (!missile_data.did_reach_target)
                {
                    missile_hit_the_target(missile_data);
                    missile_data.did_reach_target = true;
                }
            }
            catch (Exception e)
            {
                Assets.Code.JLogger.Instance.JDebug_Error($"handle_missiles()  key_number={missile_data.key_number}  target_note_id= {missile_data.target_note_id} ex={e}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            }
        }
    }

    /// <summary>
    /// Colours the target with the kill-zone colour and shows the release hint when the missile
    /// enters the note's release window. On leaving the window, the note object alone is reset to
    /// the idle colour. Nothing happens while the state is unchanged.
    /// </summary>
    private void set_target_note_color_if_in_killing_zone(FlyingMissileData missile_data)
    {
        if (missile_data.target_note == null)
        {
            return;
        }
        m_all_notes.TryGetValue(missile_data.target_note_id, out JNoteData target_note_data);
        if (target_note_data == null)
        {
            return;
        }

        bool target_is_in_killing_zone = this.target_hit_timing(missile_data.flight_progress, target_note_data) == GameScore.WasKeyReleasedInTime.InTime;

        if (target_is_in_killing_zone == missile_data.is_in_DestroyTargetRange)
        {
            return; //nothing to do no change has occured
        }

        if (target_is_in_killing_zone)
        {
            this.set_note_color(missile_data.target_note_id, m_active_color_scheme.note_kill_zone_color);
            this.show_ReleaseKey_text();
        }
        else
        {
            JUtilities.set_object_color(missile_data.target_note, m_active_color_scheme.default_note_color);
        }

        missile_data.is_in_DestroyTargetRange = target_is_in_killing_zone;
    }

    private void set_note_color(int note_id, UnityEngine.Color color)
    {
        if (this.m_all_notes == null)
        {
            return;
        }
        if (!this.m_all_notes.TryGetValue(note_id, out JNoteData note_data))
        {
            return;
        }
        this.set_note_color(note_data, color);
    }
    /// <summary>
    /// Colours the note head, stem and ledger lines. Beams are shared by several notes, so they are
    /// only recoloured with the destroyed colour.
    /// </summary>
    private void set_note_color(JNoteData note_data, UnityEngine.Color color)
    {
        if (note_data == null)
        {
            return;
        }
        JUtilities.set_object_color(note_data.note_gobj, color);
        if (note_data.stem_line != null)
        {
            JUtilities.set_object_lineRenderer_color(note_data.stem_line, color);
        }

        if (color == m_active_color_scheme.note_killed_color && note_data.beam_line_gobj_list != null)
        {
            foreach (GameObject beam_gobj in note_data.beam_line_gobj_list)
            {
                JUtilities.set_object_lineRenderer_color(beam_gobj, color);
            }
        }

        if (note_data.leger_lines != null)
        {
            foreach (GameObject leger_line in note_data.leger_lines)
            {
                JUtilities.set_object_color(leger_line, color);
            }
        }
    }

    /// <summary>
    /// Smoke is placed 10 units back along the flight path and expires after 6 seconds.
    /// </summary>
    private void missile_hit_the_target(FlyingMissileData missile_data)
    {
        Vector3 explosion_position = missile_data.missile.transform.position;
        Vector3 target_missile_direction = Vector3.Normalize(missile_data.start_location - missile_data.target_location);
        create_autoExpired_pooled_GameObject(explosion_position + 10 * target_missile_direction, m_smoke_pool, m_smoke_prefab, seconds_to_expire: 6, parent: gameObject);

        missile_data.missile.SetActive(false);

    }

    /// <summary>
    /// For each recharging standby missile, slides it back to its parked spot over one second,
    /// starting 70% of the charge distance behind it. At half a second it sits 0.35 charge
    /// distances behind. A missile without a recorded start time is treated as having fired a
    /// minute ago.
    /// </summary>
    private void move_standBy_missile_to_position(DateTime UtcNow)
    {
        foreach (KeyValuePair<int, GameObject> pair in m_keyNum_StandByMissile)
        {
            int key_num = pair.Key;
            try
            {
                if (m_keyNum_IsStandByMissileReady[key_num])
                {
                    continue;
                }
            }
            catch (Exception e)
            {
                Assets.Code.JLogger.Instance.JDebug_Error($"ex=" + e, null, Assets.Code.JLogger.WarningLevel.L3_Important);

            }
            GameObject standBy_missile = pair.Value;

            bool success = m_keyNum_StandByMissileStartRechargeTime.TryGetValue(key_num, out DateTime start_time);
            if (!success)
            {
                start_time = UtcNow.AddMinutes(-1);
                m_keyNum_StandByMissileStartRechargeTime[key_num] = start_time;
                Debug.LogError("move_standBy_missile_to_position() m_keyNum_StandByMissileStartRechargeTime.TryGetValue(key_num, out DateTime start_time) failed ! key_num=" + key_num.ToString());
            }
            TimeSpan spent_time = UtcNow - start_time;
            // After one second it snaps to its parked offset from the piano and is marked ready,
            // so the next press fires from there.
            if (spent_time.TotalSeconds >= 1.0)
            {
                standBy_missile.transform.position = m_piano_gobj.transform.position + m_keyNum_StandByMissile_start_position[key_num];
                m_keyNum_IsStandByMissileReady[key_num] = true;
                standBy_missile.SetActive(GameDataManager.m_product_game_data.do_missiles);
            }
            else
            {
                float movement_progress = (float)(spent_time.TotalSeconds / 1.0);
                Vector3 position = m_piano_gobj.transform.position + m_keyNum_StandByMissile_start_position[key_num];
                float delta_x_factor = m_missile_charged_delta_x * 0.7f * (movement_progress - 1);
                position += new Vector3(delta_x_factor, 0, 0);
                standBy_missile.transform.position = position;
                standBy_missile.SetActive(GameDataManager.m_product_game_data.do_missiles);
            }
        }
    }

    public static void move_piano_forward_x(float x_move, GameObject piano_gobj, Dictionary<int, GameObject> keyNum_StandByMissile, List<GameObject> wheels_gobj, List<UnityEngine.Vector3> wheels_sizes)
    {
        Vector3 move_vec = new Vector3(x_move, 0, 0);
        move_piano_forward_vec(move_vec, piano_gobj, keyNum_StandByMissile,  wheels_gobj, wheels_sizes);
    }

    /// <summary>
    /// Moves the piano in its local space and every standby missile by the same vector, then turns
    /// the wheels by the x part, so missiles stay on their keys.
    /// </summary>
    public static void move_piano_forward_vec(Vector3 vec, GameObject piano_gobj, Dictionary<int, GameObject> keyNum_StandByMissile, List<GameObject> wheels_gobj, List<UnityEngine.Vector3> wheels_sizes)
    {
        piano_gobj.transform.Translate(vec);
        foreach (KeyValuePair<int, GameObject> pair in keyNum_StandByMissile)
        {
            GameObject standBy_missile = pair.Value;
            standBy_missile.transform.Translate(vec);
        }

        Wheels.turn_wheels_according_to_move_x(vec.x, wheels_gobj, wheels_sizes);
    }

    public void exit_button_pressed()
    {
        exit_application();
    }

    /// <summary>
    /// Restores the system sleep timeout before quitting.
    /// </summary>
    public static void exit_application()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        Application.Quit();
    }

    /// <summary>
    /// Also stops the retry-prompt and final-score fades, so they do not reappear mid-animation.
    /// </summary>
    public void hide_all_text_signs()
    {
        JAnimateAlphaJob.stop_job(m_press_C_and_E_to_retry_text);
        m_press_C_and_E_to_retry_text.SetActive(false);
        JAnimateAlphaJob.stop_job(m_press_Do_and_Mi_to_retry_text);
        m_press_Do_and_Mi_to_retry_text.SetActive(false);
        
        JAnimateAlphaJob.stop_job(m_final_score_text.gameObject);
        m_success_text.SetActive(false);

        hide_in_game_text_signs();
        m_score_text.gameObject.SetActive(false);
        m_final_score_text.gameObject.SetActive(false);
    }

    private void hide_in_game_text_signs()
    {
        m_note_skipped_text.SetActive(false);
        m_wrong_note_text.SetActive(false);
        m_released_too_early_text.SetActive(false);
        m_released_too_late_text.SetActive(false);
        m_character_profile_gobj2.SetActive(false);

        hide_holdeIt_and_ReleaseKey_text();
    }

    /// <summary>
    /// Keeps Update idle during the reset, and the finally block clears the flag even when the
    /// reset throws.
    /// </summary>
    public void Retry_button_pressed(bool is_auto_play)
    {
        LevelManager.m_level_is_being_initialized = true;
        try
        {
            hide_all_text_signs();
            do_Retry_button_initialization(is_auto_play);
        }
        catch (Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"Retry_button_pressed() ex={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
        }
        finally
        {
            LevelManager.m_level_is_being_initialized = false;
        }
    }

    /// <summary>
    /// Puts the level back to its pre-start state: stage, auto-play flag, terrain, lives, bar and
    /// camera, standby missiles, targets and auto-play events, note colours and marks, the fired
    /// and missed sets, hints, the start panel and Play buttons, and the profile. Exceptions are
    /// logged.
    /// </summary>
    public void do_Retry_button_initialization(bool is_auto_play)
    {
        try
        {
            m_game_stage = GameStage.WaitForStartButton;
            m_is_auto_play = is_auto_play;
            LeftPanel.reset_wait_for_keys_pressed_event("do_Retry_button_initialization()");
            GuiManager.set_demo_mode(is_auto_play);
            m_createCity_class.restart_terrain();
            GameScore.retry_level(get_level_num_of_lives());

            set_blueBar_at_start_position();
            set_piano_and_camera_X_position_according_to_blueBar();
            move_standBy_missiles_to_start_position();
            set_target_notes();
            set_notes_color(m_active_color_scheme.default_note_color);
            remove_all_RangeOfFire_marks(m_noteId_croshair_dic, RangeOfFireMarks.Color);
            m_notesIds_already_fired_at.Clear();
            m_notesIds_already_fired_at_more_than_once.Clear();
            m_notes_missed.Clear();
            m_training_mode_notes_missed.Clear();

            reset_timeLeft_spinner();
            hide_holdeIt_and_ReleaseKey_text();
            GuiManager.activate_start_panel();
            SubPlayer sub_player = GameDataManager.GetSubPlayer();
            set_active_state_to_three_play_buttons(GameDataManager.m_all_levels[sub_player.current_played_levelIndex].PlayMode == 2, sub_player.current_played_levelIndex == sub_player.highest_levelIndex_finished + 1);
            set_character_profile_image();
            Instance.m_eye_settings_button.SetActive(true);
            Instance.m_camera_settings_top_gobj.SetActive(true);
        }
        catch (Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"do_Retry_button_initialization() ex={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
        }
    }

    /// <summary>
    /// Does nothing until player data and the character set exist. It then updates both portraits,
    /// the speed labels and the Play button's reward icon.
    /// </summary>
    public void set_character_profile_image()
    {
        if (GameDataManager.m_product_game_data.subPlayers == null)
        {
            return;
        }
        if (PlayerCharacters.Instance == null)
        {
            return;
        }

        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        Sprite character_sprite = PlayerCharacters.Instance.m_characters_sprites[sub_player.active_character_index];
        if (m_character_profile_image != null)
        {
            JUtilities.set_GameObject_sprite(m_character_profile_image, character_sprite);//this is the main game
        }
        if (m_character_profile_image2 != null)
        {
            JUtilities.set_GameObject_sprite(m_character_profile_image2, character_sprite);
        }

        LevelComplitedBonus.set_speed_data_values(sub_player, m_speed_text, m_BPM_text, m_speed_slider, m_speed_parent_gobj, m_bpm);
        set_play_button_reward_icon(sub_player, m_button_play_unlocked);
    }


    /// <summary>
    /// A watch-only level hides all three buttons, and a replayed level shows Play and Train. The
    /// next level to unlock shows Train, plus either the unlocked or the locked Play button
    /// depending on whether its training was passed.
    /// </summary>
    public static void set_active_state_to_three_play_buttons(bool is_auto_play_level, bool is_highest_unlocked_level)
    {
        Transform play_options = GuiManager.get_main_game_panel("Play_Options").transform;
        GameObject btn_Play_unlocked = play_options.Find("Btn_Play_Unlocked").gameObject;
        GameObject btn_Play_locked = play_options.Find("Btn_Play_Locked").gameObject;
        GameObject btn_Train = play_options.Find("Btn_Train").gameObject;
        
        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        set_play_button_reward_icon(sub_player, btn_Play_unlocked);

        if (is_auto_play_level)
        {
            btn_Play_unlocked.SetActive(false);
            btn_Play_locked.SetActive(false);
            btn_Train.SetActive(false);
        }
        else if (!is_highest_unlocked_level)
        {
            //prev levels that were passed but not only on a higher speed
            btn_Play_unlocked.SetActive(true);
            btn_Play_locked.SetActive(false);
            btn_Train.SetActive(true);
        }
        else
        {
            bool passed_train_in_highest_level = GameDataManager.GetSubPlayer().passed_training_in_highest_unlocked_level;
            btn_Play_unlocked.SetActive(passed_train_in_highest_level);
            btn_Play_locked.SetActive(!passed_train_in_highest_level);
            btn_Train.SetActive(true);
        }
    }

    public static void set_play_button_reward_icon(SubPlayer sub_player, GameObject btn_Play_unlocked)
    {
        PlayerCharacters.CharacterData character = PlayerCharactersSet.m_player_characters[sub_player.active_character_index];
        Sprite sprite = get_reward_sprite(sub_player, character);

        GameObject icon_gobj = JUtilities.GameObject_get_son_recursive(btn_Play_unlocked, "Icon");
        JUtilities.set_GameObject_sprite(icon_gobj, sprite);
        
    }
    
    /// <summary>
    /// The coming play is one more than the finishes at this speed so far, so a first play shows
    /// the character icon.
    /// </summary>
    private static Sprite get_reward_sprite(SubPlayer sub_player, PlayerCharacters.CharacterData character_data)
    {
        int number_of_time_level_finished_at_speed = GameScore.get_number_of_times_level_finished_at_speed(sub_player, character_data.speed, -1);
        int current_play = number_of_time_level_finished_at_speed + 1; //we'll transfer the number of plays played to reward and will play this game
        return get_reward_sprite(character_data, current_play);
    }

    /// <summary>
    /// Above 3 returns coin icon 0, 2 or 3 returns the coin matching the character's star count,
    /// and 1 or less returns the character icon.
    /// </summary>
    public static Sprite get_reward_sprite(PlayerCharacters.CharacterData character_data, int number_of_time_level_finished_at_speed)
    {
        try
        {
            //we'll transfer the number of plays played to reward and will play this game
            if (number_of_time_level_finished_at_speed > 3)
            {
                return PlayerCharacters.Instance.m_coin_icons[0];
            }
            else if (number_of_time_level_finished_at_speed > 1)
            {
                return PlayerCharacters.Instance.m_coin_icons[character_data.num_of_stars];
            }
            else
            {
                return character_data.icon_sprite;
            }
        }
        catch (Exception ex)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"get_reward_sprite() catch ex={ex}", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return null;
        }
    }

    /// <summary>
    /// With fewer than two recent characters it opens the character list. Otherwise it steps to the
    /// previous recent character and recomputes the tempo for the new speed.
    /// </summary>
    public void character_profile_image_clicked()
    {
        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        if (sub_player.last_characters_used.Count < 2)
        {
            switch_to_character_select();
            return;
        }
        flip_active_character(sub_player);
        set_bpm_params(sub_player.current_played_levelIndex);

        J_sound_manager.do_mouse_click();
    }

    /// <summary>
    /// Steps the shared pointer back through the recent characters and wraps to the newest at the
    /// start. For example, with 3 characters the pointer goes from 0 to 2.
    /// </summary>
    public static Assets.Code.PlayerCharacters.CharacterData flip_active_character(SubPlayer sub_player)
    {
        if (sub_player.last_characters_used.Count == 0)
        {
            J_sound_manager.play_sound("Special Click Sound 10");
            return PlayerCharactersSet.m_player_characters[sub_player.active_character_index];
        }
        LevelManager.m_pointer_to_last_used_character_list--;
        if (LevelManager.m_pointer_to_last_used_character_list < 0)
        {
            LevelManager.m_pointer_to_last_used_character_list = sub_player.last_characters_used.Count - 1;
        }
        int index = sub_player.last_characters_used[LevelManager.m_pointer_to_last_used_character_list];
        CharacterListScript.new_character_was_selected(PlayerCharactersSet.m_player_characters[index], sub_player);
        return PlayerCharactersSet.m_player_characters[index];
    }

    public void switch_to_character_select()
    {
        CharacterListScript.m_return_to_target = LevelManager.GuiType.MainGame;
        LevelManager.switch_to_Panels("Character_List");
    }

    /// <summary>
    /// Sets the countdown to green and hidden and its text to ten times the level's wait limit. A
    /// negative limit is replaced by 10 in the level data itself, giving "TIME:100".
    /// </summary>
    private void reset_timeLeft_spinner()
    {
        UnityEngine.Color start_color = new UnityEngine.Color(0, 1f, 0.2f);
        m_TimeLeft_spinner_edge_image.color = start_color;
        m_TimeLeft_spinner_fill_image.color = start_color;
        m_TimeLeft_finished_symbol.gameObject.SetActive(false);
        m_TimeLeft_spinner.gameObject.SetActive(false);

        Level_data level_data = GameDataManager.m_all_levels[GameDataManager.GetSubPlayer().current_played_levelIndex];
        if (level_data.TrainingMaxWait < 0)
        {
            level_data.TrainingMaxWait = 10;
        }
        m_TimeLeft_text.text = "TIME:" + ((level_data.TrainingMaxWait) * 10);
        m_TimeLeft_text.color = start_color;
        m_TimeLeft_text.gameObject.SetActive(false);
        m_Timeleft_did_we_play_sound_timeIsRunningOut = false;
    }

    /// <summary>
    /// Uses the level's own count when it is positive. Otherwise a piece of 4 notes or fewer gets 1
    /// life, and longer pieces get 3.
    /// </summary>
    private int get_level_num_of_lives()
    {
        Level_data level_data = GameDataManager.m_all_levels[GameDataManager.GetSubPlayer().current_played_levelIndex];
        if (level_data.NumOfLives > 0)
        {
            return level_data.NumOfLives;
        }
        if (m_create_buildings_script.m_grand_staff_notes_data.Count <= 4)
        {
            return 1;
        }
        return 3; //default
    }

    /// <summary>
    /// Parks the bar before the first note. For example, a first note at x 1000 on quarter 2 puts
    /// music start at 920. With a bar 4 wide, the first-note position is 916, marking starts at
    /// 900, and the bar is placed at 866.
    /// </summary>
    public void set_blueBar_at_start_position()
    {
        m_blurBarStage = BlueBarStage.BeforeFirstNote;
        if (m_create_buildings_script.m_grand_staff_notes_data == null || m_create_buildings_script.m_grand_staff_notes_data.Count == 0)
        {
            return;
        }

        JNoteData first_note = m_create_buildings_script.m_grand_staff_notes_data[0];
        this.m_music_start_x = first_note.locationStart.x - first_note.quarters_from_beginning * 40.0; //locationEnd.x is equal to locationStart.x
        this.m_blueBar_x_position_for_first_note = (float)this.m_music_start_x - this.m_BlueBar_width_x;
        float distance_between_quarters = 40.0f;
        float additional_music_notes_to_reject = m_quarters_allowed_after_blueBar * distance_between_quarters;
        this.m_blueBar_x_position_where_can_start_mark_notes = m_blueBar_x_position_for_first_note - additional_music_notes_to_reject;

        Vector3 before = m_BlueBar_gobj.transform.position;
        m_BlueBar_gobj.transform.position = new Vector3(m_blueBar_x_position_for_first_note - m_blueBar_start_X_distance_from_first_note, before.y, before.z);

        m_blueBar_location = m_BlueBar_gobj.transform.position;
        m_blueBar_start_position = m_blueBar_location; //this is to return it after resize
        m_blueBar_location.x += this.m_BlueBar_width_x;
    }

    /// <summary>
    /// While waiting, returns the time up to the wait's start, so the music stands still. Otherwise
    /// it returns the time since the start minus all completed waits.
    /// </summary>
    private TimeSpan get_active_time_passed_from_beginning()
    {
        if (m_is_in_wait_mode)
        {
            return m_time_last_wait_mode_started_UTC - m_game_start_timeUTC - m_time_spent_in_wait_mode;
        }

        DateTime utc = System.DateTime.UtcNow;
        TimeSpan time_from_beginning = utc - m_game_start_timeUTC - m_time_spent_in_wait_mode;
        return time_from_beginning;
    }

    /// <summary>
    /// Starts a run with the count-in. It resets the clock, wait state, failure flag and queued
    /// events, swaps the play controls, schedules the count-in end and background track, and enters
    /// PlayMetronome. Update then calls metronome_stage_finish_start_game at the scheduled end.
    /// </summary>
    public void set_game_stage_started_play_metronome()
    {
        m_midi_note_event_queue.Clear();
        m_game_start_timeUTC = System.DateTime.UtcNow;
        m_time_spent_in_wait_mode = new TimeSpan();
        m_is_in_wait_mode = false;
        m_TimeLeft_spinner.gameObject.SetActive(false);
        m_TimeLeft_text.gameObject.SetActive(true);
        m_is_mission_failed = false;
        LeftPanel.show_press_C_and_E_text(show: false);
        LeftPanel.reset_wait_for_keys_pressed_event("set_game_stage_started_play_metronome()");
        m_exit_car_engine_sound = false;

        // Without the auto-play and I-play buttons the stage stays unchanged, though the clock and
        // flags were already reset.
        if (!setActive_AutoPlay_or_I_Play(m_is_auto_play))
        {
            return;
        }

        GuiManager.activate_game_panel("Map_Panel", false);
        GuiManager.activate_game_panel("Stop_Panel");
        GameScore.set_life_panel_parent(GuiManager.get_main_game_panel("Stop_Panel"));
        DateTime now = DateTime.UtcNow;
        m_time_car_start_to_move = now;
        m_metronome_stage_start_time = now;
        
        JPianoSounds.StopBgMusic();
        // The background track is stopped first, because the new schedule decides when it starts.
        m_metronome_stage_end_time = calculate_metronome_end_time(now, out m_bg_music_start_time);
        m_game_stage = GameStage.PlayMetronome;

        //set next stage properties so that it will start to get ready
        if (GameDataManager.m_game_data.metronome_mode == MetronomeMode.Off)
        {
            Metronome.set_metronome_mode(Metronome.MetronomeTimingMethod.Off);
        }
        else
        {
            Metronome.set_metronome_mode(Metronome.MetronomeTimingMethod.TimeMode, m_bpm);
        }
    }

    /// <summary>
    /// Returns when the count-in ends and sets when the track starts. With the metronome on at 60
    /// BPM and no offset, 2 s plus the bar's 1.25 s lead rounds up to 4 quarters, so the count-in
    /// ends at 2.75 s. A track offset of 6 quarters would start 2 s in the past, so every time
    /// moves 2 s later. With the metronome off and no track, it ends after 1 s.
    /// </summary>
    private DateTime calculate_metronome_end_time(DateTime utc_now, out DateTime bg_music_start_time)
    {

        Level_data level_data = GameDataManager.get_current_level();

        bg_music_start_time = DateTime.MaxValue;
        double number_of_seconds_to_wait = m_number_of_seconds_in_PlayMetronome_stage;
        if (GameDataManager.m_game_data.metronome_mode == MetronomeMode.Off)
        {
            if (!level_data.bg_music_isActive)
            {
                return utc_now.AddSeconds(1);
            }
            number_of_seconds_to_wait = 0;
        }

        double pre_delay = Metronome.get_metronome_offset();
        double one_quarter_in_seconds = 60.0 / m_bpm;

        double bg_track_start_delay_in_seconds = JPianoSounds.m_current_used_BgMusic_quarters_offset * one_quarter_in_seconds;
        double seconds_from_pianoStart_to_firstNote = m_blueBar_start_X_distance_from_first_note / 40f * one_quarter_in_seconds;
        if (GameDataManager.m_game_data.metronome_mode == MetronomeMode.Off)
        {
            // With the metronome off, a track whose lead-in exceeds the bar's travel by a second
            // or more starts now, and the bar waits out the difference. For example, 4 quarters at
            // 60 BPM waits 2.75 s.
            double sec_to_wait_before_piano_moves = bg_track_start_delay_in_seconds - seconds_from_pianoStart_to_firstNote;
            if (sec_to_wait_before_piano_moves >= 1)
            {
                bg_music_start_time = utc_now;
                return utc_now.AddSeconds(sec_to_wait_before_piano_moves);
            }

            DateTime metronome_end_time = utc_now.AddSeconds(1);
            DateTime blue_bar_end_time = utc_now.AddSeconds(seconds_from_pianoStart_to_firstNote + 1);
            bg_music_start_time = blue_bar_end_time.AddSeconds(-bg_track_start_delay_in_seconds);
            return metronome_end_time;
        }

        number_of_seconds_to_wait += seconds_from_pianoStart_to_firstNote; // add the time it takes for piano to travel to first note...
        // Rounding to whole quarters makes the count-in end on a beat.
        int quarters_to_wait = (int)System.Math.Ceiling(number_of_seconds_to_wait / one_quarter_in_seconds);//round to next quarter -when the metronome will end the precount
        number_of_seconds_to_wait = quarters_to_wait * one_quarter_in_seconds;
        number_of_seconds_to_wait += pre_delay * one_quarter_in_seconds; //add the pregap of the metronome to this time

        double metronome_stage_end_time_in_seconds = number_of_seconds_to_wait - seconds_from_pianoStart_to_firstNote;
        DateTime metronome_stage_end_time = utc_now.AddSeconds(metronome_stage_end_time_in_seconds);

        if (!level_data.bg_music_isActive)
        {
            return metronome_stage_end_time;
        }

        DateTime music_end_metronomeStage = utc_now.AddSeconds(number_of_seconds_to_wait);
        bg_music_start_time = music_end_metronomeStage.AddSeconds(-bg_track_start_delay_in_seconds);
        //if bg track should have started a second ago lets postpone it till next quarter...
        if (bg_music_start_time < utc_now)
        {
            double past_time_until_a_full_quarter = System.Math.Ceiling((utc_now - bg_music_start_time).TotalSeconds / one_quarter_in_seconds) * one_quarter_in_seconds;
            metronome_stage_end_time_in_seconds += past_time_until_a_full_quarter;
            metronome_stage_end_time = utc_now.AddSeconds(metronome_stage_end_time_in_seconds);

            number_of_seconds_to_wait += past_time_until_a_full_quarter;
            music_end_metronomeStage = utc_now.AddSeconds(number_of_seconds_to_wait);
            bg_music_start_time = music_end_metronomeStage.AddSeconds(-bg_track_start_delay_in_seconds);
            
            if (bg_music_start_time < utc_now)
            {
                Assets.Code.JLogger.Instance.JDebug_Error("calculate_metronome_end_time() bg_music_start_time<utc_now", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            }
        }

        return metronome_stage_end_time;
    }

    // The Train button: the level is played in training mode, which waits on a missed note.
    public void train_button_pressed()
    {
        m_is_train_mode = true;
        set_game_stage_started_play_metronome();
    }

    // The Play button: the level is played for its score, also after a training pass.
    public void play_button_pressed()
    {
        m_is_train_mode = false;
        set_game_stage_started_play_metronome();
    }

    /// <summary>
    /// Called by Update when the count-in ends. The clock starts again from here, and events queued
    /// during the count-in are dropped.
    /// </summary>
    public void metronome_stage_finish_start_game()
    {
        m_game_stage = GameStage.Started;
        m_midi_note_event_queue.Clear();
        m_game_start_timeUTC = System.DateTime.UtcNow;
        m_time_spent_in_wait_mode = new TimeSpan();
        m_is_in_wait_mode = false;

        m_is_mission_failed = false;
        LeftPanel.reset_wait_for_keys_pressed_event("metronome_stage_finish_start_game()");
        m_time_car_start_to_move = DateTime.UtcNow;
    }

    /// <summary>
    /// Restarts the clock at the first note so quarter positions line up with the score. The
    /// metronome continues only in whole-song mode when it is on; otherwise it stops here.
    /// </summary>
    public void blueBar_reaches_first_note()
    {
        m_game_start_timeUTC = System.DateTime.UtcNow;
        m_time_spent_in_wait_mode = new TimeSpan();
        m_is_in_wait_mode = false;
        m_TimeLeft_spinner.gameObject.SetActive(false);

        m_blurBarStage = BlueBarStage.AfterFirstNote;
        if (GameDataManager.m_game_data.metronome_mode == MetronomeMode.EntireSong && Metronome.m_metronome_mode != Metronome.MetronomeTimingMethod.Off)
        {
            Metronome.set_metronome_mode(Metronome.MetronomeTimingMethod.QuarterFromBeginning);
        }
        else
        {
            Metronome.StopMetronome();
        }
    }
    /// <summary>
    /// Drops auto-play events already due, so playback continues from now, and releases held
    /// missiles before auto-play takes over. Training mode and its countdown end, and the score is
    /// shown.
    /// </summary>
    public void switch_to_auto_play_pressed()
    {
        if (!setActive_AutoPlay_or_I_Play(true))
        {
            return;
        }
        clear_left_AutoPlay_events_till_current_time();
        release_all_flying_missiles();
        m_is_auto_play = true;
        m_is_train_mode = false;
        m_TimeLeft_parent.SetActive(false);
        m_score_text.gameObject.SetActive(true);

        GuiManager.set_demo_mode(true);

        Buttons_panel.Instance.close_panel_if_opened();
    }

    /// <summary>
    /// Shows only the button that switches back: I-play while auto-playing and auto-play otherwise.
    /// Returns false when either button cannot be found.
    /// </summary>
    public static bool setActive_AutoPlay_or_I_Play(bool is_switching_to_autoplay)
    {
        GameObject btn_I_play = GuiManager.get_main_game_panel("Stop_Panel")?.transform.Find("Button_I_Play")?.gameObject;
        GameObject btn_auto_play = GuiManager.get_main_game_panel("Stop_Panel")?.transform.Find("Button_AutoPlay")?.gameObject;
        if (btn_I_play == null || btn_auto_play == null)
        {
            Assets.Code.JLogger.Instance.JDebug_Error("didnt find buttons I_Play or AutoPlay", null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return false;
        }
        btn_auto_play.SetActive(!is_switching_to_autoplay);
        btn_I_play.SetActive(is_switching_to_autoplay);
        return true;
    }

    /// <summary>
    /// Drops targets already passed and events queued while auto-play ran, and releases the
    /// auto-played missiles, so the player starts cleanly from the current moment.
    /// </summary>
    public void switch_to_I_play_pressed()
    {
        if (!setActive_AutoPlay_or_I_Play(is_switching_to_autoplay: false))
        {
            return;
        }
        clear_left_note_targets_till_current_time();
        m_midi_note_event_queue.Clear();
        release_all_flying_missiles();
        m_is_auto_play = false;
    }

    /// <summary>
    /// Ends the run for retry. It releases auto-played missiles, shows the retry panel and the
    /// prompt for the user's note naming, stops the metronome and track, and waits for C and E
    /// pressed together to retry.
    /// </summary>
    public void Stop_button_pressed()
    {
        m_game_stage = GameStage.WaitForRetry;
        m_debug_num_of_frames_after_start = 0;
        if (m_is_auto_play)
        {
            release_all_flying_missiles();
        }
        GuiManager.activate_game_panel("Retry_Panel");

        JAnimateAlphaJob.do_job(GameDataManager.get_gameobject_according_to_naming(m_press_C_and_E_to_retry_text, m_press_Do_and_Mi_to_retry_text), 1f, 0f, 0.2f);

        GuiManager.set_demo_mode(false);
        reset_timeLeft_spinner();
        hide_holdeIt_and_ReleaseKey_text();
        Metronome.StopMetronome();
        JPianoSounds.StopBgMusic();

        LeftPanel.wait_for_keys_pressed_event(do_retry_midi_shortcut_detected, The12NotesEnum.C, The12NotesEnum.E);
    }

    /// <summary>
    /// Marks the chord callback as handled before resetting the level.
    /// </summary>
    private void do_retry_midi_shortcut_detected()
    {
        LeftPanel.m_callback_was_called = true;
        Retry_button_pressed(is_auto_play: false);
    }

    /// <summary>
    /// Puts every standby missile at its parked offset from the piano and marks it ready,
    /// cancelling any recharge in progress.
    /// </summary>
    private void move_standBy_missiles_to_start_position()
    {
        foreach (KeyValuePair<int, GameObject> pair in m_keyNum_StandByMissile)
        {
            int key_num = pair.Key;
            GameObject standBy_missile = pair.Value;
            standBy_missile.transform.position = m_piano_gobj.transform.position + m_keyNum_StandByMissile_start_position[key_num];
            m_keyNum_IsStandByMissileReady[key_num] = true;
            standBy_missile.SetActive(GameDataManager.m_product_game_data.do_missiles);
        }
    }

    /// <summary>
    /// Shows the finger-number and thumb-under tips in any combination.
    /// </summary>
    public void set_tips_mode(Buttons_panel.ShowTipsText tips_mode)
    {
        switch (tips_mode)
        {
            case Buttons_panel.ShowTipsText.None:
                create_buildings.m_inferred_finger_numbers_parent.SetActive(false);
                create_buildings.m_ThumbUnder_tips_parent.SetActive(false);
                break;

            case Buttons_panel.ShowTipsText.ThumbUnder:

                create_buildings.m_inferred_finger_numbers_parent.SetActive(false);
                create_buildings.m_ThumbUnder_tips_parent.SetActive(true);
                break;

            case Buttons_panel.ShowTipsText.Fingers:

                create_buildings.m_inferred_finger_numbers_parent.SetActive(true);
                create_buildings.m_ThumbUnder_tips_parent.SetActive(false);
                break;

            case Buttons_panel.ShowTipsText.Both:

                create_buildings.m_inferred_finger_numbers_parent.SetActive(true);
                create_buildings.m_ThumbUnder_tips_parent.SetActive(true);
                break;
        }
    }

    public void set_notes_name_text(Buttons_panel.ShowNotesText show_notes_mode, NoteNaming note_naming)
    {
        if (m_all_notes == null)
        {
            return;
        }
        bool CDE_active = false;
        bool DoReMi_active = false;
        // The text options are bit flags. SheetMusic controls the notes, and Piano controls the
        // key labels.
        if ((show_notes_mode & Buttons_panel.ShowNotesText.SheetMusic) > 0)
        {
            if (note_naming == NoteNaming.CDE)
            {
                CDE_active = true;
            }
            else if (note_naming == NoteNaming.DoReMi)
            {
                DoReMi_active = true;
            }
        }
        foreach (JNoteData note_data in m_all_notes.Values)
        {
            if (note_data.text_CDE != null)
            {
                note_data.text_CDE.SetActive(CDE_active);
            }
            if (note_data.text_DoReMi != null)
            {
                note_data.text_DoReMi.SetActive(DoReMi_active);
            }
        }

        CDE_active = false;
        DoReMi_active = false;
        // Same rule for the key labels: the Piano flag with the chosen naming decides which label
        // set is visible.
        if ((show_notes_mode & Buttons_panel.ShowNotesText.Piano) > 0)
        {
            if (note_naming == NoteNaming.CDE)
            {
                CDE_active = true;
            }
            else if (note_naming == NoteNaming.DoReMi)
            {
                DoReMi_active = true;
            }
        }
        foreach (GameObject gobj in m_piano_keys_text_CDE_gobjs)
        {
            gobj.SetActive(CDE_active); 
        }
        foreach (GameObject gobj in m_piano_keys_text_DoReMi_gobjs)
        {
            gobj.SetActive(DoReMi_active);
        }
    }

    private int m_falling_hearts_debug_counter = 0;
    /// <summary>
    /// Reuses a pooled copy of the heart or creates one, places it on the original, moves it up a
    /// parent level so it can leave the life panel's layout, and launches it with a fast upward
    /// spin under strong gravity.
    /// </summary>
    public void animate_life_lost(GameObject orig_heart_gobj)
    {
        GameObject heart_gobj = null;
        if (m_gameobjects_pool.Count > 0)
        {
            heart_gobj = m_gameobjects_pool.Dequeue();
        }
        else
        {
            heart_gobj = GameObject.Instantiate(orig_heart_gobj);
        }

        if (heart_gobj == null)
        {
            return;
        }
        heart_gobj.SetActive(true);


        heart_gobj.transform.SetParent(orig_heart_gobj.transform.parent);
        Vector2 anchoredPos = JUtilities.get_anchored_position(orig_heart_gobj);
        JUtilities.set_anchored_position(heart_gobj, anchoredPos.x, anchoredPos.y);

        m_falling_hearts_debug_counter++;
        heart_gobj.name = "falling_heart_" + m_falling_hearts_debug_counter.ToString();
        heart_gobj.transform.SetParent(orig_heart_gobj.transform.parent.parent, true);
        heart_gobj.transform.localScale = orig_heart_gobj.transform.localScale;
        Rigidbody2D rigidBody = heart_gobj.GetComponent<Rigidbody2D>();
        if (rigidBody == null)
        {
            rigidBody = heart_gobj.AddComponent<Rigidbody2D>();
        }
        rigidBody.linearVelocity = new Vector2(200, 2000);
        rigidBody.angularVelocity = 720;
        rigidBody.mass = 1;
        rigidBody.gravityScale = 500;
        rigidBody.AddForce(new Vector2(-200, 0));
        rigidBody.linearDamping = 0;
        rigidBody.angularDamping = 0;

    }

    /// <summary>
    /// Hides a fallen heart and queues it for animate_life_lost to reuse.
    /// </summary>
    private void return_falling_heart_to_pool(object falling_heart_obj)
    {
        GameObject heart_gobj = (GameObject)falling_heart_obj;
        if (heart_gobj == null)
        {
            return;
        }

        heart_gobj.SetActive(false);
        m_gameobjects_pool.Enqueue(heart_gobj);
    }
    private Queue<GameObject> m_gameobjects_pool = new Queue<GameObject>();

    /////////////////debug//////////////////
    private const bool m_add_sphers_to_debug_bad_missiles = false;
}
