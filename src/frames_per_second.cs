using Assets.Code;
using System;
using UnityEngine;

/// <summary>
/// The frame rate while a level runs. car resets it when a level is built and records each frame
/// of the running stage; the level's average and lowest rate are logged when the next level is
/// built.
/// </summary>
public static class frames_per_second
{
    static int m_level_number = -1;
    static int m_product_id;
    static int m_num_of_frames;
    static float m_total_seconds;
    static float m_lowest_fps = float.MaxValue;

    public static void reset_before_new_level(int level_number, int product_id)
    {
        if (m_num_of_frames > 0)
        {
            JLogger.Instance.JDebug_Log($"programId={m_product_id} LevelIndex={m_level_number} frames={m_num_of_frames} average_fps={Math.Round(m_num_of_frames / m_total_seconds, 1)} lowest_fps={Math.Round(m_lowest_fps, 1)}", "FPS");
        }

        m_level_number = level_number;
        m_product_id = product_id;
        m_num_of_frames = 0;
        m_total_seconds = 0;
        m_lowest_fps = float.MaxValue;
    }

    public static void record_fps_using_delta_time(float delta_time)
    {
        if (delta_time <= 0)
            return;

        m_num_of_frames++;
        m_total_seconds += delta_time;
        m_lowest_fps = Mathf.Min(m_lowest_fps, 1 / delta_time);
    }
}
