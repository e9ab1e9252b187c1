/*
 * Fills a course intro panel each time it is enabled, using the static level index and the current
 * product from GameDataManager. It plays an intro sound sequence and colours the panel for the
 * active character's gender. Update keeps continue_pressed registered as LeftPanel's callback for
 * the C and E keys. When that callback fires, it sets the shared exit flag, stops all sounds and
 * asks MapController to open the level. A set remembers which levels already got the full fanfare,
 * and it is cleared whenever the product ID changes.
 */
using Mirelix;
using System.Collections.Generic;
using UnityEngine;
using System;
using Assets.Code;

public class StartingCoursePanel : MonoBehaviour
{
  //==============================================================================
  [UnityEngine.SerializeField]
  private TMPro.TMP_Text /*Text*/ m_course_number;
  [UnityEngine.SerializeField]
  private TMPro.TMP_Text /*Text*/ m_course_name;
  [UnityEngine.SerializeField]
  private TMPro.TMP_Text /*Text*/ m_course_description;
  [UnityEngine.SerializeField]
  private TMPro.TMP_Text /*Text*/ m_course_num_of_levels1;
  [UnityEngine.SerializeField]
  private TMPro.TMP_Text /*Text*/ m_course_num_of_levels2;

  [UnityEngine.SerializeField]
  private GameObject m_continue_label_boy;
  [UnityEngine.SerializeField]
  private GameObject m_continue_label_girl;

  [UnityEngine.SerializeField]
  private GameObject m_dark_bg_left;
  [UnityEngine.SerializeField]
  private GameObject m_dark_bg_right;
  [UnityEngine.SerializeField]
  private GameObject m_top_bg;
  //==============================================================================
  private HashSet<int> m_levels_that_already_got_the_applause_sound = new HashSet<int>();
  /// <summary>
  /// Starts at -1, so the first product seen with any other ID clears the fanfare set.
  /// </summary>
  private int m_prev_productId = -1;
  //==============================================================================
  [HideInInspector]
  public static int m_current_level_index = -1;
  [HideInInspector]
  public static bool[] m_exit_flag=new bool[1];
  //==============================================================================
  void OnEnable()
  {
    // With no level chosen, the panel keeps whatever it showed last time.
    if (m_current_level_index < 0)
    {
      return;
    }

    if (GameDataManager.m_product == null)
    {
      return;
    }

    if (GameDataManager.m_product.ProductId != m_prev_productId) //if a new product firstly got into the panel
    {
      m_levels_that_already_got_the_applause_sound.Clear();
      m_prev_productId = GameDataManager.m_product.ProductId;
    }

    SubPlayer sub_player = GameDataManager.GetSubPlayer();

    bool isUnlocked, isDone;
    int course_index;
    // course_index comes back zero-based, and isUnlocked and isDone are not used here.
    Course_data  current_course = GameDataManager.get_current_course(m_current_level_index, out isUnlocked, out isDone, out course_index);
    if (current_course == null)
    {
      if (JLogger.Instance != null)
        JLogger.Instance.JDebug_Error("StartingCoursePanel: current_course is null", null, JLogger.WarningLevel.L3_Important);
      return;
    }

    // Shows the index one-based: index 0 shows "COURSE - 1".
    m_course_number.text = "COURSE - " + (course_index + 1).ToString();
    m_course_name.text = current_course.Title;
    m_course_description.text = current_course.Description;

    // Singular only when there is exactly one level. For example, 1 gives "1 LEVEL COURSE" and 3
    // gives "3 LEVELS COURSE".
    string level_str = current_course.num_of_levels == 1 ? "LEVEL" : "LEVELS";
    string num_of_levels_str = string.Format("{0} {1} COURSE", current_course.num_of_levels, level_str);

    m_course_num_of_levels1.text = num_of_levels_str;
    m_course_num_of_levels2.text = num_of_levels_str;

    // continue_pressed leaves this true, so it is cleared before new sounds are queued with the
    // same array.
    m_exit_flag[0] = false;


    bool is_showTime_unlocked_in_played_level = car.is_showTime_unlocked_in_played_level(m_current_level_index);
    bool was_already_played = m_levels_that_already_got_the_applause_sound.Contains(m_current_level_index);
    // The full fanfare needs all three: a level other than 0, showtime not unlocked, and a level
    // not yet in the set. The level is added right away, so the next enable for the same product
    // plays only the short pair.
    if (m_current_level_index != 0 && !is_showTime_unlocked_in_played_level && !was_already_played) //add this check after the first time
    {
      m_levels_that_already_got_the_applause_sound.Add(m_current_level_index);

      J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string>()
        { "Simple Click Sound 5", "Success 3", "New-high-score-sound-effect", "Auditorium_Applause09", "Real Pianos - Journey" }, false, m_exit_flag);
    }
    else
    {
      J_sound_manager.Instance.play_multiple_sounds_consecutively(new List<string>()
        { "Simple Click Sound 5", "Real Pianos - Journey" }, false, m_exit_flag);
    }

    // Runs after the sounds start, and only when a course was found.
    set_gender_colors(sub_player);


  }

  void Update()
  {
    // Checked every frame, so the callback is registered again whenever LeftPanel no longer holds
    // it.
    if (!LeftPanel.is_WaitKeysPressed_callback_registered(this.continue_pressed))
      LeftPanel.wait_for_keys_pressed_event(this.continue_pressed, new The12NotesEnum[] { The12NotesEnum.C, The12NotesEnum.E });
  }

  public void continue_pressed()
  {
    LeftPanel.m_callback_was_called = true;
    // The exit flag is set and sounds are stopped before the level popup opens, so the intro music
    // does not carry over.
    m_exit_flag[0] = true;
    J_sound_manager.stop_all_sounds();
    MapController.Instance.do_play_game_or_level_popup(m_current_level_index);
  }

  private void set_gender_colors(SubPlayer sub_player)
  {
    // Any gender other than Girl gets the boy label and the blue shades.
    bool show_girl = PlayerCharacters.get_active_character_gender(sub_player) == PlayerCharacters.CharacterData.CharacterType.Girl;

    m_continue_label_girl.SetActive(show_girl);
    m_continue_label_boy.SetActive(!show_girl); // We want the opposite

    if (show_girl)
    {
      Color dark_background_color = new Color32(163, 0, 175, 255);
      JUtilities.set_object_image_color(m_dark_bg_left, dark_background_color);
      JUtilities.set_object_image_color(m_dark_bg_right, dark_background_color);

      Color top_background_color = new Color32(220, 0, 194, 255);
      JUtilities.set_object_image_color(m_top_bg, top_background_color);
    }

    else
    {
      Color dark_background_color = new Color32(8, 45, 82, 255);
      JUtilities.set_object_image_color(m_dark_bg_left, dark_background_color);
      JUtilities.set_object_image_color(m_dark_bg_right, dark_background_color);

      Color top_background_color = new Color32(8, 66, 116, 255);
      JUtilities.set_object_image_color(m_top_bg, top_background_color);
    }
  }

}
