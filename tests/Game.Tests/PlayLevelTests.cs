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
    const string Map = "LevelMap/Map/Biome_1/";

    [Fact]
    public void A_level_played_right_finishes_with_its_stars_and_score_saved_and_unlocks_the_next()
    {
        Play((host, notes) =>
        {
            foreach (var (at, line) in Timeline(notes)) { WaitUntil(host, at); host.Command(line); }
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");

            var results = GameScore.m_level_score_results;
            Assert.Equal(notes.Length, results.m_correct_notes);
            Assert.Equal(0, results.m_incorrect_notes + results.m_note_skipped);
            Assert.Equal(100, results.m_score);
            Assert.Equal(3, results.m_num_of_starts);

            // The after-level screens, each left as a user does, end on the map with level 2 open.
            Assert.True(WaitFor(host, () => GameObject.Find("Panels/3_Stars_Bonus") != null, 15), "no 3 stars bonus");
            foreach (var (exit, next) in new[] { ("3_Stars_Bonus/Button_Continue", "Level_Complited_Bonus"), ("Level_Complited_Bonus/Button_Exit", "Collected_Rewards"), ("Collected_Rewards/Button_Exit", "LevelUp") })
            {
                Assert.Equal("", host.Command("click Panels/" + exit));
                Assert.True(WaitFor(host, () => GameObject.Find("Panels/" + next) != null, 5), "no " + next);
            }
            host.Command("note 60"); host.Command("note 64"); host.Command("release 60"); host.Command("release 64");
            Assert.True(WaitFor(host, () => GameObject.Find("LevelMap") != null, 5), "not back on the map");

            var player = GameDataManager.GetSubPlayer();
            int levelId = GameDataManager.m_all_levels[0].LevelId;
            Assert.Equal(0, player.highest_levelIndex_finished);
            Assert.Equal(3, player.levelId_starCount_dic[levelId]);
            Assert.Equal(100, player.levelId_score_dic[levelId]);
            var buttons = MapController.Instance.MapLevelButtons;
            Assert.True(buttons[0].RightStar.activeSelf);
            Assert.Equal("100", buttons[0].scoreText.text);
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
                if (line.EndsWith(" " + Midi(notes[0])) && at < notes[1].quarters_from_beginning) l = line.Replace(Midi(notes[0]).ToString(), (Midi(notes[0]) + 1).ToString());
                else if (at >= notes[1].quarters_from_beginning && at < notes[2].quarters_from_beginning) continue;
                WaitUntil(host, at); host.Command(l);
            }
            Assert.True(WaitFor(host, () => car.m_game_stage != car.GameStage.Started, 20), "the level did not end");

            var results = GameScore.m_level_score_results;
            Assert.Equal(1, results.m_incorrect_notes);
            Assert.True(results.m_note_skipped >= 1, "the missed note was not counted");
            Assert.Equal(notes.Length - 2, results.m_correct_notes);
            Assert.True(results.m_score < 100);
        });
    }

    static int Midi(JNoteData n) => (n.octave + 1) * 12 + (int)n.note_letter_enum;

    /// note/release lines at the song times (in quarters) the game sets for its notes; a release at 90% of the note, as autoplay does.
    static (double at, string line)[] Timeline(JNoteData[] notes) =>
        notes.SelectMany(n => new[] { (n.quarters_from_beginning, "note " + Midi(n)), (n.quarters_from_beginning + n.duration_in_quarters * 0.9, "release " + Midi(n)) })
             .OrderBy(e => e.Item1).ToArray();

    static DateTime s_firstNote;

    /// Runs frames until the song reaches the given quarter, counted from the moment the bar reached the first note.
    static void WaitUntil(GameHost host, double quarters)
    {
        var when = s_firstNote.AddSeconds(quarters * 60.0 / car.m_bpm);
        while (DateTime.UtcNow < when) host.Wait(0.005);
    }

    /// From start-up to level 1 started with Play (BPM raised to 60 with the BPM button), then the play itself.
    static void Play(Action<GameHost, JNoteData[]> play) => InFreshGame((host, _) =>
    {
        CloseAnnouncement(host);
        host.Command("click Panels/Title/Button_Start");
        host.Command("click Panels/Products/Button_Next");
        host.Command("click Panels/Character_List/m_character_slots_content/#3");
        Assert.NotNull(GameObject.Find("LevelMap"));

        host.Command($"click {Map}LevelButton_1");
        host.Command("click LevelMap/NewCourse/Button_Continue");     // the course's first level: its start panel
        Assert.True(WaitFor(host, () => GameObject.Find("MainGame/Canvas/Play_Options/Btn_Play_Unlocked") != null && !LevelManager.m_level_is_being_initialized, 10), "the level was not built");
        var notes = create_buildings.Instance.m_grand_staff_notes_data.Where(n => !n.SkipBecauseOfTie).ToArray();
        Assert.NotEmpty(notes);

        int bpm = car.m_bpm;
        while (car.m_bpm < 60) host.Command("click MainGame/Canvas/Button_BPM_Up");
        Assert.Equal(bpm + 10 * ((car.m_bpm - bpm) / 10), car.m_bpm);
        host.Command("click MainGame/Canvas/Play_Options/Btn_Play_Unlocked");
        Assert.Equal(car.GameStage.PlayMetronome, car.m_game_stage);      // the count-in
        Assert.True(WaitFor(host, () => car.Instance.m_blurBarStage == car.BlueBarStage.AfterFirstNote, 15), "the bar never reached the first note");
        Assert.Equal(car.GameStage.Started, car.m_game_stage);
        s_firstNote = DateTime.UtcNow;
        play(host, notes);
    });
}
