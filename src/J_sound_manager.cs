/*
 * Loads five scoring clips onto their own AudioSource components, creates ten general-purpose
 * AudioSources on the same GameObject, and plays inspector-assigned clips by case-insensitive name
 * through static methods. Awake publishes the component as Instance and fills the static source
 * array and the name dictionary, so static play and lookup calls depend on it having run. Callers
 * choose one of the ten sources by index, and playing on a source raises it to top priority while
 * lowering the others. A coroutine plays a list of clip names one after another on one source,
 * with "Wait:" entries as pauses, and marks that source busy so the is_playing checks report true
 * between clips.
 */
using Assets.Code;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class J_sound_manager : MonoBehaviour {
    /// <summary>
    /// Scoring feedback sources, each created in load_sounds with its clip already assigned; that
    /// clip is null if the resource failed to load.
    /// </summary>
    public static AudioSource m_audioSource_skipped_note,
        m_audioSource_wrong_note,
        m_audioSource_release_too_early,
        m_audioSource_release_too_late,
        m_audioSource_correct;

    /// <summary>
    /// Clips assigned in the editor; they are looked up by name ignoring case.
    /// </summary>
    public List<AudioClip> m_audio_clips;

    /// <summary>
    /// Keyed by lowercased clip name and built in Awake from m_audio_clips.
    /// </summary>
    Dictionary<string, AudioClip> m_audio_clips_dic;


    public static J_sound_manager Instance;

    /// <summary>
    /// Static, so it is shared by every instance; a later Awake replaces the entries with its own
    /// components.
    /// </summary>
    private static AudioSource[] m_audio_source_general = new AudioSource[10];
    const int m_multiple_sound_default_audio_source = 0;

    /// <summary>
    /// Indexed like m_audio_source_general; true for the whole run of a sequence on that source,
    /// including gaps and waits.
    /// </summary>
    public static bool[] m_playing_multiple_sounds_in_a_row = new bool[10];
    /// <summary>
    /// Index reserved for GUI click sounds, so clicks never cut off sounds on other sources.
    /// </summary>
    public const int MOUSE_CLICK_AUDIO_SOURCE = 9;


    public const int AUDIO_SOURCE_TO_USE_FOR_NOT_STOPPING_MUSIC = 8;


    void Awake() {
        Instance = this;
        load_sounds();
        create_audio_clips_dic();
    }

    void Start() {
    }

    void create_audio_clips_dic() {
        m_audio_clips_dic = new Dictionary<string, AudioClip>(m_audio_clips.Count);
        foreach (var clip in m_audio_clips) {
            string name_no_case = clip.name.ToLower();
            // Names differing only in case share a key, so the later one wins; "Click" then
            // "click" both map to "click", which keeps the second clip.
            m_audio_clips_dic[name_no_case] = clip;
        }
    }

    void load_sounds() {
        m_audioSource_wrong_note = add_audioSource_component("Sounds/Score/David_Wrong");
        m_audioSource_correct = add_audioSource_component("Sounds/Score/FemaleG_Correct");
        m_audioSource_release_too_early = add_audioSource_component("Sounds/Score/Zira_Released_too_early");
        m_audioSource_release_too_late = add_audioSource_component("Sounds/Score/Zira_Released_too_late");
        m_audioSource_skipped_note = add_audioSource_component("Sounds/Score/Zira_Skipped_a_note");
        for (int i = 0; i < m_audio_source_general.Length; i++) {
            // These start with no clip; play_sound assigns one on each call.
            m_audio_source_general[i] = gameObject.AddComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Returns the new source even if loading failed, leaving its clip null.
    /// </summary>
    AudioSource add_audioSource_component(string sound_file_resource) {
        AudioClip drop_clip = get_audio_clip_from_resourses(sound_file_resource);
        var drop_src = gameObject.AddComponent<AudioSource>();
        drop_src.clip = drop_clip;
        return drop_src;
    }


    static AudioClip get_audio_clip_from_resourses(string resource_file_name) {
        AudioClip clip = Resources.Load<AudioClip>(resource_file_name);
        // Resources.Load returns null when no AudioClip exists at that path under a Resources
        // folder.
        if (clip == null) {
            JLogger.Instance.JDebug_Error("Failed to load sound of file " + resource_file_name, null, JLogger.WarningLevel.L3_Important);
            return null;
        }
        return clip;
    }

    /// <summary>
    /// Index must be 0 to 9, otherwise array access throws.
    /// </summary>
    public static void stop_sound(int audio_source_number = 0) {
        var audioSource = m_audio_source_general[audio_source_number];
        audioSource.Stop();
    }

    public static void stop_all_sounds() {


        // Null entries are skipped, so this can run before Awake has filled the array.
        foreach (var audioSource in m_audio_source_general) {
            if (audioSource == null) {
                continue;
            }
            audioSource.Stop();

        }
    }



    /// <summary>
    /// Replaces whatever clip the source had and starts it from the beginning.
    /// </summary>
    public static void play_sound(AudioClip clip, bool play_in_loop, int audio_source_number = 0) {
        var audioSource = m_audio_source_general[audio_source_number];
        audioSource.clip = clip;
        audioSource.loop = play_in_loop;
        set_first_priority(audio_source_number);

        audioSource.Play();
    }

    /// <summary>
    /// In Unity, priority 0 is the highest; each call sets the chosen source to 0 and ages the
    /// others by one, capped at 255. With sources at 0 and 3, playing source 2 leaves it at 0 and
    /// the others at 1 and 4.
    /// </summary>
    static void set_first_priority(int audio_source_number) {
        for (int i = 0; i < m_audio_source_general.Length; i++) {
            if (i == audio_source_number) {
                 m_audio_source_general[i].priority = 0;
            }
            else if (m_audio_source_general[i].priority < 255) {
                m_audio_source_general[i].priority++;

            }
        }
    }



    /// <summary>
    /// Returns null for a null name, before Awake, or for an unknown name; only the unknown name is
    /// logged.
    /// </summary>
    public static AudioClip get_audio_clip(string wav_file_name) {
        if (wav_file_name == null) {
            return null;
        }

        if (Instance == null || Instance.m_audio_clips_dic == null) {
            return null;
        }

        string name_no_case = wav_file_name.ToLower();
        AudioClip theClip;
        if (!Instance.m_audio_clips_dic.TryGetValue(name_no_case, out theClip) || theClip == null) {
            JLogger.Instance.JDebug_Error("get_audio_clip() didnt find audio clip "
                + wav_file_name
                + " make sure the file was was added in the editor GUI to Audio_clips and that the spelling is correct", null, JLogger.WarningLevel.L3_Important);

            return null;
        }
        return theClip;
    }

    /// <summary>
    /// Scans the list linearly instead of using the dictionary, and reads Instance without a null
    /// check.
    /// </summary>
    public static AudioClip get_audio_clip_from_list(string wav_file_name) {

        foreach (var c in Instance.m_audio_clips) {
            if (string.Equals(c.name, wav_file_name, StringComparison.OrdinalIgnoreCase)) {
                return c;
            }

        }
        JLogger.Instance.JDebug_Error("get_audio_clip_from_list() didnt find audio clip "
            + wav_file_name
            + " make sure the file was was added in the editor GUI to Audio_clips and that the spelling is correct", null, JLogger.WarningLevel.L3_Important);

        return null;


    }




    public static void play_sound(string wav_file_name, bool play_in_loop, int audio_source_number = 0) {



        AudioClip clip = get_audio_clip(wav_file_name);
        // A missing clip was already logged by get_audio_clip, so the call just does nothing.
        if (clip == null) {
            return;
        }

        play_sound(clip, play_in_loop, audio_source_number);

    }

    public static void play_gui_sound(string sound_name) {
        play_sound(sound_name, false, MOUSE_CLICK_AUDIO_SOURCE);
    }

    public static void do_mouse_click() {
        play_sound("Simple Click Sound 5", false, MOUSE_CLICK_AUDIO_SOURCE);
    }


    public static void do_empty_click_sound() {
         play_sound("Special Click Sound 10", false, MOUSE_CLICK_AUDIO_SOURCE);
    }

    /// <summary>
    /// Plays once on source 0.
    /// </summary>
    public static void play_sound(string wav_file_name) {
        play_sound(wav_file_name, false);
    }




    public static string get_sound_currently_playing(int audio_source_number = 0) {
        AudioSource audioSource = m_audio_source_general[audio_source_number];
        // A looping clip keeps isPlaying true, so its name is returned until the source is
        // stopped.
        if (!audioSource.isPlaying) {
            return null;
        }

        if (audioSource.clip == null) {
            return null;
        }
        return audioSource.clip.name;

    }

    public static bool is_playing_audio_source(int audio_source_number = 0) {
        if (m_audio_source_general[audio_source_number].isPlaying) {
            return true;
        }
        // Covers the gaps and waits inside a sequence, when the source itself is silent.
        return m_playing_multiple_sounds_in_a_row[audio_source_number];
    }

    public static bool is_playing() {
        for (int i = 0; i < m_audio_source_general.Length; i++) {
            var audioSource = m_audio_source_general[i];
            if (audioSource == null) {
                continue;
            }

            if (audioSource.isPlaying) {
                return true;
            }
            if (m_playing_multiple_sounds_in_a_row[i]) {
                return true;
            }
        }
        return false;
    }

    public static bool is_playing_multiple_audio_source() {
        return is_playing_audio_source(m_multiple_sound_default_audio_source);
    }

    /// <summary>
    /// An instance method because StartCoroutine needs a MonoBehaviour. exit_flag is a one-element
    /// array so the caller can set its first element to true to end the sequence before the next
    /// clip; the clip already playing is not stopped. The callback runs whenever the loop ends,
    /// including after an exit.
    /// </summary>
    public void play_multiple_sounds_consecutively(List<string> wav_files, bool play_last_one_in_loop = false, 
        bool[] exit_flag = null, 
        float gap = 0, 
        Action callback = null, 
        int audio_source_number = m_multiple_sound_default_audio_source) {
        StartCoroutine(play_multiple_sounds_consecutively_coroutine(wav_files, gap, play_last_one_in_loop, exit_flag, callback, audio_source_number));
    }

    IEnumerator play_multiple_sounds_consecutively_coroutine(
        List<string> wav_files, 
        float gap, bool play_last_one_in_a_loop, 
        bool[] exit_flag = null, 
        Action callback = null, 
        int audio_source_number = m_multiple_sound_default_audio_source) {

        m_playing_multiple_sounds_in_a_row[audio_source_number] = true;


        for (int i = 0; i < wav_files.Count; i++) {
            if (exit_flag != null && exit_flag[0]) {
                break;
            }
            var file = wav_files[i];

            if (string.IsNullOrEmpty(file)) {
                continue;
            }

            // The number is read from index 5, so "Wait:" must be the prefix; "Wait:1.5" pauses
            // 1.5 seconds, parsed with a dot decimal in any locale.
            if (file.IndexOf("Wait:") >= 0) {
                var time = float.Parse(file.Substring(5), System.Globalization.CultureInfo.InvariantCulture);
                yield return new WaitForSeconds(time);
                continue;
            }


            AudioClip clip = get_audio_clip(file);
            if (clip == null) {
                continue;
            }

            // Checked again because the flag may have been set during the previous clip's wait.
            if (exit_flag != null && exit_flag[0]) {
                break;
            }
            bool is_last_wav = (i == wav_files.Count - 1);
            // Only the last clip can loop; a looping clip keeps isPlaying true, so the wait below
            // lasts until the source is stopped, for example by stop_sound.
            play_sound(clip, is_last_wav && play_last_one_in_a_loop, audio_source_number);
            // Waits the clip length plus the gap; the loop below then covers any time the clip is
            // still playing.
            yield return new WaitForSeconds(clip.length + gap);

            // wait till the sound stops playing
            while (m_audio_source_general[audio_source_number].isPlaying) {
                yield return null;
            }
        }
        m_playing_multiple_sounds_in_a_row[audio_source_number] = false;
        callback?.Invoke();
    }



}
