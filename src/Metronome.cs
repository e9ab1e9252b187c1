/*
 * Plays a metronome click from one AudioSource in one of two timing modes. In TimeMode, Update
 * spaces clicks 60/car.m_bpm seconds apart, measured from the last scheduled click. In
 * QuarterFromBeginning, callers feed the playback position in quarter notes to
 * set_quarters_from_the_beginning. A click sounds each time the floored position plus the current
 * clip's offset rises, and only when the game data's metronome mode is EntireSong. All state is
 * static. Start loads the clip and adds the AudioSource, so it must run before any call that plays
 * a sound.
 */
using Assets.Code;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class Metronome : MonoBehaviour
{
  /// <summary>
  /// Only TimeMode is acted on by Update; set_metronome_mode and StopMetronome change it.
  /// </summary>
  public static MetronomeTimingMethod m_metronome_mode = MetronomeTimingMethod.Off;

  private static AudioSource m_metronome_audio_source = null;
  private static AudioClip m_metronome_audio_clip = null;
  /// <summary>
  /// Selects the clip file and the offset entry in m_metronome_BPM_dic.
  /// </summary>
  private static int m_current_used_metronome = 1;

  //TimeMode state
  static float m_metronome_TimeMode_BPM = 0;
  /// <summary>
  /// Holds UTC times, since Update compares it against DateTime.UtcNow.
  /// </summary>
  static DateTime m_metronome_last_play_time = DateTime.MinValue;

  public static Metronome Instance;

  // QuarterFromBeginning state
  public static double m_quarters_from_the_beginnings = -1000000.0;
  /// <summary>
  /// -1000000 marks that no position has been seen since the last reset; the first reported
  /// position becomes the baseline.
  /// </summary>
  public static int m_quarters_count                  = -1000000;


  public enum MetronomeTimingMethod
  {
    Off = 0,
    TimeMode = 1,                         // 1 - BPM dependent
    QuarterFromBeginning = 2,          // 2 - climb a fixed number of quarters each time
  }

  void Awake()
  {
    Instance = this;
  }

  void Start()
  {
    m_metronome_audio_clip = load_metronome_audio_clip(m_current_used_metronome); 
    if (m_metronome_audio_clip != null)
    {
      m_metronome_audio_source = gameObject.AddComponent<AudioSource>();

      if (m_metronome_audio_source != null)
      {
        m_metronome_audio_source.clip = m_metronome_audio_clip;
      }
    }
  }

  void Update()
  {
    if (m_metronome_mode != MetronomeTimingMethod.TimeMode)
      return;

    if (car.m_bpm == 0)
      return;

    // At 120 bpm the period is 0.5 seconds.
    double bpm_period_in_second = 60.0 / (double)car.m_bpm;  // for 30 bpm - 1 beat every   2 seconds
    // time of the next click
    DateTime next_time = m_metronome_last_play_time.AddSeconds(bpm_period_in_second);
    // The next click is scheduled from the previous scheduled time, not from now, so frame
    // lateness does not add up. If a frame comes at 0.52 seconds, the last play time becomes 0.5
    // and the next click is due at 1.0. After a long stall, one overdue click plays per frame
    // until the schedule catches up.
    if (DateTime.UtcNow < next_time)
    {
      return; // wait for next time to pass
    }
    m_metronome_last_play_time = next_time;
    m_metronome_audio_source.Play();
  }

  /// <summary>
  /// The bpm argument is only checked against zero; the click interval itself comes from car.m_bpm
  /// in Update.
  /// </summary>
  public static void set_metronome_mode(MetronomeTimingMethod metronome_mode, double bpm = 0)
  {
    m_metronome_mode = metronome_mode;
    if (metronome_mode == MetronomeTimingMethod.Off)
    {
      StopMetronome();
      return;
    }

    //play only after a quarter has passed 
    if (metronome_mode == MetronomeTimingMethod.QuarterFromBeginning)
    {
      //if this is a new song then restart everything
      m_quarters_from_the_beginnings = -1000000.0;
      m_quarters_count = -1000000;
      return;
    }

    // QuarterFromBeginning resets both sentinels, so the next reported position sets a fresh
    // baseline.
    if (bpm == 0)
    {
      JLogger.Instance.JDebug_Error("set_metronome_mode() TimeMode was selected but bpm is 0", null, JLogger.WarningLevel.L3_Important);
      m_metronome_mode = MetronomeTimingMethod.Off;
      return;
    }

    // TimeMode clicks immediately and stamps that moment as the start of the schedule.
    m_metronome_last_play_time = DateTime.UtcNow;
    m_metronome_audio_source.Play();
  }

  static int get_floor_count(double quarters_from_the_beginning)
  {
    double offset = get_metronome_offset();
    // Reads the stored position, which the caller sets just before; with position 3.8 and offset
    // 0.3 the count is floor(4.1) = 4.
    int current_quarters_count = (int)Math.Floor(m_quarters_from_the_beginnings + offset);    // get current floored value
    return current_quarters_count;
  }

  public static void set_quarters_from_the_beginning(double quarters_from_the_beginning)
  {
    m_quarters_from_the_beginnings = quarters_from_the_beginning;

    int current_quarters_count = get_floor_count(m_quarters_from_the_beginnings);

    // The first position after a reset only records the baseline count and clicks once when the
    // mode is EntireSong.
    if (m_quarters_count == -1000000)
    {
      m_quarters_count = current_quarters_count;
      if (GameDataManager.m_game_data.metronome_mode == MetronomeMode.EntireSong)
      {
        m_metronome_audio_source.Play();
      }

      return;
    }

    // Clicks only when the count rises. After a backward seek, none sound until the position
    // passes the highest count reached; counts 4, 4, 5 give one click, at 5.
    if (current_quarters_count <= m_quarters_count)
    {
      return; // nothing new yet
    }

    m_quarters_count = current_quarters_count;


    if (GameDataManager.m_game_data.metronome_mode == MetronomeMode.EntireSong)
    {
      m_metronome_audio_source.Play();
    }
  }

  public static void change_metronome_sound(int metronome_number)
  {
    if (m_current_used_metronome == metronome_number)
    {
      return;
    }

    if (m_metronome_audio_source == null)
    {
      JLogger.Instance.JDebug_Error("change_metronome_sound() m_metronome_audio_source is null", null, JLogger.WarningLevel.L3_Important);
      return;
    }
    // The number is updated even if loading fails, in which case the old clip keeps playing while
    // get_metronome_offset looks up the new number.
    m_current_used_metronome = metronome_number;
    m_metronome_audio_clip = load_metronome_audio_clip(m_current_used_metronome);

    if (m_metronome_audio_clip != null)
    {
      m_metronome_audio_source.clip = m_metronome_audio_clip;
    }
  }

  /// <summary>
  /// Counts the entries in m_metronome_BPM_dic, which are numbered 1 to 3.
  /// </summary>
  public static int get_number_of_metronomes()
  {
    return m_metronome_BPM_dic.Count;
  }

  /// <summary>
  /// Each value is added to the quarter position before flooring in get_floor_count.
  /// </summary>
  static Dictionary<int, double> m_metronome_BPM_dic = new Dictionary<int, double>
  {
    { 1,   0.3 },
    { 2,   0.3 },
    { 3,   0.3 },
  };

  private static AudioClip load_metronome_audio_clip(int metronome_number)
  {
    AudioClip clip;
    // Loads from a Resources folder; metronome 2 gives "Metronomes/metronome-02 beat".
    string full_file_name = "Metronomes/metronome-" + metronome_number.ToString("D2") + " beat";
    clip = Resources.Load<AudioClip>(full_file_name);
    if (clip == null)
    {
      Debug.LogError("Failed to load metronome sound of file " + full_file_name);
      return null;
    }

    return clip;
  }

  /// <summary>
  /// Starts TimeMode only from Off; in QuarterFromBeginning this call changes nothing.
  /// </summary>
  public static void PlayMetronome_if_not_already_playing()
  {
    if (m_metronome_mode == MetronomeTimingMethod.Off)
      set_metronome_mode(MetronomeTimingMethod.TimeMode, car.m_bpm);
  }

  public static void StopMetronome()
  {
    if (m_metronome_audio_source == null)
      return;

    m_metronome_mode = MetronomeTimingMethod.Off;
    m_metronome_audio_source.Stop();
  }

  public static void PauseMetronome()
  {
    if (m_metronome_audio_source == null)
      return;

    // Pausing is skipped when nothing is playing.
    if (m_metronome_audio_source.isPlaying == false)
      return;   // not playing so nothing to pause.(pause should be on while playing)

    m_metronome_audio_source.Pause();
  }

  public static void UnPauseMetronome()
  {
    if (m_metronome_audio_source == null)
      return;

    m_metronome_audio_source.UnPause();
  }
  public static double get_metronome_offset()
  {
    double offset;
    if (m_metronome_BPM_dic.TryGetValue(m_current_used_metronome, out offset) == false)
    {
      JLogger.Instance.JDebug_Error("get_metronome_offset() Failed to find the original BPM for metronome number " + m_current_used_metronome,
        null, JLogger.WarningLevel.L3_Important);
      // An unknown metronome number gives offset 0, so quarter counts are then floored without a
      // shift.
      return 0;
    }
    return offset;
  }
}
