using Assets.Code;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The one tooltip box (title, body, background) that the map and the main game show. It fades in
/// and out through JAnimateAlphaJob. Static entry points do nothing while Instance is null.
/// </summary>
public class JToolTip : MonoBehaviour
{
    public static JToolTip Instance;

    public TMP_Text m_title;
    public TMP_Text m_body;
    public Image m_background;

    /// <summary>
    /// The last text shown; Show() with no text shows it again (the main game's info button shows
    /// the level's title and description that init_level blinked).
    /// </summary>
    static string m_last_title = "";
    static string m_last_body = "";

    void Awake()
    {
        Instance = this;
    }

    public static void SetStyle(Color title_color, Color body_color, Color background_color)
    {
        if (Instance == null)
            return;

        Instance.m_title.color = title_color;
        Instance.m_body.color = body_color;
        Instance.m_background.color = background_color;
    }

    /// <summary>
    /// Fades the tooltip in after delay seconds.
    /// </summary>
    public static void Show(string title = "", string desc = "", float delay = 0)
    {
        if (!set_text(title, desc))
            return;

        JAnimateAlphaJob.do_job(Instance.gameObject, 1f, speed: 4, delay_in_seconds: delay);
    }

    /// <summary>
    /// Fades the tooltip in over fade_seconds, keeps it for show_seconds, then fades it out, which
    /// hides it.
    /// </summary>
    public static void Blink(string title, string desc, float fade_seconds, float show_seconds)
    {
        if (!set_text(title, desc))
            return;

        var times = new List<float> { fade_seconds, fade_seconds + show_seconds, 2 * fade_seconds + show_seconds };
        JAnimateAlphaJob.do_job(Instance.gameObject, new JAnimateAlpha(times, new List<float> { 1, 1, 0 }));
    }

    public static bool isActive()
    {
        return Instance != null && Instance.gameObject.activeSelf;
    }

    /// <summary>
    /// Hides the tooltip at once, or fades it out after delay_in_seconds. A tooltip still waiting
    /// for its delay is cancelled.
    /// </summary>
    public static void close_tooltip(int delay_in_seconds = 0)
    {
        if (Instance == null)
            return;

        if (delay_in_seconds > 0)
        {
            JAnimateAlphaJob.do_job(Instance.gameObject, 0f, delay_in_seconds: delay_in_seconds);
            return;
        }
        JAnimateAlphaJob.stop_job(Instance.gameObject);
        Instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes the text in the user's note naming (callers pass "@@C" tags as MessageBox's do) and
    /// makes the box transparent, ready to fade in. False while there is no tooltip.
    /// </summary>
    static bool set_text(string title, string desc)
    {
        if (Instance == null)
        {
            JLogger.Instance.JDebug_Error("JToolTip.Instance is null", null, JLogger.WarningLevel.L3_Important);
            return false;
        }

        if (!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(desc))
        {
            m_last_title = title ?? "";
            m_last_body = desc ?? "";
        }
        Instance.m_title.text = GameDataManager.make_string_in_user_note_naming(m_last_title);
        Instance.m_body.text = GameDataManager.make_string_in_user_note_naming(m_last_body);
        JUtilities.set_object_alpha(Instance.gameObject, 0);
        return true;
    }
}
