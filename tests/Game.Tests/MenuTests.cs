/*
 * Drives the menu screens through click, point and type commands that the test host resolves by
 * object path, then checks the scene by finding objects and reading their texts. Each test starts
 * the program on an empty data folder through the local InFreshGame, which first reaches the
 * programs screen. Steps that finish over several frames are awaited with WaitFor, host.Wait or
 * host.Frame. The results are read from the static state in GameDataManager and from the files
 * written under the data folder's LocalDevelopment directory, so both the memory state and the
 * saved state are checked.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static TestGame;

/// The menu screens as a user goes through them: the first character, a profile added (taken and
/// locked characters refused), the programs switched and removed, the courses' progress.
public class MenuTests
{
    /// <summary>
    /// Path prefixes of the character slots and of the program slots; the slots are addressed below
    /// by name or as #n.
    /// </summary>
    const string Characters = "Panels/Character_List/m_character_slots_content";
    const string Programs = "Panels/Products/m_content_gobj";

    /// A new start of the program on an empty data folder, its announcement closed, up to the programs screen.
    static void InFreshGame(Action<GameHost, string> job) => TestGame.InFreshGame((host, data) =>
    {
        // Runs before every test's own steps, so each test begins on the programs screen.
        CloseAnnouncement(host);
        host.Command("click Panels/Title/Button_Start");
        // data is the path of the fresh data folder, which the tests use to read the saved files.
        job(host, data);
    });

    [Fact]
    public void The_first_character_and_an_added_profile_are_saved_and_taken_or_locked_characters_are_refused()
    {
        InFreshGame((host, data) =>
        {
            host.Command("click Panels/Products/Button_Next");               // no profile chosen yet: the characters
            host.Command($"click {Characters}/#3");
            Assert.NotNull(GameObject.Find("LevelMap"));                     // the first choice goes to the level map
            // The flag clears once the first character has been chosen, so later choices add
            // profiles instead.
            Assert.False(GameDataManager.m_product_game_data.first_subPlayer_wasnt_selected_yet);

            host.Command("click LevelMap/Button_Courses");
            host.Command("click Panels/Courses/Button_Profiles");
            // The first profile gets the default name.
            Assert.Equal("Player 1", Text("Panels/Character_Select/m_content_gobj/Slot_SubPlayer(Clone)/Text_Name"));
            host.Command("click Panels/Character_Select/m_content_gobj/m_plus_sign_slot_prefab(Clone)");
            host.Command($"click {Characters}/#3");                          // taken by player 1
            host.Command($"click {Characters}/#7");                          // locked: no level with 3 stars yet
            Assert.NotNull(GameObject.Find("Panels/Character_List"));
            // Neither refused choice added a profile, and the character list stays open.
            Assert.Single(GameDataManager.m_product_game_data.subPlayers);

            // An accepted added profile returns to the courses, unlike the very first choice,
            // which goes to the map.
            host.Command($"click {Characters}/#1");
            Assert.NotNull(GameObject.Find("Panels/Courses"));
            host.Command("click Panels/Courses/Button_Profiles");
            var profiles = GameObject.Find("Panels/Character_Select/m_content_gobj").transform.Cast<Transform>().Select(t => t.name).ToList();
            // The two profiles come first, then the slot that adds one.
            Assert.Equal(new[] { "Slot_SubPlayer(Clone)", "Slot_SubPlayer(Clone)", "m_plus_sign_slot_prefab(Clone)" }, profiles.Take(3));
            Assert.Equal(3, profiles.Count(n => n.StartsWith("m_lock_sign")));  // 6 profiles only with a licence

            // The session file for product 1 shows that the profiles reached disk, not only
            // memory.
            var saved = File.ReadAllText(Path.Combine(data, "LocalDevelopment", "PID001_PianoPatrol2ProductSession.dat"));
            var session = Newtonsoft.Json.JsonConvert.DeserializeObject<ProductGameData>(saved);
            // Slot #3 is character index 2 and #1 is index 0: the slot names start at 1 and the
            // indices start at 0.
            Assert.Equal(new[] { 2, 0 }, session.subPlayers.Select(s => s.active_character_index));
            // Index 1 is the profile just added, which becomes the active one.
            Assert.Equal(1, session.active_subPlayer);
        });
    }

    [Fact]
    public void A_program_is_switched_to_and_removed_but_the_built_in_one_can_only_be_reset()
    {
        InFreshGame((host, data) =>
        {
            host.Command($"click {Programs}/m_slot_add_prefab(Clone)");
            // The download list fills over frames, so the test waits for its first row.
            WaitFor(host, () => GameObject.Find("Panels/Downloads/m_programs_content/m_program_row_prefab(Clone)") != null);
            host.Command("click Panels/Downloads/m_programs_content/m_program_row_prefab(Clone)/Toggle_Program");
            host.Command("click Panels/Downloads/Button_Download");
            // The finished download switches the current program to 2 and shows a message box,
            // which is closed on the next line.
            WaitFor(host, () => GameDataManager.m_game_data.current_product_id == 2);
            host.Command("click AlertCanvas/MessageBox/Button_OK");

            // Clicking a slot switches back to that program.
            host.Command($"click {Programs}/Slot_Product_1");
            Assert.Equal(1, GameDataManager.m_game_data.current_product_id);
            Assert.Equal("Street Starter", GameDataManager.m_product.Title);

            // Clicking the icon opens the removal popup; for the built-in program it offers only
            // Cancel.
            host.Command($"click {Programs}/Slot_Product_1/Icon");             // built in: no remove
            Assert.Null(GameObject.Find("Panels/Products/Popup_DeleteProduct/Button_Delete"));
            Assert.Equal("Cancel", Text("Panels/Products/Popup_DeleteProduct/Button_Close/Text"));
            host.Command("click Panels/Products/Popup_DeleteProduct/Button_Close");

            host.Command($"click {Programs}/Slot_Product_2/Icon");
            Assert.Equal("Program: Folk Tunes", Text("Panels/Products/Popup_DeleteProduct/Text_Title"));
            host.Command("click Panels/Products/Popup_DeleteProduct/Button_Delete");
            // Removal is checked in three places: the slot list, the game data and the saved
            // master file.
            Assert.Null(GameObject.Find($"{Programs}/Slot_Product_2"));
            Assert.NotNull(GameObject.Find($"{Programs}/Slot_Product_1"));
            Assert.DoesNotContain(GameDataManager.m_game_data.product_descriptions, d => d.ProductId == 2);
            // The text search depends on the master file being written as indented JSON with this
            // exact spacing.
            Assert.DoesNotContain("\"ProductId\": 2,", File.ReadAllText(Path.Combine(data, "LocalDevelopment", "PianoPatrol2Master.dat")));
        });
    }

    [Fact]
    public void Courses_show_each_course_level_range_and_the_progress_of_the_active_profile()
    {
        InFreshGame((host, data) =>
        {
            host.Command("click Panels/Products/Button_Next");
            host.Command($"click {Characters}/#2");
            host.Command("click LevelMap/Button_Courses");
            // Program 1: the generated first course (45 levels), the generated F course, the server's course, the second F course.
            var slots = GameObject.Find("Panels/Courses/m_content_gobj").transform;
            // Reads a course slot's range text; a leading "n/" marks the course that holds the
            // current level.
            string Exp(int i) => slots.GetChild(i).Find("Text_Exp").GetComponent<TMP_Text>().text;
            // Tells whether a named child of a course slot is shown.
            bool On(int i, string child) => slots.GetChild(i).Find(child).gameObject.activeSelf;
            Assert.Equal(new[] { "1/[1-45]", "[46 - 57]", "[58 - 59]", "[60 - 67]" }, Enumerable.Range(0, 4).Select(Exp));
            // The course from the server is named by its own id, 101.
            Assert.Equal("Slot_Course_101", slots.GetChild(2).name);

            // The index starts at 0, so 46 means levels 1 to 47 are finished and level 48 is next.
            GameDataManager.GetSubPlayer().highest_levelIndex_finished = 46;  // levels 1-47 finished
            host.Command("click Panels/Courses/Button_Programs");
            // Leaving for the programs and coming back rebuilds the course list, so the new
            // progress shows.
            host.Command("click Panels/Products/Button_Next");
            Assert.True(On(0, "Level_Full"));
            Assert.Equal("[1 - 45]", Exp(0));
            Assert.False(On(1, "Level_Full"));
            Assert.Equal("48/[46-57]", Exp(1));
            // Two levels of this course are finished (46 and 47), so its slider stands at 2.
            Assert.Equal(2, slots.GetChild(1).Find("Slider").GetComponent<UnityEngine.UI.Slider>().value);
            // The focus frame moves to the course that holds the next level, level 48.
            Assert.True(On(1, "Frame_Focus"));
            Assert.False(On(0, "Frame_Focus"));
        });
    }

    [Fact]
    public void Without_a_MIDI_keyboard_a_level_asks_for_one_and_each_button_leads_on_its_own_way()
    {
        InFreshGame((host, data) =>
        {
            const string Box = "AlertCanvas/MessageBox/";
            host.Command("click Panels/Products/Button_Next");
            host.Command($"click {Characters}/#3");
            // With the MIDI device gone, starting a level asks for a keyboard; the frame that
            // follows lets the game see that it is gone.
            jp.kshoji.unity.midi.win32.MidiPlugin.Instance.DisconnectDevice();
            host.Frame();
            var opened = new System.Collections.Generic.List<string>();
            // Opened links show up as log messages starting with "OpenURL: ", so the test collects
            // those messages.
            Application.LogCallback collect = (m, _, _) => { if (m.StartsWith("OpenURL: ")) opened.Add(m); };
            Application.logMessageReceived += collect;
            try
            {
                host.Command("click LevelMap/Map/Biome_1/LevelButton_1");
                Assert.Equal("Connect Your Piano Keyboard", Text(Box + "m_title"));
                Assert.Equal("Get a Piano Patrol Keyboard", Text(Box + "Button1/Text_OK"));
                Assert.Null(GameObject.Find(Box + "Button_OK"));
                host.Command("click " + Box + "Button1");                       // the keyboard shop, nothing more
                Assert.Equal(new[] { "OpenURL: https://www.store.example/pages/buy-a-keyboard" }, opened);
                Assert.Null(GameObject.Find("AlertCanvas/MessageBox"));
                Assert.Null(GameObject.Find("LevelMap/NewCourse"));
            }
            finally { Application.logMessageReceived -= collect; }

            // The box asks again on the next try, since the shop button led nowhere else.
            host.Command("click LevelMap/Map/Biome_1/LevelButton_1");
            Assert.Equal("Use Computer Keyboard", Text(Box + "Button2/Text_OK"));
            host.Command("click " + Box + "Button2");                           // the computer keyboard's key map, then on to the level
            Assert.Equal("Playing With Your Computer Keyboard", Text(Box + "m_title"));
            Assert.NotNull(GameObject.Find(Box + "PC_Keyboard_Image"));
            Assert.Null(GameObject.Find(Box + "m_body"));
            host.Command("click " + Box + "Button_OK");
            Assert.Equal("COURSE - 1", Text("LevelMap/NewCourse/m_course_number"));
            // Only the shop link was opened; the computer-keyboard path opens none.
            Assert.Empty(opened.Skip(1));
            host.Command("click LevelMap/Map/Biome_1/LevelButton_17");           // a later box shows its text again
            Assert.StartsWith("Only the first 16 levels", Text(Box + "m_body"));
        });
    }

    [Fact]
    public void A_paged_message_goes_back_and_forth_and_its_last_page_calls_done()
    {
        InFreshGame((host, data) =>
        {
            const string Box = "AlertCanvas/MessageBox/";
            // -1 marks that the callback has not run yet.
            int done = -1;
            // The last argument is the value that the callback receives when the last page is
            // done.
            MessageBox.store_sequence_of_messages(new[] { "One", "Two", "Three" }, new[] { "a", "b", "c" }, p => done = p, 7);
            MessageBox.Show_sequence_of_messages();
            // The box is shown on a later frame, so the test lets one frame pass before reading
            // it.
            host.Frame();
            // The title shows the page as "n/count" after two spaces and a dash.
            Assert.Equal("One  - 1/3", Text(Box + "m_title"));
            Assert.Equal("Next", Text(Box + "Button_Play/Text_OK"));
            host.Command("click " + Box + "Button_Play");
            Assert.Equal("Two  - 2/3", Text(Box + "m_title"));
            Assert.Equal("b", Text(Box + "m_body"));
            host.Command("click " + Box + "Button1");                           // Prev
            Assert.Equal("One  - 1/3", Text(Box + "m_title"));
            host.Command("click " + Box + "Button_Play");
            // On later pages, Button2 moves forward: from page 2 this goes to page 3.
            host.Command("click " + Box + "Button2");
            Assert.Equal("Three  - 3/3", Text(Box + "m_title"));
            Assert.Equal("Done", Text(Box + "Button2/Text_OK"));
            // Reaching the last page does not call the callback; only Done calls it.
            Assert.Equal(-1, done);
            host.Command("click " + Box + "Button2");
            // Done called the callback with 7 and closed the box.
            Assert.Equal(7, done);
            Assert.Null(GameObject.Find("AlertCanvas/MessageBox"));
        });
    }

    [Fact]
    public void Pointing_at_an_open_or_a_locked_map_level_shows_its_number_title_and_description_after_a_moment()
    {
        InFreshGame((host, data) =>
        {
            host.Command("click Panels/Products/Button_Next");
            host.Command($"click {Characters}/#3");
            foreach (var i in new[] { 1, 2 })                                   // level 2 open, level 3 locked
            {
                // The list index starts at 0, so level i has button i + 1.
                var level = GameDataManager.m_all_levels[i];
                host.Command($"point LevelMap/Map/Biome_1/LevelButton_{i + 1}");     // from level 2, the pointer leaves it: its tooltip closes
                Assert.Null(GameObject.Find("AlertCanvas/Tooltip_White"));        // not before 0.6 seconds
                // WaitFor gives the tooltip up to 2 seconds to appear.
                Assert.True(WaitFor(host, () => GameObject.Find("AlertCanvas/Tooltip_White") != null, 2), "no tooltip");
                Assert.Equal(GameDataManager.make_string_in_user_note_naming($"{i + 1} - " + level.Title), Text("AlertCanvas/Tooltip_White/m_title"));
                Assert.Equal(GameDataManager.make_string_in_user_note_naming(level.Description), Text("AlertCanvas/Tooltip_White/m_body"));
            }
            // The button at index 2 (level 3) shows its lock, which confirms that the tooltip also
            // works for a locked level.
            Assert.True(Mirelix.MapController.Instance.MapLevelButtons[2].Lock.activeSelf);
        });
    }
}
