/*
 * Shows the active sub player's rewards: per reward category, a count of completed level and speed
 * pairs; the coins earned from repeat completions; and reward images that depend on whether the
 * character is a girl. OnEnable fills the texts through static helpers that other code can call
 * with its own widgets. It then starts the panel's scale animation and places a focus marker on
 * the character's category, unless the level was already finished more than once at
 * m_lowest_level_speed. The exit button goes to the LevelUp panel when m_unlock_new_level was set,
 * and otherwise to the level map with the avatar moved one level on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Newtonsoft.Json;
using System;
using UnityEngine.SceneManagement;
using Assets.Code;

using TMPro;

using System.IO.Compression;
using UnityEngine.Networking;
using Color = UnityEngine.Color;

public class CollectedRewards : MonoBehaviour {

   const int NUM_OF_REWARD_CATEGORIES = 6;

   [SerializeField] private TMP_Text m_number_of_gold_coins;


   [SerializeField] private GameObject m_focus_gobj;
   [SerializeField] private GameObject m_focus_text_gobj;

   [SerializeField] private List<GameObject> m_rewards_images = new List<GameObject>();
   [SerializeField] private List<GameObject> m_rewards_gobj = new List<GameObject>();
   [SerializeField] private List<TMP_Text> m_rewards_count_texts = new List<TMP_Text>();


   /// <summary>
   /// Scratch buffer of six counts, refilled on every enable.
   /// </summary>
   int[] m_rewards_count = new int[NUM_OF_REWARD_CATEGORIES];
   /// <summary>
   /// Set outside this class; exit_button_pressed consumes it and resets it.
   /// </summary>
   public static bool m_unlock_new_level = false;


   void OnEnable() {
      if (GameDataManager.m_all_levels == null) {
         return;
      }


      SubPlayer active_sub_player = GameDataManager.GetSubPlayer();
      set_rewards_count_text_and_images(active_sub_player, m_rewards_count, m_number_of_gold_coins, m_rewards_count_texts, m_rewards_images);


      StartCoroutine(JUtilities.animate_object_zero_to_endScale(gameObject, 0.5f, 1.0f));            
      J_sound_manager.play_sound("woosh", false, 8);

      int num_of_times_finished_at_top_speed = GameScore.get_number_of_times_level_finished_at_speed (active_sub_player, GameDataManager.m_lowest_level_speed);
      // When the level was finished at m_lowest_level_speed more than once, the marker is hidden
      // and the method returns before the scale is set to zero.
      if (num_of_times_finished_at_top_speed > 1) {
         m_focus_gobj.SetActive (false);

         return;
      }

      //animation of doge/girl icon
      int player_category = PlayerCharactersSet.m_player_characters[active_sub_player.active_character_index].num_of_stars;
      // The character's star count picks which reward object gets the marker, so it must be a
      // valid index into m_rewards_gobj.
      GameObject icon_parent = m_rewards_gobj[player_category]; 


      m_focus_gobj.transform.SetParent (icon_parent.transform, false);
      m_focus_gobj.SetActive(true);

      gameObject.transform.localScale = Vector3.zero;
   }


   void Update () {
      if (!LeftPanel.is_WaitKeysPressed_callback_registered (exit_button_pressed))
      {
         LeftPanel.wait_for_keys_pressed_event (exit_button_pressed, new The12NotesEnum[2]{The12NotesEnum.C, The12NotesEnum.E});
      }

   }


   public static void set_rewards_count_text_and_images (SubPlayer sub_player, int[] rewards_count, TMP_Text coins_count_text, List<TMP_Text> rewards_count_texts, List<GameObject> rewards_images) {
      // The array needs at least six entries here. get_subPlayer_total_rewards then rejects any
      // length other than six and returns -1, which leaves the texts unchanged.
      Array.Clear (rewards_count, 0, NUM_OF_REWARD_CATEGORIES);

      int coins = get_subPlayer_total_rewards (sub_player.levelId_speed_completion_count, rewards_count);
      if (coins < 0) {
         Debug.LogError ("Error in get_subPlayer_total_rewards. returned -1");
         return;
      }


      coins_count_text.text = coins.ToString ();


      for (int i = 0; i < NUM_OF_REWARD_CATEGORIES; i++) {
         rewards_count_texts[i].text = rewards_count[i].ToString();
      }

      PlayerCharacters.CharacterData charcter_data = PlayerCharactersSet.m_player_characters[sub_player.active_character_index];
      set_rewords_images_according_to_character_gender (charcter_data, rewards_images);
   }


   private static void set_rewords_images_according_to_character_gender (PlayerCharacters.CharacterData charcter_data, List<GameObject> rewards_images) {
      if (charcter_data.character_type == PlayerCharacters.CharacterData.CharacterType.Girl) {

         set_gender_reward_images (rewards_images, PlayerCharacters.Instance.m_girl_reward_icons);
         return;
      }

      set_gender_reward_images (rewards_images, PlayerCharacters.Instance.m_boy_reward_icons);
   }

   private static void set_gender_reward_images (List<GameObject> rewards_images, Sprite[] gender_color_rewards) {
      
      // Only images 2, 4 and 5 are swapped, taking gender icons 0, 2 and 3; the other images keep
      // their scene sprites.
      JUtilities.set_GameObject_sprite (rewards_images[2], gender_color_rewards[0]);
      JUtilities.set_GameObject_sprite (rewards_images[4], gender_color_rewards[2]);
      JUtilities.set_GameObject_sprite (rewards_images[5], gender_color_rewards[3]);
   }


   public void exit_button_pressed() {
      LeftPanel.m_callback_was_called = true;

      J_sound_manager.do_mouse_click();

      if (m_unlock_new_level) {
         m_unlock_new_level = false;
         LevelManager.switch_to_Panels("LevelUp");
         return;
      }

      // Moves the avatar to the level after the one just played.
      LevelManager.Instance.switch_to_LevelMap_and_move_avatar(GameDataManager.GetSubPlayer().current_played_levelIndex+1);      
   }



   /// <summary>
   /// Counts each level and speed pair completed at least once toward the speed's star category and
   /// pays coins only for repeats. A count of 1 pays nothing, 2 or 3 pay the category rate times
   /// count minus 1, and above 3 the rate is paid twice plus 1 coin per extra completion. With rate
   /// 5, count 6 gives 5*2 + 3 = 13 and count 3 gives 10. Returns -1 for a null array or one not
   /// six long.
   /// </summary>
   public static int get_subPlayer_total_rewards(Dictionary<int, Dictionary<int, int>> levelId_speed_completion_count, int[] rewards_count) {

      if (rewards_count == null) {
         return -1;
      }
      if (rewards_count.Length != NUM_OF_REWARD_CATEGORIES) {
         return -1;
      }


      for (int i = 0; i < rewards_count.Length; i++) {
         rewards_count[i] = 0;
      }

      int total_coins = 0;


      foreach (var outer_kvp in levelId_speed_completion_count) {           
         int levelId = outer_kvp.Key;


         foreach (var kvp in outer_kvp.Value) {

            int levelSpeed = kvp.Key;
            int levelSpeedCompletionCount = kvp.Value;

            // The star count for the speed indexes both rewards_count and m_coins_for_each_speed.
            int category =  PlayerCharactersSet.get_number_of_stars(levelSpeed);
            if (levelSpeedCompletionCount > 0) {
               rewards_count[category]++;

               if (levelSpeedCompletionCount == 1) {
                  continue;
               }




               if (levelSpeedCompletionCount <= 3) {

                  total_coins += PlayerCharacters.Instance.m_coins_for_each_speed[category] * (levelSpeedCompletionCount - 1);
                  continue;
               }




               total_coins += PlayerCharacters.Instance.m_coins_for_each_speed[category] * 2;

               total_coins += levelSpeedCompletionCount - 3;

            }         
         }
      }


      return total_coins;
   }


}
