/*
 * Builds the catalog of playable characters from the sprite list and fills character slots and
 * sub-player slots with images, texts, sliders, stars and click handlers. Awake sets the static
 * Instance and then adds one CharacterData per sprite through PlayerCharactersSet. Each entry's
 * speed is read from its sprite name and turned into a 0–5 star count, and that count picks the
 * speed text, frame colour, badge and slider colour. The shared m_chracter_index counter numbers
 * each new CharacterData, and that number later decides its type and whether a sub-player has it
 * unlocked. Slots are tied back to their data by the instance id stored when they are created. The
 * file also declares serializable records for products, courses, levels, videos and audio, and
 * ProductData, which stores a product when none is held or when the new one has a higher version.
 */
using Assets.Code;
using Mirelix;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code
{
    /// <summary>
    /// The sprite arrays and colour tables are indexed by the enums below. The static Instance is
    /// what CharacterData's constructor calls for reward icons, so it must be set before any
    /// character is created.
    /// </summary>
    public class PlayerCharacters : MonoBehaviour
    {
        public enum SlotType
        {
            CharacterSlot,
            SubPlayerSlot
        }

        public Sprite[] m_characters_sprites;
        public Sprite[] m_characters_icons;
        public Sprite[] m_player_icons;
        public Sprite[] m_dog_reward_icons;
        public Sprite[] m_boy_reward_icons;
        public Sprite[] m_girl_reward_icons;
        public Sprite[] m_coin_icons;
        public int[] m_coins_for_each_speed = { 1, 3, 5, 10, 20, 30 };
        public string[] m_reward_names = { "Toy Bone", "Jambon de Bayonne", "Surprise Box", "Trophy", "King Crown", "Diamond" };

        
        [SerializeField] GameObject m_Map_switch_character_image;
        [SerializeField] GameObject m_Home_switch_character_image;

        public Sprite[] m_characters_frames;
        public Sprite[] m_slider_fill;
        public GameObject[] m_slot_prefabs; //Indexed by SlotType
        /// <summary>
        /// Five colours in CharacterColor order (Blue, DarkBlue, Green, Orange, Purple), applied to
        /// a slot's Glow image by general_color.
        /// </summary>
        public Color[] m_frame_colors = { new Color(11f / 255f, 116f / 255f, 206f / 255f), new Color(5.5f / 255f, 58f / 255f, 103f / 255f), new Color(11f / 255f, 206f / 255f, 116f / 255f), new Color(226f / 255f, 148f / 255f, 44f / 255f), new Color(188f / 255f, 68f / 255f, 197f / 255f) };
        public static PlayerCharacters Instance;
        /// <summary>
        /// Shared counter that every CharacterData constructor reads and then increments. The nth
        /// character built gets index n − 1, which through add_character is also its position in
        /// m_player_characters.
        /// </summary>
        public static int m_chracter_index = 0;

        /// <summary>
        /// A character is unlocked when its index is below this count plus the sub-player's
        /// progress; see the two lock checks below.
        /// </summary>
        public const int NUMBER_OF_UNLOCKED_CHARACTERS = 6;
        public const string LOCK_ICON = "Icon_ImageIcon_Lock02_Lock_btn";
        public const string IN_USE_ICON = "Icon_PictoIcon_Close02";

        public enum CharacterColor
        {
            Blue,
            DarkBlue,
            Green,
            Orange,
            Purple
        }

        public enum CharacterBadgeColor
        {
            Blue,
            Yellow
        }

        public enum CharacterSliderColor
        {
            Blue,
            Green,
            Yellow
        }

        public class CharacterData
        {
            public enum CharacterType
            {
                Boy,
                Girl,
                Dog
            }

            public string image_name;
            public CharacterColor general_color;
            public CharacterBadgeColor top_left_badge;
            public Sprite icon_sprite;
            public int slider_min;
            public string slider_text;
            public CharacterSliderColor slider_color;
            public string person_name;
            public int GameObjectInstanceId;
            public GameObject character_slot_gobj;

            public int badge_number = 10;
            public int slider_max = 50;
            public int slider_value = 50;
            public int num_of_stars = 3;
            public int speed = 100; //1<=100<=200  where 100=normal
            public string speed_text = "Normal";
            public int character_data_index;
            public CharacterType character_type;

            public CharacterData(string image_name, string person_name, CharacterColor general_color, CharacterBadgeColor top_left_badge,
                int badgeNumber, int slider_min, int slider_max, int slider_value, string slider_text, CharacterSliderColor slider_color, int num_of_stars, int speed, string speed_text)
            {
                this.character_data_index = m_chracter_index;
                m_chracter_index++;

                this.image_name = image_name;
                this.person_name = person_name;

                this.speed = speed;
                this.speed_text = speed_text;

                // The badge receives position + 1 from add_character, so positions 98 and above
                // all show 99.
                badgeNumber = Math.Clamp(badgeNumber, 0, 99);
                this.badge_number = badgeNumber; //0<=badgeNumber<=99
                this.general_color = general_color;
                this.top_left_badge = top_left_badge;

                this.slider_min = slider_min;
                this.slider_max = slider_max;
                this.slider_value = slider_value;
                // With no text given, the slider shows value over max, e.g. 100/100. add_character
                // always passes the speed text, so it never takes this fallback.
                if (slider_text != null)
                {
                    this.slider_text = slider_text;
                }
                else
                {
                    this.slider_text = $"{slider_value}/{slider_max}";
                }

                this.slider_color = slider_color;
                this.num_of_stars = num_of_stars;

                // The type must be set before the icon because the icon choice depends on it. The
                // icon lookup also needs PlayerCharacters.Instance.
                this.character_type = get_character_type(this.character_data_index);
                this.icon_sprite = PlayerCharacters.Instance.get_first_time_reward_icon(num_of_stars, this.character_type);
            }

            /// <summary>
            /// The type depends only on the creation index. Indexes 10–19, 40–44 and 55–58 are Dog;
            /// 20–24, 49, 0, 3, 26, 38 and 45 are Girl; every other index is Boy. Reordering or
            /// inserting sprites therefore changes which character gets which type.
            /// </summary>
            CharacterType get_character_type(int character_index)
            {
                if (character_index >= 10 && character_index <= 19)
                {
                    return PlayerCharacters.CharacterData.CharacterType.Dog;
                }

                if ((character_index >= 40 && character_index <= 44) ||
                    (character_index >= 55 && character_index <= 58))
                {
                    return PlayerCharacters.CharacterData.CharacterType.Dog;
                }

                if (character_index >= 20 && character_index <= 24 || (character_index >= 49 && character_index <= 49))
                {
                    return PlayerCharacters.CharacterData.CharacterType.Girl;
                }

                if (character_index == 0 || 3==character_index || 38 == character_index || 26 == character_index || 45==character_index)
                {
                    return PlayerCharacters.CharacterData.CharacterType.Girl;
                }
                else
                {
                    return PlayerCharacters.CharacterData.CharacterType.Boy;
                }
            }
        }

        public void Awake()
        {
            // Instance is assigned before the loop because each CharacterData constructor calls
            // back into it.
            Instance = this;
            string[] person_names = new string[]
            {
                "Martha", "Sergei", "Vladimir", "Horowitz", "Arthur", "Rubinstein", "Glenn", "Gould", "Richter",
                "Claudio", "Arrau", "Murray", "Wilhelm", "Kempff",
                "Alfred", "Cortot", "Emil", "Gilels", "Dinu", "Radu", "Lupu",
                "Josef", "Hofmann", "Krystian", "Zimerman", "Lang",
                "Chopin", "Ludwig", "Amadeus", "Johann","Sebastian", "Bach", "Joseph", "Haydn",
                "Billy", "Joel", "Oscar", "Peterson", "Lewis", "Leif", "Ove", "Andsnes", "Dame", "Myra", "Hess",
                "Johnny", "Dalnovo",
                "Liam", "Gefen",
                "Yarden",
                "Yoav", "Jo", "Ernst", "Brendel",
                "Ashkenazy", "Murray", "Perahia",
                "Two", "Yellow", "Dots"
            };
            int num_of_person_names = person_names.Length;
            // The sprite's position i becomes its badge number i + 1 and, through the shared
            // counter, its data index.
            for (int i = 0; i < m_characters_sprites.Length; i++)
            {
                // Names repeat when there are more sprites than names: with N names, sprite N
                // takes the first name again.
                int index = i % num_of_person_names;
                PlayerCharactersSet.add_character(m_characters_sprites[i].name, i, person_names[index]);
            }
        }

        /// <summary>
        /// active_character_index is used directly as a list position; an index outside the list
        /// throws.
        /// </summary>
        public static CharacterData get_active_character(SubPlayer sub_player)
        {
            return PlayerCharactersSet.m_player_characters[sub_player.active_character_index]; ;
        }

        public static CharacterData.CharacterType get_active_character_gender(SubPlayer sub_player)
        {
            return PlayerCharactersSet.m_player_characters[sub_player.active_character_index].character_type; ;
        }

        /// <summary>
        /// Zero or one star picks m_dog_reward_icons[0] or [1] for any type. Two to five stars pick
        /// entry stars − 2 from the girl array for Girl and from the boy array otherwise, so a Dog
        /// with 4 stars gets m_boy_reward_icons[2].
        /// </summary>
        public Sprite get_first_time_reward_icon(int num_of_stars, CharacterData.CharacterType character_type)
        {
            if (num_of_stars <= 1)
            {
                return m_dog_reward_icons[num_of_stars];
            }

            if (character_type == CharacterData.CharacterType.Girl)
            {
                return m_girl_reward_icons[num_of_stars - 2];
            }

            return m_boy_reward_icons[num_of_stars - 2];
        }

        /// <summary>
        /// Builds a sub-player card with the character image and scale, a 1-based "Player n" label,
        /// the player photo, the speed text for the character's stars, level progress and stars.
        /// The Rate and Type children both call edit_subPlayer_event, and a click on the card
        /// itself calls slot_was_clicked.
        /// </summary>
        public GameObject create_SubPlayer_slot(SubPlayer subPlayer, string image_name, string person_name, int character_num_of_stars, 
            Action<BaseEventData> slot_was_clicked,
            Action<BaseEventData> edit_subPlayer_event)
        {
            GameObject slot = Instantiate(m_slot_prefabs[(int)SlotType.SubPlayerSlot]);
            GameObject character = JUtilities.set_GameObject_son_sprite(slot, "Character", image_name, m_characters_sprites);
            set_character_scale(character, image_name);
            JUtilities.set_GameObject_son_text(slot, "Text_Name", $"Player {subPlayer.sub_player_index + 1}");
            var player_photo_son = JUtilities.GameObject_get_son_recursive(slot, "PIcon");
            // m_player_icons needs an entry for every sub_player_index in use.
            JUtilities.set_GameObject_sprite(player_photo_son, m_player_icons[subPlayer.sub_player_index]);
            string character_speed_text = PlayerCharactersSet.get_speed_text(character_num_of_stars);
            JUtilities.set_GameObject_son_text(slot, "Text_Rate", character_speed_text);
            set_slider_numbers_and_text(subPlayer, slot);
            // Passing false makes the stars show the character's own count rather than the
            // sub-player's perfect-score levels.
            do_subPlayer_stars(subPlayer, slot, character_num_of_stars, false);
            var edit_rate_son = JUtilities.GameObject_get_son(slot, "Rate");
            var edit_type_son = JUtilities.GameObject_get_son(slot, "Type");                      
            JUtilities.AddEventTriggerListener(edit_rate_son, EventTriggerType.PointerClick, edit_subPlayer_event);
            JUtilities.AddEventTriggerListener(edit_type_son, EventTriggerType.PointerClick, edit_subPlayer_event);
            JUtilities.AddEventTriggerListener(slot, EventTriggerType.PointerClick, slot_was_clicked);
            return slot;
        }

        /// <summary>
        /// With the flag set, the card shows 1 star plus one per four levels scored at least 100,
        /// capped at 5. For example, 9 such levels give 1 + 2 = 3 stars, and 20 give 6, which is
        /// capped to 5.
        /// </summary>
        private void do_subPlayer_stars(SubPlayer subPlayer, GameObject slot, int character_num_of_stars, bool subPlayer_stars_according_to_levels_with_score_100)
        {
            if (subPlayer_stars_according_to_levels_with_score_100)
            {
                int num_of_levels_with_100_score = get_number_of_levels_with_score_above(100, subPlayer.levelId_score_dic);
                int num_of_player_stars = 1 + num_of_levels_with_100_score / 4;
                num_of_player_stars = num_of_player_stars > 5 ? 5 : num_of_player_stars;
                set_stars(num_of_player_stars, slot);
            }
            else
            {
                set_stars(character_num_of_stars, slot);
            }
        }

        public static void set_slider_numbers_and_text(SubPlayer subPlayer, GameObject slot)
        {
            if (slot == null)
            {
                return;
            }

            // Shows the finished level index plus 2, so index 4 displays 6. The badge font, slider
            // and "x/y" text all use this same number.
            int highest_level_finished = subPlayer.highest_levelIndex_finished + 2;
            JUtilities.set_GameObject_son_text(slot, "Text_Level", highest_level_finished.ToString());
            set_badge_number_font(slot, highest_level_finished);

            // Falls back to 200 when the level list is missing or empty, so the slider always has
            // a positive maximum.
            int all_levels_available = 200;
            if (GameDataManager.m_all_levels != null && GameDataManager.m_all_levels.Count > 0)
            {
                all_levels_available = GameDataManager.m_all_levels.Count;
            }

            JUtilities.set_slider_values_recursive(slot, "Slider", 1, all_levels_available, highest_level_finished);
            JUtilities.set_GameObject_son_text(slot, "Text_Exp", $"{highest_level_finished}/{all_levels_available}");
        }


        public static void set_badge_number_font(GameObject slot, int level_number)
        {
            var text_son = JUtilities.GameObject_get_son_recursive(slot, "Text_Level");
            var text = text_son.GetComponent<TMPro.TMP_Text>();
            if (text==null)
            {
                UnityEngine.Debug.LogError($"internal error, failed to find text object");
                return;
            }

            // Numbers of three digits (100 and up) get the 40-point size; smaller numbers get 54.
            if (level_number >=100)
            {
                text.fontSize = 40f;
            }
            else
            {
                text.fontSize = 54f;
            }

        }

        /// <summary>
        /// Counts dictionary values at or above the target; the level ids in the keys are ignored.
        /// </summary>
        int get_number_of_levels_with_score_above(int score_target, Dictionary<int, int> levelId_score_dic)
        {
            int count = 0;
            foreach (int num in levelId_score_dic.Values)
            {
                if (num >= score_target) 
                {
                    count++;
                }
            }
            return count;
        }
        

        /// <summary>
        /// Matches on the instance id saved by create_character_slot, so only slots made there can
        /// be found. Returns null for a null slot or when no character matches.
        /// </summary>
        public static CharacterData find_Character_slot_charater_data(GameObject slot)
        {
            if (slot == null)
            {
                return null;
            }

            foreach (var character_data in PlayerCharactersSet.m_player_characters)
            {
                if (character_data.GameObjectInstanceId == slot.GetInstanceID())
                {
                    return character_data;
                }
            }

            return null;
        }

        public GameObject create_character_slot(CharacterData character_data, Action<BaseEventData> slot_was_clicked)
        {
            GameObject slot = Instantiate(m_slot_prefabs[(int)SlotType.CharacterSlot]);
            // Storing the slot and its instance id on the data lets
            // find_Character_slot_charater_data map a clicked slot back to its character.
            character_data.character_slot_gobj = slot;
            //Store the unique instance id for future reference
            character_data.GameObjectInstanceId = slot.GetInstanceID();
            set_character_slot_properties(character_data, slot);
            JUtilities.AddEventTriggerListener(slot, EventTriggerType.PointerClick, slot_was_clicked);
            return slot;
        }

        public void set_character_slot_properties(CharacterData character_data, GameObject slot)
        {
            GameObject character = JUtilities.set_GameObject_son_sprite(slot, "Character", character_data.image_name, m_characters_sprites);
            set_character_scale(character, character_data.image_name);
            JUtilities.set_GameObject_son_text(slot, "Text_Name", character_data.person_name);

            // Green keeps the prefab's own frame and glow. The other colours replace the frame
            // sprite and the glow colour by their enum value.
            if (character_data.general_color != CharacterColor.Green)
            {
                JUtilities.set_GameObject_sprite(slot, m_characters_frames[(int)character_data.general_color]);
                JUtilities.set_GameObject_son_image_color(slot, "Glow", m_frame_colors[(int)character_data.general_color]);
            }

            // This only switches Level_Full on; a Blue badge leaves it as the prefab has it.
            if (character_data.top_left_badge == CharacterBadgeColor.Yellow)
            {
                JUtilities.setActive_GameObject_son_recursive(slot, "Level_Full", true);
            }

            JUtilities.set_GameObject_son_text(slot, "Text_Level", character_data.badge_number.ToString()); //ex: "10"
            JUtilities.set_slider_values_recursive(slot, "Slider", character_data.slider_min, character_data.slider_max, character_data.slider_value);

            if (character_data.slider_text != null)
            {
                JUtilities.set_GameObject_son_text(slot, "Text_Slider", character_data.slider_text);
            }

            // Blue keeps the prefab's fill. Green and Yellow select m_slider_fill entries 1 and 2
            // by enum value.
            if (character_data.slider_color != CharacterSliderColor.Blue)
            {
                JUtilities.set_GameObject_sprite(JUtilities.GameObject_get_son_recursive(slot, "Fill"), m_slider_fill[(int)character_data.slider_color]);
            }

            set_stars(character_data.num_of_stars, slot);
            JUtilities.set_GameObject_sprite(JUtilities.GameObject_get_son_recursive(slot, "Icon"), character_data.icon_sprite);
        }

        public static bool is_character_already_in_use(int character_data_index, List<SubPlayer> subPlayers)
        {
            // Until the first sub-player has chosen a character, no character counts as taken.
            if (GameDataManager.m_product_game_data.first_subPlayer_wasnt_selected_yet)
            {
                return false;
            }

            // When an existing sub-player is being edited rather than added, its own current
            // character stays selectable.
            if (!GameDataManager.m_add_subplayer_was_pressed && GameDataManager.GetSubPlayer().active_character_index == character_data_index)
            {
                return false;
            }

            // Otherwise, any sub-player holding the index makes the character taken. When a
            // sub-player is being added, this includes the current sub-player.
            foreach (var sub_player in subPlayers)
            {
                if (sub_player.active_character_index == character_data_index)
                {
                    return true; //someone is already using this character
                }
            }

            return false;
        }

        /// <summary>
        /// One character unlocks per three-star level beyond the first six: with 2 such levels,
        /// indexes 0–7 are free and 8 is locked.
        /// </summary>
        public static bool is_character_locked(CharacterData character_data, int number_of_levels_with_3_stars)
        {
            if (character_data.character_data_index < number_of_levels_with_3_stars + NUMBER_OF_UNLOCKED_CHARACTERS)
            {
                return false;
            }

            return true;
        }

        public static int get_max_speed_unlocked(SubPlayer sub_player)
        {
            int max_speed = 0;
            int highest_level_finished = sub_player.highest_levelIndex_finished;
            int number_of_levels_with_3_stars = GameScore.get_number_of_levels_with_stars(sub_player, 3);

            // Walks the list in order and keeps the highest speed among unlocked characters,
            // returning at the first locked one. This relies on list order following
            // character_data_index, which add_character produces. With no three-star levels, only
            // indexes 0–5 are considered. An empty list gives 0.
            foreach (var character_data in PlayerCharactersSet.m_player_characters)
            {
                if (character_data.character_data_index < number_of_levels_with_3_stars + PlayerCharacters.NUMBER_OF_UNLOCKED_CHARACTERS)
                {
                    if (character_data.speed > max_speed)
                    {
                        max_speed = character_data.speed;
                    }
                    continue;
                }
                return max_speed;
            }
            return max_speed;
        }

        /// <summary>
        /// With highest finished index 0, indexes 0–6 are unlocked, and each further finished level
        /// unlocks one more.
        /// </summary>
        public static bool is_character_locked_according_to_highest_level_finished(CharacterData character_data, int highest_levelIndex_finished)
        {
            if (character_data.character_data_index < highest_levelIndex_finished + NUMBER_OF_UNLOCKED_CHARACTERS + 1) //(+1) because we start with characterIndex=0 before finishing any level
            {
                return false;
            }

            return true;
        }

        public static void set_stars(int num_of_stars, GameObject slot)
        {
            // A count of 3 returns at once and leaves the Active children as they are.
            if (num_of_stars == 3)
            {
                return;
            }

            var star_images = JUtilities.GameObject_get_multiple_sons_recursive(slot, "Active");
            if (star_images == null)
            {
                // an error occurred - internal error. it means that in the prefab we changed the son name and didnt get that updated
                return;
            }

            // A count above the number of Active children is cut to that number, so 5 with 4 stars
            // shows all 4. The first n stars are then shown and the rest hidden.
            if (num_of_stars > star_images.Count)
            {
                num_of_stars = star_images.Count;
            }

            for (int i = 0; i < num_of_stars; i++)
            {
                star_images[i].SetActive(true);
            }
            for (int i = num_of_stars; i < star_images.Count; i++)
            {
                star_images[i].SetActive(false);
            }
        }

        void set_character_scale(GameObject character, string name)
        {
            if (name == null)
            {
                return;
            }

            // The checks run in order, so a name containing both "Character" and "Map Avatar" is
            // scaled to 0.8. A name containing neither gets 1.05, and a null name leaves the scale
            // untouched.
            if (name.IndexOf("Character")>=0)
            {
                character.transform.localScale = new Vector3(.8f, .8f, 1);
                return;
            }

            if (name.IndexOf("Map Avatar") >= 0)
            {
                character.transform.localScale = Vector3.one;
                return;
            }

            character.transform.localScale = new Vector3(1.05f, 1.05f, 1); ;
        }
        
        /// <summary>
        /// Returns before changing anything if the sprite isn't found. Otherwise it sets both
        /// switch-character buttons and refreshes the car profile and rotating avatar only when
        /// those instances exist.
        /// </summary>
        public void update_buttons_image_with_active_character_sprite(CharacterData character_data)
        {
            var sprite = JUtilities.get_character_sprite(character_data.image_name, Instance.m_characters_sprites);
            if (sprite == null)
            {
                UnityEngine.Debug.LogError("didnt find sprite. name=" + character_data.image_name);
                return;
            }

            JUtilities.set_GameObject_sprite(m_Map_switch_character_image, sprite);
            JUtilities.set_GameObject_sprite(m_Home_switch_character_image, sprite);

            if (car.Instance!=null)
            {
                car.Instance.set_character_profile_image();
            }

            if (RotateAvatar.Instance!=null)
            {
                RotateAvatar.Instance.set_avatar_sprite(sprite);
            }

            // Flags the sub-player panel to be built again so its cards show the new character.
            GameDataManager.m_subPlayers_panel_need_rebuild = true;
        }

    }

    /// <summary>
    /// Static character list shared by all the code here and filled by PlayerCharacters.Awake.
    /// Positions in it are used as character indexes by the lookups above.
    /// </summary>
    public static class PlayerCharactersSet
    {
        //IT is done in Awake of PlayerCharacters so that sprites are ready

        public static List<PlayerCharacters.CharacterData> m_player_characters = new List<PlayerCharacters.CharacterData>();

        /// <summary>
        /// Maps 0–5 stars to a label; any other count logs an error and falls back to "Normal".
        /// </summary>
        public static string get_speed_text(int num_of_stars)
        {
            if (num_of_stars == 0) return "Very Slow";
            if (num_of_stars == 1) return "Slow";
            if (num_of_stars == 2) return "Normal";
            if (num_of_stars == 3) return "Fast";
            if (num_of_stars == 4) return "Very Fast";
            if (num_of_stars == 5) return "Insane";
            Debug.LogError("invalid number of stars=" + num_of_stars);
            return "Normal";
        }

        /// <summary>
        /// For example, speed 120 gives 3 stars and "Fast", which means a Blue frame with a blue
        /// badge and slider. Position 4 gives badge 5.
        /// </summary>
        public static void add_character(string image_name, int i, string person_name)
        {
            int speed = get_character_speed(image_name);
            int num_of_stars = get_number_of_stars(speed);
            string speed_text = get_speed_text(num_of_stars);
        
            // Orange is only an initial value. get_number_of_stars returns 0–5, so every case
            // below sets the colour.
            PlayerCharacters.CharacterColor color = PlayerCharacters.CharacterColor.Orange;
            switch (num_of_stars)
            {
                case 0:
                    color = PlayerCharacters.CharacterColor.Green;
                    break;
                case 1:
                    color = PlayerCharacters.CharacterColor.Purple;
                    break;
                case 2:
                    color = PlayerCharacters.CharacterColor.Orange;
                    break;
                case 3:
                    color = PlayerCharacters.CharacterColor.Blue;
                    break;
                case 4:
                case 5:
                    color = PlayerCharacters.CharacterColor.DarkBlue;
                    break;
            }

            PlayerCharacters.CharacterBadgeColor top_left_badge;
            PlayerCharacters.CharacterSliderColor slider_color;
            // default shares the Green branch, so both variables are assigned on every path.
            switch (color)
            {
                case PlayerCharacters.CharacterColor.Green:
                default:
                    top_left_badge = PlayerCharacters.CharacterBadgeColor.Blue;
                    slider_color = PlayerCharacters.CharacterSliderColor.Green;
                    break;
                case PlayerCharacters.CharacterColor.Blue:
                case PlayerCharacters.CharacterColor.DarkBlue:
                    top_left_badge = PlayerCharacters.CharacterBadgeColor.Blue;
                    slider_color =  PlayerCharacters.CharacterSliderColor.Blue;
                    break;
                case PlayerCharacters.CharacterColor.Orange:
                case PlayerCharacters.CharacterColor.Purple:
                    top_left_badge = PlayerCharacters.CharacterBadgeColor.Yellow;
                    slider_color = PlayerCharacters.CharacterSliderColor.Yellow;
                    break;
            }

            string slider_text = speed_text;
            // The slider runs from 1 to 100 and sits full at 100, labelled with the speed text
            // instead of a number.
            var cd = new PlayerCharacters.CharacterData(image_name, person_name, color, top_left_badge, i + 1, 1, 100, 100, slider_text, 
                slider_color, num_of_stars, speed, speed_text);

            m_player_characters.Add(cd);
        }

        /// <summary>
        /// The bounds are inclusive: 50 gives 0 stars, 51 gives 1, 100 gives 2, 101 gives 3, 150
        /// gives 4, and 151 or more gives 5.
        /// </summary>
        public static int get_number_of_stars(int speed)
        {
            if (speed <= 50) return 0;
            if (speed <= 75) return 1;
            if (speed <= 100) return 2;
            if (speed <= 125) return 3;
            if (speed <= 150) return 4;
            return 5;
        }

        public static int get_character_speed(string image_name)
        {
            if (string.IsNullOrWhiteSpace(image_name))
            {
                Debug.LogError("Character name is null or empty");
                return 100;
            }

            // Map Avatar names get the normal speed 100, which is 2 stars.
            if (image_name.IndexOf("Map Avatar")>=0)
            {
                return 100;
            }

            //Currently this is hardcoded not by extracting from the name
            if (image_name.IndexOf("Elf_")>=0)
            {
                // Elf names get 175, which is 5 stars ("Insane").
                return 175;
            }

            // Human and Dwarf names both get 150, which is 4 stars ("Very Fast").
            if (image_name.IndexOf("Human_") >= 0)
            {
                return 150;
            }


            if (image_name.IndexOf("Dwarf_") >= 0)
            {
                return 150;
            }

            //Extract the speed from the image name
            int index = image_name.IndexOf("_S");
            // Reads the number after the first "_S". A name without "_S", or with no number after
            // it, logs an error and gets the normal speed 100.
            if (index < 0)
            {
                Debug.LogError("Character name doesnt include _S with speed number. image_name=" + image_name);
                return 100;
            }

            // Skips the two characters of "_S" so only the text after them is converted.
            index += 2;
            int speed = JUtilities.convert_to_int(image_name.Substring(index), -1);
            if (speed < 0)
            {
                Debug.LogError("failed to extract number from image name image_name=" + image_name);
                return 100;
            }

            return speed;
        }

    } //static class
}

namespace Assets.Code
{
    /// <summary>
    /// Serializable result records. Each carries error and icon strings, and PlayerId defaults to
    /// 0. GetProduct_Result is filled from JSON by ProductData.GetProduct_from_json.
    /// </summary>
    [System.Serializable]
    public class GetProduct_Result
    {
        public string error;
        public string icon;
        public Product_data product;

        public long PlayerId = 0;
        public ClientLogConfiguration client_log_configuration;
    }

    [System.Serializable]
    public class SyncProducts_Result
    {
        public string error;
        public string icon;

        public long PlayerId = 0;
        public int defaultGroupId = -1;
        public List<ProductPackage> productPackages;
        public List<int> productIDs_to_remove;

        public ClientLogConfiguration client_log_configuration;
        public string remote_parameters;
    }

    [System.Serializable]
    public class ProductPackage
    {
        public string ProductJson;
        public string Title;
        public int ProductId;
        public bool is_default_product;
    }

    [System.Serializable]
    public class GetProductsDescription_Result
    {
        public string error;
        public string icon;

        public long PlayerId = 0;
        public List<ProductDescription> products_desc;
        public HashSet<int> default_products_hs;
    }

    [System.Serializable]
    public class GetVersion_Result
    {
        public string error;
        public string icon;

        public int version = -1;
        public ClientLogConfiguration client_log_configuration;
    }

    [System.Serializable]
    public class SendLogMsg_Result
    {
        public string msg;
        public string icon;

        public ClientLogConfiguration client_log_configuration;
    }

    /// <summary>
    /// Product record that holds its courses, and each course holds its levels. Fields left out of
    /// the JSON keep the defaults below, for example 16 free levels.
    /// </summary>
    [System.Serializable]
    public class Product_data
    {
        public int ProductId;
        public int UserId;
        public string Title;
        public string Description;
        public DateTime DateCreated;
        public bool is_default_product;
        public int Version;
        public int ForceAciveIapLicense = (int)(0);
        public EnvAvailability IsActive = EnvAvailability.AvailableForProduction;
        public int MinVersionAllowed = 0;
        public RemoveProductFromPlayers ProductNeedToBeRemoved = RemoveProductFromPlayers.Dont;
        public string VideoLibraryUrl;
        public Course_data[] Courses;
        public ProductFreeMode IsFree = ProductFreeMode.FreeForEveryone;
        public int NumOfFreeLevels = 16;
        public UpdatePolicyMode UpdatePolicy = UpdatePolicyMode.OnClientRequestButForceUpdateIfBelowMinVersion;

        public string jic;
    }

    [System.Serializable]
    public class ClientLogConfiguration
    {
        public int seconds_to_send_system_msg = 60;
        public JLogger.ServerLogMode log_mode = JLogger.ServerLogMode.LogAll;
        public int number_of_errors_per_minute_allowed = 10;
        public int number_of_warning_per_minute_allowed = 10;
        public int number_of_comments_per_minute_allowed = 100;
        public int number_of_msgs_allowed_per_session = 10000;
        public int analytics_num_of_messages_per_session = 10000;
    }

    [System.Serializable]
    public class Video_data
    {
        public long MD5_long;
        public string MD5;
        public int UserId;
        public string Filename;
        public string Saved_Filename;
        public string SongName;
        public string Composer;
        public string Description;
        public bool UserTookPartInWriting;
        public bool AllowOthersToUse;
        public DateTime DateCreated;

        /// <summary>
        /// Sets only the saved file name, song title and description; hashes, owner and dates keep
        /// their defaults.
        /// </summary>
        public Video_data(string Saved_Filename, string title, string description = null)
        {
            this.Saved_Filename = Saved_Filename;
            this.SongName = title;
            this.Description = description;
        }
    }

    [System.Serializable]
    public class Audio_data
    {
        public long MD5_long;
        public string MD5;
        public int UserId;
        public string Filename;
        public string Saved_Filename;
        public string SongName;
        public string Composer;
        public string Description;
        public bool UserTookPartInWriting;
        public bool AllowOthersToUse;
        public DateTime DateCreated;
        public JMusicKey MusicKey;
        public double TrackBPM = 60;                //in beat/min
        public double QuarterNoteOffset = 4;        //in quarterd
        public int TrackVolume = 100;               //in percent; 0-100
        public int PianoVolume = 100;               //in percent; 0-100
        public bool IsLoop = true;                  //play loop in the background 
        public bool IsSelected = true;              //try to repeatedly play this if the current level uses a "single" song option


        /// <summary>
        /// BPM and the lead-in quarter count arrive as float and are stored as double. IsLoop and
        /// IsSelected keep their true defaults.
        /// </summary>
        public Audio_data(string Saved_Filename, float BPM, float quarters_to_play_before_music_starts, int track_volume, int piano_volume, JMusicKey piano_key, string title, string description = null)
        {
            this.Saved_Filename = Saved_Filename;
            this.SongName = title;
            this.Description = description;
            this.TrackBPM = BPM;
            this.QuarterNoteOffset = quarters_to_play_before_music_starts;
            this.TrackVolume = track_volume;
            this.PianoVolume = piano_volume;   
            this.MusicKey = piano_key;
        }
    }

    [System.Serializable]
    public class Level_data
    {
        public int LevelId;
        public int CourseId;
        public int CourseIndex;
        public int UserId;
        public long MusicXmlId_long;
        public string MusicXmlId;
        public string Title;
        public string Description;
        public DateTime DateCreated;
        public string Xml;
        public int Hands; //bitmask: 1 (0x01) for left hand (f-key) and 2 (0x02) for the right hand (g-key) or 3 (0x03) for both
        public int PlayMode; //0: detailed mode   1: adventure mode     2: training
        public int MeasureStart; //default: 0 means start at the beginning measure
        public int MeasureEnd; //default: 0 means play to the last measure
        public bool TrainingSkipCostsLife;
        public Video_data[] StartVideos;
        public Video_data[] EndVideos;
        public Audio_data[] bg_music;
        public int bg_music_index; //currently not used
        public int BPM = 60;
        public GrandStaffMode grand_staff_mode = GrandStaffMode.Both_G_AND_F; //dont change
        public int NumOfLives = -1;
        public uint included_staves = 4294967295;// dont change
        public int TrainingMaxWait = 10;
        public bool bg_music_isActive = true;


        /// <summary>
        /// Shared counter for levels built in code, starting at 2,000,000,000. Each constructor
        /// takes the current value and then increments it. reset_auto_generated_levelId rewinds the
        /// counter, after which the same ids are handed out again.
        /// </summary>
        static int m_auto_generated_levelId = 2000000000;

        public static void reset_auto_generated_levelId()
        {
            m_auto_generated_levelId=2000000000;
        }

        public Level_data(string title, string description, int course_index, int bpm, int Hands, Video_data[] StartVideos, Video_data[] EndVideos)
        {
            this.Xml = null;
           
            this.MusicXmlId = null;
            this.MusicXmlId_long = 0;
            this.CourseId = -1;
            this.LevelId = m_auto_generated_levelId; m_auto_generated_levelId++;
            this.UserId = -1;
            this.DateCreated = DateTime.UtcNow;
            this.Title = title;
            this.Description = description;
            this.CourseIndex = course_index;
            this.BPM = bpm;
            this.Hands = Hands;
            // Hands is reused as the staff selection: the same bitmask goes into included_staves
            // and is cast to GrandStaffMode, so 3 (both hands) replaces the all-bits default.
            this.included_staves = (uint)Hands;
            this.grand_staff_mode = (GrandStaffMode)Hands;
            this.StartVideos = StartVideos;
            this.EndVideos = EndVideos;
        }
    }

    [System.Serializable]
    public class AutoLevelCreation
    {
        string[] possible_pitches;
        int[] possible_durations_in_quarters_numerator;
        int[] possible_durations_in_quarters_denominator;
        int bpm, end_bpm;
        int number_of_measures;
        bool increase_difficulty;
    }

    [System.Serializable]
    public class Course_data
    {
        /// <summary>
        /// Shared counter that gives each course built in code the next id, starting at
        /// 2,000,000,000.
        /// </summary>
        static int m_courseId_for_auto_generated_courses = 2000000000;
        public int CourseId=-1;
        public int UserId=-1;
        public int Version = -1;
        public string Title;
        public string Description;
        public bool AllowOthersToUse;
        public DateTime DateCreated;
        public Level_data[] Levels;
        public int num_of_levels;
        

        public Course_data(string title, string description)
        {         
            this.Levels = null;
            this.Title = title;
            this.Description = description;
            this.CourseId = m_courseId_for_auto_generated_courses; m_courseId_for_auto_generated_courses++;
        }
    }

    //this contain all funcs that work with product data)
    public static class ProductData
    {
        /// <summary>
        /// The first product is always stored. Later ones replace it only with a strictly higher
        /// Version, and ProductId is not compared. Storing saves the product file and then reloads
        /// the product session data.
        /// </summary>
        public static void StoreProduct (Product_data product)
        {
            if (GameDataManager.m_product == null)
            {
                GameDataManager.m_product = product;
                GameDataManager.m_game_data.current_product_id = product.ProductId;
                GameDataManager.SaveGameDataJson(JFileDataType.Product);
                GameDataManager.LoadGameDataJson_ProductSession();
                return;
            }

            if (product.Version > GameDataManager.m_product.Version)
            {
                //We update only if the version is bigger (same product, only a newer version) LEVEL ID IS THE SAME AS THE PREVIOUS = NO INTERFERANCE IN SCORE TABLE
                GameDataManager.m_product = product;
                GameDataManager.m_game_data.current_product_id = product.ProductId;
                GameDataManager.SaveGameDataJson(JFileDataType.Product);
                GameDataManager.LoadGameDataJson_ProductSession();
            }
        }

        //Used when client need to update/ register product
        public static GetProduct_Result GetProduct_from_json(string json)
        {
            //all cources and all levels are included in product
            return JsonConvert.DeserializeObject<GetProduct_Result>(json);
        }
    } //ProductData

}
