/*
 * Binds each settings toggle to saved game data. On Start a toggle registers itself by GameObject
 * name in a static dictionary shared by all instances, takes its initial state from saved data
 * chosen by that name, and then listens for changes. Each change plays a click and passes the name
 * and new state to GameDataManager.update_settings. For the two note-naming toggles it also keeps
 * exactly one of the pair on, like radio buttons.
 */
using System.Collections.Generic;
using Assets.Code;
using UnityEngine;
using UnityEngine.UI;


public class JToggle : MonoBehaviour
{
    UnityEngine.UI.Toggle m_Toggle;
    /// <summary>
    /// Shared by all instances and keyed by name, so the note-naming pair can find each other; a
    /// later toggle with the same name replaces the earlier entry.
    /// </summary>
    static Dictionary<string, UnityEngine.UI.Toggle> m_all_toggles = new(50);
    // Start is called before the first frame update
    void Start()
    {
        // Get the Toggle component attached to this GameObject
        m_Toggle = GetComponent<Toggle>();

        // The initial state is set before the listener is added, so loading saved values does not
        // count as a user change.
        set_toggle_initial_state(gameObject.name);

        // Add a listener to the onValueChanged event to handle state changes
        m_Toggle.onValueChanged.AddListener((value) =>
        {
            ToggleValueChanged(m_Toggle);
        });
    }

    void set_toggle_initial_state(string toggle_name)
    {
        // must be before the switch
        m_all_toggles[toggle_name] = m_Toggle;

        // Names without a case here only log an error; they are still registered above.
        switch (toggle_name)
        {
            case "Toggle_Terrain":
                m_Toggle.isOn = GameDataManager.m_product_game_data.do_terrain;
                Debug.Log($"Toggle_Terrain set to {GameDataManager.m_product_game_data.do_terrain}");
                break;
            case "Toggle_Car":
                m_Toggle.isOn = GameDataManager.m_product_game_data.do_car;
                break;
            case "Toggle_Wheels":
                m_Toggle.isOn = GameDataManager.m_product_game_data.do_wheels;
                break;
            case "Toggle_Road":
                m_Toggle.isOn = GameDataManager.m_product_game_data.do_road;
                break;
            case "Toggle_Missiles":
                m_Toggle.isOn = GameDataManager.m_product_game_data.do_missiles;
                break;
            // Both note-naming toggles read the same preference with opposite tests, so exactly
            // one of them starts on.
            case "Toggle_CDE":
                NoteNaming cde = GameDataManager.get_user_note_naming();
                m_Toggle.isOn = cde != NoteNaming.DoReMi;
                break;
            case "Toggle_DoReMe":
                NoteNaming dore = GameDataManager.get_user_note_naming();
                m_Toggle.isOn = dore == NoteNaming.DoReMi;
                break;
            case "Toggle_RepeatSign":
                m_Toggle.isOn = GameDataManager.m_game_data.show_repeat_sign;
                break;
            case "Toggle_Explosions":
                m_Toggle.isOn = GameDataManager.m_product_game_data.do_explosions;
                break;
            case "Toggle_AUTO_sign":
                m_Toggle.isOn = GameDataManager.m_game_data.show_AUTO_sign_when_auto_play;
                break;

            case "Toggle_release_too_early":
                m_Toggle.isOn = GameDataManager.m_game_data.show_release_too_early_sign;
                break;
            case "Toggle_release_too_late":
                m_Toggle.isOn = GameDataManager.m_game_data.show_release_too_late_sign;
                break;



            default:
                JLogger.Instance.JDebug_Error($"the toggle {toggle_name} has no code to handle its initial state. Add some code in {nameof(JToggle)}.cs in set_toggle_initial_state() switch case", null, JLogger.WarningLevel.L3_Important);
                break;
        }
    }

    /// <summary>
    /// update_settings runs first, so the radio-button correction reads the preference it has just
    /// stored.
    /// </summary>
    void ToggleValueChanged(Toggle toggle)
    {
        J_sound_manager.play_sound("Simple Click Sound 5", false);

        GameDataManager.update_settings(gameObject.name, toggle.isOn);

        correct_DoReMe_radio_buttons_if_needed(gameObject.name, toggle.isOn);
    }

    /// <summary>
    /// Whichever naming the stored preference holds is forced on and the other forced off; if
    /// either toggle has not registered yet, it logs and changes nothing.
    /// </summary>
    void correct_DoReMe_radio_buttons_if_needed(string name, bool isOn)
    {
        if (name != "Toggle_DoReMe" && name != "Toggle_CDE")
            return;

        NoteNaming user_selected_naming = (NoteNaming)GameDataManager.m_game_data.user_prefered_note_naming;

        if (!m_all_toggles.TryGetValue("Toggle_DoReMe", out Toggle Toggle_DoReMi))
        {
            JLogger.Instance.JDebug_Error("Failed to find Toggle_DoReMe", null, JLogger.WarningLevel.L3_Important);
            return;
        }

        if (!m_all_toggles.TryGetValue("Toggle_CDE", out Toggle Toggle_CDE))
        {
            JLogger.Instance.JDebug_Error("Failed to find Toggle_CDE", null, JLogger.WarningLevel.L3_Important);
            return;
        }

        if (user_selected_naming == NoteNaming.DoReMi)
            make_sure_only_toggle1_is_checked(Toggle_DoReMi, Toggle_CDE);
        else
            make_sure_only_toggle1_is_checked(Toggle_CDE, Toggle_DoReMi);


        LeftPanel.show_press_C_and_E_text();
    }



    /// <summary>
    /// Setting isOn on a UI Toggle raises its onValueChanged, so that toggle's own listener runs
    /// too. E.g. both on turns toggle2 off; both off turns toggle1 on.
    /// </summary>
    void make_sure_only_toggle1_is_checked(Toggle toggle1, Toggle toggle2)
    {
        if (toggle1.isOn && !toggle2.isOn)
            return;

        if (!toggle1.isOn)
            toggle1.isOn = true;

        if (toggle2.isOn)
            toggle2.isOn = false;
    }
}
