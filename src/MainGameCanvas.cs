/*
 * Handles the main game canvas's button presses: the eye settings popup and the info tooltip, each
 * with a click sound. Opening the popup hides the radials panel and shows the dimmed background,
 * and closing it reverses both. Awake publishes the instance in the static Instance field.
 */
using Assets.Code;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainGameCanvas : MonoBehaviour
{
    public static MainGameCanvas Instance;

    [SerializeField]
    private GameObject m_radials_panel;

    [SerializeField]
    private GameObject m_eye_settings_popup;
    [SerializeField]
    private GameObject m_dimed_background;

    public GameObject m_Loading_text;

    public void eye_settings_was_pressed()
    {
        var preset = car.Instance.get_current_game_preset();
        Debug.Log($"preset: camera={preset.camera} Piano={preset.piano} View={preset.view} Zoom={preset.zoom.x}");

        // The state is read before toggling, so the popup and background get its inverse while the
        // radials panel gets the old value: closed (false) makes the popup and background true and
        // the radials false.
        var isActive = m_eye_settings_popup.gameObject.activeSelf;

        J_sound_manager.play_sound("Simple Click Sound 5");
        m_eye_settings_popup.gameObject.SetActive(!isActive);

        // The dimmed background is optional, so it is toggled only when assigned.
        if (m_dimed_background != null)
            m_dimed_background.gameObject.SetActive(!isActive);
        m_radials_panel.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Closes without checking the current state, so the radials panel is shown again even if the
    /// popup was already closed.
    /// </summary>
    public void eye_settings_popup_was_closed()
    {
        var preset = car.Instance.get_current_game_preset();
        Debug.Log($"preset: camera={preset.camera} Piano={preset.piano} View={preset.view} Zoom={preset.zoom.x}");

        J_sound_manager.play_sound("Simple Click Sound 5");
        m_eye_settings_popup.gameObject.SetActive(false);

        if (m_dimed_background != null)
            m_dimed_background.gameObject.SetActive(false);

        m_radials_panel.gameObject.SetActive(true);
    }

    public void info_was_pressed()
    {
        bool isShown = JToolTip.isActive();

        J_sound_manager.play_sound("Simple Click Sound 5");

        if (isShown)
            JToolTip.close_tooltip();
        else
            JToolTip.Show();
        
    }

    public void Awake()
    {
        Instance = this;
    }
}
