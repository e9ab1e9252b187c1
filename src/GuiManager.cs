using Assets.Code;
using UnityEngine;

/// <summary>
/// The in-game panels under MainGame/Canvas. Each stage of a level shows its own panel:
/// Start_Panel with Play_Options before it starts, Stop_Panel while it plays, Retry_Panel after
/// Stop. Map_Panel (the way back to the map) shows beside them and is set on its own.
/// </summary>
public static class GuiManager
{
    const string MAP_PANEL = "Map_Panel";
    static readonly string[] m_game_panels = { "Start_Panel", "Play_Options", "Stop_Panel", "Retry_Panel", MAP_PANEL };

    /// <summary>
    /// Cached after the first successful Find, as GameScore caches its panel; panels are looked
    /// up under it, so hidden ones are found too.
    /// </summary>
    static GameObject m_canvas;

    public static GameObject get_main_game_panel(string panel_name)
    {
        if (m_canvas == null)
            m_canvas = GameObject.Find("MainGame/Canvas");

        Transform panel = m_canvas == null ? null : m_canvas.transform.Find(panel_name);
        if (panel == null)
        {
            JLogger.Instance.JDebug_Error("get_main_game_panel() didnt find MainGame/Canvas/" + panel_name, null, JLogger.WarningLevel.L3_Important);
            return null;
        }
        return panel.gameObject;
    }

    /// <summary>
    /// Shows (or with is_active false hides) one panel. Showing a stage panel hides the other stage
    /// panels; Map_Panel leaves them as they are.
    /// </summary>
    public static void activate_game_panel(string panel_name, bool is_active = true)
    {
        if (is_active && panel_name != MAP_PANEL)
        {
            foreach (string name in m_game_panels)
            {
                if (name != MAP_PANEL)
                    set_panel_active(name, false);
            }
        }
        set_panel_active(panel_name, is_active);
    }

    /// <summary>
    /// The panels of the wait for the start button: Start_Panel, the play options and the map.
    /// </summary>
    public static void activate_start_panel()
    {
        activate_game_panel("Start_Panel");
        set_panel_active("Play_Options", true);
        set_panel_active(MAP_PANEL, true);
    }

    public static void deactivate_all_game_panels()
    {
        foreach (string name in m_game_panels)
            set_panel_active(name, false);
    }

    /// <summary>
    /// Autoplay is the demo: a demo run records no high score and finishing a playable level in it
    /// only stops the game (GameScore, car.level_finished_successfully).
    /// </summary>
    public static void set_demo_mode(bool is_demo_mode)
    {
        GameDataManager.m_is_playing_in_demo_mode = is_demo_mode;
    }

    static void set_panel_active(string panel_name, bool is_active)
    {
        GameObject panel = get_main_game_panel(panel_name);
        if (panel != null)
            panel.SetActive(is_active);
    }
}
