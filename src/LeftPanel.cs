using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using Assets.Code;

public class LeftPanel : MonoBehaviour
{
    public GameObject m_midi_connected_sign;
    public GameObject m_midi_disconnected_sign;

    public GameObject m_sound_on_when_connected_sign;
    public GameObject m_sound_off_when_connected_sign;

    public GameObject m_lightbulb;
    public GameObject m_title_panel;

    public GameObject m_pro_version;

    [SerializeField]
    private TMP_Text m_press_C_and_E_to_continue;

    public GameObject m_velocity_slider;
    public double m_seconds_to_zero_slider = 0.4;
    DateTime m_time_last_key_pressed = DateTime.UtcNow;
    int m_last_key_pressed_velocity = 0;
    int m_last_slider_set_velocity = 0;

    Color m_last_color_for_piano_sign = Color.white;

    public static LeftPanel Instance = null;
    public static string m_last_connected_deviceName = null;
    
    //for exemple used when recieved first midi dump event - when plugging in the keyboard
    public static System.Nullable<bool> m_last_midi_connection_registered = null;

    //reflect the connection state
    public static System.Nullable<bool> m_current_connection_state = null;

    //the midi keys that are currently pressed on the keyboard
    public static HashSet<int> m_currently_midi_keys_pressed = new HashSet<int>(256);

    //the midi key midi number  reflect the last key that was pressed on the keyboard
    public static int m_last_midi_note_registered = -1;

    //is that last key pressed an ON event? or an Off event?
    //note that it is possible that more than one key that was pressed - so this variable is last key only
    public static bool m_last_midi_note_registered_is_on_event = true;

    //the midi key midi number that was handled to make the left panel light effects
    //Note: there is no need to render effect to all keys that were registered , only last key is enough
    public static int m_last_midi_note_handled_for_colors = -1;

    //is the last key handled an ON event? or off event?
    public static bool m_last_midi_note_handled_for_colors_is_on_event = true;

    static int m_number_of_piano_keys_pressed = 0; //number of keys currently pressed - used cor colors only
    int m_seconds_to_wait_till_making_piano_sign_white = 2; //We want All keys off for 2 seconds before turning piano_sign icon to white
    static DateTime m_last_time_piano_had_no_keys_pressed = DateTime.MinValue; //time we saw that all keys on the piano was released

    IEnumerator m_piano_connected_sign_set_white_coroutine = null; //enable us to stop it in the middle of the run

    //Event we are waiting for key_pressed
    static The12NotesEnum[] m_event_note_waiting_for_pressed_event = null;
   
    //will become true on the next key pressed event if all keys are not empty
    private static bool m_event_is_natural_state_occured = false;
       
    //will become true when keys that we are waiting for will get pressed when m_event_callback is not set
    static bool m_event_keys_pressed_occured = false;
    
    //called when the keys that we are waiting for get pressed
    static Action m_event_callback = null;

    //this variable is set when the m_event_callback was used and does allow the caller to know if the event_callback was called
    public static bool m_callback_was_called = false;

    public int m_num_of_attemts_to_connect = 0;

    public int m_num_of_PianoPatrol_app_instances = 0;
    bool m_did_we_showed_other_app_is_usuing_the_midiport = false;
    bool m_did_we_showed_midi_connection_error = false;
    
    IEnumerator m_lightBulb_coroutine;

    void Awake()
    {
        Instance = this;

        //Destroy any popup from the main menu scene before switching to main game scene - when the user pressed take me back to main game button - destroy any leftover popups
        var alertCanvas = gameObject.transform.parent.gameObject;
        JUtilities.activate_and_deactivate_gobj(alertCanvas, "MessageBox");
        JUtilities.activate_and_deactivate_gobj(alertCanvas, "Tooltip_White");        
    }

    void Start()
    {
        m_midi_connected_sign.SetActive(false);
        m_velocity_slider.SetActive(false);

        m_midi_disconnected_sign.SetActive(true);

        m_sound_on_when_connected_sign.SetActive(true);
        m_sound_off_when_connected_sign.SetActive(false);

        m_num_of_PianoPatrol_app_instances = JUtilities.get_number_of_application_instances_currently_running("PianoPatrol2");

        // Two or more running instances, including this one, mean another copy is active. The box
        // exits the application when closed.
        if (m_num_of_PianoPatrol_app_instances >= 2)
        {
            MessageBox.Show("PianoPatrol is already running", "Another instance of PianoPatrol is currently running. Only one instance can run at a time.", exit_application);
            return;
        }
    }

    void exit_application(int not_in_use)
    {
        car.exit_application();
    }

    void Update()
    {
        //Handle event related to wait_for_keys_pressed_event()
        catch_midi_keyboard_keys_pressed_event();

        reduce_velocity_slider();

        if (m_midi_connected_sign.activeSelf == true)
            update_midi_connected_sign_colors();
        
        warn_if_midi_port_is_blocked_by_another_app();

        // The connection state is registered from MIDI callbacks and only applied here, once per
        // change, on the main thread.
        if (m_current_connection_state == m_last_midi_connection_registered)
            return;
        else
        {
            {
                m_current_connection_state = m_last_midi_connection_registered;
                show_midi_connection_status(m_last_midi_connection_registered);
                if (m_current_connection_state == true)
                {
                    show_press_C_and_E_text();
                }
                else
                {
                    show_press_C_and_E_text(false);
                }

            }
            return;
        }
    }

    public static void show_pro_version(bool show)
    {
        if (Instance == null) return;
        Instance.m_pro_version.SetActive(show);
    }

    public static void show_press_C_and_E_text(bool show)
    {
        if (Instance == null) return;
        var textbox = Instance.m_press_C_and_E_to_continue;
        if (show == false)
        {
            textbox.gameObject.SetActive(false);
            return;
        }

        if (GameDataManager.get_user_note_naming() == NoteNaming.DoReMi)
            textbox.text = "Do + Mi to continue";
        else
            textbox.text = "C + E to continue";


        textbox.gameObject.SetActive(true);
        // The prompt is not a raycast target, so it does not block clicks on controls beneath it.
        textbox.raycastTarget = false;
    }

    public static void show_press_C_and_E_text()
    {
        // The prompt is shown only while connected, and then only at the fireworks stage or on the
        // panels.
        if (m_current_connection_state != true)
        {
            show_press_C_and_E_text(false);
            return;
        }

        if (car.m_game_stage == car.GameStage.FireWorks)
        {
            show_press_C_and_E_text(true);
            return;
        }

        if (LevelManager.m_GUI_currently_visible == LevelManager.GuiType.Panels
            )
            show_press_C_and_E_text(true);
        else
            show_press_C_and_E_text(false);
        return;
    }

    private void reduce_velocity_slider()
    {
        // Zero means no fade is running, so the slider is not rewritten every frame.
        if (m_last_slider_set_velocity == 0)
        {
            return;
        }

        double seconds_since_key_was_pressed = DateTime.UtcNow.Subtract(m_time_last_key_pressed).TotalSeconds;

        // Once the fade time has passed, the slider is set to exactly zero, and the zero value
        // makes the next frames return early.
        if (seconds_since_key_was_pressed >= m_seconds_to_zero_slider)
        {
            JUtilities.set_slider_values(m_velocity_slider, 0);
            m_last_slider_set_velocity = 0;
            return;
        }

        // The slider falls linearly from the last velocity to zero over m_seconds_to_zero_slider.
        // Example: velocity 100, 0.1 s elapsed of 0.4 s gives round(0.75 * 100) = 75.
        int new_slider_velocity = (int)Math.Round((1 - seconds_since_key_was_pressed / m_seconds_to_zero_slider) * m_last_key_pressed_velocity);

        // Clamped to the 0..127 MIDI velocity range, so a negative duration or an out-of-range
        // velocity cannot push the slider outside it.
        if (new_slider_velocity < 0)
            new_slider_velocity = 0;
        if (new_slider_velocity > 127)
            new_slider_velocity = 127;


        JUtilities.set_slider_values(m_velocity_slider, new_slider_velocity);
        m_last_slider_set_velocity = new_slider_velocity;
    }

    /// <summary>
    ///the midi port can also be blocked by virtual midi cable app in this case the user need to repair the virtual cable driver application, or to 
    ///restart the computer
    /// </summary>
    private void warn_if_midi_port_is_blocked_by_another_app()
    {
        if (jp.kshoji.unity.midi.win32.MidiPlugin.JJ_midiError == null)
            return;

        if (is_midi_connected() == true)
            return;

        // Each warning is shown at most once per panel instance. Once both have been shown, the
        // checks are skipped.
        if (m_did_we_showed_midi_connection_error == true && m_did_we_showed_other_app_is_usuing_the_midiport == true)
            return;

        // A second instance has already shown its own message and is exiting, so no port warning
        // is stacked on top.
        if (m_num_of_PianoPatrol_app_instances >= 2)
        {
            //initiated as MessageBox yet blocking the other instances immediatly before MessageBox will be shown            
            return;
        }

        // A blocked port takes priority. The generic error box is then marked as shown too, so the
        // two boxes never both appear.
        if (jp.kshoji.unity.midi.win32.MidiPlugin.JJ_midi_port_used_by_another_app == true && m_did_we_showed_other_app_is_usuing_the_midiport == false)
        {
            m_did_we_showed_midi_connection_error = true;
            m_did_we_showed_other_app_is_usuing_the_midiport = true;

            var os = "device/PC";
            if (JUtilities.is_android_platform() == true)
                os = "phone/tablet";

            MessageBox.Show("Midi port is used by another app", "Another application or website/browser is using the midi port. Close any application or website that might be using the MIDI port.\r\nTry also to disconnect and reconnect the midi keyboard USB cable. Try to connect to a different USB port. Repeat connecting and disconnecting several times.\r\n\r\nIf closing other apps didnt help nor connecting/disconnecting the midi keyboard usb cable then restarting your " + os + " should resolve the issue.");
        }
        else if (m_did_we_showed_midi_connection_error == false)
        {
            m_did_we_showed_midi_connection_error = true;

            MessageBox.Show("Failed to access the midi port", "The following error was received while trying to initialize the midi port: " + jp.kshoji.unity.midi.win32.MidiPlugin.JJ_midiError);
        }
    }

    /// <summary> 
    /// do a simple internet check at start
    /// </summary>
    public void check_internet_connection(string website_to_test, Action no_connection_func, Action good_connection_func)
    {
        // With no network at all, the failure callback is used at once. A null website skips the
        // HTTP probe and reports success on reachability alone.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            no_connection_func?.Invoke();
            return;
        }
        else
            if (website_to_test == null)
        {
            good_connection_func?.Invoke();
            return;
        }

        StartCoroutine(checkInternetConnection(website_to_test, no_connection_func, good_connection_func));
    }

    static IEnumerator checkInternetConnection(string website_to_site, Action no_connection_func, Action good_connection_func)
    {
        WWW www = new WWW(website_to_site);
        yield return www;
        // Any request error, such as DNS failure, timeout or an HTTP error status, is reported as
        // no connection.
        if (www.error != null)
        {
            no_connection_func?.Invoke();
        }
        else
            good_connection_func?.Invoke();
    }

    public static bool is_midi_connected()
    {
        if (m_current_connection_state == true)
            return true;
        else return false;
    }

    /// <summary>
    /// we wont allow connecting other midi device as it might case problems with switching key numbers
    /// </summary>
    public static void register_midi_connection_status(bool is_connected, string device_name)
    {
        m_last_connected_deviceName = device_name;
                
        m_last_midi_connection_registered = is_connected;

        JLogger.Instance.JDebug_Log(string.Format("register_midi_connection_status() is_connected={0}", is_connected));
    }


    /// <summary> 
    /// store the values for both numbers so that we can light the icon
    /// </summary>
    /// <param name="midi_num"></param>
    /// <param name="is_ON_event"></param>
    /// <param name="velocity"></param>
    public static void received_note_on_or_off_from_midi(int midi_num, bool is_ON_event, int velocity)
    {
        store_last_keypressed_on_piano(midi_num, is_ON_event);
        // Instance is dereferenced without a null check, so this must not be called before Awake
        // has run.
        Instance.set_slider_position(is_ON_event, velocity);

        // A note event also proves the keyboard is connected, so the first note marks the
        // connection even if no connection callback came.
        if (m_last_midi_connection_registered == true) //if midi is already connected - dont do continue
            return;

        m_last_midi_connection_registered = true;

        JLogger.Instance.JDebug_Log("Activiting midi is connected based on note on/off event");
    }

    private void set_slider_position(bool is_ON_event, int velocity)
    {
        // Only note-on moves the slider. A note-off leaves the fade running.
        if (is_ON_event == false) //ignore NOTE OFF events
            return;

        // During a started game the slider is driven only by
        // set_slider_position_for_inGame_key_pressed, so the two setters never overlap.
        if (car.m_game_stage == car.GameStage.Started) //if game has started, set the velocity by using set_slider_position_for_inGame_key_pressed()
            return;

        JUtilities.set_slider_values(m_velocity_slider, velocity);
        m_last_slider_set_velocity = velocity;

        m_time_last_key_pressed = DateTime.UtcNow;
        m_last_key_pressed_velocity = velocity;

        // Restores the default fade duration, which an in-game press may have changed.
        m_seconds_to_zero_slider = 0.4;
    }

    public void set_slider_position_for_inGame_key_pressed(int velocity, double duration_to_zero)
    {
        if (car.m_game_stage != car.GameStage.Started) //if game has not started, the velocity is set by set_slider_position()
            return;

        JUtilities.set_slider_values(m_velocity_slider, velocity);
        m_last_slider_set_velocity = velocity;

        m_time_last_key_pressed = DateTime.UtcNow;
        m_last_key_pressed_velocity = velocity;

        m_seconds_to_zero_slider = duration_to_zero;   
    }

    /// <summary>
    /// initialize variables so that the next wait_for_keys_pressed_event() will start fresh
    /// </summary>
    public static void reset_wait_for_keys_pressed_event(string debug_caller)
    {
        m_event_note_waiting_for_pressed_event = null;
        m_event_is_natural_state_occured = false;
        m_event_keys_pressed_occured = false;
        m_event_callback = null;
        m_callback_was_called = false;
    }

    public static bool is_WaitKeysPressed_callback_registered(Action event_callback)
    {
        return m_event_callback == event_callback;
    }

    /// <summary>
    /// sets a custom waiting for an event that requires the player to press a specific key sequence such as C and E
    /// </summary>
    public static void wait_for_keys_pressed_event(Action event_callback, params The12NotesEnum[] notes)
    {
        reset_wait_for_keys_pressed_event("wait_for_keys_pressed_event()");

        m_event_note_waiting_for_pressed_event = notes;
        // A null note list leaves the wait cleared, so no callback is stored and the per-frame
        // catch does nothing.
        if (notes == null)
            return;

        m_event_callback = event_callback;

        // If the keys are not held right now, the wait is armed immediately. Otherwise the catch
        // waits for them to be released first.
        if (!are_all_keys_currently_pressed(true, notes)) //next time we will see that all keys are pressed , we will get an event
            m_event_is_natural_state_occured = true;
    }

    /// <summary>
    /// event that occurs once per press_C_and_E press. it is reset at the time it is reported.
    /// </summary>
    public static bool has_keys_pressed_event_occured()
    {
        // One-shot flag: reading it as true also clears the whole wait, so a second call returns
        // false until a new event occurs.
        if (m_event_keys_pressed_occured == false)
            return false;

        reset_wait_for_keys_pressed_event("has_keys_pressed_event_occured()");
        return true;
    }

    /// <summary>
    /// the purpose of this function is to catch events that happen when both C and E are pressed and to call the registered callback.
    /// </summary>
    private void catch_midi_keyboard_keys_pressed_event()
    {
        if (m_event_note_waiting_for_pressed_event == null)
            return;


        bool keys_currently_pressed = are_all_keys_currently_pressed(true, m_event_note_waiting_for_pressed_event);

        // The wait is armed only after the awaited keys have been seen released. Keys already held
        // when the wait was registered do not fire the event at once; they must be released and
        // pressed again.
        if (m_event_is_natural_state_occured == false)
        {
            if (keys_currently_pressed == true)
                return; //we need to wait for the p_keys to become released before we have an event, otherwise we will have an event on all button pressed

            m_event_is_natural_state_occured = true;
            return;
        }

        //Here if We will wait for keys to become pressed, but they are not currently pressed
        if (keys_currently_pressed == false)
            return;
        
        //events reaches here only when all keys selected in wait_for_keys_pressed_event() are pressed and no other key is pressed except them

        if (m_event_callback != null) //should not be null in current version but just in case
        {
            // Cleared before the callback so that only a callback setting it during this call
            // counts. If the callback leaves it false, the wait stays registered and fires again
            // on every frame the keys stay held.
            m_callback_was_called = false;
            m_event_callback.Invoke(); //report on event callback only in case that the player had pressed C and E (must  stop call it or it will keep recursively being called)
            if (m_callback_was_called == true) //reset only if the m_event_callback was used
                reset_wait_for_keys_pressed_event("Event occured");
            return;
        }

        //should not reach here in the current version but just in case set the m_event_keys_pressed_occured variable
        m_event_keys_pressed_occured = true;
    }

    /// <summary>
    /// returns true if all midi_numbers are currently pressed , ignores the other pressed keys
    /// </summary>
    /// <param name="and_no_other_keys">if set, return false if there are more keys pressed than those in the midi_numbers list</param>
    /// <param name="midi_numbers">A list of midi note numbers</param>
    /// <returns></returns>
    public static bool are_keys_currently_pressed(bool and_no_other_keys, params int[] midi_numbers)
    {
        // With and_no_other_keys, the count must match exactly. Holding C, E and G fails a C+E
        // check even though C and E are both held.
        if (and_no_other_keys && midi_numbers.Length != m_currently_midi_keys_pressed.Count) //or a different number of keys are currently pressed
            return false;

        foreach (int midi_num in midi_numbers)
        {
            if (!m_currently_midi_keys_pressed.Contains(midi_num))
                return false;
        }

        return true;
    }

    /// <summary>
    /// returns true if all The12NotesEnums are currently pressed and no other keys are pressed
    /// </summary>
    /// <param name="force_same_octave">
    /// important when the song has chords that they are all from the same octave.
    /// Make sure to check the force_same_octave flag if you are dealing with 5 keys notes, or with chord notes.
    /// </param>
    /// <param name="notes">The notes to check</param>
    /// <returns></returns>
    public static bool are_all_keys_currently_pressed(bool force_same_octave, params The12NotesEnum[] notes)
    {
        if (force_same_octave == false)
            return are_keys_currently_pressed(true, notes);


        if (!are_all_keys_pressed_from_the_same_octave())
            return false;

        return are_keys_currently_pressed(true, notes);
    }

    private static bool are_all_keys_pressed_from_the_same_octave()
    {
        // With no keys held this returns false, which also makes the same-octave check of
        // are_all_keys_currently_pressed false on an empty keyboard.
        if ((m_currently_midi_keys_pressed.Count() == 0))
            return false;

        // Octave groups are plain blocks of 12 MIDI numbers. MIDI 59 (octave 4) and 60 (octave 5)
        // are adjacent keys, yet they count as different octaves.
        int octave_first_key = m_currently_midi_keys_pressed.First() / 12;
        //get the octaves of all keys pressed, and if not in the same octave return false
        foreach (int midi_num in m_currently_midi_keys_pressed)
        {
            int octave_next_key = midi_num / 12;
            if (octave_next_key != octave_first_key)
                return false;
        }

        return true;
    }
                
    /// <summary>
    /// return true if all note_The12NotesEnums are currently pressed , regardless of the octaves of the pressed keys
    /// </summary>
    /// <param name="and_no_other_keys">if set, return false if there are more keys pressed than those in the midi_numbers list</param>
    /// <param name="notes">The notes to check (notes corresponds to an midi number)</param>
    /// <returns></returns>
    public static bool are_keys_currently_pressed(bool and_no_other_keys, params The12NotesEnum[] notes)
    {
        // Counts pressed MIDI keys, not pitch classes. C3 and C4 together count as two keys, so a
        // single-note check fails while both are held.
        if (and_no_other_keys && notes.Length != m_currently_midi_keys_pressed.Count) //or a different number of keys are currently pressed
            return false;

        foreach (The12NotesEnum note in notes)
        {
            if (!is_midi_key_currently_pressed(note))
                return false;
        }

        return true;
    }

    /// <summary>
    /// how many pressed keys are there now
    /// </summary>
    public static int get_number_of_midi_keys_currently_pressed()
    {
        return m_currently_midi_keys_pressed.Count;
    }

    public static bool is_midi_key_currently_pressed(The12NotesEnum note)
    {
        int note_as_int = (int)note;

        foreach (int midi_num in m_currently_midi_keys_pressed)
        {
            // Matches by pitch class only: MIDI 60 and 72 both give 0 after modulo 12, so any
            // octave satisfies the note.
            if (midi_num % 12 == note_as_int)
                return true;
        }

        return false;
    }

    public static string get_currently_pressed_keys()
    {
        return string.Join(",", m_currently_midi_keys_pressed);
    }


    public static bool is_midi_key_currently_pressed(int midi_num)
    {
        return m_currently_midi_keys_pressed.Contains(midi_num);
    }

    /// <summary>
    /// This function springs to life when there is a change in the status of a midi key
    /// It keeps the set of pressed keys, the last key registered and the number of keys currently pressed
    /// </summary>
    private static void store_last_keypressed_on_piano(int midi_num, bool is_ON_event)
    {
        // The set ignores a repeated note-on and a note-off for a key not held, while the counter
        // below still moves on each event. The two can therefore disagree.
        if (is_ON_event == true)
            m_currently_midi_keys_pressed.Add(midi_num);
        else //(is_ON_event == false)
            m_currently_midi_keys_pressed.Remove(midi_num);


        m_last_midi_note_registered = midi_num;
        m_last_midi_note_registered_is_on_event = is_ON_event;

        if (is_ON_event == true)
            m_number_of_piano_keys_pressed++;
        else
            m_number_of_piano_keys_pressed--;

        // MinValue marks keys as held. Any other value is the moment the counter reached zero,
        // which starts the wait before the icon turns white.
        if (m_number_of_piano_keys_pressed == 0)
            m_last_time_piano_had_no_keys_pressed = DateTime.UtcNow;
        else
            m_last_time_piano_had_no_keys_pressed = DateTime.MinValue;  //There are keys on the piano pressed right now
    }

    private void update_midi_connected_sign_colors()
    {
        // Only the most recent event is rendered. If several notes arrive between frames, only the
        // last one changes the colour.
        if (m_last_midi_note_handled_for_colors != m_last_midi_note_registered ||
            m_last_midi_note_handled_for_colors_is_on_event != m_last_midi_note_registered_is_on_event
            )
        {
            m_last_midi_note_handled_for_colors = m_last_midi_note_registered;
            m_last_midi_note_handled_for_colors_is_on_event = m_last_midi_note_registered_is_on_event;

            set_light_effect(m_last_midi_note_registered, m_last_midi_note_registered_is_on_event);
        }


        // The icon fades to white only after the counter has stayed at zero for
        // m_seconds_to_wait_till_making_piano_sign_white seconds. The coroutine null check stops a
        // new fade from starting on every frame.
        if (m_last_time_piano_had_no_keys_pressed != DateTime.MinValue) //all keys on piano are depressed right now
            if (m_piano_connected_sign_set_white_coroutine == null) //there are no already active coroutines 
                if (DateTime.UtcNow.Subtract(m_last_time_piano_had_no_keys_pressed).TotalSeconds >= m_seconds_to_wait_till_making_piano_sign_white) //enough time had pass since all keys on piano are depressed
                {
                    m_piano_connected_sign_set_white_coroutine = JUtilities.animate_object_image_color(m_midi_connected_sign, 2f, Color.white);
                    StartCoroutine(m_piano_connected_sign_set_white_coroutine);
                }
    }

    /// <summary>
    /// Set the piano sign color to the color of the pressed note, or to a darkened last color when all keys are released
    /// </summary>
    private void set_light_effect(int midi_num, bool is_ON_event)
    {
        Color new_picture_color;
        if (!is_ON_event) //after releasing the key, any last key will have the same colors at left panel
        {
            // A release recolours the icon only when no keys remain held, so releasing one key of
            // a chord keeps the colour of the last pressed key.
            if (m_number_of_piano_keys_pressed > 0) //there are still some keys pressed down on the piano - dont change left panel color to match the depressed key color
                return;

            // Halves the RGB of the last pressed colour. Alpha is then restored to 1, because
            // dividing the Color also halves alpha.
            new_picture_color = m_last_color_for_piano_sign / 2f;
            new_picture_color.a = 1;
        }
        else
        {
            new_picture_color = JMusic.get_color_for_midi_note(midi_num);
            m_last_color_for_piano_sign = new_picture_color;
        }

        //in case set_light_effect is called before the animation finished
        if (m_piano_connected_sign_set_white_coroutine != null)
        {
            StopCoroutine(m_piano_connected_sign_set_white_coroutine);
            m_piano_connected_sign_set_white_coroutine = null;
        }

        JUtilities.set_object_image_color(m_midi_connected_sign, new_picture_color);
    }

    private void set_light_effect_with_light_animation(int midi_num, bool is_ON_event)
    {
        int midi_note = midi_num % 12;
        (byte r, byte g, byte b) = JMusic.m_12notes_colors[midi_note];

        float animation_time_seconds = 0.5f;
        float div_number = 255;
        // A release uses a dimmer colour (division by 512 instead of 255, about half brightness)
        // and a longer fade of 2 s instead of 0.5 s.
        if (!is_ON_event)
        {
            div_number = 512;
            animation_time_seconds = 2;
        }
        float red = r / div_number;
        float green = g / div_number;
        float blue = b / div_number;

        var new_color = new Color(red, green, blue);

        //in case set_light_effect is called before the animation finished
        if (m_lightBulb_coroutine != null)
            StopCoroutine(m_lightBulb_coroutine);

        m_lightBulb_coroutine = JUtilities.animate_object_image_color(m_lightbulb, animation_time_seconds, new_color);
        StartCoroutine(m_lightBulb_coroutine);

        //in case set_light_effect is called before the animation finished
        if (m_piano_connected_sign_set_white_coroutine != null)
            StopCoroutine(m_piano_connected_sign_set_white_coroutine);

        JUtilities.set_object_image_color(m_midi_connected_sign, new_color);

        m_piano_connected_sign_set_white_coroutine = JUtilities.animate_object_image_color(m_midi_connected_sign, animation_time_seconds, Color.white);
        StartCoroutine(m_piano_connected_sign_set_white_coroutine);
    }

    public static void show_left_panel(bool show)
    {
        if (show)
            show_midi_connection_status(m_last_midi_connection_registered, true);
        else
        {
            hide_midi_connection_sign();
            hide_sound_sign();
        }        
    }

    public static void hide_midi_connection_sign()
    {
        if (LeftPanel.Instance == null)
            return;

        LeftPanel.Instance.m_midi_connected_sign.SetActive(false);
        LeftPanel.Instance.m_velocity_slider.SetActive(false);
    }

    public static void hide_sound_sign()
    {
        if (LeftPanel.Instance == null)
            return;

        LeftPanel.Instance.m_sound_off_when_connected_sign.SetActive(false);
        LeftPanel.Instance.m_sound_on_when_connected_sign.SetActive(false);
    }

    /// <summary>
    /// light it or switch it off according to the midi connection status class variable
    /// </summary>
    public static void show_midi_connection_status(bool? is_connected_nullable, bool quiete_mode = false)
    {
        // A null state (unknown yet) is shown as disconnected.
        bool is_connected = false;
        if (is_connected_nullable == true)
            is_connected = true;

        if (!quiete_mode)
            JLogger.Instance.JDebug_Log(category: "Midi connection", text: string.Format("is_connected={0}", is_connected));

        if (Instance != null)
        {
            Instance.m_midi_connected_sign.SetActive(is_connected);
            Instance.m_velocity_slider.SetActive(is_connected);
            Instance.m_midi_disconnected_sign.SetActive(!is_connected);        

            Instance.m_sound_on_when_connected_sign.SetActive(is_connected && GameDataManager.m_game_data.make_piano_sound_when_connected_to_midi == true);
            Instance.m_sound_off_when_connected_sign.SetActive(is_connected && GameDataManager.m_game_data.make_piano_sound_when_connected_to_midi != true);
        }
        else
            JLogger.Instance.JDebug_Error("Left panel Instance==null in show_midi_connection_status()");

        //i might connect the keyboard while in the tutorial page and dont want it to show up over the message box
        if (Instance != null && Instance.m_title_panel.activeSelf == false) 
        {
            MessageBox.close_messageBox();
        }

        // Quiet mode refreshes the icons only, with no log, sound or keyboard size lookup.
        // show_left_panel uses it when redisplaying.
        if (quiete_mode == true)
            return;

        if (is_connected)
        {            
            Mirelix.MapController.m_did_we_make_an_attempt_to_connect = false;

            // Key count and calibration need are looked up from the device name saved at
            // registration, so register_midi_connection_status must run first.
            GameDataManager.m_game_data.num_of_midi_keyboard_keys = GameDataManager.get_number_of_midi_keyboard_keys(m_last_connected_deviceName, out GameDataManager.m_game_data.keyboard_manual_caliberation_is_needed);
            J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string> { "Powerup upgrade 26", "Connected"}, false);
            JLogger.Instance.JDebug_Log(string.Format("Connected to device: {0} num_of_midi_keyboard_keys={1}  keyboard_manual_caliberation_is_needed={2}", m_last_connected_deviceName, 
                GameDataManager.m_game_data.num_of_midi_keyboard_keys, GameDataManager.m_game_data.keyboard_manual_caliberation_is_needed));        
        }
        else
        {
            J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string> { "Debuff_Power down 27" , "Disconnected"}, false);
        }
    }


    public void sound_icon_was_pressed()
    {
        // The toggled setting is saved right away. The icons below follow the setting even while
        // disconnected.
        GameDataManager.m_game_data.make_piano_sound_when_connected_to_midi = !GameDataManager.m_game_data.make_piano_sound_when_connected_to_midi;
        GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
     
        m_sound_on_when_connected_sign.SetActive(GameDataManager.m_game_data.make_piano_sound_when_connected_to_midi);
        m_sound_off_when_connected_sign.SetActive(!GameDataManager.m_game_data.make_piano_sound_when_connected_to_midi);

        J_sound_manager.play_sound("Simple Click Sound 5");
    }

    public void midi_disconnected_button_was_pressed()
    {
        J_sound_manager.play_sound("Simple Click Sound 5");
    }

    public void message_box_OK_pressed(int not_in_use)
    {
        J_sound_manager.play_sound("Simple Click Sound 5");
        MessageBox.close_messageBox();
    }
}
