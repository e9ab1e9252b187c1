/*
 * Builds and refreshes a level-selection map and turns clicks on it into level starts. init_map
 * flattens the level buttons of the MapMaker biomes into MapLevelButtons, whose index i pairs with
 * GameDataManager.m_all_levels[i]. For each pair it sets the sprite, lock state, stars, score,
 * tooltip, course shield and the markers of other sub-players. A click passes through a chain of
 * checks: free version, lock, and purchase validity. It then goes through a connection prompt that
 * differs by platform, an optional new-course panel or message box, and an optional video, and
 * ends in start_level. Scrolling records the target button in m_ZoomInButton and tweens the
 * ScrollRect's normalized position toward it. Awake must set the static Instance before update_map
 * can refresh, and update_map does nothing until one init_map has run to its end.
 */
using Assets.Code;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mirelix
{
    public class MapController : MonoBehaviour
    {
        /// <summary>
        /// Set only at the very end of init_map. If init_map returns early (no MapMaker, no biomes,
        /// no levels), this stays false and update_map keeps ignoring refresh requests.
        /// </summary>
        public static bool m_map_was_initialized = false;
        [SerializeField]
        public GameObject m_new_course_panel;
        #region mapbuttons highlight effect
        [SerializeField]
        private List<Sprite> m_map_button_sprites;
        /// <summary>
        /// Flattened across biomes in biome order, so button index i is the map slot for level
        /// index i. It may hold more buttons than there are levels; the surplus is hidden in
        /// init_map.
        /// </summary>
        private List<LevelButton> mapLevelButtons;
        [SerializeField]
        private TMP_Text m_button_score_text;
        [SerializeField]
        private GameObject m_course_infoShield_prefab;

        [SerializeField]
        private GameObject m_program_completed_mark;
        [SerializeField]
        private GameObject m_sub_player_profile_prefab;


        /// <summary>
        /// The three shield colours are chosen by get_courseInfo_shiled_mark_color: done for
        /// finished courses, workingOn for the course holding the next playable level, and
        /// notReachedYet for later ones.
        /// </summary>
        private Color m_course_done_color = new Color(0, 0, 0.3333f, 0.6274f);
        private Color m_course_workingOn_color = new Color(1, 1, 1, 1);
        private Color m_course_notReachedYet_color = new Color(0.3882f, 0.8706f, 0.4039f, 1f);

        private Color m_course_tooltip_bg_color = new Color32(101, 67, 33, 255);
        private Color m_level_tooltip_bg_color = new Color32(76, 84, 84, 160);
        private Color m_level_tooltip_bodyText_color = new Color32(255, 255, 255, 255);
        private Color m_level_tooltip_title_color = new Color32(255, 113, 91, 255);

        /// <summary>
        /// Pool of profile markers, indexed by sub-player index.
        /// connect_subPlayers_profiles_to_map_buttons grows it to the number of sub-players and
        /// hides every entry before showing the needed ones; nothing here removes entries.
        /// </summary>
        List<GameObject> m_subPlayers_profiles = new List<GameObject>(6);

        public List<LevelButton> MapLevelButtons { get => mapLevelButtons; set => mapLevelButtons = value; }
        private SoundMaster MSound { get { return SoundMaster.Instance; } }
        #endregion

        /// <summary>
        /// Assigned in Awake, so the static entry points (update_map) only work once this component
        /// has woken up.
        /// </summary>
        public static MapController Instance;

        private void Awake()
        { 
            Instance = this;
        }

        public void switch_to_character_select()
        {
            // Tells the character list to come back to the level map when it closes, before
            // switching panels.
            CharacterListScript.m_return_to_target=Assets.Code.LevelManager.GuiType.LevelMap;
            Assets.Code.LevelManager.switch_to_Panels("Character_List");
        }
        
        #region Start
        public void Start()
        {
            init_map();
        }

        /// <summary>
        /// Static refresh entry point for other code. It rebuilds the whole map through init_map,
        /// but only after a first successful build, so it cannot run ahead of Start.
        /// </summary>
        public static void update_map()
        {
            if (Instance == null)
                return;
            if (!m_map_was_initialized)
                return;
            
            Instance.init_map();
         
        }

        /// <summary>
        /// Rebuilds every button, so it is run both at Start and on each refresh. Listeners, score
        /// texts and shields are reused or replaced rather than duplicated.
        /// </summary>
        public void init_map()
        {
            Debug.Log("Map controller init");
            // The MapMaker reference is cached in a field after the first lookup. Later scroll
            // code reads mapMaker.mapType and mapMaker.biomes through it.
            if (mapMaker == null)
                mapMaker = GetComponent<MapMaker>();

            if (mapMaker == null)
            {
                JLogger.Instance.JDebug_Error("No <MapMaker> component. Add <MapMaker.>");
                return;
            }
            if (mapMaker.biomes == null)
            {
                JLogger.Instance.JDebug_Error("No Maps. Add Biomes to MapMaker.");
                return;
            }

            // The content rect is stored in a field because the scroll maths later reads its
            // sizeDelta and converts button positions into its local space.
            content = GetComponent<RectTransform>();

            if (!content)
            {
                JLogger.Instance.JDebug_Error("No RectTransform component. Use RectTransform for MapMaker.");
                return;
            }


            // Works on a copy, so removing null entries and reversing the order do not change the
            // MapMaker's own list.
            List<Biome> biomes = new List<Biome>(mapMaker.biomes);
            biomes.RemoveAll(b => b == null);

            // Only the order of biomes is reversed for vertical maps; the buttons inside each
            // biome keep their own order when appended.
            if (mapMaker.mapType == MapMaker.MapType.Vertical)
                biomes.Reverse();

            MapLevelButtons = new List<LevelButton>();
            foreach (var b in biomes)
            {
                MapLevelButtons.AddRange(b.levelButtons);
            }

            // With no level data the buttons are collected but none is drawn, and
            // m_map_was_initialized stays false.
            if (GameDataManager.m_all_levels == null || GameDataManager.m_all_levels.Count == 0)
                return;

            SubPlayer active_subPlayer = GameDataManager.GetSubPlayer();

            // The default target is the level after the highest finished one; a value of -1
            // (nothing finished) gives level 0. Example: 10 levels and highest finished 9 gives
            // 10, which is clamped to 9. The lookup below assumes there are at least as many
            // buttons as levels.
            m_ZoomInButton_index = active_subPlayer.highest_levelIndex_finished + 1;
            if (m_ZoomInButton_index >= GameDataManager.m_all_levels.Count)
                m_ZoomInButton_index = GameDataManager.m_all_levels.Count - 1;

            m_ZoomInButton = MapLevelButtons[m_ZoomInButton_index];

            int num_of_sprites = m_map_button_sprites.Count;
            GameObject last_parent = null;
            // Holds the first two distinct button parents met in the loop. A parent in this set is
            // not hidden, even if all of its buttons are surplus.
            HashSet<GameObject> parents_to_keep_alive = new HashSet<GameObject>();
            // Clamped to -1..button count-1, so the lock test below works for a player who has
            // finished nothing (-1 makes only level 0 open).
            int lastUnlockedLevel = Mathf.Clamp(GameDataManager.GetSubPlayer().highest_levelIndex_finished, -1, MapLevelButtons.Count - 1);

            for (int i = 0; i < MapLevelButtons.Count; i++)
            {
                GameObject parent = MapLevelButtons[i].gameObject.transform.parent.gameObject;
                // Each parent is re-activated first, because a previous run may have hidden it.
                parent.SetActive(true);
                if (parents_to_keep_alive.Count < 2)
                    parents_to_keep_alive.Add(parent);

                // Buttons past the last level are hidden. Their parent container is also hidden,
                // except for the parent of the first surplus button (last_parent is set only once)
                // and the two kept parents, so a partly filled biome stays visible.
                if (i >= GameDataManager.m_all_levels.Count)
                {
                    MapLevelButtons[i].gameObject.SetActive(false);
                    if (last_parent == null)
                    {
                        last_parent = parent;
                    }
                    else if (parent != last_parent && parents_to_keep_alive.Count >= 2 && !parents_to_keep_alive.Contains(parent))
                    {
                        parent.SetActive(false);
                    }
                    continue;
                }

                bool first_course_level;
                bool last_course_level;
                int course_index;
                // Returns the course containing level i, whether i is its first or last level, and
                // the course's index. The shield is added only on a course's first level.
                Course_data course = GameDataManager.get_current_course(i, out first_course_level, out last_course_level, out course_index);
                if (first_course_level)
                {
                    add_courseInfo_ShieldMark_to_button(i, course, course_index);
                }


                // Sprites cycle by course. Example: with 3 sprites, course index 4 uses sprite 4 %
                // 3 = 1, so all levels of one course share a look.
                JUtilities.set_GameObject_sprite(MapLevelButtons[i].gameObject, m_map_button_sprites[course_index % num_of_sprites]);

                MapLevelButtons[i].gameObject.SetActive(true);
                // The loop variable is copied because the lambda would otherwise capture the
                // shared i and see its final value when clicked.
                int level_index = i;
                // Clearing first keeps repeated init_map runs from stacking several click handlers
                // on one button.
                MapLevelButtons[i].button.onClick.RemoveAllListeners();
                MapLevelButtons[i].button.onClick.AddListener(() => { map_button_was_pressed(level_index); });

                var level = GameDataManager.m_all_levels[i];
                // The score lookup uses the level's database id, not its position on the map.
                add_score_text_to_button(i, level.LevelId, first_course_level);

                // One level past the last finished one stays open. Example: highest finished 2
                // opens levels 0..3 and locks 4 and up.
                bool is_locked = (i > (lastUnlockedLevel + 1));

                draw_levelButton_stars_and_score(i, is_locked);
                // Button labels are 1-based while indexes are 0-based.
                MapLevelButtons[i].numberText.text = (i + 1).ToString();

                connect_subPlayers_profiles_to_map_buttons(GameDataManager.m_product_game_data.subPlayers, GameDataManager.m_product_game_data.active_subPlayer);

                // Hover shows "number - title" with the description, using the level tooltip
                // style.
                JUtilities.set_entry_exit_events(MapLevelButtons[i].gameObject, $"{i + 1} - {level.Title}", level.Description, OnPointerEnterButton, OnPointerExitButton);
            }

            // Asks for the slot one past the button after the last level.
            // add_ProgramCompleted_mark clamps it and places the mark only if such a slot exists.
            add_ProgramCompleted_mark(GameDataManager.m_all_levels.Count + 1);

            // The template text is hidden after the loop; each button uses its own clone made in
            // add_score_text_to_button.
            m_button_score_text.gameObject.SetActive(false);

            m_map_was_initialized = true;

            // The canvas and scroll rect are looked up here, after the buttons are built; the
            // scroll below depends on sRect.
            parentCanvas = GetComponentInParent<Canvas>();
            sRect = GetComponentInParent<ScrollRect>();
            // Centres the map on the next level to play. On the first call after load the
            // m_first_scoll flag lets the scroll run even when the target is unchanged.
            scroll_map_to_level_button(GameDataManager.GetSubPlayer().highest_levelIndex_finished + 1, 0);
        }

        /// <summary>
        /// Checks run in order, and each failing check returns. First it blocks levels outside the
        /// free range when the full game is not owned. Then it blocks levels more than one past the
        /// player's progress. Then, for non-free levels bought through Google, it re-checks the
        /// purchase. Only then does it click and open the start popup.
        /// </summary>
        private void map_button_was_pressed(int level_index)
        {
            // A level is allowed if its index is below NumOfFreeLevels or the full game is bought.
            if (!(level_index < GameDataManager.m_product.NumOfFreeLevels || (LevelManager.is_fullgame_purchased())))
            {
                // This uses the product-wide memory of progress, not the active sub-player.
                // Example: 5 free levels and a remembered highest of 3 gives 4 >= 5, which is
                // false, so a message box explains the limit instead of opening the buy panel.
                if (GameDataManager.m_product_game_data.highest_levelIndex_finished_memory + 1 >= GameDataManager.m_product.NumOfFreeLevels)
                {
                    JToolTip.close_tooltip();
                    LevelManager.switch_to_BuyFullVersionPanel();
                }
                else
                {
                    MessageBox.Show("Level not included in the free version", $"Only the first {GameDataManager.m_product.NumOfFreeLevels} levels are included with the free version.\r\nTo buy the full version please go to:\r\n\r\nwww.store.example");
                }
                return;
            }


            // Locked levels only play a click followed by a spoken "locked" sound in sequence, and
            // nothing opens.
            if (level_index > (GameDataManager.GetSubPlayer().highest_levelIndex_finished + 1))
            {
                J_sound_manager MS = J_sound_manager.Instance;
                List<string> sounds = new List<string>();
                sounds.Add("Simple Click Sound 5");
                sounds.Add("It_s locked");
                MS.play_multiple_sounds_consecutively(sounds, false, null, 0f, null, 0);
                return;
            }

            // This is reached only for levels past the free range, which means the full game
            // passed the earlier check.
            if (level_index >= GameDataManager.m_product.NumOfFreeLevels && LevelManager.get_purchase_type() == LevelManager.ProductPurchaseType.Google)
            {
                // A result of 0 is logged but blocks play only when the product's
                // ForceAciveIapLicense is positive; otherwise the click carries on.
                if (LevelManager.is_product_still_valid_google_purchase_check() == 0)
                {
                    JLogger.Instance.JDebug_Log("User canceled purchase and continued playing non free !");
                    if (GameDataManager.m_product.ForceAciveIapLicense > 0)
                    {
                        JLogger.Instance.JDebug_Log("non free level was blocked since license was canceled");
                        MessageBox.Show("Full Game License Canceled", $"The full game license was canceled. If you didnt cancel it then please contact support@company.example . Please specify the following licenseId: {LevelManager.get_iap_transaction_id()}");
                        return;
                    }
                }
            }

            J_sound_manager.play_sound("Simple Click Sound 5", false);
            show_start_level_popup(level_index);
        }

        /// <summary>
        /// The template is cloned once per button and cached in LevelButton.scoreText, so later
        /// runs only refresh the number. On a course's first level the clone is moved 80 units
        /// left, once, when it is created.
        /// </summary>
        private void add_score_text_to_button(int level_index, int db_levelId, bool starting_course_first_level)
        {
            if (MapLevelButtons[level_index].scoreText == null)
            {
                TMP_Text scoreText = Instantiate(m_button_score_text);
                scoreText.transform.SetParent(MapLevelButtons[level_index].transform, false);
                MapLevelButtons[level_index].scoreText = scoreText;
                if (starting_course_first_level)
                {
                    scoreText.transform.Translate(-80, 0, 0);
                }
            }
            int score = GameScore.get_level_score(db_levelId);
            MapLevelButtons[level_index].scoreText.text = score.ToString();
        }

        /// <summary>
        /// The shield is created once per course, on the course's first button, and cached in
        /// CourseInfoImage. Its colour is set only at creation, so later colour changes come from
        /// update_CourseInfoShieldMark_after_course_completed. The hover events are bound again on
        /// every call.
        /// </summary>
        private void add_courseInfo_ShieldMark_to_button(int course_first_level_index, Course_data course, int course_index)
        {

            var course_number = course_index + 1;
            if (MapLevelButtons[course_first_level_index].CourseInfoImage == null)
            {
                var parent = MapLevelButtons[course_first_level_index].gameObject.transform.parent;


                // The shield is made a sibling of the button, so it can use the button's anchored
                // position: the same x, 139 units higher, scaled to 0.3.
                GameObject courseInfo = Instantiate(m_course_infoShield_prefab, parent);
                courseInfo.SetActive(true);

                var parent_anchored_pos = JUtilities.get_anchored_position(MapLevelButtons[course_first_level_index].gameObject);
                JUtilities.set_anchored_position(courseInfo, parent_anchored_pos.x, parent_anchored_pos.y + 139);
                courseInfo.GetComponent<RectTransform>().localScale = new Vector3(0.3f, 0.3f, 0.3f);

                courseInfo.name = $"Course{course_number}_InfoShield";
                JUtilities.set_GameObject_son_text(courseInfo, "Text_CourseNumber", course_number.ToString());

                // Example: a course starting at 4 with 3 levels ends at 6. If the highest finished
                // level is 5, the next level is 6, which lies inside 4..6, so the shield gets the
                // workingOn colour.
                Color color = get_courseInfo_shiled_mark_color(course_first_level_index, course_first_level_index + course.num_of_levels - 1, GameDataManager.GetSubPlayer().highest_levelIndex_finished + 1);
                JUtilities.set_object_image_color(courseInfo, color);
                MapLevelButtons[course_first_level_index].CourseInfoImage = courseInfo;
                // Diagnostic log of the placement values, limited to the second and third courses.
                if (course_index == 1 || course_index == 2)
                {
                    var x = JUtilities.get_anchored_position(courseInfo);
                    Debug.Log($"course_index={course_index} position={courseInfo.transform.position} anchored_position={x} local scale={ courseInfo.transform.localScale}  lossyScale={courseInfo.transform.lossyScale}");
                }
            }
            // The singular word is used for a one-level course in the tooltip title.
            string s = course.num_of_levels == 1 ? "level" : "levels";

            JUtilities.set_entry_exit_events(MapLevelButtons[course_first_level_index].CourseInfoImage, $"COURSE {course_number} - {course.Title} ({course.num_of_levels} {s} )", course.Description, OnPointerEnterImageCourseInfo, OnPointerExitImageCourseInfo);
        }

        private void add_courseInfo_ShieldMark_to_button_old(int course_first_level_index, Course_data course, int course_index)
        {

            var course_number = course_index + 1;
            if (MapLevelButtons[course_first_level_index].CourseInfoImage == null)
            {
                GameObject courseInfo = Instantiate(m_course_infoShield_prefab, Vector3.zero, Quaternion.identity);
                courseInfo.SetActive(true);

                var parent_anchored_pos = JUtilities.get_anchored_position(MapLevelButtons[course_first_level_index].gameObject);
                JUtilities.set_anchored_position(courseInfo, parent_anchored_pos.x, parent_anchored_pos.y);

                courseInfo.transform.position = MapLevelButtons[course_first_level_index].gameObject.transform.position;
                courseInfo.name = $"Course{course_number}_InfoShield";
                courseInfo.transform.Translate(0, 107.3f, 0);
                courseInfo.transform.SetParent(MapLevelButtons[course_first_level_index].transform.parent, true);

                JUtilities.set_GameObject_son_text(courseInfo, "Text_CourseNumber", course_number.ToString());

                Color color = get_courseInfo_shiled_mark_color(course_first_level_index, course_first_level_index + course.num_of_levels - 1, GameDataManager.GetSubPlayer().highest_levelIndex_finished + 1);
                JUtilities.set_object_image_color(courseInfo, color);
                MapLevelButtons[course_first_level_index].CourseInfoImage = courseInfo;
                if (course_index == 1 || course_index == 2)
                {
                    var x = JUtilities.get_anchored_position(courseInfo);
                    Debug.Log($"course_index={course_index} position={courseInfo.transform.position} anchored_position={x} local scale={ courseInfo.transform.localScale}  lossyScale={courseInfo.transform.lossyScale}");
                }
            }
            string s = course.num_of_levels == 1 ? "level" : "levels";

            JUtilities.set_entry_exit_events(MapLevelButtons[course_first_level_index].CourseInfoImage, $"COURSE {course_number} - {course.Title} ({course.num_of_levels} {s} )", course.Description, OnPointerEnterImageCourseInfo, OnPointerExitImageCourseInfo);
        }


        /// <summary>
        /// Takes a button index, clamps it to the last button, and does nothing if that index still
        /// falls on a real level. Example: 20 buttons and 12 levels gives i=13, so the mark goes on
        /// slot 13; with exactly 12 buttons, i becomes 11, which is a level, so no mark is placed.
        /// </summary>
        private void add_ProgramCompleted_mark(int i)
        {

            if (i >= MapLevelButtons.Count)
            {
                i = MapLevelButtons.Count - 1;
            }

            if (i <= GameDataManager.m_all_levels.Count - 1)
                return;

            // A single scene object is reused, not a clone, so repeated calls move the same mark.
            GameObject programCompleted = m_program_completed_mark;
            programCompleted.SetActive(true);

            var parent_anchored_pos = JUtilities.get_anchored_position(MapLevelButtons[i].gameObject);
            JUtilities.set_anchored_position(programCompleted, parent_anchored_pos.x, parent_anchored_pos.y);
            // The mark is placed with the slot's anchored coordinates and then parented without
            // keeping its world position, so those coordinates apply inside the slot's parent.
            programCompleted.transform.SetParent(MapLevelButtons[i].transform.parent, false);

            string title = GameDataManager.m_product.Title;
            string description = GameDataManager.m_product.Description;

            // A null product description becomes an empty string for the tooltip.
            JUtilities.set_entry_exit_events(programCompleted, "Program Completed:  \"" + title + "\"", description ?? "", OnPointerEnterCompletedProgramMark, OnPointerExitImageCourseInfo);
        }

        /// <summary>
        /// Precondition: level_completed is the last level of its course. The method turns that
        /// course's shield to the done colour and, unless the game is finished, turns the next
        /// course's shield to the workingOn colour. It only recolours existing shields created by
        /// init_map.
        /// </summary>
        public void update_CourseInfoShieldMark_after_course_completed(int level_completed, bool all_game_level_finished)
        {
            bool first_course_level;
            bool last_course_level;
            int course_index;
            Course_data course = GameDataManager.get_current_course(level_completed, out first_course_level, out last_course_level, out course_index);

            if (!last_course_level)
            {
                JLogger.Instance.JDebug_Error("update_CourseInfoShieldMark_after_course_completed() completed_last_level is false. This should never happen");
                return;
            }

            // The course's first level is found by counting back from its last level. Example:
            // last level 8 in a 3-level course gives 8 - 3 + 1 = 6.
            int first_level_index = level_completed - course.num_of_levels + 1;
            if (first_level_index < 0)
            {
                JLogger.Instance.JDebug_Error("update_CourseInfoShieldMark_after_course_completed() course_first_level_index <0. This should never happen");
                return;
            }

            GameObject courseInfoImage = MapLevelButtons[first_level_index].CourseInfoImage;

            if (courseInfoImage == null)
            {
                JLogger.Instance.JDebug_Error("update_CourseInfoShieldMark_after_course_completed() courseInfoImage is null. This should never happen");
                return;
            }

            JUtilities.set_object_image_color(courseInfoImage, m_course_done_color);

            if (all_game_level_finished)
                return;

            // The level after a course's last level should be the first level of the next course;
            // the flag check below confirms this.
            int starting_course_first_level = level_completed + 1;
            if (starting_course_first_level >= MapLevelButtons.Count)
                return;

            bool starting_course_first_level_flag;
            bool starting_course_last_level_flag;
            int starting_course_index;
            GameDataManager.get_current_course(starting_course_first_level, out starting_course_first_level_flag, out starting_course_last_level_flag, out starting_course_index);

            if (!starting_course_first_level_flag)
            {
                JLogger.Instance.JDebug_Error("update_CourseInfoShieldMark_after_course_completed() starting_course_first_level is false. This should never happen");
                return;
            }

            GameObject next_courseInfoImage = MapLevelButtons[starting_course_first_level].CourseInfoImage;
            if (next_courseInfoImage == null)
            {
                JLogger.Instance.JDebug_Error("update_CourseInfoShieldMark_after_course_completed() next_courseInfoImage is null. This should never happen");
                return;
            }

            JUtilities.set_object_image_color(next_courseInfoImage, m_course_workingOn_color);
        }

        /// <summary>
        /// Compares the next playable level with the course's index range. Below the range gives
        /// notReachedYet, above it gives done, and inside it (ends included) gives workingOn.
        /// </summary>
        private Color get_courseInfo_shiled_mark_color(int course_first_level_index, int course_last_level_index, int last_unlocked_level)
        {
            if (last_unlocked_level < course_first_level_index)
            {
                return m_course_notReachedYet_color;
            }
            else if (last_unlocked_level > course_last_level_index)
            {
                return m_course_done_color;
            }

            return m_course_workingOn_color;

        }
        
        /// <summary>
        /// active_subPlayer is an index into subPlayers, and that player gets no marker. Every
        /// other sub-player's marker is attached to the button after its highest finished level,
        /// clamped to the last button.
        /// </summary>
        internal void connect_subPlayers_profiles_to_map_buttons(List<SubPlayer> subPlayers, int active_subPlayer)
        {
            if (MapLevelButtons == null || MapLevelButtons.Count == 0)
                return;
            for (int i = 0; i < m_subPlayers_profiles.Count; i++)
            {
                var profile = m_subPlayers_profiles[i];

                if (profile != null)
                    profile.SetActive(false);

            }

            // The pool only grows, so with fewer sub-players than pooled markers this count is
            // negative and no markers are created.
            var num_of_profiles_to_add = subPlayers.Count - m_subPlayers_profiles.Count;
            for (int i = 0; i < num_of_profiles_to_add; i++)
            {
                var sub_player_profile = Instantiate(m_sub_player_profile_prefab);
                m_subPlayers_profiles.Add(sub_player_profile);
                sub_player_profile.SetActive(false);
            }


            // Counts markers per button index. The first marker on a button keeps its local
            // position; each later one is moved down by 115 units per earlier marker.
            Dictionary<int, int> d = new Dictionary<int, int>();

            for (int i = 0; i < subPlayers.Count; i++)
            {
                if (i == active_subPlayer)
                    continue;
                var sub_player_profile = m_subPlayers_profiles[i];
                if (sub_player_profile == null)
                    continue;

                sub_player_profile.SetActive(true);

                JUtilities.set_GameObject_son_text(sub_player_profile, "Player_number", $"Player {i + 1}");

                var sub_player = subPlayers[i];

                var index_of_map_button_to_connect_to = sub_player.highest_levelIndex_finished + 1;
                if (index_of_map_button_to_connect_to >= MapLevelButtons.Count)
                    index_of_map_button_to_connect_to = MapLevelButtons.Count - 1;
                // The marker is parented without keeping its world position, so its prefab-local
                // placement applies relative to the button.
                sub_player_profile.transform.SetParent(MapLevelButtons[index_of_map_button_to_connect_to].transform, false);

                // The marker shows the sprite of the sub-player's chosen character, taken from
                // PlayerCharacters by index.
                Sprite player_character_sprite = PlayerCharacters.Instance.m_characters_sprites[sub_player.active_character_index];   
                GameObject son_character_gameobj = JUtilities.GameObject_get_son_recursive(sub_player_profile, "Character");
                if(son_character_gameobj!=null)
                    JUtilities.set_GameObject_sprite(son_character_gameobj, player_character_sprite);

                if (!d.TryGetValue(index_of_map_button_to_connect_to, out int count))
                {
                    d.Add(index_of_map_button_to_connect_to, 1);
                    continue;
                }

                // Example: a third marker on the same button reads count = 2 and goes to (-15,
                // -230).
                JUtilities.set_anchored_position(sub_player_profile, -15, -count * 115);
                d[index_of_map_button_to_connect_to] = count + 1;

            }


        }

        /// <summary>
        /// Used for the program-completed mark's tooltip, with its own fixed colour set; the
        /// tooltip appears after a 0.6 s delay.
        /// </summary>
        public void OnPointerEnterCompletedProgramMark(PointerEventData data, string title, string description)
        {
            JToolTip.SetStyle(new Color32(163, 22, 33, 255), new Color32(191, 219, 247, 255), new Color32(5, 60, 94, 255));
            J_sound_manager.play_sound("Light Drone Sound (button hover) 15", false, 1);
            JToolTip.Show(title, description, delay: 0.6f);
        }

        /// <summary>
        /// Course-shield hover: yellow title, white body and a brown background. A hover sound
        /// plays at once and the tooltip waits 0.6 s.
        /// </summary>
        public void OnPointerEnterImageCourseInfo(PointerEventData data, string title, string description)
        {
            JToolTip.SetStyle(Color.yellow, Color.white, m_course_tooltip_bg_color);
            J_sound_manager.play_sound("Light Drone Sound (button hover) 15", false, 1);
            JToolTip.Show(title, description, delay: 0.6f);
        }

        public void OnPointerExitImageCourseInfo(PointerEventData data, string title, string description)
        {
            JToolTip.close_tooltip();
        }


        /// <summary>
        /// Level-button hover uses the level tooltip colours from the fields above.
        /// </summary>
        public void OnPointerEnterButton(PointerEventData data, string title, string description)
        {
            JToolTip.SetStyle(m_level_tooltip_title_color, m_level_tooltip_bodyText_color, m_level_tooltip_bg_color);
            J_sound_manager.play_sound("Light Drone Sound (button hover) 15", false, 1);
            JToolTip.Show(title, description, delay: 0.6f);
        }

        public void OnPointerExitButton(PointerEventData data, string title, string description)
        {
            JToolTip.close_tooltip();
        }

        /// <summary>
        /// Locked buttons show 0 stars and score -1. Unlocked ones read stars by level index and
        /// the active sub-player's score, and a score of 0 is turned into -1 so an unscored level
        /// gets the same value as a locked one.
        /// </summary>
        public void draw_levelButton_stars_and_score(int level_index, bool is_locked)
        {
            if (MapLevelButtons == null)
            {
                JLogger.Instance.JDebug_Error("MapLevelButtons are not defined yet. Probably the map wasnt visited yet");
                return;
            }
            MapLevelButtons[level_index].SetLock(is_locked);
            if (is_locked)
            {
                MapLevelButtons[level_index].SetStars(0);
                MapLevelButtons[level_index].SetScore(-1);
            }
            else
            {
                int num_of_stars = GameScore.get_level_number_of_stars(level_index);
                MapLevelButtons[level_index].SetStars(num_of_stars);

                SubPlayer sub_player = GameDataManager.GetSubPlayer();
                int level_score = GameScore.get_level_score_with_levelIndex(level_index, sub_player);
                if (level_score == 0)
                    level_score = -1;
                MapLevelButtons[level_index].SetScore(level_score);
            }

        }
        #endregion


        /// <summary>
        /// Each frame preloads up to 4 audio clips for the selected sound and makes sure the C+E
        /// key shortcut is registered, re-registering it if something removed it.
        /// </summary>
        void Update()
        {
            JPianoSounds.preload_some_audio_clips(GameDataManager.m_game_data.selected_sound, 4);

            if (!LeftPanel.is_WaitKeysPressed_callback_registered(play_level_shortcut_was_pressed))
                LeftPanel.wait_for_keys_pressed_event(play_level_shortcut_was_pressed, The12NotesEnum.C, The12NotesEnum.E);


        }

        /// <summary>
        /// The shortcut acts like clicking the current zoom-in button, so it goes through all of
        /// map_button_was_pressed's checks. It also sets LeftPanel's called flag.
        /// </summary>
        public void play_level_shortcut_was_pressed()
        {
            LeftPanel.m_callback_was_called = true;
            map_button_was_pressed(m_ZoomInButton_index);
        }

        /// <summary>
        /// Changes only the lock icon and state; stars and score stay as drawn.
        /// </summary>
        public void unlock_level(int level_index)
        {
            if (MapLevelButtons == null)
            {
                JLogger.Instance.JDebug_Error("MapLevelButtons are not defined yet. Probably the map wasnt visited yet");
                return;
            }

            if (level_index < 0 || level_index >= MapLevelButtons.Count)
            {
                JLogger.Instance.JDebug_Error("unlock_level() level_index is out of range. level_index=" + level_index);
            }
            MapLevelButtons[level_index].SetLock(false);
        }

        public void lock_level(int level_index)
        {
            if (MapLevelButtons == null)
            {
                JLogger.Instance.JDebug_Error("MapLevelButtons are not defined yet. Probably the map wasnt visited yet");
                return;
            }
            if (level_index <= 0 || level_index >= MapLevelButtons.Count)
            {
                JLogger.Instance.JDebug_Error("lock_level() level_index is out of range. level_index=" + level_index);
            }

            MapLevelButtons[level_index].SetLock(true);
        }

        /// <summary>
        /// Indexes MapLevelButtons directly, so init_map must have built the list first.
        /// </summary>
        public void set_level_stars(int level_index, int num_of_stars)
        {
            MapLevelButtons[level_index].SetStars(num_of_stars);
        }

        public void set_level_score(int level_index, int score)
        {
            MapLevelButtons[level_index].SetScore(score);
        }

        #region SCROLLING
        /// <summary>
        /// The button the map last scrolled to, or the default target chosen in init_map; the key
        /// shortcut plays the level at m_ZoomInButton_index.
        /// </summary>
        public LevelButton m_ZoomInButton;
        public int m_ZoomInButton_index;
        public LevelButton m_prev_ZoomInButton;
        [HideInInspector]
        public Canvas parentCanvas;
        MapMaker mapMaker;
        ScrollRect sRect;
        RectTransform content;
        private int m_debug_counter;
        public static bool m_did_we_make_an_attempt_to_connect;
        int biomesCount = 6;
        private DateTime m_last_update = DateTime.UtcNow;
        /// <summary>
        /// Lets the first scroll run even when the target equals the current m_ZoomInButton, which
        /// init_map has already set.
        /// </summary>
        bool m_first_scoll = true;
        public DateTime m_time_moved_to_ZoomInButton = DateTime.UtcNow;


        /// <summary>
        /// The local comment counter is bumped before each step, so the logged exception shows how
        /// far the method got. A level index past the last level is clamped to it.
        /// </summary>
        public void scroll_map_to_level_button(int level_index, double duration)
        {
            

            int comment=1;
            
            try
            {
                if (level_index >= GameDataManager.m_all_levels.Count)
                    level_index = GameDataManager.m_all_levels.Count - 1;
                comment = 2;
                if (MapLevelButtons == null)
                {
                    return;
                }
                comment = 3;
                if (MapLevelButtons.Count < level_index)
                {
                    return;

                }

                comment = 4;
                // After the first scroll, a request for the button already targeted returns
                // without restarting the tween.
                if (!m_first_scoll)
                {
                    comment = 5;
                    if (m_ZoomInButton == MapLevelButtons[level_index])
                    {
                        return;
                    }
                    comment = 6;

                   
                }


                comment = 7;
                m_first_scoll = false;
                m_prev_ZoomInButton = m_ZoomInButton;
                comment = 8;
                m_ZoomInButton_index = level_index;
                m_ZoomInButton = MapLevelButtons[m_ZoomInButton_index];
                comment = 9;
                // Records when the target changed; it is kept in a public field.
                m_time_moved_to_ZoomInButton = DateTime.UtcNow;

                comment = 10;
                // The button's world position is captured now; the scroll code turns it into the
                // content rect's local space.
                Vector3 end_position = m_ZoomInButton.transform.position;
                comment = 11;

                StartCoroutine(SetMapPositionToAciveButton(end_position));
                comment = 12;
            
            
            }
            catch(Exception e)
            {
                JLogger.Instance.JDebug_Error($"scroll_map_to_level_button() comment={comment} exception: {e}");
            }
        }
        /// <summary>
        /// Mobile and desktop differ only in the no-keyboard prompt; both go straight on when a
        /// MIDI keyboard is connected.
        /// </summary>
        private void show_start_level_popup(int level_index)
        {
            if (JUtilities.is_mobile_platform())
            {
                Mobile_platform_show_start_level_popup(level_index);
            }
            else
            {
                Desktop_platform_show_start_level_popup(level_index);
            }
        }

        private void Desktop_platform_show_start_level_popup(int level_index)
        {
            if (LeftPanel.is_midi_connected())
            {
                do_play_game_or_show_newCoursePanel(level_index);
                return;
            }

            J_sound_manager.play_sound("Disconnected");
            // The first button opens a purchase page. The second shows the computer-keyboard
            // mapping image first, carrying level_index, and that image's OK then continues to the
            // level.
            MessageBox.Show2Btns("Connect Your Piano Keyboard", "Please connect your piano keyboard to play.\n\nIf it's already plugged in, try reconnecting it.\r\n\r\nIf you don't have a piano keyboard, press \"Get a Piano Patrol keyboard\"\r\n\r\nYou can proceed by using the computer keyboard instead of a piano, but please be aware that gameplay is limited this way.", "Get a Piano Patrol Keyboard", "Use Computer Keyboard", buy_midi_keyboard_pressed, 0, button2_func: show_PC_keyboard_key_mapping, button2_function_param: level_index);
            MessageBox.Instance.animate_messageBox();

        }

        private void show_PC_keyboard_key_mapping(int level_index)
        {
            string title = "Playing With Your Computer Keyboard";
            string message = "";

            MessageBox.Show_image_MsgBox(title, message, "PC_Keyboard_Image", "Button_OK", "OK", do_play_game_or_show_newCoursePanel, level_index);
            MessageBox.Instance.animate_messageBox();

        }

        private void Mobile_platform_show_start_level_popup(int level_index)
        {
            if (LeftPanel.is_midi_connected())
            {
                do_play_game_or_show_newCoursePanel(level_index);
                return;
            }

            J_sound_manager.play_sound("Disconnected");
            // On mobile the second button skips the mapping image and continues to the level
            // directly.
            MessageBox.Show2Btns("Connect Your Piano Keyboard", "Please connect your piano keyboard to play.\n\nIf it's already plugged in, try reconnecting it.\r\n\r\nIf you don't have a piano keyboard, press \"Get a Piano Patrol keyboard\"\r\n\r\nYou can proceed by tapping the on-screen piano vehicle (or use \"Auto Play\"), but please be aware that gameplay is very limited this way.", "Get a Piano Patrol Keyboard", "Play without a piano", buy_midi_keyboard_pressed, 0, button2_func: do_play_game_or_show_newCoursePanel, button2_function_param: level_index);
            MessageBox.Instance.animate_messageBox();

        }

        private void buy_midi_keyboard_pressed(int obj)
        {
            Application.OpenURL("https://www.store.example/pages/buy-a-keyboard");

        }

        /// <summary>
        /// A course's first level opens the new-course panel instead of the level. The level index
        /// is handed over through the static StartingCoursePanel.m_current_level_index, and the
        /// panel fades in from alpha 0 to 1.
        /// </summary>
        private void do_play_game_or_show_newCoursePanel(int level_index)
        {
            Course_data course = GameDataManager.get_current_course(level_index, out bool starting_course_first_level, out _, out _);
            if (course != null && starting_course_first_level)
            {
                LeftPanel.hide_midi_connection_sign();
                StartingCoursePanel.m_current_level_index = level_index;
                m_new_course_panel.SetActive(true);
                JUtilities.set_CanvasGroup_alpha(m_new_course_panel, 0);
                JAnimateAlphaJob.do_job(m_new_course_panel, 1.0f, speed: 0.5f);
            }
            else
            {
                do_play_game_or_level_popup(level_index);
            }
        }

        /// <summary>
        /// Public so the flow can continue from the new-course panel; it hides that panel first. A
        /// game setting decides whether a Play message box comes before the level.
        /// </summary>
        public void do_play_game_or_level_popup(int level_index)
        {
            m_new_course_panel.SetActive(false);

            m_level_that_was_clicked = level_index;

            if (GameDataManager.m_game_data.show_msgbox_after_clicking_map_level)
            {
                var level = GameDataManager.m_all_levels[level_index];

                MessageBox.Show(level.Title, level.Description, "Button_Play", " PLAY", start_game_or_play_video, level_index);
                MessageBox.Instance.animate_messageBox();
            }
            else
            {
                start_game_or_play_video(level_index);
            }
        }

        /// <summary>
        /// Without internet access the level starts directly. Otherwise a level with StartVideos
        /// plays them first, and start_level is the completion callback.
        /// </summary>
        private void start_game_or_play_video(int level_index)
        {
            Level_data level = GameDataManager.m_all_levels[level_index];

            if (!JUtilities.check_internet_access())
            {
                start_level(level_index);
                return;
            }

            if (level.StartVideos != null)
            {
                play_video(level_index);
                return;
            }

            start_level(level_index);
        }

        private void start_game_or_play_video_old(int level)
        {
            Level_data level_data = GameDataManager.m_all_levels[level];


            if (!GameDataManager.m_game_data.show_msgbox_after_clicking_map_level)
            {
                if (!JUtilities.check_internet_access())
                {
                    start_level(level);
                    return;
                }

                if (level_data.StartVideos != null)
                {
                    play_video(level);
                    return;
                }

                start_level(level);
                return;
            }


            if (level_data.StartVideos != null)
                MessageBox.Show(level_data.Title, level_data.Description, "Button_Play", " PLAY", play_video, level);
            else
                MessageBox.Show(level_data.Title, level_data.Description, "Button_Play", " PLAY", start_level, level);

            MessageBox.Instance.animate_messageBox();

        }
        /// <summary>
        /// start_level is handed to the player as the callback, with the same level index, so the
        /// level starts after the clips.
        /// </summary>
        private void play_video(int level)
        {
            Level_data level_data = GameDataManager.m_all_levels[level];

            JVideoPlayer.Instance.PrepareAndPlayClip(level_data.StartVideos, start_level, level);
        }

        /// <summary>
        /// Plays the current level's start videos on request. Afterwards it returns to the main
        /// game instead of starting a level, and it checks for empty videos and internet access
        /// before playing.
        /// </summary>
        public void play_start_videos()
        {
            var sub_player = GameDataManager.GetSubPlayer();
            int current_level_index = sub_player.current_played_levelIndex;

            var level_data = GameDataManager.m_all_levels[current_level_index];
            if (level_data.StartVideos == null || level_data.StartVideos.Length == 0)
            {
                MessageBox.Show("This level has no videos", "Each level has its own videos. If you are looking for a specific video, then go to the map and try a different level");
                return;
            }

            if (!JUtilities.check_internet_access())
            {
                MessageBox.Show("No Internet Connection", "Video playing requiers Internet connection. Please connect to the Internet and try again");
                return;
            }

            var video_player = JVideoPlayer.Instance;
            video_player.PrepareAndPlayClip(level_data.StartVideos, LevelManager.Instance.switch_back_to_main_game_from_video, 0);

        }

        /// <summary>
        /// Switches to the map and sets the game level. If update_game_level reports failure,
        /// nothing else happens. The scroll and the start then both use the sub-player's
        /// current_played_levelIndex as read after update_game_level, not the level argument.
        /// </summary>
        public void start_level(int level)
        {
            Assets.Code.LevelManager.Instance.switch_to_LevelMap();
            bool res = Assets.Code.LevelManager.update_game_level(level, false);
            if (!res)
            {
                JLogger.Instance.JDebug_Error($"MapController.StartLevel() cant start this level {level} probably illegal levelId");
                return;
            }

            scroll_map_to_level_button(GameDataManager.GetSubPlayer().current_played_levelIndex, 1);
            J_sound_manager.play_sound("Simple Click Sound 20", false);

            Assets.Code.LevelManager.Instance.start_level(GameDataManager.GetSubPlayer().current_played_levelIndex);

        }

        /// <summary>
        /// Contains no yield return, so the whole body runs inside the StartCoroutine call.
        /// Exceptions are logged instead of escaping the coroutine.
        /// </summary>
        private IEnumerator SetMapPositionToAciveButton(Vector3 end_position)
        {
            try
            {
                if (sRect == null)
                {
                    JLogger.Instance.JDebug_Log("no scrolling rect");
                    yield break;
                }

                int biomesCount = mapMaker.biomes.Count;
                SetMapPositionToAciveButton_internal(biomesCount, end_position);
            }
            catch(Exception e)
            {
                JLogger.Instance.JDebug_Error($"SetMapPositionToAciveButton() exception: {e}");
            }
        }

        void SetMapPositionToAciveButton_internal(int bCount, Vector3 position)
        {

            if (mapMaker.mapType == MapMaker.MapType.Vertical)
            {
                SetMapPositionToAciveButton_vertical(bCount, position);
            }
            else
            {
                SetMapPositionToAciveButton_horizontal(bCount, position);
            }
        }

        /// <summary>
        /// The scroll length is the content width minus one biome, and the target is the button's
        /// local x over that length, shifted back by half a biome. Example: width 6000 with 6
        /// biomes gives 5000. A button at x=2500 gives 2500/5000 - 1/12 ≈ 0.417.
        /// </summary>
        void SetMapPositionToAciveButton_horizontal(int bCount, Vector3 position)
        {
            float scrollRectLength = content.sizeDelta.x / bCount * (bCount - 1);
            float v = content.InverseTransformPoint(position).x;
            float percent = -scrollRectLength / (bCount * 2) / scrollRectLength + v / scrollRectLength;
            // Any running tween on this object is cancelled first so two scrolls do not fight. The
            // new one runs over 0.25 s from the current position, clamped to 0..1.
            SimpleTween.Cancel(this.gameObject, false);

            float scrollValue = sRect.horizontalNormalizedPosition;
            SimpleTween.Value(this.gameObject, scrollValue, percent, 0.25f)
            .SetOnUpdate((float val) =>
            {
                sRect.horizontalNormalizedPosition = Mathf.Clamp01(val);
            });
        }

        /// <summary>
        /// Same maths as the horizontal case, using the content height and the button's local y.
        /// </summary>
        void SetMapPositionToAciveButton_vertical(int bCount, Vector3 position)
        {
            float scrollRectLength = content.sizeDelta.y / bCount * (bCount - 1);
            float v = content.InverseTransformPoint(position).y;
            float percent = -scrollRectLength / (bCount * 2) / scrollRectLength + v / scrollRectLength;
            SimpleTween.Cancel(this.gameObject, false);

            float scrollValue = sRect.verticalNormalizedPosition;
            SimpleTween.Value(this.gameObject, scrollValue, percent, 0.25f)
             .SetOnUpdate((float val) =>
             {
                 sRect.verticalNormalizedPosition = Mathf.Clamp01(val);
             });
        }

        /// <summary>
        /// Disabling turns off every button. Enabling gives each button back its own Interactable
        /// value instead of forcing all of them on, so locked buttons stay off.
        /// </summary>
        public void SetControlActivity(bool activity)
        {
            for (int i = 0; i < MapLevelButtons.Count; i++)
            {
                if (activity == false)
                {
                    MapLevelButtons[i].button.interactable = activity;
                }
                else
                {
                    MapLevelButtons[i].button.interactable = MapLevelButtons[i].Interactable;
                }
            }
        }

        /// <summary>
        /// Set to the clicked level in do_play_game_or_level_popup; -1 means no level was clicked
        /// yet.
        /// </summary>
        int m_level_that_was_clicked=-1;
        #endregion
        void Update_rem()
        {

            Debug.Log((content.sizeDelta.y).ToString() + " : " + content.InverseTransformPoint(m_ZoomInButton.transform.position).y.ToString());

            Debug.Log("sRect.verticalNormalizedPosition: " + sRect.verticalNormalizedPosition);
            Debug.Log("sRect.verticalNormalizedPosition: " + sRect.horizontalNormalizedPosition);
        }
    }


}
