/*
 * Lets the player adjust camera, piano, look-at and zoom values with three sliders, and save and
 * recall these settings as presets. The checked mode toggle decides which of the four targets the
 * sliders edit. When the panel is enabled, the slider labels and positions are loaded from
 * car.Instance for that mode, and each slider change is sent back to car.Instance. Saving copies
 * car.Instance's current game preset into a GamePreset.Presets slot and persists the session data.
 * Pressing a preset button, or the eye button, applies a stored slot.
 */
using Assets.Code;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CameraSettings : MonoBehaviour
{
    [SerializeField]
    private GameObject m_slider_x;
    [SerializeField]
    private GameObject m_slider_y;
    [SerializeField]
    private GameObject m_slider_z;

    [SerializeField]
    private TMP_Text m_slider_x_text;
    [SerializeField]
    private TMP_Text m_slider_y_text;
    [SerializeField]
    private TMP_Text m_slider_z_text;

    [SerializeField]
    private GameObject m_slider_reset_button_x;
    [SerializeField]
    private GameObject m_slider_reset_button_y;
    [SerializeField]
    private GameObject m_slider_reset_button_z;

    [SerializeField]
    private GameObject m_checkbox_camera;
    [SerializeField]
    private GameObject m_checkbox_piano;
    [SerializeField]
    private GameObject m_checkbox_view;
    [SerializeField]
    private GameObject m_checkbox_zoom;

    [SerializeField]
    private UnityEngine.UI.ToggleGroup m_mode_toggle_group;

    [SerializeField]
    private GameObject[] m_preset_buttons;

    [SerializeField]
    private GameObject m_eye_button;
    /// <summary>
    /// Static, so the count is shared by every instance: the empty-slot message box appears at most
    /// twice in total while the static value lives.
    /// </summary>
    private static int m_count_of_msg_empty_preset = 0;

    // Start is called before the first frame update
    void Start()
    {
    }

    private void OnEnable()
    {
        // The sliders are loaded from car.Instance, so nothing is done while car.Instance is null.
        if (car.Instance != null)
        {
            SetSlidersText();
        }
    }

    public void eye_button_was_pressed()
    {
        // The returned value is used as a zero-based slot index, which is why 1 is added before
        // calling preset_button_pressed. A negative value means there is no next preset, so the
        // reject sound plays and nothing is applied. The out preset itself is not used here.
        int camera_state = Assets.Code.GamePreset.get_next_preset(out Assets.Code.GamePreset camera_preset, create_buildings.m_number_of_staves_with_notes >= 2);
        if (camera_state < 0)
        {
            J_sound_manager.play_sound("Special Click Sound 10");
            return;
        }

        J_sound_manager.play_sound("Simple Click Sound 5");
        preset_button_pressed(camera_state + 1);
    }

    public void reaply_current_camera_preset()
    {
        // Converts the zero-based current index to the one-based number that preset_button_pressed
        // expects. That call also plays the click sound and applies the slot again.
        preset_button_pressed(Assets.Code.GamePreset.get_current_preset_index() + 1);
    }

    private void set_sliders_text(string x_text, string y_text, string z_text)
    {
        set_one_slider_text(m_slider_x, m_slider_x_text, x_text, m_slider_reset_button_x);
        set_one_slider_text(m_slider_y, m_slider_y_text, y_text, m_slider_reset_button_y);
        set_one_slider_text(m_slider_z, m_slider_z_text, z_text, m_slider_reset_button_z);
    }

    private void set_one_slider_text(GameObject slider, TMP_Text slider_text, string x_text, GameObject reset_button)
    {
        // A null label hides the label, the slider and its reset button together; zoom mode relies
        // on this to show only the X slider.
        if (x_text == null)
        {
            slider_text.enabled = false;
            slider.SetActive(false);
            reset_button.SetActive(false);
            return;
        }

        slider_text.enabled = true;
        slider.SetActive(true);
        slider_text.text = x_text;
        reset_button.SetActive(true);
    }

    public void SetSlidersText()
    {
        // The mode is identified by the GameObject name of the checked toggle. It must exactly
        // match one of the four names below; any other name logs an error and leaves the sliders
        // as they are.
        string toggle_name = get_checked_mode_toggleButton();
        if (toggle_name == null)
        {
            JLogger.Instance.JDebug_Error("SetSlidersText() failed to find selected toggle when calling get_checked_mode_toggleButton()");
            return;
        }

        if (toggle_name == "Toggle_Camera")
        {
            set_sliders_text("Camera X", "Camera Y", "Camera Z");
            restore_camera_sliders();
            return;
        }
        else if (toggle_name == "Toggle_Piano")
        {
            set_sliders_text("Piano X", "Piano Y", "Piano Z");
            restore_piano_sliders();
            return;
        }
        else if (toggle_name == "Toggle_View")
        {
            set_sliders_text("LookAt X", "LookAt Y", "LookAt Z");
            restore_view_sliders();
            return;
        }
        else if (toggle_name == "Toggle_Zoom")
        {
            // Zoom has a single value, so the Y and Z sliders are hidden by passing null.
            set_sliders_text("Zoom", null, null);
            restore_zoom_slider();
            return;
        }
        JLogger.Instance.JDebug_Error("update_preset() illegal or not supported toggle name = " + toggle_name + " add code to support it in update_preset()");
        return;
    }

    private void restore_zoom_slider()
    {
        Vector3 one = car.Instance.restore_slider_zoom();
        set_sliders_position(one);
    }

    private void restore_view_sliders()
    {
        Vector3 one = car.Instance.restore_slider_position_from_PointAt();
        set_sliders_position(one);
    }

    private void restore_piano_sliders()
    {
        Vector3 one = car.Instance.restore_slider_position_from_piano();
        set_sliders_position(one);
    }

    private void restore_camera_sliders()
    {  
        Vector3 one = car.Instance.restore_slider_position_from_camera();
        set_sliders_position(one);
    }

    private void set_sliders_position(Vector3 vec)
    {
        // Values are clamped to -50..50 and then shifted by 50 for the slider. For example, -20
        // becomes 30, and 70 is clamped to 50 and becomes 100. get_3_sliders_values reverses the
        // shift.
        vec = j_clamp(vec, -50, 50);
        m_slider_x.GetComponent<Slider>().value = vec.x + 50;
        m_slider_y.GetComponent<Slider>().value = vec.y + 50;
        m_slider_z.GetComponent<Slider>().value = vec.z + 50;
    }
    
    private static Vector3 j_clamp(Vector3 vec, float min, float max)
    {
        // Vector3's indexer maps 0, 1 and 2 to x, y and z. Vector3 is a struct, so only the local
        // copy is changed and then returned.
        for (int i = 0; i < 3; i++)
        {
            if (vec[i] < min)
                vec[i] = min;
            if (vec[i] > max)
                vec[i] = max;
        }
        return vec;
    }
    
    public void reset_slider(GameObject slider)
    {
        J_sound_manager.play_sound("Simple Click Sound 5");
        // A slider value of 50 is the centre, which get_3_sliders_values turns into 0.
        slider.GetComponent<UnityEngine.UI.Slider>().value = 50;
    }

    public void reset_slider_x()
    {
        reset_slider(this.m_slider_x);
    }
    public void reset_slider_y()
    {
        reset_slider(this.m_slider_y);
    }
    public void reset_slider_z()
    {
        reset_slider(this.m_slider_z);
    }

    public void slider_position_changed()
    {
        // All three sliders are read even in zoom mode; each value has 50 subtracted. If no toggle
        // is checked, toggle_name is null, no branch matches and the error below is logged.
        Vector3 values = get_3_sliders_values();
        string toggle_name = get_checked_mode_toggleButton();
        if (toggle_name == "Toggle_Camera")
        {
            car.Instance.apply_camera_sliders(values);
            return;
        }
        else if (toggle_name == "Toggle_Piano")
        {
            car.Instance.apply_piano_sliders(values);
            return;
        }
        else if (toggle_name == "Toggle_View")
        {
            car.Instance.apply_view_sliders(values);
            return;
        }
        else if (toggle_name == "Toggle_Zoom")
        {
            car.Instance.apply_zoom_sliders(values);
            return;
        }
        JLogger.Instance.JDebug_Error("update_preset() illegal or not supported toggle name = " + toggle_name + " add code to support it in update_preset()");
        return;

    }

    public void save_button_pressed(int preset_number)
    {
        J_sound_manager.play_sound("Simple Click Sound 5");

        // preset_number is one-based (1..Presets.Length). The index below is zero-based, so preset
        // 1 uses slot 0. m_preset_buttons must have an entry for each slot.
        if (preset_number < 1 || preset_number > Assets.Code.GamePreset.Presets.Length)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"preset number out of range preset_number={preset_number}");
            return;
        }

        int this_preset_index = preset_number - 1;
        Assets.Code.GamePreset this_preset = car.Instance.get_current_game_preset();
        // The preset from car.Instance is stored in the slot, its recall button is made visible,
        // and the session data is saved so the slot survives a restart.
        Assets.Code.GamePreset.Presets[this_preset_index] = this_preset;

        m_preset_buttons[this_preset_index].SetActive(true);
        GameDataManager.SaveGameDataJson(JFileDataType.MasterGameDataSession);
    }

    public void preset_button_pressed(int preset_number)
    {
        J_sound_manager.play_sound("Simple Click Sound 5");

        if (preset_number < 1 || preset_number > Assets.Code.GamePreset.Presets.Length)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"preset number out of range preset_number={preset_number}");
            return;
        }

        int this_preset_index = preset_number - 1;
        Assets.Code.GamePreset this_preset = Assets.Code.GamePreset.Presets[this_preset_index];

        // A slot counts as empty when it is null, has no zoom array, or its first zoom value is 0.
        // Such slots play the reject sound instead of being applied.
        if (this_preset == null || this_preset.zoom == null || this_preset.zoom[0] == 0)
        {
            J_sound_manager.play_sound("Special Click Sound 10");

            // The explanatory message is shown only on the first two presses of an empty slot.
            if (m_count_of_msg_empty_preset < 2)
            {
                ++m_count_of_msg_empty_preset;
                MessageBox.Show("Preset slot is empty", "Play with the sliders and checkboxes till you find a setting that is suitable for you then click one of the four save buttons to save the settings. Once your settings are saved you can recall and used them by pressing the associated Preset button");
            }
            return;
        }
        car.Instance.apply_game_preset(this_preset, this_preset_index);
    }
    private Vector3 get_3_sliders_values()
    {

        // Any exception, for example a missing Slider component, is logged and the zero vector is
        // returned. Zero matches the centre of every slider.
        try
        {
            if (m_slider_x == null || m_slider_y == null || m_slider_z == null)
            {
                JLogger.Instance.JDebug_Error("get_3_sliders_values() one of the m_slider_* is not connected from the Editor inspector");
                return Vector3.zero;
            }

            // The Vector3 indexer fills x, y and z in turn, undoing the +50 offset used by
            // set_sliders_position.
            Vector3 three_sliders_values = new()
            {
                [0] = m_slider_x.GetComponent<Slider>().value - 50,
                [1] = m_slider_y.GetComponent<Slider>().value - 50,
                [2] = m_slider_z.GetComponent<Slider>().value - 50
            };
            return three_sliders_values;
        }
        catch (Exception ex)
        {
            JLogger.Instance.JDebug_Error("get_3_sliders_values() catch=" + ex);
            return Vector3.zero;
        }
    }

    private string get_checked_mode_toggleButton()
    {
        if (m_mode_toggle_group == null)
        {
            JLogger.Instance.JDebug_Error("get_checked_mode_toggleButton() m_mode_toggle_group is not connected from the Editor inspector");
            return null;
        }
        // The checked toggle is searched for among this panel's own children. m_mode_toggle_group
        // is only checked for being assigned, not used in the search.
        UnityEngine.UI.Toggle activeToggle = get_mode_checked_toggleButton(this.gameObject);
        if (activeToggle == null)       // get_mode_checked_toggleButton() already logged this problem
            return null;
        return activeToggle.name;
    }

    /// <summary>
    /// Returns the first toggle that is on among the group's ActiveToggles, or null after logging
    /// when none is found or an exception is thrown.
    /// </summary>
    public static UnityEngine.UI.Toggle get_mode_checked_toggleButton_old(UnityEngine.UI.ToggleGroup toggle_group)
    {
        try
        {
            IEnumerable<Toggle> active_toggles = toggle_group.ActiveToggles();
            foreach (UnityEngine.UI.Toggle one in active_toggles)
            {
                if (one.isOn)
                    return one;
            }
            JLogger.Instance.JDebug_Error("get_mode_active_toggleButton() no toggle is selected ! this should never happen !");
            return null;
        }
        catch (Exception ex)
        {
            JLogger.Instance.JDebug_Error("get_mode_active_toggleButton() catch ex=" + ex);
            return null;
        }
    }

    public static UnityEngine.UI.Toggle get_mode_checked_toggleButton(GameObject parent)
    {
        try
        {
            // The children are gathered by JUtilities.get_all_children_recursive with the
            // "Toggle_" filter, and the first one whose Toggle is on is returned. A matched child
            // without a Toggle component makes tog null. Reading isOn then throws, and the catch
            // below logs the error and returns null.
            List<GameObject> checked_toggles = JUtilities.get_all_children_recursive(parent, "Toggle_", 0);
            foreach (GameObject one in checked_toggles)
            {
                Toggle tog = one.GetComponent<Toggle>();
                if (tog.isOn)
                    return tog;
            }
            JLogger.Instance.JDebug_Error("get_mode_active_toggleButton() no toggle is selected ! this should never happen !");
            return null;
        }
        catch (Exception ex)
        {
            JLogger.Instance.JDebug_Error("get_mode_active_toggleButton() catch ex=" + ex);
            return null;
        }
    }
}
