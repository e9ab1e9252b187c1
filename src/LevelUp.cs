/*
 * Shows the level-up panel. On enable it writes the newly reached level number, starts the music
 * and applies the girl or boy colour scheme of the active character. While the panel is active,
 * Update keeps continue_pressed registered with LeftPanel for the C and E note keys, and pressing
 * them sets the shared flag and returns to the level map.
 */
using Assets.Code;
using static Assets.Code.PlayerCharacters;
using TMPro;
using UnityEngine;

public class LevelUp : MonoBehaviour
{
    [SerializeField] TMP_Text m_new_level_achieved_text;
    [SerializeField] GameObject m_continue_label_boy;
    [SerializeField] GameObject m_continue_label_girl;
    [SerializeField] GameObject m_dark_bg_left;
    [SerializeField] GameObject m_dark_bg_right;
    [SerializeField] GameObject m_top_bg;

    void OnEnable()
    {
        SubPlayer sub_player = GameDataManager.GetSubPlayer();

        // 0 based
        int current_level_index = sub_player.highest_levelIndex_finished + 1;
        // The second increment turns the 0-based index into the displayed number, so a highest
        // finished index of 3 shows 5.
        current_level_index += 1;

        m_new_level_achieved_text.text = current_level_index.ToString();
        J_sound_manager.play_sound("Real Pianos - Journey", true);
        set_gender_colors(sub_player);
    }

    void Update()
    {
        // The check avoids registering the callback twice while still re-arming it whenever
        // LeftPanel drops it.
        if (!LeftPanel.is_WaitKeysPressed_callback_registered(continue_pressed))
        {
            LeftPanel.wait_for_keys_pressed_event(continue_pressed,
            new The12NotesEnum[] { The12NotesEnum.C, The12NotesEnum.E });
        }
    }

    private void continue_pressed()
    {
        LeftPanel.m_callback_was_called = true;
        LevelManager.Instance.switch_to_LevelMap();
    }

    private void set_gender_colors(SubPlayer sub_player)
    {
        // One flag controls the continue label and all three background colours; the two side
        // panels always share one colour, and the top bar gets its own.
        bool is_girl = PlayerCharacters.get_active_character_gender(sub_player) == CharacterData.CharacterType.Girl;

        m_continue_label_girl.SetActive(is_girl);
        m_continue_label_boy.SetActive(!is_girl);

        if (is_girl)
        {
            Color bg_side_color = new Color32(0xA3, 0x00, 0xAF, 0xFF);
            JUtilities.set_object_image_color(m_dark_bg_left, bg_side_color);
            JUtilities.set_object_image_color(m_dark_bg_right, bg_side_color);

            Color topbg_color = new Color32(0xDC, 0x00, 0xC2, 0xFF);
            JUtilities.set_object_image_color(m_top_bg, topbg_color);
        }
        else
        {
            Color bg_side_color = new Color32(0x08, 0x2D, 0x52, 0xFF);
            JUtilities.set_object_image_color(m_dark_bg_left, bg_side_color);
            JUtilities.set_object_image_color(m_dark_bg_right, bg_side_color);

            Color topbg_color = new Color32(0x08, 0x42, 0x74, 0xFF);
            JUtilities.set_object_image_color(m_top_bg, topbg_color);
        }
    }
}
