/*
 * Drives the settings panel, the in-game drawer, camera presets, the metronome and the developer
 * overlays, and checks what is shown and what is saved. Saved reads a session file back as text
 * with its spaces removed, so assertions can match its JSON key and value pairs. OpenSettings
 * opens the Settings panel directly, and BuildLevelOne clicks through the menus until level 1 is
 * ready to play. Most tests run in a fresh data folder; the restart test runs two starts on the
 * same folder to show that saved settings are read back.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Code;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TestGame;

/// Settings, the in-game drawer, camera presets, sounds and the developer overlays, as a user drives them.
public class SettingsTests
{
    /// <summary>
    /// Path prefixes of the Graphics and Levels tabs; a control name is appended to each.
    /// </summary>
    const string Graphics = "Panels/Settings/Group_Left/Content_Graphics/";
    const string Levels = "Panels/Settings/Group_Left/Content_Levels/";

    /// What the profiles panel's Settings button does (the menus on the way there are tested with the menus).
    static void OpenSettings(GameHost host)
    {
        Assets.Code.LevelManager.switch_to_Panels("Settings");
        host.Frame();
        Assert.NotNull(GameObject.Find("Panels/Settings"));
    }

    /// Level 1 built from the map, as a user gets there, waiting for Play.
    static void BuildLevelOne(GameHost host)
    {
        CloseAnnouncement(host);
        foreach (var path in new[] { "Panels/Title/Button_Start", "Panels/Products/Button_Next", "Panels/Character_List/m_character_slots_content/#3", "LevelMap/Map/Biome_1/LevelButton_1", "LevelMap/NewCourse/Button_Continue" })
            host.Command("click " + path);
        // Waits until the Train button exists and level building is no longer in progress; the 10
        // is the limit passed to WaitFor.
        Assert.True(WaitFor(host, () => GameObject.Find("MainGame/Canvas/Play_Options/Btn_Train") != null && !LevelManager.m_level_is_being_initialized, 10), "the level was not built");
    }

    /// <summary>
    /// Reads the data file of the given kind from the path GameDataManager gives and drops every
    /// space, so a key and its value match however the JSON is spaced.
    /// </summary>
    static string Saved(JFileDataType file) => File.ReadAllText(GameDataManager.get_data_file_name(file)).Replace(" ", "");

    [Fact]
    public void A_settings_toggle_is_saved_and_shown_again_after_a_restart_and_note_naming_switches_the_labels() => InDataFolder(data =>
    {
        // First start: change settings; the second start on the same folder checks they come back.
        using (var host = Start(data))
        {
            OpenSettings(host);
            Assert.Contains("Toggle_Terrain [on]", GameHost.Screen());
            host.Command("click " + Graphics + "Toggle_Terrain");
            // The toggle is written to the product session file right away, not only when the
            // program ends.
            Assert.Contains("\"do_terrain\":false", Saved(JFileDataType.ProductSession));
            host.Command("click " + Graphics + "Toggle_RepeatSign");

            // CDE and DoReMi are a radio pair: choosing DoReMi clears CDE, saves it, and the labels follow.
            host.Command("click " + Graphics + "Toggle_DoReMe");
            var screen = GameHost.Screen();
            Assert.Contains("Toggle_CDE [off]", screen);
            Assert.Contains("Toggle_DoReMe [on]", screen);
            Assert.Contains("\"Do + Mi to continue\"", screen);
            // The naming choice goes to the master game data file and is saved as the enum's
            // integer.
            Assert.Contains($"\"user_prefered_note_naming\":{(int)NoteNaming.DoReMi}", Saved(JFileDataType.MasterGameDataSession));
        }
        using (var host = Start(data))
        {
            OpenSettings(host);
            var screen = GameHost.Screen();
            Assert.Contains("Toggle_Terrain [off]", screen);
            Assert.Contains("Toggle_RepeatSign [on]", screen);
            Assert.Contains("Toggle_DoReMe [on]", screen);
            // The loaded product data agrees with the toggle shown.
            Assert.False(GameDataManager.m_product_game_data.do_terrain);
        }
    });

    [Fact]
    public void Levels_tab_unlocks_up_to_the_typed_level_and_locks_from_an_open_one_but_never_the_first() => InFreshGame((host, _) =>
    {
        OpenSettings(host);
        host.Command("click Panels/Settings/Group_Left/MenuText_Levels");
        Assert.NotNull(GameObject.Find(Levels + "Button_UnlockLevels"));
        Assert.Null(GameObject.Find("Panels/Settings/Group_Left/Content_Graphics"));

        host.Command("type " + Levels + "Input_UnlockTill 5");
        host.Command("click " + Levels + "Button_UnlockLevels");
        // Five open levels are indexes 0 to 4, so the highest finished index is 3, one below the
        // last open level.
        Assert.Equal(3, GameDataManager.GetSubPlayer().highest_levelIndex_finished);
        Assert.Contains("\"Levels unlocked: 5", GameHost.Screen());

        host.Command("type " + Levels + "Input_LockFrom 1");
        host.Command("click " + Levels + "Button_LockLevels");
        Assert.Contains("\"We cannot lock the first level\"", GameHost.Screen());
        // The refused lock leaves the progress unchanged.
        Assert.Equal(3, GameDataManager.GetSubPlayer().highest_levelIndex_finished);

        // From a locked level is refused; from the highest open one locks it alone.
        host.Command("type " + Levels + "Input_LockFrom 6");
        host.Command("click " + Levels + "Button_LockLevels");
        // Only five levels are open, so locking from level 6 is refused.
        Assert.Contains("\"Value is too big\"", GameHost.Screen());
        host.Command("type " + Levels + "Input_LockFrom 5");
        host.Command("click " + Levels + "Button_LockLevels");
        // Locking from level 5 leaves levels 1 to 4 open, so the highest finished index drops from
        // 3 to 2.
        Assert.Equal(2, GameDataManager.GetSubPlayer().highest_levelIndex_finished);

        host.Command("type " + Levels + "Input_LockFrom 3");
        host.Command("click " + Levels + "Button_LockLevels");
        // Locking from level 3 leaves 2 levels open and a highest finished index of 0; the count
        // shown is always that index plus 2 here.
        Assert.Equal(0, GameDataManager.GetSubPlayer().highest_levelIndex_finished);
        Assert.Contains("\"Levels unlocked: 2", GameHost.Screen());
    });

    [Fact]
    public void Drawer_switches_note_naming_and_cycles_the_metronome_mode_saving_both() => InFreshGame((host, _) =>
    {
        Assets.Code.LevelManager.Instance.switch_to_MainGame();
        host.Frame();
        const string drawer = "MainGame/Canvas/Buttons_panel/";
        // The label names the naming a click would switch to.
        var other = GameDataManager.get_user_note_naming() == NoteNaming.CDE ? NoteNaming.DoReMi : NoteNaming.CDE;
        host.Command("click " + drawer + "Button_CDE_DoReMi");
        // After one click the naming is the other one and the label shows the naming a further
        // click would choose.
        Assert.Equal(other == NoteNaming.DoReMi ? "C,D,E" : "Do,Re,Mi", Text(drawer + "Button_CDE_DoReMi/Text"));
        Assert.Contains($"\"user_prefered_note_naming\":{(int)other}", Saved(JFileDataType.MasterGameDataSession));
        host.Command("click " + drawer + "Button_CDE_DoReMi");
        Assert.Equal(other == NoteNaming.DoReMi ? "Do,Re,Mi" : "C,D,E", Text(drawer + "Button_CDE_DoReMi/Text"));
        // A second click goes back to the starting naming.
        Assert.NotEqual(other, GameDataManager.get_user_note_naming());

        // → off → till the first note (the metronome starts at the level's BPM) → entire song.
        car.m_bpm = 60;
        while (GameDataManager.m_game_data.metronome_mode != MetronomeMode.Off) host.Command("click " + drawer + "Button_Metronome");
        Assert.Equal(Metronome.MetronomeTimingMethod.Off, Metronome.m_metronome_mode);
        // With the metronome off, its sound button is hidden.
        Assert.Null(GameObject.Find(drawer + "Button_Metronome_Sound"));
        int played = AudioSource.played.Count;
        host.Command("click " + drawer + "Button_Metronome");
        Assert.Equal(MetronomeMode.TillFirstNote, GameDataManager.m_game_data.metronome_mode);
        // Only sounds played after the click are searched, and switching to TillFirstNote plays a
        // beat at once.
        Assert.Contains("metronome-01 beat", AudioSource.played.Skip(played));
        Assert.NotNull(GameObject.Find(drawer + "Button_Metronome_Sound"));
        host.Command("click " + drawer + "Button_Metronome");
        Assert.Contains($"\"metronome_mode\":{(int)MetronomeMode.EntireSong}", Saved(JFileDataType.MasterGameDataSession));
    });

    [Fact]
    public void Drawer_options_change_the_labels_staff_and_tips_of_the_built_level() => InFreshGame((host, _) =>
    {
        BuildLevelOne(host);
        const string drawer = "MainGame/Canvas/Buttons_panel/", key = "MainGame/Car/Piano/Keys/C0/key/0";
        // The note labels of the current naming on the staff; notes without one are skipped.
        var labels = create_buildings.Instance.m_grand_staff_notes_data.Select(n => GameDataManager.get_gameobject_according_to_naming(n.text_CDE, n.text_DoReMi)).Where(t => t != null).ToList();
        Assert.NotEmpty(labels);
        // The expected label of the first key, as the current naming names C.
        string cde = GameDataManager.get_user_note_naming() == NoteNaming.DoReMi ? "Do" : "C";
        Assert.Equal(cde, Text(key));

        // Piano + sheet → no text → sheet only → piano only.
        foreach (var (label, onNotes, onKeys) in new[] { ("NO TEXT", false, false), ("Sheet", true, false), ("Piano", false, true) })
        {
            host.Command("click " + drawer + "Button_ShowNotes");
            Assert.Equal(label, Text(drawer + "Button_ShowNotes/Text"));
            Assert.All(labels, t => Assert.Equal(onNotes, t.activeSelf));
            // The key label is expected only while the piano labels are on; otherwise Text is
            // expected to give null.
            Assert.Equal(onKeys ? cde : null, Text(key));
        }
        host.Command("click " + drawer + "Button_CDE_DoReMi");
        // After the earlier loop the piano labels are on, so the naming switch shows on the key at
        // once.
        Assert.Equal(cde == "C" ? "Do" : "C", Text(key));

        // Clef hidden (the staff lines stay), then staff and clef hidden.
        var staff = create_buildings.Instance.m_gameObjects_of_staff_cleff_time_key_signature;
        Assert.Contains(staff, g => g.name.StartsWith("Staff"));
        host.Command("click " + drawer + "Button_ShowStaff");
        // The first click keeps only objects whose names contain Staff active; the second hides
        // them all.
        Assert.All(staff, g => Assert.Equal(g.name.Contains("Staff"), g.activeSelf));
        host.Command("click " + drawer + "Button_ShowStaff");
        Assert.All(staff, g => Assert.False(g.activeSelf));

        // Thumb-under tips → finger numbers.
        host.Command("click " + drawer + "Button_ShowTips");
        Assert.Equal("Finger", Text(drawer + "Button_ShowTips/Text"));
        // Finger numbers and thumb-under tips are shown one at a time.
        Assert.True(create_buildings.m_inferred_finger_numbers_parent.activeSelf);
        Assert.False(create_buildings.m_ThumbUnder_tips_parent.activeSelf);
    });

    [Fact]
    public void Next_camera_preset_cycles_the_presets_of_the_level_kind_and_is_kept_for_the_profile() => InFreshGame((host, data) =>
    {
        // Indexes of the presets meant for one-floor levels, in order.
        int[] oneFloor = Enumerable.Range(0, GamePreset.Presets.Length).Where(i => !GamePreset.Presets[i].is_for_two_floors).ToArray();
        int first = GamePreset.get_next_preset(out _, false);
        // The first pick plus one pick per one-floor preset and one more, so the sequence wraps
        // past the last preset.
        var seen = Enumerable.Range(0, oneFloor.Length + 1).Select(_ => GamePreset.get_next_preset(out var p, false)).Prepend(first).ToArray();
        // Round-robin over the one-floor presets only, wrapping to the first after the last.
        int start = Array.IndexOf(oneFloor, first);
        // Each pick is the next one-floor index after the one before it; for example, with 3
        // presets starting at the second, the picks are 2nd, 3rd, 1st, 2nd.
        Assert.Equal(Enumerable.Range(0, seen.Length).Select(i => oneFloor[(start + i) % oneFloor.Length]), seen);
        Assert.Equal(seen.Last(), GameDataManager.GetSubPlayer().m_last_OneFloor_presetIndex_used);
        // The last choice is also written to the product session file.
        Assert.Contains($"\"m_last_OneFloor_presetIndex_used\":{seen.Last()}", Saved(JFileDataType.ProductSession));

        // A two-floor level goes on with a two-floor preset; the last one-floor choice is kept beside it.
        int two = GamePreset.get_next_preset(out var twoFloors, true);
        Assert.True(twoFloors.is_for_two_floors);
        Assert.Equal(two, GameDataManager.GetSubPlayer().m_last_TwoFloors_presetIndex_used);
        Assert.Equal(seen.Last(), GameDataManager.GetSubPlayer().m_last_OneFloor_presetIndex_used);
    });

    [Fact]
    public void A_camera_slider_moves_the_camera_and_the_mouse_wheel_sets_the_time_scale() => InFreshGame((host, _) =>
    {
        BuildLevelOne(host);
        host.Command("click MainGame/Canvas/Button_Eye");
        var camera = GameObject.Find("MainGame/Main Camera").transform;
        float y = camera.position.y;
        host.Command("slide MainGame/Canvas/EyeSettings/Slider_y 90");
        // Raising the y slider to 90 moves the camera up.
        Assert.True(camera.position.y > y, "the camera did not rise");

        host.Command("wheel -0.1");
        // One wheel step of -0.1 takes the time scale from 1 to 0.9, compared to 3 decimals, and
        // the label shows it.
        Assert.Equal(0.9f, Time.timeScale, 3);
        Assert.Equal("Time Scale : 0.9", Text("AlertCanvas/Text_TimeScale"));
    });

    [Fact]
    public void Metronome_clicks_once_a_beat_for_the_bpm_and_once_a_quarter_in_quarter_mode() => InFreshGame((host, _) =>
    {
        // At 120 BPM a beat is 0.5 seconds.
        car.m_bpm = 120;
        var clicks = new System.Collections.Generic.List<DateTime>();
        int count = AudioSource.played.Count;
        Metronome.set_metronome_mode(Metronome.MetronomeTimingMethod.TimeMode, car.m_bpm);
        // The sounds played are polled about every 5 ms for 1.6 seconds, and each beat is stamped
        // with the time it was found.
        for (var until = DateTime.UtcNow.AddSeconds(1.6); DateTime.UtcNow < until; )
        {
            for (; count < AudioSource.played.Count; count++) if (AudioSource.played[count] == "metronome-01 beat") clicks.Add(DateTime.UtcNow);
            host.Wait(0.005);
        }
        Metronome.StopMetronome();
        Assert.Equal(4, clicks.Count);       // at 0, 0.5, 1.0 and 1.5 seconds
        // Each gap between clicks must be close to the 0.5 second beat, with room for polling and
        // frame timing.
        foreach (var gap in clicks.Zip(clicks.Skip(1), (a, b) => (b - a).TotalSeconds)) Assert.InRange(gap, 0.44, 0.6);

        // By quarters: a click when the song passes a whole quarter (shifted by the sound's 0.3 offset), none going back.
        GameDataManager.m_game_data.metronome_mode = MetronomeMode.EntireSong;
        Metronome.set_metronome_mode(Metronome.MetronomeTimingMethod.QuarterFromBeginning);
        count = AudioSource.played.Count;
        // The Select runs when ToArray reads it, one value after another in order, and records how
        // many sounds each call played.
        var heard = new[] { 0, 0.5, 0.75, 0.6, 1.65, 1.75, 2.2 }.Select(q => { Metronome.set_quarters_from_the_beginning(q); int n = AudioSource.played.Count - count; count += n; return n; });
        // With the 0.3 offset added, 0.75 reaches 1.05 and passes quarter 1, 0.6 goes back and is
        // silent, 1.65 reaches only 1.95, 1.75 reaches 2.05 and clicks, and 2.2 stays before
        // quarter 3.
        Assert.Equal(new[] { 1, 0, 1, 0, 0, 1, 0 }, heard.ToArray());
    });

    [Fact]
    public void Developer_overlays_show_the_log_the_memory_report_and_fly_the_camera() => InFreshGame((host, _) =>
    {
        // Three quick clicks on the secret button show the on-screen log; Esc and 0 together hide it.
        for (int i = 0; i < 3; i++) host.Command("click AlertCanvas/LeftPanel/Button_Secret");
        // GUI.drawn holds the text drawn by on-screen GUI calls, so the log shows as text in it.
        Assert.Contains(GUI.drawn, t => t.Contains("Secret trigger activated!"));
        // Both keys are held for one frame and then released for another, so the pair is seen
        // pressed together.
        Keyboard.current.escapeKey.Set(true); Keyboard.current.digit0Key.Set(true); host.Frame();
        Keyboard.current.escapeKey.Set(false); Keyboard.current.digit0Key.Set(false); host.Frame();
        Assert.DoesNotContain(GUI.drawn, t => t.Contains("Secret trigger activated!"));
        for (int i = 0; i < 3; i++) host.Command("click AlertCanvas/LeftPanel/Button_Secret");
        // Clicks the GUI button labelled X, which closes the log.
        host.Command("click GUI:X");                                               // the log's close button
        host.Frame();
        Assert.DoesNotContain(GUI.drawn, t => t.Contains("Secret trigger activated!"));
        // Esc held first and 0 pressed after also opens the log.
        host.Command("key escape down"); host.Command("key digit0"); host.Command("key escape up");   // Esc held, then 0
        Assert.Contains(GUI.drawn, t => t.Contains("Secret trigger activated!"));
        host.Command("click GUI:X");

        // T + 0: the texture report; the same keys again close it.
        host.Command("key t down"); host.Command("key digit0"); host.Command("key t up");
        // The report must not end with a count of zero smaller items.
        Assert.Contains(GUI.drawn, t => t.Contains("--- TEXTURES REPORT ---") && !t.Contains("plus 0 smaller items"));   // the 1x1 blank art
        host.Command("key t down"); host.Command("key digit0"); host.Command("key t up");
        // The same T and 0 pair closes the texture report, so no report text is drawn.
        Assert.DoesNotContain(GUI.drawn, t => t.Contains("REPORT"));
        host.Command("key s down"); host.Command("key digit0"); host.Command("key s up");      // S + 0: the sounds, 1 s stereo clips
        Assert.Contains(GUI.drawn, t => t.Contains("<b>0.34 MB</b> | Connected |"));

        // End: free-fly; X slides the camera right at 20 units a second; Home ends it.
        Assets.Code.LevelManager.Instance.switch_to_MainGame();
        host.Frame();
        var camera = GameObject.Find("MainGame/Main Camera").transform;
        host.Command("key end");
        Assert.Contains("\"Free Fly Controls\"", GameHost.Screen());
        float x = camera.position.x;
        host.Command("key x down"); host.Wait(0.5); host.Command("key x up");
        // At 20 units a second, 0.5 seconds of X moves the camera about 10 units; the range allows
        // for frame timing.
        Assert.InRange(camera.position.x - x, 8, 13);
        host.Command("key home down"); host.Command("key home up");
        Assert.Contains("\"Free Fly Mode Deactivated\"", GameHost.Screen());
        x = camera.position.x;
        host.Command("key x down"); host.Wait(0.2); host.Command("key x up");
        // After Home, X no longer moves the camera.
        Assert.Equal(x, camera.position.x);
    });
}
