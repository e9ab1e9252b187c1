/*
 * Shows a simulated loading percentage that depends only on time elapsed since the panel was
 * enabled, not on any real progress. The back button returns to the panel stored in
 * GameDataManager.m_loading_panel_back_button_target_panel.
 */
using System;
using TMPro;
using UnityEngine;

public class Loading : MonoBehaviour
{
    int m_progress_percentage;
    [SerializeField] TMP_Text m_progress_text;

    DateTime m_Loading_start_time;

    void OnEnable()
    {
        // Resetting on every enable makes a reopened panel start counting again from zero.
        m_progress_percentage = 0;
        m_progress_text.text = "Loading ... 0%";

        m_Loading_start_time = DateTime.UtcNow;
    }

    public void back_button_pressed()
    {
        PanelsManager.switch_panels(this.gameObject, GameDataManager.m_loading_panel_back_button_target_panel);
    }

    void Update()
    {
        double total_seconds_passed = (DateTime.UtcNow - m_Loading_start_time).TotalSeconds;
        // Progress grows 4 percent per second and is truncated, so it reaches 100% after 25
        // seconds.
        m_progress_percentage = (int)(total_seconds_passed * 4);
        m_progress_text.text = get_progress_bar_text(m_progress_percentage);
    }

    /// <summary>
    /// Up to 103, about 26 seconds, the text shows at most 100%. From 104 to 150 it cycles sad
    /// faces by progress modulo 6, changing every quarter second. Above 150, after 37.5 seconds, it
    /// shows the failure message.
    /// </summary>
    private string get_progress_bar_text(int progress_percentage)
    {
        if (progress_percentage <= 100)
        {
            return String.Format("Loading ... {0}%", progress_percentage);
        }
        else if (progress_percentage <= 103)
        {
            return "Loading ... 100%";
        }
        else if (progress_percentage > 150)
        {
            return "Something went wrong :-(";
        }

        int rem = progress_percentage % 6;
        if (rem == 0)
        {
            return "Loading ... 100%  :-(";
        }
        else if (rem == 1)
        {
            return "Loading ... 100%  :-((";
        }
        else if (rem == 2)
        {
            return "Loading ... 100%  :-(((";
        }
        else if (rem == 3)
        {
            return "Loading ... 100%  :-(((";
        }
        else if (rem == 4)
        {
            return "Loading ... 100%  :-((((";
        }
        else if (rem == 5)
        {
            return "Loading ... 100%  :-((";
        }

        return "Loading ...";
    }
}
