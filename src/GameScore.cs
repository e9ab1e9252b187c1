/*
 * Tracks one level's correct, skipped, wrong and mistimed notes in a single shared results object.
 * It also keeps each level's best score, star count and per-speed completion counts in the current
 * sub-player's dictionaries, keyed by the level's database id taken from
 * GameDataManager.m_all_levels at a level index. Gameplay events bump the counters and advance one
 * of four radial progress bars, and skips and wrong notes also take a heart off the life panel.
 * set_number_of_notes_in_music must run before play: on its first successful call it builds the
 * radials and hearts from the scene, then sets each bar's maximum to the note count. After a
 * level, update_level_score and update_level_number_of_stars compare the run with the stored
 * values and keep the better one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Code;

public static class GameScore
{
    /// <summary>
    /// The four radials stay null until load_score_radials builds them; the increase, reset and
    /// init helpers skip a null bar, so counting still works without the UI.
    /// </summary>
    public static Michsky.MUIP.ProgressBar m_num_of_notes_hit_radial = null;
    public static Michsky.MUIP.ProgressBar m_num_of_notes_skipped_radial = null;
    public static Michsky.MUIP.ProgressBar m_notes_released_not_in_time_radial = null;
    public static Michsky.MUIP.ProgressBar m_num_of_notes_incorrect_radial = null;
    /// <summary>
    /// Entry 0 is the scene's heart_image_1 and later entries are clones; the list never shrinks,
    /// and surplus hearts are only deactivated.
    /// </summary>
    public static List<GameObject> m_hearts = new List<GameObject>(5);
    public static int m_number_of_active_hearts = 0; // to distinguish between active hearts and when panel is hidden. zero means hearts panel is hidden
    /// <summary>
    /// Filled lazily by get_life_panel after its first successful scene lookup.
    /// </summary>
    public static GameObject m_life_panel = null;

    private static int m_num_of_notes;

    /// <summary>
    /// Counters for the run in progress; reset must be called with the song's note count before
    /// calculate_score gives a meaningful value.
    /// </summary>
    public class LevelScoreResults
    {
        public int m_correct_notes;
        public int m_note_skipped;
        public int m_incorrect_notes;
        /// <summary>
        /// Raised both by mistimed releases and by volume mistakes; calculate_score and the star
        /// count ignore it.
        /// </summary>
        public int m_incorrect_duration;
        public int m_score;
        public int m_prev_score; // score before each level was played
        public int m_num_of_notes;
        /// <summary>
        /// Seeded from the stored score in reset, then raised live by note_was_hit while the level
        /// is played.
        /// </summary>
        public int m_level_high_score;
        /// <summary>
        /// Starts true when the level has no stored score above zero, so note_was_hit plays no
        /// new-high-score sounds on a first play.
        /// </summary>
        public bool m_level_hi_score_was_broken;
        public bool m_finished_level_for_the_first_time;

        /// <summary>
        /// Written by update_level_number_of_stars from the result of
        /// get_number_of_stars_for_level_just_played.
        /// </summary>
        public int m_num_of_starts;
        public int m_prev_num_of_stars;
        
        public void reset(int num_of_song_notes)
        {
            m_correct_notes = 0;
            m_note_skipped = 0;
            m_incorrect_notes = 0;
            m_incorrect_duration = 0;
            m_num_of_notes = num_of_song_notes;
            m_score = 0;
            // A level never scored gives -1 here, so the first scoring hit already beats it.
            m_level_high_score = GameScore.get_current_played_level_high_score();
            m_level_hi_score_was_broken = false;
            if (m_level_high_score <= 0) // this is the first time the person played this level
                m_level_hi_score_was_broken = true;
            m_prev_score = 0;
            m_finished_level_for_the_first_time = false;

            m_num_of_starts = 0;
            m_prev_num_of_stars = 0;
        }
        
        /// <returns>integer between 0 and 100. Returns 100 if the person played without any missed notes</returns>
        public int calculate_score()
        {
            // A zero or negative note count yields 0 and avoids dividing by zero.
            if (m_num_of_notes <= 0)
            {
                m_score = 0;
                return 0;
            }

            // Skips do not subtract; only wrong notes do. Example: 50 notes, 40 correct, 3 wrong
            // gives (40 - 3) * 100 / 50 = 74. More wrong than correct notes goes negative and is
            // clamped to 0.
            int result = (int) System.Math.Round((double) (m_correct_notes - m_incorrect_notes) * 100.0 / (double) m_num_of_notes);
            if (result < 0)
                result = 0;
            if (result > 100)
                result = 100;
            m_score = result;
            return result;
        }
    }

    /// <summary>
    /// The single results object that every scoring method in this class reads and writes.
    /// </summary>
    public static LevelScoreResults m_level_score_results = new LevelScoreResults();
    public static LevelScoreResults get_score()
    {
        return m_level_score_results;
    }

    /// <summary>
    /// Adds up the completions over every speed; 0 when the level has no record.
    /// </summary>
    public static int get_number_of_times_level_finished_at_all_speeds(SubPlayer subPlayer, int levelIdIndex = -1)
    {
        Dictionary<int, int> dic = get_number_of_times_level_finished(subPlayer, levelIdIndex);
        if (dic == null)
            return 0;

        int total = 0;
        foreach (int num_of_times in dic.Values)
            total += num_of_times;
        
        return total;
    }

    /// <summary>
    /// Returns the largest speed key, or 0 when there is no record or no key is above zero.
    /// </summary>
    public static int get_highest_speed_level_was_finished(SubPlayer subPlayer, int levelIdIndex = -1)
    {
        Dictionary<int, int> dic = get_number_of_times_level_finished(subPlayer, levelIdIndex);
        if (dic == null)
            return 0;

        int max_speed = 0;
        foreach (int speed in dic.Keys)
        {
            if (speed > max_speed)
                max_speed = speed;
        }
        return max_speed;
    }

    public static int get_number_of_times_level_finished_at_speed(SubPlayer subPlayer, int speed, int levelIdIndex = -1)
    {
        Dictionary<int, int> dic = get_number_of_times_level_finished(subPlayer, levelIdIndex);
        if (dic == null)
            return 0;

        int num_of_times;
        if (dic.TryGetValue(speed, out num_of_times))
            return num_of_times;

        return 0;
    }
    /// <summary>
    /// A negative levelIdIndex selects the sub-player's current level. Returns null when levels are
    /// not loaded, the index is past the end, or the level has no completion record, and every
    /// caller maps null to 0.
    /// </summary>
    public static Dictionary<int, int> get_number_of_times_level_finished(SubPlayer subPlayer, int levelIdIndex = -1)
    {
        if (GameDataManager.m_all_levels == null)
            return null;
        
        if (levelIdIndex < 0)
            levelIdIndex = subPlayer.current_played_levelIndex;

        if (levelIdIndex >= GameDataManager.m_all_levels.Count)
            return null;

        int levelId_db = GameDataManager.m_all_levels[levelIdIndex].LevelId;
        if (!subPlayer.levelId_speed_completion_count.TryGetValue(levelId_db, out Dictionary<int, int> speed_completion_counter) ||
            speed_completion_counter == null)
            return null;

        return speed_completion_counter;
    }
    
    /// <summary>
    /// Requires m_all_levels loaded and current_played_levelIndex in range, since the level is
    /// indexed directly.
    /// </summary>
    public static void mark_level_as_finished(SubPlayer subPlayer, int speed)
    {
        int levelId_db = GameDataManager.m_all_levels[subPlayer.current_played_levelIndex].LevelId;
        if (!subPlayer.levelId_speed_completion_count.TryGetValue(levelId_db, out Dictionary<int, int> speed_completion_counter) ||
            speed_completion_counter == null)
        {
            speed_completion_counter = new Dictionary<int, int>(6); // there are only 6 speeds
            speed_completion_counter.Add(speed, 1);
            subPlayer.levelId_speed_completion_count.Add(levelId_db, speed_completion_counter);
        }
        else
        {
            // The first completion at a speed is stored as 1; later ones increment the existing
            // count.
            if (!speed_completion_counter.TryGetValue(speed, out int num_of_times))
                speed_completion_counter.Add(speed, 1);
            else
            {
                num_of_times++;
                speed_completion_counter[speed] = num_of_times;
            }
        }
    }

    /// <summary>
    /// Stars are computed at GameDataManager.m_lowest_level_speed. Returns true only when the level
    /// already had a stored star count and the new count is higher. A first play stores the count
    /// and returns false, and an equal or lower count leaves the stored value unchanged.
    /// </summary>
    public static bool update_level_number_of_stars(out int num_of_stars_achived_now, out int prev_num_of_stars)
    {
        num_of_stars_achived_now = get_number_of_stars_for_level_just_played(GameDataManager.m_lowest_level_speed);
        
        m_level_score_results.m_num_of_starts = num_of_stars_achived_now;

        Level_data level_data = GameDataManager.m_all_levels[GameDataManager.GetSubPlayer().current_played_levelIndex];

        // On a miss TryGetValue leaves prev_num_of_stars at 0, and the first-play branch also sets
        // it to 0 explicitly.
        bool was_level_played_before = GameDataManager.GetSubPlayer().levelId_starCount_dic.TryGetValue(level_data.LevelId, out prev_num_of_stars);

        m_level_score_results.m_prev_num_of_stars = prev_num_of_stars;

        if (!was_level_played_before)
        {
            prev_num_of_stars = 0;

            m_level_score_results.m_prev_num_of_stars = 0;

            GameDataManager.GetSubPlayer().levelId_starCount_dic.Add(level_data.LevelId, num_of_stars_achived_now);

            return false;
        }

        if (prev_num_of_stars >= num_of_stars_achived_now)
            return false;

        GameDataManager.GetSubPlayer().levelId_starCount_dic[level_data.LevelId] = num_of_stars_achived_now;

        return true;
    }

    /// <summary>
    /// Returns -1 rather than 0 for a level with no entry, so reset can tell a level never played
    /// from one whose score was reset to 0.
    /// </summary>
    private static int get_current_played_level_high_score()
    {
        Level_data level_data = GameDataManager.m_all_levels[GameDataManager.GetSubPlayer().current_played_levelIndex];
        if (GameDataManager.GetSubPlayer().levelId_score_dic.TryGetValue(level_data.LevelId, out int level_score))
            return level_score;

        return -1;        
    }

    /// <summary>
    /// The new score is read from m_score, so calculate_score must already have run for this play.
    /// Example: stored 60, new 75 stores 75 and returns true. Stored 0, new 60 stores 60 but
    /// returns false. No entry stores the score and returns false.
    /// </summary>
    public static bool update_level_score(int num_of_all_notes, out int score_achieved_now, out int prev_score)
    {
        SubPlayer subPlayer = GameDataManager.GetSubPlayer();

        score_achieved_now = m_level_score_results.m_score;

        Level_data level_data = GameDataManager.m_all_levels[subPlayer.current_played_levelIndex];

        bool was_level_played_before = subPlayer.levelId_score_dic.TryGetValue(level_data.LevelId, out prev_score);

        m_level_score_results.m_prev_score = prev_score;

        if (!was_level_played_before)
        {
            prev_score = 0;

            m_level_score_results.m_prev_score = 0;

            subPlayer.levelId_score_dic.Add(level_data.LevelId, score_achieved_now);

            return false;
        }

        if (prev_score >= score_achieved_now)
            return false;

        subPlayer.levelId_score_dic[level_data.LevelId] = score_achieved_now;

        // A stored 0, such as one left by reset_level_score, counts as not played for the return
        // value, though the new score is still saved.
        if (prev_score == 0)
        {
            return false;
        }


        return true;
    }

    /// <summary>
    /// Sets the count to 0 and keeps the entry, and only when one exists. A later play then takes
    /// the played-before branch of update_level_number_of_stars, so it can return true.
    /// </summary>
    public static void reset_number_of_stars(int levelIndex)
    {
        if (levelIndex >= GameDataManager.m_all_levels.Count)
        {
            JLogger.Instance.JDebug_Error(string.Format("reset_number_of_stars() levelIndex={0} >= number of levels ({1})", 
                                            levelIndex, GameDataManager.m_all_levels.Count));
            return;
        }

        SubPlayer subPlayer = GameDataManager.GetSubPlayer();

        Level_data level_data = GameDataManager.m_all_levels[levelIndex];

        if (!subPlayer.levelId_starCount_dic.ContainsKey(level_data.LevelId))
            return;

        subPlayer.levelId_starCount_dic[level_data.LevelId] = 0;        
    }

    /// <summary>
    /// Zeroes the stored score (the entry is kept) and drops all per-speed completion counts for
    /// the level.
    /// </summary>
    public static void reset_level_score(SubPlayer sub_player, int levelIndex)
    {
        if (levelIndex >= GameDataManager.m_all_levels.Count)
        {
            JLogger.Instance.JDebug_Error(string.Format("reset_number_of_stars() levelIndex={0} >= number of levels ({1})", levelIndex, GameDataManager.m_all_levels.Count));
            return;
        }

        Level_data level_data = GameDataManager.m_all_levels[levelIndex];

        if (sub_player.levelId_score_dic.ContainsKey(level_data.LevelId))
            sub_player.levelId_score_dic[level_data.LevelId] = 0;

        // Dictionary.Remove on an absent key just returns false, so a level with no completions is
        // fine.
        sub_player.levelId_speed_completion_count.Remove(level_data.LevelId);
    }

    public static int get_level_number_of_stars(int levelIndex)
    {
        if (levelIndex >= GameDataManager.m_all_levels.Count)
        {
            JLogger.Instance.JDebug_Error(string.Format("get_level_number_of_stars() levelIndex={0} >= number of levels ({1})",
                                            levelIndex, GameDataManager.m_all_levels.Count));
            return 0;
        }

        Level_data level_data = GameDataManager.m_all_levels[levelIndex];

        if (GameDataManager.GetSubPlayer().levelId_starCount_dic.TryGetValue(level_data.LevelId, out int num_of_stars))
            return num_of_stars;

        return 0;
    }

    /// <summary>
    /// Sums stored scores for levels 0 through highest_levelIndex_finished, clamped to the last
    /// level; levels without an entry add nothing. Example: highest 2 with scores for level 0 (80)
    /// and level 2 (90) gives 170.
    /// </summary>
    public static int get_subPlayer_score(SubPlayer subPlayer)
    {
        int has_played_so_far = subPlayer.highest_levelIndex_finished;
        if (has_played_so_far < 0)
            return 0;

        if (has_played_so_far >= GameDataManager.m_all_levels.Count)
            has_played_so_far = GameDataManager.m_all_levels.Count - 1;

        int total_subPlayer_score = 0;

        for (int indx = 0; indx <= has_played_so_far; indx++)
        {
            Level_data level_data = GameDataManager.m_all_levels[indx];
            // if the subPlayer got scored we add it, if not we skip it
            if (subPlayer.levelId_score_dic.TryGetValue(level_data.LevelId, out int level_score))
                total_subPlayer_score += level_score;
        }

        return total_subPlayer_score;
    }

    /// <summary>
    /// Counts levels in the same index range whose stored star count is at least min_num_of_stars,
    /// which defaults to 3.
    /// </summary>
    public static int get_number_of_levels_with_stars(SubPlayer subPlayer, int min_num_of_stars = 3)
    {
        int has_played_so_far = subPlayer.highest_levelIndex_finished;
        if (has_played_so_far < 0)
            return 0;

        if (has_played_so_far >= GameDataManager.m_all_levels.Count)
            has_played_so_far = GameDataManager.m_all_levels.Count - 1;

        int number_of_levels_scored = 0;

        for (int indx = 0; indx <= has_played_so_far; indx++)
        {
            Level_data level_data = GameDataManager.m_all_levels[indx];
            // if the subPlayer got scored on this level we add it, if not we skip it
            if (subPlayer.levelId_starCount_dic.TryGetValue(level_data.LevelId, out int num_of_stars) && 
                num_of_stars >= min_num_of_stars)
                 number_of_levels_scored++;
        }
        return number_of_levels_scored; 
    }

    public static int get_level_score_with_levelIndex(int levelIndex, SubPlayer subPlayer)
    {
        if (levelIndex >= GameDataManager.m_all_levels.Count)
        {
            JLogger.Instance.JDebug_Error(string.Format("get_level_number_of_stars() levelIndex={0} >= number of levels ({1})",
                                            levelIndex, GameDataManager.m_all_levels.Count));
            return 0;
        }

        Level_data level_data = GameDataManager.m_all_levels[levelIndex];

        if (subPlayer.levelId_score_dic.TryGetValue(level_data.LevelId, out int score))
            return score;

        return 0;
    }

    /// <summary>
    /// Takes the database level id directly, not an index into m_all_levels.
    /// </summary>
    public static int get_level_score(int levelId_db)
    {
        if (GameDataManager.GetSubPlayer().levelId_score_dic.TryGetValue(levelId_db, out int score))
            return score;

        return 0;
    }

    /// <summary>
    /// No correct notes gives 0 stars. With no skips or wrong notes the result is 3 at speed 100 or
    /// more, else 2. Otherwise mistakes are taken as a percentage of correct notes, not of all
    /// notes, using integer division: below 5 gives 2 and below 20 gives 1. Example: 40 correct and
    /// 3 mistakes gives 300 / 40 = 7, so 1 star.
    /// </summary>
    public static int get_number_of_stars_for_level_just_played(int level_speed)
    {
        int num_corrects = m_level_score_results.m_correct_notes;
        if (num_corrects <= 0)
            return 0;

        int num_incorrects = m_level_score_results.m_note_skipped + m_level_score_results.m_incorrect_notes;
        if (num_incorrects == 0)
        {
            if (level_speed >= 100)
                return 3;
            else
                return 2;
        }

        // Mistimed releases and volume mistakes in m_incorrect_duration do not count as mistakes
        // here.
        int percent_incorrect = ((num_incorrects) * 100) / num_corrects ;
        if (percent_incorrect < 5)
            return 2;
        if (percent_incorrect < 20)
            return 1;

        return 0;
    }

    /// <summary>
    /// Run from set_number_of_notes_in_music while the hit radial is null. If the radials fail to
    /// build, it runs again on the next call. It starts the life panel with five hearts.
    /// </summary>
    private static void load_resources()
    {
        GameObject canvas = GameObject.Find("MainGame/Canvas");
        if (canvas == null)
        {
            JLogger.Instance.JDebug_Error("Failed to find Canvas");
            return;
        }

        load_score_radials(canvas);

        set_life_panel_number_of_hearts(5, false);
    }

    /// <summary>
    /// Does nothing and returns 0 once no hearts are left; otherwise removes one heart with its
    /// animation and returns how many remain.
    /// </summary>
    public static int player_lost_one_heart()
    {
        if (m_number_of_active_hearts <= 0)
            return 0;

        set_life_panel_number_of_hearts(m_number_of_active_hearts - 1, true);

        return m_number_of_active_hearts;
    }

    public static int get_number_of_lives_left()
    {
        return m_number_of_active_hearts;
    }

    public static void show_life_panel(bool show)
    {
        GameObject life_panel = get_life_panel();
        if (life_panel == null)
            return;

        life_panel.SetActive(show);
    }

    public static void set_life_panel_parent(GameObject parent)
    {
    }

    /// <summary>
    /// A failed lookup leaves the cache null, so the scene is searched again on the next call.
    /// </summary>
    public static GameObject get_life_panel()
    {
        if (m_life_panel != null)
            return m_life_panel;

        m_life_panel = GameObject.Find("MainGame/Canvas/Life_Panel");
        if (m_life_panel == null)
            JLogger.Instance.JDebug_Error("Failed to find Life_Panel gameobject in canvas");

        return m_life_panel;
    }

    /// <summary>
    /// Negative counts clamp to 0. If the list already holds enough hearts, the first num_of_lives
    /// are active and the rest inactive. Otherwise heart 0 is cloned until the list reaches
    /// num_of_lives, and all hearts are switched on.
    /// </summary>
    public static void set_life_panel_number_of_hearts(int num_of_lives, bool animate_life_lost)
    {
        if (num_of_lives < 0)
            num_of_lives = 0;

        GameObject life_panel = get_life_panel();
        if (life_panel == null)
            return;

        GameObject original_heart;
        if (m_hearts.Count == 0)
        {
            original_heart = GameObject.Find("MainGame/Canvas/Life_Panel/heart_image_1");
            if (original_heart == null)
            {
                JLogger.Instance.JDebug_Error(
                    "Failed to find heat_image_1 should be here: MainGame/Canvas/Life_Panel/heart_image_1  Create an UI Image and add it under the panel");
                return;
            }
            m_hearts.Add(original_heart);
        }
        else
            original_heart = m_hearts[0];

        // Taken before the active count is overwritten. It is negative when lives are added, so no
        // loss animation runs then.
        int num_of_lives_lost = m_number_of_active_hearts - num_of_lives;
        m_number_of_active_hearts = num_of_lives;

        if (m_hearts.Count >= num_of_lives)
        {
            for (int indx = 0; indx < m_hearts.Count; indx++)
            {
                bool is_active = indx < num_of_lives;

                // Animates only hearts switched off by this call. Example: going from 5 active to
                // 4, only index 4 is animated before it is hidden.
                if (animate_life_lost && !is_active && num_of_lives_lost > 0)
                {
                    car.Instance.animate_life_lost(m_hearts[indx]);
                    num_of_lives_lost--;
                }

                m_hearts[indx].SetActive(is_active);
            }

            return;
        }

        int num_of_new = num_of_lives - m_hearts.Count;
        int base_indx = m_hearts.Count;

        for (int indx = 0; indx < num_of_new; indx++)
        {
            GameObject duplicate_heart = GameObject.Instantiate(original_heart);
            // Passing false keeps the clone's local layout values instead of its world position.
            duplicate_heart.transform.SetParent(life_panel.transform, false);
            // Names continue from the list count; for example, growing from 1 to 3 hearts adds
            // heart_image2 and heart_image3.
            duplicate_heart.name = string.Format("heart_image{0}", base_indx + indx + 1);
            m_hearts.Add(duplicate_heart);
        }

        foreach (GameObject heart in m_hearts)
            heart.SetActive(true);
    }

    public static void add_heart(GameObject life_panel)
    {
    }

    /// <summary>
    /// Loads the sprite from Resources, copies it, and hangs a new Image object named Heart1 under
    /// the panel; returns null if loading fails.
    /// </summary>
    private static GameObject create_gobj_using_sprite_from_resources(GameObject panel, string sprite_name)
    {
        Sprite origina_sprite = Resources.Load<Sprite>(sprite_name);
        if (origina_sprite == null)
        {
            JLogger.Instance.JDebug_Error("Failed to load resource " + sprite_name);
            return null;
        }

        Sprite sprite = GameObject.Instantiate(origina_sprite);

        GameObject gobj = new GameObject("Heart1");
        Image img = gobj.AddComponent<Image>();
        img.sprite = sprite;
        gobj.GetComponent<RectTransform>().SetParent(panel.transform);
        gobj.SetActive(true);

        return gobj;
    }

    /// <summary>
    /// The loaded prefab becomes the skipped radial, and the other three are clones of it, so all
    /// four share its size. Each clone gets its own fill color, and the original is recolored red.
    /// </summary>
    private static void load_score_radials(GameObject canvas)
    {
        GameObject score_radial_panel = GameObject.Find("MainGame/Canvas/ScoreRadials");
        if (score_radial_panel == null)
        {
            JLogger.Instance.JDebug_Error("Failed to find ScoreRadials gameobject in canvas");
            return;
        }

        m_num_of_notes_skipped_radial = load_progress_bar(canvas, "UI/RadialNotesWereMissed");
        m_num_of_notes_skipped_radial.transform.SetParent(score_radial_panel.transform);
        // Twice the size delta is used as the spacing width. For example a width of 50 gives
        // radial_width 100, diff_x 140 and first_radial_offset_x 125. The radials then sit at x = -125, -265,
        // -405 and -545.
        float radial_width = m_num_of_notes_skipped_radial.GetComponent<RectTransform>().sizeDelta.x * 2;

        // All four colors use alpha 128, so the fills are half transparent.
        Color color_green = new Color32(42, 157, 143, 128);
        Color color_red = new Color32(231, 111, 81, 128);
        Color color_orange = new Color32(244, 162, 97, 128);
        Color color_yello = new Color32(233, 196, 106, 128);

        m_num_of_notes_hit_radial = duplicate_progressBar(score_radial_panel, m_num_of_notes_skipped_radial, color_green);
        set_progress_bar_color(m_num_of_notes_skipped_radial, color_red);
        m_num_of_notes_incorrect_radial = duplicate_progressBar(score_radial_panel, m_num_of_notes_skipped_radial, color_orange);
        m_notes_released_not_in_time_radial = duplicate_progressBar(score_radial_panel, m_num_of_notes_skipped_radial, color_yello);

        float y = 40;
        float space_between_radials = 40;
        float first_radial_offset_x = 100;
        float diff_x = radial_width + space_between_radials;
        // The quarter-width nudge applies only to the radials and is undone afterwards, so the
        // labels are placed from the base offset of 100.
        first_radial_offset_x += radial_width / 4;

        set_progressBar_element_anchored_position(m_num_of_notes_hit_radial, -first_radial_offset_x, y);
        set_progressBar_element_anchored_position(m_num_of_notes_skipped_radial, -first_radial_offset_x - diff_x, y);
        set_progressBar_element_anchored_position(m_num_of_notes_incorrect_radial, -first_radial_offset_x - diff_x * 2, y);
        set_progressBar_element_anchored_position(m_notes_released_not_in_time_radial, -first_radial_offset_x - diff_x * 3, y);

        first_radial_offset_x -= radial_width / 4;

        // ----------------------- labeling the radials:
        
        TMP_Text TMP_Correct = GameObject.Find("MainGame/Canvas/ScoreRadials/Correct_text").GetComponent<TMP_Text>();
        // Correct_text must already exist under ScoreRadials; the other three labels are
        // duplicated from it and recolored to match their radials.
        TMP_Correct.color = color_green;

        TMP_Text TMP_Skipped = JUtilities.duplicate_TMP(score_radial_panel, TMP_Correct, color_red, "Skipped");
        TMP_Text TMP_Wrong = JUtilities.duplicate_TMP(score_radial_panel, TMP_Correct, color_orange, "Wrong");
        TMP_Text TMP_Accuracy = JUtilities.duplicate_TMP(score_radial_panel, TMP_Correct, color_yello, "Accuracy");

        y = 20;

        // Labels sit at -100 - 40 - k * diff_x, plus small per-label tweaks. With diff_x 140 that
        // puts Correct at -134, Skipped at -280, Wrong at -409 and Accuracy at -560.
        JUtilities.set_anchored_position(TMP_Correct.gameObject, (-first_radial_offset_x - space_between_radials + 6), y);
        JUtilities.set_anchored_position(TMP_Skipped.gameObject, (-first_radial_offset_x - space_between_radials - diff_x), y);
        JUtilities.set_anchored_position(TMP_Wrong.gameObject, (-first_radial_offset_x - space_between_radials - diff_x * 2 + 11), y);
        JUtilities.set_anchored_position(TMP_Accuracy.gameObject, (-first_radial_offset_x - space_between_radials - diff_x * 3), y);

    }

    private static void set_progressBar_element_anchored_position(Michsky.MUIP.ProgressBar pb, float x, float y)
    {
        RectTransform rect = pb.GetComponent<RectTransform>();
        rect.anchoredPosition = new Vector2(x, y);
    }

    private static Michsky.MUIP.ProgressBar duplicate_progressBar(GameObject parent, Michsky.MUIP.ProgressBar source_pb, Color color)
    {
        Michsky.MUIP.ProgressBar pb = GameObject.Instantiate(source_pb);
        if (pb == null)
            return null;

        pb.transform.SetParent(parent.transform, false);
        set_progress_bar_color(pb, color);

        return pb;
    }

    /// <summary>
    /// Colors the Image on the child path Background/Loading Bar, and quietly does nothing if the
    /// bar, child or Image is missing.
    /// </summary>
    private static void set_progress_bar_color(Michsky.MUIP.ProgressBar pb, Color color)
    {
        if (pb == null)
            return;

        Transform tr = pb.transform.Find("Background/Loading Bar");
        if (tr == null)
            return;
        GameObject child = tr.gameObject;

        Image image = child.GetComponent<Image>();
        if (image == null)
            return;

        image.color = color;
    }

    /// <summary>
    /// Parents the new bar to the canvas; the caller then moves it under the ScoreRadials panel.
    /// </summary>
    private static Michsky.MUIP.ProgressBar load_progress_bar(GameObject canvas, string prefab_name)
    {
        Michsky.MUIP.ProgressBar prefab = Resources.Load<Michsky.MUIP.ProgressBar>(prefab_name);
        if (prefab == null)
        {
            JLogger.Instance.JDebug_Error("Failed to load resource " + prefab_name);
            return null;
        }

        Michsky.MUIP.ProgressBar pb = GameObject.Instantiate(prefab);

        pb.transform.SetParent(canvas.transform, false);
        return pb;
    }

    /// <summary>
    /// In training mode only the counter and radial move; the score and live high score are left
    /// alone.
    /// </summary>
    public static void note_was_hit()
    {
        m_level_score_results.m_correct_notes++;
        increase_progress_bar_counter(m_num_of_notes_hit_radial);
        if (car.m_is_train_mode)
            return;

        m_level_score_results.calculate_score();
        if (m_level_score_results.m_score > m_level_score_results.m_level_high_score)
        {
            m_level_score_results.m_level_high_score = m_level_score_results.m_score;
            // The sound sequence plays at most once per run, because the flag stays set until the
            // next reset, and never in demo mode.
            if (!m_level_score_results.m_level_hi_score_was_broken && !GameDataManager.m_is_playing_in_demo_mode)
            {
                m_level_score_results.m_level_hi_score_was_broken = true;

                J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string>() { "JArrow", "New high score", "New-high-score-sound-effect" });  
            }
        }
    }

    /// <returns>The number of lives left</returns>
    public static int note_was_skipped(GameObject text_sign, int num_of_misses = 1)
    {
        // A zero or negative miss count changes nothing and just reports the current lives.
        if (num_of_misses <= 0)
            return m_number_of_active_hearts;

        // In training mode a level without TrainingSkipCostsLife ignores skips completely: no
        // count, no radial, no heart lost.
        if (car.m_is_train_mode && !GameDataManager.m_all_levels[GameDataManager.GetSubPlayer().current_played_levelIndex].TrainingSkipCostsLife)
            return m_number_of_active_hearts;
        
        m_level_score_results.m_note_skipped += num_of_misses;
        increase_progress_bar_counter(m_num_of_notes_skipped_radial, num_of_misses);


        // In training mode a counted skip still costs a heart, but without the flash or sound.
        if (!car.m_is_train_mode)
        {
            JAnimateAlphaJob.do_job(text_sign, 1, 0, 1, false); // red X flashes once
            J_sound_manager.m_audioSource_skipped_note.Play();    
        } 

        return player_lost_one_heart();
    }

    public static void flash_text_label(GameObject text_sign, string sound_name)
    {
        JAnimateAlphaJob.do_job(text_sign, 1, 0, 1, false); // red X flashes once
        J_sound_manager.play_sound(sound_name);
    }

    /// <summary>
    /// Volume mistakes share the mistimed-release counter and radial, and they cost no heart.
    /// </summary>
    public static void player_played_incorrect_volume(GameObject text_sign, string sound_name)
    {
        m_level_score_results.m_incorrect_duration++;
        increase_progress_bar_counter(m_notes_released_not_in_time_radial);

        flash_text_label(text_sign, sound_name);
    }

    /// <summary>
    /// A needed volume of exactly 100 is never too soft. Above 100, a played value below 72 is too
    /// soft. Example: needed 120 with 70 played returns true. Below 100 it always returns false.
    /// </summary>
    public static bool did_played_too_softly(int volume_played127, int volume_needed, int volume_needed127)
    {
        if (volume_needed == 100)
            return false;

        if (volume_needed > 100 && volume_played127 < 72)
            return true;

        return false;
    }

    /// <summary>
    /// A needed volume of exactly 100 is never too loud. Below 100, a played value above 79 is too
    /// loud. Above 100 it always returns false.
    /// </summary>
    public static bool did_played_too_loud(int volume_played127, int volume_needed, int volume_needed127)
    {
        if (volume_needed == 100)
            return false;

        if (volume_needed < 100 && volume_played127 > 79)
            return true;

        return false;
    }

    public enum WasKeyReleasedInTime
    {
        Unknown = -1,
        TooEarly = 0,
        InTime = 1,
        /// <summary>
        /// Takes the next implicit value, 2.
        /// </summary>
        TooLate
    }

    /// <summary>
    /// The counter and radial always advance. The sign and sound depend on hit_timing and the
    /// game-data flag, and Unknown or InTime only count.
    /// </summary>
    public static void note_released_not_in_time(GameObject too_early_text_sign, GameObject too_late_text_sign, WasKeyReleasedInTime hit_timing)
    {
        m_level_score_results.m_incorrect_duration++;
        increase_progress_bar_counter(m_notes_released_not_in_time_radial);

        if (hit_timing == WasKeyReleasedInTime.TooEarly)
        {
            if (GameDataManager.m_game_data.show_release_too_early_sign)
            {
                JAnimateAlphaJob.do_job(too_early_text_sign, 1, 0, 1, false);
                J_sound_manager.m_audioSource_release_too_early.Play();
            }
        }
        else if (hit_timing == WasKeyReleasedInTime.TooLate)
        {
            if (GameDataManager.m_game_data.show_release_too_early_sign)
            {
                JAnimateAlphaJob.do_job(too_late_text_sign, 1, 0, 1, false);
                J_sound_manager.m_audioSource_release_too_late.Play();
            }
        }
    }

    /// <summary>
    /// Unlike a skip, a wrong note always costs a heart and recomputes the score, in training mode
    /// too.
    /// </summary>
    public static int note_is_incorrect(GameObject text_sign)
    {
        JAnimateAlphaJob.do_job(text_sign, 1, 0, 1, false);
        m_level_score_results.m_incorrect_notes++;
        m_level_score_results.calculate_score();
        increase_progress_bar_counter(m_num_of_notes_incorrect_radial);
        J_sound_manager.m_audioSource_wrong_note.Play();

        return player_lost_one_heart();
    }

    /// <summary>
    /// Adds sum to currentPercent, which init_progressBar set up against a maxValue equal to the
    /// note count, then redraws the bar.
    /// </summary>
    private static void increase_progress_bar_counter(Michsky.MUIP.ProgressBar pb, int sum = 1)
    {
        if (pb == null)
            return;

        pb.currentPercent += sum;
        pb.UpdateUI();        
    }

    /// <summary>
    /// The note count comes from car.Instance's grand-staff note data. Hearts are restored without
    /// animation, and the bars are zeroed while keeping their maxValue.
    /// </summary>
    public static void retry_level(int num_of_lives)
    {
        m_level_score_results.reset(car.Instance.m_create_buildings_script.m_grand_staff_notes_data.Count);

        set_life_panel_number_of_hearts(num_of_lives, false);

        reset_progressBar(m_num_of_notes_hit_radial);
        reset_progressBar(m_num_of_notes_skipped_radial);
        reset_progressBar(m_num_of_notes_incorrect_radial);
        reset_progressBar(m_notes_released_not_in_time_radial);
    }

    private static void reset_progressBar(Michsky.MUIP.ProgressBar pb)
    {
        if (pb == null)
            return;

        pb.currentPercent = 0;
        pb.UpdateUI();
    }

    /// <summary>
    /// Must precede play: it builds the UI lazily on first use, then gives each bar a range of 0 to
    /// the note count.
    /// </summary>
    public static void set_number_of_notes_in_music(int num_of_notes)
    {
        m_num_of_notes = num_of_notes;

        if (m_num_of_notes_hit_radial == null)
            load_resources();

        init_progressBar(m_num_of_notes_hit_radial, num_of_notes);
        init_progressBar(m_num_of_notes_skipped_radial, num_of_notes);
        init_progressBar(m_notes_released_not_in_time_radial, num_of_notes);
        init_progressBar(m_num_of_notes_incorrect_radial, num_of_notes);
    }

    private static void init_progressBar(Michsky.MUIP.ProgressBar pb, int num_of_notes)
    {
        if (pb == null)
            return;

        // Each radial's maximum is the song's note count, so counts of hits, skips and the rest
        // fill the bar in proportion to the song.
        pb.maxValue = num_of_notes;
        pb.minValue = 0;
        pb.currentPercent = 0;
        pb.isOn = false;
        pb.isLooped = false;
        pb.addSuffix = false;

        pb.UpdateUI();
    }

    internal static int did_qualify_for_next_level()
    {
        return 100;
    }

}
