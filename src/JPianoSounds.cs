using Assets.Code;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

//Handles loading and playing the sound of each piano note, and the background music track
public class JPianoSounds : MonoBehaviour
{
    public static JPianoSounds Instance;
    private static DateTime m_loading_clips_start_time;
    // Each midi note has one AudioClip loaded from Resources.
    [HideInInspector]
    private static Dictionary<int, AudioClip> m_midi_AudioClip_dic = new Dictionary<int, AudioClip>(100);
    // Each midi note is played using its own AudioSource.
    // AudioSources created from code (not linked graphically to the scene)
    // Used to store the AudioSources with the appropriate AudioClip
    private static Dictionary<int, AudioSource> m_midi_AudioSource_dic = new Dictionary<int, AudioSource>(100);

    //for bg music
    private static AudioSource m_BgMusic_audio_source = null;
    private static AudioClip m_BgMusic_audio_clip = null;
    public static bool m_is_BgMusic_active = true;
    private static double m_current_used_BgMusic_file_BPM = 60;
    public static string m_current_used_BgMusic_fileName = null;
    public static double m_current_used_BgMusic_quarters_offset = 4;

    // Volume to play the backing track at. 
    public static int m_track_volume = 100;
    // Volume to play piano sounds at when background track is playing.
    public static int m_piano_volume = 100;
    // If the backing track is played in Loop
    public static bool m_paly_bg_music_in_loop = true;

    //for notes
    private static int m_max_number_of_audio_sources_enabled = 16; //at most 16 audio sources are enabled at a time
    private static Dictionary<int, SoundDiminishData> m_midi_soundDiminishData_dic = new Dictionary<int, SoundDiminishData>(100);
    private static int m_number_of_notes_already_preloaded = 0;
    private static JAudioSourceType m_last_audio_type_loaded_to_cache_dic = JAudioSourceType.Piano1;
    public static int m_lowest_midi_to_preload_audio_clip = 60; //60 is middle C
    public static int m_max_midi_to_preload_audio_clip = 60; //60 is middle C
    /// <summary>
    /// Reused every frame and cleared each time to avoid a new allocation per frame.
    /// </summary>
    private List<int> m_midi_that_reached_volume_0 = new List<int>(); //to avoid memory allocation

    static string[] OneOctaveNoteNamesCDE_sharp = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

    private class SoundDiminishData
    {
        private const float DEFUALT_DIMISHING_DURATION = 0.2f;
        public DateTime start_time = DateTime.UtcNow;
        public float duration_in_seconds;
        public float start_volume;

        public SoundDiminishData(float start_volume, float duration_in_seconds = DEFUALT_DIMISHING_DURATION)
        {
            this.start_volume = start_volume;
            this.duration_in_seconds = duration_in_seconds;
        }
    }

    void Awake()
    {
        // Static access goes through the instance whose Awake ran last.
        Instance = this;
    }
    void Start()
    {
        // The backing-track source is created in Start. Calls made before Start reach the null
        // checks and return early.
        m_BgMusic_audio_source = gameObject.AddComponent<AudioSource>();
    }

    private void Update()
    {
        process_diminishing_sounds();
    }


    public static void PlayBgMusic_if_not_already_playing(float bpm = 0)
    {
        if (m_BgMusic_audio_source == null)
        {
            JLogger.Instance.JDebug_Error("PlayBgMusic() m_BgMusic_audio_source is null", null, JLogger.WarningLevel.L3_Important);
            return;
        }
        // Never restarts a track that is already playing.
        if (false == m_BgMusic_audio_source.isPlaying)
        {
            PlayBgMusic(bpm);
        }
    }

    public static void PlayBgMusic(double bpm = 0)
    {
        if (m_BgMusic_audio_source == null)
        {
            JLogger.Instance.JDebug_Error("PlayBgMusic() m_BgMusic_audio_source is null", null, JLogger.WarningLevel.L3_Important);
            return;
        }
        m_is_BgMusic_active = true;
        if (0 != bpm)
        {
            SetBgMusicBPM(bpm);
        }
        set_bg_track_volume();
        m_BgMusic_audio_source.Play();
    }
    private static void set_bg_track_volume()
    {
        // Values outside 1 to 100 are logged and reset to 100. A value of 50 gives volume 0.5.
        if (m_track_volume < 1 || m_track_volume > 100)
        {
            JLogger.Instance.JDebug_Error($"PlayBgMusic() m_track_volume is out of range={m_track_volume}", null, JLogger.WarningLevel.L3_Important);
            m_track_volume = 100;
        }
        if (m_track_volume == 100)
        {
            m_BgMusic_audio_source.volume = 1;
            return;
        }
        m_BgMusic_audio_source.volume = m_track_volume / 100.0F;
    }

    private static float get_piano_volume_factor()
    {
        // The piano is only scaled down while the backing track is active. Otherwise it plays at
        // full velocity volume.
        if(false == m_is_BgMusic_active)
        {
            return 1;
        }
        if (m_piano_volume < 1 || m_piano_volume > 100)
        {
            JLogger.Instance.JDebug_Error($"get_piano_volume_factor() m_piano_volume is out of range={m_piano_volume}", null, JLogger.WarningLevel.L3_Important);
            m_piano_volume = 100;
        }
        if (m_piano_volume == 100)
        {
            return 1;
        }

        return m_piano_volume / 100.0F;
    }

    public static void StopBgMusic()
    {
        if(m_BgMusic_audio_source == null)
        {
            return;
        }
        m_BgMusic_audio_source.Stop();
    }
    public static void PauseBgMusic()
    {

        // Pausing is skipped while the backing track is inactive or not playing.
        if(false == m_is_BgMusic_active)
        {
            return;

        }
        if (m_BgMusic_audio_source == null)
        {
            return;
        }
        if (m_BgMusic_audio_source.isPlaying==false)
        {
            return;
        }
        m_BgMusic_audio_source.Pause();
    }

    public static void UnPauseBgMusic()
    {
        if (false == m_is_BgMusic_active)
        {
            return;
        }
        if (m_BgMusic_audio_source == null)
        {
            return;
        }
        m_BgMusic_audio_source.UnPause();
    }


    public static void SetBgMusicBPM(double targetBPM = 0)
    {
        if (m_BgMusic_audio_source == null)
        {
            JLogger.Instance.JDebug_Error("SetBgMusicBPM() m_BgMusic_audio_source is null", null, JLogger.WarningLevel.L3_Important);
            return;
        }
        //reset to default bg music BPM
        if (0 == targetBPM)
        {
            // A target of 0 means play at the file's own speed.
            m_BgMusic_audio_source.pitch = 1;
            return;
        }
        //if the current bg BPM is unknown, it is likely audio clip was not loaded yet.
        if (0 == m_current_used_BgMusic_file_BPM)
        {
            // A file BPM of 0 would cause a division by zero, so the pitch is left unchanged.
            return;
        }
        // Pitch changes both speed and pitch of the clip. A file recorded at 100 BPM played for a
        // 120 BPM target gets pitch 1.2.
        var pitch_change = (float)(targetBPM / m_current_used_BgMusic_file_BPM);
        m_BgMusic_audio_source.pitch = pitch_change;
    }

    private void process_diminishing_sounds()
    {
        m_midi_that_reached_volume_0.Clear();
        foreach (var pair in m_midi_soundDiminishData_dic)
        {
            var midi_number = pair.Key;
            // The indexer throws if the key is missing. Fade entries are only added by ReleaseNote
            // after GetAudioSource found a source for that midi number, so the key is present.
            var audio_source = m_midi_AudioSource_dic[midi_number];
            var diminish_data = pair.Value;

            var delta_t = (float)(DateTime.UtcNow - diminish_data.start_time).TotalSeconds;
            // Linear fade from the volume at release down to 0. With start_volume 0.8 and the
            // default 0.2 s duration, after 0.1 s the level is 0.8 * (1 - 0.5) = 0.4, and it is
            // clamped to 0 from 0.2 s on.
            var level = diminish_data.start_volume * (1.0f - (delta_t / diminish_data.duration_in_seconds));
            if(level<0)
            {
                level = 0;
            }
            audio_source.volume = level;
            if(0==level)
            {
                audio_source.Stop();
                m_midi_that_reached_volume_0.Add(midi_number);
            }
        }
        // Entries are removed after the loop because a Dictionary cannot be modified while it is
        // being enumerated.
        foreach(var midi_number in m_midi_that_reached_volume_0)
        {
            m_midi_soundDiminishData_dic.Remove(midi_number);
        }
    }


    //key_number from 0 to 87
    public static void PlayNote_using_key_number(int velocity, int key_number)
    {
        // Key 0 maps to the midi number of the lowest C of the 3D keyboard.
        PlayNote(key_number + GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C, velocity);
    }

    public static void PlayNote(int midi_number, int velocity)
    {

        AudioSource audio_source = Instance.GetAudioSource(midi_number, true);

        if (audio_source == null)
        {
            JLogger.Instance.JDebug_Error("PlayNote() Failed to find audio source for midi number " + midi_number, null, JLogger.WarningLevel.L3_Important);
            return;
        }
       
        // The played source gets priority 0, and every other enabled source moves up by one. A
        // source that reaches 16 (16 other notes played since it last sounded) is disabled, which
        // keeps at most 16 sources enabled.
        JPianoSounds.set_first_priority(midi_number, m_max_number_of_audio_sources_enabled);
        
        // Velocity 1 still gives an audible volume of about 0.0079 instead of silence.
        if (0 == velocity) //in case velocity is 0, make it 1 so the note is still heard
        {
            velocity = 1;
        }
        // Drops any pending release fade, so a key pressed again right after release is not faded
        // out by the old entry.
        m_midi_soundDiminishData_dic.Remove(midi_number);
        var piano_volume_factor = get_piano_volume_factor();
        // Velocity 127 with factor 1 gives volume 1.0. Velocity 64 with factor 0.5 gives about
        // 0.252.
        audio_source.volume =((float)velocity* piano_volume_factor) / 127.0f;
        audio_source.Play();

    }

    //used to release a note that is pressed down, so no sustain is applied with the sound will diminish quickly
    public static void ReleaseNote_using_key_number(int key_number)
    {
        ReleaseNote(key_number + GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C);
    }
    public static void ReleaseNote(int midi_number)
    {
        AudioSource audio_source = Instance.GetAudioSource(midi_number,false);

        if (audio_source == null)
        {
            return;
        }
        // A silent source has nothing to fade, so it is stopped at once.
        if (0 == audio_source.volume)
        {
            audio_source.Stop();
            return;
        }
        //based on unity docs, there is no level of volume that is acceptable to dirrectly decrease the volume to (clicks are being heard or ramp is not smooth enough), so timing diminishing process is used 
        SoundDiminishData diminish_data = new SoundDiminishData(audio_source.volume);
        // Overwriting an existing entry restarts the fade from the current volume and time.
        m_midi_soundDiminishData_dic[midi_number]= diminish_data;

    }

    public static bool IsNotePlaying_using_key_number(int key_number)
    {
        return IsNotePlaying(key_number + GameDataManager.m_game_data.keyboard3D_midi_of_lowest_C);
    }
    public static bool IsNotePlaying(int midi_number)
    {
        AudioSource audio_source = Instance.GetAudioSource(midi_number, false);

        if (audio_source == null)
        {
            return false;
        }
        return audio_source.isPlaying;
    }

    private static void set_first_priority(int midi_number, int priority_to_disable)
    {
        //sound is played using many different AudioSources, and to optimize performance, only 16 can be enabled at a time.
        //it must be made sure that there are at most 16 enabled AudioSources, and the one playing is guaranteed to be selected
        foreach (var pair in m_midi_AudioSource_dic)
        {
            var audio_source = pair.Value;
            if (pair.Key == midi_number)
            {
                audio_source.priority = 0;
                if (audio_source.enabled == false)
                {
                    audio_source.enabled = true;
                }
                continue;
            }
            if (audio_source.enabled)
            {
                // Unity priority runs from 0 to 255, so the increment stops at 255.
                if (audio_source.priority < 255)
                {
                    audio_source.priority = audio_source.priority + 1;
                }
                if (audio_source.priority >= priority_to_disable)
                {
                    audio_source.enabled = false;
                }
            }
        }
    }

    //loading an AudioClip from Resources takes time, so in the beginning preload some
    public static void preload_some_audio_clips(JAudioSourceType audio_type, int octaves_to_preload = 4)
    {
        // Each call loads two notes, one above and one below middle C. With 4 octaves it stops
        // after 24 calls, having loaded 48 notes, midi 36 to 83.
        if (m_number_of_notes_already_preloaded >= octaves_to_preload * 6) //~per key, load more of the keyboard
        {
            return;
        }
        if (m_number_of_notes_already_preloaded == 0)
        {
            m_loading_clips_start_time = DateTime.UtcNow;
            Debug.Log("Starting to load audio clips");
        }

        // Loading grows outward from middle C: call 0 loads 60 and 59, call 1 loads 61 and 58, and
        // so on.
        var next_upper_midi_number = 60 + m_number_of_notes_already_preloaded;
        var next_bottom_midi_number = 59 - m_number_of_notes_already_preloaded;
        m_number_of_notes_already_preloaded++;

        preload_audio_clips(audio_type, next_upper_midi_number, next_upper_midi_number);
        preload_audio_clips(audio_type, next_bottom_midi_number, next_bottom_midi_number);

        if (m_number_of_notes_already_preloaded >= octaves_to_preload * 6)
        {
            Debug.Log($"Finished loading {m_number_of_notes_already_preloaded * 2} clips. From {next_bottom_midi_number} to {60 + m_number_of_notes_already_preloaded} took {Math.Round((DateTime.UtcNow - m_loading_clips_start_time).TotalSeconds, 2)} Seconds");
        }
    }

    public static void preload_audio_clips(JAudioSourceType audio_type, int midi_start, int midi_end)
    {
        if (audio_type == JAudioSourceType.Synth)
        {
            return;
        }
        // Switching sound type drops the cached clips of the previous type. AudioSources already
        // created keep the clips they were given.
        if (audio_type != m_last_audio_type_loaded_to_cache_dic)
        {
            m_midi_AudioClip_dic.Clear();
            m_last_audio_type_loaded_to_cache_dic = audio_type;
        }
        for (int midi_number = midi_start; midi_number <= midi_end; midi_number++)
        {
            Instance.load_piano_audio_clip_if_not_in_dic(midi_number, out _, audio_type);
        }
    }

    public static void preload_all_audio_clips(JAudioSourceType audio_type)
    {
        if (audio_type == JAudioSourceType.Synth)
        {
            return;
        }
        if (audio_type != m_last_audio_type_loaded_to_cache_dic)
        {
            m_midi_AudioClip_dic.Clear();
            m_last_audio_type_loaded_to_cache_dic = audio_type;
        }
        for (int midi_number = m_lowest_midi_to_preload_audio_clip; midi_number <= m_max_midi_to_preload_audio_clip; midi_number++)
        {
            Instance.load_piano_audio_clip_if_not_in_dic(midi_number, out _, audio_type);
        }
    }



    public AudioSource GetAudioSource(int midi_number, bool load_if_not_found)
    {
        var key_in_dic  =m_midi_AudioSource_dic.TryGetValue(midi_number, out var audio_source);

        if (key_in_dic)
        {
            return audio_source;
        }
        if(false== load_if_not_found)
        {
            return null;
        }
        //failed to find audio source, even though maybe it means there is one with this name, but without an AudioClit, in that case don't create a new AudioSource, use the one we have
        load_piano_audio_clip_if_not_in_dic(midi_number, out audio_source);
        return audio_source;

    }


    public AudioClip load_piano_audio_clip_if_not_in_dic(int midi_number, out AudioSource audio_source, JAudioSourceType audio_type = JAudioSourceType.Piano1)
    {

        audio_source = null;
        if(m_midi_AudioClip_dic.TryGetValue(midi_number, out var audio_clip))
        {
            // A cached clip always has a source, because add_AudioSource runs right after a clip
            // is loaded.
            var source_found = m_midi_AudioSource_dic.TryGetValue(midi_number, out audio_source);
            if (false== source_found)
            {
                JLogger.Instance.JDebug_Error("Failed to find audio source for midi number " + midi_number, null, JLogger.WarningLevel.L3_Important);
                return null;
            }
            //already loaded into memory
            return audio_clip;
        }
        //not loaded into memory yet
        audio_clip = load_piano_audio_clip(midi_number, audio_type);
        // The source is created even when the clip failed to load (null clip). Later lookups
        // therefore find that source and do not try to load again.
        audio_source = add_AudioSource(midi_number, audio_clip);
        
        return audio_clip;
    }


    private AudioSource add_AudioSource(int midi_number,AudioClip audio_clip)
    {
        if (m_midi_AudioSource_dic.ContainsKey(midi_number))
        {
            Debug.LogError("Failed to add audio source for midi number " + midi_number + " since it already exists");
            return m_midi_AudioSource_dic[midi_number]; 
        }

        var  audio_source = gameObject.AddComponent<AudioSource>();
        audio_source.clip = audio_clip;
        
        
        m_midi_AudioSource_dic.Add(midi_number, audio_source);

        return audio_source;

    }

    //Loads the audio file for a given note (midi_number) from Resources and caches it
    private static AudioClip load_piano_audio_clip(int midi_number, JAudioSourceType audio_type)
    {
        AudioClip audio_clip;
        var audio_resource_name = get_audio_resource_name(audio_type, midi_number);
        audio_clip = Resources.Load<AudioClip>(audio_resource_name);


        if (audio_clip == null)
        {
            Debug.LogError("Failed to load piano sound of file " + audio_resource_name);
            return null;
        }
        // Add throws on a duplicate key. This is only reached after the TryGetValue miss in
        // load_piano_audio_clip_if_not_in_dic.
        m_midi_AudioClip_dic.Add(midi_number, audio_clip);
        return audio_clip;
    }
    public static void set_bg_music_IsActive(bool isActive)
    {
        m_is_BgMusic_active = isActive;
    }

    //bpm - beats per minute. If 0 will use default bpm
    //offset_in_quarters - how many quarters to add to the bg loop to compensate for 0 offset bpm and song start offset (e.g. when drums play with 4 empty quarters and song plays right away, offset_in_quarters should be 4)
    public static IEnumerator set_bg_music(string audioFileName, double bpm, double offset_in_quarters, int track_volume, int piano_volume, bool loop, bool play)
    {

        // An empty file name turns the backing track off, and no loading is done.
        if (string.IsNullOrEmpty(audioFileName))
        {
            m_is_BgMusic_active = false;
            yield break;
        }
        m_current_used_BgMusic_quarters_offset = offset_in_quarters;
        m_track_volume = track_volume;
        m_piano_volume = piano_volume;
        bool loop_changed = false;
        if (loop != m_paly_bg_music_in_loop)
        {
            loop_changed = true;
        }
        bool bpm_changed = false;
        if (bpm != m_current_used_BgMusic_file_BPM)
        {
            bpm_changed = true;
        }
        m_paly_bg_music_in_loop = loop;

        if (m_BgMusic_audio_source != null)
        {
            m_BgMusic_audio_source.loop = loop;
        }

        if (audioFileName == m_current_used_BgMusic_fileName)//bg music stayed the same file
        {
            if (false == loop_changed && false == bpm_changed)
            {
                m_is_BgMusic_active = true;
                yield break;
            }
        }
        m_is_BgMusic_active = false;


        yield return LoadAudioClipFromPersistentData(audioFileName, bpm, loop, play, audio_clip_is_redy_callback);
    }



    //bpm is passed here just to be later in the callback
    public static IEnumerator LoadAudioClipFromPersistentData(string audioFileName, double bpm, bool loop, bool play, Action<AudioClip, double, string, bool> audio_clip_is_redy_callback)
    {
        // Files are looked up per web API environment under the persistent data folder, in an
        // "Assets" subfolder.
        string saveDirectory = Path.Combine(Application.persistentDataPath, LevelManager.m_webAPI_env.ToString(), "Assets");

        // Full path to the audio file,including extension like  .wav ".mp3", ".ogg"
        string audioFilePath = Path.Combine(saveDirectory, audioFileName);

        // Check if the file exists
        if (!File.Exists(audioFilePath))
        {
            JLogger.Instance.JDebug_Error("Audio file not found at: " + audioFilePath, null, JLogger.WarningLevel.L3_Important);

            audio_clip_is_redy_callback(null, 0, audioFileName, false);
            yield break;
        }


        // Determine the AudioType based on file extension
        AudioType audioType = GetAudioTypeFromFileName(audioFileName);

        // Only the extensions mapped in GetAudioTypeFromFileName can be loaded. Any other
        // extension reports failure through the callback.
        if (audioType == AudioType.UNKNOWN)
        {
            JLogger.Instance.JDebug_Error("Error loading audio file " + audioFileName + "   unknown file type", null, JLogger.WarningLevel.L3_Important);
            audio_clip_is_redy_callback(null, 0, audioFileName, false);
            yield break;
        }

        // Load the audio clip from the file URI
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file://" + audioFilePath, audioType))
        {
            // Suspends the coroutine until the file has been read.
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                JLogger.Instance.JDebug_Error("Error loading audio file " + audioFilePath + "   error=" + www.error, null, JLogger.WarningLevel.L3_Important);
                audio_clip_is_redy_callback(null, 0, audioFileName, false);
                yield break;
            }
            else
            {
                // Extract AudioClip from the request
                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                // Only looped tracks are trimmed to whole beats, so each loop restarts on a beat
                // boundary.
                if (loop)
                {
                    clip = AdjustAudioClipLength(clip, bpm);
                }
                audio_clip_is_redy_callback(clip, bpm, audioFileName, play);
            }
        }
    }


    private static void audio_clip_is_redy_callback(AudioClip clip, double bpm, string fileName, bool play)
    {
        if (clip == null)
        {
            J_sound_manager.do_empty_click_sound();
            JLogger.Instance.JDebug_Error("Failed to load the audio clip " + fileName, null, JLogger.WarningLevel.L3_Important);
            return;
        }
        // Clips with bpm 0 are rejected because the pitch ratio divides by the file BPM.
        if (bpm == 0)
        {
            J_sound_manager.do_empty_click_sound();
            JLogger.Instance.JDebug_Error("Failed to load the audio clip " + fileName + " bpm==0", null, JLogger.WarningLevel.L3_Important);
            return;
        }

        Debug.Log($"Audio clip successfully loaded! file={fileName} bpm={bpm}");


        m_BgMusic_audio_source.clip = clip;
        // The file BPM must be stored before SetBgMusicBPM, so the pitch ratio is computed against
        // the new clip.
        m_current_used_BgMusic_file_BPM = bpm;
        m_is_BgMusic_active = true;
        SetBgMusicBPM(car.m_bpm);

        if (play)
        {
            PlayBgMusic();
        }
    }

    // Function to adjust an AudioClip to a bpm after clyp lenth plays, in the nearest bpm dividance
    public static AudioClip AdjustAudioClipLength(AudioClip originalClip, double bpm)
    {
        //length of each beat (in seconds)
        double beat_time_length = 60.0f / bpm;
        double clip_length_in_beats = (double)originalClip.length / beat_time_length; //14.8500 sec  /  (1 / 1.3889f =0.72)  => 20.8986
        // With bpm 120 a beat is 0.5 s. A 10.3 s clip is 20.6 beats, rounded to 21, giving a
        // target of 10.5 s. Rounding may therefore extend the clip with silence as well as trim
        // it.
        double floorValue = Math.Round(clip_length_in_beats, 0); // Round to the nearest whole number  20.8986 -> 21

        //already perfect length
        if(Math.Abs(floorValue- clip_length_in_beats) <0.001)
        {
            return originalClip;
        }
        double adjusted_length = floorValue * beat_time_length;
        return AdjustAudioClipSeconds(originalClip, (float)adjusted_length);
    }

    public static  AudioClip AdjustAudioClipSeconds(AudioClip originalClip, float targetLengthInSeconds)
    {
        int sampleRate = originalClip.frequency; // The sample rate of the original clip
        int channels = originalClip.channels; // Number of audio channels (1 for mono, 2 for stereo)
        
        // Calculate the length of the clip Frequency is s the number of audio samples per second.
        //There are sampleRate (e.g., 48,000) audio samples per second (assuming 48kHz frequency)
        //Multiplying by targetLength converts time (in seconds) into sample counts.
        //Multiplying by channels accounts for all audio channels (e.g., 2 for stereo).
        var target_samples_count = Mathf.FloorToInt(sampleRate * targetLengthInSeconds * channels);

        // Fetch the audio data from the original clip
        float[] originalData = new float[originalClip.samples * channels];
        // GetData fills the array with interleaved samples of all channels, starting at sample 0.
        originalClip.GetData(originalData, 0);
        float[] adjustedData = new float[target_samples_count];

        // Trim or extend the audio data
        if (originalClip.length > targetLengthInSeconds)
        {
            // Trim
            for (int i = 0; i < target_samples_count; i++)
            {
                adjustedData[i] = originalData[i];
            }
        }
        else
        {
            // Extend with silence
            for (int i = 0; i < originalData.Length; i++)
            {
                adjustedData[i] = originalData[i];
            }
            for (int i = originalData.Length; i < target_samples_count; i++)
            {
                adjustedData[i] = 0;
            }
        }

        //number of samples In Unity, when you create an AudioClip using the AudioClip.Create method, the lengthSamples parameter specifies the number of samples per channel, not the total number of samples across all channels. This means that the total amount of audio data stored in the clip accounts for the number of channels. 
        var lengthSamples = target_samples_count / channels;
        AudioClip adjustedClip = AudioClip.Create("AdjustedClip", lengthSamples, channels, sampleRate, false);
        adjustedClip.SetData(adjustedData, 0);

        return adjustedClip;
    }

    // Helper function to determine AudioType from file extension
    private static AudioType GetAudioTypeFromFileName(string fileName)
    {
        string extension = Path.GetExtension(fileName).ToLower();
        switch (extension)
        {
            case ".wav":
                return AudioType.WAV;
            case ".mp3":
            case ".mp2":
                return AudioType.MPEG;
            case ".ogg":
                return AudioType.OGGVORBIS;
            case ".aiff":
            case ".aif":
                return AudioType.AIFF;
            default:
                JLogger.Instance.JDebug_Error("Unknown or unsupported audio file extension: " + extension + "  filename=" + fileName, null, JLogger.WarningLevel.L3_Important);
                return AudioType.UNKNOWN;
        }
    }

    private static string get_audio_resource_name(JAudioSourceType audio_type, int midi_number)
    {
        // Midi 60 gives octave 4 and key index 0, so the name is "C4". Midi 61 gives "C#4".
        int octave = (midi_number / 12) - 1; //  /12 number of keys in a row starting with first c
        int keyIndex = midi_number % 12; // gives the index of the key within the current octave

        return "Sounds/Piano01/" + OneOctaveNoteNamesCDE_sharp[keyIndex] + octave.ToString();
    }

}
