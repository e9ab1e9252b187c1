/*
 * Drives the game through its text command host to play levels end to end, then checks scores,
 * stars, lives, screens and saved progress. Play brings a fresh game from the title to a built
 * level, raises the BPM, presses a start button and waits for the bar to reach the first note. It
 * then stamps s_firstNote and hands the host and the level's playable notes to the test's lambda.
 * Timeline turns those notes into timed note/release lines, and WaitUntil paces them against
 * s_firstNote and the current BPM, so Play must run before either is used. Results are read back
 * from static game state such as car.m_game_stage and GameScore.m_level_score_results.
 */
using System;
using System.Linq;
using Assets.Code;
using Mirelix;
using UnityEngine;
using Xunit;
using static TestGame;

/// Playing the first generated level of the default program from the level map, as a user does:
/// title, programs, a character, the map, the level button, Play, then note/release lines on the MIDI keyboard.
public class PlayLevelTests
{
    /// <summary>
    /// Path prefix of the level buttons on the map; LevelButton_N is the button of level N, counted
    /// from 1.
    /// </summary>
    const string Map = "LevelMap/Map/Biome_1/";

    [Fact]
    public void A_level_played_right_finishes_with_its_stars_and_score_saved_and_unlocks_the_next()
    {
        Play((host, notes) =>
        {
            // Every note is pressed at its start and released at 90% of its length, so nothing is
            // wrong, late or skipped.
            foreach (var (at, line) in Timeline(notes)) { WaitUntil(host, at); host.Command(line); }
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");

            var results = GameScore.m_level_score_results;
            Assert.Equal(notes.Length, results.m_correct_notes);
            Assert.Equal(0, results.m_incorrect_notes + results.m_note_skipped);
            Assert.Equal(100, results.m_score);
            Assert.Equal(3, results.m_num_of_starts);

            // The after-level screens, each left as a user does, end on the map with level 2 open.
            Assert.True(WaitFor(host, () => GameObject.Find("Panels/3_Stars_Bonus") != null, 15), "no 3 stars bonus");
            Assert.Equal(PlayerCharactersSet.m_player_characters[6].person_name, Text("Panels/3_Stars_Bonus/Slot_Character(Clone)/Text_Name"));     // the character the first 3 stars unlock
            // Each pair is a button to click and the panel that click must lead to; Command
            // returns an empty string when the click went through.
            foreach (var (exit, next) in new[] { ("3_Stars_Bonus/Button_Continue", "Level_Complited_Bonus"), ("Level_Complited_Bonus/Button_Exit", "Collected_Rewards"), ("Collected_Rewards/Button_Exit", "LevelUp") })
            {
                Assert.Equal("", host.Command("click Panels/" + exit));
                Assert.True(WaitFor(host, () => GameObject.Find("Panels/" + next) != null, 5), "no " + next);
            }
            // The LevelUp screen is left from the MIDI keyboard: two keys pressed together, then
            // both released, after which the map must come back.
            host.Command("note 60"); host.Command("note 64"); host.Command("release 60"); host.Command("release 64");
            Assert.True(WaitFor(host, () => GameObject.Find("LevelMap") != null, 5), "not back on the map");

            var player = GameDataManager.GetSubPlayer();
            int levelId = GameDataManager.m_all_levels[0].LevelId;
            // The index is 0-based, so 0 means level 1 is the highest level finished.
            Assert.Equal(0, player.highest_levelIndex_finished);
            Assert.Equal(3, player.levelId_starCount_dic[levelId]);
            Assert.Equal(100, player.levelId_score_dic[levelId]);
            var buttons = MapController.Instance.MapLevelButtons;
            Assert.True(buttons[0].RightStar.activeSelf);
            Assert.Equal("100", buttons[0].scoreText.text);
            // The lock of level 2 is awaited rather than checked at once, since it may clear some
            // frames later; level 3 must stay locked.
            Assert.True(WaitFor(host, () => !buttons[1].Lock.activeSelf, 5), "level 2 still locked");     // the unlock party
            Assert.True(buttons[2].Lock.activeSelf);

            // Saved for the profile: a fresh load of the session file holds the same figures.
            GameDataManager.m_product_game_data = null;
            Assert.True(GameDataManager.LoadGameDataJson_ProductSession());
            Assert.Equal(3, GameDataManager.GetSubPlayer().levelId_starCount_dic[levelId]);
            Assert.Equal(100, GameDataManager.GetSubPlayer().levelId_score_dic[levelId]);
        });
    }

    [Fact]
    public void A_wrong_note_and_a_missed_note_are_counted_and_the_level_is_not_passed_with_full_marks()
    {
        Play((host, notes) =>
        {
            var timeline = Timeline(notes);
            // The first note is played a semitone off, the second is left out, the rest are right.
            foreach (var (at, line) in timeline)
            {
                string l = line;
                // Every line timed before the second note's start that ends with the first note's
                // number, both its press and its release, gets a number one higher, so the two
                // still match; note 60 becomes note 61.
                if (line.EndsWith(" " + Midi(notes[0])) && at < notes[1].quarters_from_beginning) l = line.Replace(Midi(notes[0]).ToString(), (Midi(notes[0]) + 1).ToString());
                else if (at >= notes[1].quarters_from_beginning && at < notes[2].quarters_from_beginning) continue;
                WaitUntil(host, at); host.Command(l);
            }
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");

            var results = GameScore.m_level_score_results;
            Assert.Equal(1, results.m_incorrect_notes);
            Assert.True(results.m_note_skipped >= 1, "the missed note was not counted");
            // All notes but the off one and the left-out one must be right.
            Assert.Equal(notes.Length - 2, results.m_correct_notes);
            Assert.True(results.m_score < 100);
        });
    }

    const string Canvas = "MainGame/Canvas/";

    [Fact]
    public void A_beam_closing_on_a_rest_leaves_its_number_to_the_next_beam_of_the_measure() => InFreshGame((host, _) =>
    {
        CloseAnnouncement(host);
        // Title, programs, then the character in slot 3, which leads to the map.
        foreach (var path in new[] { "Panels/Title/Button_Start", "Panels/Products/Button_Next", "Panels/Character_List/m_character_slots_content/#3" }) host.Command("click " + path);
        // With divisions 2 a quarter has two units, so a duration of 1 is an eighth, and four
        // eighths fill the 2/4 measure.
        static string Eighth(string what, string beam) => $"<note>{what}<duration>1</duration><voice>1</voice><type>eighth</type><beam number=\"1\">{beam}</beam></note>";
        // The first level's score is replaced before its button is clicked, so the level is built
        // from it: beam 1 opens on C and closes on a rest, then opens again on D and closes on E.
        GameDataManager.m_all_levels[0].Xml = "<score-partwise><part-list><score-part id=\"P1\"/></part-list><part id=\"P1\"><measure number=\"1\">"
            + "<attributes><divisions>2</divisions><time><beats>2</beats><beat-type>4</beat-type></time><clef><sign>G</sign><line>2</line></clef></attributes>"
            + Eighth("<pitch><step>C</step><octave>4</octave></pitch>", "begin") + Eighth("<rest/>", "end")
            + Eighth("<pitch><step>D</step><octave>4</octave></pitch>", "begin") + Eighth("<pitch><step>E</step><octave>4</octave></pitch>", "end")
            + "</measure></part></score-partwise>";
        host.Command($"click {Map}LevelButton_1");
        host.Command("click LevelMap/NewCourse/Button_Continue");
        // The level counts as built once the Train button exists and initialization has finished.
        Assert.True(WaitFor(host, () => GameObject.Find(Canvas + "Play_Options/Btn_Train") != null && !LevelManager.m_level_is_being_initialized, 10), "the level was not built");
        // Single also requires exactly one E; its beam lines must exist, so the second beam with
        // the same number 1 was drawn.
        Assert.NotNull(create_buildings.Instance.m_grand_staff_notes_data.Single(n => n.note.Pitch.Step == 'E').beam_line_gobj_list);
    });

    [Fact]
    public void Training_waits_on_a_missed_note_with_the_countdown_and_fails_at_the_end_when_the_wait_ran_out()
    {
        Play((host, notes) =>
        {
            // The first note is left out: the song waits on it with the countdown, and goes on once it is played.
            Assert.True(WaitFor(host, () => car.m_is_in_wait_mode, 10), "training did not wait on the missed note");
            // full is the wait length times 10, as an int; with a TrainingMaxWait of 3 it is 30.
            int full = (int)(GameDataManager.get_current_level().TrainingMaxWait * 10);
            // The text is TIME: and a number, which Substring(5) takes; that number must drop
            // below full within 2, showing the countdown runs.
            Assert.True(WaitFor(host, () => int.Parse(Text("MainGame/Car/m_TimeLeft_text").Substring(5)) < full, 2), "no countdown");
            Press(host, notes[0]);
            // Pressing the awaited note ends the wait without failing the mission.
            Assert.False(car.m_is_in_wait_mode);
            Assert.False(car.m_is_mission_failed);

            // The next one is left out till the countdown runs out: the song still waits for it, and the level fails at the street's end.
            Assert.True(WaitFor(host, () => car.m_is_in_wait_mode, 10), "training did not wait on the second missed note");
            // The run-out is allowed full / 10 + 2, so 30 / 10 + 2 = 5 for a full of 30.
            Assert.True(WaitFor(host, () => Text("MainGame/Car/m_TimeLeft_text") == "TIME:0", full / 10 + 2), "the countdown did not run out");
            // A countdown that ran out fails the mission and takes the lives to 0, yet the song
            // keeps waiting on its notes.
            Assert.True(car.m_is_mission_failed);
            Assert.Equal(0, GameScore.get_number_of_lives_left());
            // Each later note, from the one that ran out on, is pressed once the game waits for
            // it; the loop also goes on once the level has ended, pressing into the ended level.
            foreach (var n in notes.Skip(1))
            {
                Assert.True(WaitFor(host, () => car.m_is_in_wait_mode || car.m_game_stage != car.GameStage.Started, 10), "no wait on " + n.id);
                Press(host, n);
            }
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");
            // A failed training ends on the retry panel and saves no stars.
            Assert.Equal(car.GameStage.WaitForRetry, car.m_game_stage);
            Assert.NotNull(GameObject.Find(Canvas + "Retry_Panel"));
            Assert.Empty(GameDataManager.GetSubPlayer().levelId_starCount_dic);
        }, "Btn_Train");
    }

    [Fact]
    public void Play_is_locked_on_the_highest_unlocked_level_until_its_training_is_passed()
    {
        Play((host, notes) =>
        {
            // Play set passed_training_in_highest_unlocked_level to false for Btn_Train, so only
            // the locked Play button may be active here.
            var options = GuiManager.get_main_game_panel("Play_Options").transform;     // hidden while the level plays
            Assert.True(options.Find("Btn_Play_Locked").gameObject.activeSelf);
            Assert.False(options.Find("Btn_Play_Unlocked").gameObject.activeSelf);
            // The training is played through without a mistake.
            foreach (var (at, line) in Timeline(notes)) { WaitUntil(host, at); host.Command(line); }

            // Passed: the level starts over, and Show Time unlocks Play.
            Assert.True(WaitFor(host, () => GameObject.Find(Canvas + "Play_Options/Btn_Play_Unlocked") != null, 30), "Play was not unlocked");
            Assert.Null(GameObject.Find(Canvas + "Play_Options/Btn_Play_Locked"));
            // The now unlocked Play starts the count-in of a real play, with training mode off.
            Assert.Equal("", host.Command("click " + Canvas + "Play_Options/Btn_Play_Unlocked"));
            Assert.Equal(car.GameStage.PlayMetronome, car.m_game_stage);
            Assert.False(car.m_is_train_mode);
        }, "Btn_Train");
    }

    [Fact]
    public void Autoplay_plays_for_the_player_who_takes_over_with_I_play_and_a_level_ended_in_autoplay_only_stops()
    {
        Play((host, notes) =>
        {
            Assert.Null(GameObject.Find("MainGame/ScoreSummary_Canvas"));      // hidden while the level is played
            // AutoPlay sets the flag and swaps its button for I Play.
            Assert.Equal("", host.Command("click " + Canvas + "Stop_Panel/Button_AutoPlay"));
            Assert.True(car.m_is_auto_play);
            Assert.NotNull(GameObject.Find(Canvas + "Stop_Panel/Button_I_Play"));
            Assert.Null(GameObject.Find(Canvas + "Stop_Panel/Button_AutoPlay"));
            // Autoplay must score the first note by itself within 5.
            Assert.True(WaitFor(host, () => GameScore.m_level_score_results.m_correct_notes >= 1, 5), "autoplay did not play the first note");

            // I Play hands control back and swaps the buttons again.
            Assert.Equal("", host.Command("click " + Canvas + "Stop_Panel/Button_I_Play"));
            Assert.False(car.m_is_auto_play);
            Assert.NotNull(GameObject.Find(Canvas + "Stop_Panel/Button_AutoPlay"));
            Assert.Null(GameObject.Find(Canvas + "Stop_Panel/Button_I_Play"));

            // Back to autoplay to the end: a demo run stops at the retry panel and keeps nothing.
            host.Command("click " + Canvas + "Stop_Panel/Button_AutoPlay");
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");
            Assert.Equal(car.GameStage.WaitForRetry, car.m_game_stage);
            Assert.NotNull(GameObject.Find(Canvas + "Retry_Panel"));
            // A level ended in autoplay counts no wrong notes, saves no stars and leaves level 2
            // locked.
            Assert.Equal(0, GameScore.m_level_score_results.m_incorrect_notes);
            Assert.Empty(GameDataManager.GetSubPlayer().levelId_starCount_dic);
            Assert.True(MapController.Instance.MapLevelButtons[1].Lock.activeSelf);
        });
    }

    [Fact]
    public void Stop_and_Retry_start_the_level_over_the_BPM_goes_down_to_its_floor_and_wrong_notes_fail_it_when_the_lives_run_out()
    {
        Play((host, notes) =>
        {
            // Stop ends the play at once: the retry panel shows and the stop panel goes.
            Assert.Equal("", host.Command("click " + Canvas + "Stop_Panel/Button_Stop"));
            Assert.Equal(car.GameStage.WaitForRetry, car.m_game_stage);
            Assert.NotNull(GameObject.Find(Canvas + "Retry_Panel"));
            Assert.Null(GameObject.Find(Canvas + "Stop_Panel"));

            int bpm = car.m_bpm;
            host.Command("click " + Canvas + "Button_BPM_Down");
            // Each BPM Down click lowers the BPM by 10.
            Assert.Equal(bpm - 10, car.m_bpm);
            while (car.m_bpm > 10) host.Command("click " + Canvas + "Button_BPM_Down");
            host.Command("click " + Canvas + "Button_BPM_Down");
            Assert.Equal(10, car.m_bpm);                     // the floor
            Assert.Equal("BPM:       10", Text("MainGame/Car/m_BPM_text"));
            while (car.m_bpm < 60) host.Command("click " + Canvas + "Button_BPM_Up");

            // Retry clears the counts and waits for the start button again.
            Assert.Equal("", host.Command("click " + Canvas + "Retry_Panel/Button_Retry"));
            Assert.Equal(car.GameStage.WaitForStartButton, car.m_game_stage);
            Assert.Equal(0, GameScore.m_level_score_results.m_correct_notes + GameScore.m_level_score_results.m_note_skipped);

            // Played again: each wrong note costs one of the level's 3 lives (it has more than 4 notes), and the last one fails it.
            Assert.Equal("", host.Command("click " + Canvas + "Play_Options/Btn_Play_Unlocked"));
            Assert.True(WaitFor(host, () => car.Instance.m_blurBarStage == car.BlueBarStage.AfterFirstNote, 15), "the bar never reached the first note");
            // Three wrong presses, two semitones above the first note; before each one the level
            // must still be running with one life fewer than before the last, and after the third
            // no life is left.
            for (int lives = 3; lives > 0; lives--)
            {
                Assert.Equal(car.GameStage.Started, car.m_game_stage);
                Assert.Equal(lives, GameScore.get_number_of_lives_left());
                // Every wrong press is released at once, so it counts as one wrong note.
                host.Command("note " + (Midi(notes[0]) + 2)); host.Command("release " + (Midi(notes[0]) + 2));
            }
            Assert.Equal(0, GameScore.get_number_of_lives_left());
            Assert.Equal(car.GameStage.WaitForRetry, car.m_game_stage);
            Assert.NotNull(GameObject.Find(Canvas + "Retry_Panel"));
            // A level failed this way shows a final score of 0 and saves no stars.
            Assert.Equal("SCORE: 0", Text("MainGame/Car/m_final_score_text"));
            Assert.Empty(GameDataManager.GetSubPlayer().levelId_starCount_dic);
        });
    }

    [Fact]
    public void A_right_play_at_a_slow_characters_speed_gets_2_stars_and_the_level_completed_screens_not_the_3_stars_bonus()
    {
        Play((host, notes) =>
        {
            foreach (var (at, line) in Timeline(notes)) { WaitUntil(host, at); host.Command(line); }
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");
            // Character 1 earns 2 stars even with the full score of 100.
            Assert.Equal(2, GameScore.m_level_score_results.m_num_of_starts);
            Assert.Equal(100, GameScore.m_level_score_results.m_score);

            Assert.True(WaitFor(host, () => GameObject.Find("Panels/Level_Complited_Bonus") != null, 25), "no level completed bonus");
            Assert.Null(GameObject.Find("Panels/3_Stars_Bonus"));
            // The completed screen replaces the 3 stars bonus and points to a faster character.
            Assert.StartsWith("Congratulation for finishing this level. Try switching to a faster player", Text("Panels/Level_Complited_Bonus/m_level_complition_count_text"));
            host.Command("click Panels/Level_Complited_Bonus/Button_Exit");
            Assert.True(WaitFor(host, () => GameObject.Find("Panels/Collected_Rewards") != null, 5), "no collected rewards");
            host.Command("click Panels/Collected_Rewards/Button_Exit");
            Assert.True(WaitFor(host, () => GameObject.Find("Panels/LevelUp") != null, 5), "no level up");
            // The 2 stars are saved for the level.
            Assert.Equal(2, GameDataManager.GetSubPlayer().levelId_starCount_dic[GameDataManager.m_all_levels[0].LevelId]);
        }, character: 1);
    }

    [Fact]
    public void Finishing_the_last_free_level_without_the_full_version_ends_on_the_free_game_completed_screen_and_the_next_level_asks_for_a_purchase_that_fails()
    {
        Play((host, notes) =>
        {
            foreach (var (at, line) in Timeline(notes)) { WaitUntil(host, at); host.Command(line); }
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");
            // Play set the index to 14 for level 16; finishing raises it to 15, the level's own
            // index.
            Assert.Equal(15, GameDataManager.GetSubPlayer().highest_levelIndex_finished);
            Assert.True(WaitFor(host, () => GameObject.Find("Panels/FreeGameCompleted") != null, 30), "no free game completed screen");
            // The free game completed screen comes instead of EpicVictory.
            Assert.Null(GameObject.Find("EpicVictory"));

            // Continue leads to the map; the next level offers the full version, whose purchase the store refuses.
            Assert.Equal("", host.Command("click Panels/FreeGameCompleted/Button_Continue"));
            Assert.NotNull(GameObject.Find("LevelMap"));
            // Level 17 is past the free ones, so its button opens the purchase panel.
            host.Command($"click {Map}LevelButton_17");
            Assert.NotNull(GameObject.Find("Panels/BuyFullVersionPC"));
            // Log messages are gathered only while the buy button is clicked; the handler is
            // removed in finally, so it leaves the static event even when the click throws.
            var log = new System.Collections.Generic.List<string>();
            Application.LogCallback collect = (m, _, _) => log.Add(m);
            Application.logMessageReceived += collect;
            try { Assert.Equal("", host.Command("click Panels/BuyFullVersionPC/Button_Buy")); }
            finally { Application.logMessageReceived -= collect; }
            // The failed purchase is found in the log, with the full version's product id and the
            // reason.
            Assert.Contains($"OnPurchaseFailed() failed ! product={BuyFullVersion.m_fullApp_id} reason=PurchasingUnavailable", log);
            Assert.False(LevelManager.is_fullgame_purchased());
        }, level: 16, toBpm: 120);
    }

    [Fact]
    public void An_on_screen_piano_key_held_for_its_note_hits_it_in_time()
    {
        Play((host, notes) =>
        {
            string key = "click " + Canvas + "PianoButtons/VirtualPiano/C4";
            // The on-screen key is C4, so the first note must be MIDI 60.
            Assert.Equal(60, Midi(notes[0]));
            // This button opens the on-screen piano.
            host.Command("click " + Canvas + "PianoButtons/Button_Piano");
            // The count of clips played so far, so only clips from here on are checked.
            int played = AudioSource.played.Count;
            // Key down at the note's start, key up at 90% of its length: the same timing as
            // Timeline.
            WaitUntil(host, notes[0].quarters_from_beginning); host.Command(key + " down");
            WaitUntil(host, notes[0].quarters_from_beginning + notes[0].duration_in_quarters * 0.9); host.Command(key + " up");
            Assert.Equal(1, GameScore.m_level_score_results.m_correct_notes);
            // No too-early release clip is among the clips played since the count.
            Assert.DoesNotContain("Zira_Released_too_early", AudioSource.played.Skip(played));
        });
    }

    [Fact]
    public void A_level_too_wide_for_the_keyboard_offers_a_skip_and_skipping_the_programs_last_level_ends_on_program_completed()
    {
        InFreshGame((host, _) =>
        {
            // The free program Folk Tunes, downloaded: its second and last level, Ode to Joy, spans G2 to G4 (32 keys).
            CloseAnnouncement(host);
            host.Command("click Panels/Title/Button_Start");
            // The add slot leads to the Downloads panel.
            host.Command("click Panels/Products/m_content_gobj/m_slot_add_prefab(Clone)");
            Assert.True(WaitFor(host, () => GameObject.Find("Panels/Downloads/m_programs_content/m_program_row_prefab(Clone)") != null, 10), "no programs to download");
            host.Command("click Panels/Downloads/m_programs_content/m_program_row_prefab(Clone)/Toggle_Program");
            host.Command("click Panels/Downloads/Button_Download");
            // The download counts as done once product 2 is the current one.
            Assert.True(WaitFor(host, () => GameDataManager.m_game_data.current_product_id == 2, 10), "Folk Tunes was not downloaded");
            host.Command("click AlertCanvas/MessageBox/Button_OK");
            host.Command("click Panels/Products/Button_Next");
            host.Command("click Panels/Character_List/m_character_slots_content/#3");
            // The downloaded program has two levels.
            Assert.Equal(2, GameDataManager.m_all_levels.Count);

            // Index 0 finished opens level 2 on the map.
            GameDataManager.GetSubPlayer().highest_levelIndex_finished = 0;     // a player who has finished the first level
            host.Command($"click {Map}LevelButton_2");
            host.Command("click LevelMap/NewCourse/Button_Continue");
            // The screen text must carry the keyboard message.
            Assert.True(WaitFor(host, () => GameHost.Screen().Contains("\"Midi keyboard too small\""), 10), "no keyboard too small message");
            Assert.Contains("at least 32 keys", GameHost.Screen());

            // Button1 moves on without playing the level.
            Assert.Equal("", host.Command("click AlertCanvas/MessageBox/Button1"));     // Move to next level
            // Skipping counts the level as finished: index 1 is the last of the two levels.
            Assert.Equal(1, GameDataManager.GetSubPlayer().highest_levelIndex_finished);
            // Skipping the last level of the program ends on the program completed screen, named
            // for the program.
            Assert.True(WaitFor(host, () => GameObject.Find("Panels/ProgramCompleted") != null, 45), "no program completed screen");
            Assert.Equal("Folk Tunes", Text("Panels/ProgramCompleted/m_program_name"));
        });
    }

    /// <summary>
    /// The key is held for 0.2 of host.Wait, whatever the note's length.
    /// </summary>
    static void Press(GameHost host, JNoteData n) { host.Command("note " + Midi(n)); host.Wait(0.2); host.Command("release " + Midi(n)); }

    /// <summary>
    /// Twelve numbers per octave, starting at 0 for octave -1; octave 4 with a letter value of 0
    /// gives (4 + 1) * 12 + 0 = 60.
    /// </summary>
    static int Midi(JNoteData n) => (n.octave + 1) * 12 + (int)n.note_letter_enum;

    /// note/release lines at the song times (in quarters) the game sets for its notes; a release at 90% of the note, as autoplay does.
    internal static (double at, string line)[] Timeline(JNoteData[] notes) =>
        notes.SelectMany(n => new[] { (n.quarters_from_beginning, "note " + Midi(n)), (n.quarters_from_beginning + n.duration_in_quarters * 0.9, "release " + Midi(n)) })
             .OrderBy(e => e.Item1).ToArray();

    /// <summary>
    /// Wall-clock time the bar reached the first note, set by Play and read by WaitUntil; it is
    /// static, so it is shared by all tests of the class.
    /// </summary>
    static DateTime s_firstNote;

    /// Runs frames until the song reaches the given quarter, counted from the moment the bar reached the first note.
    internal static void WaitUntil(GameHost host, double quarters)
    {
        // At 60 BPM a quarter lasts one second, so 2.9 quarters lands 2.9 s after s_firstNote;
        // car.m_bpm is read at each call, so a BPM change after the start rescales all later
        // times.
        var when = s_firstNote.AddSeconds(quarters * 60.0 / car.m_bpm);
        while (DateTime.UtcNow < when) host.Wait(0.005);
    }

    /// From start-up to level 1 started with Play (BPM raised to 60 with the BPM button), then the play itself.
    /// Another start button, character slot, level (a later one as a player who has finished those before it) or BPM may be given,
    /// and what is done first, on the title.
    internal static void Play(Action<GameHost, JNoteData[]> play, string start = "Btn_Play_Unlocked", int character = 3, int level = 1, int toBpm = 60, Action<GameHost> first = null) => InFreshGame((host, _) =>
    {
        // The optional first step runs before the announcement is closed.
        first?.Invoke(host);
        CloseAnnouncement(host);
        host.Command("click Panels/Title/Button_Start");
        host.Command("click Panels/Products/Button_Next");
        host.Command("click Panels/Character_List/m_character_slots_content/#" + character);
        Assert.NotNull(GameObject.Find("LevelMap"));

        // Level N needs level N - 1 finished, whose 0-based index is N - 2: level 16 sets 14;
        // level 1 leaves the player as is.
        if (level > 1) GameDataManager.GetSubPlayer().highest_levelIndex_finished = level - 2;
        GameDataManager.GetSubPlayer().passed_training_in_highest_unlocked_level = start != "Btn_Train";     // Play is open once training is passed
        host.Command($"click {Map}LevelButton_{level}");
        host.Command("click LevelMap/NewCourse/Button_Continue");     // the course's first level: its start panel
        Assert.True(WaitFor(host, () => GameObject.Find(Canvas + "Play_Options/Btn_Train") != null && !LevelManager.m_level_is_being_initialized, 10), "the level was not built");
        // Tie continuations are left out, so each remaining note is one key press.
        var notes = create_buildings.Instance.m_grand_staff_notes_data.Where(n => !n.SkipBecauseOfTie).ToArray();
        Assert.NotEmpty(notes);

        int bpm = car.m_bpm;
        while (car.m_bpm < toBpm) host.Command("click MainGame/Canvas/Button_BPM_Up");
        // The BPM must have moved in whole steps of 10: from 40 to 60 gives 40 + 10 * (20 / 10) =
        // 60, while a rise of 5 would give 40 + 0 and fail; with no click the two sides are equal.
        Assert.Equal(bpm + 10 * ((car.m_bpm - bpm) / 10), car.m_bpm);
        host.Command("click MainGame/Canvas/Play_Options/" + start);
        Assert.Equal(car.GameStage.PlayMetronome, car.m_game_stage);      // the count-in
        Assert.True(WaitFor(host, () => car.Instance.m_blurBarStage == car.BlueBarStage.AfterFirstNote, 15), "the bar never reached the first note");
        Assert.Equal(car.GameStage.Started, car.m_game_stage);
        // Stamped just after the bar reaches the first note: the zero of every Timeline time.
        s_firstNote = DateTime.UtcNow;
        play(host, notes);
    });
}
