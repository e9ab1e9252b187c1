/*
 * Fills and shows the level-completed reward panel. On enable it reads the active sub-player,
 * places the character avatar, builds a completion message from the GameScore finish counts, picks
 * one of two titles, fills the speed and BPM readout and slider, and sets the reward icon, name
 * and star effect. The static set_speed_data_values can also be called by other panels, with an
 * optional BPM override and parent object. While the panel is active, Update keeps
 * exit_button_pressed registered with LeftPanel for the C and E note keys. Exiting plays a
 * scale-and-spin animation, and its callback switches to the Collected_Rewards panel.
 */
using System;
using Assets.Code;
using static Assets.Code.PlayerCharacters;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelComplitedBonus : MonoBehaviour
{
    [SerializeField] TMP_Text m_level_complition_count_text;
    [SerializeField] TMP_Text m_reward_name;
    [SerializeField] TMP_Text m_speed_text;
    [SerializeField] TMP_Text m_BPM_text;
    /// <summary>
    /// The slider needs child objects named Text_Min and Text_Max, which hold the range captions.
    /// </summary>
    [SerializeField] GameObject m_slider;
    [SerializeField] GameObject m_character_image;
    [SerializeField] GameObject m_reward_image;
    [SerializeField] GameObject m_fx_star_effect;

    /// <summary>
    /// OnEnable makes exactly one of these two titles active, based on how often the level was
    /// finished at the current speed.
    /// </summary>
    [SerializeField] GameObject m_title_level_completed_gobj;
    [SerializeField] GameObject m_practice_makes_perfect_gobj;

    public void Awake()
    {

    }

    public void exit_button_pressed()
    {
        // Sets the flag shared with LeftPanel before the close animation starts;
        // LevelUp.continue_pressed sets the same flag.
        LeftPanel.m_callback_was_called = true;
        J_sound_manager.do_mouse_click();

        // The panel switch only happens in closing_window_finished, which is handed to the
        // animation coroutine as its completion callback, so it waits for the animation helper to
        // call it.
        StartCoroutine(JUtilities.animate_object_scale_and_spin(gameObject, 0.5f, 0, 1, closing_window_finished));
        J_sound_manager.play_gui_sound("woosh");
    }

    private void closing_window_finished(object a)
    {
        // The object argument from the animation callback is ignored.
        LevelManager.switch_to_Panels("Collected_Rewards");
    }

    private void OnEnable()
    {
        SubPlayer sub_player = GameDataManager.GetSubPlayer();

        // If any shared data source is not ready, the panel is left unfilled, and the open
        // animation and music are skipped as well.
        if (sub_player == null || PlayerCharacters.Instance == null || PlayerCharacters.Instance.m_characters_sprites == null || GameDataManager.m_all_levels == null)
        {
            return;
        }

        // The active character index picks both this sprite and the CharacterData entry used below
        // for speed and stars.
        Sprite sprite = PlayerCharacters.Instance.m_characters_sprites[sub_player.active_character_index];
        if (m_character_image != null)
        {
            JUtilities.set_GameObject_sprite(m_character_image, sprite);
        }

        // The two map pointer avatars are centred and enlarged to 1.2, while every other sprite
        // gets a fixed offset at normal scale.
        if (sprite.name == "Map Avatar Pointer Girl" || sprite.name == "Map Avatar Pointer Boy")
        {
            m_character_image.transform.localPosition = Vector3.zero;
            m_character_image.transform.localScale = 1.2f * Vector3.one;
        }
        else
        {
            m_character_image.transform.localPosition = new Vector3(-17.5f, -24f, 0f);
            m_character_image.transform.localScale = Vector3.one;
        }

        // --- set complition count text

        int level_orig_bpm = GameDataManager.m_all_levels[sub_player.current_played_levelIndex].BPM;
        if (level_orig_bpm <= 0)
        {
            level_orig_bpm = 40;               // HARD-CODED because data missing :(
        }

        // These two counts drive the message, the title choice and the reward tier; the per-speed
        // count uses m_lowest_level_speed.
        int number_of_times_level_finished = GameScore.get_number_of_times_level_finished_at_all_speeds(sub_player, -1);
        int number_of_time_level_finished_at_speed = GameScore.get_number_of_times_level_finished_at_speed(sub_player, GameDataManager.m_lowest_level_speed, -1);
        CharacterData characterData = PlayerCharactersSet.m_player_characters[sub_player.active_character_index];
        // The actual tempo is the level BPM scaled by the character's speed percentage: 80 BPM at
        // speed 125 gives 100, and the 40 BPM fallback at speed 150 gives 60.
        int real_bpm = (int)Math.Round(level_orig_bpm * characterData.speed / 100f);

        m_level_complition_count_text.text = get_complition_count_text(sub_player, number_of_times_level_finished, number_of_time_level_finished_at_speed,
            GameDataManager.m_lowest_level_speed, level_orig_bpm, real_bpm);

        // if the following condition, change the title to PRACTICE MAKES PERFECT
        if (number_of_time_level_finished_at_speed > 1)
        {
            m_title_level_completed_gobj.SetActive(false);
            m_practice_makes_perfect_gobj.SetActive(true);
        }
        else
        {
            // With zero or one finish at this speed the panel keeps the level-completed title.
            m_title_level_completed_gobj.SetActive(true);
            m_practice_makes_perfect_gobj.SetActive(false);
        }

        // --- set speed data
        set_speed_data_values(sub_player, m_speed_text, m_BPM_text, m_slider, null);

        // -----
        // Set reward image
        set_reward_image(sub_player, characterData.num_of_stars, characterData, number_of_time_level_finished_at_speed);

        // ---
        StartCoroutine(JUtilities.animate_object_zero_to_endScale(gameObject, 0.5f, 1, 0));

        J_sound_manager.play_gui_sound("woosh");
        J_sound_manager.play_sound("piano music 2", true);
    }

    /// <summary>
    /// Fills the speed label, BPM label and slider for the current level and active character, and
    /// returns early without changing anything if level data or the current level is missing. When
    /// there is no positive override that differs from the character's own tempo, the labels show
    /// the character's values and the slider scale is derived from the level BPM; otherwise the
    /// labels and the slider show the override.
    /// </summary>
    public static void set_speed_data_values(SubPlayer sub_player, TMP_Text speed_text, TMP_Text BPM_text, GameObject slider, GameObject speed_parent_gobj, int current_bpm = -1)
    {
        if (GameDataManager.m_all_levels == null)
        {
            return;
        }

        Level_data current_level = GameDataManager.get_current_level();
        if (current_level == null)
        {
            return;
        }

        // Note speed is the original bpm of the song.. but really the speed
        // its how fast the character play the song
        int level_orig_bpm = current_level.BPM;
        if (level_orig_bpm <= 0)
        {
            level_orig_bpm = 40;               // HARD-CODED because data missing :(
        }

        CharacterData characterData = PlayerCharactersSet.m_player_characters[sub_player.active_character_index];
        int real_bpm = (int)Math.Round(level_orig_bpm * characterData.speed / 100f);

        // An override equal to the character's tempo is dropped, so real 100 with current 100
        // shows the plain readout instead of a "+ 0" suffix.
        if (current_bpm > 0 && current_bpm == real_bpm)
        {
            current_bpm = -1;
        }

        // The optional parent is only ever switched on here, never off.
        if (speed_parent_gobj != null)
        {
            speed_parent_gobj.SetActive(true);
        }

        speed_text.gameObject.SetActive(true);
        if (current_bpm > 0)
        {
            // The suffix is the override minus the character's tempo, so real 100 with current 110
            // shows "+ 10".
            speed_text.text = String.Format("Speed:     {0} + {1}", PlayerCharactersSet.get_speed_text(characterData.num_of_stars), current_bpm - real_bpm);
        }
        else
        {
            speed_text.text = "Speed:     " + PlayerCharactersSet.get_speed_text(characterData.num_of_stars);
        }

        BPM_text.gameObject.SetActive(true);
        if (current_bpm > 0)
        {
            BPM_text.text = "BPM:       " + (current_bpm).ToString();
        }
        else
        {
            BPM_text.text = "BPM:       " + (real_bpm).ToString();
        }

        slider.SetActive(true);
        if (current_bpm > 0)
        {
            // In this branch the ceiling is an absolute 175 BPM, raised to the override when that
            // is higher, so current 190 gives a 0 to 190 range.
            int max_speed = 175;
            if (current_bpm > max_speed)
            {
                max_speed = current_bpm;
            }
            set_slider_values(slider, current_bpm, max_speed);
        }
        else
        {
            set_slider_values_according_to_character_speed(slider, level_orig_bpm, characterData.speed, 175);
        }
    }

    /// <summary>
    /// Re-registers the exit callback for the C and E note keys on any frame where LeftPanel
    /// reports that it is not registered.
    /// </summary>
    void Update()
    {
        if (!LeftPanel.is_WaitKeysPressed_callback_registered(exit_button_pressed))
        {
            LeftPanel.wait_for_keys_pressed_event(exit_button_pressed,
            new The12NotesEnum[] { The12NotesEnum.C, The12NotesEnum.E });
        }
    }

    /// <summary>
    /// num_of_stars is used as an index into the coin and reward-name tables, so it must be in
    /// range for both.
    /// </summary>
    private void set_reward_image(SubPlayer sub_player, int num_of_stars, CharacterData character_data, int number_of_time_level_finished_at_speed)
    {
        Sprite reward_sprite = car.get_reward_sprite(character_data, number_of_time_level_finished_at_speed);
        JUtilities.set_GameObject_sprite(m_reward_image, reward_sprite);

        // Its the highest speed default reward, or something above
        if (number_of_time_level_finished_at_speed > 3)
        {
            m_reward_name.text = String.Format("{0} Gold Coin", PlayerCharacters.Instance.m_coins_for_each_speed[0]);
            m_fx_star_effect.SetActive(true); // set highest gold
        }
        // Its gold coins reward
        else if (number_of_time_level_finished_at_speed > 1)
        {
            string label = "";
            // Two or three finishes show the coin amount for the star count; zero stars gets the
            // singular wording.
            if (num_of_stars > 0)
            {
                label = String.Format("{0} Gold Coins", PlayerCharacters.Instance.m_coins_for_each_speed[num_of_stars]);
            }
            else
            {
                label = String.Format("{0} Gold Coin", PlayerCharacters.Instance.m_coins_for_each_speed[num_of_stars]);
            }
            m_reward_name.text = label;
            m_fx_star_effect.SetActive(true);
        }
        else
        {
            // For a first finish, the star effect only appears above two stars, and the name comes
            // from m_reward_names.
            if (num_of_stars > 2)
            {
                m_fx_star_effect.SetActive(true); // set highest gold
            }
            else
            {
                m_fx_star_effect.SetActive(false);
            }

            m_reward_name.text = PlayerCharacters.Instance.m_reward_names[num_of_stars];
        }
    }

    /// <summary>
    /// Any repeat finish here hands off to set_coins_reward and returns, while a first finish sets
    /// the effect by stars and shows the first-time icon for the star count and character type.
    /// </summary>
    private void set_reward_image_old(int num_of_stars, CharacterData.CharacterType character_type, int number_of_time_level_finished_at_speed)
    {
        // give coins reward
        if (number_of_time_level_finished_at_speed > 1)
        {
            set_coins_reward(num_of_stars);
            return;
        }
        else
        {
            if (num_of_stars > 2)
            {
                m_fx_star_effect.SetActive(true); // set highest gold
            }
            else
            {
                m_fx_star_effect.SetActive(false);
            }
        }
        Sprite reward_icon = PlayerCharacters.Instance.get_first_time_reward_icon(num_of_stars, character_type);
        JUtilities.set_GameObject_sprite(m_reward_image, reward_icon);

        m_reward_name.text = PlayerCharacters.Instance.m_reward_names[num_of_stars];
    }

    /// <summary>
    /// Uses the same star index into m_coin_icons and m_coins_for_each_speed, always with plural
    /// wording and the effect on.
    /// </summary>
    private void set_coins_reward(int num_of_stars)
    {
        Sprite reward_icon = PlayerCharacters.Instance.m_coin_icons[num_of_stars];
        JUtilities.set_GameObject_sprite(m_reward_image, reward_icon);

        m_reward_name.text = String.Format("{0} Gold Coins", PlayerCharacters.Instance.m_coins_for_each_speed[num_of_stars]);
        m_fx_star_effect.SetActive(true); // set highest gold
    }

    /// <summary>
    /// Scales both the character tempo and the cap from the level BPM, so level 80 at speed 125
    /// with cap 175 gives a slider from 0 to 140 set at 100.
    /// </summary>
    private static void set_slider_values_according_to_character_speed(GameObject slider_gobj, int level_orig_bpm, int speed, int max_speed)
    {
        // Real bpm start from 1 star difficulty and increase with the difficulty
        int real_bpm = (int)Math.Round(level_orig_bpm * speed / 100.0);
        int max_bpm = (int)Math.Round(level_orig_bpm * max_speed / 100.0);

        JUtilities.set_slider_values(slider_gobj, 0, max_bpm, real_bpm);

        // Notice that the left caption need to be always 0
        JUtilities.set_GameObject_son_text(slider_gobj, "Text_Min", "0 BPM");
        JUtilities.set_GameObject_son_text(slider_gobj, "Text_Max", max_bpm.ToString() + " BPM");
    }

    /// <summary>
    /// Same captions as above, but the BPM and the maximum are used exactly as given.
    /// </summary>
    private static void set_slider_values(GameObject slider_gobj, int bpm, int max_bpm)
    {
        JUtilities.set_slider_values(slider_gobj, 0, max_bpm, bpm);

        // Notice that the left caption need to be always 0
        JUtilities.set_GameObject_son_text(slider_gobj, "Text_Min", "0 BPM");
        JUtilities.set_GameObject_son_text(slider_gobj, "Text_Max", max_bpm.ToString() + " BPM");
    }

    /// <summary>
    /// Checks run in order and the first match wins: with no finishes it logs an error and returns
    /// an empty string; a first finish praises speed 175 or suggests a faster player when one is
    /// unlocked; a record above this speed praises slower practice; a first finish at this speed
    /// with a faster player unlocked comes next; the generic practice text is the fallback.
    /// </summary>
    private string get_complition_count_text(SubPlayer sub_player, int number_of_times_level_finished, int number_of_time_level_finished_current_speed, int speed, int level_orig_bpm, int real_bpm)
    {
        if (number_of_times_level_finished < 1)
        {
            Debug.LogError(String.Format("Error number_of_times_level_finished={0} but we are in panel level complition bonus ...", number_of_times_level_finished));
            return "";
        }

        int max_speed_unlocked = PlayerCharacters.get_max_speed_unlocked(sub_player);
        if (number_of_times_level_finished == 1)
        {
            if (speed == 175)
            {
                return String.Format("Wow ! you finished this level the the highest speed (bpm={0}). You are amazing! You get the maximun reward!",
                    real_bpm);
            }
            else if (max_speed_unlocked > speed)
            {
                return "Congratulation for finishing this level. Try switching to a faster player and do this level again";
            }
            else
            {
                return "Congratulation for finishing this level. Once you unlock a faster player you can come back to this level and try it again";
            }
        }

        int highest_speed_level_was_finished = GameScore.get_highest_speed_level_was_finished(sub_player, -1);
        // The record is a speed percentage that is converted to BPM for the message, so level 80
        // with record 150 reports 120 BPM.
        if (highest_speed_level_was_finished > speed)
        {
            return String.Format("Nice job! its good to practice also in slower pace too. Your current player speed is {0} BPM. Your record speed for this level is {1} BPM. You have completed this level {2} times",
                real_bpm, (int)Math.Round(level_orig_bpm * highest_speed_level_was_finished / 100.0), number_of_times_level_finished);
        }

        if (number_of_time_level_finished_current_speed == 1 && max_speed_unlocked > speed)
        {
            return String.Format("Congratulation for finishing this level {0} times and this time using a faster player. You can try switching the even a faster player !", number_of_times_level_finished);
        }

        // default return

        if (max_speed_unlocked > speed)
        {
            return String.Format("Practive makes perfect! You have completed this level {0} times. Try switching to a faster player and doing it again.", number_of_times_level_finished);
        }
        else
        {
            return String.Format("Practive makes perfect! You have completed this level {0} times. Once you unlock faster players, you can come back to this level and try it again.", number_of_times_level_finished);
        }
    }
}
