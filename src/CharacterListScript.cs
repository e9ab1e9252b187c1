/*
 * Fills the character picker with one slot per character and keeps each slot's icon in step with
 * whether the character is taken by another sub player, locked, or free. Start builds the slots
 * once and then runs the same refresh that OnEnable runs on every later showing. A click on a slot
 * checks the same two conditions again, assigns the character to the active sub player or to a
 * newly added one, saves the product session and leaves the panel.
 * GameDataManager.m_add_subplayer_was_pressed is set before this panel opens, decides whether a
 * new sub player is created, and is cleared on the way out.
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
using Unity.Services.Analytics;
using Image = UnityEngine.UI.Image;

public class CharacterListScript : MonoBehaviour {

   /// <summary>
   /// One-shot destination for the back button. When it holds LevelMap or MainGame,
   /// back_button_pressed resets it to Panels before switching, so the next back press falls
   /// through to the normal panel switch.
   /// </summary>
   public static LevelManager.GuiType m_return_to_target;

   /// <summary>
   /// Panel shown by back_button_pressed when no other return target is pending and a first sub
   /// player has been chosen.
   /// </summary>
   [SerializeField] private GameObject m_netflix_panel;
   [SerializeField] private GameObject m_products_panel;

   [SerializeField] private GameObject m_character_slots_content = null;

   [SerializeField] private TMP_Text m_main_title = null;
   [SerializeField] private TMP_Text m_secondary_title = null;

   public  void Start () 
   {
      // Slots are created in the order of PlayerCharactersSet.m_player_characters and get
      // slot_was_clicked as their click handler.
      for (int i = 0; i < PlayerCharactersSet.m_player_characters.Count; i++)
      {
         PlayerCharacters.CharacterData cd = PlayerCharactersSet.m_player_characters[i];

         GameObject character_slot_gobj = PlayerCharacters.Instance.create_character_slot(cd, slot_was_clicked);            
         // Passing false keeps the slot's local layout values instead of preserving its world
         // position under the new parent.
         character_slot_gobj.transform.SetParent(m_character_slots_content.transform, false); 
      }
      // Unity calls OnEnable before Start, so the first automatic refresh ran before these slots
      // existed and stopped at its guards. Calling it here paints the icons once the slots are in
      // place.
      OnEnable();
   }

   private void OnEnable() 
   {            
      // These guards make the refresh do nothing until characters, levels and the first slot
      // object exist.
      if (PlayerCharactersSet.m_player_characters == null || PlayerCharactersSet.m_player_characters.Count == 0 ) return;
      if (GameDataManager.m_all_levels == null) return;
      if (PlayerCharactersSet.m_player_characters[0].character_slot_gobj == null) return;


      LeftPanel.hide_midi_connection_sign();



      int num_of_levels_with_stars_3 = 0;
      // A sub player that is being added has played nothing, so the count stays 0 and the lock
      // test treats it as having no 3-star levels.
      if (!GameDataManager.m_add_subplayer_was_pressed)
      {
         num_of_levels_with_stars_3 = GameScore.get_number_of_levels_with_stars (GameDataManager.GetSubPlayer(), 3);
      }

      for (int i=0; i<PlayerCharactersSet.m_player_characters.Count; i++) {
         PlayerCharacters.CharacterData cd = PlayerCharactersSet.m_player_characters[i];
         bool is_character_locked = PlayerCharacters.is_character_locked (cd, num_of_levels_with_stars_3);

         bool is_active_subPlayer = PlayerCharacters.is_character_already_in_use (cd.character_data_index, GameDataManager.m_product_game_data.subPlayers);


         GameObject character_slot_gobj = cd.character_slot_gobj;

         if (character_slot_gobj == null) {
            Debug.LogError("Character slot gobj==null");
            continue;
         }


         GameObject characterType_Gobj = JUtilities.GameObject_get_son(character_slot_gobj, "Type");
         if (characterType_Gobj == null) {
            Debug.LogError("Character slot icon parent (Type) not found");
            continue;
         }


         //Check if the character we are at is already in use by another SubPlayer
         if (is_active_subPlayer) { //if it is in use, replace the character icon with a Close02 icon Image
            // The in-use check comes before the lock check, so a taken character shows the in-use
            // icon even if it would also be locked. Placeholder icons are enlarged by scaling
            // their Type parent by 4.
            characterType_Gobj.transform.localScale = new Vector3(4.0f, 4.0f, 4.0f);
            JUtilities.set_GameObject_son_sprite (character_slot_gobj, "Icon", PlayerCharacters.IN_USE_ICON, PlayerCharacters.Instance.m_characters_icons);
         }
         else {
            if (is_character_locked)  {
               characterType_Gobj.transform.localScale = new Vector3(4.0f, 4.0f, 4.0f);
               JUtilities.set_GameObject_son_sprite (character_slot_gobj, "Icon", PlayerCharacters.LOCK_ICON, PlayerCharacters.Instance.m_characters_icons);
            } else {
               // The scale is reset here because slot objects persist across enables. Without the
               // reset, a slot that showed a placeholder last time would keep the 4x scale with
               // its real sprite.
               characterType_Gobj.transform.localScale = Vector3.one;
               JUtilities.set_GameObject_sprite (JUtilities.GameObject_get_son_recursive(character_slot_gobj, "Icon"), cd.icon_sprite);
            }
         }

      }
   }

   void Update () {

      // Registers the C and E key combination as a back press. The check runs every frame, so the
      // callback is registered again whenever it is missing and never twice.
      if (!LeftPanel.is_WaitKeysPressed_callback_registered (back_button_pressed))
      {
         LeftPanel.wait_for_keys_pressed_event (back_button_pressed, new The12NotesEnum[2]{The12NotesEnum.C, The12NotesEnum.E});
      }
   }

   /// <summary>
   /// Shows a fixed help message about picking and unlocking players.
   /// </summary>
   public void info_button_clicked() {

const string title = "Choosing the right player for you";
const string text = "If the levels are too easy for you, then choose a faster player (with 4 or 5 stars). If the levels are too dificult then try a slower players with one star or no stars at all (the dogs).\r\n\r\n"
   + "For each level that you complete with no mistakes (3 stars performance) a new player will be unlocked. You can try and redo the level till you score 3 stars.\r\n\r\n"
   + "There are two types of dogs (one star and no stars), there are very slow. Use them to train on difficult levels. Slow players (dogs) can not achieve 3 stars and therfore cannot unlock a new player";
       MessageBox.Show(title, text);
   }


   /// <summary>
   /// Leaves the panel. A pending m_return_to_target wins over everything else, so the
   /// first-selection check only applies when returning to the panels. Until a first sub player has
   /// been chosen, the player stays here and sees a message.
   /// </summary>
   public void back_button_pressed () 
   {
      LeftPanel.m_callback_was_called = true;
      GameDataManager.m_add_subplayer_was_pressed = false;


      if (m_return_to_target == LevelManager.GuiType.LevelMap) {
         m_return_to_target = LevelManager.GuiType.Panels;
         LevelManager.Instance.switch_to_LevelMap();  
         return;
      }


      if (m_return_to_target == LevelManager.GuiType.MainGame) {
         m_return_to_target = LevelManager.GuiType.Panels;
         LevelManager.Instance.switch_to_MainGame();  
         return;
      }


      if (GameDataManager.m_product_game_data.first_subPlayer_wasnt_selected_yet) 
      {
         MessageBox.Show("You must select a player", "You must select a player to continue");

         return;
      }


      PanelsManager.switch_panels(this.gameObject, m_netflix_panel);
   }  



   /// <summary>
   /// Handles a click on a character slot. A taken or locked character only plays a sound, and the
   /// panel stays open. Otherwise the character is assigned, the sub player panel is flagged for
   /// rebuild, the session is saved and the panel is left.
   /// </summary>
   public void slot_was_clicked (BaseEventData eventData) {

      GameObject active_slot = JUtilities.get_clicked_GameObject(eventData, "Slot_");
      if (active_slot == null) {
         Debug.LogError("Internal error. failed to find the selected character slot");
         return;
      }

      PlayerCharacters.CharacterData cd = PlayerCharacters.find_Character_slot_charater_data(active_slot);


      if (PlayerCharacters.is_character_already_in_use(cd.character_data_index, GameDataManager.m_product_game_data.subPlayers)) {            
         J_sound_manager.Instance.play_multiple_sounds_consecutively (new List<string>{"Simple Click Sound 5", "already_taken_by_another_player"});

         return;            
      }

      SubPlayer active_subPlayer = null;
      int num_of_levels_with_stars_3 = 0;

      //If we added a new subPlayer we should not check the num_of_levels_with_stars - because the new subPlayer wasnt played any levels yet
      if (!GameDataManager.m_add_subplayer_was_pressed)
      {
         active_subPlayer = GameDataManager.GetSubPlayer();
         num_of_levels_with_stars_3 = GameScore.get_number_of_levels_with_stars(active_subPlayer, 3);
      }

      if (PlayerCharacters.is_character_locked (cd, num_of_levels_with_stars_3))  {            
         J_sound_manager.Instance.play_multiple_sounds_consecutively (new List<string>{"Simple Click Sound 5", "It_s locked"});


         return;            
      }




      // The new sub player is added only after both checks pass, so a rejected click creates no
      // profile. The flag is cleared first, and active_subPlayer is taken from GetSubPlayer after
      // the add.
      if (GameDataManager.m_add_subplayer_was_pressed)
      {
         GameDataManager.m_add_subplayer_was_pressed = false;
         GameDataManager.add_subPlayer();
         active_subPlayer = GameDataManager.GetSubPlayer();
      }


      // Makes CharacterSelectScript.OnEnable rebuild its sub player cards, since each card shows
      // the chosen character's image and name.
      GameDataManager.m_subPlayers_panel_need_rebuild = true;

      new_character_was_selected(cd, active_subPlayer);                       


      // On the very first selection the flag is cleared and saved before going straight to the
      // level map. Later selections save and then leave through back_button_pressed, which also
      // honours m_return_to_target.
      if (GameDataManager.m_product_game_data.first_subPlayer_wasnt_selected_yet)
      {
         GameDataManager.m_product_game_data.first_subPlayer_wasnt_selected_yet = false;
         GameDataManager.SaveGameDataJson(JFileDataType.ProductSession); 
         LevelManager.Instance.switch_to_LevelMap();    
      }
      else
      {
         GameDataManager.SaveGameDataJson(JFileDataType.ProductSession);             
         back_button_pressed();
      }



   }

   /// <summary>
   /// Stores the character index on the sub player and refreshes the buttons that show the active
   /// character. When a car instance exists, it also updates the car's bpm parameters for the sub
   /// player's current level. sub_player is dereferenced, so it must not be null.
   /// </summary>
   public static void new_character_was_selected(PlayerCharacters.CharacterData character_data, SubPlayer sub_player)
   {
      sub_player.active_character_index = character_data.character_data_index;
      PlayerCharacters.Instance.update_buttons_image_with_active_character_sprite(character_data);

      if (car.Instance != null)
      {
         car.Instance.set_bpm_params(sub_player.current_played_levelIndex);
      }
   }


}
