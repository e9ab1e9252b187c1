/*
 * Runs the settings panel: a tab strip whose header objects named MenuText_X pair by name with
 * content panels named Content_X, a rewards summary for the current sub-player, and controls that
 * lock or unlock levels. Start gathers headers and panels under Group_Left, finds the single focus
 * marker and opens the initial tab. Switching tabs recolours the headers, shows the matching panel
 * and moves the focus marker. OnEnable refreshes the lock status and rewards every time the panel
 * appears. The lock and unlock handlers check a 1-based level number against the sub-player's
 * highest finished index and the product-wide memory, then change the progress and save.
 */
using Mirelix;
using Assets.Code;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class JSettings : MonoBehaviour
{
    /// <summary>
    /// Headers found by the MenuText_ prefix; each is paired with the content panel that has the
    /// same suffix.
    /// </summary>
    List<GameObject> m_menu_text_header_items;
    List<GameObject> m_menu_content_panels;

    GameObject m_tab_focus;
    GameObject m_currently_active_menue_header;
    GameObject m_menue_parent;

    [SerializeField] TMP_Text m_rewards_title;
    [SerializeField] TMP_Text m_rewards_title2;
    [SerializeField] List<TMP_Text> m_rewards_count_texts;
    [SerializeField] List<GameObject> m_reward_images;
    /// <summary>
    /// Six-slot buffer handed to CollectedRewards together with the text and image lists.
    /// </summary>
    int[] m_rewards_count = new int[6];
    /// <summary>
    /// Must be the name of a header under Group_Left; it is the tab opened by Start.
    /// </summary>
    string m_initial_selected_tab_name = "MenuText_Graphics";

    

    // Start is called before the first frame update
    void Start()
    {
        // Headers and panels are gathered once here, so tabs added under Group_Left later are not
        // known to the panel.
        GameObject Group_Left = JUtilities.GameObject_get_son_recursive(gameObject, "Group_Left");
        m_menue_parent = Group_Left;
        m_menu_text_header_items = JUtilities.get_all_children_recursive(Group_Left, "MenuText_");
        m_menu_content_panels = JUtilities.get_all_children_recursive(Group_Left, "Content_");

        List<GameObject> tabs_focus = JUtilities.get_all_children_recursive(Group_Left, "Tab_Focus");
        // Exactly one focus marker is required; otherwise Start returns before any tab is opened,
        // and the content panels stay as they are in the scene.
        if(tabs_focus == null || tabs_focus.Count != 1)
        {
            JLogger.Instance.JDebug_Error("Setting page: didnt find Tab_Focus object or tehere are more than one", null, JLogger.WarningLevel.L3_Important);
            return;
        }
        m_tab_focus = tabs_focus[0];


        GameObject sel_tab = JUtilities.GameObject_get_son_recursive(Group_Left, m_initial_selected_tab_name);
        // Opens the initial tab without a click sound.
        switch_tabs(sel_tab, false);

    }


    public void back_button_pressed()
    {
        LeftPanel.m_callback_was_called = true;
        LevelManager.switch_to_Panels(PanelEnum.Character_Select.ToString());
    }

    /// <summary>
    /// Checked every frame; the C and E chord is registered as Back only while it is not yet
    /// registered, so it is never added twice.
    /// </summary>
    void Update()
    {
        // add waitkey pressed
        if (!LeftPanel.is_WaitKeysPressed_callback_registered(back_button_pressed))
            LeftPanel.wait_for_keys_pressed_event(back_button_pressed, The12NotesEnum.C, The12NotesEnum.E);
    }


    /// <summary>
    /// Prefills the unlock field with the highest level that can be unlocked, memory + 2, each time
    /// the panel is shown.
    /// </summary>
    void OnEnable()
    {
        LeftPanel.hide_midi_connection_sign();
        update_lock_unlock_status();

        JUtilities.set_GameObject_text(JUtilities.GameObject_get_son_recursive(gameObject, "Text_Input_UnlockTill"), (GameDataManager.m_product_game_data.highest_levelIndex_finished_memory + 2).ToString());

        SubPlayer sub_player = GameDataManager.GetSubPlayer();

        // The sub-player index is 0-based, so index 0 is shown as PLAYER 1.
        m_rewards_title.text = $"PLAYER {sub_player.sub_player_index + 1} REWARDS";

        // Element 6 is also passed on its own, so m_rewards_count_texts needs at least seven
        // entries.
        CollectedRewards.set_rewards_count_text_and_images(sub_player, m_rewards_count, m_rewards_count_texts[6], m_rewards_count_texts, m_reward_images);
    }

    /// <summary>
    /// Shown level numbers are 1-based, and highest_levelIndex_finished + 2 is the highest playable
    /// level. E.g. finished index 3 and memory 7 give Levels unlocked: 5 and 4 levels that can be
    /// unlocked, from level 6 to level 9.
    /// </summary>
    void update_lock_unlock_status()
    {
        GameObject go_text = JUtilities.GameObject_get_son_recursive(gameObject, "Text_LockUnlockStatus");

        string text_from_to = "";
        if (GameDataManager.m_product_game_data.highest_levelIndex_finished_memory > GameDataManager.GetSubPlayer().highest_levelIndex_finished)
        {
            text_from_to = $"\n    (from level {GameDataManager.GetSubPlayer().highest_levelIndex_finished + 3} to level {GameDataManager.m_product_game_data.highest_levelIndex_finished_memory + 2})";
        }


        string text = $"Levels unlocked: {GameDataManager.GetSubPlayer().highest_levelIndex_finished + 2}\nLevels that can be unlocked: {GameDataManager.m_product_game_data.highest_levelIndex_finished_memory - GameDataManager.GetSubPlayer().highest_levelIndex_finished} {text_from_to}";
        JUtilities.set_GameObject_text(go_text, text);
    }


    // attached to Main Menu item "tabs" n the settiings panel
    public void menu_text_Header_was_clicked(BaseEventData eventData)
    {
        // The object hit by the pointer ray is used as the header, so its name must carry the
        // MenuText_ prefix for its panel to be found.
        PointerEventData clickData = (PointerEventData)eventData;
        GameObject clickItem = clickData.pointerCurrentRaycast.gameObject;
        switch_tabs(clickItem, true);
    }

    /// <summary>
    /// A click on the current tab is ignored, with no sound or redraw. Otherwise the panels are
    /// swapped and the focus marker is moved under the clicked header, keeping its local offset.
    /// </summary>
    void switch_tabs(GameObject clicked_gobj, bool make_click_sound)
    {
        // already present, noting to do
        if (clicked_gobj == m_currently_active_menue_header)
            return;

        m_currently_active_menue_header = clicked_gobj;

        if (make_click_sound)
            J_sound_manager.play_sound("Simple Click Sound 5", false);

        set_active_content_panel(clicked_gobj);

        // move the focus
        m_tab_focus.transform.SetParent(clicked_gobj.transform, false);
    }


    void set_active_content_panel(GameObject clicked_gobj)
    {
        set_menue_header_text_color(clicked_gobj, true);

        // Maps a header to its panel by name, e.g. MenuText_Graphics to Content_Graphics.
        string content_name = clicked_gobj.name.Replace("MenuText_", "Content_");
        set_content_panel_active(content_name, true);

        // Every other header is dimmed and its panel hidden, so when all names match only the
        // clicked tab's panel stays active.
        foreach (var item in m_menu_text_header_items)
        {
            if (clicked_gobj != item)
            {
                set_menue_header_text_color(item, false);

                string content_name2 = item.name.Replace("MenuText_", "Content_");
                set_content_panel_active(content_name2, false);
            }
        }
    }

    void set_menue_header_text_color(GameObject gobj, bool is_active)
    {
        if (gobj == null || gobj.name == null)
        {
            JLogger.Instance.JDebug_Error("set_menue_header_text_color() gobj is null or its name is null", null, JLogger.WarningLevel.L3_Important);
            return;
        }

        // The header must carry TMP_Text on the object itself, not on a child.
        TMP_Text text_component = gobj.GetComponent<TMP_Text>();
        if (text_component == null)
        {
            JLogger.Instance.JDebug_Error("Menu item doesnt have a text mesh pro component ! gobj.name=" + gobj.name, null, JLogger.WarningLevel.L3_Important);
            return;
        }

        // selected item 
        if (is_active)
        {
            text_component.color = new Color(1, 1, 1, 1);
            return;
        }

        // unselected item
        text_component.color = new Color(0.2902f, 0.67451f, 0.9686f, 1.0f);
    }

    /// <summary>
    /// Shows or hides the first panel whose name matches exactly; when none matches it logs and
    /// returns false.
    /// </summary>
    bool set_content_panel_active(string name, bool isActive)
    {
        foreach (var item in m_menu_content_panels)
        {
            if (item.name == name)
            {
                item.SetActive(isActive);
                return true;
            }
        }

        JLogger.Instance.JDebug_Error("Did not find content panel " + name, null, JLogger.WarningLevel.L3_Important);
        return false;
    }


    #region Unlock Lock Levels

    /// <summary>
    /// Accepts a 1-based level number from Text_Input_LockFrom, from 2 up to the highest playable
    /// level, h + 2, where h is the finished index. E.g. h = 3 allows 2 to 5. A missing field gives
    /// -1 and is reported as an illegal value.
    /// </summary>
    public void lock_levels_was_pressed()
    {
        J_sound_manager.play_sound("Simple Click Sound 5", false);
        // An h of -1 means only level 1 is playable, so there is nothing to lock.
        if (GameDataManager.GetSubPlayer().highest_levelIndex_finished <= -1)
        {
            message_box("All levels are locked", "All levels are locked (except the first level that cannot be locked)");
            return;
        }


        int intFromText = get_int_value_from_tmp_text("Text_Input_LockFrom");
        // The value 1 is tested before the general range so that it gets its own message.
        if(intFromText == 1)
        {
            message_box("We cannot lock the first level", "The first level can never be locked to allow playing.  " +
                $"Valid values are from 2 till the highest unlocked level (currently {GameDataManager.GetSubPlayer().highest_levelIndex_finished + 2})");
            return;
        }
        if (intFromText <= 1)
        {
            message_box("Illegal value", $"{intFromText} is an invalid value. " +
                $"Valid values are from 2 till the highest unlocked level (currently {GameDataManager.GetSubPlayer().highest_levelIndex_finished + 2})");
            return;
        }
        if (intFromText > GameDataManager.GetSubPlayer().highest_levelIndex_finished + 2)
        {
            message_box("Value is too big", $"Level {intFromText} is already locked. " +
                $"Valid values are from 1 till the highest unlocked level (currently {GameDataManager.GetSubPlayer().highest_levelIndex_finished + 2})");
            return;
        }

        // this function removes all scores and all earned stars !!! So pay attention !!!
        lock_levels(intFromText - 1); // so that + 1 will be correct
    }

    private void message_box(string title, string text)
    {
        Debug.Log("title=" + title + "  text=" + text);
        MessageBox.Show(title, text, null);
    }

    /// <summary>
    /// Accepts a 1-based level above the highest playable level h + 2 and at most memory + 2, and
    /// no higher than the free level count when the full game is not purchased. E.g. h = 3 and
    /// memory 7 allow 6 to 9.
    /// </summary>
    public void unlock_levels_was_pressed()
    {
        J_sound_manager.play_sound("Simple Click Sound 5", false);

        int intFromText = get_int_value_from_tmp_text("Text_Input_UnlockTill");
        // Zero or negative input, including the -1 default, is ignored without a message.
        if (intFromText <= 0) return;


        if (GameDataManager.GetSubPlayer().highest_levelIndex_finished == GameDataManager.m_product_game_data.highest_levelIndex_finished_memory)
        {
            message_box("Nothing more to unlock", "All possible levels are unlocked. To unlock more levels you will have to play them ...");
            return;
        }

        if (!LevelManager.is_fullgame_purchased() && intFromText > GameDataManager.m_product.NumOfFreeLevels)
        {
            message_box($"Value exceeds free version levels", "To unlock more levels you will have to purchase the full version");
            return;
        }


        if (intFromText > GameDataManager.m_product_game_data.highest_levelIndex_finished_memory + 2)
        {
            message_box("Value is too big", $"Level {intFromText} is bigger than the level after the highest level ever achieved (Currently: {GameDataManager.m_product_game_data.highest_levelIndex_finished_memory + 2}). To unlock more levels you will have to play them ...");
            return;
        }

        if (intFromText <= GameDataManager.GetSubPlayer().highest_levelIndex_finished + 2)
        {
            message_box("Levels are already unlocked", $"Use level numbers higher than {GameDataManager.GetSubPlayer().highest_levelIndex_finished + 2} and " +
                $"smaller than {GameDataManager.m_product_game_data.highest_levelIndex_finished_memory + 2}");
            return;
        }

        unlock_levels(intFromText - 1); // so that the + 1 is correct. In this method its + 1
    }




    // Locking a level also means removing all points (remain 0) and stars (remain 0).
    void lock_levels(int lock_from_value)
    {
        // Takes a 0-based index, the typed level number minus one. Index 0 is never locked, so
        // smaller values are raised to 1.
        if(lock_from_value <= 0)
        {
            lock_from_value = 1;   // first level couldnt be locked
        }

        Debug.Log($"locking from levels [{lock_from_value} - {GameDataManager.GetSubPlayer().highest_levelIndex_finished + 1}]");
        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        // Example: h = 3 and index 3 lock indices 3 and 4 (levels 4 and 5) and clear their stars
        // and score.
        for (int i = lock_from_value; i <= sub_player.highest_levelIndex_finished + 1; i++)
        {
            if (MapController.Instance != null)
                MapController.Instance.lock_level(i);

            // Make score 0 and number of stars 0
            GameScore.reset_number_of_stars(i);
            GameScore.reset_level_score(sub_player, i);
            if (MapController.Instance != null)
                MapController.Instance.draw_levelButton_stars_and_score(i, true);
        }

        // make level one have zero stars and zero score (it can be even passed, locking means removing all achievements)
        GameScore.reset_number_of_stars(lock_from_value - 1);
        GameScore.reset_level_score(sub_player, lock_from_value - 1);
        // The level just below the locked range stays playable, so it is drawn with false, like
        // the buttons in unlock_levels, while the locked ones above use true.
        if (MapController.Instance != null)
            MapController.Instance.draw_levelButton_stars_and_score(lock_from_value - 1, false);


        // With index 3 this sets h to 1, so level 3 becomes the highest playable level, with its
        // score cleared.
        sub_player.highest_levelIndex_finished = lock_from_value - 2;

        // the highest level is locked so there is no need for pretraining
        // The semi pretraining deals with the condition where the player passed the training AND 
        // the 3 times of playing the song
        sub_player.passed_training_in_highest_unlocked_level = false;

        // if the user was in the locked levels currently, he is moved to the level before them
        if (sub_player.current_played_levelIndex >= lock_from_value)
            sub_player.current_played_levelIndex = lock_from_value - 1;


        // The product-wide memory is left unchanged, so the locked levels can be unlocked again
        // from this panel.
        update_lock_unlock_status();
        GameDataManager.SaveGameDataJson(JFileDataType.ProductSession);
        J_sound_manager.play_sound("Locked 2", false);
    }

    /// <summary>
    /// Takes the 0-based index of the last level to unlock. Example: h = 3 and index 8 unlock
    /// indices 5 to 8 (levels 6 to 9) and set h to 7, so level 9 becomes the highest playable
    /// level.
    /// </summary>
    void unlock_levels(int unlock_till_value)
    {
        SubPlayer sub_player = GameDataManager.GetSubPlayer();
        Debug.Log($"Unlocking from levels [{sub_player.highest_levelIndex_finished + 2} - {unlock_till_value}]");

        for (int i = sub_player.highest_levelIndex_finished + 2; i <= unlock_till_value; i++)
        {
            // Map buttons are updated only when a map exists; the stored progress below changes
            // either way.
            if (MapController.Instance != null && MapController.Instance.MapLevelButtons != null)
            {
                MapController.Instance.unlock_level(i);
                MapController.Instance.draw_levelButton_stars_and_score(i, false);
            }
        }

        // FIRST LEVEL IS LEVEL ONE !!! SO HERE WE REMOVE +1 
        sub_player.highest_levelIndex_finished = unlock_till_value - 1;

        // when a player plays the highest level the first time (level i), we need to add some training for him to complete the levels in this order
        // i train + 3 songs + 1 full level + 1 i training + 3 songs + 1 level + so on
        // The semi pretraining deals with the condition where the player passed the training AND 
        // the 3 times of playing the song. Because unlocking a level is a form of cheating, we know the song waas not 
        // played 3 times 
        sub_player.passed_training_in_highest_unlocked_level = false;

        update_lock_unlock_status();
        GameDataManager.SaveGameDataJson(JFileDataType.ProductSession);
        J_sound_manager.play_sound("Unlocked 2", false);
    }

    /// <summary>
    /// Finds the named object anywhere under the panel and reads a number from it; a missing object
    /// is logged and yields the default, which is -1 unless another value is passed.
    /// </summary>
    int get_int_value_from_tmp_text(string tmp_text_name, int default_number = -1)
    {
        GameObject go_text = JUtilities.GameObject_get_son_recursive(gameObject, tmp_text_name);
        if (go_text == null)
        {
            JLogger.Instance.JDebug_Error("did not find " + tmp_text_name, null, JLogger.WarningLevel.L3_Important);
            return default_number;
        }

        return JUtilities.get_text_number(go_text, default_number);
    }


    #endregion Unlock Lock Levels

}
