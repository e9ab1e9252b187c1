using Assets.Code;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Plays a level's start or end videos, one after another, from the product's online video
/// library, then calls back.
/// </summary>
public class JVideoPlayer : MonoBehaviour
{
    public static JVideoPlayer Instance;

    VideoPlayer m_video_player;

    void Awake()
    {
        Instance = this;
        m_video_player = gameObject.AddComponent<VideoPlayer>();
        m_video_player.playOnAwake = false;
        m_video_player.source = VideoSource.Url;
    }

    /// <summary>
    /// Switches to the video screen and plays each clip in turn; on_done(on_done_param) runs when
    /// the last one ends, or at once when there are none.
    /// </summary>
    public void PrepareAndPlayClip(Video_data[] clips, Action<int> on_done, int on_done_param)
    {
        if (clips == null || clips.Length == 0)
        {
            on_done(on_done_param);
            return;
        }

        LevelManager.Instance.switch_to_VideoPlayer();
        StartCoroutine(play_clips(clips, on_done, on_done_param));
    }

    IEnumerator play_clips(Video_data[] clips, Action<int> on_done, int on_done_param)
    {
        string library_url = LevelManager.get_online_base_library_url("Videos/");
        foreach (Video_data clip in clips)
        {
            JLogger.Instance.JDebug_Log($"Playing video {clip.Saved_Filename} ({clip.SongName})");
            m_video_player.url = JUtilities.CombineUrls(library_url, clip.Saved_Filename);
            m_video_player.Prepare();
            yield return new WaitUntil(() => m_video_player.isPrepared);

            m_video_player.Play();
            yield return new WaitForSeconds((float)m_video_player.length);
            m_video_player.Stop();
        }
        on_done(on_done_param);
    }
}
