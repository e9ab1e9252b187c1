/*
 * Slides the on-screen virtual piano and its radial controls between an opened and a closed
 * position, and relays calls from outside Unity to the PianoKeyboard. An AnimationStage field
 * guards the slide: open and close calls set a transitional stage, start a position coroutine, and
 * let the finish callback set Opened or Closed and swap the arrow buttons. On enable the piano is
 * snapped to one end and then animated to the other, based on whether MIDI is connected and the
 * platform is mobile. Each animation also flashes the MIDI-disconnected sign when no MIDI device
 * is connected.
 */
using System.Collections;
using UnityEngine;
using VirtualPiano;
using Assets;
using Assets.Code;
using static GameDataManager;
using System;
using static JUtilities;

public class PianoButtons : MonoBehaviour
{
    // Enum to track animation stages
    private enum AnimationStage
    {
        /// <summary>
        /// Opening and Closing mark a running animation; Opened and Closed are the resting stages.
        /// </summary>
        Opening,
        Closing,
        Opened,
        Closed
    }


    [SerializeField] private GameObject m_virtual_piano_gobj;
    [SerializeField] private GameObject m_radials_gobj;
    [SerializeField] private GameObject m_up_arrow_gobj;
    [SerializeField] private GameObject m_down_arrow_gobj;
    private AnimationStage m_animation_stage = AnimationStage.Opened;

    /// <summary>
    /// The x position never changes; only y moves, from 2 when opened to -64 when closed.
    /// </summary>
    private float m_piano_opened_x = 66;
    private float m_piano_opened_y = 2;
    private float m_piano_closed_y = -64;
    private float m_animation_time = 1.5f;

    public static PianoButtons Instance;
    private int count = 0;

    private void Awake()
    {
        // The last instance to run Awake is the one that Instance holds.
        Instance = this;
    }
    void Start()
    {
    }

    private void OnEnable()
    {
        // On desktop, or with MIDI connected, the piano starts open and slides shut. Otherwise it
        // starts shut and slides open. Both animate calls return early outside the MainGame GUI,
        // which leaves the piano at the snapped position.
        if (LeftPanel.is_midi_connected() || !JUtilities.is_mobile_platform())
        {
            set_piano_at_opened_position();
            close_piano_if_opened();
        } else
        {
            set_piano_at_closed_position();
            open_piano();
        }
    }


    private void set_piano_at_opened_position()
    {
        // Set initial position
        m_virtual_piano_gobj.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(m_piano_opened_x, m_piano_opened_y);
        // Calls the finish callback directly so the stage and arrows match the snapped position
        // without running an animation.
        piano_is_opened(null);
    }
    private void set_piano_at_closed_position()
    {
        // Set initial position
        m_virtual_piano_gobj.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(m_piano_opened_x, m_piano_closed_y);
        piano_is_closed(null);
    }

    /// <summary>
    /// The object parameter matches the finish-callback signature of animate_object_2D_position and
    /// is not used.
    /// </summary>
    private void piano_is_opened(object state)
    {
        m_animation_stage = AnimationStage.Opened;
        // The down arrow shows while the piano is open and the up arrow while it is closed.
        m_down_arrow_gobj.SetActive(true);
        m_up_arrow_gobj.SetActive(false);
    }

    private void piano_is_closed(object state)
    {
        m_animation_stage = AnimationStage.Closed;
        m_down_arrow_gobj.SetActive(false);
        m_up_arrow_gobj.SetActive(true);
    }

    public void toggle_piano_open_close()
    {
        if (LevelManager.m_GUI_currently_visible != LevelManager.GuiType.MainGame)
            return;

        // Clicks that arrive while the stage is Opening or Closing fall through and are ignored.
        if (m_animation_stage == AnimationStage.Closed)
        {
            open_piano();
        }
        else if (m_animation_stage == AnimationStage.Opened)
        {
            close_piano_if_opened();
        }
        else
        {
            // do not allow button clicks during animation
        }
    }

    public void open_piano()
    {
        if (LevelManager.m_GUI_currently_visible != LevelManager.GuiType.MainGame)
            return;

        if (m_animation_stage == AnimationStage.Opened)
            return;
        // The stage is set before the coroutine starts, and it becomes Opened only when
        // piano_is_opened runs at the end of the animation.
        m_animation_stage = AnimationStage.Opening;
        StartCoroutine(animate_object_2D_position(
            m_virtual_piano_gobj,
            m_animation_time, 
            new Vector2(m_piano_opened_x, m_piano_opened_y),
            piano_is_opened
            ));
        set_midi_disconnected_sign_color_effect();

        // While the piano is open, the radials sit at y 70 and shrink to 0.4 scale.
        move_radials(m_radials_gobj, 70, 0.4f);
    }

    public void close_piano_if_opened()
    {
        if (LevelManager.m_GUI_currently_visible != LevelManager.GuiType.MainGame)
            return;

        // Only the Closed stage stops this call.
        if (m_animation_stage == AnimationStage.Closed)
            return;
        m_animation_stage = AnimationStage.Closing;
        StartCoroutine(animate_object_2D_position(
            m_virtual_piano_gobj,
            m_animation_time,
            new Vector2(m_piano_opened_x, m_piano_closed_y),
            piano_is_closed
            ));
        set_midi_disconnected_sign_color_effect();

        // On close, the radials drop to y 0 and grow to 0.8 scale, in the same time as the piano
        // slide.
        move_radials(m_radials_gobj, 0, 0.8f);
    }

    private void move_radials(
        GameObject radials_gobj,
        int target_y,
        float target_size_factor
    )
    {
        // The x position stays at 70 and the scale is uniform on all three axes. No callback runs
        // at the end.
        StartCoroutine(JUtilities.animate_object_2D_position_and_scale(
            radials_gobj,
            m_animation_time,
            new Vector2(70, target_y), // target position
            new Vector3(target_size_factor, target_size_factor, target_size_factor), // target size
            null,
            null    // no after finish function
        ));
    }
    // ========= Piano Disconnected Effect ===========
    private IEnumerator m_piano_disconnected_sign_set_white_coroutine = null;
    /// <summary>
    /// Sets the MIDI-disconnected sign red and fades it back to white over 0.5 s. Each open or
    /// close calls this, so repeated toggles restart the flash.
    /// </summary>
    private void set_midi_disconnected_sign_color_effect()
    {
        if (LeftPanel.is_midi_connected())
            return;     // piano is already connected, no need for the effect.

        // stop previous set color coroutines like in a flicker effect.
        if (m_piano_disconnected_sign_set_white_coroutine != null)
        {
            // Stopping the pending fade keeps an older coroutine from fighting the new one over
            // the sign's color. The IEnumerator is stored so that it can be stopped here.
            StopCoroutine(m_piano_disconnected_sign_set_white_coroutine);
            m_piano_disconnected_sign_set_white_coroutine = null;
        }

        JUtilities.set_object_image_color(LeftPanel.Instance.m_midi_disconnected_sign, Color.red);

        m_piano_disconnected_sign_set_white_coroutine =
        JUtilities.animate_object_image_color(
            LeftPanel.Instance.m_midi_disconnected_sign,
            0.5f,
            Color.white
            );
        StartCoroutine(m_piano_disconnected_sign_set_white_coroutine);
    }

    // ============== Called from Javascript ================
    public void set_piano_key_names(NoteNaming noteNaming)
    {
        // The enum is cast by its underlying value, so both NoteNaming types must keep matching
        // numbering.
        PianoKeyboard.Instance.set_piano_key_names((PianoKeyboard.NoteNaming)noteNaming);
    }

    public void highlight_C_to_start()
    {
        PianoKeyboard.Instance.HighlightStartingKey();
    }
    public void stop_highlight_C_to_start()
    {
        PianoKeyboard.Instance.StopHighlightingStartingKey();
    }

    public void simulate_virtual_piano_key_pressed(int midi_number)
    {
        // Moves the visible key without raising the keyboard's press event, so no note event is
        // produced for the simulated press.
        PianoKeyboard.Instance.PressKey_without_creating_an_event(midi_number);
    }   
    public void simulate_virtual_piano_key_released(int midi_number)
    {
        PianoKeyboard.Instance.ReleaseKey_without_creating_an_event(midi_number);
    }
}
