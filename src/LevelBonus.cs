/*
 * Bonus screen that shows the player character unlocked by the current three-star level count, or
 * a notice once every character is unlocked; it plays music, and the C and E keys lead on to the
 * next panel.
 */
using Assets.Code;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelBonus : MonoBehaviour
{
    public GameObject m_unlocked_character;
    public GameObject m_text_all_players_were_unlocked;

    bool m_was_exit_shortcut_set;

    void OnEnable()
    {
        m_was_exit_shortcut_set = false;
       
        // The index is the number of three-star levels plus 5. For example, 2 such levels select
        // index 7.
        int character_index = GameScore.get_number_of_levels_with_stars(GameDataManager.GetSubPlayer(),3) + 6 - 1;
        set_unlocked_character(character_index);

        J_sound_manager.play_sound("Piano playing music 1", true);
    }

    // Update is called once per frame
    void Update()
    {
    // Checked each frame so the C and E shortcut is registered once and again after it is cleared.
    if(LeftPanel.is_WaitKeysPressed_callback_registered(continue_button_pressed) == false)
        {
            The12NotesEnum[] c_and_e_shortcuts = new The12NotesEnum[2];
            c_and_e_shortcuts[0] = The12NotesEnum.C;
            c_and_e_shortcuts[1] = The12NotesEnum.E;

            LeftPanel.wait_for_keys_pressed_event(continue_button_pressed, c_and_e_shortcuts);
        }
    }

    private void set_unlocked_character(int character_index)
    {
        // An index past the last character means all characters are unlocked, so the notice
        // replaces the character.
        if (character_index >= PlayerCharactersSet.m_player_characters.Count)
        {
            //all players were unlocked, show the title in the bonus panel
            m_unlocked_character.SetActive(false);
            m_text_all_players_were_unlocked.SetActive(true);
            return;
        }

        m_text_all_players_were_unlocked.SetActive(false);
        m_unlocked_character.SetActive(true);

        PlayerCharacters.CharacterData character_data = PlayerCharactersSet.m_player_characters[character_index];
        PlayerCharacters.Instance.set_character_slot_properties(character_data, m_unlocked_character);
    }

    public void continue_button_pressed()
    {
        // Marks the key callback as handled before leaving this panel.
        LeftPanel.m_callback_was_called = true;
        LevelManager.switch_to_Panels("Level_Complited_Bonus");
    }
}
