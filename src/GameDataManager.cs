using Mirelix;
using Assets.Code;
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.IO;

using System.Collections.Generic;
using System.Text;
using System.Linq;

/// <summary>
/// Master game data.
/// Contain Master game data for all to product
/// Has one product data and possibly a session data for that product if previously loaded
/// </summary>
static public partial class GameDataManager
{
	public const bool SAVE_ALL_LEVELS_XML_FILES = true;          //  save the xml files for all levels. we use it to see which xml file causes Unity editor to crash

	public const bool TESTING_PURCHASE = false;//!!!!!!!!!!!!!!!!!!!!!!!!!!!!
	public const bool RESET_PURCHASE = false;//!!!!!!!!!!!!!!!!!!!!!!!!!!!!

	public const bool TESTING_CHECK_LICENSE_ON_START = true;      // we plan to release a version  with no check license on start 

	public const int APP_VERSION = 1020;         // we will use this version for converting legacy codes to support the API within reasonable effort: 1000 = version 1.0  we will add code handling to make version 1010 API compatible for version 1020 or later

	public const int DEFAULT_PRODUCT_GROUP = 1;

	public const int LAST_CHARACTERS_LIST_SIZE = 6;           // ther are only 6 boxes to show hist last played characters

	public static List<Level_data> m_all_levels;
	public static Dictionary<int, Level_data> m_all_levels_dic; // for former compatibility levelIndex -> level_data

	/// <summary>
	/// Gets the remote configuration parameter. the values could be changed in the admin tool 
	/// </summary>
	/// <returns>The remote configuration parameter.</returns>
	/// <param name="parameter_name">Parameter name.</param>
	/// <param name="default_value">Default value. for convenience will usually equal the parameter_name</param>
	public static string GetRemoteConfigurationParameter(string parameter_name, string default_value)
	{
		if (parameter_name == null) return default_value;
		parameter_name = parameter_name.ToLower();
		string out_val;
		// value scan the dictionary
		if (m_game_data.RemoteConfigurationParameters.TryGetValue(parameter_name, out out_val))
			return out_val;
		return default_value;
	}

	public static Level_data get_current_level()
	{
		if (m_all_levels == null) return null;

		SubPlayer current_subPlayer = GetSubPlayer();           // there is always a subPlayer. if none exist create one

		if (current_subPlayer == null) return null;

		int index = current_subPlayer.current_played_levelIndex;
		if (index < 0 || index >= m_all_levels.Count) return null;

		return m_all_levels[index];
	}

	public static Course_data get_current_course(int level_index, out bool is_doing_first_level, out bool is_doing_last_level, out int current_course_index)
	{

		is_doing_first_level = false;
		is_doing_last_level = false;

		// current_course_index stays -1 only when the product or its course list is missing; if
		// the index falls past every course it ends equal to the course count while null is
		// returned.
		current_course_index = -1;

		// A negative level_index means the current subPlayer's level is used; GetSubPlayer() can
		// return null for a bad active index.
		if (level_index < 0) level_index = GetSubPlayer().current_played_levelIndex;

		if (m_product == null) return null;

		if (m_product_courses_with_auto_generated == null) return null;

		int ind = 0;
		current_course_index = 0;

		foreach (Course_data cd in m_product_courses_with_auto_generated)
		{
			// Courses lie back to back in level-index space; for example, courses with 5 and 3
			// levels cover indices 0-4 and 5-7, so index 5 is the first level of the second
			// course.
			int last_ind = ind + cd.num_of_levels - 1;

			if (level_index >= ind && level_index <= last_ind)
			{
				if (level_index == ind) is_doing_first_level = true;
				if (level_index == last_ind) is_doing_last_level = true;

				return cd;
			}

			current_course_index++;
			ind = last_ind + 1;   // for next course
		}

		return null;    // none was found. possibly bug
	}


	/// <summary>
	/// Gets the current sub player. if sub players do not exist it creates one    
	/// </summary>
	/// <returns>The sub player.</returns>
	public static SubPlayer GetSubPlayer()
	{
		// The index is read before the list may be created, so an empty list always yields a fresh
		// subPlayer even if active_subPlayer points elsewhere.
		int index = m_product_game_data.active_subPlayer;
		if (m_product_game_data.subPlayers == null) m_product_game_data.subPlayers = new List<SubPlayer>();

		if (m_product_game_data.subPlayers.Count == 0)                    // if none exist create one
		{
			// The new subPlayer is added but active_subPlayer is left untouched and nothing is
			// saved here.
			var new_subPlayer = new SubPlayer { sub_player_index = 0 };
			m_product_game_data.subPlayers.Add(new_subPlayer);
			return new_subPlayer;
		}
		if (index < 0 || index >= m_product_game_data.subPlayers.Count)
		{
			JLogger.Instance.JDebug_Log("InternalBug", JLogger.WarningLevel.L2_Severe, $"GetSubPlayer() Invalid subPlayer index={index} num of subplayers={m_product_game_data.subPlayers.Count}");
			return null;
		}

		return m_product_game_data.subPlayers[index];
	}


	/// <summary>
	/// Adds a new subPlayer and makes it the active subPlayer
	/// </summary>
	/// <returns>The index of the active subPlayer.</returns>
	public static int add_subPlayer()
	{
		SubPlayer new_subPlayer = new SubPlayer();
		m_subPlayers_panel_need_rebuild = true;
		// sub_player_index is set to the list count before Add, so it equals the position the new
		// entry takes.
		new_subPlayer.sub_player_index = m_product_game_data.subPlayers.Count;       // the index of the new subPlayer in the list

		m_product_game_data.subPlayers.Add(new_subPlayer);
		m_subPlayers_panel_need_rebuild = true;

		// The new entry is last, so Count - 1 is its index; switching also unlocks its map levels
		// and saves the session.
		return switch_subPlayer(m_product_game_data.subPlayers.Count - 1);      // makes it the current subPlayer
	}

	/// <summary>
	/// Switch the current sub player. and set the character to be used on playing.
	/// depends on the changing of character asset image when switching so when no charcater asset some re factoring is needed
	/// </summary>
	/// <param name="new_subPlayer_index">New sub player index.</param>
	public static int switch_subPlayer(int new_subPlayer_index)
	{

		// The internal switch may refuse an out-of-range index and return the old one, but the
		// lookup below still uses the requested index.
		int ret = switch_subPlayer_internal(new_subPlayer_index);        // change subPlayer

		// make sure character is shown correctly

		SubPlayer subPlayer = m_product_game_data.subPlayers[new_subPlayer_index];
		if (subPlayer.active_character_index < 0) return ret;     // a new subPlayer: its character is chosen right after (CharacterListScript.slot_was_clicked)

		PlayerCharacters.CharacterData pc = PlayerCharactersSet.m_player_characters[subPlayer.active_character_index];
		PlayerCharacters.Instance.update_buttons_image_with_active_character_sprite(pc);

		return ret;
	}


	/// <summary>
	/// Switches the sub player internal.
	/// </summary>
	/// <returns>The sub player internal.</returns>
	/// <param name="new_subPlayer_index">New sub player index.</param>
	static int switch_subPlayer_internal(int new_subPlayer_index)
	{
		// Switching to the already active subPlayer returns at once, so the map is not refreshed
		// and nothing is saved.
		if (m_product_game_data.active_subPlayer == new_subPlayer_index) return new_subPlayer_index;

		if (new_subPlayer_index < 0 || new_subPlayer_index >= m_product_game_data.subPlayers.Count)
		{
			Debug.LogError("switch_subPlayer() illegal new_subPlayerIndex=" + new_subPlayer_index.ToString() + " num of subPlayers=" + m_product_game_data.subPlayers.Count.ToString());
			return m_product_game_data.active_subPlayer;        // no change
		}

		m_product_game_data.active_subPlayer = new_subPlayer_index;

		SubPlayer subPlayer = m_product_game_data.subPlayers[new_subPlayer_index];

		// Unlocked levels run from 0 to one past the highest finished level; for example, highest
		// finished 4 unlocks levels 0-5 and locks from 6 on.
		int highest_level_to_be_unlocked = subPlayer.highest_levelIndex_finished + 1;

		// unlock the levels the subPlayer has finished + the one he can access next    and lock all the rest
		if (Mirelix.MapController.Instance != null)
		{
			for (int levelIndex = 0; levelIndex < m_all_levels.Count; levelIndex++)
			{
				if (levelIndex <= highest_level_to_be_unlocked)
				{
					Mirelix.MapController.Instance.unlock_level(levelIndex);

					int stars = GameScore.get_level_number_of_stars(levelIndex);

					int score = GameScore.get_level_score_with_levelIndex(levelIndex, subPlayer);

					// A score of 0 is shown as -1, the same value used for locked levels, so an
					// unlocked level with no score displays like an unplayed one.
					if (score == 0) score = -1;

					Mirelix.MapController.Instance.set_level_score(levelIndex, score);
					Mirelix.MapController.Instance.set_level_stars(levelIndex, stars);
				}
				else        // the rest are to be locked
				{
					Mirelix.MapController.Instance.set_level_score(levelIndex, -1);
					Mirelix.MapController.Instance.set_level_stars(levelIndex, 0);

					Mirelix.MapController.Instance.lock_level(levelIndex);
				}
			}       // for

		}
		// The new active index is saved even when no map is loaded, so the choice survives a
		// restart.
		SaveGameDataJson(content_type: JFileDataType.ProductSession);

		J_sound_manager.play_sound("Unlocked 2");      // in game play when important menu is shown !!! We should put it elswhere


		return m_product_game_data.active_subPlayer;
	}

	/// <summary>
	/// Replaces the first appearance of a set of strings like: @@DrC #define by the string depnding on the users selected naming protocol.
	/// </summary>
	/// <returns>The make_string_in_user_note_naming.</returns>
	/// <param name="str">String.</param>
	public static string make_string_in_user_note_naming(string str)
	{
		if (str == null) return str;
		// Strings without the tag are returned as the same instance, with no builder allocated.
		if (str.IndexOf("@@") < 0) return str;        // most strings do not have this tag in them

		StringBuilder sb = new StringBuilder(str);
		if (get_user_note_naming() == NoteNaming.DoReMi)
		{
			sb.Replace("@@Bb", "Si bemol");
			sb.Replace("@@Flat", "b");
			sb.Replace("@@Sharp", "#");
			sb.Replace("@@Natural", "Natural");
			// The two-letter tags "@@Bb", "@@Flat", "@@Sharp" and "@@Natural" are replaced before
			// the single-letter ones; otherwise "@@B" would turn "@@Bb" into "Sib" and "@@F" would
			// eat "@@Flat".
			sb.Replace("@@C", "Do");
			sb.Replace("@@D", "Re");
			sb.Replace("@@E", "Mi");
			sb.Replace("@@F", "Fa");
			sb.Replace("@@G", "Sol");
			sb.Replace("@@A", "La");
			sb.Replace("@@B", "Si");
			return sb.ToString();
		}
		else
		{
			// In letter naming only the tag marker is dropped, so "@@C" becomes "C", "@@Flat"
			// becomes "Flat" and "@@Bb" becomes "Bb".
			sb.Replace("@@", "");
			return sb.ToString();
		}

	}


	/// <summary>
	/// Gets the game object according to naming.
	/// </summary>
	/// <returns>The game object according to naming.</returns>
	/// <param name="text_CDE">Text C d e.</param>
	/// <param name="text_DoReMi">Text Do Re Mi.</param>
	static public GameObject get_gameobject_according_to_naming(GameObject text_CDE, GameObject text_DoReMi)
	{
		if (get_user_note_naming() == NoteNaming.DoReMi)
		{
			return text_DoReMi;
		}
		else
		{
			return text_CDE;
		}
	}




	/// <summary>
	/// Gets the user note naming. the first time it checks the system language
	/// </summary>
	/// <returns>The user note naming.</returns>
	static public NoteNaming get_user_note_naming()
	{
		// A stored preference other than Unknown always wins; the system language is consulted only
		// while nothing is stored, and the result is written back so later calls skip the lookup.
		if (m_game_data.user_prefered_note_naming != (int)NoteNaming.Unknown) return (NoteNaming)m_game_data.user_prefered_note_naming;
		// The language result is cached in a static field, so a language change while the app runs
		// is not picked up until the stored preference is cleared and the process restarts.
		if (m_user_country_default_naming_method == NoteNaming.Unknown) m_user_country_default_naming_method = get_country_note_naming(Application.systemLanguage);      // read the system language only the first time
		m_game_data.user_prefered_note_naming = (int)m_user_country_default_naming_method;    // remember it once chosen

		return m_user_country_default_naming_method;
	}

	static public bool is_note_naming_CDE()
	{
		return get_user_note_naming() == NoteNaming.CDE;
	}


	static NoteNaming get_country_note_naming(SystemLanguage lang)
	{
		if (lang == SystemLanguage.English) return NoteNaming.CDE;
		if (lang == SystemLanguage.German) return NoteNaming.CDE;
		if (lang == SystemLanguage.Dutch) return NoteNaming.CDE;
		if (lang == SystemLanguage.Unknown) return NoteNaming.CDE;
		if (lang == SystemLanguage.Japanese) return NoteNaming.CDE;
		if (lang == SystemLanguage.Korean) return NoteNaming.CDE;
		if (lang == SystemLanguage.Chinese) return NoteNaming.CDE;
		if (lang == SystemLanguage.ChineseSimplified) return NoteNaming.CDE;
		if (lang == SystemLanguage.ChineseTraditional) return NoteNaming.CDE;
		if (lang == SystemLanguage.Thai) return NoteNaming.CDE;
		if (lang == SystemLanguage.Indonesian) return NoteNaming.CDE;
		return NoteNaming.DoReMi;
	}

	static public string get_data_file_name(JFileDataType content_type, int product_id = -1)
	{
		try
		{
			// The environment folder is resolved and created once per run; later environment
			// changes keep writing to the first folder.
			if (m_env_folder == null)               // first time
			{
				m_env_folder = Path.Combine(Application.persistentDataPath, LevelManager.m_webAPI_env.ToString());		// directory for each environment
				if (!Directory.Exists(m_env_folder))
				{
					Directory.CreateDirectory(m_env_folder);
				}
			}
			if (content_type == JFileDataType.MasterGameDataSession)
			{
				if (m_settings_file_name == null)
				{
					m_settings_file_name = Path.Combine(m_env_folder, "PianoPatrol2Master.dat");      // dat indicating a bin file - it is actually a text json
				}
				return m_settings_file_name;
			}

			if (product_id < 0)
			{
				product_id = m_game_data.current_product_id;
			}
			// Product files need a product id; with neither a given nor a current id, null is
			// returned and callers must skip the file.
			if (product_id < 0) return null;          // neither is there a given product id nor is there a current product id

			if (content_type == JFileDataType.Product)
			{
				// Ids are padded to three digits, for example 7 becomes "PID007_...".
				return Path.Combine(m_env_folder, $"PID{product_id.ToString("D3")}_PianoPatrol2Product.dat");      // dat indicating a bin file - it is actually a text json
			}
			else if (content_type == JFileDataType.ProductSession)
			{
				return Path.Combine(m_env_folder, $"PID{product_id.ToString("D3")}_PianoPatrol2ProductSession.dat");      // dat indicating a bin file - it is actually a text json
			}
			else
			{
				JLogger.Instance.JDebug_Error($"get_data_file_name() unsupported JFileDataType enum option. Add code in this function to support it");
				return null;
			}
		}
		catch (Exception e)
		{
			JLogger.Instance.JDebug_Error("get_data_file_name() exception=" + e.Message);
			return null;
		}


	}
	/// <summary>
	/// Updates the settings according to toggle button that invoked the callback
	/// The callback gets as an argument the name of the toggle. this switch uses it to know exactly which toggle button was pressed
	/// </summary>
	/// <param name="toggle_name">Toggle name.</param>
	static public void update_settings(string toggle_name, bool isOn)
	{
		switch (toggle_name)
		{
			case "Toggle_Terrain":
				m_product_game_data.do_terrain = isOn;
				SaveGameDataJson(content_type: JFileDataType.ProductSession);
				break;
			case "Toggle_Car":
				m_product_game_data.do_car = isOn;
				SaveGameDataJson(content_type: JFileDataType.ProductSession);
				break;
			case "Toggle_Wheels":
				m_product_game_data.do_wheels = isOn;
				SaveGameDataJson(content_type: JFileDataType.ProductSession);
				break;
			case "Toggle_Road":
				m_product_game_data.do_road = isOn;
				SaveGameDataJson(content_type: JFileDataType.ProductSession);
				break;
			case "Toggle_Missiles":
				m_product_game_data.do_missiles = isOn;
				SaveGameDataJson(content_type: JFileDataType.ProductSession);
				break;
			case "Toggle_Explosions":
				m_product_game_data.do_explosions = isOn;
				SaveGameDataJson(content_type: JFileDataType.ProductSession);
				break;

			case "Toggle_CDE":
				if (isOn)
				{
					m_game_data.user_prefered_note_naming = (int)NoteNaming.CDE;
					m_game_data.user_settings_prefered_note_naming = (int)NoteNaming.CDE;
				}
				else
				{
					m_game_data.user_prefered_note_naming = (int)NoteNaming.DoReMi;
					m_game_data.user_settings_prefered_note_naming = (int)NoteNaming.DoReMi;
				}
				SaveGameDataJson(content_type: JFileDataType.MasterGameDataSession);
				break;
			case "Toggle_DoReMe":
				if (isOn)
				{
					m_game_data.user_prefered_note_naming = (int)NoteNaming.DoReMi;
					m_game_data.user_settings_prefered_note_naming = (int)NoteNaming.DoReMi;
				}
				else
				{
					m_game_data.user_prefered_note_naming = (int)NoteNaming.CDE;
					m_game_data.user_settings_prefered_note_naming = (int)NoteNaming.CDE;
				}
				SaveGameDataJson(content_type: JFileDataType.MasterGameDataSession);
				break;
			case "Toggle_RepeatSign":
				m_game_data.show_repeat_sign = isOn;
				SaveGameDataJson(content_type: JFileDataType.MasterGameDataSession);
				break;
			case "Toggle_AUTO_sign":
				m_game_data.show_AUTO_sign_when_auto_play = isOn;
				SaveGameDataJson(content_type: JFileDataType.MasterGameDataSession);
				break;
			case "Toggle_release_too_early":
				m_game_data.show_release_too_early_sign = isOn;
				SaveGameDataJson(content_type: JFileDataType.MasterGameDataSession);
				break;
			case "Toggle_release_too_late":
				m_game_data.show_release_too_late_sign = isOn;
				SaveGameDataJson(content_type: JFileDataType.MasterGameDataSession);
				break;
			default:
				JLogger.Instance.JDebug_Error("the toggle " + toggle_name + " has no code to handle its clicks. Add some code in GameDataManager.cs in update_settings() switch case");
				break;
		}
	}

	static public int get_number_of_keyboard_keys()
	{
		return m_game_data.num_of_midi_keyboard_keys;
	}

	static public void update_keyboard_name(string keyboard_name)
	{
		if (string.IsNullOrEmpty(keyboard_name)) return;
		// Reporting the same keyboard again does nothing, so the saved key count and calibration
		// flag survive reconnects of the same device.
		if (keyboard_name == m_game_data.midi_keyboard_name) return;        // no change
		JLogger.Instance.JDebug_Log("GData: keyboard change detected. new keyboard=" + keyboard_name + " replacing old keyboard=" + m_game_data.midi_keyboard_name);
		m_game_data.midi_keyboard_name = keyboard_name;
		// The out argument writes the calibration flag straight into the master data, so it is
		// replaced on every keyboard change, including back to true.
		m_game_data.num_of_midi_keyboard_keys = get_number_of_midi_keyboard_keys(keyboard_name, out m_game_data.keyboard_manual_caliberation_is_needed);
		SaveGameDataJson(content_type: JFileDataType.MasterGameDataSession);
	}

	static public int get_number_of_midi_keyboard_keys(string keyboard_name, out bool need_manual_caliberation)
	{
		need_manual_caliberation = true;
		if (String.IsNullOrEmpty(keyboard_name)) return 0;
		HashSet<int> found_sizes = new HashSet<int>();
		int largest_key = 0;
		// The order of m_keyboard_possible_sizes matters: the first size whose digits appear in
		// the name is the one returned when several match, so a later, larger size does not
		// override it.
		foreach (int key_size in m_keyboard_possible_sizes)
		{
			// This is a plain substring test, so a name containing "88" also matches any listed
			// size whose digits are a substring of it, such as "8"; that is why more than one size
			// can be found.
			if (keyboard_name.IndexOf(key_size.ToString()) >= 0)
			{
				found_sizes.Add(key_size);
				if (largest_key <= 0) // first time
				{
					largest_key = key_size;
				}
			}

		}
		// No digits matched: 0 is returned and calibration stays required, since
		// need_manual_caliberation was set to true before any check.
		if (found_sizes.Count == 0)
		{
			return 0;
		}
		else if (found_sizes.Count == 1)		// exactly one possible solution. we are confident it is the right answer
		{
			need_manual_caliberation = false;
			JLogger.Instance.JDebug_Log($"Found number of keys = {largest_key} keyboard name=" + keyboard_name);
			return largest_key;
		}
		else      // found_sizes.Count>=2
		{
			string sizes_str = JUtilities.hashset_to_comma_separated_string(found_sizes);
			JLogger.Instance.JDebug_Log($"Found several possible keyboard sizes !!! = ({sizes_str}) we assume the correct one is {largest_key} though user caliberation will be needed to be sure.  keyboard name=" + keyboard_name);
			return largest_key;
		}
	}


	static public void SaveGameDataJson(JFileDataType content_type = JFileDataType.MasterGameDataSession)
	{
		// MaxValue marks a first run that was never recorded; the last-run time is copied in on
		// the first save only.
		if (m_game_data.time_application_was_first_run == DateTime.MaxValue)
		{
			m_game_data.time_application_was_first_run = m_game_data.time_application_last_run;
		}

		// No product id is passed, so product and session files always go to the current product;
		// SaveProductJson is the way to save another one.
		string file_name = get_data_file_name(content_type);        // pass wrong product id to get only non product data file. product should be saved etc via another call with the correct product id or by default the current product

		if (string.IsNullOrEmpty(file_name))
		{
			Debug.LogError("SaveGameDataJson() file_name is null or empty");
			return;
		}

		string json_str = null;
		if (content_type == JFileDataType.Product)
		{
			json_str = JsonConvert.SerializeObject(m_product);
		}
		else if (content_type == JFileDataType.MasterGameDataSession)		// c# enum is a value hence no problem using == Microsoft recomends Equals() which is a virtual class EQUALS (obj). why complicate ? In Java enums are object and hence only Equals() is relevant. Not in c#
		{
			JsonSerializerSettings ss = new JsonSerializerSettings();
			// Loops in the master data are skipped instead of making the serializer throw.
			ss.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
			json_str = JsonConvert.SerializeObject(m_game_data, Formatting.Indented, ss);
		}
		else
		{
			json_str = JsonConvert.SerializeObject(m_product_game_data);		// product game data usually saved on commit changes only (not during a level)
		}

		// Writes share one lock so two saves never write the same file at once; the same lock is
		// used in SaveProductJson.
		lock (m_write_to_file_lock) File.WriteAllText(file_name, json_str);

	}

	/// <summary>
	/// Saves the given product to its own product file 
	/// </summary>
	/// <param name="product">Product.</param>
	static public void SaveProductJson(Product_data product)
	{
		string file_name = get_data_file_name(JFileDataType.Product, product.ProductId);

		if (string.IsNullOrEmpty(file_name))
		{
			Debug.LogError("SaveGameDataJson() file_name is null or empty");
			return;
		}

		string json_str = JsonConvert.SerializeObject(product);

		lock (m_write_to_file_lock)	// a lock is similar to a semaphore - with Jave We could use synchronized(mutex | object) { code here}
			File.WriteAllText(file_name, json_str);

	}

	// version for providing error even if JLogger object is null
	private static void JDebug_Error(string error)
	{
		if (JLogger.Instance != null) JLogger.Instance.JDebug_Error(error);
		else Debug.LogError(error + " JLogger.Instance==null !");
	}

	/// <summary>
	/// Loads the game data JSO.
	/// Master game data contains animation, settings (sounds, music etc) and all user products with no session data
	/// return true for success reading the data
	/// </summary>
	static public bool LoadGameDataJson_settings()
	{
		string file_name = get_data_file_name(JFileDataType.MasterGameDataSession);

		// File.Exists returns false for a null name, so a null path from get_data_file_name also
		// takes the first-run branch.
		if (!File.Exists(file_name))        // this happens often when a new user is installing the app or when dat file is deleted     // this is also a safe way to protect against empty fileName
		{
			// some defaults
			m_game_data.product_descriptions = new List<ProductDescription>() { new ProductDescription(1, 1, -1, true, "PianoPatrol Version 1.0", "Default program", ProductFreeMode.FreeForEveryone, null) };
			JDebug_Error("There is no saved data! Probably first time run");
			return false;        // no data saved
		}
		else      // there is a data file
		{
			m_game_data = JsonConvert.DeserializeObject<MasterGameData>(File.ReadAllText(file_name));
			// The last-run time is stamped after loading, so the first-run time set on save takes
			// this session's start.
			m_game_data.time_application_last_run = DateTime.UtcNow;

			if (String.IsNullOrEmpty(PlayerPrefs.GetString("GoldCoins")))
			{
				LevelManager.mark_game_as_not_purchased();
			}
		}
		return true;
	}

	static public bool LoadGameDataJson_ProductSession()
	{
		string file_name = get_data_file_name(JFileDataType.ProductSession);

		if (!File.Exists(file_name))        // this happens often when a new user is installing the app or when dat file is deleted     // this is also a safe way to protect against empty fileName
		{
			if (JLogger.Instance != null)
			{
				JLogger.Instance.JDebug_Log($"There is no product session, Probably the first time we try this product id={m_game_data.current_product_id}", null, JLogger.WarningLevel.L7_Comment);
			}
			else
			{
				Debug.Log($"There is no saved data. Probably first time user try this productId {m_game_data.current_product_id}. JLogger.Instance==null !");
			}
			// A missing session file is created at once from the data in memory, so the next load
			// finds it.
			SaveGameDataJson(content_type: JFileDataType.ProductSession);
			return false;        // no data saved
		}
		else      // there is a data file
		{

			m_product_game_data = JsonConvert.DeserializeObject<ProductGameData>(File.ReadAllText(file_name));
			m_subPlayers_panel_need_rebuild = true;

			// The remembered highest level only moves up: it is raised to the active subPlayer's
			// highest finished level and never lowered.
			if (m_product_game_data.highest_levelIndex_finished_memory < GetSubPlayer().highest_levelIndex_finished)		// can happen only when code change makes new_levelIndex_finished>old_levelIndex_finished_memory must be oneway only 
			{
				m_product_game_data.highest_levelIndex_finished_memory = GetSubPlayer().highest_levelIndex_finished;
			}
		}
		return true;
	}


	static public bool switch_currently_used_product(Product_data product)      // when the product is updated need to call update_currently_used_product
	{
		if (product == null)
		{
			return false;
		}
		if (product.Version <= 0)
		{
			return false;
		}

		if (product.Courses == null || product.Courses.Length == 0)
		{
			JLogger.Instance.JDebug_Error("switch_currently_used_product() product.Courses==null or product.Courses.Length==0");
			return false;
		}
		// Although product could be of version 1.0 we still must support code of levels of 4X. for example area7 etc

		if (m_product != null)     // in some cases we call this program with null product  NOT a good architecture
		{
			// The integrity check runs on the product being left, not the incoming one; if it
			// fails, nothing is switched.
			string err_msg = LevelManager.check_product_data_integrity(m_product.jic, m_product.NumOfFreeLevels);
			if (err_msg != null)
			{
				JLogger.Instance.JDebug_Error($"Failed loading product file from disk product={product.Title} PID={product.ProductId} failed because of jic. jic={m_product.jic} m_product.NumOfFreeLevels={m_product.NumOfFreeLevels} jic error=" + err_msg);
				return false;
			}
		}
		// ok this is a valid product.    


		SaveGameDataJson(content_type: JFileDataType.ProductSession);     // save session of the config used so far -> this changes the saved session for the current product only and for the saved master game data and the saved ProductGameData Object 
		m_product = product;            // change current product 
		m_game_data.current_product_id = product.ProductId;

		// After the id changes, this loads the new product's session or, if none exists, saves the
		// current data under the new id.
		LoadGameDataJson_ProductSession();

		if (move_product_to_first_place(product)) ProductsPanel.Instance.m_need_to_rebuild_product_panel = true;

		// The master file is saved after the reorder so the product list order and current id
		// persist together.
		SaveGameDataJson(content_type: JFileDataType.MasterGameDataSession);    // we change the order of product description chanign the last one to be the last one entered here
		JLogger.Instance.JDebug_Log($"Switched to productId: {product.ProductId} Version={product.Version} title={product.Title}  it has {product.Courses.Length} courses");

		StringBuilder sb = LevelManager.concatenate_courses_names(product);
		JLogger.Instance.JDebug_Log($"Current product was updated product={product.Title} PID={product.ProductId}  courses names={sb}");

		LevelManager.m_courses_class.build_courses_slots();
		Mirelix.MapController.update_map();       // update the courses buttons.  
		return true;
	}

	public static bool move_product_to_first_place(Product_data product)
	{
		for (int i = 0; i < m_game_data.product_descriptions.Count; i++)
		{
			if (m_game_data.product_descriptions[i].ProductId == product.ProductId)
			{
				// found the cell
				if (i == 0)     // no chance needed. this is the first cell already
				{
					return false;
				}
				// Moving to the front keeps the most recently used product first in the list.
				move_product_to_first_place(m_game_data.product_descriptions, i);
				return true;
			}
		}
		//  didn't found the product 

		return false;
	}

	public static void move_product_to_first_place(List<ProductDescription> productList, int index)
	{
		if (index < 0 || index >= productList.Count)
		{
			JLogger.Instance.JDebug_Error($"move_product_to_first_place() index is out of range index={index} productList.Count={productList.Count} ");
			return;
		}
		ProductDescription temp = productList[index];
		// Removing before inserting keeps the other entries in their relative order; for example,
		// moving index 2 in [A,B,C,D] gives [C,A,B,D].
		productList.RemoveAt(index);

		productList.Insert(0, temp);
		return;
	}




	/// <summary>
	/// Updates the currently used product.
	/// When switching to product 1 and no product 1 exist load default product not saved 
	/// Do not save any default product info to 
	/// any dat file   the real saving is when we download product info over the net
	/// </summary>
	static public bool update_currently_used_product(Product_data product)       // when the product is updated need to call update_currently_used_product
	{
		if (product == null)
		{
			JLogger.Instance.JDebug_Error("update_currently_used_product() product==null");
			return false;
		}
		if (product.Version <= 0)
		{
			JLogger.Instance.JDebug_Error("update_currently_used_product() product.Version <= 0");
			return false;
		}
		// Only the current product can be updated here; other products go through
		// switch_currently_used_product.
		if (product.ProductId != m_game_data.current_product_id)
		{
			JLogger.Instance.JDebug_Error("update_currently_used_product() product.ProductId != m_game_data.current_product_id");
			return false;
		}

		if (product.Courses == null || product.Courses.Length == 0)
		{
			JLogger.Instance.JDebug_Error("update_currently_used_product() product.Courses==null or product.Courses.Length==0");
			return false;
		}

		// level_and_locks_data could be zero : there are only free levels in this product   // hence no need to check for missing level_and_locks_data
		string err_msg = LevelManager.check_product_data_integrity(product.jic, product.NumOfFreeLevels);
		if (err_msg != null)
		{
			JLogger.Instance.JDebug_Error($"Failed loading product file from disk product={product.Title} PID={product.ProductId} failed because of jic. jic={product.jic} product.NumOfFreeLevels={product.NumOfFreeLevels} jic error=" + err_msg);
			return false;
		}
		// ok this is a valid product. Valid does reffers only to the data structure and not to all its semantics (such as levels versions etc)
		m_product = product;     // product to update - if error above nothing is being done and method abort and return without making any changes
		StringBuilder sb = LevelManager.concatenate_courses_names(product);
		JLogger.Instance.JDebug_Log($"Current product in use was updated.PID={product.ProductId} Version={product.Version} title={product.Title}  it has {product.Courses.Length} courses, courses names={sb}");

		LevelManager.m_courses_class.build_courses_slots();
		Mirelix.MapController.update_map();       // update the courses buttons.  
		return true;
	}








	static public Product_data get_DEFAULT_PRODUCT() => new Product_data { ProductId = 1, Version = 1, is_default_product = true, Title = "PianoPatrol Version 1.0", Description = "Default program", IsFree = ProductFreeMode.FreeForEveryone, Courses = new Course_data[0] };

	/// <summary>
	/// Sets the product on program start.
	/// Tthis method is intended to be called once, on program start
	/// reads the product xml and load the game with the first course 
	/// e.g. there is no previous state of the game. It is based on examining the saved gameData class so it depends on legacy parameters settings
	/// </summary>
	static public void set_product_on_program_start()
	{
		// A successful load and update of the saved product ends start-up here.
		if (update_currently_used_product(LoadGameDataJson_product(m_game_data.current_product_id))) return;	// yes update product data so GameDataManager.get_product_by_ProductId( game_data.current_product_id) return the up to date product

		// it could be a casr where the user previously played but then delete the saved session (e.g. for controlled testing)

		if (m_game_data.current_product_id == 1)
		{
			JLogger.Instance.JDebug_Error($"Internal error", JLogger.WarningLevel.L2_Severe, $"Failed to load product 1 on program start. Should never happen because when loading product 1 if it fails it load the default product ! We will try (again probably) to load the default product");
			m_product = get_DEFAULT_PRODUCT();		// identical to update_currently_used_product(get_product_by_ProductId(1))
		}
		else
		{
			// Any other product that fails to load falls back to product 1 through a full switch,
			// saving and loading sessions as it goes.
			if (switch_currently_used_product(LoadGameDataJson_product(1))) return;
			else
			{
				JLogger.Instance.JDebug_Error("Internal error", JLogger.WarningLevel.L2_Severe, $"Failed to load product 1 on program start. Should never happen because when loading product 1 if it fails it load the default product ! We will try (again probably) to load the default product");
				m_product = get_DEFAULT_PRODUCT();                  // version is 1.0 
				// The fallback to the default product also sets the current id to 1, so the
				// session loaded next is product 1's.
				m_game_data.current_product_id = 1;
				LoadGameDataJson_ProductSession();      // will lad or create m_product_game_data (again!) 
			}
		}
	}
}       // class GameDataManager
