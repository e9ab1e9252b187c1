using System;
using System.Linq;
using jp.kshoji.unity.midi.win32;
using UnityEngine;
using Xunit;
using static TestGame;

/// The MIDI keyboard as a user plays it: the connection shown in the left panel, notes handed to the
/// left panel (keys held, velocity) and to car's note queue (the piano sound in the menus), and the
/// C + E shortcut that every screen waits for.
public class MidiInputTests
{
    const string Velocity = "AlertCanvas/LeftPanel/Slider_Velocity";
    const string ConnectedSign = "AlertCanvas/LeftPanel/Image_MidiConnected";

    [Fact]
    public void C_and_E_on_the_title_moves_on_as_the_start_button_does() => InFreshGame(host =>
    {
        Assert.Null(GameObject.Find("AlertCanvas/LeftPanel/Button_MidiDisconnected"));   // the keyboard GameHost connects shows as connected
        Assert.NotNull(GameObject.Find(Velocity));
        host.Command("note 60");
        Assert.NotNull(GameObject.Find("Panels/Title"));
        host.Command("note 64");
        host.Frame();
        Assert.NotNull(GameObject.Find("Panels/Products"));
        Assert.Null(GameObject.Find("Panels/Title"));
        foreach (var line in new[] { "release 60", "release 64" }) host.Command(line);
    });

    [Fact]
    public void The_receiver_hands_over_connection_notes_and_velocity() => InFreshGame(host =>
    {
        MidiPlugin.Instance.DisconnectDevice();
        host.Frame(); host.Frame();
        Assert.False(LeftPanel.is_midi_connected());
        Assert.NotNull(GameObject.Find("AlertCanvas/LeftPanel/Button_MidiDisconnected"));
        Assert.Null(GameObject.Find(Velocity));
        Assert.Null(GameObject.Find(ConnectedSign));
        MidiPlugin.Instance.ConnectDevice("MIDI keyboard");
        host.Frame(); host.Frame();
        Assert.True(LeftPanel.is_midi_connected());
        Assert.Null(GameObject.Find("AlertCanvas/LeftPanel/Button_MidiDisconnected"));
        Assert.NotNull(GameObject.Find(ConnectedSign));

        int played = AudioSource.played.Count;
        host.Command("note 67 90");
        host.Frame();
        Assert.Equal(new[] { 67 }, LeftPanel.m_currently_midi_keys_pressed.ToArray());
        Assert.InRange(GameObject.Find(Velocity).GetComponent<UnityEngine.UI.Slider>().value, 80, 90);   // fades from 90 over 0.4 s
        Assert.True(AudioSource.played.Count > played, "the note in car's queue did not sound in the menus");
        host.Command("release 67");
        Assert.Empty(LeftPanel.m_currently_midi_keys_pressed);
        host.Wait(0.5);
        Assert.Equal(0, GameObject.Find(Velocity).GetComponent<UnityEngine.UI.Slider>().value);
    });

    [Fact]
    public void The_C_and_E_wait_needs_C_and_E_alone_in_one_octave() => InFreshGame(host =>
    {
        foreach (var line in new[] { "note 67", "note 60", "note 64" }) host.Command(line);   // G C E: another key is held
        host.Frame();
        Assert.NotNull(GameObject.Find("Panels/Title"));
        foreach (var line in new[] { "release 60", "release 64", "release 67", "note 60", "note 76" }) host.Command(line);   // C4 and E5
        host.Frame();
        Assert.NotNull(GameObject.Find("Panels/Title"));
        host.Command("release 76");
        host.Command("note 64");   // C4 still held, now with E4
        host.Frame();
        Assert.NotNull(GameObject.Find("Panels/Products"));
        foreach (var line in new[] { "release 60", "release 64" }) host.Command(line);
    });

    [Fact]
    public void Unplugged_a_level_offers_the_computer_keyboard_and_a_61_key_keyboard_plugged_in_is_known_by_its_name() => InFreshGame(host =>
    {
        host.Command("midi off");
        Assert.NotNull(GameObject.Find("AlertCanvas/LeftPanel/Button_MidiDisconnected"));
        foreach (var path in new[] { "Panels/Title/Button_Start", "Panels/Products/Button_Next", "Panels/Character_List/m_character_slots_content/#3", "LevelMap/Map/Biome_1/LevelButton_1" })
            host.Command("click " + path);
        Assert.Equal("Connect Your Piano Keyboard", Text("AlertCanvas/MessageBox/m_title"));
        host.Command("click AlertCanvas/MessageBox/Button2");                  // Use Computer Keyboard
        Assert.NotNull(GameObject.Find("AlertCanvas/MessageBox/PC_Keyboard_Image"));

        host.Command("midi on Roland 61");
        Assert.Null(GameObject.Find("AlertCanvas/LeftPanel/Button_MidiDisconnected"));
        Assert.Equal(61, GameDataManager.m_game_data.num_of_midi_keyboard_keys);
        Assert.False(GameDataManager.m_game_data.keyboard_manual_caliberation_is_needed);
    });

    /// A new start of the program in a new data folder, once the start-up sync is done and its message box closed.
    static void InFreshGame(Action<GameHost> job) => TestGame.InFreshGame((host, _) =>
    {
        CloseAnnouncement(host);
        Assert.NotNull(GameObject.Find("Panels/Title"));
        job(host);
    });
}
