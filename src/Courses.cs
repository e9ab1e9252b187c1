/*
 * Builds and refreshes the course-selection panel for the current product. build_courses_slots
 * assembles the course list, which can include generated beginner courses, pulls slots from a
 * pool, and concatenates every course's levels into one global list that it stores on
 * GameDataManager along with the courses. OnEnable then walks the slots in that same order and
 * gives each course a running level range, e.g. [1-10] and [11-18]. It uses those ranges to update
 * progress, stars and focus from the sub player's progress. Clicking a slot moves the focus frame
 * to that slot.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Courses : MonoBehaviour
{
    [SerializeField]
    private TMP_Text m_panel_title;

    public List<GameObject> m_courses_slot_gobjs = new List<GameObject>();
    public List<Assets.Code.Course_data> m_courses = new List<Assets.Code.Course_data>();
    public GameObject m_netflix_panel;

    public GameObject m_slot_course_prefab;
    public GameObject m_slot_add_prefab;
    public GameObject m_slot_locked_prefab;

    public GameObject m_content_gobj;

    public GameObject m_loading_panel;

    private const bool UNLOCK_ALL_LEVELS = true;

    /// <summary>
    /// Note naming used when the slot texts were last written, so OnEnable rewrites titles and
    /// descriptions only when the user's naming setting has changed.
    /// </summary>
    private NoteNaming m_courses_naming_method;
    // Start is called before the first frame update
    void Start()
    {
            
    }

    void OnEnable()
    {
        LeftPanel.show_left_panel(false);

        if (GameDataManager.m_product != null)
        {
          m_panel_title.text = "Program:  " + GameDataManager.make_string_in_user_note_naming(GameDataManager.m_product.Title);
        }

        // Nothing has been built yet; build_courses_slots fills the slot list.
        if (m_courses_slot_gobjs.Count == 0)
        {
            return;
        }

        SubPlayer current_sub_player = GameDataManager.GetSubPlayer();

        // Levels are numbered from 1 across all courses in slot order, matching the order in which
        // build_courses_slots appended them to the global level list.
        int slot_start_level = 1;

        NoteNaming current_courses_naming = GameDataManager.get_user_note_naming();
        bool need_update_courses_text = false;
        // Comparing against the cached naming avoids rewriting every title on each enable; the
        // cache is updated here so the next enable compares against the new value.
        if (current_courses_naming != m_courses_naming_method)
        {
            need_update_courses_text = true;
            m_courses_naming_method = current_courses_naming;
        }

        for (int i = 0; i < m_courses_slot_gobjs.Count; i++)
        {
            GameObject course_slot = m_courses_slot_gobjs[i];

            // m_courses and m_courses_slot_gobjs are filled together in add_course_slot_to_panel,
            // so index i refers to the same course in both.
            Assets.Code.Course_data course = m_courses[i];
            int num_of_levels = course.Levels.Length;

            // highest_levelIndex_finished is zero-based, so adding 1 turns it into the one-based
            // number of the last finished level. For example, index 12 means level 13 is done.
            update_course_slot(
                (i + 1),  //course number
                slot_start_level,
                slot_start_level + num_of_levels - 1,
                current_sub_player.highest_levelIndex_finished + 1,
                course_slot);

            if (need_update_courses_text)
            {
                update_course_text(course_slot, course);
            }

            // Advances the range start: after a 10-level course starting at 1, the next course
            // starts at 11.
            slot_start_level += num_of_levels;
        }
    }

    private void update_course_text(GameObject slot, Assets.Code.Course_data course)
    {
        string title = GameDataManager.make_string_in_user_note_naming(course.Title);
        string description = GameDataManager.make_string_in_user_note_naming(course.Description);

        JUtilities.set_GameObject_son_text(slot, "CourseTitle", title);
        JUtilities.set_GameObject_son_text(slot, "CourseDescription", description);
    }

    private void update_course_slot(int course_number, int course_start_level, int course_end_level, int highest_level_finished, GameObject slot)
    {

        // Traced for start 11, end 18 and finished 13: range is 8 and done is 3, so the slider
        // shows 3 of 8.
        int levels_range = course_end_level - course_start_level + 1;
        int levels_done = highest_level_finished - course_start_level + 1;
        // Progress that ends before this course starts gives a negative count, which is clamped to
        // 0.
        if (levels_done < 0)
        {
            levels_done = 0;
        }

        // Progress past the course end (e.g. finished 20 for [11-18] gives 10) is capped at the
        // range, and the full marker is shown.
        if (levels_done >= levels_range)
        {
            levels_done = levels_range;
            JUtilities.setActive_GameObject_son_recursive(slot, "Level_Full", true);
        }
        else
        {
            JUtilities.setActive_GameObject_son_recursive(slot, "Level_Full", false);
        }

        JUtilities.set_slider_values_recursive(slot, "Slider", 0, levels_range, levels_done);

        // Star lookups use zero-based level indexes, so the one-based range [11-18] becomes
        // indexes 10..17.
        int num_of_stars = get_average_number_of_stars(course_start_level - 1, course_end_level - 1);

        Assets.Code.PlayerCharacters.set_stars(num_of_stars, slot);

        // The course containing the next unplayed level shows "14/[11-18]" style text and gets the
        // focus frame. Every other course shows only its range, and its focus is cleared. This
        // replaces the selection set when the slot was built.
        int level_currently_on = highest_level_finished + 1;
        if (level_currently_on >= course_start_level && level_currently_on <= course_end_level)
        {
            var str = String.Format("{0}/[{1}-{2}]", level_currently_on, course_start_level, course_end_level);
            JUtilities.set_GameObject_son_text(slot, "Text_Exp", str);

            JUtilities.setActive_GameObject_son(slot, "Frame_Focus", true);
        }
        else
        {
            var str = String.Format("[{0} - {1}]", course_start_level, course_end_level);
            JUtilities.set_GameObject_son_text(slot, "Text_Exp", str);

            JUtilities.setActive_GameObject_son(slot, "Frame_Focus", false);
        }
    }

    /// <summary>
    /// Returns 0 for an empty range. Otherwise it scales the star total by 1.66667 per level and
    /// rounds it, with midpoints going to even under Math.Round defaults. For example, 4 levels
    /// with 9 stars give 9*1.66667/4 = 3.75, which rounds to 4. The result is capped at 5.
    /// </summary>
    private int get_average_number_of_stars(int levelStartIndex, int levelEndIndex)
    {
        if (levelStartIndex > levelEndIndex)
        {
            return 0;
        }

        int total_stars = 0;
        for (int i = levelStartIndex; i <= levelEndIndex; i++)
        {
            total_stars += GameScore.get_level_number_of_stars(i);
        }

        int num_of_stars = (int)System.Math.Round(total_stars * 1.66667 / (double)(levelEndIndex - levelStartIndex + 1));
        if (num_of_stars > 5)
        {
            return 5;
        }
        return num_of_stars;
    }

    void Update()
    {
        // Runs every frame while the panel is active, asking the sound helper to preload up to 4
        // clips of the selected sound.
        JPianoSounds.preload_some_audio_clips(GameDataManager.m_game_data.selected_sound, 4);
    }

    /// <summary>
    /// Returns true once slots, the global level list and the level dictionary are built. It
    /// returns false when the product or its courses are missing, or when any exception occurs.
    /// </summary>
    public bool build_courses_slots()
    {
        try
        {
            GameDataManager.courses_panel_can_be_activated = true;

            // If the loading screen is up because this panel was waiting for the build, it is
            // hidden and the level map is shown.
            if (m_loading_panel.gameObject.activeSelf)
            {
                if (GameDataManager.panel_waiting_for_loading_to_complete == this.gameObject)
                {
                    m_loading_panel.SetActive(false);
                    Assets.Code.LevelManager.Instance.switch_to_LevelMap();
                }
            }

            Assets.Code.Product_data product = GameDataManager.m_product;

            if (product == null)
            {
                //GameDataManager.m_product is null = we didnt set it when we needed to. We need to set it when calling -> switch_level_to(product_id) or in load_level_and_show_play_panel/GetLevelXml
                Assets.Code.JLogger.Instance.JDebug_Error("build_courses_slots() GameDataManager.m_product==null !! cant build slots", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                return false;
            }

            if (product.Courses == null || product.Courses.Length==0)
            {
                Assets.Code.JLogger.Instance.JDebug_Error("build_courses_slots() GameDataManager.m_product.Courses is empty or null !! cant build slots, product doesnt have courses", null, Assets.Code.JLogger.WarningLevel.L3_Important);
                return false;
            }

            JUtilities.JGobjPool.return_gobj_to_pool(m_courses_slot_gobjs, "Courses_slots_queue");

            m_courses.Clear();

            // Collects every course's levels in display order; this order defines the global level
            // indexes used by progress and stars.
            List<Assets.Code.Level_data> all_levels = new List<Assets.Code.Level_data>(1000);

            // Caches the naming used to write the slot texts so OnEnable can detect a later
            // change.
            m_courses_naming_method = GameDataManager.get_user_note_naming();

            //Add free course 
            if (GameDataManager.m_game_data.create_basic_course && GameDataManager.m_game_data.current_product_id == 1)
            {
                //make sure levels are reseted, so we can insert levels at the first time to the layout
                Assets.Code.Level_data.reset_auto_generated_levelId();

                // The generated free course is only added for product 1 with the flag on. It
                // always comes first, and the level id counter is reset just before it is
                // generated.
                Assets.Code.Course_data free_course = Assets.Code.CourseGenerator.create_basic_course(Assets.Code.CourseGenerator.m_basic_course_definition, "Piano first course. For the absolute beginners", "This is the getting started course for the absolute beginners. You will learn the most basic piano concepts. By the end of the course you will have the ability to play simple songs (with the right hand)");
                add_course_slot_to_panel(all_levels, free_course);
            }


            //Handle special case - we want to add generated courses in specific location. In this case after the course called "Basic F Clef notes introduction"
            //Original course with id: Basic F Clef notes introduction, original text "Basic F Clef notes introduction" would be overriden with ours

            Assets.Code.Course_data f_basic_course = null;
            // Both generated F clef courses are created only under the same flag and product
            // check; otherwise they stay null and add_course_slot_to_panel ignores them.
            Assets.Code.Course_data second_f_basic_course = null;
            int courseId_to_insert_after = -1;
            if (GameDataManager.m_game_data.create_basic_F_course && GameDataManager.m_game_data.current_product_id == 1)
            {
                // -1 means no product course has a level whose XML contains the search text.
                courseId_to_insert_after = get_first_courseId_with_text(product.Courses, "<sign>F</sign>");
                f_basic_course = Assets.Code.CourseGenerator.create_basic_course(Assets.Code.CourseGenerator.m_basic_F_course_definition, "First step using the left hand", "Learn to play with the left hand. Learn to read the F clef notes");
                second_f_basic_course = Assets.Code.CourseGenerator.create_basic_course(Assets.Code.CourseGenerator.m_second_basic_F_course_definition, "Some more basic notes with the left hand", "Learn to play with the left hand the notes @@C, @@D, @@E and @@F. After this course you will be able to play a full octave with the left hand");
            }

            //Generate courses from downloaded xml and add them to the panel
            foreach (Assets.Code.Course_data course in product.Courses)
            {
                if (GameDataManager.m_game_data.create_basic_F_course && GameDataManager.m_game_data.current_product_id == 1)
                {                    
                   // The first F clef course goes just before the matched course and the second
                   // just after it.
                   if (course.CourseId == courseId_to_insert_after)
                   {
                        add_course_slot_to_panel(all_levels, f_basic_course);
                        add_course_slot_to_panel(all_levels, course);

                        add_course_slot_to_panel(all_levels, second_f_basic_course);
                   }
                   else
                   {
                        add_course_slot_to_panel(all_levels, course);
                   }
                }
                else
                {
                    add_course_slot_to_panel(all_levels, course);
                }
            }

            //one speciel case. basic F clef course doesnt exist in the product, so make sure it will be added
            if (GameDataManager.m_game_data.create_basic_F_course && courseId_to_insert_after == -1 && GameDataManager.m_game_data.current_product_id == 1)
            {
                // When no course matched, only the first F clef course is appended at the end; the
                // second one is not added.
                add_course_slot_to_panel(all_levels, f_basic_course);
            }

            // Publishes the list and courses so other code sees the same order the panel shows.
            GameDataManager.m_all_levels = all_levels;
            GameDataManager.m_product_courses_with_auto_generated = m_courses;


            bool fullgame_purchased = Assets.Code.LevelManager.is_fullgame_purchased();
            

            if (fullgame_purchased)
            {
                // Storing count - 2 makes the last level the next one to play. For example, 50
                // levels give 48, so index 49 is not shadowed. Without the purchase,
                // NumOfFreeLevels - 2 does the same for the last free level.
                GameDataManager.m_product_game_data.highest_levelIndex_finished_memory = GameDataManager.m_all_levels.Count - 2; //To get the last level to be unshadowed, shadow all of the levels except the last one                
            }
            else
            {
                GameDataManager.m_product_game_data.highest_levelIndex_finished_memory = GameDataManager.m_product.NumOfFreeLevels - 2; //To get the last free level to be unshadowed, shadow all of the levels We start with free lvlNumber=1
            }

            GameDataManager.m_all_levels_dic = new Dictionary<int, Assets.Code.Level_data>(all_levels.Count);
            foreach (Assets.Code.Level_data ld in all_levels)
            {
                // Dictionary.Add throws on a duplicate LevelId; the catch below then logs it and
                // the method returns false.
                GameDataManager.m_all_levels_dic.Add(ld.LevelId, ld);
            }

            Assets.Code.LevelManager.Instance.things_to_do_after_all_levels_are_built();
            return true;
        }
        catch (Exception e)
        {
            Assets.Code.JLogger.Instance.JDebug_Error($"build_courses_slots() current_product_id={GameDataManager.m_game_data.current_product_id} Exception: " + e, null, Assets.Code.JLogger.WarningLevel.L3_Important);
            return false;
        }
    }

    private void add_course_slot_to_panel(List<Assets.Code.Level_data> all_levels, Assets.Code.Course_data course)
    {
        if (course == null)
        {
            return;
        }

        bool selected = false;        
        // A slot is preselected when its id matches the last course used.
        int last_used_courseId = GameDataManager.GetSubPlayer().last_used_courseId;
        if (last_used_courseId == course.CourseId)
        {
            selected = true;
        }

        // With no recorded course (0 or less), the first course added is preselected instead.
        if (last_used_courseId <= 0 && m_courses.Count == 0)
        {
            selected = true;  // if last_used_courseId hasnt been set on the mobile client/ if its 0, user never playd a level - so we mark the first course as the selected one
        }

        // The one-based slot number is the count of courses already added plus one. A course is
        // only recorded when a pooled slot was obtained, which keeps both lists aligned.
        GameObject course_slot = add_course_slot_to_panel2(all_levels, course, selected, (m_courses.Count +1) );
        if (course_slot != null)
        {
            m_courses_slot_gobjs.Add(course_slot);
            m_courses.Add(course);
        }

    }

    /// <summary>
    /// Scans courses in array order and returns the id of the first course whose level XML contains
    /// the text as a plain substring. Returns -1 for a null array or no match. Courses without
    /// levels and levels without XML are skipped.
    /// </summary>
    private int get_first_courseId_with_text(Assets.Code.Course_data[] courses, string str_to_search_in_xml)
    {
        if (courses == null)
        {
            return -1;
        }

        foreach (Assets.Code.Course_data course in courses)
        {
            if (course.Levels == null)
            {
                continue;
            }

            foreach (Assets.Code.Level_data level in course.Levels)
            {
                if (level.Xml != null)
                {
                    int index = level.Xml.IndexOf(str_to_search_in_xml);
                    if (index >= 0)
                    {
                        return course.CourseId;
                    }
                }

            }
        }
        return -1;
    }

    private GameObject add_course_slot_to_panel2(List<Assets.Code.Level_data> all_levels, Assets.Code.Course_data course, bool selected, int course_number)
    {
        GameObject course_slot = JUtilities.JGobjPool.get_gobj_from_pool(m_slot_course_prefab, "Courses_slots_queue");
        if (course_slot == null)
        {
            return null;
        }

        // The "Slot_Course_" prefix is what course_slot_was_clicked uses to find the slot from the
        // clicked child.
        course_slot.name = string.Format("Slot_Course_{0}", course.CourseId);
        course_slot.transform.SetParent(m_content_gobj.transform, false);

        //Title:
        string title = GameDataManager.make_string_in_user_note_naming(course.Title);
        string description = GameDataManager.make_string_in_user_note_naming(course.Description);

        JUtilities.set_GameObject_son_text(course_slot, "CourseTitle", title);
        JUtilities.set_GameObject_son_text(course_slot, "CourseDescription", description);
        // This initial focus is overwritten by OnEnable, which focuses the course holding the next
        // level.
        JUtilities.setActive_GameObject_son(course_slot, "Frame_Focus", selected);

        JUtilities.set_GameObject_son_text(course_slot, "Text_Level", course_number.ToString());
        Assets.Code.PlayerCharacters.set_badge_number_font(course_slot, course_number);

        //Add levels:
        all_levels.AddRange(course.Levels);

        //set Onclick function: course_slot_was_clicked
        JUtilities.AddEventTriggerListener(course_slot, EventTriggerType.PointerClick, course_slot_was_clicked);

        return course_slot;
    }

    public void back_button_was_pressed()
    {
        Assets.Code.LevelManager.Instance.switch_to_LevelMap();
    }

    public void course_slot_was_clicked(BaseEventData eventData)
    {
        // The cast assumes the listener was registered for pointer clicks, as done in
        // add_course_slot_to_panel2.
        PointerEventData ped = (PointerEventData)eventData;
        
        // Clears focus on all slots first so only one slot shows it.
        foreach (GameObject gobj in m_courses_slot_gobjs)
        {
            JUtilities.setActive_GameObject_son(gobj, "Frame_Focus", false);         
        }

        GameObject course_gobj = ped.pointerCurrentRaycast.gameObject;
        // The raycast hits a child element, so the code walks up to the slot ancestor named with
        // the "Slot_Course_" prefix before showing its focus frame.
        JUtilities.setActive_GameObject_son(JUtilities.get_gobj_parent_recursive(course_gobj, "Slot_Course_"), "Frame_Focus", true);
    }
}
