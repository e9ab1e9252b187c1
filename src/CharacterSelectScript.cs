/*
 * Manages the sub player (profile) cards. It rebuilds one card per sub player under the content
 * object, adds plus cards for free places and lock cards for places that need the paid license,
 * and marks the active and the leading sub player. GameDataManager.m_subPlayers_slot_gobjs is kept
 * index-for-index with the sub player list, and the index lookup, badge, slider and focus methods
 * all rely on that order. Clicking a card switches the active sub player; edit and add hand over
 * to the character list panel, and add does so by setting m_add_subplayer_was_pressed. On each
 * enable it also decides whether a product key popup or message appears before the C and E hint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Linq;
using System;
using UnityEngine.SceneManagement;
using Assets.Code;

using TMPro;
using UnityEngine.Networking;
using System.IO.Compression;

public class CharacterSelectScript : MonoBehaviour {

   [SerializeField] private GameObject m_character_list_panel;
   [SerializeField] private GameObject m_prev_panel;
   [SerializeField] private GameObject m_courses_panel;

   [SerializeField]  private GameObject m_subPlayer_slot_prefab;
   [SerializeField]  private GameObject m_plus_sign_slot_prefab;
   [SerializeField] private GameObject m_lock_sign_slot_prefab;

   [SerializeField] private GameObject m_content_gobj;

   [SerializeField] private GameObject m_productKey_popup;

   /// <summary>
   /// Threshold for the expiry warning. Each warning lowers it to the reported day count, so a
   /// given rounded count is announced at most once per component instance. For example, 30 shows
   /// and sets the threshold to 30, 30 again stays silent, and 29 shows.
   /// </summary>
   private int m_days_before_ProductKey_expired_reported = 31;

   /// <summary>
   /// Card limits. With the free license, 3 profile places plus 3 lock cards fill the same 6 places
   /// that the paid license opens.
   /// </summary>
   const int NUM_OF_SUBPLAYER_FOR_PAID_LICENSE = 6;
   const int NUM_OF_SUBPLAYER_FOR_FREE_LICENSE = 3;

   /// <summary>
   /// Makes the clicked card's sub player active before opening the character list, so the list
   /// edits that sub player rather than adding one.
   /// </summary>
   public void edit_profile_pressed (BaseEventData eventData) 
   {            
      subPlayer_slot_was_clicked(eventData);
      PanelsManager.switch_panels(this.gameObject, m_character_list_panel);
   }

   /// <summary>
   /// CharacterListScript reads this flag when a character is chosen and creates a new sub player.
   /// </summary>
   public void add_profile_pressed() 
   {
      GameDataManager.m_add_subplayer_was_pressed = true;
      PanelsManager.switch_panels(this.gameObject, m_character_list_panel);
   }

   /// <summary>
   /// Overload with the event-trigger signature, used as the click listener of plus cards.
   /// </summary>
   public void add_profile_pressed (BaseEventData eventData) 
   {
      add_profile_pressed();  
   }

   public void prev_button_pressed() {
      ready_button_pressed();
   }

   /// <summary>
   /// Goes to the level map when the courses panel can be activated; otherwise it goes through the
   /// loading panel to the courses panel.
   /// </summary>
   public void ready_button_pressed() {

      LeftPanel.m_callback_was_called = true;


      if (GameDataManager.courses_panel_can_be_activated)
      {
         LevelManager.Instance.switch_to_LevelMap();


      } else
      {
         PanelsManager.switch_to_Loading_panel(this.gameObject, m_courses_panel);
      }

   }

   private void OnEnable() {

      // Coming back from the character list without choosing cancels a pending add.
      GameDataManager.m_add_subplayer_was_pressed = false;

      LeftPanel.hide_midi_connection_sign();



      // CharacterListScript sets this flag after a character choice. If a rebuild is pending while
      // there are no sub players, the method returns here and skips every step below.
      if (GameDataManager.m_subPlayers_panel_need_rebuild) {

         if (GameDataManager.m_product_game_data.subPlayers == null || GameDataManager.m_product_game_data.subPlayers.Count == 0) {
            return;
         }

         rebuild_subPlayers_panel();
         int active_subPlayer_index = GameDataManager.m_product_game_data.active_subPlayer;

         debug_m_subPlayers_slot_gobjs(active_subPlayer_index);   

         // Only the card at the active index gets its Frame_Focus child enabled; the check just
         // above only logs if that index is out of range.
         set_active_subPlayer_sign(GameDataManager.m_subPlayers_slot_gobjs[active_subPlayer_index], "Frame_Focus");   
      }


      update_subPlayers_slots_slider();

      // Returns -1 when no single sub player leads, and then no badge is changed.
      int indx = find_leading_player();

      Mark_leading_subPlayer_with_yellow_badge(indx);

      SubPlayer active_sub = GameDataManager.GetSubPlayer();
      // Indexes the character list directly by the active sub player's character index.
      PlayerCharacters.Instance.update_buttons_image_with_active_character_sprite(PlayerCharactersSet.m_player_characters[active_sub.active_character_index]);

      // The C and E hint is skipped while a popup or message box is open.
      bool is_productKey_popup_shown = handle_productKey_messages();
      if (!is_productKey_popup_shown)
      {
         LeftPanel.show_press_C_and_E_text();
      }
   }



   /// <summary>
   /// Returns true when it opened a popup or message box, checking three cases in order. First, the
   /// pending popup flag is always cleared, but the popup opens only without a full game purchase
   /// and off Android. Next, an expired key shows a message that hands over show_ProductKey_popup
   /// as its callback. Last comes the expiry warning.
   /// </summary>
   private bool handle_productKey_messages()
   {
      if (GameDataManager.m_show_ProducktKey_popup)
      {
         GameDataManager.m_show_ProducktKey_popup = false;
         if (LevelManager.is_fullgame_purchased()) return false;

         bool is_android = JUtilities.is_android_platform();
         if (!is_android)
         {                 
            show_ProductKey_popup(0);
            return true;
         }  
         return false;
      }

      if (GameDataManager.m_ProducktKey_has_expired)
      {
         GameDataManager.m_ProducktKey_has_expired = false;

         MessageBox.Show("License expired", "Your Product Key license has expired. We hope you enjoyed using the application", show_ProductKey_popup);
         return true;
      }


      return handle_ProductKey_will_expire_in_X_days_messageBox();   
   }

   private bool handle_ProductKey_will_expire_in_X_days_messageBox() {
      // Keys with the Google purchase type get no warning, and neither does anything without a
      // full game purchase.
      if (LevelManager.get_purchase_type() == LevelManager.ProductPurchaseType.Google)
         return false;     
      if (! LevelManager.is_fullgame_purchased()) return false;
      DateTime currentTime = System.DateTime.UtcNow;
      // Rounded to whole days: 2.6 days left gives 3 and 0.4 gives 0. Math.Round rounds halves to
      // even by default, so 2.5 gives 2.
      int days = (int)Math.Round((GameDataManager.m_game_data.ProductKey_expiration_time - currentTime).TotalDays);

      if (days < m_days_before_ProductKey_expired_reported)
      {
         m_days_before_ProductKey_expired_reported = days;
         // A count below 1 still lowers the threshold but shows nothing.
         if (days <1) {
            return false;
         }

         MessageBox.Show("Product will soon expire", string.Format("Note that your ProductKey will expire in {0} days", days));

         return true;
      }

      return false;
   }


   /// <summary>
   /// The int parameter lets it serve as a message box callback. It clears the pending flag and
   /// hides the C and E hint while the popup is up.
   /// </summary>
   public void show_ProductKey_popup(int a) {
      GameDataManager.m_show_ProducktKey_popup = false;
      LeftPanel.show_press_C_and_E_text(false);
      m_productKey_popup.SetActive(true);
   } 


   void Update () {

      // Registers the C and E combination as the ready action again whenever it is not registered.
      if (!LeftPanel.is_WaitKeysPressed_callback_registered (ready_button_pressed))
      {
         LeftPanel.wait_for_keys_pressed_event (ready_button_pressed, new The12NotesEnum[2]{The12NotesEnum.C, The12NotesEnum.E});
      }

      // Runs every frame while the panel is active.
      JPianoSounds.preload_some_audio_clips(GameDataManager.m_game_data.selected_sound, 4);
   }

   /// <summary>
   /// Picks the leading sub player: the only one with the highest finished level, or on a tie, the
   /// only one with the highest score among those that reached that level. For example, finished
   /// levels 5, 7, 7 tie at 7, so only the last two scores are compared, and equal scores there
   /// give -1.
   /// </summary>
   public static int find_leading_player() {

      if (GameDataManager.m_product_game_data.subPlayers == null) {
         return -1;
      }
      if (GameDataManager.m_product_game_data.subPlayers.Count == 0) {
         return -1;
      }


      int max_level, num_found;
      num_found = get_player_with_highest_level(out max_level);
      if (num_found >=0 ) {
         return num_found;
      }


      num_found = get_subPlayer_with_highest_score(max_level);

      return num_found;

   }  

   /// <summary>
   /// Returns the index of the single sub player with the highest highest_levelIndex_finished, or
   /// -1, and reports that level through the out parameter. A sub player whose value equals the
   /// starting -1 counts toward the tie without setting the index. A lone such sub player therefore
   /// yields -1, and the caller falls back to scores with a -1 filter.
   /// </summary>
   static private int get_player_with_highest_level(out int max_level_finished) {
      max_level_finished = -1;
      int index_of_max_level = -1;
      int count_of_max_found = 0;

      for (int i = 0; i < GameDataManager.m_product_game_data.subPlayers.Count; i++) {
         SubPlayer subPlayer = GameDataManager.m_product_game_data.subPlayers[i];

         if (subPlayer.highest_levelIndex_finished < max_level_finished) {
            continue;
         }

         if (subPlayer.highest_levelIndex_finished == max_level_finished) {
            count_of_max_found++;
            continue;
         }

         //new highest level was found.
         index_of_max_level = i;
         max_level_finished = subPlayer.highest_levelIndex_finished;   
         count_of_max_found = 1;

      }
      if (count_of_max_found == 1) {
         return index_of_max_level;
      }
      return -1;
   }


   /// <summary>
   /// Runs the same single-winner scan over GameScore.get_subPlayer_score, skipping sub players
   /// below the given finished level. The default -1 keeps everyone with a finished level of -1 or
   /// more. A score of -1 behaves like the starting value, as in the level scan.
   /// </summary>
   static private int get_subPlayer_with_highest_score( int only_playeres_who_have_passed_this_levelIndex = -1) {

      int highest_score = -1;
      int highest_score_index = -1;
      int count_of_max_found = 0;

      for (int i = 0; i < GameDataManager.m_product_game_data.subPlayers.Count; i++) {
         SubPlayer subPlayer = GameDataManager.m_product_game_data.subPlayers[i];
         if (subPlayer.highest_levelIndex_finished < only_playeres_who_have_passed_this_levelIndex) {
            continue;
         }

         int score = GameScore.get_subPlayer_score(subPlayer);

         if (score < highest_score) {
            continue;
         }


         if (score == highest_score) {
            count_of_max_found++;
            continue;
         }


         //new highest score was found.
         highest_score_index = i;
         highest_score = score;   
         count_of_max_found = 1;

      }

      if (count_of_max_found == 1) {
         return highest_score_index;
      }
      return -1;
   }

   /// <summary>
   /// Enables the Level_Full child on the leading card and disables it on the others. With a
   /// negative index nothing is touched, so earlier badges stay as they were.
   /// </summary>
   static private void Mark_leading_subPlayer_with_yellow_badge(int leading_player_index) {
      if (leading_player_index < 0) {
         return;
      }

      for (int i = 0; i < GameDataManager.m_product_game_data.subPlayers.Count; i++) {
         SubPlayer subPlayer = GameDataManager.m_product_game_data.subPlayers[i];
         GameObject subPlayerSlotGobj = GameDataManager.m_subPlayers_slot_gobjs[i];

         if (i==leading_player_index) {                        
            JUtilities.setActive_GameObject_son_recursive(subPlayerSlotGobj, "Level_Full", true);
         }else {
            JUtilities.setActive_GameObject_son_recursive(subPlayerSlotGobj, "Level_Full", false);
         }

      }
   }


   /// <summary>
   /// Pairs each sub player with the card at the same index to update its slider and text.
   /// </summary>
   void update_subPlayers_slots_slider() {
      if (GameDataManager.m_product_game_data.subPlayers == null) {
         return;
      }

      for (int i = 0; i < GameDataManager.m_product_game_data.subPlayers.Count; i++) {

         PlayerCharacters.set_slider_numbers_and_text(GameDataManager.m_product_game_data.subPlayers[i], GameDataManager.m_subPlayers_slot_gobjs[i]);      
      }

   }


   /// <summary>
   /// Only logs errors when the active index falls outside the sub player list or the card list; it
   /// changes nothing.
   /// </summary>
   private void debug_m_subPlayers_slot_gobjs (int active_subPlayer_index) {
      if (GameDataManager.m_product_game_data.subPlayers == null) {
         return;
      }

      if (active_subPlayer_index < 0) {
         Debug.LogError("active_subPlayer_index<0 = " + active_subPlayer_index);
         return;
      }

      if (active_subPlayer_index >= GameDataManager.m_product_game_data.subPlayers.Count) {
         Debug.LogError(string.Format("active_subPlayer_index>= GameDataManager.m_product_game_data.subPlayers.Count "
            +" active_subPlayer_index = {0}   GameDataManager.m_product_game_data.subPlayers.Count={1}", 
            active_subPlayer_index, GameDataManager.m_product_game_data.subPlayers.Count));
         return;
      }

      if (active_subPlayer_index >= GameDataManager.m_subPlayers_slot_gobjs.Count) {
         Debug.LogError(string.Format("active_subPlayer_index>= GameDataManager.m_subPlayers_slot_gobjs.Count "
            +" active_subPlayer_index = {0}   GameDataManager.m_subPlayers_slot_gobjs.Count={1}", 
            active_subPlayer_index, GameDataManager.m_subPlayers_slot_gobjs.Count));
         return;
      }



   }


   /// <summary>
   /// Lock cards only play the locked sound.
   /// </summary>
   public void lock_slot_pressed (BaseEventData eventData) {
      J_sound_manager.Instance.play_multiple_sounds_consecutively (new List<string>{"Simple Click Sound 5", "It_s locked"});


   }

   /// <summary>
   /// The focus frame moves to the clicked card before its index is looked up, so it moves even
   /// when the lookup fails. The switch uses the card's position in m_subPlayers_slot_gobjs as the
   /// sub player index.
   /// </summary>
   public void subPlayer_slot_was_clicked(BaseEventData eventData) {

      J_sound_manager.play_sound("Simple Click Sound 5");


      GameObject active_slot = JUtilities.get_clicked_GameObject(eventData, "Slot_");
      if (active_slot == null) {
         Debug.LogError("Internal error. failed to find the selected character slot");
         return;
      }


      set_active_subPlayer_sign(active_slot, "Frame_Focus");

      int subPlayer_index = find_subPlayer_index(active_slot);
      if (subPlayer_index < 0) {
         return;
      }

      GameDataManager.switch_subPlayer(subPlayer_index);
   }   


   /// <summary>
   /// Enables the named child on the matching card and disables it on every other card, so at most
   /// one card shows it.
   /// </summary>
   static private void set_active_subPlayer_sign(GameObject active_slot, string childName_to_activate) {

      for (int i = 0; i < GameDataManager.m_subPlayers_slot_gobjs.Count; i++) {
         bool is_active = false;

         GameObject subPlayerSlotGobj = GameDataManager.m_subPlayers_slot_gobjs[i];
         if (subPlayerSlotGobj == active_slot) {
            is_active = true;
         }

         JUtilities.setActive_GameObject_son(subPlayerSlotGobj, childName_to_activate, is_active);

      }
   }


   /// <summary>
   /// Compares by reference. A card's position in the list equals its sub player's index because
   /// rebuild_subPlayers_panel adds cards in sub player order.
   /// </summary>
   static private int find_subPlayer_index(GameObject slot) {

      for (int i = 0; i < GameDataManager.m_subPlayers_slot_gobjs.Count; i++) {
         if (GameDataManager.m_subPlayers_slot_gobjs[i] == slot) {
            return i;
         }
      }
      Debug.LogError("didnt find sub player index." );
      return -1;
   }

   public void rebuild_subPlayers_panel() {

      // The card list and the child objects are cleared together so that indexes start over in
      // step. The rebuild flag is cleared before the null check, so it is cleared even when there
      // are no sub players.
      GameDataManager.m_subPlayers_slot_gobjs.Clear();  

      destroy_all_siblings(m_content_gobj);
      GameDataManager.m_subPlayers_panel_need_rebuild = false;

      if (GameDataManager.m_product_game_data.subPlayers == null) {
         return;
      }


      for (int i = 0; i < GameDataManager.m_product_game_data.subPlayers.Count; i++) {
         SubPlayer subPlayer = GameDataManager.m_product_game_data.subPlayers[i];

         create_sub_player_slot(subPlayer);

      }

      bool is_fullgame_purchased = LevelManager.is_fullgame_purchased();

      // Plus cards fill from the current count up to the license limit. With the free license and
      // 1 sub player, that gives 2 plus cards then 3 lock cards, 6 in all; with the paid license
      // and 4 sub players, it gives 2 plus cards and no locks. When there are more sub players
      // than the limit, no plus card is added.
      int max_cards_on_todays_age = NUM_OF_SUBPLAYER_FOR_FREE_LICENSE;
      if (is_fullgame_purchased) {
         max_cards_on_todays_age = NUM_OF_SUBPLAYER_FOR_PAID_LICENSE;   
      }

      //plus sign slots
      for (int i = GameDataManager.m_product_game_data.subPlayers.Count; 
         i < max_cards_on_todays_age; 
         i++) {


         GameObject plus_sign_slot_gobj = UnityEngine.Object.Instantiate(m_plus_sign_slot_prefab);
         plus_sign_slot_gobj.transform.SetParent(m_content_gobj.transform, false);
         JUtilities.AddEventTriggerListener(plus_sign_slot_gobj, EventTriggerType.PointerClick, add_profile_pressed);

      }


      if (is_fullgame_purchased) {
         return;
      }

      //lock sign slots      
      for (int i = NUM_OF_SUBPLAYER_FOR_FREE_LICENSE; 
         i < NUM_OF_SUBPLAYER_FOR_PAID_LICENSE; 
         i++) {

         GameObject lock_sign_gobj = UnityEngine.Object.Instantiate(m_lock_sign_slot_prefab);
         lock_sign_gobj.transform.SetParent(m_content_gobj.transform, false);
         JUtilities.AddEventTriggerListener(lock_sign_gobj, EventTriggerType.PointerClick, lock_slot_pressed);
      }   
   }

   /// <summary>
   /// Builds a card from the sub player's active character (image, name, stars) with the select and
   /// edit handlers. It appends the card to the card list so that the card's index matches the sub
   /// player's.
   /// </summary>
   private void create_sub_player_slot(SubPlayer subPlayer) {


      PlayerCharacters.CharacterData cd = PlayerCharactersSet.m_player_characters[subPlayer.active_character_index];

      GameObject subPlayerGobj = PlayerCharacters.Instance.create_SubPlayer_slot(subPlayer, cd.image_name, cd.person_name, cd.num_of_stars, subPlayer_slot_was_clicked, edit_profile_pressed);


      subPlayerGobj.transform.SetParent(m_content_gobj.transform, false);


      GameDataManager.m_subPlayers_slot_gobjs.Add(subPlayerGobj);



   }

   /// <summary>
   /// DestroyImmediate removes the child at once, so childCount drops on each pass and GetChild(0)
   /// reaches the next child. Destroy only acts at frame end, so with it the loop would not finish.
   /// </summary>
   static public void destroy_all_siblings(GameObject parent) {

      Transform p_transf = parent.transform;
      while (p_transf.childCount > 0) {
         GameObject.DestroyImmediate(p_transf.GetChild(0).gameObject);

      }
   }

}
