using Assets.Code;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Buttons_panel : MonoBehaviour
{
    [SerializeField] private GameObject m_btn_panel_gobj;
    [SerializeField] private GameObject m_forward_arrow_gobj;
    [SerializeField] private GameObject m_back_arrow_gobj;
    [SerializeField] private TMP_Text m_btn_CDE_DoReMi_text;
    [SerializeField] private TMP_Text m_btn_show_notes_text;
    [SerializeField] private TMP_Text m_btn_show_tips_text;
    [SerializeField] private Sprite m_no_staff_image;
    [SerializeField] private Sprite m_no_cleff_image;
    [SerializeField] private Sprite m_show_cleff_and_staff_image;
    [SerializeField] private GameObject m_show_staff_button_image;
    public ShowStaffElements m_show_staff = ShowStaffElements.ShowAll;

    private float m_panel_opened_y = -70.0f;
    private float m_panel_opened_x;
    private float m_panel_close_x = -382.0f;
    private float m_animation_time = 1.5f;
    private AnimationStage m_animation_stage = AnimationStage.Opened;
    private int count;

    public enum ShowNotesText
    {
        None,
        SheetMusic,
        Piano,
        Both
    }

    public enum ShowTipsText
    {
        None,
        Fingers,
        ThumbUnder,
        Both
    }

    public enum ShowStaffElements
    {
        None,
        ShowAll,
        HideClef,
        HideStaffAndClef
    }

    public static bool m_pause_piano_mouse_clicks = false;

    public static ShowNotesText m_show_note_text = ShowNotesText.Both;

    // this is a static variable so that after the scene was restarted we dont need to rebuild this page
    // and the setting will show the same tips as in the previous scene
    public static ShowTipsText m_show_tips_text = ShowTipsText.ThumbUnder;

    public static Buttons_panel Instance;

    private enum AnimationStage
    {
        Opening,
        Closing,
        Opened,
        Closed
    }

    /// <summary>
    /// Called when the object is initialized.
    /// Sets the static instance variable to the current instance of the script.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Called by Unity when the script instance is being loaded.
    /// Initializes the m_panel_opened_y variable based on the anchored position of the m_btn_panel_gobj GameObject.
    /// </summary>
    void Start()
    {
        var rectTransform = m_btn_panel_gobj.GetComponent<RectTransform>();
        m_panel_opened_y = rectTransform.anchoredPosition.y;
    }

    void OnEnable()
    {
        set_panel_at_opened_position();
        // The panel is first snapped to Opened, so this click always starts the slide toward the
        // closed x of -382; enabling the panel therefore shows it open and then animates it shut.
        panel_open_clicked();
    }

    private void set_panel_at_opened_position()
    {
        m_btn_panel_gobj.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_panel_opened_x, m_panel_opened_y);
        // Called directly to set the state without waiting for an animation; it also pauses piano
        // mouse clicks while the panel covers the keys.
        panel_is_opened(null);
    }

    /// <summary>
    /// Callback method that gets called when the panel is opened.
    /// Sets the state variables to indicate that the panel is opened.
    /// Shows the "back_arrow" GameObject and hides the "forward_arrow" GameObject.
    /// </summary>
    /// <param name="value">An optional parameter for future use.</param>
    void panel_is_opened(object value)
    {
        m_animation_stage = AnimationStage.Opened;
        // While the panel is open, mouse clicks on the piano are paused; panel_is_closed clears
        // the flag again.
        m_pause_piano_mouse_clicks = true;
        m_back_arrow_gobj.SetActive(true);
        m_forward_arrow_gobj.SetActive(false);
    }

    /// <summary>
    /// Callback method that gets called when the panel is closed.
    /// Sets the animation stage, updates variables and toggles the visibility of arrows.
    /// </summary>
    /// <param name="value">The parameter representing the value.</param>
    void panel_is_closed(object value)
    {
        m_animation_stage = AnimationStage.Closed;
        m_pause_piano_mouse_clicks = false;
        m_back_arrow_gobj.SetActive(false);
        m_forward_arrow_gobj.SetActive(true);
    }

    /// <summary>
    /// Handles the logic for opening and closing the panel when the open/close button is clicked.
    /// </summary>
    public void panel_open_clicked()
    {
        if (m_animation_stage == AnimationStage.Closed)
        {
            J_sound_manager.play_sound("DOOR_OPEN_25");

            // The stage stays Closed until the coroutine calls panel_is_opened; nothing here sets
            // Opening.
            StartCoroutine(JUtilities.animate_object_2D_position(m_btn_panel_gobj, m_animation_time, new Vector2(m_panel_opened_x, m_panel_opened_y), panel_is_opened));
            return;
        }

        if (m_animation_stage == AnimationStage.Opened)
        {
            J_sound_manager.play_sound("DOOR_OPEN_25");
            StartCoroutine(JUtilities.animate_object_2D_position(m_btn_panel_gobj, m_animation_time, new Vector2(m_panel_close_x, m_panel_opened_y), panel_is_closed));
            return;
        }
    }

    /// <summary>
    /// Closes the panel if it is currently opened.
    /// </summary>
    public void close_panel_if_opened()
    {
        // close panel only if it is opened
        if (m_animation_stage == AnimationStage.Closed)
            return;

        StartCoroutine(JUtilities.animate_object_2D_position(m_btn_panel_gobj, m_animation_time, new Vector2(m_panel_close_x, m_panel_opened_y), panel_is_closed));
    }

    /// <summary>
    /// Toggles between 'C,D,E' and 'Do,Re,Mi' modes for note naming.
    /// </summary>
    public void toggle_CDE_DoReMi()
    {
        J_sound_manager.do_mouse_click();

        // The button label names the mode a click would switch to, not the current one: after
        // selecting DoReMi it reads "C,D,E".
        if (GameDataManager.m_game_data.user_prefered_note_naming == (int)NoteNaming.CDE)
        {
            GameDataManager.m_game_data.user_prefered_note_naming = (int)NoteNaming.DoReMi;
            m_btn_CDE_DoReMi_text.text = "C,D,E";
        }
        else
        {
            GameDataManager.m_game_data.user_prefered_note_naming = (int)NoteNaming.CDE;
            m_btn_CDE_DoReMi_text.text = "Do,Re,Mi";
        }

        // The preference is saved before the piano labels are redrawn, so the stored value and the
        // displayed names stay in step.
        GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
        car.Instance.set_notes_name_text(m_show_note_text, (NoteNaming)GameDataManager.m_game_data.user_prefered_note_naming);
    }

    /// <summary>
    /// Toggles the metronome mode between different options and updates the UI accordingly.
    /// </summary>
    public void toggle_metronome_mode()
    {
        J_sound_manager.do_mouse_click();
        Assets.Code.Level_data level_data = GameDataManager.get_current_level();

        // Cycles Off, TillFirstNote, EntireSong and back to Off; the metronome only starts when
        // moving into a playing mode and stops only on return to Off.
        switch (GameDataManager.m_game_data.metronome_mode)
        {
            case MetronomeMode.Off:
                GameDataManager.m_game_data.metronome_mode = MetronomeMode.TillFirstNote;
                Metronome.PlayMetronome_if_not_already_playing();
                break;

            case MetronomeMode.TillFirstNote:
                GameDataManager.m_game_data.metronome_mode = MetronomeMode.EntireSong;
                Metronome.PlayMetronome_if_not_already_playing();
                break;

            case MetronomeMode.EntireSong:
                GameDataManager.m_game_data.metronome_mode = MetronomeMode.Off;
                Metronome.StopMetronome();
                break;
        }

        GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);

        car.Instance.set_metronome_button_color(GameDataManager.m_game_data.metronome_mode);
    }

    /// <summary>
    /// Toggles the background music on or off.
    /// </summary>
    public void toggle_BgMusic()
    {
        Assets.Code.Level_data level_data = GameDataManager.get_current_level();
        if (level_data == null)
            return;

        // Turning music on with no tracks gives the empty click and leaves the flag unchanged;
        // turning it off is always allowed.
        bool is_active = !level_data.bg_music_isActive;
        if (is_active == true)
            if (level_data.bg_music == null || level_data.bg_music.Length == 0)
            {
                J_sound_manager.do_empty_click_sound();
                return;
            }

        J_sound_manager.do_mouse_click();
        set_bg_music_IsActive(level_data, is_active);
    }

    /// <summary>
    /// Sets the active state of the background music for the specified level.
    /// </summary>
    /// <param name="level_data">The level data object.</param>
    /// <param name="is_active">The desired active state.</param>
    private void set_bg_music_IsActive(Assets.Code.Level_data level_data, bool is_active)
    {
        if (level_data == null)
            return;

        // The empty-track check repeats the caller's test so this method is also correct when
        // called with is_active true from elsewhere.
        if (is_active == true)
            if (level_data.bg_music == null || level_data.bg_music.Length == 0)
            {
                J_sound_manager.do_empty_click_sound();
                return;
            }
        level_data.bg_music_isActive = is_active;
        if (is_active == true)
            JPianoSounds.PlayBgMusic_if_not_already_playing();
        else
            JPianoSounds.StopBgMusic();

        // The track count goes to the button so its color can reflect both the on or off state and
        // whether alternate tracks exist.
        int number_of_BgMusics = get_level_number_of_BgMusics(level_data);

        car.Instance.set_BgMusic_button_color(level_data.bg_music_isActive, number_of_BgMusics);
    }

    /// <summary>
    /// Switches to the next metronome sound.
    /// </summary>
    /// <remarks>
    /// This method increments the metronome number, wrapping around to the first one, and updates the metronome sound and the UI.
    /// </remarks>
    public void toggle_metronome_sound()
    {
        J_sound_manager.do_mouse_click();
        // metronome_number is 1-based: with 3 sounds it steps 1, 2, 3, then wraps back to 1. With
        // one or no sound the click has no effect beyond its sound.
        int count = Metronome.get_number_of_metronomes();
        if (count <= 1)
            return;

        GameDataManager.m_game_data.metronome_number++;
        if (GameDataManager.m_game_data.metronome_number > count)
            GameDataManager.m_game_data.metronome_number = 1;

        GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);

        Metronome.change_metronome_sound(GameDataManager.m_game_data.metronome_number);
        car.Instance.set_metronome_number(GameDataManager.m_game_data.metronome_number);
        // During PlayMetronome or Started the timing is left as it is; otherwise, with a known
        // positive bpm, the metronome is put into TimeMode at that tempo.
        if (car.m_game_stage == car.GameStage.PlayMetronome ||
                car.m_game_stage == car.GameStage.Started)
            return;
        if (car.m_bpm > 0)
            Metronome.set_metronome_mode(Metronome.MetronomeTimingMethod.TimeMode, car.m_bpm);
    }

    /// <summary>
    /// Gets the number of background music files in a given Level_data object.
    /// </summary>
    /// <param name="level_data">The Level_data object.</param>
    /// <returns>The number of background music files.</returns>
    public static int get_level_number_of_BgMusics(Assets.Code.Level_data level_data)
    {
        if (level_data == null)
            return 0;

        if (level_data.bg_music == null)
            return 0;

        return level_data.bg_music.Length;
    }

    /// <summary>
    /// Toggles the background music sound.
    /// </summary>
    public void toggle_BgMusic_sound()
    {
        J_sound_manager.do_mouse_click();
        Assets.Code.Level_data level_data = GameDataManager.get_current_level();

        int count = get_level_number_of_BgMusics(level_data);
        if (count <= 1)
            return;

        // bg_music_index is 0-based: with 3 tracks it steps 0, 1, 2, 0. The IsSelected flags are
        // rewritten so exactly one track is marked, and the shown number is index + 1.
        level_data.bg_music_index++;
        if (level_data.bg_music_index >= count)
            level_data.bg_music_index = 0;
        for (int i = 0; i < level_data.bg_music.Length; i++)
        { level_data.bg_music[i].IsSelected = (i == level_data.bg_music_index); }

        Assets.Code.Audio_data aud = level_data.bg_music[level_data.bg_music_index];
        // The final argument true starts playback of the newly chosen track at once.
        set_bg_music(aud.Saved_Filename, aud.TrackBPM, aud.QuarterNoteOffset, aud.TrackVolume, aud.PianoVolume, aud.IsLoop, true);

        car.Instance.set_BgMusic_number(level_data.bg_music_index + 1);
    }

    /// <summary>
    /// Sets the background music track.
    /// </summary>
    /// <param name="audioFileName">The background music file name.</param>
    private void set_bg_music(string audioFileName, double bpm, double offset_in_quarters, int track_volume, int piano_volume, bool loop, bool play)
    {
        StartCoroutine(JPianoSounds.set_bg_music(audioFileName, bpm, offset_in_quarters, track_volume, piano_volume, loop, play));
    }

    /// <summary>
    /// Toggles the visibility of the notes text.
    /// </summary>
    public void Toggle_show_notes_text()
    {
        J_sound_manager.do_mouse_click();
        // Cycles Both, None, SheetMusic, Piano, Both; unlike the naming button, the label shows
        // the new state.
        if (m_show_note_text == ShowNotesText.Both)
        {
            m_show_note_text = ShowNotesText.None;
            m_btn_show_notes_text.text = "NO TEXT";
        }
        else if (m_show_note_text == ShowNotesText.None)
        {
            m_show_note_text = ShowNotesText.SheetMusic;
            m_btn_show_notes_text.text = "Sheet";
        }
        else if (m_show_note_text == ShowNotesText.SheetMusic)
        {
            m_show_note_text = ShowNotesText.Piano;
            m_btn_show_notes_text.text = "Piano";
        }
        else if (m_show_note_text == ShowNotesText.Piano)
        {
            m_show_note_text = ShowNotesText.Both;
            m_btn_show_notes_text.text = "Piano+ Sheet";
        }
        car.Instance.set_notes_name_text(m_show_note_text, (NoteNaming)GameDataManager.m_game_data.user_prefered_note_naming);
    }

    /// <summary>
    /// Toggles the visibility of the tips text.
    /// </summary>
    public void Toggle_show_tips_text()
    {
        J_sound_manager.do_mouse_click();
        if (m_show_tips_text == ShowTipsText.Both)
        {
            set_show_tips_text(ShowTipsText.None);
        }
        else if (m_show_tips_text == ShowTipsText.None)
        {
            set_show_tips_text(ShowTipsText.ThumbUnder);
        }
        else if (m_show_tips_text == ShowTipsText.ThumbUnder)
        {
            set_show_tips_text(ShowTipsText.Fingers);
        }
        else if (m_show_tips_text == ShowTipsText.Fingers)
        {
            set_show_tips_text(ShowTipsText.Both);
        }
    }

    /// <summary>
    /// Sets the visibility of the tips text.
    /// </summary>
    public void set_show_tips_text()
    {
        set_show_tips_text(m_show_tips_text);
    }

    /// <summary>
    /// Sets the show tips text mode and updates the corresponding UI elements.
    /// </summary>
    /// <param name="tip_mode">The tip mode to set.</param>
    public void set_show_tips_text(ShowTipsText tip_mode)
    {
        m_show_tips_text = tip_mode;
        if (tip_mode == ShowTipsText.None)
            m_btn_show_tips_text.text = "NO TIPS";
        else if (tip_mode == ShowTipsText.ThumbUnder)
            m_btn_show_tips_text.text = "Thumb Under";
        else if (tip_mode == ShowTipsText.Fingers)
            m_btn_show_tips_text.text = "Finger";
        else if (tip_mode == ShowTipsText.Both)
            m_btn_show_tips_text.text = "ALL TIPS";
        car.Instance.set_tips_mode(m_show_tips_text);
    }

    //Click event, the staff and clef are displayed in turn
    /// <summary>
    /// Toggles the visibility of the staff and clef.
    /// </summary>
    public void Toggle_show_hide_staff()
    {
        // Cycles ShowAll, HideClef, HideStaffAndClef, ShowAll; the None value is never reached
        // here and leaves the state unchanged if set.
        J_sound_manager.do_mouse_click();
        if (m_show_staff == ShowStaffElements.ShowAll)
        {
            m_show_staff = ShowStaffElements.HideClef;
            m_show_staff_button_image.GetComponent<Image>().sprite = m_no_cleff_image;
        }
        else if (m_show_staff == ShowStaffElements.HideClef)
        {
            m_show_staff = ShowStaffElements.HideStaffAndClef;
            m_show_staff_button_image.GetComponent<Image>().sprite = m_no_staff_image;
        }
        else if (m_show_staff == ShowStaffElements.HideStaffAndClef)
        {
            m_show_staff = ShowStaffElements.ShowAll;
            m_show_staff_button_image.GetComponent<Image>().sprite = m_show_cleff_and_staff_image;
        }

        create_buildings.Instance.show_staff_cleff_time_and_key_signature(m_show_staff);
    }
}
